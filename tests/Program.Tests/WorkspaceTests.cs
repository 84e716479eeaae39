/*
 * Exercises workspace and dataset editing: cloning, renaming and reloading a dataset with its
 * images, auto-numbering a clashing import, applying a comment with no comment filter set, and two
 * capture cases of the dataset editor. The editor tests create EditDatasetViewModel without
 * running its constructor. They write only the private fields each test needs, invoke a method or
 * property by reflection and then read a field or property back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Belsarel.VI.App.ModelingTool.Models;
using Belsarel.VI.App.ModelingTool.ViewModels;

namespace Belsarel.VI.App.ModelingTool.Tests
{
    public class WorkspaceTests
    {
        [Fact]
        public void DatasetOfMadeImagesIsClonedAndRenamedWithItsImagesDatabase()
        {
            using var folder = new TestFolder();
            var workspace = new Workspace("ws", Path.Combine(folder.Path, "ws"));
            workspace.Setup();
            var dataset = new Dataset { Name = "cats", Comment = "made" };
            workspace.AddDataset(dataset);
            // The two images differ in size, 40x30 and 300x200, with a horizontal and a vertical
            // gradient.
            dataset.ImportImageFile(folder.MakeImage("in/a.png", 40, 30, (x, y) => x), null);
            dataset.ImportImageFile(folder.MakeImage("in/b.png", 300, 200, (x, y) => y), null);

            // The dataset is cloned as "dogs" with the comment "clone", the clone is renamed to
            // "wolves", and then the workspace is renamed, so the reloaded paths must follow both
            // renames.
            workspace.CloneDataset(dataset, "dogs", "clone");
            workspace.Datasets.Single(d => d.Name == "dogs").Rename("wolves");
            workspace.RenameWorkspace("ws2");

            // The workspace is reloaded from the single workspace file in the renamed folder.
            var reloaded = Workspace.Load(Directory.GetFiles(Path.Combine(folder.Path, "ws2"), "*.belsarel.workspace").Single());
            Assert.Equal(new[] { "cats", "wolves" }, reloaded.Datasets.Select(d => d.Name).OrderBy(n => n));
            var wolves = reloaded.Datasets.Single(d => d.Name == "wolves");
            Assert.Equal(Path.Combine(folder.Path, "ws2", "Datasets", "wolves"), wolves.Location);
            Assert.Equal(new[] { "a.png", "b.png" }, wolves.Images.Select(i => i.FileName).OrderBy(n => n));
            Assert.True(File.Exists(Path.Combine(wolves.ImagesDirectoryPath, "b.png")));
            // A thumbnail is kept per image, named after the image's stem with _THUMBNAIL
            // appended.
            Assert.True(File.Exists(Path.Combine(wolves.ThumbnailsDirectoryPath, "b_THUMBNAIL.png")));
            // The clone's folder under its first name must be gone after the rename.
            Assert.False(Directory.Exists(Path.Combine(folder.Path, "ws2", "Datasets", "dogs")));
        }

        [Fact]
        public void ImportingAFolderWithAClashingNameAutoNumbersIt()
        {
            using var folder = new TestFolder();
            var workspace = new Workspace("ws", Path.Combine(folder.Path, "ws"));
            workspace.Setup();
            var dataset = new Dataset { Name = "cats" };
            workspace.AddDataset(dataset);
            dataset.ImportImageFile(folder.MakeImage("first/a.png", 20, 10, (x, y) => 10), null);
            var second = folder.MakeImage("second/a.png", 20, 10, (x, y) => 200);

            // The dataset editor's import with "auto number" chosen: the next free numbered name.
            var newFileName = Path.GetFileName(second);
            // Each pass asks for a numbered form of the current name while that name is still
            // registered; here "a.png" is taken, so the next name expected is "a(1).png". If no
            // numbered name comes back, the current name is kept.
            while (dataset.IsRegisteredImage(newFileName))
            {
                newFileName = Common.FileUtils.GetNumberedFileName(Path.Combine(dataset.ImagesDirectoryPath, newFileName)) ?? newFileName;
            }
            // The clashing file is imported under the free name rather than its own.
            dataset.ImportImageFile(second, newFileName);

            Assert.Equal(new[] { "a(1).png", "a.png" }, dataset.Images.Select(i => i.FileName).OrderBy(n => n, System.StringComparer.Ordinal));
            using var imported = new Core.Data.OpenCv.OpenCvImage(Path.Combine(dataset.ImagesDirectoryPath, "a(1).png"));
            Assert.Equal(20, imported.Width);
        }

        [Fact]
        public void ApplyingACommentAfterClearingTheFiltersOffersTheWholeCommentHistory()
        {
            using var folder = new TestFolder();
            var (_, dataset, _, _) = ProjectTests.CreateClassificationProject(folder);
            // The editor after "clear filters": the comment filter is null.
            var editor = (EditDatasetViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EditDatasetViewModel));
            editor.AppConfig = new AppConfig();
            typeof(EditDatasetViewModel).GetField("dataset", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, dataset);
            typeof(EditDatasetViewModel).GetField("selectedImages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, dataset.Images.ToList());
            // All dataset images are selected, and "scratch" is the comment to apply to them.
            typeof(EditDatasetViewModel).GetField("selectedImageComment", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, "scratch");

            typeof(EditDatasetViewModel).GetMethod("applyCommentExecute", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);

            // The offered filters must hold exactly the applied comment.
            Assert.Equal(new[] { "scratch" }, editor.FilteredImageCommentFilters.ToList());
        }

        [Fact]
        public void ChoosingACompositeParameterOutsideCaptureModeStartsNoCapture()
        {
            // Outside capture mode there is no device manager; the parameter box's binding may still reset its choice.
            var editor = (EditDatasetViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EditDatasetViewModel));

            // Setting the property to null while no capture setup exists must not start a capture
            // task.
            typeof(EditDatasetViewModel).GetProperty("SelectedCompositeImageParameter").SetValue(editor, null);

            Assert.Null(typeof(EditDatasetViewModel).GetField("captureTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor));
        }

        [Fact]
        public void DisposingTheEditorDuringLiveCaptureEndsTheCaptureLoop()
        {
            // No constructor runs, so Dispose sees only the two fields set below.
            var editor = (EditDatasetViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EditDatasetViewModel));
            var reserve = new CancellationTokenSource();
            var token = reserve.Token;
            // The capture loop's shape: it runs until its token is cancelled.
            var loop = Task.Run(() =>
            {
                // The loop checks its token every 50 ms and returns true once the token is
                // cancelled.
                while (!token.IsCancellationRequested)
                {
                    Thread.Sleep(50);
                }
                return true;
            });
            // The loop's token source is placed in the editor's field, so it is the source the
            // editor holds when disposed.
            typeof(EditDatasetViewModel).GetField("thumnailImageUpdateReserve", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, reserve);
            typeof(EditDatasetViewModel).GetField("captureTask", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, loop);

            editor.Dispose();

            // Wait returns true only if the loop ends within five seconds after Dispose.
            Assert.True(loop.Wait(5000));
        }
    }
}
