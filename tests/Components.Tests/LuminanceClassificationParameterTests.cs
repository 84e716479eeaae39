/*
 * Builds a luminance classification task with three classes and a grayscale rule that names one of
 * them. It then checks that the rule's class name follows a rename or removal made through the
 * task. Each test builds its own task, so changes in one test don't reach another.
 */
using System.Linq;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;

namespace Components.Tests
{
    /// <summary>
    /// A luminance classification rule names the class it assigns; it follows that class when the
    /// task renames or removes it.
    /// </summary>
    public class LuminanceClassificationParameterTests
    {
        /// <summary>
        /// Returns the ClassData object itself, because RenameClass and RemoveClass take the object
        /// and not its name.
        /// </summary>
        private static (TaskData task, ClassData good, GrayscaleLuminanceClassificationParameter rule) CreateRule()
        {
            var task = new TaskData { Name = "Brightness", TaskType = TaskType.LuminanceClassification };
            var good = new ClassData("Good");
            task.AppendClass(good);
            task.AppendClass(new ClassData("Dark"));
            task.AppendClass(new ClassData("Unknown"));
            var rule = new GrayscaleLuminanceClassificationParameter(task,
                new GrayscaleLuminanceClassification(new HistogramRange(0.2, 0.8, false, 0.5), "Good"));
            return (task, good, rule);
        }

        [Fact]
        public void RenamingTheClassRenamesItInTheRule()
        {
            var (task, good, rule) = CreateRule();

            task.RenameClass(good, "Bright");

            Assert.Equal("Bright", rule.ClassName);
        }

        [Fact]
        public void RemovingTheClassClearsItFromTheRuleButNotOtherClasses()
        {
            var (task, good, rule) = CreateRule();

            // Removing another class first shows that removal clears a rule only when the rule's
            // own class is removed.
            task.RemoveClass(task.ClassList.First(c => c.ClassName == "Dark"));
            Assert.Equal("Good", rule.ClassName);

            task.RemoveClass(good);
            Assert.Null(rule.ClassName);
        }
    }
}
