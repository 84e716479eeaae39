/*
 * Builds a PredictRuntime from a project's task set. For each task, in the order
 * GetHierarchyTaskDictionary groups them, it copies the files the task needs into the project's
 * runtime directory under names derived from the task name. These are mask and difference
 * templates, trained models and scripts. It then creates a predictor-backed or rule-based task and
 * attaches it under its named parent or at the top level. GetPredictor picks a backend from the
 * task type and the configured device name, and sets UseCuda when a predictor lands on a cuda
 * device. Create holds every disposable it builds until it is handed on, and on any failure it
 * disposes what it built and rethrows.
 */
using Belsarel.VI.App.Common;
using Belsarel.VI.Core.Engine;
using Belsarel.VI.Core.Prediction.Image;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public class PredictRuntimeCreator
    {
        private IProjectPath _projectPath;

        /// <summary>
        /// The task set all task definitions, script tasks and device configs are read from; the
        /// field keeps the type's name.
        /// </summary>
        private TaskDataSet TaskDataSet;

        /// <summary>
        /// Trained results keyed by task; GetPredictor indexes it for every task whose category is
        /// not None, so a missing entry throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<TaskData, TrainingHistory> _histories;

        /// <summary>
        /// Device config chosen once at construction; Create can override only the per-task device
        /// and batch lookups through forceUseConfig.
        /// </summary>
        private RuntimeDeviceConfig _deviceConfig;

        /// <summary>
        /// Passed unchanged to PredictRuntime.ImageChannelNum.
        /// </summary>
        private int _imageChannelNum;

        /// <summary>
        /// Interpreter path handed to the Python-based anomaly and text detectors.
        /// </summary>
        private string _pythonPath;

        /// <summary>
        /// Only ever set to true, so once one predictor ends up on a cuda device it stays true for
        /// later Create calls on the same instance.
        /// </summary>
        public bool UseCuda { get; private set; }

        public PredictRuntimeCreator(IProjectPath projectPath, TaskDataSet taskDataSet, Dictionary<TaskData, TrainingHistory> histories, int imageChannelNum, string pythonPath)
        {
            // Every reference argument is required; the channel count is an int and is not
            // range-checked.
            _projectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
            TaskDataSet = taskDataSet ?? throw new ArgumentNullException(nameof(taskDataSet));
            _histories = histories ?? throw new ArgumentNullException(nameof(histories));
            _imageChannelNum = imageChannelNum;
            _pythonPath = pythonPath ?? throw new ArgumentNullException(nameof(pythonPath));

            // With no selected config name a default config is built from the task set; otherwise
            // First throws InvalidOperationException when no config has that exact name.
            if (string.IsNullOrEmpty(TaskDataSet.UseRuntimeDeviceConfigName))
                _deviceConfig = RuntimeDeviceConfig.CreateDefaultConfig(TaskDataSet, string.Empty);
            else
                _deviceConfig = TaskDataSet.RuntimeDeviceConfigs.First(config => config.Name == TaskDataSet.UseRuntimeDeviceConfigName);
        }

        /// <summary>
        /// Each call copies files again with overwrite, so repeated calls refresh the runtime
        /// directory. The caller owns and must dispose the returned runtime.
        /// </summary>
        public PredictRuntime Create(RuntimeDeviceConfig forceUseConfig = null)
        {
            // Declared outside the try so the catch can dispose a partly built runtime.
            PredictRuntime predictRuntime = null;  
            List<ImageProcessingTask> predictTasks = new List<ImageProcessingTask>();
            try
            {
                predictRuntime = new PredictRuntime
                {
                    Version = AppData.AppVersion,
                    ImageChannelNum = _imageChannelNum,
                    IsParallelPredictTasks = _deviceConfig.IsParallelPredictTasks
                };

                // FindParentTask only searches tasks already added, so a child met before its
                // parent is not nested and goes to the top level; the key order of this dictionary
                // therefore decides the nesting.
                var taskTree = TaskDataSet.GetHierarchyTaskDictionary();
                foreach (var taskLevel in taskTree.Keys)
                {
                    foreach (var task in taskTree[taskLevel])
                    {
                        string maskTemplateImageFile = null;
                        // Without a mask processor, or with another mask type, nothing is copied
                        // and the mask template name stays null.
                        if (task.MaskProcessor?.MaskType == MaskType.AddFixedMask)
                        {
                            // The runtime refers to the copy by this name relative to
                            // RuntimeDirectoryPath rather than by the source path; File.Copy
                            // overwrites an existing file of the same name.
                            maskTemplateImageFile = FileUtils.ToValidFileName(task.Name) + ImageProcessingTask.FixedMaskImageFileNameSuffix;
                            File.Copy(task.FixedMaskTemplateImageFilePath, Path.Combine(_projectPath.RuntimeDirectoryPath, maskTemplateImageFile), true);
                        }

                        // MachineLearning, TextDetection and None tasks all get a predictor;
                        // RuleBase tasks get a rule task; any other category is skipped.
                        switch (task.TaskType.GetCategory())
                        {
                            case TaskCategory.MachineLearning:
                            case TaskCategory.TextDetection:
                            case TaskCategory.None:
                                {
                                    // Both start null so the finally block disposes only objects
                                    // still owned here when an exception escapes.
                                    PredictTask predictJob = null;
                                    IImagePredictor predictor = null;
                                    try
                                    {
                                        string templateImageFile = null;
                                        // The difference template is copied only when differencing
                                        // is on; otherwise PredictTask receives a null template
                                        // name.
                                        if (task.UseDifference)
                                        {
                                            templateImageFile = FileUtils.ToValidFileName(task.Name) + PredictTask.DifferenceTemplateImageFileNameSuffix;
                                            File.Copy(task.DifferenceTemplateImageFilePath, Path.Combine(_projectPath.RuntimeDirectoryPath, templateImageFile), true);
                                        }

                                        predictor = GetPredictor(task, forceUseConfig);
                                        predictJob = new PredictTask(task.IsGrayscale, task.ResizeSize, task.ApplyHistTileSize, task.UseDifference, templateImageFile, task.GammaValue, task.MaskProcessor, task.CropProcessor, maskTemplateImageFile, predictor, task.Name)
                                        {
                                            Inspector = task.TaskInspector
                                        };
                                        // If the PredictTask constructor throws, predictor is
                                        // still set and the finally disposes it; once constructed,
                                        // the job is responsible for it and the finally must skip
                                        // it.
                                        predictor = null; //Ownership is moved

                                        // The search walks a copy of the top-level list and its
                                        // children depth first, so the first task with a matching
                                        // name becomes the parent.
                                        var parentTask = FindParentTask(task.ParentTaskName, predictTasks.ToList());
                                        if (parentTask != null)
                                            parentTask.Children.Add(predictJob);
                                        else
                                            predictTasks.Add(predictJob);

                                        // After this point a failure is cleaned up by the outer
                                        // catch through predictTasks instead of this finally.
                                        predictJob = null; //Ownership is moved
                                    }
                                    finally
                                    {
                                        predictor?.Dispose();
                                        predictJob?.Dispose();
                                    }
                                    break;
                                }
                            case TaskCategory.RuleBase:
                                {
                                    RuleBaseTask ruleBaseTask = null;
                                    try
                                    {
                                        // Rule-based tasks have no predictor but share the mask
                                        // template copied above and the task's crop processor.
                                        ruleBaseTask = new RuleBaseTask(task.RuleBaseDataList, task.MaskProcessor, task.CropProcessor, maskTemplateImageFile, task.Name, task.TaskInspector);

                                        var parentTask = FindParentTask(task.ParentTaskName, predictTasks.ToList());
                                        if (parentTask != null)
                                            parentTask.Children.Add(ruleBaseTask);
                                        else
                                            predictTasks.Add(ruleBaseTask);

                                        ruleBaseTask = null; //Ownership is moved
                                    }
                                    finally
                                    {
                                        ruleBaseTask?.Dispose();
                                    }
                                    break;
                                }
                            // A skipped task adds nothing, so any child naming it as parent finds
                            // no match and is placed at the top level.
                            default:
                                //No supported.
                                break;
                        }
                    }
                }

                //Set script task.
                var scriptTask = TaskDataSet.ScriptTask.Clone(); //Must clone.
                // The clone is always assigned to the runtime, but its ScriptPath is rewritten to
                // the copied file only when scripting is enabled; otherwise it keeps the source
                // path.
                if (TaskDataSet.ScriptTask?.UseScript ?? false)
                {
                    // The copy is named after the script task with a .py extension, and the clone
                    // points at that relative name while TaskDataSet.ScriptTask keeps its original
                    // path.
                    var scriptFile = FileUtils.ToValidFileName(TaskDataSet.ScriptTask.Name) + ".py";
                    File.Copy(TaskDataSet.ScriptTask.ScriptPath, Path.Combine(_projectPath.RuntimeDirectoryPath, scriptFile), true);
                    scriptTask.ScriptPath = scriptFile;
                }

                //Set scripts.
                var fixedScriptTasks = new List<FixedScriptTask>();
                // Only enabled fixed scripts reach the runtime; disabled ones are dropped, not
                // copied disabled.
                foreach (var fixedScriptTask in TaskDataSet.FixedScriptTasks)
                {
                    if (fixedScriptTask.UseFixedScript)
                    {
                        var scriptTask2 = fixedScriptTask.Clone();

                        // The task name is prefixed to the information file's own name, so fixed
                        // script tasks with different names that share an information file name
                        // get separate copies.
                        var scriptInfoFile = FileUtils.ToValidFileName(fixedScriptTask.Name + Path.GetFileName(scriptTask2.FixedScriptInformationPath));
                        File.Copy(scriptTask2.FixedScriptInformationPath, Path.Combine(_projectPath.RuntimeDirectoryPath, scriptInfoFile), true);
                        scriptTask2.FixedScriptInformationPath = scriptInfoFile;

                        // The script copy is named from the task name plus the script file name
                        // given in the information.
                        var scriptFile = FileUtils.ToValidFileName(fixedScriptTask.Name + scriptTask2.FixedScriptInformation.ScriptFile);
                        File.Copy(scriptTask2.FixedScriptPath, Path.Combine(_projectPath.RuntimeDirectoryPath, scriptFile), true);
                        scriptTask2.FixedScriptPath = scriptFile;

                        fixedScriptTasks.Add(scriptTask2);
                    }
                }

                // The tasks are attached only here at the end. Until then the catch must dispose
                // predictTasks itself, because the runtime does not hold them yet.
                predictRuntime.Tasks = predictTasks;
                predictRuntime.ScriptTask = scriptTask;
                predictRuntime.FixedScriptTasks = fixedScriptTasks;
            }
            catch (Exception)
            {
                predictRuntime?.Dispose();
                foreach (var task in predictTasks)
                    task.Dispose();
                throw;
            }

            return predictRuntime;
        }

        /// <summary>
        /// Searches depth first, checking each task before its children, and returns the first task
        /// whose Name equals name. Returns null for an empty list or no match.
        /// </summary>
        private ImageProcessingTask FindParentTask(string name, IList<ImageProcessingTask> tasks)
        {
            foreach (var task in tasks)
            {
                if (task.Name == name)
                    return task;

                if (task.Children.Any())
                {
                    var found = FindParentTask(name, task.Children);
                    if (found != null)
                        return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the task's trained files into the runtime directory and builds the backend
        /// predictor for its type. It then sets the predictor's device and batch size from the
        /// matching task config. First throws InvalidOperationException if the config has no entry
        /// for this task name.
        /// </summary>
        private IImagePredictor GetPredictor(TaskData taskData, RuntimeDeviceConfig forceUseConfig)
        {
            RuntimeDeviceTaskConfig deviceTaskConfig;
            if (forceUseConfig != null)
                deviceTaskConfig = forceUseConfig.TaskConfigs.First(config => config.TaskName == taskData.Name);
            else
                deviceTaskConfig = _deviceConfig.TaskConfigs.First(config => config.TaskName == taskData.Name);

            // For category None these stay empty, so predictors built below for such a task get an
            // empty model path.
            var outputModelFile = string.Empty;
            var runtimeModelFile = string.Empty;
            var runtimePrecisionMap = string.Empty;
            if (taskData.TaskCategory != TaskCategory.None)
            {
                outputModelFile = _histories[taskData].ModelFilePath;
                var ext = Path.GetExtension(outputModelFile);
                runtimeModelFile = FileUtils.ToValidFileName(taskData.Name) + ext;
                File.Copy(outputModelFile, Path.Combine(_projectPath.RuntimeDirectoryPath, runtimeModelFile), true);

                //Set precision map if supported.
                var outputPrecisionMap = Path.Combine(Path.GetDirectoryName(outputModelFile), "precision");
                var precisionMapExt = Path.GetExtension(outputPrecisionMap);
                runtimePrecisionMap = FileUtils.ToValidFileName(taskData.Name) + precisionMapExt;

                //Set quantization precisions if supported.
                // They are the IR's weights, so they go beside the IR model as <task>.bin, as OpenVINO
                // names its weights (model.bin); with no extension of their own they took the precision map's name.
                var outputQuantizationPrecision = Path.Combine(Path.GetDirectoryName(outputModelFile), "quantization");
                // The runtime name keeps only the extension of the weight file name, prefixed by
                // the task name.
                var runtimeQuantizationPrecision = FileUtils.ToValidFileName(taskData.Name) + Path.GetExtension(TrainingHistory.OpenVinoNetWeightFileName);

                // The two files are copied together or not at all; if either is missing, neither
                // is copied.
                if (File.Exists(outputPrecisionMap) && File.Exists(outputQuantizationPrecision))
                {
                    File.Copy(outputPrecisionMap, Path.Combine(_projectPath.RuntimeDirectoryPath, runtimePrecisionMap), true);
                    File.Copy(outputQuantizationPrecision, Path.Combine(_projectPath.RuntimeDirectoryPath, runtimeQuantizationPrecision), true);
                }
            }

            IImagePredictor predictor;
            switch (taskData.TaskType)
            {
                case TaskType.Classification:
                    // The match is a case-insensitive substring test. A name containing CPU or
                    // IGPU selects OpenVINO, and anything else selects LibTorch. For example "GPU"
                    // contains neither and goes to LibTorch, while a name containing "iGPU"
                    // matches IGPU.
                    if (deviceTaskConfig.DeviceName.Contains(DeviceType.CPU.ToString(), StringComparison.OrdinalIgnoreCase) ||
                        deviceTaskConfig.DeviceName.Contains(DeviceType.IGPU.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        OpenVinoImageClassifier openVinoClassifier = null;
                        try
                        {
                            openVinoClassifier = new OpenVinoImageClassifier
                            {
                                ModelFilePath = runtimePrecisionMap, //Openvino file is IR model.
                                OutputClassNames = taskData.ClassList.Select(classData => classData.ClassName).ToList(),
                            };
                        }
                        catch (Exception)
                        {
                            openVinoClassifier?.Dispose();
                            throw;
                        }
                        predictor = openVinoClassifier;
                    }
                    else
                    {
                        LibTorchImageClassifier libTorchClassifier = null;
                        try
                        {
                            libTorchClassifier = new LibTorchImageClassifier
                            {
                                ModelFilePath = runtimeModelFile, //LibTorch file is torchscript model.
                                OutputClassNames = taskData.ClassList.Select(classData => classData.ClassName).ToList(),
                            };
                        }
                        catch (Exception)
                        {
                            libTorchClassifier?.Dispose();
                            throw;
                        }
                        predictor = libTorchClassifier;
                    }
                    break;
                // Segmentation uses the same device split as classification, but always with the
                // single default class name as output.
                case TaskType.Segmentation:
                    if (deviceTaskConfig.DeviceName.Contains(DeviceType.CPU.ToString(), StringComparison.OrdinalIgnoreCase) ||
                        deviceTaskConfig.DeviceName.Contains(DeviceType.IGPU.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        OpenVinoImageSegmenter openVinoSegmenter = null;
                        try
                        {
                            openVinoSegmenter = new OpenVinoImageSegmenter
                            {
                                ModelFilePath = runtimePrecisionMap, //Openvino file is IR model.
                                OutputClassNames = new List<string>() { ClassData.DefaultClassName }
                            };
                        }
                        catch (Exception)
                        {
                            openVinoSegmenter?.Dispose();
                            throw;
                        }
                        predictor = openVinoSegmenter;
                    }
                    else
                    {
                        LibTorchImageSegmenter libTorchSegmenter = null;
                        try
                        {
                            libTorchSegmenter = new LibTorchImageSegmenter
                            {
                                ModelFilePath = runtimeModelFile, //LibTorch file is torchscript model.
                                OutputClassNames = new List<string>() { ClassData.DefaultClassName }
                            };
                        }
                        catch (Exception)
                        {
                            libTorchSegmenter?.Dispose();
                            throw;
                        }
                        predictor = libTorchSegmenter;
                    }
                    break;
                // The feature indexes and training scores are read from the directory of the
                // trained model file and copied under the task name with their own extensions.
                case TaskType.AnomalyDetection:
                    //For anomaly detection, we need the file of indexes and scores instead of model file.
                    var outputFeatureIndexesFile = Path.Combine(Path.GetDirectoryName(outputModelFile), PythonImageAnomalyDetector.DefaultFeatureIndexesFileName);
                    var indexesExt = Path.GetExtension(outputFeatureIndexesFile);
                    var runtimeFeatureIndexesFile = FileUtils.ToValidFileName(taskData.Name) + indexesExt;
                    File.Copy(outputFeatureIndexesFile, Path.Combine(_projectPath.RuntimeDirectoryPath, runtimeFeatureIndexesFile), true);

                    var outputTrainingScoresFile = Path.Combine(Path.GetDirectoryName(outputModelFile), PythonImageAnomalyDetector.DefaultTrainingScoresFileName);
                    var scoresExt = Path.GetExtension(outputTrainingScoresFile);
                    var runtimeTrainingScoresFile = FileUtils.ToValidFileName(taskData.Name) + scoresExt;
                    File.Copy(outputTrainingScoresFile, Path.Combine(_projectPath.RuntimeDirectoryPath, runtimeTrainingScoresFile), true);

                    // The input size, channel count and split flag come from the stored training
                    // information for this task.
                    predictor = new PythonImageAnomalyDetector(_pythonPath,
                        new Size(_histories[taskData].TrainingInformation.MaxImageWidth, _histories[taskData].TrainingInformation.MaxImageHeight),
                        _histories[taskData].TrainingInformation.TrainingImageChannel,
                        _histories[taskData].TrainingInformation.IsTrainingImageSplit,
                        runtimeFeatureIndexesFile,
                        runtimeModelFile,
                        runtimeTrainingScoresFile,
                        3)
                    {
                        OutputClassNames = new List<string>() { ClassData.DefaultClassName }
                    };
                    break;
                case TaskType.TextDetection:
                    // ProcessingParameters must be TextDetectionProcessingParameters; otherwise
                    // the as-cast gives null and the next line throws NullReferenceException.
                    var textParameters = taskData.ProcessingParameters as TextDetectionProcessingParameters;

                    // Deep-learning models run through Python with a GPU flag and a list of
                    // languages; any other model type uses the Windows detector with a single
                    // target language.
                    if (textParameters.ModelType == TextDetectionModelType.DeepLearning)
                    {
                        predictor = new PythonImageTextDetector(_pythonPath, textParameters.UseGpu, textParameters.TargetLanguages, textParameters.ErrorCorrections);
                    }
                    else
                    {
                        predictor = new WindowsImageTextDetector(textParameters.TargetLanguage, textParameters.ErrorCorrections);
                    }
                    break;
                // Detection has no predictor here and throws, like any unlisted type.
                case TaskType.Detection:
                default:
                    throw new NotSupportedException();
            }

            predictor.Device = deviceTaskConfig.DeviceName;
            // Only non-CPU, non-IGPU names are rewritten: "GPU" is replaced case-insensitively by
            // "cuda" and the result is lower-cased. For example "GPU0" becomes "cuda0", while
            // "CPU" is left exactly as configured.
            if (!predictor.Device.Contains(DeviceType.CPU.ToString(), StringComparison.OrdinalIgnoreCase) &&
                !predictor.Device.Contains(DeviceType.IGPU.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                predictor.Device = predictor.Device.Replace(DeviceType.GPU.ToString(), "cuda", StringComparison.OrdinalIgnoreCase);
                predictor.Device = predictor.Device.ToLower(CultureInfo.CurrentCulture);
            }

            // The check runs on the rewritten name, so a configured "GPU" device sets UseCuda. So
            // does any configured name already containing cuda.
            if (predictor.Device.Contains("cuda", StringComparison.OrdinalIgnoreCase))
            {
                UseCuda = true;
            }

            // The configured batch size is cast to int before it is applied to every kind of
            // predictor.
            predictor.BatchSize = (int)deviceTaskConfig.BatchSize;

            return predictor;
        }
    }
}
