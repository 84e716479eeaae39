/*
 * Carries text-detection results: the input image plus items that each hold two text strings, a
 * bounding box and a score.
 */
using Belsarel.VI.Core.Data;
using System;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Engine
{
    public class ImageTextDetectorOutput : ImagePredictorOutput, IImageTextDetectorOutput
    {
        public IEnumerable<IImageTextDetectorOutputItem> Items { get; private set; }

        /// <summary>
        /// Both arguments are required; the item sequence is stored as given, not enumerated or
        /// copied.
        /// </summary>
        public ImageTextDetectorOutput(IImage image, IEnumerable<IImageTextDetectorOutputItem> items)
            : base(ImagePredictorType.TextDetection)
        {
            this.InputImage = image ?? throw new ArgumentNullException(nameof(image));
            this.Items = items ?? throw new ArgumentNullException(nameof(items));
        }

        /// <summary>
        /// The clone shares the same image and item sequence references instead of copying them.
        /// </summary>
        public override IImageProcessingOutput Clone()
        {
            return new ImageTextDetectorOutput(this.InputImage, this.Items);
        }
    }

    public class ImageTextDetectorOutputItem : IImageTextDetectorOutputItem
    {
        public string Text { get; }

        public string OriginalText { get; }

        public IBoundingBox ROI { get; }

        public double Score { get; }

        /// <summary>
        /// Text, original text and box must be non-null; the score is not range-checked.
        /// </summary>
        public ImageTextDetectorOutputItem(string text, string originalText, IBoundingBox roi, double score)
        {
            this.Text = text ?? throw new ArgumentNullException(nameof(text));
            this.OriginalText = originalText ?? throw new ArgumentNullException(nameof(originalText));
            this.ROI = roi ?? throw new ArgumentNullException(nameof(roi));
            this.Score = score;
        }
    }
}
