/*
 * Backs the view that creates a project from a chosen task type, preset from the current
 * workspace. On each arrival it reads the task type from the navigation parameters and picks the
 * most recently updated dataset. From that dataset it derives a free default project name, and it
 * also fills the dataset list; the thumbnail follows the selected dataset name. Name edits filter
 * the project name history for suggestions, and CreateCommand needs both a name and a dataset.
 * Create rejects an existing name, builds the project with one preset task and its classes,
 * registers it, takes the project and dataset locks, and opens the project editor.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.Core.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Belsarel.VI.App.ModelingTool.ViewModels {
	/// <summary>
	/// "プロジェクトの作成（タスクから）"の ViewModel 定義を提供します。
	/// </summary>
	public class CreateProjectFromTaskViewModel : BindableBase, INavigationAware {
		/// <summary>
		/// This suffix is appended to the localized task type name to form both the preset task
		/// name and its first class name.
		/// </summary>
		private const string PRESET_TASK_NAME_SUFFIX = "-AI";  // プリセットで設定するタスク名の接尾辞

		/// <summary>
		/// タスクの種類を取得または設定します。
		/// </summary>
		public TaskType TaskType {
			get => _TaskType;
			set => SetProperty(ref _TaskType, value);
		}
		private TaskType _TaskType;

		/// <summary>
		/// プロジェクトの名前を取得または設定します。
		/// </summary>
		public string Name {
			get => _Name;
			set {
				// 値の検査
				if(string.IsNullOrEmpty(value)) {
					SetProperty(ref _Name, value);
					// An empty name shows the full project name history, copied into a new list at
					// this moment.
					this.FilteredProjectNameHistories = new List<string>(this.AppConfig.ProjectNameHistory.Items);
					return;
				}

				SetProperty(ref _Name, value);
				// A non-empty name keeps only history entries that contain it, ignoring case in
				// the current culture. The Where query is deferred and runs when the view
				// enumerates it.
				this.FilteredProjectNameHistories = this.AppConfig.ProjectNameHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
			}
		}
		private string _Name;     // Name プロパティの値

		/// <summary>
		/// プロジェクトのコメントを取得または設定します。
		/// </summary>
		public string Comment {
			get => this.comment;
			set => SetProperty(ref this.comment, value);
		}
		private string comment;

		/// <summary>
		/// データセットの名前を取得または設定します。
		/// </summary>
		public string DatasetName {
			get => this.datasetName;
			set {
				SetProperty(ref this.datasetName, value);
				// The thumbnail has no backing field, so this notification makes bound views
				// re-read it after every assignment, even when SetProperty saw no change.
				this.RaisePropertyChanged(nameof(this.DatasetThumbnailImage));
			}
		}
		private string datasetName;

		/// <summary>
		/// データセットのサムネール画像データを取得します。
		/// </summary>
		public BitmapSource DatasetThumbnailImage {
			get {
				// Finds the first workspace dataset whose name equals DatasetName exactly,
				// case-sensitive; a null or unknown name finds none and yields no image.
				var dataset = this.AppConfig.CurrentWorkspace.Datasets.FirstOrDefault(dataet => { return dataet.Name == this.DatasetName; });

				// 範囲外の場合
				if(null == dataset) return null;

				return dataset.ThumbnailImage;
			}
		}

		/// <summary>
		/// フィルタ適用後のプロジェクト名履歴の一覧を取得または設定します。
		/// </summary>
		public IEnumerable<string> FilteredProjectNameHistories {
			get => this.filteredProjectNameHistories;
			set => SetProperty(ref this.filteredProjectNameHistories, value);
		}
		private IEnumerable<string> filteredProjectNameHistories;

		/// <summary>
		/// データセットの名前の一覧を取得または設定します。
		/// </summary>
		public IEnumerable<string> DatasetNames {
			get => this.datasetNames;
			set => SetProperty(ref this.datasetNames, value);
		}
		private IEnumerable<string> datasetNames;

		/// <summary>
		/// 最終更新日時が最新のデータセット名を取得します。
		/// </summary>
		private string LatestDatasetName {
			// First throws InvalidOperationException on an empty dataset list, so callers rely on
			// the workspace having at least one dataset. OrderByDescending is stable, so among
			// datasets sharing the latest update date, the one listed first wins.
			get {
				// Note: AppConfig.CurrentWorkspace.Datasets.Count != 0 が保障されている

				// データセットを更新日時の降順でソートし、最初の要素の名前を返す
				return this.AppConfig.CurrentWorkspace.Datasets.OrderByDescending(dataet => { return dataet.UpdateDate; }).First().Name;
			}
		}

		/// <summary>
		/// "戻る(B)"のコマンドを取得します。
		/// </summary>
		public DelegateCommand BackCommand { get; private set; }

		/// <summary>
		/// "作成(C)"のコマンドを取得します。
		/// </summary>
		public DelegateCommand CreateCommand { get; private set; }


		/// <summary>
		/// <see cref="CreateProjectFromTaskViewModel"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="appConfig">アプリケーションの設定情報。</param>
		/// <param name="regionManager">ビューマネージャ。</param>
		/// <param name="dialogService">ダイアログサービス。</param>
		/// <param name="resourceReader">リソースリーダー。</param>
		public CreateProjectFromTaskViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader) {
			this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
			this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
			this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

			this.BackCommand = new DelegateCommand(this.back);
			// The create button re-checks both conditions whenever Name or DatasetName raises
			// PropertyChanged.
			this.CreateCommand = new DelegateCommand(this.create, () => { return (!string.IsNullOrEmpty(this.Name) && !string.IsNullOrEmpty(this.DatasetName)); })
				.ObservesProperty(() => this.Name).ObservesProperty(() => this.DatasetName);
		}


		/// <summary>
		/// ナビゲーションターゲットの決定処理を行います。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		/// <returns>常に true を返します。</returns>
		public bool IsNavigationTarget(NavigationContext navigationContext) {
			// Returning true lets Prism reuse this instance for every navigation to the view, so
			// OnNavigatedTo must reset all inputs each time.
			return true;
		}

		/// <summary>
		/// ナビゲーションが別のビューに遷移したときに呼び出されます。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		public void OnNavigatedFrom(NavigationContext navigationContext) {
			// Nothing is cleared on leaving, because the next OnNavigatedTo overwrites every
			// input.
			return;
		}

		/// <summary>
		/// ナビゲーションされたときに呼び出されます。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="navigationContext"/> が null です。
		/// </exception>
		public void OnNavigatedTo(NavigationContext navigationContext) {
			if(null == navigationContext) throw new ArgumentNullException(nameof(navigationContext));

			//------------------------------------------------
			// 初期値の設定
			//------------------------------------------------
			this.Name = this.getName();                                                       // プロジェクト名
			this.Comment = "";                                                                // プロジェクトコメント
			this.TaskType = navigationContext.Parameters.GetValue<TaskType>(NavigationParameterNames.TaskType);  // タスク種類
			// Setting Name above already filtered the history by the generated name. This line
			// replaces that result with the full history, so the view opens with every previous
			// name listed.
			this.FilteredProjectNameHistories = this.AppConfig.ProjectNameHistory.Items;
			// Setting DatasetName also raises the thumbnail change, so the preview shows the
			// latest dataset at once.
			this.DatasetName = this.LatestDatasetName;                              // 選択されたデータセットの名前

			//------------------------------------------------
			// データセットリストの初期化
			//------------------------------------------------
			this.DatasetNames = from dataset in this.AppConfig.CurrentWorkspace.Datasets select dataset.Name;
		}


		/// <summary>
		/// 前のビューに戻ります。
		/// </summary>
		private void back() {
			// プロジェクト新規作成ビューへ遷移する
			this.regionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, ViewNames.CreateProjectFromTaskView);
		}

		/// <summary>
		/// プロジェクト名を調整して返します。
		/// 該当名が存在する場合、末尾に連番を付加して返します。
		/// </summary>
		/// <returns>調整したプロジェクト名。</returns>
		private string getName() {
			// DatasetNames.Count != 0 が保障されている

			// 最終更新日時が最新のデータセット名に"-AI"を付けたものを初期プロジェクト名にする
			const string SUFFIX = "-AI";
			// For example, a latest dataset named "Parts" gives "Parts-AI".
			string name = this.LatestDatasetName + SUFFIX;

			// 入力されたプロジェクト名が既にデータベースに存在するかを確認する
			while(this.AppConfig.CurrentWorkspace.IsExistsProject(name)) {
				// The while body returns on every path, so it acts as a single check. If
				// "Parts-AI" is taken, "Parts-AI(1)", "Parts-AI(2)" and so on are tried, and the
				// first unused one is returned.
				for(int i = 1; i < int.MaxValue; i++) {
					string adjusted = name + "(" + i.ToString() + ")";

					if(!this.AppConfig.CurrentWorkspace.IsExistsProject(adjusted)) {
						// 末尾に連番を付けた名前が存在しない場合は、それを返す
						return adjusted;
					}
				}

				// This line is reached only when every numbered name up to int.MaxValue - 1
				// exists, and the empty name then leaves CreateCommand disabled.
				return "";
			}

			return name;
		}

		/// <summary>
		/// プロジェクトを作成します。
		/// </summary>
		private void create() {
			DialogParameters messageParameter = null;

			try {
				//------------------------------------------------
				// プロジェクト作成開始
				//------------------------------------------------

				// プロジェクト名がデータベースに存在するかを確認する
				if(this.AppConfig.CurrentWorkspace.IsExistsProject(this.Name)) {
					// A name already used by a project in the workspace stops creation with a
					// message, and nothing is built or locked.
					messageParameter = new DialogParameters {
						{ DialogParameterNames.MessageParameter, new MessageParameter() { Message = this.resourceReader.GetValue<string>("CreateProjectFromTask_Message004") } }
					};

					this.dialogService.ShowDialog(DialogNames.MessageDialog, messageParameter, result => { });
					return;
				}

				//------------------------------------------------
				// プロジェクトデータの作成
				//------------------------------------------------
				var now = DateTime.Now;
				// The creation and update dates share one timestamp, so a new project starts with
				// them equal.
				var project = new Project {
					Name = this.Name,
					Comment = this.Comment,
					DatasetName = this.DatasetName,
					CreateDate = now,
					UpdateDate = now,
					TaskDataSet = new TaskDataSet(),
				};

				// タスク名を作成
				string taskName = "";
				// Each of the four listed task types reads its own localized name. Any other value
				// leaves taskName empty, so the task and its first class are named by the suffix
				// alone.
				switch(this.TaskType) {
					case TaskType.Detection:
						taskName = this.resourceReader.GetValue<string>("CreateProjectFromTask_TaskTypeName001");
						break;

					case TaskType.Classification:
						taskName = this.resourceReader.GetValue<string>("CreateProjectFromTask_TaskTypeName002");
						break;

					case TaskType.Segmentation:
						taskName = this.resourceReader.GetValue<string>("CreateProjectFromTask_TaskTypeName003");
						break;

					case TaskType.AnomalyDetection:
						taskName = this.resourceReader.GetValue<string>("CreateProjectFromTask_TaskTypeName004");
						break;
				}

				var task = new TaskData {
					TaskType = this.TaskType,                                             // タスク種類を初期化
					Name = taskName + CreateProjectFromTaskViewModel.PRESET_TASK_NAME_SUFFIX,   // タスク名を初期化
				};

				// クラス情報を設定する
				task.AppendClass(new ClassData(taskName + CreateProjectFromTaskViewModel.PRESET_TASK_NAME_SUFFIX, TaskColor.GetClassColorByIndex(0)));

				// Detection tasks get a second class, named from the task name with a fixed
				// trailing character and given colour index 1. All other types keep only the class
				// at index 0.
				if(task.TaskType == TaskType.Detection) {
					// 分類、検知クラスの追加
					task.AppendClass(new ClassData(taskName + "ー", TaskColor.GetClassColorByIndex(1)));
				}

				// タスク情報を設定する
				project.TaskDataSet.AppendTask(task);

				this.AppConfig.CurrentWorkspace.AddProject(project);
				this.AppConfig.ProjectNameHistory.Register(project.Name);

				// プロジェクト編集ビューへ遷移する
				// The editor takes the project and its locks, as the project list's Open hands them;
				// the dataset lock is left out when another editor holds it.
				var projectLockFile = new LockFile(this.AppConfig.CurrentWorkspace.ProjectRootDirectoryPath, project.Name);
				projectLockFile.Lock(true);
				var datasetLockFile = new LockFile(this.AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, project.DatasetName);
				// Disposing before nulling releases the unused lock object at once, and the
				// parameter below then carries null.
				if(!datasetLockFile.Lock(false)) {
					datasetLockFile.Dispose();
					datasetLockFile = null;
				}
				// The mode entry marks this navigation with the task-creation constant. The
				// project, its name and both lock objects travel under the editor's own parameter
				// keys.
				var parameter = new NavigationParameters {
					{ NavigationParameterNames.Mode, NavigationParameterConstant.CreateProjectFromTask_Mode },
					{ NavigationParameterNames.ProjectName, project.Name },
					{ EditProjectViewModel.ProjectParameter, project },
					{ EditProjectViewModel.LockFileParameter, projectLockFile },
					{ EditProjectViewModel.DatasetLockFileParameter, datasetLockFile }
				};

				// Back navigates within the workspace's right-hand region, but this call opens the
				// editor in the main content region.
				this.regionManager.RequestNavigate(RegionNames.MainContent, ViewNames.ProjectEditorView, parameter);
			}
			catch(Exception ex) {
				// Any exception after the name check, from building the task to navigation, is
				// logged under a fixed id and reported with a generic failure message.
				LogManager.Logger.Error("CreateProjectFromTaskViewModel_002", ex);

				messageParameter = new DialogParameters {
					{ DialogParameterNames.MessageParameter, new MessageParameter() { Message = this.resourceReader.GetValue<string>("CreateProjectFromTask_Message002") } }
				};

				this.dialogService.ShowDialog(DialogNames.MessageDialog, messageParameter, result => { });
			}
		}


		//---------------------------------------------------------------------------
		// インスタンス変数
		//---------------------------------------------------------------------------
		/// <summary>
		/// アプリケーションの設定情報。
		/// </summary>
		private AppConfig AppConfig;

		/// <summary>
		/// ビューマネージャ。
		/// </summary>
		private IRegionManager regionManager;

		/// <summary>
		/// ダイアログサービス。
		/// </summary>
		private IDialogService dialogService;

		/// <summary>
		/// リソースリーダー。
		/// </summary>
		private IResourceReader resourceReader;
	}
}
