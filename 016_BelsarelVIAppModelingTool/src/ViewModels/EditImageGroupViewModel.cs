/*
 * Dialog view model used both to add a new image group and to rename an existing one.
 * OnDialogOpened picks the mode from the EditType parameter and sets the title, the initial name
 * and the OK button label to match. Each change to Name refilters the group name history from
 * AppConfig into FilteredImageGroupNames, and OK is enabled only while Name is non-empty. OK
 * returns the name under GroupNameParameter and registers it in the history; Cancel closes without
 * parameters.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public class EditImageGroupViewModel : DialogWindowViewModel
	{
		public const string GroupNameParameter = nameof(GroupNameParameter);

		/// <summary>
		/// 設定ファイル
		/// </summary>
		AppConfig AppConfig;

		/// <summary>
		/// リソースリーダー
		/// </summary>
		IResourceReader resourceReader;

		/// <summary>
		/// 編集タイプ
		/// </summary>
		ImageGroupEditType EditType;



		/// <summary>
		/// グループ名
		/// </summary>
		public string Name
		{
			get => _Name;
			set
			{
				this.SetProperty(ref this._Name, value);

				// An empty name shows a copy of the whole history. Otherwise Where keeps items
				// containing the typed text, ignoring case: typing "ab" keeps "Lab1" and "ABC" but
				// not "Cat". The Where result is lazy and reads the history each time it is
				// enumerated.
				if (string.IsNullOrEmpty(value))
					this.FilteredImageGroupNames = new List<string>(this.AppConfig.ImageGroupNameHistory.Items);
				else
					this.FilteredImageGroupNames = this.AppConfig.ImageGroupNameHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
			}
		} string _Name;


		/// <summary>
		/// グループ名履歴
		/// </summary>
		public IEnumerable<string> FilteredImageGroupNames
		{
			get => _FilteredImageGroupNames;
			set => this.SetProperty(ref this._FilteredImageGroupNames, value);
		} IEnumerable<string> _FilteredImageGroupNames;


		/// <summary>
		/// OKコマンドテキスト
		/// </summary>
		public string OKCommandText
		{
			get => _OKCommandText;
			set => this.SetProperty(ref this._OKCommandText, value);
		} string _OKCommandText;


		/// <summary>
		/// OKコマンド
		/// </summary>
		public DelegateCommand OKCommand { get; }
		
		/// <summary>
		/// 取消コマンド
		/// </summary>
		public DelegateCommand CancelCommand { get; }



		/// <summary>
		/// 新しいインスタンスを生成
		/// </summary>
		/// <param name="appConfig">設定</param>
		/// <param name="resourceReader">リソースリーダー</param>
		/// <exception cref="ArgumentNullException"></exception>
		public EditImageGroupViewModel(AppConfig appConfig, IResourceReader resourceReader)
		{
			this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
			this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

			//コマンドを作成
			this.OKCommand = new DelegateCommand(OK, () => !string.IsNullOrEmpty(this.Name)).ObservesProperty(() => this.Name);
			this.CancelCommand = new DelegateCommand(Cancel);
		}


		/// <summary>
		/// OnDialogOpened処理
		/// </summary>
		/// <param name="parameters">パラメーター</param>
		/// <exception cref="ArgumentNullException"></exception>
		public override void OnDialogOpened(IDialogParameters parameters)
		{
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));
			this.ResizeMode = ResizeMode.NoResize;
			// The mode is read under the key "EditType", taken from nameof of this field rather
			// than a public constant, so the caller must pass it under that exact name. Any value
			// other than NewGroup takes the rename branch.
			this.EditType = parameters.GetValue<ImageGroupEditType>(nameof(this.EditType));
			if (this.EditType == ImageGroupEditType.NewGroup)
			{
				this.Title = this.resourceReader.GetValue<string>("Strings.Title.AddingNewImageGroup");
				// Assigning through the setter also fills FilteredImageGroupNames with the full
				// history and leaves OK disabled until a name is typed.
				this.Name = "";
				this.OKCommandText = this.resourceReader.GetValue<string>("Strings.Label.Add");
			}
			else
			{
				this.Title = this.resourceReader.GetValue<string>("Strings.Title.EdittingImageGroupName");
				// In rename mode the current name prefills the box, and the setter filters the
				// history by it at once.
				this.Name = parameters.GetValue<string>(GroupNameParameter);
				this.OKCommandText = this.resourceReader.GetValue<string>("Strings.Label.Rename");
			}
		}



		/// <summary>
		/// OK処理
		/// </summary>
		void OK()
		{
			var dialogResult = new DialogResult(ButtonResult.OK);
			dialogResult.Parameters.Add(GroupNameParameter, this.Name);
			// The name is registered before Close, so the history holds it when the caller reads
			// the result.
			this.AppConfig.ImageGroupNameHistory.Register(this.Name);
			this.Close(dialogResult);
		}

		/// <summary>
		/// 取消処理
		/// </summary>
		void Cancel() => this.Close(new DialogResult(ButtonResult.Cancel));

	}
}
