/*
 * Drives a dialog that proposes and checks a name for a new runtime device config. OnDialogOpened
 * reads the names already in use from the dialog parameters. It then sets Name to the first
 * numbered name, built from a resource template, that is not among them. OKCommand stays disabled
 * while Name is empty or already used, and DialogOK returns Name under NameParameter.
 * CancelCommand closes the dialog with no parameters.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	/// <summary>
	/// 新增一个运行时设备配置的对话框视图模型
	/// </summary>
	public class AppendRuntimeDeviceConfigViewModel : DialogWindowViewModel
	{
		#region Parameters

		/// <summary>
		/// Key under which the caller passes the taken names; OnDialogOpened reads it before
		/// building the proposal.
		/// </summary>
		public const string UsedNamesParameter = "UsedNamesParameter";
		/// <summary>
		/// Key under which DialogOK hands the chosen name back in the dialog result.
		/// </summary>
		public const string NameParameter = "NameParameter";
		#endregion

		#region Property

		/// <summary>
		/// 获取或设置当前名称。
		/// </summary>
		public string Name { get => _Name; set => SetProperty(ref _Name, value); }

		/// <summary>
		/// 获取或设置已被使用过的名称
		/// </summary>
		public IReadOnlyCollection<string> UsedNames { get => usedNames; set => SetProperty(ref usedNames, value); }


		public DelegateCommand OKCommand { get; }


		public DelegateCommand CancelCommand { get; }
		#endregion

		#region Member
		private string _Name;
		private IReadOnlyCollection<string> usedNames;
		private readonly IResourceReader resourceReader;
		#endregion

		/// <summary>
		/// 新建一个新增一个运行时设备配置的对话框视图模型
		/// </summary>
		public AppendRuntimeDeviceConfigViewModel(IResourceReader resourceReader)
		{
			this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));
			OKCommand = new DelegateCommand(DialogOK, () =>
			{
				// 名字不为空、没有被占用则允许点确定
				if (string.IsNullOrEmpty(Name))
					return false;

				if (UsedNames != null && UsedNames.Contains(Name))
					return false;

				return true;
			}).ObservesProperty(() => Name); ;
			CancelCommand = new DelegateCommand(DialogCancel);
		}

		public override void OnDialogOpened(IDialogParameters parameters)
		{
			// 参数检查，判空检查就好了
			// 至少要有已使用过的参数，不然之后的计算什么的就没下文了
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			// 设置对话框属性
			Title = resourceReader.GetValue<string>("RCommon_New");
			ResizeMode = ResizeMode.NoResize;

			// 计算出合适的命名
			// 1）获取带运行时设备配置的中间文本
			string targetNameTemplate = resourceReader.GetValue<string>("MExplorerNavigation_RuntimeDeviceConfig");
			UsedNames = parameters.GetValue<IReadOnlyCollection<string>>(UsedNamesParameter);
			// Counting starts at 1: if the template formats to names for 1 and 2 that are both in
			// UsedNames, i reaches 3 and that name is used.
			for (int i = 1; i < int.MaxValue; i++)
			{
				// 2）抽取格式化出来的名称
				string targetName = string.Format(System.Globalization.CultureInfo.CurrentCulture, targetNameTemplate, i);

				// 3）在没有被使用（重复）的情况下就可以直接塞入到名称属性
				if (!UsedNames.Contains(targetName))
				{
					Name = targetName;
					break;
				}
			}

			// 不成功，保障一个原则：名称不可为 null
			if (Name == null)
				Name = "";
		}

		#region Methods
		/// <summary>
		/// 对话框点击确定
		/// </summary>
		private void DialogOK()
		{
			DialogResult result = new DialogResult(ButtonResult.OK);
			// Only the OK path adds the name; a cancelled result carries no parameters.
			result.Parameters.Add(AppendRuntimeDeviceConfigViewModel.NameParameter, Name);

			Close(result);
		}

		/// <summary>
		/// 对话框点击取消
		/// </summary>
		private void DialogCancel()
		{
			Close(new DialogResult(ButtonResult.Cancel));
		}

		#endregion
	}
}
