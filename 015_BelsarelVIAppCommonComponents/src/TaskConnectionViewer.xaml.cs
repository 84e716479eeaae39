/*
 * Draws a task hierarchy as a grid of TaskBlock controls joined by connector lines, and lets the
 * user rewire parent/child links by clicking contacts. Setting EditTaskDataSet runs DrawingTask,
 * which lays out the blocks, draws the connectors, locks rewiring while any task is training, and
 * normalizes each task's crop and mask processors for its new parent. Connection editing takes two
 * clicks. The first sets IsEditingConnection, which hides contacts that cannot be targets and
 * draws a temporary line that follows the mouse. The second writes the new parent and class filter
 * into the TaskData and redraws everything. The viewer also renders its canvas to an image cropped
 * to the drawn content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Prism.Services.Dialogs;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Package;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// TaskConnectionViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class TaskConnectionViewer : UserControl, INotifyPropertyChanged
    {
        #region 画面広域で使用されるフィールド
        /// <summary>EditTaskDataSetの依存関係プロパティ</summary>
        public static readonly DependencyProperty EditTaskDataSetProperty;
        /// <summary>SelectedTaskDataの依存関係プロパティ</summary>
        public static readonly DependencyProperty SelectedTaskDataProperty;
        /// <summary>Task間の接続がロックされているか</summary>
        private bool _isLockingTaskConnection;
        /// <summary>TaskDataとTaskBlockの対応</summary>
        private Dictionary<TaskData, TaskBlock> _taskViewDictinary;
        /// <summary>TaskBlock間のコネクタDictionary</summary>
        private Dictionary<ContactData, Dictionary<ContactData, ConnectorPath>> _connectionDictionary;
        /// <summary>ルートTask</summary>
        private TaskData _rootTaskData;
        /// <summary>状態保存用のフィールド</summary>
        private bool _isSelectedTaskConnection;
        /// <summary>状態保存用のフィールド</summary>
        private ConnectorPath _endPathTmp;
        /// <summary>状態保存用のフィールド</summary>
        private List<ContactData> _connectionContactDatas;
        /// <summary>選択された入力に接続している接続線</summary>
        private IList<ConnectorPath> _connectPath;

        /// <summary>
        /// プロパティ変更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so
        /// IsLockingTaskConnection's setter raises the event for "IsLockingTaskConnection" without
        /// passing a string.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// TaskBlockクリック時
        /// </summary>
        public event EventHandler TaskBlockClick;
        /// <summary>
        /// 非同期描写が終了
        /// </summary>
        public event EventHandler FinishAsyncDrawing;
        #endregion
        /// <summary>
        /// 編集中のデータセット
        /// </summary>
        public TaskDataSet EditTaskDataSet
        {
            get { return (TaskDataSet)GetValue(EditTaskDataSetProperty); }
            set { SetValue(EditTaskDataSetProperty, value); }
        }
        /// <summary>
        /// 選択中のTaskData
        /// </summary>
        public TaskData SelectedTaskData
        {
            get { return (TaskData)GetValue(SelectedTaskDataProperty); }
            set { SetValue(SelectedTaskDataProperty, value); }
        }

        /// <summary>IsEditableの依存関係プロパティ</summary>
        public static readonly DependencyProperty IsEditableProperty;
        /// <summary>
        /// 編集可能か。
        /// </summary>
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        /// <summary>
        /// Task間の接続がロックされているか
        /// </summary>
        public bool IsLockingTaskConnection
        {
            get { return _isLockingTaskConnection; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged; only
            // LockTaskConnection assigns it.
            private set { _isLockingTaskConnection = value; NotifyPropertyChanged(); }
        }
        /// <summary>
        /// 接続線の一覧を取得
        /// </summary>
        private List<ConnectorPath> _connectors
        {
            // Flattens every inner dictionary of _connectionDictionary into one list of all drawn
            // connector lines. Before the first draw the dictionary is null and the property
            // returns null; SetPathAnimation treats that as nothing to do.
            get
            {
                var list = new List<ConnectorPath>();
                if (_connectionDictionary == null) return null;
                foreach (var paths in _connectionDictionary.Values)
                {
                    list.AddRange(paths.Values);
                }
                return list;
            }
        }

        /// <summary>
        /// 先頭の入力(Input)に接続している出力(Output)をすべて取得する。
        /// </summary>
        /// <param name="taskBlock">指定したTaskブロック</param>
        /// <returns>先頭の入力(Input)に接続している出力(Output)のリスト</returns>
        private List<ContactData> GetConnectInputContacts(TaskBlock taskBlock)
        {
            // Looks up only the block's first top contact, which is the key CreateConnectPath uses
            // for the lines entering a child. The result is that entry's inner keys, the parent
            // output contacts. A block with no top contacts or no drawn lines gives an empty list.
            var connectInputContacts = new List<ContactData>();
            if (taskBlock.TopContacts.Count > 0)
            {
                var contact = taskBlock.TopContacts.First();
                if (_connectionDictionary.ContainsKey(contact))
                {
                    foreach (var connectInputContact in _connectionDictionary[contact])
                    {
                        connectInputContacts.Add(connectInputContact.Key);
                    }
                }
            }

            return connectInputContacts;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TaskConnectionViewer()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// ルートTaskを取得
        /// </summary>
        public TaskBlock GetFirstTask()
        {
            // Null when no dataset is drawn or the hierarchy had a single level, because
            // _rootTaskData is then null or was never set; GetTaskBlock(null) matches no task
            // name.
            return GetTaskBlock(_rootTaskData?.Name);
        }

        #region 非同期な画面生成の準備
        /// <summary>
        /// 各親Taskの子タスクの総数を算出。
        /// </summary>
        /// <param name="childrenDictionary">key = 親タスク値 = 子タスク</param>
        /// <param name="taskName">タスク名</param>
        /// <returns>子タスクの総数</returns>
        private static int GetTaskWidth(IReadOnlyDictionary<string, List<string>> childrenDictionary, string taskName)
        {

            // Recursive width estimate: a task counts as the larger of its own child count (at
            // least 1) and the widest of its children's estimates. Example: A has children B and
            // C, B has D, E, F; width(B) = max(3, 1, 1, 1) = 3, width(A) = max(2, 3, 1) = 3.
            // DrawingTask replaces these values bottom-up afterwards, so only leaves keep this
            // result.
            if (childrenDictionary.ContainsKey(taskName))
            {

                return childrenDictionary[taskName]
                    .Select(tmpName => GetTaskWidth(childrenDictionary, tmpName))
                    .Prepend(Math.Max(childrenDictionary[taskName].Count, 1))
                    .Max();
            }
            // A name with no entry counts as one column.
            return 1;
        }

        /// <summary>
        /// TaskBlock描写のInnerメソッド
        /// </summary>
        /// <param name="dataset">Taskデータセット</param>
        private void DrawingTask(TaskDataSet dataset)
        {
            // Each redraw builds new dictionaries and new TaskBlocks, so blocks and lines from an
            // earlier draw are discarded; callers that held a block look it up again afterwards.
            _taskViewDictinary = new Dictionary<TaskData, TaskBlock>();
            _connectionDictionary = new Dictionary<ContactData, Dictionary<ContactData, ConnectorPath>>();
            // Removes grid rows and columns as well as children, because they are rebuilt from the
            // new hierarchy's depth and width.
            TaskControlCanvas.Children.Clear();
            TaskControlCanvas.ColumnDefinitions.Clear();
            TaskControlCanvas.RowDefinitions.Clear();
            ConnectedPathCanvas.Children.Clear();

            // A null dataset leaves both canvases empty and the grid without rows or columns, so
            // the size set below becomes 0 by 0.
            if (dataset != null)
            {
                // The hierarchy is indexed by depth: later code reads dic[0], dic[1] and
                // dic[tmpDepth] for tmpDepth from 0 to Count-1, so the keys must run consecutively
                // from 0.
                var dic = dataset.GetHierarchyTaskDictionary();
                var units = dic.Values;
                var isExistTraining = false;
                if (dic.Count > 1)
                {
                    // The first task at depth 1 becomes the root returned by GetFirstTask. With
                    // only one depth level _rootTaskData keeps its value from the previous draw.
                    _rootTaskData = dic[1].FirstOrDefault();
                }
                #region Taskの親子関係をリストで表現
                // 親子関係リストを作成。親：子子子
                // key:上時Task名 value = 下側のtask名のList
                var childrenDictionary = units.SelectMany(taskDataList => taskDataList).ToDictionary(taskData => taskData.Name, taskData => new List<string>());
                foreach (var taskData in units.SelectMany(tasks => tasks).Where(data => data.HasParent() && data.ParentTaskName != null))
                {
                    // A task without a ParentTaskName is a root and is no one's child. Every other
                    // ParentTaskName must be the name of a task in the dataset. Otherwise the
                    // indexer throws KeyNotFoundException.
                    childrenDictionary[taskData.ParentTaskName].Add(taskData.Name);
                }
                #endregion
                #region Taskの親子関係から親子関係を走査して各Taskの占める列数を算出
                // 各タスクの占める数を求める
                var taskWidth = childrenDictionary.Keys.ToDictionary(taskName => taskName, taskName => GetTaskWidth(childrenDictionary, taskName));

                // Walks the depths from the deepest up, so each child's final width is set before
                // its parent sums them. Continuing the GetTaskWidth example: D, E, F and C are
                // leaves and stay 1, B becomes 1+1+1 = 3, A becomes 3+1 = 4, so A spans every
                // column its descendants need.
                for (var tmpDepth = dic.Count - 1; tmpDepth >= 0; tmpDepth--)
                {
                    foreach (var taskData in dic[tmpDepth])
                    {
                        var tmpChildrenName = childrenDictionary[taskData.Name];
                        if (tmpChildrenName.Any())
                        {
                            taskWidth[taskData.Name] = tmpChildrenName.Sum(childrenTaskName => taskWidth[childrenTaskName]);
                        }
                    }
                }
                #endregion
                #region Taskの占める列数から最大列数を求める
                // One star-sized row per depth level. The column count is the widest level,
                // measured as the sum of the final widths of that level's tasks.
                var maxX = 0;
                foreach (var tasks in units)
                {
                    TaskControlCanvas.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                    maxX = Math.Max(tasks.Where(taskData => taskWidth.ContainsKey(taskData.Name))
                        .Sum(taskData => taskWidth[taskData.Name]), maxX);
                }
                // Adds columns until their count reaches maxX. The grid was cleared above, so this
                // gives exactly maxX star-sized columns.
                while (maxX > TaskControlCanvas.ColumnDefinitions.Count)
                {
                    TaskControlCanvas.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }
                #endregion
                #region Taskのx位置をtaskにひもづける
                // Per-parent running offset: how many columns the parent's already placed children
                // have used.
                var tmpTaskRight = units.SelectMany(taskDataList => taskDataList).ToDictionary(taskData => taskData.Name, taskData => 0);
                var taskPositionXDictionary = new Dictionary<string, int>();

                // キャンバス上でタスクが配置すべき位置を計算する。
                foreach (var units2 in dic)
                {
                    var tmpDepth = units2.Key;
                    var tmpX = 0; // 最初は最左端、以降右方向に行く。

                    foreach (var taskData in units2.Value)
                    {
                        // Depth 0 is centred: with maxX = 4, (4 - 1) / 2 = 1 by integer division.
                        // Depth 1 tasks are packed left to right, each advancing tmpX by its
                        // width. Deeper tasks are placed under their parent at the parent's column
                        // plus that parent's running offset.
                        if (tmpDepth == 0)
                        {
                            tmpX = (maxX - 1) / 2;
                            taskPositionXDictionary.Add(taskData.Name, tmpX);
                        }
                        else if (tmpDepth == 1)
                        {
                            // Example with maxX = 4: A, width 4, goes to column 0, and the next
                            // depth-1 task would start at column 4.
                            var width = taskWidth[taskData.Name];
                            taskPositionXDictionary.Add(taskData.Name, tmpX);
                            tmpX = tmpX + width;
                        }
                        else
                        {
                            // The parent's column must already be in taskPositionXDictionary, so
                            // its depth has to be enumerated before this one; otherwise the
                            // indexer throws. Example: A at column 0 with children B (width 3) and
                            // C (width 1): B gets 0 + 0 = 0 and the offset becomes 3, then C gets
                            // 0 + 3 = 3.
                            tmpX = taskPositionXDictionary[taskData.ParentTaskName] + tmpTaskRight[taskData.ParentTaskName];
                            tmpTaskRight[taskData.ParentTaskName] += taskWidth[taskData.Name];
                            taskPositionXDictionary.Add(taskData.Name, tmpX);
                        }
                    }
                }
                #endregion
                // TaskControlCanvasに対して、Row,Columnの計算を行ってBoxをaddしていく
                foreach (var unit in dic)
                {
                    var depth = unit.Key;
                    foreach (var taskData in unit.Value)
                    {
                        // TaskDataをTaskBlockにバインドする
                        var taskBlock = new TaskBlock
                        {
                            TaskData = taskData
                        };
                        //Taskの位置をCanvasに反映する
                        var positionX = taskPositionXDictionary[taskData.Name];
                        // イベント設定
                        taskBlock.Click += TaskBlock_Click;
                        // IsEditable is read only here and in SetContextMenu, when blocks are
                        // created. Changing it later affects blocks only after the next redraw.
                        // Without these handlers no connection editing can start.
                        if (IsEditable)
                        {
                            taskBlock.ContactMouseLeftDown += TaskBlock_ContactMouseLeftDown;
                            taskBlock.BottomAllContactMouseLeftDown += TaskBlock_BottomAllContactMouseLeftDown;
                        }

                        taskBlock.IsTraining = taskData.IsTraining;
                        SetContextMenu(taskBlock);
                        TaskControlCanvas.Children.Add(taskBlock);
                        // Keys are the TaskData instances from the dataset.
                        // GetTaskBlockLocationPoint(TaskData) indexes by instance, while
                        // GetTaskBlock searches by name.
                        _taskViewDictinary.Add(taskData, taskBlock);
                        Grid.SetRow(taskBlock, depth);
                        Grid.SetColumn(taskBlock, positionX);
                        if (taskData.IsTraining)
                        {
                            isExistTraining = true;
                        }
                    }
                }

                // Any task that is training locks connection edits for the whole view.
                // UpdateTrainingStatus later recomputes this.
                LockTaskConnection(isExistTraining);
            }
            else
            {
                // Clears the root so GetFirstTask returns null for an empty view.
                _rootTaskData = null;
            }
            // Each grid column is given 150 and each row 180 device-independent units, so the
            // canvas grows with the hierarchy. Example: 4 columns and 3 levels give 600 by 540.
            TaskControlCanvas.Width = 150 * TaskControlCanvas.ColumnDefinitions.Count;
            TaskControlCanvas.Height = 180 * TaskControlCanvas.RowDefinitions.Count;

            // Connectorの描写
            if (dataset != null)
            {
                DrawingConnector();
                UpdateLayout();

                // Called on the UI thread at ContextIdle priority, so work queued at higher
                // priorities, such as layout and rendering, is processed before FinishAsyncDrawing
                // is raised to listeners.
                Dispatcher.Invoke(new Action(() =>
                {
                     FinishAsyncDrawing?.Invoke(this, EventArgs.Empty);}),  DispatcherPriority.ContextIdle, null);
            }
            // Runs even when dataset is null. It reads EditTaskDataSet rather than the parameter
            // and returns early when that is null.
            InitTraining();
        }
        #endregion

        /// <summary>
        /// Taskの右クリックメニューの設定
        /// </summary>
        private void SetContextMenu(TaskBlock tb)
        {
            // Read-only views get no context menu at all. InputImage tasks get an empty menu, so
            // they can be neither renamed nor deleted.
            if (IsEditable)
            {
                // Connector animation pauses while a block's context menu is open and resumes when
                // it closes.
                tb.ContextMenuOpening += (sender, e) => { SetPathAnimation(_connectors, false); };
                tb.ContextMenuClosing += (sender, e) => { SetPathAnimation(_connectors, true); };
                var cm = new ContextMenu();
                if (tb.TaskData.TaskType != TaskType.InputImage)
                {
                    var renameMenuItem = new MenuItem()
                    {
                        Header = new ResourceDictionaryReader(null).GetValue<string>("RenameTask"),
                        Icon = new Image() { Source = new ResourceDictionaryReader(null).GetValue<BitmapImage>(@"/Reflective;component/Resource/Image/RenameTask.png") }
                    };
                    renameMenuItem.Click += (v, w) =>
                    {
                        RenameTask(tb.TaskData);
                    };
                    cm.Items.Add(renameMenuItem);

                    var deleteMenuItem = new MenuItem()
                    {
                        Header = new ResourceDictionaryReader(null).GetValue<string>("DeleteTaskWithConnectedPath"),
                        Icon = new Image() { Source = new ResourceDictionaryReader(null).GetValue<BitmapImage>(@"/Reflective;component/Resource/Image/DeleteUnitWithConnection.png") }
                    };
                    deleteMenuItem.Click += (v, w) =>
                    {
                        DeleteTask(tb.TaskData);
                    };

                    cm.Items.Add(deleteMenuItem);
                }

                tb.ContextMenu = cm;
            }
        }

        /// <summary>
        /// 指定したTaskの名前を変更する。
        /// </summary>
        /// <param name="renameTask">名前変更対象のTaskData</param>
        private void RenameTask(TaskData renameTask)
        {
            if (IsLockingTaskConnection)
            {
                Prism.DialogServices.ShowMessageDialog(new ResourceDictionaryReader(null).GetValue<string>("CanNotEditTaskInTrainingMessage"), "");
                return;
            }

            var parameters = new DialogParameters
            {
                { "TaskNameParameter", renameTask.Name },
                { "TaskDatasetParameter", EditTaskDataSet }
            };
            // Opens the dialog registered as "RenameTaskViewModel" with the current name and the
            // dataset. The new name is read back from the same "TaskNameParameter" key in the
            // result.
            var result = Prism.DialogServices.ShowDialog("RenameTaskViewModel", parameters);
            if (result != null && result.Result == ButtonResult.OK)
            {
                // Only an OK result renames, and the rename goes through the dataset by name; a
                // cancelled or null result changes nothing.
                EditTaskDataSet.RenameTask(renameTask.Name, result.Parameters.GetValue<string>("TaskNameParameter"));
            }
        }

        #region Task削除

        /// <summary>
        /// 指定したTaskDataSetを削除する。
        /// </summary>
        /// <param name="deleteTask">削除対象のTaskData</param>
        private void DeleteTask(TaskData deleteTask)
        {
            // While a task is training, a message is shown and the dataset is left untouched.
            if (IsLockingTaskConnection)
            {
                Prism.DialogServices.ShowMessageDialog(new ResourceDictionaryReader(null).GetValue<string>("CanNotEditTaskInTrainingMessage"), "");
                return;
            }

            var workDataSet = EditTaskDataSet;
            // When the dataset holds exactly two tasks, deletion is refused with a message.
            if (workDataSet.Tasks.Count == 2)
            {
                Prism.DialogServices.ShowMessageDialog(new ResourceDictionaryReader(null).GetValue<string>("NeedTaskExists"), "");
                return;
            }
            var deleteTaskBlock = GetTaskBlock(deleteTask.Name);
            if (deleteTaskBlock == null)
            {
                return;
            }
            // These values are read before RemoveTask, because afterwards the task is gone from
            // the dataset and its children have been re-parented.
            var isSelected = deleteTaskBlock.IsSelected;
            // Holds the selected task's parent name. It is compared with the deleted name later to
            // tell whether the selection was a direct child of the deleted task.
            var tmpSelectedTaskName = SelectedTaskData?.ParentTaskName;
            // Only tasks that are both among GetChildTasks' results and directly parented to the
            // deleted task are re-parented below.
            var needChildTasks = TaskDataSet.GetTaskNames(TaskDataSet.GetChildTasks(deleteTask, _taskViewDictinary.Keys.ToList())).ToList();
            var parentTaskName = deleteTask.ParentTaskName;
            var parentUseClasses = deleteTask.ParentTaskUseClassNames;
            TaskData deleteTaskData = null;
            foreach (var tmpTask in workDataSet.Tasks)
            {
                if (tmpTask.Name == deleteTask.Name)
                {
                    deleteTaskData = tmpTask;
                }
                // Each direct child is moved up to the deleted task's parent and takes over the
                // deleted task's class filter. Example: for root → X → Y, deleting X makes Y's
                // parent the root, using X's former filter.
                if (needChildTasks.Contains(tmpTask.Name) && tmpTask.ParentTaskName == deleteTask.Name)
                {
                    tmpTask.ParentTaskName = parentTaskName;
                    tmpTask.ParentTaskUseClassNames = parentUseClasses;
                }
            }

            // deleteTaskData is the dataset's own instance with the same name. If no name matched,
            // it is still null here.
            workDataSet.RemoveTask(deleteTaskData);

            // When the deleted block was selected, selection moves to its parent block. If there
            // is no parent block, or the parent is an InputImage task, it moves to the first
            // non-InputImage task that has a block.
            if (isSelected)
            {
                // GetTaskBlock searches _taskViewDictinary, so this finds a block only if the
                // parent still has one in the current view.
                var parenTask = GetTaskBlock(parentTaskName);
                if (parenTask != null && parenTask.TaskType != TaskType.InputImage)
                {
                    TaskBlockClick?.Invoke(parenTask, System.EventArgs.Empty);
                }
                else
                {
                    // 親がいないならほかのTaskを選択状態にする
                    foreach (var taskData in workDataSet.Tasks)
                    {
                        // InputImage tasks are skipped as selection targets, matching the empty
                        // context menu they get.
                        if (taskData.TaskType != TaskType.InputImage)
                        {
                            var taskBlock = GetTaskBlock(taskData.Name);
                            if (taskBlock != null)
                            {
                                TaskBlockClick?.Invoke(taskBlock, System.EventArgs.Empty);
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // The selection was a direct child of the deleted task and has just been
                // re-parented, so its update event is raised with false.
                if (tmpSelectedTaskName == deleteTask.Name)
                {
                    var taskData = SelectedTaskData;
                    taskData?.CallProcessingParametersValueUpdatedEvent(false);
                }
            }
        }
        #endregion

        #region Taskのクリックイベント
        /// <summary>
        /// Task描写コントロールクリック時のイベント
        /// </summary>
        /// <param name="sender">送り主</param>
        /// <param name="e">送り主から送られてきた値</param>
        private void TaskBlock_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // During connection editing, clicks go to the contact handlers, and a block click does
            // not change the selection.
            if (!IsEditingConnection)
            {
                var taskBlock = (TaskBlock)sender;
                TaskBlockClick?.Invoke(taskBlock, e);
            }
        }
        #endregion

        /// <summary>
        /// Taskを接続する線を引く
        /// </summary>
        private void DrawingConnector()
        {
            // Clears only the line canvas; the blocks stay.
            ConnectedPathCanvas.Children.Clear();

            // A root (no ParentTaskName) has no connector.
            foreach (var taskData in _taskViewDictinary.Keys.Where(taskData => taskData.HasParent() && taskData.ParentTaskName != null))
            {
                // Before drawing, the child's class filter is pruned to classes the parent still
                // has, and the pruned list is written back into the TaskData.
                if (taskData.ParentTaskName != null && taskData.ParentTaskUseClassNames != null)
                {
                    //親タスクに存在しないクラスを使用クラスから除外する。
                    var parentClass = GetTaskBlock(taskData.ParentTaskName).TaskData.ClassList.Select(c => c.ClassName).ToList();
                    // Works on a copy, so the loop below can read the original list while removing
                    // from the copy.
                    var useClass = new List<string>(taskData.ParentTaskUseClassNames);
                    foreach (var className in taskData.ParentTaskUseClassNames)
                    {
                        if (!parentClass.Contains(className))
                        {
                            useClass.Remove(className);
                        }
                    }

                    // A filter covering all parent classes, or none of them, is stored as null,
                    // which CreateConnectPath reads as connected to every class. Example: parent
                    // classes {OK, NG} with filter {NG, Old} prunes to {NG} and is kept; filter
                    // {OK, NG} becomes null.
                    if (useClass.Count == parentClass.Count || useClass.Count == 0)
                    {
                        useClass = null;
                    }

                    taskData.ParentTaskUseClassNames = useClass;
                }

                // Forces layout before each path so that TranslatePoint in
                // GetTaskBlockLocationPoint returns the blocks' current grid positions.
                UpdateLayout();
                CreateConnectPath(taskData);
            }
        }

        /// <summary>
        /// Taskの接続パスを作成する
        /// </summary>
        private void CreateConnectPath(TaskData taskData)
        {
            // Both blocks must exist; GetTaskBlock returns null for an unknown name and the calls
            // below would then throw.
            var parentTask = GetTaskBlock(taskData.ParentTaskName);
            var childTask = GetTaskBlock(taskData.Name);

            // A child's lines always end at its first top contact, which is also the outer key in
            // _connectionDictionary. Any earlier entry is removed so Add below cannot hit a
            // duplicate key.
            var childTaskTopContact = childTask.TopContacts.First();
            if (_connectionDictionary.ContainsKey(childTaskTopContact))
            {
                _connectionDictionary.Remove(childTaskTopContact);
            }
            // Contact points are relative to their block. Adding the block's canvas position turns
            // them into ConnectedPathCanvas coordinates.
            var childTaskTopContactPoint = childTaskTopContact.RelativePoint.Value;
            var childTaskPoint = GetTaskBlockLocationPoint(childTask);
            var parentTaskPoint = GetTaskBlockLocationPoint(parentTask);
            var connectClassNames = taskData.ParentTaskUseClassNames?.ToList();
            // A null filter draws one line per parent class. When the parent has no parent itself,
            // it draws a single line from its first output.
            if (connectClassNames == null)
            {
                connectClassNames = new List<string>();

                // Example: a parent with classes {A, B} and no parent of its own gets one line
                // from A's contact. If it has a parent, it gets lines from both A and B.
                if (!parentTask.TaskData.HasParent())
                {
                    connectClassNames.AddRange(parentTask.TaskData.ClassList.Select(c => c.ClassName).Take(1));
                }
                else
                {
                    connectClassNames.AddRange(parentTask.TaskData.ClassList.Select(c => c.ClassName));
                }
            }

            var pathDictionary = new Dictionary<ContactData, ConnectorPath>();
            foreach (var className in connectClassNames)
            {
                var endPath = new ConnectorPath
                {
                    IsPathDashArray = true,
                    IsPathAnimation = true,
                    PathColor = System.Windows.Media.Colors.DarkCyan
                };

                ConnectedPathCanvas.Children.Add(endPath);

                // Each line starts at the parent's bottom contact for that class. The inner
                // dictionary is keyed by that contact, so two class names resolving to the same
                // contact would make Add throw.
                var bottomClassContact = parentTask.GetBottomClassCintact(className);
                var bottomClassContactPosition = bottomClassContact.RelativePoint.Value;
                endPath.StartPoint = new Point(parentTaskPoint.X + bottomClassContactPosition.X, parentTaskPoint.Y + bottomClassContactPosition.Y);
                // The end point sits 10 units below the child's top contact.
                endPath.EndPoint = new Point(childTaskPoint.X + childTaskTopContactPoint.X, childTaskPoint.Y + childTaskTopContactPoint.Y + 10);
                endPath.EndPointSize = 0;
                pathDictionary.Add(bottomClassContact, endPath);
            }
            // Structure: child's top contact → (parent's bottom contact → line). Editing code uses
            // this to find the lines entering an input.
            _connectionDictionary.Add(childTaskTopContact, pathDictionary);
        }
        /// <summary>
        /// 指定したTaskからTaskViewを取得する
        /// </summary>
        /// <param name="taskName">タスク名</param>
        /// <returns></returns>
        public TaskBlock GetTaskBlock(string taskName)
        {
            // Linear search by name; it returns the first match, or null when no drawn task has
            // that name.
            foreach (var task in _taskViewDictinary)
            {
                if (task.Key.Name == taskName)
                {
                    return task.Value;
                }
            }
            return null;
        }
        #region 接続編集のプロパティ
        /// <summary>
        /// 接続編集中か。
        /// </summary>
        private bool IsEditingConnection
        {
            get { return _isSelectedTaskConnection; }
            set
            {
                // Turning editing off undoes everything turning it on did. It restores lines
                // hidden by the last input click, shows every contact again, restarts animation,
                // detaches the mouse and key handlers, removes the temporary line and forgets the
                // first-click contacts.
                _isSelectedTaskConnection = value;
                if (!value)
                {
                    // 非表示にした接続線を元に戻す
                    SetDashedPathVisibility(_connectPath, Visibility.Visible);

                    // 編集モードを終了する。
                    foreach (var unitVM in _taskViewDictinary)
                    {
                        unitVM.Value.TopContactsVisibility = Visibility.Visible;
                        unitVM.Value.BottomContactsVisibility = Visibility.Visible;
                    }
                    SetPathAnimation(_connectors, true);
                    // Callers set this to true only from branches where it is false, so each
                    // handler is attached once per editing session and detached here.
                    EditerCanvas.MouseMove -= DrawingTmpEndPathMove;
                    EditerCanvas.KeyDown -= EditerCanvasKeyDown;
                    //編集中なら編集線を消す
                    if (ConnectedPathCanvas.Children.Contains(_endPathTmp))
                    {
                        // The temporary line is removed only if it is still on the canvas. A
                        // redraw clears the canvas anyway.
                        ConnectedPathCanvas.Children.Remove(_endPathTmp);
                    }
                    _endPathTmp = null;
                    _connectionContactDatas = null;
                }
                else
                {
                    // 編集モードを開始する
                    SetPathAnimation(_connectors, false);
                    // Mouse moves now drag the temporary line, and Esc on EditerCanvas cancels
                    // editing.
                    EditerCanvas.MouseMove += new MouseEventHandler(DrawingTmpEndPathMove);
                    EditerCanvas.KeyDown += new KeyEventHandler(EditerCanvasKeyDown);
                }
            }
        }

        #endregion
        #region 接続編集のコントロールイベント

        /// <summary>
        /// Connectorスデータクリック時の処理
        /// </summary>
        /// <param name="value">送り主</param>
        /// <param name="e">送り主から送られた値</param>
        private void TaskBlock_ContactMouseLeftDown(object value, System.EventArgs e)
        {
            // The contact handler was attached only when IsEditable. The sender is the clicked
            // ContactData, not the block.
            var cData = (ContactData)value;
            // 編集中の場合
            if (IsEditingConnection)
            {
                // A second click completes the connection. UpdateConnection ends editing before
                // changing any data.
                UpdateConnection(cData);
            }
            else
            { // 初めてクリックされた場合
                // Stored for UpdateConnection. Setting IsEditingConnection to false later clears
                // it.
                _connectionContactDatas = new List<ContactData> { cData };
                //編集モード状態にする。
                IsEditingConnection = true;
                // For an input contact, its existing lines are hidden while editing (an input with
                // no line, such as an ImageProcessing task's, has none to hide). All top
                // contacts are hidden, as are the bottom contacts of the tasks GetChildTasks
                // returns for this task.
                if (cData.ContactType == ContactType.Input)
                {
                    // The lines currently entering this input are hidden while it is rewired, and
                    // IsEditingConnection restores them when editing ends. An input with no drawn
                    // lines yields null, which SetDashedPathVisibility ignores.
                    _connectPath = _connectionDictionary.TryGetValue(cData, out var paths) ? paths.Values.ToList() : null;
                    SetDashedPathVisibility(_connectPath, Visibility.Collapsed);
                    // GetChildTasks is given the drawn TaskData list, and the bottom contacts of
                    // the tasks it returns are hidden.
                    var parents = TaskDataSet.GetChildTasks(cData.ParentTask, _taskViewDictinary.Keys.ToList());
                    foreach (var unitVM in _taskViewDictinary)
                    {
                        unitVM.Value.TopContactsVisibility = Visibility.Collapsed;
                        if (parents.Contains(unitVM.Key))
                        {
                            unitVM.Value.BottomContactsVisibility = Visibility.Collapsed;
                        }
                    }
                }
                else if (cData.ContactType == ContactType.Output)
                {
                    // Starting from an output, every other output is hidden, and the top contacts
                    // of the tasks GetParentTasks returns for this task are hidden as well.
                    var childTask = EditTaskDataSet.GetParentTasks(cData.ParentTask);
                    foreach (var unitVM in _taskViewDictinary)
                    {
                        unitVM.Value.BottomContactsVisibility = Visibility.Collapsed;
                        if (childTask.Contains(unitVM.Key))
                        {
                            unitVM.Value.TopContactsVisibility = Visibility.Collapsed;
                        }
                    }
                }

                // The temporary line is dashed yellow, unlike the dark-cyan lines drawn by
                // CreateConnectPath. It starts as a 10-unit stub at the clicked contact until the
                // mouse moves.
                var endPath = new ConnectorPath
                {
                    IsPathDashArray = true,
                    PathColor = System.Windows.Media.Colors.Yellow
                };
                var startTaskPoint = GetTaskBlockLocationPoint(cData.ParentTask);
                var startPoint = cData.RelativePoint.Value;
                endPath.StartPoint = new Point(startTaskPoint.X + startPoint.X, startTaskPoint.Y + startPoint.Y);
                endPath.EndPoint = new Point(startTaskPoint.X + startPoint.X, startTaskPoint.Y + startPoint.Y + 10);
                endPath.EndPointSize = 0;
                // IsUpToDown is set to true when the drag starts from an output contact and false
                // when it starts from an input.
                endPath.IsUpToDown = cData.ContactType == ContactType.Output;
                ConnectedPathCanvas.Children.Add(endPath);
                _endPathTmp = endPath;
            }
        }

        /// <summary>
        /// 編集開始時のコネクタと指定したコネクタのタスク間を接続する
        /// </summary>
        /// <param name="cData">2回目にクリックされたコネクタ</param>
        private void UpdateConnection(ContactData cData)
        {
            // The first-click contacts are copied to a local before IsEditingConnection is set to
            // false, because that setter nulls _connectionContactDatas.
            var workDataSet = EditTaskDataSet;
            var startEndCds = _connectionContactDatas;

            //編集モード状態を終了する
            IsEditingConnection = false;

            // If the second click is an input, the first contacts are outputs. Their task becomes
            // the parent, their classes are the ones to connect, and the second-click task becomes
            // the child.
            var parentTask = startEndCds.First().ParentTask;
            var connectClassNames = new List<string>();
            foreach (var contact in startEndCds)
            {
                connectClassNames.Add(contact.ClassName);
            }
            // childTask starts as the task of the contact clicked second.
            var childTask = cData.ParentTask;

            //クリックされたのが出力側ならば親子を入れ替える
            if (cData.ContactType == ContactType.Output)
            {
                // If the second click is an output, roles swap: that contact's task is the parent,
                // the first-clicked task is the child, and only the clicked output's class is
                // connected.
                var tmp = childTask;
                childTask = parentTask;
                parentTask = tmp;
                connectClassNames = new List<string> { cData.ClassName };
            }

            // A new parent replaces the filter with the clicked classes. A repeat link to the same
            // parent with a partial filter merges the new classes in. Example: parent classes {A,
            // B, C} and filter {A}; clicking B's output gives {B, A}; clicking C later gives three
            // classes, which becomes null.
            var oldParentTaskName = childTask.ParentTaskName;
            childTask.ParentTaskName = parentTask.Name;
            // クラス管理。
            if (oldParentTaskName == childTask.ParentTaskName && childTask.ParentTaskUseClassNames != null && connectClassNames.Count != parentTask.ClassList.Count)
            {
                // 同じ親への接続ならば既存の使用クラスに追加する
                foreach (var className in childTask.ParentTaskUseClassNames)
                {
                    if (!connectClassNames.Contains(className))
                    {
                        connectClassNames.Add(className);
                    }
                }
                // After merging, a filter that names every parent class is stored as null, meaning
                // all classes.
                if (connectClassNames.Count != parentTask.ClassList.Count)
                {
                    childTask.ParentTaskUseClassNames = connectClassNames;
                }
                else
                {
                    childTask.ParentTaskUseClassNames = null;
                }
            }
            else if (connectClassNames.Count == parentTask.ClassList.Count)
            {
                childTask.ParentTaskUseClassNames = null;
            }
            else
            {
                childTask.ParentTaskUseClassNames = connectClassNames;
            }
            // Final normalization: any filter that covers all parent classes is stored as null,
            // whichever branch above produced it.
            if (childTask.ParentTaskUseClassNames != null && childTask.ParentTaskUseClassNames.Count == parentTask.ClassList.Count)
            {
                childTask.ParentTaskUseClassNames = null;
            }

            // The whole view is rebuilt from the changed data, which also reruns InitTraining on
            // every task. Blocks from before this call are no longer in _taskViewDictinary.
            DrawingTask(workDataSet);

            if (SelectedTaskData == null)
            {
                return;
            }

            // Collects the rewired task plus the tasks GetChildTasks returns for it, to test
            // whether the selected task is among them.
            var startTaskParents = TaskDataSet.GetChildTasks(childTask, _taskViewDictinary.Keys.ToList());
            startTaskParents.Add(childTask);

            //変更を適用したTaskDataが、エディット中のTaskDataの親ならば初期化する。
            if (startTaskParents.Any(parentTaskData => SelectedTaskData?.Name == parentTaskData.Name))
            {
                // The event is raised on the rewired task, even when the selected task is one of
                // the others collected above.
                childTask.CallProcessingParametersValueUpdatedEvent(false);
            }
            // The selected task's block was recreated by DrawingTask, so TaskBlockClick is raised
            // with the new block so listeners can re-select it.
            var tb = GetTaskBlock(SelectedTaskData?.Name);
            if (tb != null)
            {
                TaskBlockClick?.Invoke(tb, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 全Taskの前処理設定を初期化する
        /// </summary>
        private void InitTraining()
        {
            // Runs for every task after each draw, so crop and mask settings always match the
            // current parent links.
            if (EditTaskDataSet == null)
            {
                return;
            }
            foreach (var task in EditTaskDataSet.Tasks)
            {
                InitTraining(task);
            }
        }

        /// <summary>
        /// TaskData単位で初期化処理を行う
        /// </summary>
        private void InitTraining(TaskData targetTaskData)
        {
            // The parent is found by name in the dataset. A task whose parent name matches nothing
            // keeps its processors unchanged.
            var parentTask = EditTaskDataSet.Tasks.FirstOrDefault(data => data.Name == targetTaskData.ParentTaskName);
            //入力がなければ（ルートならば）何もしない
            if (parentTask == null)
            {
                return;
            }
            //Anomalyの場合はその親の出力Taskを入力とする
            if (parentTask.TaskType == TaskType.AnomalyDetection)
            {
                // An AnomalyDetection parent is replaced by the task GetParentOutputTaskData
                // returns for it, and the switches below use that task's type.
                parentTask = EditTaskDataSet.GetParentOutputTaskData(parentTask);
            }
            switch (parentTask.TaskType)
            {
                case TaskType.InputImage:
                    {
                        //入力が生画像の場合は、ManualRect以外のCropをなしにする。
                        if (targetTaskData.CropProcessor == null || targetTaskData.CropProcessor.CropType != CropType.ManualRect)
                        {
                            // Under a raw-image parent only a ManualRect crop survives; any other
                            // crop, or none, becomes null.
                            targetTaskData.CropProcessor = null;
                        }

                        break;
                    }
                case TaskType.Classification:
                    {
                        //入力が画像分類の場合は、以下にして全体学習とする
                        //使用クラスのリストを作る
                        var usedClassNames = new List<string>();
                        // The crop classes follow the parent's ClassList order. With no filter,
                        // all of the parent's classes are used; otherwise only those named in the
                        // filter. Example: parent {A, B, C} with filter {C, A} gives {A, C}.
                        if (targetTaskData.ParentTaskUseClassNames == null)
                        {
                            foreach (var className in parentTask.ClassList)
                            {
                                usedClassNames.Add(className.ClassName);
                            }
                        }
                        else
                        {
                            foreach (var className in parentTask.ClassList)
                            {
                                if (targetTaskData.ParentTaskUseClassNames.Contains(className.ClassName))
                                {
                                    usedClassNames.Add(className.ClassName);
                                }
                            }
                        }

                        // An existing CropClassifiedRectProcessor is reused so its other settings
                        // are kept. Any other crop is replaced by a new one with SpecifySize set.
                        if (!(targetTaskData.CropProcessor is CropClassifiedRectProcessor targetProcessor))
                        {
                            targetProcessor = new CropClassifiedRectProcessor
                            {
                                SpecifySize = true
                            };
                        }
                        // Class names are reassigned on every call, so the crop tracks filter
                        // changes made by editing.
                        targetProcessor.ClassNames = usedClassNames;
                        targetTaskData.CropProcessor = targetProcessor;
                        break;
                    }
                case TaskType.Segmentation:
                case TaskType.ShapeExtraction:
                    {
                        // A task with no crop is treated as NextLayerRect.
                        var cropType = targetTaskData.CropProcessor?.CropType ?? CropType.NextLayerRect;
                        // An auto-rect crop is reused or created with the default class. Its
                        // threshold is copied from a segmentation parent's parameters, or set to
                        // 0.5 for a shape-extraction parent. Other parameter types leave it as it
                        // was.
                        if (cropType == CropType.NextLayerAutoRect)
                        {
                            var targetProcessor = targetTaskData.CropProcessor as CropSegmentedAutoRectProcessor;
                            if (targetProcessor == null)
                            {
                                targetProcessor = new CropSegmentedAutoRectProcessor();
                                targetProcessor.ClassName = ClassData.DefaultClassName;
                            }
                            if (parentTask.ProcessingParameters is SegmentationProcessingParameters segParas)
                            {
                                targetProcessor.Threshold = segParas.Threshold;
                            }
                            else if (parentTask.ProcessingParameters is ShapeExtractionProcessingParameters)
                            {
                                targetProcessor.Threshold = 0.5;
                            }
                            targetTaskData.CropProcessor = targetProcessor;
                        }
                        else if (cropType == CropType.None)
                        {
                            // An existing CropNoneProcessor is kept; any other processor is
                            // replaced by a new one.
                            targetTaskData.CropProcessor = targetTaskData.CropProcessor as CropNoneProcessor ?? new CropNoneProcessor();
                        }
                        else if (targetTaskData.TaskType != TaskType.Classification || targetTaskData.CropProcessor is CropSegmentedRectProcessor)
                        {
                            // Reached by non-Classification tasks, and by Classification tasks
                            // that already hold a segmented-rect crop. Example: a Segmentation
                            // child with no crop gets a new CropSegmentedRectProcessor for the
                            // default class. The threshold rules are the same as for the auto-rect
                            // branch.
                            var targetProcessor = targetTaskData.CropProcessor as CropSegmentedRectProcessor;
                            if (targetProcessor == null)
                            {
                                targetProcessor = new CropSegmentedRectProcessor();
                                targetProcessor.ClassName = ClassData.DefaultClassName;
                            }
                            if (parentTask.ProcessingParameters is SegmentationProcessingParameters segParas)
                            {
                                targetProcessor.Threshold = segParas.Threshold;
                            }
                            else if (parentTask.ProcessingParameters is ShapeExtractionProcessingParameters)
                            {
                                targetProcessor.Threshold = 0.5;
                            }
                            targetTaskData.CropProcessor = targetProcessor;
                        }
                        else
                        {
                            // Example: a Classification task with no crop under a Segmentation
                            // parent falls through here, because its default type is NextLayerRect
                            // and it holds no segmented-rect crop, and it gets a
                            // CropNoneProcessor.
                            targetTaskData.CropProcessor = targetTaskData.CropProcessor as CropNoneProcessor ?? new CropNoneProcessor();

                        }
                        break;
                    }
                // Any other parent type, including what replaced an AnomalyDetection parent,
                // leaves the task without a crop.
                default:
                    // それ以外の場合は生画像
                    targetTaskData.CropProcessor = null;
                    break;
            }

            // ShapeExtraction tasks never keep a mask processor, whatever their parent is.
            if (targetTaskData.TaskType == TaskType.ShapeExtraction)
            {
                targetTaskData.MaskProcessor = null;
                return;
            }
            // This uses the same parent as the crop switch, so an AnomalyDetection parent has
            // already been replaced here.
            switch (parentTask.TaskType)
            {
                case TaskType.InputImage:
                case TaskType.Classification:
                    // Under InputImage or Classification parents, only a MaskClassifiedRect mask
                    // is kept.
                    var maskProcessor = targetTaskData.MaskProcessor;

                    if (maskProcessor == null || maskProcessor.MaskType != MaskType.MaskClassifiedRect)
                    {
                        targetTaskData.MaskProcessor = null;
                    }
                    break;
                // Masks under segmentation-type parents are left as they are.
                case TaskType.Segmentation:
                case TaskType.ShapeExtraction:
                    break;
                default:
                    targetTaskData.MaskProcessor = null;
                    break;
            }
        }

        /// <summary>
        /// 子Connector離し線クリック時に接続を更新する
        /// </summary>
        /// <param name="value">送り主</param>
        /// <param name="e">送り主から送られた値</param>
        private void TaskBlock_BottomAllContactMouseLeftDown(object value, System.EventArgs e)
        {
            // The sender here is a list of a block's output contacts. Only its first and last
            // entries are used.
            var cdList = (List<ContactData>)value;
            // startCd gives the task, and with endCd the midpoint where the temporary line starts.
            var startCd = cdList.First();
            var endCd = cdList.Last();
            // 編集中でない場合
            if (!IsEditingConnection)
            {
                // The whole list becomes the first-click state, so a later input-contact click
                // connects all of these outputs through UpdateConnection.
                _connectionContactDatas = cdList;
                IsEditingConnection = true;
                // Every output contact is hidden, and so are the top contacts of the tasks
                // GetParentTasks returns for the starting task.
                var parentTask = EditTaskDataSet.GetParentTasks(startCd.ParentTask);
                foreach (var unitVM in _taskViewDictinary)
                {
                    unitVM.Value.BottomContactsVisibility = Visibility.Collapsed;
                    if (parentTask.Contains(unitVM.Key))
                    {
                        unitVM.Value.TopContactsVisibility = Visibility.Collapsed;
                    }
                }
                // This temporary line is solid, wider and semi-transparent, unlike the dashed
                // single-contact line.
                var endPath = new ConnectorPath
                {
                    IsPathDashArray = false
                };
                var color = System.Windows.Media.Colors.Yellow;
                // Alpha 200 of 255 on yellow. PathSize is tripled from the ConnectorPath's own
                // value.
                endPath.PathColor = Color.FromArgb(200, color.R, color.G, color.B);
                endPath.PathSize *= 3;
                var startTaskPoint = GetTaskBlockLocationPoint(startCd.ParentTask);
                var startCdPosition = startCd.RelativePoint.Value;
                var endCdPosition = endCd.RelativePoint.Value;

                // The line starts at the midpoint of the first and last contacts. Example:
                // contacts at x = 20 and x = 100 give x = 60.
                var drawCdPosition = new Point(
                    (startCdPosition.X + endCdPosition.X) / 2,
                    (startCdPosition.Y + endCdPosition.Y) / 2);
                endPath.StartPoint = new Point(startTaskPoint.X + drawCdPosition.X, startTaskPoint.Y + drawCdPosition.Y);
                endPath.EndPoint = new Point(startTaskPoint.X + drawCdPosition.X, startTaskPoint.Y + drawCdPosition.Y + 10);
                endPath.EndPointSize = 0;
                // IsUpToDown is set to true when the first contact in the list is an output.
                endPath.IsUpToDown = startCd.ContactType == ContactType.Output;
                ConnectedPathCanvas.Children.Add(endPath);
                _endPathTmp = endPath;
                return;
            }

            // Second click while editing: the contacts from the first click are copied before
            // ending editing clears them.
            var workDataSet = EditTaskDataSet;
            var startEndCds = _connectionContactDatas;

            //編集モード状態を終了する
            IsEditingConnection = false;

            // The clicked block's task is the parent, and the task of the first contact stored at
            // the first click is the child.
            var parentTaskData = startCd.ParentTask;
            var childTaskData = startEndCds.First().ParentTask;
            // A ShapeExtraction child can only be attached to a parent for which
            // CheckHasScoreMapTaskData is true. Otherwise a message is shown, and editing has
            // already ended without any data change.
            if (childTaskData.TaskType == TaskType.ShapeExtraction && !EditTaskDataSet.CheckHasScoreMapTaskData(parentTaskData))
            {
                Prism.DialogServices.ShowMessageDialog((string)FindResource("CanNotSetParentsInAnomaly"), "");
                return;
            }
            // Linking through the all-outputs contact clears the class filter, so the child is
            // connected to every parent class.
            childTaskData.ParentTaskName = parentTaskData.Name;
            childTaskData.ParentTaskUseClassNames = null;

            // As in UpdateConnection, everything is rebuilt, so crop and mask settings are
            // renormalized too.
            DrawingTask(workDataSet);

            // The update event is raised only when the rewired task itself is selected; here,
            // unlike UpdateConnection, no TaskBlockClick is raised.
            if (SelectedTaskData?.Name == childTaskData.Name)
            {
                childTaskData.CallProcessingParametersValueUpdatedEvent(false);
            }
        }
        #endregion
        #region 画面操作UI。
        /// <summary>
        /// Connectorの表示状態を切り替える。
        /// </summary>
        /// <param name="paths">Connector群</param>
        /// <param name="visibility">表示状態</param>
        private static void SetDashedPathVisibility(IList<ConnectorPath> paths, Visibility visibility)
        {
            // A null list means nothing was hidden or drawn.
            if (paths == null)
            {
                return;
            }

            foreach (var endPath in paths)
            {
                endPath.Visibility = visibility;
            }
        }

        /// <summary>
        /// 接続線にアニメーションをさせる。
        /// </summary>
        /// <param name="paths">接続線群</param>
        /// <param name="isUseAnimation">アニメーションを行うか</param>
        private static void SetPathAnimation(IList<ConnectorPath> paths, bool isUseAnimation)
        {
            // A null list, as returned by _connectors before the first draw, is ignored.
            if (paths == null)
            {
                return;
            }

            foreach (var path in paths)
            {
                path.IsPathAnimation = isUseAnimation;
            }
        }

        #region 画面キャプチャ

        /// <summary>
        /// UI要素のレンダリングバッファを取得する。
        /// </summary>
        /// <param name="target">レンダリングバッファを取得するUI</param>
        /// <returns>UIのレンダリングバッファ</returns>
        private static BitmapSource GetRenderingBitmap(FrameworkElement target)
        {
            // ターゲットのビットマップイメージを取得
            Rect rnCom = VisualTreeHelper.GetDescendantBounds(target);
            // Nothing has been drawn, so there is no image; this also covers zero size below.
            if (rnCom.IsEmpty)
            {
                return null;
            }
            // ターゲットの大きさが0の場合nullを返す
            if (rnCom.Width == 0 || rnCom.Height == 0)
            {
                return null;
            }
            // The bitmap size is the truncated width and height of the descendant bounds, at 96
            // DPI with premultiplied BGRA pixels.
            RenderTargetBitmap targetBitmap = new RenderTargetBitmap((int)rnCom.Width, (int)rnCom.Height, 96, 96, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (var context = drawingVisual.RenderOpen())
            {
                // The target is drawn through a VisualBrush filling its own bounds, so the live
                // element is captured without being re-parented.
                var brush = new VisualBrush(target);
                context.DrawRectangle(brush, null, rnCom);
            }

            targetBitmap.Render(drawingVisual);
            // Freezing makes the bitmap immutable, so it can be read from other threads.
            targetBitmap.Freeze();
            return targetBitmap;
        }

        /// <summary>
        /// UI任意の色の塊をフラグメントとして抽出。
        /// </summary>
        /// <param name="target">対象にUI</param>
        /// <param name="maskColorMinTolerance">マスク色の下限</param>
        /// <param name="maskColorMaxTolerance">マスク色の上限</param>
        /// <returns>抽出したフラグメント</returns>
        private static IImage GetMaskRect(FrameworkElement target, System.Drawing.Color maskColorMinTolerance, System.Drawing.Color maskColorMaxTolerance)
        {
            // Extracts the largest region that is not background colour from the rendered target,
            // crops it to a rectangle whose aspect ratio is at most 1.5, makes the background
            // transparent and fits it within 320 by 480.
            try
            {
                BitmapSource bitmapSource;
                if (GetRenderingBitmap(target) is { } src)
                {
                    bitmapSource = src;
                }
                else
                {
                    return null;
                }
                // Both intermediates are disposed at the end of the block. The returned
                // resultImage is created separately and is not disposed here.
                using var tmpImage = BitmapSourceConverter.ToIImage(bitmapSource);
                // The mask is built from the colour range. It is inverted below, and the result is
                // checked for nonzero pixels.
                using var image = tmpImage.CreateDesignationColorMask(maskColorMinTolerance, maskColorMaxTolerance);
                image.BitwiseNot();

                // An all-zero mask after inversion means nothing was found to extract, so the
                // method returns null.
                if (image.Max() == 0)
                {
                    return null;
                }

                // ノイズ対策
                image.Morphology(MorphologyType.Close, 3);
                // ブロブ抽出
                var blobs = image.GetConnectedComponetBlobs();

                // The morphological close of size 3 runs first. Blobs are then taken from the
                // cleaned mask, and with none there is nothing to crop.
                if (!blobs.Any())
                {
                    return null;
                }

                // Only the blob with the largest area is kept.
                var maxBlob = blobs.OrderByDescending(b => b.Area).First();

                using var blobMaskImage = image.GetBlobImage(maxBlob);
                var cropRect = blobMaskImage.CalculateBoundingRect();
                // The shorter side is clamped to at least 1 so the ratio below never divides by
                // zero.
                var shorterLength = Math.Max(Math.Min(cropRect.Width, cropRect.Height), 1);
                // An elongated box has its short side enlarged to two thirds of the long side,
                // centred on the original. Example: 300 by 100 has ratio 3, so the height becomes
                // 200 and y moves up by 50.
                if (Math.Max(cropRect.Width, cropRect.Height) / (double)shorterLength > 1.5)
                {
                    if (cropRect.Width > cropRect.Height)
                    {
                        var length = (int)(cropRect.Width * 2 / 3.0);
                        var yOffset = (length - cropRect.Height) / 2;
                        cropRect = new System.Drawing.Rectangle(cropRect.X, cropRect.Y - yOffset, cropRect.Width, length);
                    }
                    else
                    {
                        var length = (int)(cropRect.Height * 2 / 3.0);
                        var xOffset = (length - cropRect.Width) / 2;
                        cropRect = new System.Drawing.Rectangle(cropRect.X - xOffset, cropRect.Y, length, cropRect.Height);
                    }
                }

                // The mask and the rendered image are cropped with the same rectangle, so their
                // pixels line up for the alpha composite.
                using (var cropMask = blobMaskImage.Crop(cropRect))
                using (var cropResizeImage = tmpImage.Crop(cropRect))
                {
                    // The cropped mask becomes the alpha channel of the cropped image. A null
                    // result is passed on as null.
                    var resultImage = cropResizeImage.CreateAlphaImage(cropMask);
                    if (resultImage is null)
                    {
                        return null;
                    }

                    // 上限以下に小さくしてみる
                    var multi = 1.0;
                    // The scale is the smallest that fits both limits and never enlarges. Example:
                    // 640 by 480 scales by 0.5 to 320 by 240; 400 by 960 takes min(0.8, 0.5) =
                    // 0.5, giving 200 by 480.
                    if (resultImage.Width > 320)
                    {
                        multi = 320 / (double)resultImage.Width;
                    }

                    if (resultImage.Height > 480)
                    {
                        multi = Math.Min(480 / (double)resultImage.Height, multi);
                    }

                    resultImage.Resize((int)(resultImage.Width * multi), (int)(resultImage.Height * multi),
                        Belsarel.VI.Core.Data.ResizeMode.ForceSize);
                    return resultImage;
                }
            }
            catch (Exception e)
            {
                // The failure is logged under the "AddImportantImagesFailedMessage" key and
                // rethrown, so callers still see the exception.
                LogManager.Logger.Error("AddImportantImagesFailedMessage",
                    e);
                throw;
            }
        }

        /// <summary>
        /// EditerCanvasの描写を画像にして出力する
        /// </summary>
        /// <returns>EditerCanvasの画像</returns>
        public IImage GetCapture()
        {
            // Builds a colour band around the "OnCameraCanvas" background and strips it from the
            // captured canvas.
            const int tolerance = 8;
            var tmp = ColorConverter.ToDrawingColor(new ResourceDictionaryReader(null).GetValue<Color>("OnCameraCanvas"));
            // The lower bound is the background minus 8 on each channel. Example: R = 30 gives a
            // red band from 22 to 38.
            var mColor = System.Drawing.Color.FromArgb(tmp.R - tolerance,
                tmp.G - tolerance, tmp.B - tolerance);
            // The upper bound adds 8 to red and blue but 9 to green.
            var pColor = System.Drawing.Color.FromArgb(tmp.R + tolerance, tmp.G + tolerance + 1,
                tmp.B + tolerance);
            // Returns null when the canvas is empty or only background was found.
            return GetMaskRect(EditerCanvas, mColor, pColor);
        }

        /// <summary>
        /// 指定したTaskの学習状況を更新する。
        /// </summary>
        /// <param name="targetTaskData">ターゲットTask</param>
        /// <exception cref="ArgumentNullException">ターゲットがnullの場合。</exception>
        public void UpdateTrainingStatus(TaskData targetTaskData)
        {
            // A null argument throws before anything is changed.
            if (targetTaskData == null)
            {
                throw new ArgumentNullException(nameof(targetTaskData));
            }
            var isExistTraining = false;
            // Before the first draw there are no blocks, so nothing is updated and no lock is set.
            if (_taskViewDictinary == null)
            {
                return;
            }
            // Updates the block whose task has the target's name and checks the IsTraining of
            // every drawn task's data, so the lock reflects all tasks, not only the target.
            foreach (var unitViewModel in _taskViewDictinary)
            {
                if (unitViewModel.Key.Name == targetTaskData.Name)
                {
                    unitViewModel.Value.IsTraining = targetTaskData.IsTraining;
                }

                if (unitViewModel.Key.IsTraining)
                {
                    isExistTraining = true;
                }
            }

            // Rewiring stays locked while any drawn task is training.
            LockTaskConnection(isExistTraining);
        }

        /// <summary>
        /// Taskの接続のロック状態を更新する
        /// </summary>
        /// <param name="isLocking">ロックするか</param>
        private void LockTaskConnection(bool isLocking)
        {
            // Requires a completed draw, because _taskViewDictinary must be non-null; both callers
            // reach this only after drawing.
            foreach (var taskBlock in _taskViewDictinary.Values)
            {
                taskBlock.IsLockTask = isLocking;
            }

            // This private setter raises PropertyChanged, so bound UI sees the lock change.
            IsLockingTaskConnection = isLocking;
        }

        /// <summary>
        /// Escキーが押されたときに接続の編集モードを解除する
        /// </summary>
        protected void EditerCanvasKeyDown(object sender, KeyEventArgs e)
        {
            if (null == e)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Only Escape cancels editing. This handler is attached only while editing, and
            // DrawingTmpEndPathMove gives EditerCanvas focus so the key reaches it.
            if (e.Key == Key.Escape)
            {
                // 編集モードを終了する
                IsEditingConnection = false;
            }
        }

        /// <summary>
        /// 接続の編集モードをリリースする
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // マウスが外れた時に編集モード中常態ならば編集モードを解除する
            if (IsEditingConnection)
            {
                // Leaving the control cancels an unfinished connection, restoring hidden lines and
                // contacts.
                IsEditingConnection = false;
            }

            // Animation stops whenever the pointer leaves and restarts in OnMouseEnter.
            SetPathAnimation(_connectors, false);
        }

        /// <summary>
        /// コネクタにアニメーションを設定する
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Without a draw, _connectors is null and this does nothing.
            SetPathAnimation(_connectors, true);
        }
        #endregion

        /// <summary>
        /// コネクタでつながった先のポイントを設定する
        /// </summary>
        private void DrawingTmpEndPathMove(object sender, MouseEventArgs mouse)
        {
            // Focus is taken on every move so EditerCanvas receives the Esc key handled by
            // EditerCanvasKeyDown.
            var focus = EditerCanvas.Focus();
            var point = mouse.GetPosition(ConnectedPathCanvas);
            // The line's end follows the pointer in ConnectedPathCanvas coordinates, one unit
            // above it. This handler is attached only while editing, when _endPathTmp has been
            // set.
            _endPathTmp.EndPoint = new Point(point.X, point.Y - 1);
        }
        #endregion

        #region 座標変更系
        /// <summary>
        /// Taskのポイントを取得
        /// </summary>
        /// <param name="taskData">指定されているTask</param>
        /// <returns>Taskのポイント</returns>
        private Point GetTaskBlockLocationPoint(TaskData taskData)
        {
            // Returns the block's top-left corner in TaskControlCanvas coordinates. The task must
            // be a key of the current draw, or the indexer throws.
            return _taskViewDictinary[taskData].TranslatePoint(new Point(), TaskControlCanvas);
        }

        /// <summary>
        /// Taskのポイントを取得
        /// </summary>
        /// <param name="taskBlock">指定されているTask</param>
        /// <returns>Taskのポイント</returns>
        private Point GetTaskBlockLocationPoint(TaskBlock taskBlock)
        {
            // The value reflects the last layout pass, which is why DrawingConnector calls
            // UpdateLayout before creating each path.
            return taskBlock.TranslatePoint(new Point(), TaskControlCanvas);
        }
        #endregion

        /// <summary>
        /// Registers the three dependency properties once for the type.
        /// </summary>
        static TaskConnectionViewer()
        {
            // EditTaskDataSet binds two-way by default. Its change callback redraws the whole
            // view, but only when a different value is assigned; changing the same dataset's
            // contents triggers no redraw.
            EditTaskDataSetProperty = DependencyProperty.Register(nameof(EditTaskDataSet), typeof(TaskDataSet), typeof(TaskConnectionViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault
                                                                                                                                                                             , (s, e) =>
                                                                                                                                                                             {
                                                                                                                                                                                 // The callback is static, so the control instance is
                                                                                                                                                                                 // recovered from the sender.
                                                                                                                                                                                 if (s is TaskConnectionViewer tcv)
                                                                                                                                                                                 {
                                                                                                                                                                                     tcv.DrawingTask(tcv.EditTaskDataSet);
                                                                                                                                                                                 }
                                                                                                                                                                             }));
            SelectedTaskDataProperty = DependencyProperty.Register(nameof(SelectedTaskData), typeof(TaskData), typeof(TaskConnectionViewer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
            // IsEditable defaults to true. Its change has no callback, so existing blocks keep
            // their handlers until the next redraw.
            IsEditableProperty = DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(TaskConnectionViewer), new PropertyMetadata(true));
        }
    }
}
