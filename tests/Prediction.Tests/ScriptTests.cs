/*
 * Compiles and runs a one-line C# script through ScriptTask, in a temporary folder that Dispose
 * removes. MakeScriptTask writes judge.csx and names it relative to that folder. It sets the
 * inspector's default to OK and its match to NG, then initialises with TestScriptParameter as the
 * globals type. The theory expects the script's boolean to decide between NG and OK. The last test
 * expects a broken script to fail at Warmup, not at Create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belsarel.VI.Core.Prediction.Image.Output;
using Microsoft.CodeAnalysis.Scripting;

namespace Belsarel.VI.Core.Prediction.Image.Tests
{
    /// <summary>
    /// The globals a script sees; the caller of the runtime hands this type in.
    /// </summary>
    public class TestScriptParameter : IScriptParameter
    {
        public TestScriptParameter()
            : this(new List<ITaskOutput>(), new ScriptParameterOutput(), null)
        {
        }

        public TestScriptParameter(List<ITaskOutput> taskOutputs, ScriptParameterOutput output, Dictionary<string, string> parameters)
        {
            TaskOutputs = taskOutputs;
        }

        /// <summary>
        /// Scripts read this property by name, as the judge scripts below do with TaskOutputs.
        /// </summary>
        public List<ITaskOutput> TaskOutputs { get; }
    }

    public class ScriptTests : IDisposable
    {
        private readonly string _location = Directory.CreateTempSubdirectory("script").FullName;

        public void Dispose()
        {
            Directory.Delete(_location, true);
        }

        private ScriptTask MakeScriptTask(string code)
        {
            File.WriteAllText(Path.Combine(_location, "judge.csx"), code);
            var scriptTask = new ScriptTask { Name = "judge", UseScript = true, ScriptPath = "judge.csx" };
            scriptTask.Inspector.DefaultResult = "OK";
            ((Inspection.TaskInspectionItem)scriptTask.Inspector.Items[0]).MatchedValue = "NG";
            scriptTask.Initialize(Path.Combine(_location, "PredictRuntime.json"), typeof(TestScriptParameter));
            return scriptTask;
        }

        [Theory]
        [InlineData("bright", "NG")]
        [InlineData("dark", "OK")]
        public void ScriptTask_CompilesAndJudgesTheOutputs(string className, string verdict)
        {
            // The script is true when any classification output is named bright. So bright gives
            // NG, and dark leaves the default OK.
            var scriptTask = MakeScriptTask("TaskOutputs.OfType<Belsarel.VI.Core.Prediction.Image.Output.ClassificationTaskOutput>().Any(task => task.Name == \"bright\")");
            Assert.True(scriptTask.IsCreatable());
            scriptTask.Create();
            scriptTask.Warmup();

            var output = scriptTask.Process(new List<ITaskOutput> { new ClassificationTaskOutput { Name = className } });

            var scriptOutput = Assert.IsType<ScriptTaskOutput>(output);
            Assert.Equal("judge", scriptOutput.Name);
            Assert.Equal(verdict, scriptOutput.InspectionOutput.TotalResult);
        }

        [Fact]
        public void ScriptTask_WithAnErrorReportsIt()
        {
            var scriptTask = MakeScriptTask("TaskOutputs.Count() >");
            scriptTask.Create();

            // Create succeeds on the broken code; compilation happens at Warmup, which throws with
            // diagnostics.
            var error = Assert.Throws<CompilationErrorException>(() => scriptTask.Warmup());
            Assert.NotEmpty(error.Diagnostics);
        }
    }
}
