/*
 * Builds a display region for one text detection item, named after its recognised text. Its
 * Description gives the text, position, size, score and area of the item's bounding box.
 */
using System;
using System.Windows.Media;
using System.Globalization;

using Belsarel.VI.Core.Data;

using Size = System.Drawing.Size;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    public class TextDetectionPredictionResultRegion : PredictionResultRegion
    {
        internal TextDetectionPredictionResultRegion(ITextDetectionTaskResult taskResult, ITextDetectionRegionItemResult itemResult, IImage originalImage, Size? regionCropSize, Color color)
            : base(taskResult, itemResult.BoundingBox, itemResult?.Text, originalImage, regionCropSize, color)
        {
            Description = itemResult.Text + Environment.NewLine;

            // The Original line appears only when Text differs from OriginalText by ordinal
            // comparison, so a change in case alone still shows it.
            if (itemResult.Text != itemResult.OriginalText)
            {
                Description += "Original :" + itemResult.OriginalText + Environment.NewLine;
            }

            // Score uses N3 in the current culture, so 0.98765 shows as 0.988. Area is the
            // bounding box width times its height, so a 20 by 5 box gives 100.
            Description += "X :" + itemResult.BoundingBox.X + Environment.NewLine
                + "Y :" + itemResult.BoundingBox.Y + Environment.NewLine
                + "W :" + itemResult.BoundingBox.Width + Environment.NewLine
                + "H :" + itemResult.BoundingBox.Height + Environment.NewLine
                + "Score : " + itemResult.Score.ToString("N3", CultureInfo.CurrentCulture) + Environment.NewLine
                + "Area :" + (itemResult.BoundingBox.Width * itemResult.BoundingBox.Height);
        }
    }
}
