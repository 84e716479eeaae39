/*
 * Builds the fixture that the other test classes share and checks project and dataset operations
 * on it. The fixture is a workspace, a two-image dataset and a project whose task set holds an
 * input-image root above one task. The operations are closing database files on remove and rename,
 * renaming a dataset to its own name, importing images with overlapping stems, renaming a class
 * across annotations and predictions, rereading a fixed mask, and the editor's management button.
 * Annotate needs a project from CreateClassificationProject, because it saves through that
 * project's annotation database accessor. Editor tests skip constructors, set chosen private
 * fields and record navigation in a region manager of their own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Prism.Regions;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// A workspace with a dataset of two made images and a classification project (task "AI",
        /// classes OK and NG; or a task of the given kind) on it, made the way the create-project dialog makes it.
        /// </summary>
        internal static (Workspace, Dataset, Project, TaskData) CreateClassificationProject(TestFolder folder, TaskType taskType = TaskType.Classification)
        {
            var workspace = new Workspace("ws", Path.Combine(folder.Path, "ws"));
            workspace.Setup();
            var dataset = new Dataset { Name = "parts" };
            workspace.AddDataset(dataset);
            // Both images are 32x24 and uniform, one at grey 20 and one at 230; with null as the
            // second argument the imported file keeps its own name, as the name checks elsewhere
            // assume.
            dataset.ImportImageFile(folder.MakeImage("in/dark.png", 32, 24, (x, y) => 20), null);
            dataset.ImportImageFile(folder.MakeImage("in/bright.png", 32, 24, (x, y) => 230), null);

            var project = new Project { Name = "inspect", DatasetName = dataset.Name, TaskDataSet = new TaskDataSet() };
            var task = new TaskData { TaskType = taskType, Name = "AI" };
            // The classes take colour indexes 0 and 1 in the order they are appended.
            task.AppendClass(new ClassData("OK", TaskColor.GetClassColorByIndex(0)));
            task.AppendClass(new ClassData("NG", TaskColor.GetClassColorByIndex(1)));
            project.TaskDataSet.AppendTask(task);
            // The task editor puts the input-image root above every task without a parent.
            var root = new TaskData { Name = "Input", TaskType = TaskType.InputImage };
            root.AppendClass(new ClassData("Input"));
            // Inserting at index 0 puts the root first in the task set; the task then names the
            // root as its parent.
            project.TaskDataSet.InsertTask(0, root);
            task.ParentTaskName = root.Name;
            workspace.AddProject(project);
            return (workspace, dataset, project, task);
        }

        /// <summary>
        /// Gives a new adapter on the image the class, a Normal detect status and the train flag,
        /// then saves all of them in one call through the project's annotation database. The
        /// adapter is returned so callers can read its ROIs or import a label on it.
        /// </summary>
        internal static DatasetImageAdapter Annotate(Project project, TaskData task, DatabaseImage image, string className)
        {
            var adapter = new DatasetImageAdapter(image, task, project.GetROIImageProvider());
            adapter.UpdateAnnotationClassName(className);
            adapter.UpdateSegmentationDetectStatus(DetectStatus.Normal); // segmentation, anomaly detection
            adapter.UpdateTrainFlag(true);
            adapter.SaveAnnotation(project.GetAnnotationDbAccessor());
            return adapter;
        }

        [Fact]
        public void RenamedDatasetAndRemovedProjectLeaveNoDatabaseFileOpen()
        {
            using var folder = new TestFolder();
            var (workspace, dataset, project, task) = CreateClassificationProject(folder);
            Annotate(project, task, dataset.Images.First(), "OK");

            // On Windows an open file can neither be moved nor deleted: the databases must be closed.
            workspace.RemoveProject(project);
            dataset.Rename("renamed");

            // On Linux /proc/self/fd holds one link per file descriptor open in this process; an
            // entry with no link target becomes an empty string.
            var openFiles = new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Select(fd => fd.LinkTarget ?? "");
            Assert.DoesNotContain(openFiles, target => target.StartsWith(folder.Path));
        }

        [Fact]
        public void RenamingTheLoadedDatasetToItsOwnNameKeepsItsAnnotationsAndPredictions()
        {
            using var folder = new TestFolder();
            var (_, dataset, project, task) = CreateClassificationProject(folder);
            Annotate(project, task, dataset.Images.First(), "OK");
            // Both paths are taken before the rename; the prediction directory is created here
            // because no prediction has been saved yet.
            var annotationPath = project.GetDatasetAnnotationDirectoryPath(dataset.Name);
            var predictionPath = project.GetDatasetPredictionDirectoryPath(dataset.Name);
            Directory.CreateDirectory(predictionPath);

            // Renaming to the current name must leave both directories in place.
            project.RenameDataset(dataset.Name);

            Assert.True(Directory.Exists(annotationPath) && Directory.Exists(predictionPath));
        }

        [Fact]
        public void AnImageWhoseNameStartsWithAnotherImagesStemIsAddedBesideIt()
        {
            using var folder = new TestFolder();
            var (_, dataset, _, _) = CreateClassificationProject(folder);
            // "spot.%" also matches "spot.v2.png", and "dark_2.%" matches "darkx2.png".
            foreach (var name in new[] { "spot.v2.png", "spot.png", "darkx2.png", "dark_2.png" })
                dataset.ImportImageFile(folder.MakeImage("in/" + name, 32, 24, (x, y) => 40), null);

            // Ordinal order puts "dark_2.png" before "darkx2.png" because '_' (0x5F) sorts below
            // 'x' (0x78), and "spot.png" before "spot.v2.png" because 'p' sorts below 'v'; all six
            // names must survive unchanged.
            Assert.Equal(new[] { "bright.png", "dark.png", "dark_2.png", "darkx2.png", "spot.png", "spot.v2.png" }, dataset.Images.Select(i => i.FileName).OrderBy(n => n, System.StringComparer.Ordinal));
        }

        [Fact]
        public void AnnotationsAreSavedReadBackAndAClassRenamedInAnnotationsAndPredictions()
        {
            using var folder = new TestFolder();
            var (workspace, dataset, project, task) = CreateClassificationProject(folder);
            var dark = dataset.Images.Single(i => i.FileName == "dark.png");
            var adapter = Annotate(project, task, dark, "NG");
            var roi = adapter.ROIs.Single();
            // The prediction covers the adapter's single ROI, with NG as best class at 0.9 and OK
            // at 0.1.
            adapter.SavePrediction(new ClassificationPredictionData(new List<ClassificationRegionPredictionData>
            {
                new ClassificationRegionPredictionData { ROI = roi, BestClassName = "NG", BestScore = 0.9, ClassScores = new Dictionary<string, double> { ["OK"] = 0.1, ["NG"] = 0.9 } }
            }), project.GetROIImageProvider().PredictionDbAccessor);

            // The class editor renames the task's class, the editor then the databases' entries.
            task.RenameClass(task.ClassList.Single(c => c.ClassName == "NG"), "Bad");
            // The project file is saved with the renamed class before the database entries are
            // renamed and before the project is loaded back.
            project.Save();
            project.RenameClass("AI", "NG", "Bad", workspace.Datasets.Select(d => d.Name).ToList());

            // Loading from the project file rereads the task set, so the checks below see only
            // what was persisted.
            var loaded = Project.Load(project.ProjectFilePath);
            var loadedTask = loaded.TaskDataSet.GetTask("AI");
            var reread = new DatasetImageAdapter(dark, loadedTask, loaded.GetROIImageProvider());
            Assert.True(reread.IsTrain);
            Assert.Equal("Bad", reread.ClassificationAnnotationClassName);
            var prediction = (ClassificationPredictionData)reread.PredictionData;
            Assert.Equal("Bad", prediction.Regions.Single().BestClassName);
            // The class name inside the score dictionary is renamed as well, so the 0.9 entry is
            // now keyed "Bad".
            Assert.Equal(0.9, prediction.Regions.Single().ClassScores["Bad"]);
        }

        [Fact]
        public void AFixedMaskSavedUnderTheTasksPathWithoutExtensionIsReadBackByTheMaskProcessor()
        {
            using var folder = new TestFolder();
            var (_, _, project, task) = CreateClassificationProject(folder);
            // The template path has no file extension, and its directory is created here before
            // anything is written into it.
            var path = project.GetTaskFixedMaskTemplateImageFilePath(task.Name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            // A 32x24 all-white grey mask is saved at exactly that extension-less path, which the
            // processor is then given.
            using (var mask = OpenCvImage.CreateGrayRectangle(32, 24, 255)) mask.SaveImage(path);

            using var processor = new MaskFixedProcessor(path);
            Assert.Equal((32, 24), (processor.MaskFixedImage.Width, processor.MaskFixedImage.Height));
        }

        [Fact]
        public void TheManagementButtonOfAnEditorWithNoTaskSetOpensTheDatasetsManagementAndDisposesItsDatasetFileWatcher()
        {
            using var folder = new TestFolder();
            var (workspace, dataset, _, _) = CreateClassificationProject(folder);
            // Only CurrentWorkspace is set on this config; its constructor does not run.
            var config = (AppConfig)RuntimeHelpers.GetUninitializedObject(typeof(AppConfig));
            config.CurrentWorkspace = workspace;
            var regions = new RecordingRegionManager();
            // The editor with the dataset chosen and no task set loaded.
            var editor = (EditProjectViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EditProjectViewModel));
            typeof(EditProjectViewModel).GetField("_appConfig", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, config);
            typeof(EditProjectViewModel).GetField("_datasetName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, dataset.Name);
            typeof(EditProjectViewModel).GetField("_regionManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, regions);
            // The editor's watcher of the dataset's database file, as choosing the dataset starts it.
            var watcher = new FileEditWatcher(dataset.DatabaseFilePath);
            watcher.Start();
            typeof(EditProjectViewModel).GetField("_datasetEditWatcher", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, watcher);

            // The handler is non-public and is invoked with no task set loaded, since the project
            // field is never set.
            typeof(EditProjectViewModel).GetMethod("OnNavigateFromOutsideButtonManagementClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

            // Exactly one navigation is recorded, and it goes to ManagementView.
            Assert.Equal("ManagementView", Assert.Single(regions.Sources));
            // The watcher's private disposedValue flag shows that the handler disposed it.
            Assert.True((bool)typeof(FileEditWatcher).GetField("disposedValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(watcher));
            // The single navigation's parameters carry exactly one entry keyed
            // DatabaseImageWatcher.
            Assert.Single(regions.Parameters.Single().Where(parameter => parameter.Key == "DatabaseImageWatcher"));
        }

        /// <summary>
        /// Records the source of every navigation request, and the parameters when they are given.
        /// The overload with a callback records only the URI's original string and never calls the
        /// callback. CreateRegionManager hands back this same recorder.
        /// </summary>
        private sealed class RecordingRegionManager : IRegionManager
        {
            public List<string> Sources { get; } = new List<string>();

            public List<NavigationParameters> Parameters { get; } = new List<NavigationParameters>();

            public void RequestNavigate(string regionName, string source) => Sources.Add(source);

            public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            {
                Sources.Add(source);
                Parameters.Add(navigationParameters);
            }

            public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) => Sources.Add(source.OriginalString);

            public IRegionManager CreateRegionManager() => this;
        }
    }
}
