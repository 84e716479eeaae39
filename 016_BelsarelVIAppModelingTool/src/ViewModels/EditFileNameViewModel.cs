/*
 * Dialog view model for editing an image file name. OnDialogOpened loads the incoming name from
 * the dialog parameters and a snapshot of the file name history from AppConfig. The FileName
 * setter passes each non-empty value through FileUtils.ToValidFileName. OK returns the name under
 * FileNameParameter and registers it in the history, while Cancel closes with no parameters.
 * OnDialogOpened must run before the properties hold any data.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
	public class EditFileNameViewModel : DialogWindowViewModel
	{
		/// <summary>
		/// The same key carries the incoming name read in OnDialogOpened and the outgoing name
		/// added to the OK result, so callers write and read one key.
		/// </summary>
		public const string FileNameParameter = nameof(FileNameParameter);

		/// <summary>
		/// 設定ファイル
		/// </summary>
		AppConfig AppConfig;

		/// <summary>
		/// リソースリーダー
		/// </summary>
		IResourceReader resourceReader;



		/// <summary>
		/// ファイル名
		/// </summary>
		public string FileName
		{
			get => _FileName;
			set
			{
				// Null or empty values are stored unchanged, which keeps OK disabled; every other
				// value is stored only after conversion.
				if (!string.IsNullOrEmpty(value))
					value = FileUtils.ToValidFileName(value);
				this.SetProperty(ref this._FileName, value);
			}
		} string _FileName;



		/// <summary>
		/// 過去のファイル名
		/// </summary>
		public IEnumerable<string> FileNameHistories
		{
			get => _FileNameHistories;
			set => this.SetProperty(ref this._FileNameHistories, value);
		} IEnumerable<string> _FileNameHistories;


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
		public EditFileNameViewModel(AppConfig appConfig, IResourceReader resourceReader)
		{
			this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
			this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

			//コマンドを作成
			this.OKCommand = new DelegateCommand(OK, () => !string.IsNullOrEmpty(this.FileName)).ObservesProperty(() => this.FileName);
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

			// The title comes from the resource reader by key, so it follows the current resource
			// strings rather than a literal.
			this.Title = this.resourceReader.GetValue<string>("Strings.Title.EdittingImageFileName");
			this.ResizeMode = ResizeMode.NoResize;

			this.FileName = parameters.GetValue<string>(FileNameParameter);
			// The List constructor copies the current history items, so a name registered by OK in
			// this dialog does not change the list already shown.
			this.FileNameHistories = new List<string>(this.AppConfig.ImageFileNameHistory.Items);
		}



		/// <summary>
		/// OK処理
		/// </summary>
		void OK()
		{
			var dialogResult = new DialogResult(ButtonResult.OK);
			dialogResult.Parameters.Add(FileNameParameter, this.FileName);
			// The name is registered before Close, so the history already holds it when the caller
			// receives the result.
			this.AppConfig.ImageFileNameHistory.Register(this.FileName);
			this.Close(dialogResult);
		}

		/// <summary>
		/// 取消処理
		/// </summary>
		void Cancel() => this.Close(new DialogResult(ButtonResult.Cancel));
	}
}
