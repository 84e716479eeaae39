/*
 * Holds one segmentation result, the input image and a score map per class name, with Clone and
 * Dispose deciding who owns those maps.
 */
using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Engine
{
    /// <summary>
    /// Result of image segmentation.
    /// </summary>
    public class ImageSegmenterOutput : ImagePredictorOutput, IImageSegmenterOutput
    {
        private bool disposedValue = false;

        public IReadOnlyDictionary<string, IImage> ScoreMaps { get; set; }

        public ImageSegmenterOutput() : base(ImagePredictorType.Segmentation)
        {
        }

        /// <summary>
        /// The copy shares the InputImage reference and receives the result of Clone for each score
        /// map; null maps stay null.
        /// </summary>
        public override IImageProcessingOutput Clone()
        {
            return new ImageSegmenterOutput()
            {
                InputImage = InputImage,
                ScoreMaps = ScoreMaps?.ToDictionary(
                    outputScoreMap => outputScoreMap.Key,
                    outputScoreMap => outputScoreMap.Value?.Clone())
            };
        }

        /// <summary>
        /// Base cleanup runs first; score maps are disposed only on explicit disposal and only
        /// once, after which ScoreMaps is null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposedValue)
            {
                if (disposing)
                {
                    if (ScoreMaps != null)
                    {
                        foreach (var item in ScoreMaps.Values)
                            item.Dispose();

                        ScoreMaps = null;
                    }
                }

                disposedValue = true;
            }
        }
    }
}
