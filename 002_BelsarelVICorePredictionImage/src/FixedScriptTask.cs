/*
 * Wraps a C# script file that runs against a parameters object. Paths are stored at construction,
 * resolved against the runtime file's folder in Initialize, and turned into a script from the file
 * in Create. IsCreatable and IsExecutable gate those steps. Warmup runs the script once on a fresh
 * parameter instance, and Process passes earlier task outputs, plus the named parameters from the
 * script-information file, to the inspector. The expected order is Initialize, then Create, then
 * Warmup or Process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;
using Belsarel.VI.Core.Serialization;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.Scripting.Hosting;

namespace Belsarel.VI.Core.Prediction.Image
{
    [Serializable]
    [DataContract]
    public partial class FixedScriptTask
    {
        /// <summary>
        /// Built only by Create, so it stays null until then, which keeps IsExecutable false and
        /// leaves Warmup without a script.
        /// </summary>
        [IgnoreDataMember]
        private Script Script;
        
        /// <summary>
        /// Backing field for FixedScriptInformation; the constructor fills it, Initialize fills it
        /// again, and the getter fills it lazily if it is still null.
        /// </summary>
        private FixedScriptInformation _FixedScriptInformation;

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "useFixedScript")]
        public bool UseFixedScript { get; set; }

        [DataMember(Name = "fixedScriptPath")]
        public string FixedScriptPath { get; set; }

        [DataMember(Name = "inspector")]
        public ScriptTaskInspector Inspector { get; private set; }

        [DataMember(Name = "fixedScriptInformationPath")]
        public string FixedScriptInformationPath { get; set; }

        [IgnoreDataMember]
        public FixedScriptInformation FixedScriptInformation
        {
            get
            {
                // Loads only on first access, so later changes to FixedScriptInformationPath are
                // not seen until Initialize reloads the field.
                if (_FixedScriptInformation == null)
                {
                    _FixedScriptInformation = JsonSerializer.Deserialize<FixedScriptInformation>(FixedScriptInformationPath);
                }

                return _FixedScriptInformation;
            }
        }

        [IgnoreDataMember]
        public const string FixedScriptParameterExtension = ".json";

        /// <summary>
        /// Reads the information file from the path as given, before Initialize resolves it against
        /// the runtime folder; UseFixedScript starts false, so the task is neither creatable nor
        /// executable until the flag is set.
        /// </summary>
        public FixedScriptTask(string name, string fixedScriptPath, string fixedScriptInformationPath)
        {
            Inspector = new ScriptTaskInspector();

            Name = name;
            UseFixedScript = false;

            FixedScriptPath = fixedScriptPath;
            FixedScriptInformationPath = fixedScriptInformationPath;

            _FixedScriptInformation = JsonSerializer.Deserialize<FixedScriptInformation>(fixedScriptInformationPath);
        }

        public void Initialize(string runtimeFilePath, Type scriptParameterType)
        {
            if (runtimeFilePath == null) { throw new ArgumentNullException("runtimeFilePath"); }

            // Relative paths are joined to the runtime file's folder, e.g. runtimeFilePath
            // "C:\run\model.json" with "scripts\a.csx" gives "C:\run\scripts\a.csx", while
            // Path.Combine keeps an absolute stored path unchanged; a second call would join an
            // already combined relative path again.
            FixedScriptInformationPath = FixedScriptInformationPath != null
                ? Path.Combine(Path.GetDirectoryName(runtimeFilePath) ?? string.Empty, FixedScriptInformationPath)
                : null;

            FixedScriptPath = FixedScriptPath != null
                ? Path.Combine(Path.GetDirectoryName(runtimeFilePath) ?? string.Empty, FixedScriptPath)
                : null;

            // Set before the early return, so Create and Warmup have the parameter type even when
            // no information file is configured.
            Inspector.ScriptParameterType = scriptParameterType;

            if (FixedScriptInformationPath == null){ return; }

            _FixedScriptInformation = JsonSerializer.Deserialize<FixedScriptInformation>(FixedScriptInformationPath);
        }

        public bool IsCreatable()
        {
            // True only when the flag is on and both the script and its information file exist;
            // File.Exists returns false for a null path.
            if (UseFixedScript)
            {
                if (File.Exists(FixedScriptPath))
                {
                    return File.Exists(FixedScriptInformationPath);
                }
            }

            return false;
        }

        public bool IsExecutable()
        {
            return UseFixedScript && Script != null;
        }

        public void Create()
        {
            try
            {
                Type scriptParameterType = Inspector.ScriptParameterType;

                // The parameter type's namespace is imported and its assembly referenced so that
                // the script can use that type, which is also the script's globals type.
                List<string> defaultImports = new List<string>() { SystemName, SystemIO, SystemLinq, OpenCvSharp, BelsarelLogging, scriptParameterType.Namespace };

                ScriptOptions scriptOptions = ScriptOptions.Default
                    .WithImports(defaultImports)
                    .WithReferences(typeof(object).Assembly)
                    .WithReferences(typeof(Enumerable).Assembly)
                    .WithReferences(typeof(File).Assembly)
                    .WithReferences(scriptParameterType.Assembly);

                using (FileStream fs = File.OpenRead(FixedScriptPath))
                {
                    Script = CSharpScript.Create(fs, scriptOptions, scriptParameterType);
                }

                Inspector.Script = Script;
            }
            catch (Exception ex)
            {
                // Logged, then rethrown with a bare throw, so callers keep the original stack
                // trace.
                LogManager.Logger.Error(MessageCreateFailedScriptTask, ex);
                throw;
            }
        }

        public ITaskOutput Process(IEnumerable<ITaskOutput> taskOutputs)
        {
            DateTime startTime = DateTime.Now;
            
            LogManager.Logger.Information(MessageProcessFixedScriptTask + Name);

            // Materializes the outputs and pairs them with the parameters from the information
            // file, which the getter loads on first use if needed.
            TaskOutputList scriptParameter = new TaskOutputList(taskOutputs.ToList(), FixedScriptInformation.Parameters);

            ITaskInspectionOutput inspectionOutput = Inspector?.Evaluate(scriptParameter);
            // A missing inspector or a null evaluation result returns null and skips the end log.
            if (inspectionOutput == null) { return null; }

            LogManager.Logger.Information(MessageProcessFixedScriptTaskEnd + Name);

            return new ScriptTaskOutput(inspectionOutput) { Name = Name, StartTime = startTime, EndTime = DateTime.Now};
        }

        public void Warmup()
        {
            try
            {
                // The parameter type needs a public parameterless constructor and must implement
                // IScriptParameter; otherwise creation or the cast throws into the general catch.
                IScriptParameter parameter = (IScriptParameter) Activator.CreateInstance(Inspector.ScriptParameterType);
                Script.RunAsync(globals: parameter, cancellationToken: new CancellationToken());
            }
            catch (CompilationErrorException ex)
            {
                // Script compilation errors are logged with their own message, separate from the
                // general handler below.
                LogManager.Logger.Error(MessageWarmupError, ex);
                throw;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error("実行時にエラーが発生しました。", ex);
                throw;
            }
        }

        public FixedScriptTask Clone()
        {
            // The clone shares this Inspector instance and rereads the information file, but it
            // gets no Script, so Create must run on it before it is executable.
            return new FixedScriptTask(Name, FixedScriptPath, FixedScriptInformationPath) { Inspector = Inspector, UseFixedScript = UseFixedScript };
        }
    }
}
