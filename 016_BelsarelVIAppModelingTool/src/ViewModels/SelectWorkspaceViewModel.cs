/*
 * The view model runs a dialog where the user opens, forgets or creates a workspace. Every path
 * that loads a workspace without error makes it AppConfig.CurrentWorkspace, adds it to the
 * workspace list, registers its name in the name history and closes the dialog. One filter string
 * narrows both the filter history and the workspace list through filterWorkspaceList, and the
 * typed new-workspace name narrows the name history. A workspace opens from a list item through
 * WorkspaceSelectedCommand or when SelectedWorkspaceFiles is assigned. Failures are logged and
 * reported in message dialogs instead of being rethrown.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Belsarel.VI.Core.Logging;
using System;
using System.Diagnostics;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// ワークスペースを選択する画面のViewModel
    /// </summary>
    public class SelectWorkspaceViewModel : DialogWindowViewModel
    {
        #region Fields

        /// <summary>
        /// Filter-history entries that contain the current WorkspaceNameFilter; the constructor
        /// fills it with the whole history.
        /// </summary>
        private IEnumerable<string> filteredWorkspaceNameFilters;
        private IEnumerable<Workspace> filteredWorkspaces;
        /// <summary>
        /// Assigning a non-empty list opens only its first path; any further entries are ignored.
        /// </summary>
        private IReadOnlyList<string>? selectedWorkspaceFiles;
        /// <summary>
        /// An empty filter means no filtering, so the constructor shows the full lists to match
        /// this starting value.
        /// </summary>
        private string workspaceNameFilter = "";

        private string? newWorkspaceName;
        private string? newWorkspaceLocation;
        /// <summary>
        /// Name-history suggestions for the new-workspace name box, narrowed by NewWorkspaceName.
        /// </summary>
        private IEnumerable<string> filteredWorkspaceNames;

        /// <summary>
        /// Shared application settings that every command reads and changes: current workspace,
        /// workspace list and the name and filter histories.
        /// </summary>
        private AppConfig AppConfig;
        private IDialogService dialogService;
        private IResourceReader resourceReader;

        #endregion

        #region Properties

        /// <summary>
        /// ワークスペース選択コマンド
        /// </summary>
        public DelegateCommand WorkspaceFilterConfirmedCommand { get; }

        /// <summary>
        /// ワークスペースの候補
        /// </summary>
        public IEnumerable<string> FilteredWorkspaceNameFilters
        {
            get => filteredWorkspaceNameFilters;
            set => SetProperty(ref filteredWorkspaceNameFilters, value, nameof(FilteredWorkspaceNameFilters));
        }

        /// <summary>
        /// フィルタ
        /// </summary>
        public string WorkspaceNameFilter
        {
            get => workspaceNameFilter;
            set
            {
                SetProperty(ref workspaceNameFilter, value, nameof(WorkspaceNameFilter));
                // The lists are filtered again on every assignment, because the return value of
                // SetProperty is ignored.
                filterWorkspaceList(value);
            }
        }

        /// <summary>
        /// フィルタリングされたワークスペースリスト
        /// </summary>
        public IEnumerable<Workspace> FilteredWorkspaces
        {
            get => filteredWorkspaces;
            set => SetProperty(ref filteredWorkspaces, value, nameof(FilteredWorkspaces));
        }

        /// <summary>
        /// 起動時にスキップするかどうか
        /// </summary>
        public bool SkipShowSlectWorksapceWindow
        {
            // Inverted mapping: ticking "skip" stores false in ShowSelectWorkspaceWindow. The
            // setter writes straight into AppConfig and raises no change notification.
            get => !AppConfig.ShowSelectWorkspaceWindow;
            set => AppConfig.ShowSelectWorkspaceWindow = !value;
        }

        /// <summary>
        /// Belsarel ワークスペース ファイルの拡張子にワイルドカードを付けた文字列
        /// </summary>
        public string WorkspaceFileFilterExtension
        {
            // A localized resource text followed by GlobalConstant.WorkspaceFileExtension.
            get => resourceReader.GetValue<string>("WorkspaceFileFilterExtension") + GlobalConstant.WorkspaceFileExtension;
        }

        /// <summary>
        /// 選択されたワークスペースファイルパス
        /// </summary>
        public IReadOnlyList<string>? SelectedWorkspaceFiles
        {
            get => selectedWorkspaceFiles;
            set
            {
                SetProperty(ref selectedWorkspaceFiles, value, nameof(SelectedWorkspaceFiles));
                // A null or empty list is only stored; no open is attempted.
                if (value != null && value.Any())
                {
                    openSelectedWorkspace();
                }
            }
        }


        /// <summary>
        /// ワークスペースを開くコマンド
        /// </summary>
        public DelegateCommand<Workspace> WorkspaceSelectedCommand { get; }

        /// <summary>
        /// ワークスペースパスを履歴から削除するコマンド
        /// </summary>
        public DelegateCommand<Workspace> RemoveWorkspaceHistoryCommand { get; }

        /// <summary>
        /// エクスプローラを開くコマンド
        /// </summary>
        public DelegateCommand<Workspace> OpenWorkspaceCommand { get; }


        /// <summary>
        /// 新規作成するワークスペースの名前
        /// </summary>
        public string? NewWorkspaceName
        {
            get => newWorkspaceName;
            set
            {
                SetProperty(ref newWorkspaceName, value, nameof(NewWorkspaceName));

                // Null or empty input shows a copy of the full history. Other input gives a lazy
                // case-insensitive substring filter that runs each time the view enumerates it.
                if (string.IsNullOrEmpty(value))
                {
                    // 入力が無い場合、履歴リストは全件使用
                    FilteredWorkspaceNames = new List<string>(AppConfig.WorkspaceNameHistory.Items);
                }
                else
                {
                    // 入力がある場合、入力値にマッチするワークスペース候補のみ使用
                    FilteredWorkspaceNames = AppConfig.WorkspaceNameHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
                }
            }
        }

        /// <summary>
        /// 新規作成するワークスペースを作成する場所
        /// </summary>
        public string? NewWorkspaceLocation
        {
            get => newWorkspaceLocation;
            set => SetProperty(ref newWorkspaceLocation, value, nameof(NewWorkspaceLocation));
        }

        /// <summary>
        /// フィルタリングされたワークスペース名
        /// </summary>
        public IEnumerable<string> FilteredWorkspaceNames
        {
            get => filteredWorkspaceNames;
            set => SetProperty(ref filteredWorkspaceNames, value, nameof(FilteredWorkspaceNames));
        }

        /// <summary>
        /// 現在選択中のワークスペースがある場合、その親ファイルパスを取得
        /// </summary>
        public string CurrentWorkspaceParentPath
        {
            // 前回まで開いていたワークスペースがあればその親パスを初期値とする
            get => AppConfig.CurrentWorkspace != null ? Directory.GetParent(AppConfig.CurrentWorkspace.Location).FullName : "";
        }

        /// <summary>
        /// 新規ワークスペースを作成するコマンド
        /// </summary>
        public DelegateCommand CreateWorkspaceCommand { get; }

        /// <summary>
        /// ナビゲーション画面を開くコマンド
        /// </summary>
        public DelegateCommand ShowNavigationCommand { get; }

        /// <summary>
        /// スキップ可能かどうか
        /// </summary>
        public bool SkipShowSelectWorkspaceWindowEnabled => AppConfig.Workspaces.Count > 0;

        #endregion

        #region CTor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="appConfig">アプリ設定</param>
        /// <param name="dialogService">ダイアログサービス</param>
        /// <exception cref="ArgumentNullException">引数にnull</exception>
        public SelectWorkspaceViewModel(AppConfig appConfig, IDialogService dialogService, IResourceReader resourceReader)
        {
            // Each dependency is required, and null throws ArgumentNullException before any
            // command is built.
            this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

            // Confirming the filter only records it in the filter history and does not filter
            // again.
            WorkspaceFilterConfirmedCommand = new DelegateCommand(onFilterConfirmed);

            // The starting lists are unfiltered, which matches the empty starting filter.
            FilteredWorkspaceNameFilters = AppConfig.WorkspaceNameFilterHistory.Items;
            FilteredWorkspaces = AppConfig.Workspaces;
            WorkspaceSelectedCommand = new DelegateCommand<Workspace>(a => 
            {
                // A null parameter is logged as a warning and ignored.
                if (a == null)
                {
                    LogManager.Logger.Warning("起動ワークスペースがnull。処理継続");
                    return;
                }

                try
                {
                    // Load runs before any AppConfig change, so a load failure leaves the current
                    // workspace, list and history as they were.
                    a.Load();

                    AppConfig.CurrentWorkspace = a;
                    AppConfig.AddWorkspace(a);
                    AppConfig.WorkspaceNameHistory.Register(a.Name);
                    // The dialog closes only after every config update has succeeded.
                    Close(new DialogResult());
                }
                catch(Exception ex)
                {
                    // The user sees the open error together with an offer to drop the entry. Only
                    // OK removes it; Cancel keeps the entry in the list.
                    LogManager.Logger.Error("ワークスペースを起動できない。", ex);

                    // メッセージ表示
                    if (DialogServices.ShowMessageDialog(
                        resourceReader.GetValue<string>("OpenWorkspaceErrorMessage") + Environment.NewLine + resourceReader.GetValue<string>("DeleteWorkspaceConfirmMessage"),
                        "",
                        VI.App.Common.Components.Prism.ViewModels.MessageStyle.OkCancel,
                        defaultFocus: MessageDefaultFocus.NoActive)
                            == ButtonResult.OK)
                    {
                        // OKならWorkspaceリストから削除する
                        LogManager.Logger.Debug($"Workspaceをリストから削除");
                        // RemoveWorkspaceHistoryCommand is assigned later in this constructor, but
                        // the lambda runs only when the command executes, after construction has
                        // finished.
                        RemoveWorkspaceHistoryCommand.Execute(a);
                    }
                }
            });

            RemoveWorkspaceHistoryCommand = new DelegateCommand<Workspace>(a =>
            {
                if (a == null)
                {
                    LogManager.Logger.Warning("起動ワークスペースがnull。処理継続");
                    return;
                }

                // Removing the workspace from AppConfig does not update the list on screen. With
                // an empty filter FilteredWorkspaces is a separate copy, so the filter is run
                // again and a new sequence is published.
                AppConfig.RemoveWorkspace(a);

                // ワークスペースのフィルタリングを再度やっておく
                filterWorkspaceList(WorkspaceNameFilter);
            });

            // UseShellExecute hands the workspace's Location to the shell, which opens it with its
            // default handler. Any failure is logged and reported in a message dialog.
            OpenWorkspaceCommand = new DelegateCommand<Workspace>(a =>
            {
                try
                {
                    // エクスプローラを開く
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = a.Location,
                        UseShellExecute = true
                    };

                    Process.Start(startInfo);
                }
                catch(Exception ex)
                {
                    LogManager.Logger.Error("エクスプローラ起動失敗。", ex);

                    // エラーメッセージ
                    var parameters = new DialogParameters()
                    {
                        { "MessageParameter", new MessageParameter(){ Message = resourceReader.GetValue<string>("LaunchExplorerError") } }
                    };

                    // The dialog's result is not used.
                    dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                }
            });

            // ナビゲーション画面を開く
            ShowNavigationCommand = new DelegateCommand(() =>
            {
                // Opens the navigation dialog with NavigationType.None and ignores its result.
                DialogParameters parameters = new DialogParameters()
                {
                    { "NavigationType", NavigationType.None }
                };

                dialogService.ShowDialog("NavigationViewModel", parameters, result => { });
            });


            // The starting suggestions are the full name history, which matches the empty starting
            // NewWorkspaceName.
            FilteredWorkspaceNames = AppConfig.WorkspaceNameHistory.Items;

            CreateWorkspaceCommand = new DelegateCommand(() =>
            {
                // These asserts rest on the canExecute check below, which requires both values to
                // be non-empty.
                Debug.Assert(NewWorkspaceLocation != null);
                Debug.Assert(NewWorkspaceName != null);

                // Workspace統合ファイル作成及びWorkspaceロード

                string workspaceLocation = Path.Combine(NewWorkspaceLocation, FileUtils.ToValidFileName(NewWorkspaceName));
                // The target folder is the chosen location plus the name made file-safe by
                // FileUtils.ToValidFileName. If that folder already exists, only an error is shown
                // and nothing is created.
                if(Directory.Exists(workspaceLocation))
                {
                    // 存在する場合、エラーメッセージ表示のみ
                    DialogParameters parameters = new DialogParameters()
                    {
                        { "MessageParameter", new MessageParameter(){ Message = resourceReader.GetValue<string>("CreateWorkspaceAlreadyExistsError") } }
                    };

                    dialogService.ShowDialog("MessageViewModel", parameters, result => { });
                    return;
                }

                // 作成してもよいか確認
                DialogParameters confirmParams = new DialogParameters()
                {
                    {
                        "MessageParameter",
                        new MessageParameter()
                        {
                            Message = resourceReader.GetValue<string>("CreateWorkspaceConfirmMessage"),
                            MessageDetail = workspaceLocation,
                            MessageStyle = VI.App.Common.Components.Prism.ViewModels.MessageStyle.OkCancel
                        }
                    }
                };

                // Creation happens only inside the confirmation callback and only for OK; any
                // other button does nothing.
                dialogService.ShowDialog("MessageViewModel", confirmParams, result =>
                {
                    if (result.Result == ButtonResult.OK)
                    {
                        try
                        {
                            // The workspace keeps the raw name the user typed, while its folder
                            // uses the file-safe form.
                            Workspace workspace = new Workspace(this.newWorkspaceName, workspaceLocation);
                            // Setup runs before Load on the new workspace. An exception from
                            // either skips all AppConfig updates and shows the creation error
                            // instead.
                            workspace.Setup();

                            workspace.Load();

                            AppConfig.CurrentWorkspace = workspace;
                            AppConfig.AddWorkspace(workspace);
                            AppConfig.WorkspaceNameHistory.Register(workspace.Name);

                            // ダイアログを閉じる
                            Close(new DialogResult());
                        }
                        catch(Exception ex)
                        {
                            LogManager.Logger.Error("ワークスペース作成異常。", ex);

                            // メッセージ表示
                            var parameters = new DialogParameters()
                            {
                                { "MessageParameter", new MessageParameter(){ Message = resourceReader.GetValue<string>("CreateWorkspaceErrorMessage") } }
                            };

                            dialogService.ShowDialog("MessageViewModel", parameters, d => { });
                        }
                    }
                });
            }, () =>
            {
                // Name,Locationが両方指定されている場合に作成可能とする
                if (string.IsNullOrEmpty(NewWorkspaceName))
                {
                    // Creating needs a name, a location and an existing location folder.
                    // ObservesProperty re-checks this only when NewWorkspaceName or
                    // NewWorkspaceLocation changes, not when the file system changes.
                    return false;
                }
                if(string.IsNullOrEmpty(NewWorkspaceLocation))
                {
                    return false;
                }
                if (!Directory.Exists(NewWorkspaceLocation))
                {
                    return false;
                }

                return true;
            }).ObservesProperty(() => NewWorkspaceName).ObservesProperty(() => NewWorkspaceLocation);
            // Assigned after the command exists, so its observer sees the starting location. The
            // value is the parent of the current workspace's folder, or empty when there is none;
            // for a Location of C:\ws\A it is C:\ws.
            NewWorkspaceLocation = CurrentWorkspaceParentPath;
        }

        #endregion

        #region DialogWindowViewModel

        /// <inheritdoc/>
        public override void OnDialogClosed()
        {

        }

        /// <inheritdoc/>
        public override void OnDialogOpened(IDialogParameters parameters)
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Empty filters are never put into the filter history.
        /// </summary>
        private void onFilterConfirmed()
        {
            if (!string.IsNullOrEmpty(WorkspaceNameFilter))
            {
                AppConfig.WorkspaceNameFilterHistory.Register(WorkspaceNameFilter);
            }
        }

        /// <summary>
        /// An empty value restores the full filter history and a fresh copy of the workspace list.
        /// Other values apply a case-insensitive substring match; for example, "ab" keeps a
        /// workspace named "MyAbc".
        /// </summary>
        private void filterWorkspaceList(string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                FilteredWorkspaceNameFilters = AppConfig.WorkspaceNameFilterHistory.Items;
                FilteredWorkspaces = new List<Workspace>(AppConfig.Workspaces);
                return;
            }

            // リストのフィルタリング（TextBoxは1つなので、単体文字列によるフィルタリングでよいとする）

            var filter = value;

            // Both results are lazy Where sequences over AppConfig, so the view sees the
            // collections as they are when it enumerates them.
            FilteredWorkspaceNameFilters = AppConfig.WorkspaceNameFilterHistory.Items.Where(item => item.Contains(filter, StringComparison.CurrentCultureIgnoreCase));

            FilteredWorkspaces = AppConfig.Workspaces.Where(item => item.Name.Contains(filter, StringComparison.CurrentCultureIgnoreCase));
        }

        private void openSelectedWorkspace()
        {
            // Reached only from the SelectedWorkspaceFiles setter, which checks that the list is
            // non-null and non-empty.
            Debug.Assert(SelectedWorkspaceFiles != null);

            try
            {
                // The workspace is built from the first file path. Config updates follow only if
                // loading succeeds.
                var workspace = Workspace.Load(SelectedWorkspaceFiles[0]);
                AppConfig.CurrentWorkspace = workspace;
                AppConfig.AddWorkspace(workspace);
                AppConfig.WorkspaceNameHistory.Register(workspace.Name);

                // ダイアログを閉じる
                Close(new DialogResult());
            }
            catch (Exception ex)
            {
                // A failed open leaves AppConfig unchanged and keeps the dialog open after the
                // error message.
                LogManager.Logger.Error("ワークスペースを開けない。", ex);

                var parameters = new DialogParameters()
                {
                    { "MessageParameter", new MessageParameter(){ Message = resourceReader.GetValue<string>("SelectWorkspaceErrorMessage") } }
                };

                dialogService.ShowDialog("MessageViewModel", parameters, result => { });
            }
        }


        #endregion
    }
}
