/*
 * Holds application settings that are persisted through data-contract serialization. These include
 * input histories, known workspaces, Python and engine DLL locations, sub-configurations, user
 * level and package information. Several setters have side effects: assigning a Python path runs a
 * requirements batch file and registers a DLL directory, and assigning an engine DLL path
 * registers a native DLL search directory. Defaults come from Initialize, which runs both from the
 * constructor and before deserialization. Static helpers also check internet reachability and
 * decide, from the registry, whether the terms of use must be shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Belsarel.VI.App.Common.Components.Model;
using Belsarel.VI.Core.Logging;
using System.Linq;
using Belsarel.VI.App.Common;
using System.Runtime.Serialization;
using System.Diagnostics;
using Microsoft.Win32;
using Belsarel.VI.Core.Package;
using Belsarel.VI.App.Common.Components;
using System.Runtime.InteropServices;

namespace Belsarel.VI.App.ModelingTool.Models
{
    [DataContract]
    public partial class AppConfig : BaseAppConfig<AppConfig>
    {
        public static readonly string AppLicenseFilePath = Path.Combine(AppData.AppDataDirectoryPath, "stds_local_license.lic");

        /// <summary>
        /// Backing field for CurrentWorkspace; the setter unloads whatever workspace it held before
        /// being replaced.
        /// </summary>
        private Workspace _CurrentWorkspace = null;

        [DataMember(Name = "showSelectWorkspaceWindow")]
        public bool ShowSelectWorkspaceWindow { get; set; } = true;

        /// <summary>
        /// Not serialized itself; the limit is persisted through _InputHistoryMax. The setter
        /// pushes the new value to WorkspaceNameHistory and ProjectNameHistory only, and the other
        /// histories keep their constructed limit.
        /// </summary>
        [IgnoreDataMember]
        public uint InputHistoryMax
        {
            get => this._InputHistoryMax;
            set
            {
                this._InputHistoryMax = value;
                this.WorkspaceNameHistory.Max = value;
                this.ProjectNameHistory.Max = value;
            }
        }

        private const uint DEFAULT_INPUT_HISTORY_MAX = 10;
        /// <summary>
        /// Restored directly on deserialization, so the InputHistoryMax setter does not run then.
        /// </summary>
        [DataMember(Name = "inputHistoryMax")]
        private uint _InputHistoryMax = DEFAULT_INPUT_HISTORY_MAX;
        [DataMember(Name = "workspaceNameHistory")]
        public InputHistory WorkspaceNameHistory { get; private set; }

        [DataMember(Name = "workspaceNameFilterHistory")]
        public InputHistory WorkspaceNameFilterHistory { get; private set; }

        [DataMember(Name = "projectNameHistory")]
        public InputHistory ProjectNameHistory { get; private set; }

        [DataMember(Name = "projectNameFilterHistory")]
        public InputHistory ProjectNameFilterHistory { get; private set; }

        [DataMember(Name = "projectCommentFilterHistory")]
        public InputHistory ProjectCommentFilterHistory { get; private set; }

        [DataMember(Name = "datasetNameHistory")]
        public InputHistory DatasetNameHistory { get; private set; }

        [DataMember(Name = "datasetNameFilterHistory")]
        public InputHistory DatasetNameFilterHistory { get; private set; }

        [DataMember(Name = "datasetCommentFilterHistory")]
        public InputHistory DatasetCommentFilterHistory { get; private set; }

        [DataMember(Name = "imageGroupNameHistory")]
        public InputHistory ImageGroupNameHistory { get; private set; }

        [DataMember(Name = "imageFileNameFilterHistory")]
        public InputHistory ImageFileNameFilterHistory { get; private set; }

        [DataMember(Name = "imageCommentFilterHistory")]
        public InputHistory ImageCommentFilterHistory { get; private set; }

        [DataMember(Name = "taskNameHistory")]
        public InputHistory TaskNameHistory { get; private set; }

        [DataMember(Name = "workspaces")]
        public List<Workspace> Workspaces { get; private set; }

        /// <summary>
        /// Persisted under the older "pythonPath" key, with the newer location stored separately
        /// under "python3Path".
        /// </summary>
        [DataMember(Name = "pythonPath")]
        public string OldPythonPath { get; private set; } = AppData.ProgramDataDirectoryPath + $@"\Anaconda";

        /// <summary>
        /// The serializer writes this field directly, so loading a file does not trigger
        /// SetupPythonEnvironment; only assigning PythonPath in code does.
        /// </summary>
        [DataMember(Name = "python3Path")]
        private string _PythonPath = null;
        public string PythonPath
        {
            get => this._PythonPath;
            set
            {
                this._PythonPath = value;
                // Each assignment may start cmd.exe and block until it exits. When both Python
                // paths are set, the first call returns early if the other directory does not
                // exist yet.
                this.SetupPythonEnvironment();
            }
        }

        [DataMember(Name = "pythonScriptsPath")]
        private string _PythonScriptsPath = null;
        public string PythonScriptsPath
        {
            get => this._PythonScriptsPath;
            set
            {
                this._PythonScriptsPath = value;
                this.SetupPythonEnvironment();
            }
        }

        /// <summary>
        /// The configured Python path is resolved through AppData before it is used to build the
        /// DLLs folder passed to the batch file.
        /// </summary>
        public string RealPythonPath => AppData.GetRealAppDataDirectoryPath(this.PythonPath);

        [DataMember(Name = "engineDllPath")]
        private string _EngineDllPath = null;
        /// <summary>
        /// Holds the value SetupDllDirectory returned for the engine DLL path, which is handed back
        /// on the next call for the same path.
        /// </summary>
        private IntPtr _EngineDllDirectoryPtr = IntPtr.Zero;
        public string EngineDllPath
        {
            get => this._EngineDllPath;
            set
            {
                this._EngineDllPath = value;
                // The previous value is passed in and the returned one replaces it, so the field
                // always reflects the most recent registration.
                this._EngineDllDirectoryPtr = this.SetupDllDirectory(this._EngineDllPath, this._EngineDllDirectoryPtr);
            }
        }

        [DataMember(Name = "engineCoreDllPath")]
        private string _EngineCoreDllPath = null;
        private IntPtr _EngineCoreDllDirectoryPtr = IntPtr.Zero;
        public string EngineCoreDllPath
        {
            get => this._EngineCoreDllPath;
            set
            {
                this._EngineCoreDllPath = value;
                this._EngineCoreDllDirectoryPtr = this.SetupDllDirectory(this._EngineCoreDllPath, this._EngineCoreDllDirectoryPtr);
            }
        }

        private IntPtr _PythonDllDirectoryPtr = IntPtr.Zero;

        [DataMember(Name = "captureConfig")]
        private CaptureConfig _CaptureConfig { get; set; } = null;
        public CaptureConfig CaptureConfig
        {
            get
            {
                if (this._CaptureConfig == null)
                {
                    this._CaptureConfig = new CaptureConfig();
                }
                return this._CaptureConfig;
            }
        }

        [DataMember(Name = "imagingViewerConfig")]
        private ImagingViewerConfig _ImagingViewerConfig { get; set; } = null;
        public ImagingViewerConfig ImagingViewerConfig
        {
            get
            {
                if (this._ImagingViewerConfig == null)
                {
                    this._ImagingViewerConfig = new ImagingViewerConfig();
                }
                return this._ImagingViewerConfig;
            }
        }

        private IList<string> _SavableImageExtension = null;
        public IList<string> SavableImageExtension
        {
            get
            {
                // Not serialized, so after loading the list is null; a null or empty list is
                // replaced with the four default extensions.
                if (this._SavableImageExtension == null || !this._SavableImageExtension.Any())
                {
                    this._SavableImageExtension = new List<string>{
                        ".bmp",
                        ".jpeg",
                        ".jpg",
                        ".png" };
                }
                return this._SavableImageExtension;
            }
        }

        [DataMember(Name = "imageSavePrefixAndSuffixHistory")]
        public InputHistory ImageSavePrefixAndSuffixHistory { get; set; }

        [DataMember(Name = "imageFileNameHistory")]
        public InputHistory ImageFileNameHistory { get; set; }

        [DataMember(Name = "userLevel")]
        public UserLevel UserLevel { get; set; }

        [DataMember(Name = "userCustom")]
        public UserCustom UserCustom { get; set; }

        [DataMember(Name = "basePackages")]
        public AppDependencyPackages BasePackages { get; set; }

        [DataMember(Name = "currentPackages")]
        public AppDependencyPackages CurrentPackages { get; set; }

        [DataMember(Name = "isAgreeTermsOfUse")]
        public bool IsAgreeTermsOfuse { get; set; }

        [DataMember(Name = "isDisplayImageNavigationAnnotationCanvas")]
        public bool IsDisplayImageNavigationAnnotationCanvas { get; set; } = true;

        [DataMember(Name = "confirmPackageUpdated")]
        public bool IsCheckPackageUpdated { get; set; } = true;

        public AppConfig()
            : base()
        {
            // Applies the same defaults a deserialized instance receives, so new and loaded
            // configurations start from the same state.
            this.Initialize(default);
        }

        /// <summary>
        /// Data-contract deserialization skips constructors and initializers, so this step gives
        /// non-null histories, an empty workspace list and a default user level before file values
        /// overwrite them. Members absent from the file and not set here keep false, 0 or null.
        /// </summary>
        [OnDeserializing]
        private void Initialize(StreamingContext streamingContext)
        {
            this.WorkspaceNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.WorkspaceNameFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ProjectNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ProjectNameFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ProjectCommentFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.DatasetNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.DatasetNameFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.DatasetCommentFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ImageGroupNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ImageFileNameFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ImageCommentFilterHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.TaskNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ImageSavePrefixAndSuffixHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.ImageFileNameHistory = new InputHistory(DEFAULT_INPUT_HISTORY_MAX);
            this.Workspaces = new List<Workspace>();
            this.UserLevel = UserLevel.Normal;
            this.IsCheckPackageUpdated = true;
            this.UserCustom = new UserCustom();
        }

        [OnDeserialized]
        private void Deserialized(StreamingContext streamingContext)
        {

        }

        /// <summary>
        /// Deserialized through this setter; at that point the backing field is still null, so
        /// nothing is unloaded.
        /// </summary>
        [DataMember(Name = "currentWorkspace")]
        public Workspace CurrentWorkspace
        {
            get => this._CurrentWorkspace;
            set
            {
                // Any previously held workspace is unloaded, including when the same instance is
                // assigned again.
                if (this._CurrentWorkspace != null)
                {
                    this._CurrentWorkspace.Unload();
                }
                this._CurrentWorkspace = value;
            }
        }

        public void AddWorkspace(Workspace workspace)
        {
            if (workspace == null)
            {
                throw new ArgumentNullException(nameof(workspace));
            }
            // Entries are matched by Location, so re-adding a workspace moves it to the front
            // without duplicating it. For example, with [A at loc1, B at loc2], adding C at loc2
            // gives [C, A].
            var old_workspace = this.Workspaces.FirstOrDefault(
                item => item.Location == workspace.Location);
            if (old_workspace != null)
            {
                this.Workspaces.Remove(old_workspace);
            }
            this.Workspaces.Insert(0, workspace);
        }

        public void RemoveWorkspace(Workspace workspace)
        {
            if (workspace == null)
            {
                throw new ArgumentNullException(nameof(workspace));
            }
            // Uses the list's equality comparison, so an instance that is not in the list is
            // ignored.
            if (this.Workspaces.Contains(workspace))
            {
                this.Workspaces.Remove(workspace);
            }
        }

        /// <summary>
        /// インターネットに接続できるか確認する
        /// </summary>
        /// <returns>true:接続可, false:接続不可</returns>
        public static bool CheckInternetConneciton()
        {
            // Tries two public web sites in order. The first one that can be opened returns true,
            // each failure is logged as a warning, and false results only when both fail.
            var addresss = new List<string>();
            addresss.Add(@"https://www.google.com/");
            addresss.Add(@"https://www.yahoo.co.jp/");
            foreach (var address in addresss)
            {
                try
                {
                    // Opening the response stream is enough to prove connectivity; both the stream
                    // and the client are disposed immediately.
                    using (var client = new System.Net.WebClient())
                    using (client.OpenRead(address))
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Warning($"このサイトに接続できませんでした。[{address}]", ex);
                }
            }
            return false;
        }

        /// <summary>
        /// npyファイル対応
        /// dllのパスを追加する
        /// </summary>
        public void SetPathToEngineDllDir()
        {
            // Re-registers both engine directories from the current paths, for cases where the
            // property setters were not run, such as after loading the configuration.
            this._EngineDllDirectoryPtr = this.SetupDllDirectory(this.EngineDllPath, this._EngineDllDirectoryPtr);
            this._EngineCoreDllDirectoryPtr = this.SetupDllDirectory(this.EngineCoreDllPath, this._EngineCoreDllDirectoryPtr);
        }

        /// <summary>
        /// Pythonの環境設定を行います。
        /// </summary>
        public void SetupPythonEnvironment()
        {
            // If either directory is missing, nothing is run and no DLL directory is registered.
            if (!Directory.Exists(this.PythonPath))
            {
                return;
            }
            if (!Directory.Exists(this.PythonScriptsPath))
            {
                return;
            }
            var libraryPath = Path.Combine(this.RealPythonPath, "DLLs");
            LogManager.Logger.Debug($"[SetupPythonEnvironment] add path : " + libraryPath);

            // Both values are concatenated unquoted into a cmd.exe command line, so any path
            // containing a character cmd treats specially stops the setup. Null or empty values
            // pass this check.
            if (!IsSafeCommandArgument(libraryPath) ||
                !IsSafeCommandArgument(AppData.GetRealAppDataDirectoryPath(this.PythonScriptsPath)))
            {
                LogManager.Logger.Warning($"[SetupPythonEnvironment] パスに使用できない文字が含まれています。", null);
                return;
            }

            using (var process = new System.Diagnostics.Process())
            {
                var startInfo = process.StartInfo;
                // Produces "/c <scripts>\install_requirements.bat <python>\DLLs &exit", passing
                // the DLLs folder as the batch file's single argument.
                string args = @"/c " +
                    AppData.GetRealAppDataDirectoryPath(this.PythonScriptsPath) +
                    "\\install_requirements.bat " +
                    libraryPath + @" &exit";
                startInfo.Arguments = args;
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // Blocks the caller, which may be a property setter, until the batch file
                // finishes; the exit code is not examined.
                process.WaitForExit();
            }

            // The DLL path is built from PythonPath as configured, not from RealPythonPath.
            var pythonDllPath = Path.Combine(this.PythonPath, "python37.dll");
            this._PythonDllDirectoryPtr = this.SetupDllDirectory(pythonDllPath, this._PythonDllDirectoryPtr);
        }

        private static bool IsSafeCommandArgument(string value)
        {
            // Returns true for null or empty input, and otherwise only when none of the listed cmd
            // metacharacters appear.
            return string.IsNullOrEmpty(value) ||
                value.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%' }) < 0;
        }

        public bool RequireAgreeTermsOfUse()
        {
            // Once the user has agreed, the registry is never read.
            if (this.IsAgreeTermsOfuse)
            {
                return false;
            }

            try
            {
                var netframeworkVersionsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full");
                if (netframeworkVersionsKey != null)
                {
                    var ReleaseKeyValueObj = netframeworkVersionsKey.GetValue("Release");
                    // Returns true only when the .NET Framework 4 Release value exists and equals
                    // 1. A non-integer value makes the cast throw, which is logged below and
                    // yields false.
                    if (ReleaseKeyValueObj != null && (int)(ReleaseKeyValueObj) == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error($"例外エラーが発生しました。", ex);
            }
            return false;
        }

        /// <summary>
        /// P/Invoke declarations for the kernel32 functions that set default DLL search behavior
        /// and add or remove DLL search directories.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("kernel32", EntryPoint = "SetDefaultDllDirectories", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool SetDefaultDllDirectories(uint directoryFlags);

            [DllImport("kernel32", EntryPoint = "AddDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr AddDllDirectory(string newDirectory);

            [DllImport("kernel32", EntryPoint = "RemoveDllDirectory", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern bool RemoveDllDirectory(IntPtr cookie);
        }
    }
}
