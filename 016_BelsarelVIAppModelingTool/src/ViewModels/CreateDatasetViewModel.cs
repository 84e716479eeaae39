/*
 * Backs the view for creating a new dataset in the current workspace. As the name is typed,
 * previously used dataset names are filtered into suggestions, and CreateCommand stays disabled
 * while the name is empty. Arriving at the view clears the inputs and raises the title flag, and
 * leaving lowers it. On create, the name is checked against the workspace and a lock file is taken
 * for it. The dataset is then added, its name recorded in the history, and the dataset and lock
 * are passed to the dataset view.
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

namespace Belsarel.VI.App.ModelingTool.ViewModels {
	/// <summary>
	/// "データセットの作成"の ViewModel 定義を提供します。
	/// </summary>
	public class CreateDatasetViewModel : BindableBase, INavigationAware {
		/// <summary>
		/// ウィンドウのタイトルを表示するかどうかを示す値を取得または設定します。
		/// </summary>
		public bool ShowTitleEx {
			get => _ShowTitleEx;
			set => SetProperty(ref _ShowTitleEx, value);
		}
		private bool _ShowTitleEx;

		/// <summary>
		/// ナビゲーションにおける、同じコンテンツへの遷移を定義する方法を示す値を取得または設定します。
		/// </summary>
		public NavigationType NavigationType {
			get => _NavigationType;
			set => SetProperty(ref _NavigationType, value);
		}
		private NavigationType _NavigationType;

		/// <summary>
		/// データセットの名前を取得または設定します。
		/// </summary>
		public string Name {
			get => _Name;
			set {
				// 値の検査
				if(string.IsNullOrEmpty(value)) {
					// A null or empty name clears the filter, so the suggestion list becomes the
					// whole dataset name history.
					SetProperty(ref _Name, value);
					FilteredDatasetNames = this.AppConfig.DatasetNameHistory.Items;
					return;
				}

				SetProperty(ref _Name, value);
				// The list keeps only history entries that contain the typed text, ignoring case
				// in the current culture; typing "ab" keeps "Lab1" and "ABC" but drops "Test".
				// Where is deferred, so the matching runs whenever the view enumerates the list.
				FilteredDatasetNames = this.AppConfig.DatasetNameHistory.Items.Where(item => item.Contains(value, StringComparison.CurrentCultureIgnoreCase));
			}
		}
		private string _Name;

		/// <summary>
		/// フィルタ適用後のデータセット名の一覧を取得または設定します。
		/// </summary>
		public IEnumerable<string> FilteredDatasetNames {
			get => this.filteredDatasetNames;
			set => SetProperty(ref this.filteredDatasetNames, value);
		}
		private IEnumerable<string> filteredDatasetNames;

		/// <summary>
		/// データセットのコメントを取得または設定します。
		/// </summary>
		public string Comment {
			get => this.comment;
			set => SetProperty(ref this.comment, value);
		}
		private string comment;

		/// <summary>
		/// "作成(C)"のコマンドを取得します。
		/// </summary>
		public DelegateCommand CreateCommand { get; }


		/// <summary>
		/// <see cref="CreateDatasetViewModel"/> クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="appConfig">アプリケーションの設定情報。</param>
		/// <param name="regionManager">ビューマネージャ。</param>
		/// <param name="dialogService">ダイアログサービス。</param>
		/// <param name="resourceReader">リソースリーダー。</param>
		public CreateDatasetViewModel(AppConfig appConfig, IRegionManager regionManager, IDialogService dialogService, IResourceReader resourceReader) {
			this.AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
			this.regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
			this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
			this.resourceReader = resourceReader ?? throw new ArgumentNullException(nameof(resourceReader));

			// ObservesProperty re-runs the can-execute check whenever Name raises PropertyChanged,
			// so the create button turns on once the name is non-empty.
			this.CreateCommand = new DelegateCommand(this.createDataset, () => { return !string.IsNullOrEmpty(this.Name); })
				.ObservesProperty(() => this.Name);
		}


		/// <summary>
		/// ナビゲーションされたときに呼び出されます。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		public void OnNavigatedTo(NavigationContext navigationContext) {
			this.ShowTitleEx = true;
			this.NavigationType = NavigationType.CreateDataset;
			// Because IsNavigationTarget returns true, Prism reuses this instance, so each arrival
			// clears the previous input. The empty name also resets the suggestions to the full
			// history and disables CreateCommand.
			this.Name = "";
			this.Comment = "";
		}

		/// <summary>
		/// ナビゲーションターゲットの決定処理を行います。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		/// <returns>常に true。</returns>
		public bool IsNavigationTarget(NavigationContext navigationContext) {
			return true;
		}

		/// <summary>
		/// ナビゲーションが別のビューに遷移したときに呼び出されます。
		/// </summary>
		/// <param name="navigationContext">ナビゲーションコンテキスト。</param>
		public void OnNavigatedFrom(NavigationContext navigationContext) {
			this.ShowTitleEx = false;
		}


		/// <summary>
		/// データセットを作成します。
		/// </summary>
		private void createDataset() {
			DialogParameters messageParameter = null;

			try {
				// データセットの存在チェック
				if(this.AppConfig.CurrentWorkspace.IsExistsDataset(this.Name)) {
					messageParameter = new DialogParameters {
						{ DialogParameterNames.MessageParameter, new MessageParameter() { Message = this.resourceReader.GetValue<string>("CreateDataset_Message004") } }
					};

					// An existing name stops here with a message, and no lock is taken and nothing
					// is added.
					this.dialogService.ShowDialog(DialogNames.MessageDialog, messageParameter, result => { });
					return;
				}

				var now = DateTime.Now;
				// The lock is keyed by the dataset root directory and the new name. It is created
				// before the inner try so that the finally block can release it on any path that
				// does not hand it on.
				var datasetLock = new LockFile(this.AppConfig.CurrentWorkspace.DatasetRootDirectoryPath, this.Name);

				try {
					// When Lock returns false, nothing is created and no message is shown, and the
					// finally block disposes the lock object.
					if(datasetLock.Lock(false)) {
						var dataset = new Dataset {
							Name = this.Name,
							Comment = this.Comment,
						};

						this.AppConfig.CurrentWorkspace.AddDataset(dataset);
						this.AppConfig.DatasetNameHistory.Register(dataset.Name);

						var navigationParameter = new NavigationParameters {
							{ NavigationParameterNames.Dataset, dataset },
							{ NavigationParameterNames.LockFile, datasetLock }
						};

						// The dataset view receives the new dataset and the held lock through the
						// navigation parameters.
						this.regionManager.RequestNavigate(RegionNames.WorkspaceViewRightContent, ViewNames.DatasetView, navigationParameter);
						// Clearing the local variable hands the lock to the target view, so the
						// finally block skips Dispose. If any step above throws first, the
						// variable is still set and the lock is released.
						datasetLock = null;
					}
				}
				finally {
					datasetLock?.Dispose();
				}
			}
			catch(Exception ex) {
				// Any exception from the existence check, locking, adding or navigation lands
				// here, after the inner finally has released any lock not handed on. It is logged
				// under a fixed id and a generic failure message is shown.
				LogManager.Logger.Error("CreateDatasetViewModel_002", ex);

				messageParameter = new DialogParameters {
					{ DialogParameterNames.MessageParameter, new MessageParameter() { Message = this.resourceReader.GetValue<string>("CreateDataset_Message002") } }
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
