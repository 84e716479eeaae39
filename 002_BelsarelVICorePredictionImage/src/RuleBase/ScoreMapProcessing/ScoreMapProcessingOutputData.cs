/*
 * Result of a score map processing run, holding the source image and the processed score maps
 * keyed by name. Clone deep-copies the maps and Dispose releases them. RevertSize resizes in place
 * any map whose size differs from the source image.
 */
using System;
using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    public class ScoreMapProcessingOutputData : IRuleBaseOutputData, IImageProcessingOutput
    {
        private RuleBaseType _RuleBaseType = RuleBaseType.ScoreMapProcessing;
        private IImage _InputImage;
        private IReadOnlyDictionary<string, IImage> _ScoreMaps;
        /// <summary>
        /// Set after the first disposing call, so repeated Dispose calls do nothing.
        /// </summary>
        private bool disposed = false;

        public RuleBaseType RuleBaseType => _RuleBaseType;
        public IImage InputImage { get => _InputImage; set => _InputImage = value; }
        public IReadOnlyDictionary<string, IImage> ScoreMaps => _ScoreMaps;

        public ScoreMapProcessingOutputData(
            IImage inputImage,
            IReadOnlyDictionary<string, IImage> scoreMaps)
        {
            _InputImage = inputImage;
            _ScoreMaps = scoreMaps;
        }

        private bool IsSameSize(IImage image)
        {
            return image.Width == _InputImage.Width && image.Height == _InputImage.Height;
        }

        /// <summary>
        /// Example: with a 640 by 480 input, a 320 by 240 map is resized in place to 640 by 480
        /// with cubic interpolation. Maps that are already 640 by 480 are left alone.
        /// </summary>
        public void RevertSize()
        {
            foreach(IImage image in _ScoreMaps.Values)
            {
                if(IsSameSize(image))
                {
                    continue;
                }

                image.Resize(_InputImage.Width, _InputImage.Height, ResizeMode.Cubic);
            }
        }

        /// <summary>
        /// The input image is shared by reference, not copied. Only the score maps are cloned, and
        /// null entries stay null.
        /// </summary>
        public IImageProcessingOutput Clone()
        {
            IImage inputImage = _InputImage;
            IReadOnlyDictionary<string, IImage> scoreMaps = ScoreMaps?.ToDictionary(
                e => e.Key,
                e => e.Value?.Clone());
            return new ScoreMapProcessingOutputData(
                inputImage,
                scoreMaps);
        }

        /// <summary>
        /// The input image is left alone here; only the score maps are released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                if (_ScoreMaps != null)
                {
                    foreach (IImage image in _ScoreMaps.Values)
                    {
                        image?.Dispose();
                    }
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
