/*
 * Handles the workspace rename dialog. OnDialogOpened seeds Name from the parameters, and each
 * change to Name narrows the remembered workspace names to those containing the typed text. OK is
 * available only for a non-empty name. Choosing it saves the name into the workspace history and
 * passes it back under the input key. Cancel closes with a Cancel result only.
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
    /// ワークスペース名を変更するための対話ウインドウの ViewModel です
    /// </summary>
    public class RenameWorkspaceViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// [入力／出力] ワークスペース名が入ったキーを表します
        /// </summary>
        public const string WorkspaceNameParameter = "WorkspaceNameParameter";


        private string _Name;
        /// <summary>
        /// ワークスペース名を表します
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                // The suggestions below are recomputed on every assignment, whether or not
                // SetProperty reports a change.
                SetProperty(ref _Name, value);
                // An empty or null name yields a new list holding the whole history. Other text
                // gives a deferred, case-insensitive "contains" filter, so "ws" against ["WS-A",
                // "Main"] gives ["WS-A"] when the view enumerates it.
                if (string.IsNullOrEmpty(value))
                    FilteredWorkspaceNameHistories = new List<string>(AppConfig.WorkspaceNameHistory.Items);
                else
                    FilteredWorkspaceNameHistories = AppConfig.WorkspaceNameHistory.Items
                        .Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
            }
        }


        private IEnumerable<string> _FilteredWorkspaceNameHistories;
        /// <summary>
        /// 絞り込まれたワークスペース名の履歴を表します
        /// </summary>
        public IEnumerable<string> FilteredWorkspaceNameHistories
        {
            get => _FilteredWorkspaceNameHistories;
            set => SetProperty(ref _FilteredWorkspaceNameHistories, value);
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
        public RenameWorkspaceViewModel(AppConfig appConfig, IResourceReader resourceReader)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // Observing Name keeps the OK button's enabled state in step with the text as it is
            // typed.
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
            Title = resourceReader.GetValue<string>("RenameWorkspace_Title");

            // The incoming name goes through the property so that the initial suggestions and the
            // OK state are computed from it. A null or empty name leaves OK disabled and shows
            // every history entry.
            Name = parameters.GetValue<string>(WorkspaceNameParameter);
        }


        private void OK()
        {
            var result = new DialogResult(ButtonResult.OK);
            // The new name is returned under the key that carried the old one.
            result.Parameters.Add(WorkspaceNameParameter, Name);

            // Saving to the history before Close lets later renames offer this name.
            AppConfig.WorkspaceNameHistory.Register(Name);

            Close(result);
        }

        private void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
