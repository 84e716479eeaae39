using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.Scripting;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Inspection;
using Belsarel.VI.Core.Prediction.Image.Output;

namespace Belsarel.VI.Core.Prediction.Image
{
    /// <summary>
    /// A processing step that compiles a C# script file with Roslyn and evaluates it through its
    /// inspector. Name, UseScript, ScriptPath and Inspector are serialized. The compiled Script is
    /// not serialized and exists only after Create.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ScriptTask
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use script].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use script]; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "useScript")]
        public bool UseScript { get; set; }

        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>
        /// The script path.
        /// </value>
        [DataMember(Name = "scriptPath")]
        public string ScriptPath { get; set; }

        /// <summary>
        /// Gets or sets the inspector.
        /// </summary>
        /// <value>
        /// The inspector.
        /// </value>
        [DataMember(Name = "inspector")]
        public ScriptTaskInspector Inspector { get; private set; }

        /// <summary>
        /// The script
        /// </summary>
        [IgnoreDataMember]
        private Script Script;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptTask"/> class.
        /// </summary>
        public ScriptTask()
        {
            // The inspector is created here because its setter is private. After deserialization,
            // Inspector holds the stored value instead.
            Inspector = new ScriptTaskInspector();
        }

        /// <summary>
        /// Initializes the specified runtime file path.
        /// </summary>
        /// <param name="runtimeFilePath">The runtime file path.</param>
        /// <param name="scriptParameterType">Type of the script parameter.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public void Initialize(string runtimeFilePath, Type scriptParameterType)
        {
            if (runtimeFilePath == null)
                throw new ArgumentNullException();

            // A stored relative ScriptPath is resolved against the directory of the runtime file.
            // For example, "cfg/task.json" with "s.csx" gives "cfg/s.csx". Path.Combine returns
            // ScriptPath unchanged when it is rooted. A null ScriptPath stays null.
            ScriptPath = ScriptPath != null ? Path.Combine(Path.GetDirectoryName(runtimeFilePath) ?? string.Empty, ScriptPath) : null;

            // Create and Warmup both read the parameter type from the inspector, so Initialize
            // must run before either.
            Inspector.ScriptParameterType = scriptParameterType;
        }

        /// <summary>
        /// Determines whether this instance can create the script.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance can create the script; otherwise, <c>false</c>.
        /// </returns>
        public bool IsCreatable()
        {
            // File.Exists returns false for a null or unresolved path, so this gives false instead
            // of throwing.
            return UseScript && File.Exists(ScriptPath);
        }

        /// <summary>
        /// Determines whether this instance can execute the script.
        /// </summary>
        /// <returns>
        /// <c>true</c> if this instance can execute the script; otherwise, <c>false</c>.
        /// </returns>
        public bool IsExecutable()
        {
            // This is true only once Create has succeeded, because Script is never serialized.
            return UseScript && Script != null;
        }

        /// <summary>
        /// Creates the script.
        /// </summary>
        public void Create()
        {
            try
            {
                var scriptParameterType = Inspector.ScriptParameterType;
                // The imports let the script use these namespaces without using directives. The
                // parameter type's namespace is included so the script can name that type
                // directly.
                var imports = new List<string>
                {
                    "System",
                    "System.IO",
                    "System.Linq",
                    "OpenCvSharp",
                    "Belsarel.VI.Core.Data.OpenCv",
                    scriptParameterType.Namespace
                };
                var scriptOptions = ScriptOptions.Default
                    .WithImports(imports)
                    .WithReferences(typeof(object).Assembly)
                    .WithReferences(typeof(Enumerable).Assembly)
                    .WithReferences(typeof(File).Assembly)
                    .WithReferences(scriptParameterType.Assembly);

                using (FileStream fileStream = File.OpenRead(ScriptPath))
                {
                    // The parameter type becomes the globals type, so its public members can be
                    // used by name inside the script. The using block closes the file once this
                    // call returns.
                    Script = CSharpScript.Create(fileStream, scriptOptions, scriptParameterType);
                }
                // The inspector evaluates through this same compiled Script.
                Inspector.Script = Script;
            }
            catch (Exception exception)
            {
                // Any failure is logged and rethrown, including a missing file, a null parameter
                // type or a compile setup error. If Script was never assigned, it keeps its
                // previous value.
                LogManager.Logger.Error($@"Task create faild.", exception);

                throw;
            }
        }

        /// <summary>
        /// Processes the specified task outputs.
        /// </summary>
        /// <param name="taskOutputs">The task outputs.</param>
        public ITaskOutput Process(IEnumerable<ITaskOutput> taskOutputs)
        {
            // The start time is taken before evaluation so that the output's time span covers the
            // whole evaluation.
            var starTime = DateTime.Now;

            LogManager.Logger.Information($@"Task start. Name: {Name}");

            // The inputs are copied into a list once. A null taskOutputs throws here.
            var parameter = new TaskOutputList(taskOutputs.ToList());

            var inspectionOutput = Inspector?.Evaluate(parameter);

            // A null evaluation result returns null and skips the end log entry.
            if (inspectionOutput == null)
                return null;

            LogManager.Logger.Information($@"Task end. Name: {Name}");

            return new ScriptTaskOutput(inspectionOutput)
            {
                Name = Name,
                StartTime = starTime,
                EndTime = DateTime.Now
            };
        }

        /// <summary>
        /// Warmups this instance.
        /// </summary>
        public void Warmup()
        {
            try
            {
                // The parameter type needs a public parameterless constructor. The script runs
                // against this fresh default instance, not real inputs.
                IScriptParameter parameter = (IScriptParameter)Activator.CreateInstance(Inspector.ScriptParameterType);

                Script.RunAsync(parameter);
            }
            catch (CompilationErrorException exception)
            {
                // Compile errors are logged apart from other failures. Both are rethrown
                // unchanged.
                LogManager.Logger.Error($@"Failed to execute the script task.", exception);

                throw;
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error($@"The script task is not executed.", exception);

                throw;
            }
        }

        /// <summary>
        /// Saves the specified directory.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public void Save(string directory)
        {
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // An existing script file is never overwritten, so user edits survive repeated saves.
            if (File.Exists(ScriptPath))
                return;

            using (StreamWriter streamWriter = File.CreateText(ScriptPath))
            {
                streamWriter.WriteLine(@"using System;");
                streamWriter.WriteLine(@"using System.IO;");
                streamWriter.WriteLine(@"using System.Linq;");
                // The default script scales the image so its longer side is at most 1080. For
                // example, 1920x1080 gives ratio 1080/1920 = 0.5625. Images within 1080 on both
                // sides keep ratio 1.0. It reads image and writes parameter.Result, so the globals
                // type must provide both.
                streamWriter.Write(@"
double ratio = 1.0;

if (image.ImageSize.Width > 1080 || image.ImageSize.Height > 1080)
    ratio = 1080.0 / (double)Math.Max(image.ImageSize.Width, image.ImageSize.Height);

var result = image.Resize(ratio);

parameter.Result = result;
");
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public ScriptTask Clone()
        {
            // The clone shares the same Inspector instance. Script is not copied, so IsExecutable
            // is false on the clone until Create runs.
            return new ScriptTask
            {
                Name = Name,
                UseScript = UseScript,
                ScriptPath = ScriptPath,
                Inspector = Inspector
            };
        }
    }
}
