/*
 * Rebuilds rule blocks from saved data and checks that turning them back into saved data keeps the
 * values: the three RGB lower bounds and a fill step's two area limits. It also checks that a task
 * with no blocks opens an empty list with nothing selected. The Load helper skips the block's
 * constructors, sets a private TaskData field if the type declares one, and then calls the named
 * private method with the saved data.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Belsarel.VI.App.Common;
using Belsarel.VI.App.Common.Components.Model.RuleBase;
using Belsarel.VI.App.Common.Components.Model.RuleBase.LuminanceClassification;
using Belsarel.VI.App.Common.Components.Model.RuleBase.ScoreMapProcessing;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Prediction.Image.RuleBase;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;
using Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification;
using Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing;

namespace Components.Tests
{
    /// <summary>
    /// A saved block reopened in the editor saves its values again unchanged.
    /// </summary>
    public class RuleBaseReopeningTests
    {
        /// <summary>
        /// Loads saved data into a block as its Load constructor does after naming the method, which
        /// reads WPF's application resources that do not load here.
        /// </summary>
        private static T Load<T>(string setParameter, object data, TaskData task = null)
        {
            // GetUninitializedObject runs no constructor or field initializer, so every field
            // keeps its default value until one of the next lines sets it.
            var block = RuntimeHelpers.GetUninitializedObject(typeof(T));
            // The ?. skips this step for a type that has no such private instance field, and a
            // null task leaves the field null.
            typeof(T).GetField("TaskData", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(block, task);
            // A wrong method name makes GetMethod return null, so the Invoke call then throws. An
            // exception thrown inside the method comes out wrapped in TargetInvocationException.
            typeof(T).GetMethod(setParameter, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(block, new[] { data });
            return (T)block;
        }

        [Fact]
        public void RgbLuminanceRangesKeepTheirChannels()
        {
            var task = new TaskData { Name = "Colour", TaskType = TaskType.LuminanceClassification };
            task.AppendClass(new ClassData("Good"));
            // Each channel gets a different lower bound (0.1, 0.2 and 0.3), so the check below
            // shows whether each range stays with its own channel.
            var saved = new RGBLuminanceClassification(new HistogramRange(0.1, 1, false, 0), new HistogramRange(0.2, 1, false, 0), new HistogramRange(0.3, 1, false, 0), "Good");

            var block = Load<LuminanceClassificationBlock>("SetRuleBaseParameter", new LuminanceClassificationData(LuminanceClassificationMethod.RGB, saved, 1), task);

            var rgb = (RGBLuminanceClassification)((LuminanceClassificationData)block.ToRuleBaseData()).LuminanceClassification;
            Assert.Equal(new[] { 0.1, 0.2, 0.3 }, new[] { rgb.RedHistogramRange.MinBorder, rgb.GreenHistogramRange.MinBorder, rgb.BlueHistogramRange.MinBorder });
        }

        [Fact]
        public void ANewTaskWithNoBlocksOpensEmpty()
        {
            var task = new TaskData { Name = "Filter", TaskType = TaskType.ImageProcessing, RuleBaseDataList = new ImageProcessingDataList() };

            // The task's ImageProcessingDataList is empty, so the list builds no blocks and has
            // none to select.
            var list = new RuleBaseBlockList(RuleBaseType.ImageProcessing, task, default);

            Assert.Empty(list.RuleBaseBlocks);
            Assert.Null(list.SelectedRuleBaseBlock);
        }

        [Fact]
        public void ScoreMapFillKeepsItsAreas()
        {
            // No task is passed, so TaskData stays null. The limits 123 and 456 differ, so min and
            // max can be told apart after the round trip.
            var block = Load<ScoreMapProcessingBlock>("SetParameters", new ScoreMapProcessingData(ScoreMapProcessingMethod.Fill, new FillScoreMapProcessing(123, 456), 1));

            var fill = (FillScoreMapProcessing)((ScoreMapProcessingData)block.ToRuleBaseData()).ScoreMapProcessing;
            Assert.Equal((123, 456), (fill.MinArea, fill.MaxArea));
        }
    }
}
