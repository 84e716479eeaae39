/*
 * Runs a dialog that renames a runtime device while refusing names already taken. OnDialogOpened
 * loads the list of used names and then the starting name. OK stays disabled while Name is empty
 * or appears in that list. OK hands the chosen name back under the same key it came in on, Cancel
 * returns a Cancel result alone, and no name history is kept.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// 実行デバイスの名前を変更するための対話ウインドウの ViewModel
    /// </summary>
    public class RenameRuntimeDeviceConfigViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// [入力] 使用されている実行デバイス名の一覧のキーを表します
        /// </summary>
        public const string UsedNamesParameter = "UsedNamesParameter";

        /// <summary>
        /// [入力／出力] 実行デバイス名のキーを表します。
        /// </summary>
        public const string NameParameter = "NameParameter";


        private string _Name;
        /// <summary>
        /// 実行デバイス名を取得／設定します
        /// </summary>
        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }


        /// <summary>
        /// May stay null when no list is supplied, in which case names are checked only for
        /// emptiness.
        /// </summary>
        private IReadOnlyCollection<string> _UsedNames;
        /// <summary>
        /// 既に使用されている実行デバイス名の一覧を取得／設定します
        /// </summary>
        public IReadOnlyCollection<string> UsedNames
        {
            get => _UsedNames;
            set => SetProperty(ref _UsedNames, value);
        }


        /// <summary>
        /// OK ボタンの処理
        /// </summary>
        public DelegateCommand OKCommand { get; }

        /// <summary>
        /// キャンセルボタンの処理
        /// </summary>
        public DelegateCommand CancelCommand { get; }


        private readonly IResourceReader resourceReader;



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <exception cref="ArgumentNullException">いずれかのパラメータが null です</exception>
        public RenameRuntimeDeviceConfigViewModel(IResourceReader resourceReader)
        {
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // With UsedNames {"CPU", "GPU0"}, typing "GPU0" disables OK and "GPU1" enables it. A
            // null UsedNames skips the duplicate check entirely.
            OKCommand = new DelegateCommand(OK, () =>
            {
                if (string.IsNullOrEmpty(Name))
                    return false;

                if (UsedNames != null && UsedNames.Contains(Name))
                    return false;

                return true;
            })
                .ObservesProperty(() => Name);
            CancelCommand = new DelegateCommand(Cancel);
        }


        /// <summary>
        /// 対話が開かれた時の処理
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// パラメータがありません
        /// </exception>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            ResizeMode = ResizeMode.NoResize;
            Title = resourceReader.GetValue<string>("RenameRuntimeDeviceConfig_Title");

            // UsedNames must be assigned before Name. Setting Name is what triggers the OK
            // re-query, and that query has to see the taken names.
            UsedNames = parameters.GetValue<IReadOnlyCollection<string>>(UsedNamesParameter);

            Name = parameters.GetValue<string>(NameParameter);
        }


        private void OK()
        {
            var result = new DialogResult(ButtonResult.OK);
            // The edited name is returned under the key that supplied the starting name.
            result.Parameters.Add(NameParameter, Name);

            Close(result);
        }

        private void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
