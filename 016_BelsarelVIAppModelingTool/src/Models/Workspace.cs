/*
 * Manages a workspace folder on disk that holds a Projects folder, a Datasets folder and a marker
 * file. The marker file is named from the workspace name plus ".belsarel.workspace" and contains
 * the name as text. Setup creates whatever is missing. The Load methods rescan both folders and
 * rebuild the Projects and Datasets lists, skipping folders without a readable project or dataset
 * file. The add, remove and clone methods call Create, Remove or Clone on the item and then update
 * the matching list. RenameWorkspace moves the whole folder, replaces the marker file and reloads.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [DataContract]
    public class Workspace
    {
        #region Public Constant Static Fields

        /// <summary>
        /// Folder names joined to Location to form the project and dataset root paths.
        /// </summary>
        public static readonly string ProjectRootDirectoryName = "Projects";
        public static readonly string DatasetRootDirectoryName = "Datasets";
        /// <summary>
        /// The marker file name is FileUtils.ToValidFileName(Name) followed by this extension.
        /// </summary>
        public const string WorkspaceFileExtension = ".belsarel.workspace";

        #endregion Public Constant Static Fields

        #region Public Properties

        public string ProjectRootDirectoryPath { get => Path.Combine(Location, ProjectRootDirectoryName); }

        public string DatasetRootDirectoryPath { get => Path.Combine(Location, DatasetRootDirectoryName); }

        [DataMember(Name = "name")] public string Name { get; private set; }

        [DataMember(Name = "location")] public string Location { get; private set; }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Computed from the current Name each time it is read, so it names a different file as
        /// soon as Name changes.
        /// </summary>
        private string workspaceFileName => FileUtils.ToValidFileName(this.Name) + WorkspaceFileExtension;

        #endregion Private Properties

        #region Public Fields

        /// <summary>
        /// Filled by Load and by the add and clone methods; cleared by Unload. The list object is
        /// refilled in place rather than replaced, except during deserialization.
        /// </summary>
        public List<Project> Projects { get; private set; } = new List<Project>();

        public List<Dataset> Datasets { get; private set; } = new List<Dataset>();

        #endregion Public Fields

        #region Public Constructors

        /// <summary>
        /// Only stores the values and never touches the disk; call Setup to create the folders and
        /// file, then Load to read them.
        /// </summary>
        public Workspace(string name, string location)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Location = location ?? throw new ArgumentNullException(nameof(location));
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Creates only what is missing, so it can be called again safely. An existing marker file
        /// is left as it is, even if its text differs from Name.
        /// </summary>
        public void Setup()
        {
            if(!Directory.Exists(Location))
            {
                // create workspace
                DirectoryInfo _root = Directory.CreateDirectory(Location);
            }

            if(!Directory.Exists(ProjectRootDirectoryPath))
            {
                Directory.CreateDirectory(ProjectRootDirectoryPath);
            }

            if(!Directory.Exists(DatasetRootDirectoryPath))
            {
                Directory.CreateDirectory(DatasetRootDirectoryPath);
            }

            var _workspaceFilepath = Path.Combine(Location, workspaceFileName);
            if(!File.Exists(_workspaceFilepath))
            {
                // The file's text is the workspace name; the static Load reads it back as Name.
                File.WriteAllText(_workspaceFilepath, Name);
            }
        }

        /// <summary>
        /// Requires both root folders to exist. Otherwise Directory.GetDirectories throws
        /// DirectoryNotFoundException.
        /// </summary>
        public void Load()
        {
            LoadProjects();
            LoadDatasets();
        }

        /// <summary>
        /// Throws on a null or empty path. Name is the whole file text and Location is the file's
        /// folder; for example, "w/ws/a.belsarel.workspace" gives Location "w/ws".
        /// </summary>
        public static Workspace Load(string workspaceFilepath)
        {
            if(string.IsNullOrEmpty(workspaceFilepath)) throw new ArgumentNullException(nameof(workspaceFilepath));

            Workspace _workspace = new Workspace(File.ReadAllText(workspaceFilepath),
                                                 Path.GetDirectoryName(workspaceFilepath));
            _workspace.Load();
            return _workspace;
        }

        public void Unload()
        {
            this.Projects.Clear();
            this.Datasets.Clear();
        }

        /// <summary>
        /// The project is created under the projects root before it is added, so if Create throws,
        /// the list is left unchanged.
        /// </summary>
        public void AddProject(Project project)
        {
            if(project == null) throw new ArgumentNullException(nameof(project));

            project.Create(ProjectRootDirectoryPath);
            Projects.Add(project);
        }

        public void RemoveProject(Project project)
        {
            if(project == null) throw new ArgumentNullException(nameof(project));

            // Removes from disk first, then drops the list entry only if present, so a project
            // missing from the list is still deleted.
            project.Remove();
            if(Projects.Contains(project))
            {
                Projects.Remove(project);
            }
        }

        public void CloneProject(Project srcProject, string dstProjectName, string dstProjectComment)
        {
            if(srcProject == null) throw new ArgumentNullException(nameof(srcProject));
            if(string.IsNullOrEmpty(dstProjectName)) throw new ArgumentNullException(nameof(dstProjectName));

            // The name is not checked against existing projects here; callers use IsExistsProject
            // for that.
            var newClone = srcProject.Clone(dstProjectName, dstProjectComment);
            Projects.Add(newClone);
        }

        public void CloneDataset(Dataset srcDataset, string dstDatasetName, string dstDatasetComment)
        {
            if(srcDataset == null) throw new ArgumentNullException(nameof(srcDataset));
            if(string.IsNullOrEmpty(dstDatasetName)) throw new ArgumentNullException(nameof(dstDatasetName));

            var newClone = srcDataset.Clone(dstDatasetName, dstDatasetComment);
            Datasets.Add(newClone);
        }

        public bool IsExistsProject(string name)
        {
            // A name counts as taken if it matches exactly, or if its file-safe form equals an
            // existing one ignoring case, because such names would map to the same folder.
            if(Projects.Any(project => project.Name == name || string.Compare(FileUtils.ToValidFileName(project.Name), FileUtils.ToValidFileName(name), StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }

            return false;
        }

        public void AddDataset(Dataset dataset)
        {
            if(dataset == null) throw new ArgumentNullException(nameof(dataset));

            dataset.Create(DatasetRootDirectoryPath);
            Datasets.Add(dataset);
        }

        /// <summary>
        /// Matches project.DatasetName to dataset.Name exactly and case-sensitively, and returns an
        /// empty list when no project uses the dataset.
        /// </summary>
        public List<string> FindUseDatasetProjectNames(Dataset dataset)
        {
            if(dataset == null) throw new ArgumentNullException(nameof(dataset));

            List<string> useProjectsName = new List<string>();
            foreach(var project in Projects)
            {
                if(project.DatasetName == dataset.Name)
                {
                    useProjectsName.Add(project.Name);
                }
            }

            return useProjectsName;
        }

        public void RemoveDataset(Dataset dataset)
        {
            if(dataset == null) throw new ArgumentNullException(nameof(dataset));

            // remove used datasets
            foreach(var project in Projects)
            {
                // Each project, whether or not it uses this dataset, is told to drop its
                // references to it by name before the dataset's files are removed.
                project.RemoveDataset(dataset.Name);
            }

            // remove dataset
            dataset.Remove();
            // The list entry is dropped only after the files are removed, so if Remove throws, the
            // dataset stays listed.
            if(Datasets.Contains(dataset))
            {
                Datasets.Remove(dataset);
            }
        }

        public bool IsExistsDataset(string name)
        {
            // Null or empty names never count as existing.
            if(string.IsNullOrEmpty(name)) return false;

            if(Datasets.Any(dataset => dataset.Name == name ||
                                       string.Compare(FileUtils.ToValidFileName(dataset.Name), FileUtils.ToValidFileName(name), StringComparison.OrdinalIgnoreCase) == 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks for a folder with this name beside the workspace folder. The name is used as
        /// given, without ToValidFileName.
        /// </summary>
        public bool IsExistsWorkspcaeName(string name)
        {
            var parentDir = Path.GetDirectoryName(Location);
            var newWorkspacePath = Path.Combine(parentDir, name);
            return Directory.Exists(newWorkspacePath);
        }

        public void RenameWorkspace(string name)
        {
            var parentDir = Path.GetDirectoryName(Location);
            var newWorkspacePath = Path.Combine(parentDir, FileUtils.ToValidFileName(name));
            var srcDir = Location;
            var dstDir = newWorkspacePath;

            // Directory.Move fails if the destination exists. The moved folder still holds the
            // marker file named after the old Name.
            Directory.Move(srcDir, dstDir);

            // remove the workspace file with the old name
            var oldWorkspaceFilePath = Path.Combine(newWorkspacePath, workspaceFileName);
            // workspaceFileName still reflects the old Name here, because Name changes only below,
            // so this deletes the old marker file in the moved folder.
            if(File.Exists(oldWorkspaceFilePath))
            {
                File.Delete(oldWorkspaceFilePath);
            }

            // With the new Location and Name, Setup writes a marker file named from the new name,
            // and Load rescans the projects and datasets from the new folder.
            this.Location = newWorkspacePath;
            this.Name = name;

            this.Setup();
            this.Load();
        }

        /// <summary>
        /// Rebuilds only the dataset list from disk; the project list is left as it is.
        /// </summary>
        public void ReloadDatasets()
        {
            LoadDatasets();
        }

        /// <summary>
        /// Rebuilds only the project list from disk; the dataset list is left as it is.
        /// </summary>
        public void ReloadProjects()
        {
            LoadProjects();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// DataContract deserialization skips constructors and property initializers, so without
        /// this the lists would be null after deserializing.
        /// </summary>
        [OnDeserializing]
        private void OnDeserialization(StreamingContext _)
        {
            Projects = new List<Project>();
            Datasets = new List<Dataset>();
        }

        private void LoadProjects()
        {
            // Refills the existing list object, so code holding a reference to Projects sees the
            // new contents.
            List<Project> results = Projects;
            results.Clear();

            string[] dirs = Directory.GetDirectories(ProjectRootDirectoryPath, "*",
                                                     SearchOption.TopDirectoryOnly);
            foreach(var dir in dirs)
            {
                // The expected project file name is derived from the folder name. Folders without
                // that file are skipped.
                string projectFileName = Project.GetProjectFileName(Path.GetFileName(dir));
                string projectFilePath = Path.Combine(dir, projectFileName);
                if(!File.Exists(projectFilePath))
                {
                    continue;
                }

                // A folder whose project file yields null from Project.Load is skipped without
                // error.
                Project? project = Project.Load(projectFilePath);
                if(project == null)
                {
                    continue;
                }

                results.Add(project);
            }
        }

        private void LoadDatasets()
        {
            List<Dataset> results = Datasets;
            results.Clear();

            string[] dirs = Directory.GetDirectories(DatasetRootDirectoryPath, "*",
                                                     SearchOption.TopDirectoryOnly);
            foreach(var dir in dirs)
            {
                // The dataset file path is derived from the folder path. Folders lacking the file,
                // or whose file loads as null, are skipped.
                string datasetFilePath = Dataset.GetDatasetFilePath(dir);
                if(!File.Exists(datasetFilePath))
                {
                    continue;
                }

                Dataset? dataset = Dataset.Load(datasetFilePath);
                if(dataset == null)
                {
                    continue;
                }

                results.Add(dataset);
            }
        }

        #endregion Private Methods
    }
}
