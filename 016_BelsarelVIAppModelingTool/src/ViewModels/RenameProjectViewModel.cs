/*
 * Runs the project rename dialog. The name passed in through ProjectNameParameter seeds Name, and
 * each edit of Name rebuilds the list of matching project names from the stored history. OK is
 * allowed only for a non-empty name. On OK the name is registered in that history and sent back
 * under the same key, while Cancel closes with a Cancel result only.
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
    /// プロジェクト名を変更するための対話ウインドウの ViewModel です
    /// </summary>
    public class RenameProjectViewModel : DialogWindowViewModel
    {
        /// <summary>
        /// [入力／出力] 名前
        /// </summary>
        public const string ProjectNameParameter = "ProjectNameParameter";


        private string _Name;
        /// <summary>
        /// プロジェクト名を表します
        /// </summary>
        public string Name
        {
            get => _Name;
            set
            {
                // SetProperty's result is ignored, so the suggestion list is rebuilt even when the
                // same text is assigned again.
                SetProperty(ref _Name, value);
                // Empty or null input lists every remembered project name as a fresh list. Any
                // other text keeps only the entries containing it regardless of case, e.g. "pro"
                // keeps "MyProject" and drops "Demo". This filter is lazy and is evaluated when
                // enumerated.
                if (string.IsNullOrEmpty(value))
                    FilteredProjectNameHistories = new List<string>(AppConfig.ProjectNameHistory.Items);
                else
                    FilteredProjectNameHistories = AppConfig.ProjectNameHistory.Items
                        .Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
            }
        }


        private IEnumerable<string> _FilteredProjectNameHistories;
        /// <summary>
        /// 絞り込まれたプロジェクト名の履歴を表します
        /// </summary>
        public IEnumerable<string> FilteredProjectNameHistories
        {
            get => _FilteredProjectNameHistories;
            set => SetProperty(ref _FilteredProjectNameHistories, value);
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
        public RenameProjectViewModel(AppConfig appConfig, IResourceReader resourceReader)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // Because Name is observed, clearing the field disables OK at once and typing a
            // character enables it again.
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
            Title = resourceReader.GetValue<string>("RenameProject_Title");

            // Setting Name through the property rather than the field fills the suggestions and
            // refreshes OK for the initial name. A null or empty name leaves OK disabled and shows
            // the full history.
            Name = parameters.GetValue<string>(ProjectNameParameter);
        }


        private void OK()
        {
            var result = new DialogResult(ButtonResult.OK);
            // Output goes under the same key as the input, matching its input/output role.
            result.Parameters.Add(ProjectNameParameter, Name);

            // Registering before Close means the name is already in the history when the caller
            // handles the result.
            AppConfig.ProjectNameHistory.Register(Name);

            Close(result);
        }

        private void Cancel()
        {
            Close(new DialogResult(ButtonResult.Cancel));
        }
    }
}
