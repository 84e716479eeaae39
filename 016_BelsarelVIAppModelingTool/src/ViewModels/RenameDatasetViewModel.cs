/*
 * Drives the dataset rename dialog. OnDialogOpened takes the current name from the dialog
 * parameters, and every change to Name refilters the saved dataset-name history that is offered as
 * suggestions. OK is enabled only while Name is non-empty. Pressing OK records the name in the
 * history and returns it under the same key it arrived on. Cancel returns a Cancel result with no
 * name.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// データセット名を変更するための対話ウインドウの ViewModel です
    /// </summary>
    public class RenameDatasetViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// [入力] 以前の名前が入ったキーを表します
        /// </summary>
        public const string DatasetNameParameter = "DatasetNameParameter";


        private string _Name;
        /// <summary>
        /// データセット名を表します
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                // The history filter below runs on every assignment, even when SetProperty finds
                // the value unchanged and raises no notification.
                SetProperty(ref _Name, value);
                // A null or empty name shows a copy of the whole history. Otherwise the
                // suggestions are a deferred, case-insensitive substring match that runs when the
                // view enumerates it, so "ab" against ["Abc", "xyz"] yields ["Abc"].
                if (string.IsNullOrEmpty(value))
                    FilteredDatasetNameHistories = new List<string>(AppConfig.DatasetNameHistory.Items);
                else
                    FilteredDatasetNameHistories = AppConfig.DatasetNameHistory.Items
                        .Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
            }
        }


        private IEnumerable<string> _FilteredDatasetNameHistories;
        /// <summary>
        /// 絞り込まれたデータセット名の履歴を表します
        /// </summary>
        public IEnumerable<string> FilteredDatasetNameHistories
        {
            get => _FilteredDatasetNameHistories;
            set => SetProperty(ref _FilteredDatasetNameHistories, value);
        }


        /// <summary>
        /// OK ボタンの処理
        /// </summary>
        public DelegateCommand OKCommand { get; }

        /// <summary>
        /// キャンセルボタンの処理
        /// </summary>
        public DelegateCommand CancelCommand { get; }


        private readonly AppConfig AppConfig;

        private readonly IResourceReader resourceReader;



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <exception cref="ArgumentNullException">いずれかのパラメータが null です</exception>
        public RenameDatasetViewModel(AppConfig appConfig, IResourceReader resourceReader)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // ObservesProperty re-queries the predicate whenever Name raises PropertyChanged, so
            // OK greys out as soon as the text is cleared.
            OKCommand = new DelegateCommand(OK, () => !string.IsNullOrEmpty(Name))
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
            Title = resourceReader.GetValue<string>("RenameDataset_Title");

            // Name is assigned last and through the property, so the first suggestion list and the
            // first OK state both come from the incoming name. A null or empty value leaves OK
            // disabled and shows the full history.
            Name = parameters.GetValue<string>(DatasetNameParameter);
        }


        private void OK()
        {
            var result = new DialogResult(ButtonResult.OK);
            // The result reuses the input key, so the caller reads the new name back under the
            // same constant it passed in.
            result.Parameters.Add(DatasetNameParameter, Name);

            // The name is stored in the history before the dialog closes, so later openings can
            // suggest it.
            AppConfig.DatasetNameHistory.Register(Name);

            Close(result);
        }

        private void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
