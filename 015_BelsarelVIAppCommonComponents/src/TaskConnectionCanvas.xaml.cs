/*
 * Shows a palette of task blocks next to a graph of the edited task data set, and turns palette
 * clicks into new tasks. A palette click builds a TaskData with a free name, default classes and,
 * for rule-base types, a one-entry parameter list. It then confirms the name through a dialog and
 * appends the task to EditTaskDataSet. The data set's TasksUpdated event makes DrawTaskConnection
 * rebuild the graph, which ensures a root task exists and restores the selection. Clicking the
 * already selected graph block raises an edit request for its category, and each finished drawing
 * is captured into TaskImage.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ShapeExtraction;
using Belsarel.VI.App.Common.Components.Prism;
using Belsarel.VI.App.Common.Components.Prism.ViewModels;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.Alignment;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ShapeExtraction;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Belsarel.VI.App.Common.Components
{
    public partial class TaskConnectionCanvas : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Joins a base name and a counter when proposing task names, for example "Segmentation"
        /// and 2 give "Segmentation_2".
        /// </summary>
        private const string NameIndexSeparator = "_";
        /// <summary>
        /// Appended to resource names to form default class names, such as the two default classes
        /// of a new classification task.
        /// </summary>
        private const string FirstClassSuffix = "_OK";
        private const string SecondClassSuffix = "_NG";
        /// <summary>
        /// These keys are taken from RenameTaskViewModel so this control and the name dialog read
        /// and write the same parameter entries.
        /// </summary>
        private const string TaskNameParameterKey = RenameTaskViewModel.TaskNameParameter;
        private const string TaskDataSetParameterKey = RenameTaskViewModel.TaskDatasetParameter;
        private const string IsNewTaskParameterKey = RenameTaskViewModel.AddNewTaskModeKey;
        private const string MessageParameterKey = "MessageParameter";
        private const string TaskNameDialogName = "TaskNameDialog";
        private const string MessageDialogName = "MessageDialog";

        /// <summary>
        /// Changing the user level rebuilds the palette, because the Develop level adds a luminance
        /// classification block.
        /// </summary>
        public static readonly DependencyProperty UserLevelProperty = DependencyProperty.Register(
            nameof(UserLevel),
            typeof(UserLevel),
            typeof(TaskConnectionCanvas),
            new FrameworkPropertyMetadata(
                UserLevel.Normal,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    var canvas = s as TaskConnectionCanvas;
                    if (canvas != null)
                    {
                        canvas.CreateTaskBlocks();
                    }
                }));

        /// <summary>
        /// When the data set is replaced, the handler detaches from the old set and redraws from
        /// the new value. It then subscribes to the new set, so redraws follow its appends,
        /// removals and renames.
        /// </summary>
        public static readonly DependencyProperty EditTaskDataSetProperty = DependencyProperty.Register(
            nameof(EditTaskDataSet),
            typeof(TaskDataSet),
            typeof(TaskConnectionCanvas),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (s, e) =>
                {
                    var canvas = s as TaskConnectionCanvas;
                    if (canvas != null)
                    {
                        var oldTaskDataSet = e.OldValue as TaskDataSet;
                        if (oldTaskDataSet != null)
                        {
                            oldTaskDataSet.TasksUpdated -= canvas.OnTasksUpdated;
                        }
                        // The property already holds the new value here, so this draws the
                        // incoming data set, or disables the control when it is null.
                        canvas.DrawTaskConnection(canvas.EditTaskDataSet);
                        var newTaskDataSet = e.NewValue as TaskDataSet;
                        if (newTaskDataSet != null)
                        {
                            newTaskDataSet.TasksUpdated += canvas.OnTasksUpdated;
                        }
                    }
                }));

        /// <summary>
        /// Written only by the SelectedTaskBlock setter, which leaves it null for the root
        /// input-image task and for TaskType.None.
        /// </summary>
        public static readonly DependencyProperty SelectedTaskDataProperty = DependencyProperty.Register(
            nameof(SelectedTaskData),
            typeof(TaskData),
            typeof(TaskConnectionCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Backing field for SelectedTaskBlock; it holds a block of the graph view, never a palette
        /// block.
        /// </summary>
        private TaskBlock selectedTaskBlock;

        /// <summary>
        /// Filled with a capture of the graph each time the viewer finishes an asynchronous
        /// drawing.
        /// </summary>
        public static readonly DependencyProperty TaskImageProperty = DependencyProperty.Register(
            nameof(TaskImage),
            typeof(BitmapSource),
            typeof(TaskConnectionCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty ShowEvaluateRuntimeViewCommandProperty = DependencyProperty.Register(
            nameof(ShowEvaluateRuntimeViewCommand),
            typeof(DelegateCommand),
            typeof(TaskConnectionCanvas),
            new PropertyMetadata(null));

        public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
            nameof(IsEditable),
            typeof(bool),
            typeof(TaskConnectionCanvas),
            new PropertyMetadata(true));

        public static readonly DependencyProperty IsAnnotationOnlyProperty = DependencyProperty.Register(
            nameof(IsAnnotationOnly),
            typeof(bool),
            typeof(TaskConnectionCanvas),
            new PropertyMetadata(false));

        /// <summary>
        /// Localized task names and tooltips loaded from resources in the constructor. The names
        /// label the palette blocks and serve as base names for new tasks and their default
        /// classes.
        /// </summary>
        private string classificationName;
        private string segmentationName;
        private string objectDetectionName;
        private string anomalyDetectionName;
        private string imageProcessingName;
        private string scoreMapProcessingName;
        private string shapeExtractionName;
        private string alignmentName;
        private string luminanceClassificationName;
        private string textDetectionName;
        private string classificationToolTip;
        private string segmentationToolTip;
        private string objectDetectionToolTip;
        private string anomalyDetectionToolTip;
        private string imageProcessingToolTip;
        private string scoreMapProcessingToolTip;
        private string shapeExtractionToolTip;
        private string alignmentToolTip;
        private string luminanceClassificationToolTip;
        private string textDetectionToolTip;
        /// <summary>
        /// Resource name that marks the root task; DrawTaskConnection recognises and creates the
        /// root by this name.
        /// </summary>
        private string rootTaskName;

        /// <summary>
        /// The events below pass the clicked block's TaskData, which may be null, as the sender
        /// instead of this control.
        /// </summary>
        public event EventHandler TaskDataClickSelected;
        public event EventHandler RequestedTaskEdit;
        public event EventHandler RequestedRuleBaseEdit;
        public event EventHandler RequestedTextDetectionEdit;
        public event EventHandler FinishAsyncDrawing;

        public UserLevel UserLevel
        {
            get { return (UserLevel)GetValue(UserLevelProperty); }
            set { SetValue(UserLevelProperty, value); }
        }

        public TaskDataSet EditTaskDataSet
        {
            get { return (TaskDataSet)GetValue(EditTaskDataSetProperty); }
            set { SetValue(EditTaskDataSetProperty, value); }
        }

        public TaskData SelectedTaskData
        {
            get { return (TaskData)GetValue(SelectedTaskDataProperty); }
            set { SetValue(SelectedTaskDataProperty, value); }
        }

        public TaskBlock SelectedTaskBlock
        {
            get { return selectedTaskBlock; }
            // Assigning a different block selects it. Assigning the block that is already selected
            // asks the host to open the editor for that task's category.
            set
            {
                // The previous block is cleared before the comparison below, on both paths.
                if (selectedTaskBlock != null)
                {
                    selectedTaskBlock.IsSelected = false;
                }

                if (value != SelectedTaskBlock)
                {
                    selectedTaskBlock = value;
                    if (selectedTaskBlock != null)
                    {
                        selectedTaskBlock.IsSelected = true;
                    }

                    TaskData taskData = SelectedTaskBlock?.TaskData;
                    // The root input-image task and untyped blocks are not exposed as an editable
                    // selection, so SelectedTaskData becomes null for them.
                    if (taskData == null
                        || taskData.TaskType == TaskType.InputImage
                        || taskData.TaskType == TaskType.None)
                    {
                        SelectedTaskData = null;
                    }
                    else
                    {
                        SelectedTaskData = taskData;
                    }

                    TaskDataClickSelected?.Invoke(SelectedTaskBlock?.TaskData, EventArgs.Empty);
                    return;
                }

                // Reached only when the same block is assigned again; a null value, or no current
                // block, leaves the category null and raises nothing.
                TaskCategory? category = value == null
                    ? (TaskCategory?)null
                    : TaskTypeExtend.GetCategory(value.TaskType);

                // The category is a single value, so at most one of the three edit requests is
                // raised.
                if (category == TaskCategory.MachineLearning)
                {
                    RequestedTaskEdit?.Invoke(SelectedTaskBlock?.TaskData, EventArgs.Empty);
                }
                if (category == TaskCategory.RuleBase)
                {
                    RequestedRuleBaseEdit?.Invoke(SelectedTaskBlock?.TaskData, EventArgs.Empty);
                }
                if (category == TaskCategory.TextDetection)
                {
                    RequestedTextDetectionEdit?.Invoke(SelectedTaskBlock?.TaskData, EventArgs.Empty);
                }
            }
        }

        public BitmapSource TaskImage
        {
            get { return (BitmapSource)GetValue(TaskImageProperty); }
            set { SetValue(TaskImageProperty, value); }
        }

        public DelegateCommand ShowEvaluateRuntimeViewCommand
        {
            get { return (DelegateCommand)GetValue(ShowEvaluateRuntimeViewCommandProperty); }
            set { SetValue(ShowEvaluateRuntimeViewCommandProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        public bool IsAnnotationOnly
        {
            get { return (bool)GetValue(IsAnnotationOnlyProperty); }
            set { SetValue(IsAnnotationOnlyProperty, value); }
        }

        public TaskConnectionCanvas()
        {
            InitializeComponent();

            // Loaded before any drawing can happen, because DrawTaskConnection compares task names
            // against it.
            rootTaskName = (string)FindResource("RootTaskName");

            // After the viewer finishes drawing, the capture is converted to a BitmapSource for
            // TaskImage and disposed by the using block, then the event is forwarded to this
            // control's listeners.
            TaskConnectionViewer.FinishAsyncDrawing += (sender, e) =>
            {
                using (IImage capture = GetCapture())
                {
                    if (capture != null)
                    {
                        TaskImage = BitmapSourceConverter.ToBitmapSource(capture);
                    }
                }
                FinishAsyncDrawing?.Invoke(this, EventArgs.Empty);
            };

            // Clicks in the graph go through the SelectedTaskBlock setter, so a second click on
            // the selected block becomes an edit request.
            TaskConnectionViewer.TaskBlockClick += (sender, e) =>
            {
                SelectedTaskBlock = sender as TaskBlock;
            };

            SelectTaskBlockCanvas.Children.Clear();

            // All names and tooltips must be read before CreateTaskBlocks, which copies them into
            // the palette blocks.
            classificationName = (string)FindResource("ClassificationTaskName");
            segmentationName = (string)FindResource("SegmentationTaskName");
            objectDetectionName = (string)FindResource("ObjectDetectionTaskName");
            anomalyDetectionName = (string)FindResource("AnomalyDetectionTaskName");
            imageProcessingName = (string)FindResource("ImageProcessingTaskName");
            scoreMapProcessingName = (string)FindResource("ScoreMapProcessingTaskName");
            shapeExtractionName = (string)FindResource("ShapeExtractionTaskName");
            alignmentName = (string)FindResource("AlignmentTaskName");
            luminanceClassificationName = (string)FindResource("LuminanceClassificationTaskName");
            textDetectionName = (string)FindResource("TextDetectionTaskName");
            classificationToolTip = (string)FindResource("ClassificationTaskToolTip");
            segmentationToolTip = (string)FindResource("SegmentationTaskToolTip");
            objectDetectionToolTip = (string)FindResource("ObjectDetectionTaskToolTip");
            anomalyDetectionToolTip = (string)FindResource("AnomalyDetectionTaskToolTip");
            imageProcessingToolTip = (string)FindResource("ImageProcessingTaskToolTip");
            scoreMapProcessingToolTip = (string)FindResource("ScoreMapProcessingTaskToolTip");
            shapeExtractionToolTip = (string)FindResource("ShapeExtractionTaskToolTip");
            alignmentToolTip = (string)FindResource("AlignmentTaskToolTip");
            luminanceClassificationToolTip = (string)FindResource("LuminanceClassificationTaskToolTip");
            textDetectionToolTip = (string)FindResource("TextDetectionTaskToolTip");

            CreateTaskBlocks();
        }

        /// <summary>
        /// Rebuilds the palette: seven blocks in a fixed order, plus a luminance classification
        /// block at the Develop level. Their TaskData objects only act as templates whose type is
        /// read on click.
        /// </summary>
        private void CreateTaskBlocks()
        {
            var taskBlocks = new List<TaskBlock>();
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.Classification, Name = classificationName },
                ToolTip = classificationToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.Segmentation, Name = segmentationName },
                ToolTip = segmentationToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.Detection, Name = objectDetectionName },
                ToolTip = objectDetectionToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.TextDetection, Name = textDetectionName },
                ToolTip = textDetectionToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.ImageProcessing, Name = imageProcessingName },
                ToolTip = imageProcessingToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.ScoreMapProcessing, Name = scoreMapProcessingName },
                ToolTip = scoreMapProcessingToolTip
            });
            taskBlocks.Add(new TaskBlock
            {
                TaskData = new TaskData { TaskType = TaskType.ShapeExtraction, Name = shapeExtractionName },
                ToolTip = shapeExtractionToolTip
            });

            if (UserLevel == UserLevel.Develop)
            {
                taskBlocks.Add(new TaskBlock
                {
                    TaskData = new TaskData { TaskType = TaskType.LuminanceClassification, Name = luminanceClassificationName },
                    ToolTip = luminanceClassificationToolTip
                });
            }

            // Clearing first keeps repeated calls, such as those from a user level change, from
            // stacking duplicate blocks; each fresh block gets its own click handler.
            SelectTaskBlockCanvas.Children.Clear();
            foreach (TaskBlock taskBlock in taskBlocks)
            {
                taskBlock.Click += OnTaskBlockClick;
                SelectTaskBlockCanvas.Children.Add(taskBlock);
            }
        }

        /// <summary>
        /// Creates a task of the clicked block's type, proposes a unique name, fills in per-type
        /// defaults, and appends it only if the name dialog is confirmed with OK.
        /// </summary>
        private void OnTaskBlockClick(object sender, MouseButtonEventArgs e)
        {
            TaskDataSet taskDataSet = EditTaskDataSet;
            var taskBlock = (TaskBlock)sender;

            // A score map processing task is refused while the data set reports no score map
            // tasks; a message dialog explains why and nothing is created.
            if (taskBlock.TaskType == TaskType.ScoreMapProcessing && !EditTaskDataSet.CheckHasScoreMapTasks())
            {
                var messageParameters = new DialogParameters();
                var message = new MessageParameter
                {
                    Message = (string)FindResource("ScoreMapTaskRequiredMessage")
                };
                messageParameters.Add(MessageParameterKey, message);
                DialogServices.ShowDialog(MessageDialogName, messageParameters);
                return;
            }

            int index = 0;
            string name = null;
            string baseName = "";
            // Picks the localized base name for the proposed task name; a type without a case
            // keeps the empty base name.
            switch (taskBlock.TaskData.TaskType)
            {
                case TaskType.Classification:
                    baseName = classificationName;
                    break;
                case TaskType.Segmentation:
                    baseName = segmentationName;
                    break;
                case TaskType.Detection:
                    baseName = objectDetectionName;
                    break;
                case TaskType.AnomalyDetection:
                    baseName = anomalyDetectionName;
                    break;
                case TaskType.ImageProcessing:
                    baseName = imageProcessingName;
                    break;
                case TaskType.ScoreMapProcessing:
                    baseName = scoreMapProcessingName;
                    break;
                case TaskType.ShapeExtraction:
                    baseName = shapeExtractionName;
                    break;
                case TaskType.Alignment:
                    baseName = alignmentName;
                    break;
                case TaskType.LuminanceClassification:
                    baseName = luminanceClassificationName;
                    break;
                case TaskType.TextDetection:
                    baseName = textDetectionName;
                    break;
            }

            // Takes the lowest free counter. With "Classification_0" and "Classification_1"
            // present, this yields "Classification_2"; with only "Classification_1" present it
            // yields "Classification_0".
            while (true)
            {
                name = baseName + NameIndexSeparator + index.ToString();
                if (!ExistsTaskName(name))
                {
                    break;
                }
                index++;
            }

            // Only the type is copied from the palette template; the task gets a new object with
            // the generated name.
            var taskData = new TaskData { Name = name, TaskType = taskBlock.TaskData.TaskType };
            // Default classes use the localized base name, not the generated task name. For
            // example, a classification task gets the base name plus "_OK" and "_NG", colored by
            // class indices 0 and 1.
            switch (taskData.TaskType)
            {
                case TaskType.Classification:
                    taskData.AppendClass(new ClassData(classificationName + FirstClassSuffix, TaskColor.GetClassColorByIndex(0)));
                    taskData.AppendClass(new ClassData(classificationName + SecondClassSuffix, TaskColor.GetClassColorByIndex(1)));
                    break;
                case TaskType.Segmentation:
                case TaskType.Detection:
                    taskData.AppendClass(new ClassData(ClassData.DefaultClassName));
                    break;
                case TaskType.AnomalyDetection:
                    taskData.AppendClass(new ClassData(anomalyDetectionName + FirstClassSuffix));
                    break;
                case TaskType.ImageProcessing:
                    taskData.AppendClass(new ClassData(imageProcessingName));
                    // Each rule-base type starts with its own data list holding one entry built
                    // from the default method value, null and 0.
                    taskData.RuleBaseDataList = new ImageProcessingDataList();
                    taskData.RuleBaseDataList.Add(new ImageProcessingData(default(ImageProcessingMethod), null, 0));
                    break;
                case TaskType.ScoreMapProcessing:
                    taskData.AppendClass(new ClassData(scoreMapProcessingName));
                    taskData.RuleBaseDataList = new ScoreMapProcessingDataList();
                    taskData.RuleBaseDataList.Add(new ScoreMapProcessingData(default(ScoreMapProcessingMethod), null, 0));
                    break;
                case TaskType.ShapeExtraction:
                    taskData.AppendClass(new ClassData(shapeExtractionName));
                    // Shape extraction seeds its list's input contour type, threshold and inverse
                    // flag from a freshly constructed parameter object's defaults.
                    var inputContourParameter = new InputContourShapeExtractionParameter();
                    taskData.RuleBaseDataList = new ShapeExtractionDataList(
                        inputContourParameter.InputContourType,
                        inputContourParameter.Threshold,
                        inputContourParameter.Inverse);
                    taskData.RuleBaseDataList.Add(new ShapeExtractionData(default(ShapeExtractionMethod), null, 0));
                    break;
                case TaskType.Alignment:
                    taskData.AppendClass(new ClassData(alignmentName));
                    taskData.RuleBaseDataList = new AlignmentDataList();
                    taskData.RuleBaseDataList.Add(new AlignmentData(default(AlignmentMethod), null, 0));
                    break;
                case TaskType.LuminanceClassification:
                    taskData.AppendClass(new ClassData(luminanceClassificationName + FirstClassSuffix, TaskColor.GetClassColorByIndex(0)));
                    taskData.RuleBaseDataList = new LuminanceClassificationDataList((string)FindResource("LuminanceClassificationDefaultName"));
                    taskData.RuleBaseDataList.Add(new LuminanceClassificationData(default(LuminanceClassificationMethod), null, 0));
                    break;
                case TaskType.TextDetection:
                    taskData.AppendClass(new ClassData(textDetectionName));
                    break;
            }

            // The dialog runs in new-task mode with the proposed name and the data set, and may
            // return a different name. A null result or any button other than OK discards the
            // task.
            var parameters = new DialogParameters();
            parameters.Add(TaskNameParameterKey, taskData.Name);
            parameters.Add(TaskDataSetParameterKey, taskDataSet);
            parameters.Add(IsNewTaskParameterKey, true);
            IDialogResult result = DialogServices.ShowDialog(TaskNameDialogName, parameters);
            if (result != null && result.Result == ButtonResult.OK)
            {
                taskData.Name = result.Parameters.GetValue<string>(TaskNameParameterKey);
                taskDataSet.AppendTask(taskData);
            }
        }

        /// <summary>
        /// A name clashes if it equals an existing task name, or if both map to the same string
        /// under FileUtils.ToValidFileName. For example, two names differing only in characters
        /// that conversion alters count as duplicates. An empty task list gives false.
        /// </summary>
        private bool ExistsTaskName(string name)
        {
            bool exists = false;
            foreach (TaskData task in EditTaskDataSet.Tasks)
            {
                if (task.Name == name || FileUtils.ToValidFileName(task.Name) == FileUtils.ToValidFileName(name))
                {
                    exists = true;
                    break;
                }
            }
            return exists;
        }

        /// <summary>
        /// Delegates to the viewer; the constructor's drawing handler disposes the returned image
        /// after converting it.
        /// </summary>
        public IImage GetCapture()
        {
            return TaskConnectionViewer.GetCapture();
        }

        /// <summary>
        /// Normalises the data set so one root exists, hands it to the viewer, and restores the
        /// selection; a null set disables the control and clears the viewer.
        /// </summary>
        private void DrawTaskConnection(TaskDataSet taskDataSet)
        {
            if (taskDataSet == null)
            {
                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
                bool hasRootTask = false;
                foreach (TaskData task in taskDataSet.Tasks)
                {
                    // The root is recognised by its resource name, not by TaskType.InputImage. Every
                    // other task with no parent is attached to it, so the graph always has one top
                    // node.
                    if (task.Name == rootTaskName)
                    {
                        hasRootTask = true;
                    }
                    else if (task.ParentTaskName == null)
                    {
                        task.ParentTaskName = rootTaskName;
                    }
                }
                // The generated root goes to index 0 so it comes first in the task list.
                if (!hasRootTask)
                {
                    TaskData rootTask = CreateRootTask();
                    taskDataSet.InsertTask(0, rootTask);
                }
            }

            // The viewer's canvas is sized to the host's current laid-out size, which is why
            // OnLoaded redraws once layout has happened.
            TaskConnectionViewer.EditerCanvas.Width = TaskConnectionViewCanvas.ActualWidth;
            TaskConnectionViewer.EditerCanvas.Height = TaskConnectionViewCanvas.ActualHeight;
            // Clearing first makes the following assignment a change from null even when the same
            // data set instance is drawn again.
            TaskConnectionViewer.EditTaskDataSet = null;
            TaskConnectionViewer.EditTaskDataSet = taskDataSet;

            if (taskDataSet == null)
            {
                return;
            }

            // After a redraw, the previously selected task is looked up again by name, which is
            // the new name after a rename; otherwise the first task is selected.
            if (SelectedTaskBlock != null && SelectedTaskData != null)
            {
                SelectedTaskBlock = TaskConnectionViewer.GetTaskBlock(SelectedTaskData.Name);
                return;
            }
            SelectedTaskBlock = TaskConnectionViewer.GetFirstTask();
        }

        /// <summary>
        /// The root is an input-image task carrying one class that shares its name.
        /// </summary>
        private TaskData CreateRootTask()
        {
            var rootTask = new TaskData { Name = rootTaskName, TaskType = TaskType.InputImage };
            rootTask.AppendClass(new ClassData(rootTaskName));
            return rootTask;
        }

        /// <summary>
        /// Redraws once the control is loaded. Before layout, ActualWidth and ActualHeight are
        /// typically zero, so an earlier drawing would size the viewer canvas to nothing.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var canvas = sender as TaskConnectionCanvas;
            if (canvas != null)
            {
                canvas.DrawTaskConnection(canvas.EditTaskDataSet);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update synchronously on the control's UI thread, whichever
        /// thread raised the event.
        /// </summary>
        private void OnTasksUpdated(object sender, UpdateTaskEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                switch (e.UpdateType)
                {
                    // Structural changes need a full redraw, while a training status change only
                    // refreshes that task's block; other update types are ignored.
                    case UpdateTaskEventArgs.UpdateTypes.Append:
                    case UpdateTaskEventArgs.UpdateTypes.Remove:
                    case UpdateTaskEventArgs.UpdateTypes.Rename:
                        DrawTaskConnection(EditTaskDataSet);
                        break;
                    case UpdateTaskEventArgs.UpdateTypes.TrainingStatus:
                        TaskConnectionViewer.UpdateTrainingStatus(e.TaskData);
                        break;
                }
            });
        }
    }
}
