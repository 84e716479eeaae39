/*
 * Read-only carrier for one luminance classification run: the source image, an optional mask and
 * the ClassifierHistogram that the rules fill in.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.LuminanceClassification
{
    public class LuminanceClassificationInputData : IRuleBaseInputData
    {
        /// <summary>
        /// Always LuminanceClassification; nothing can change it after construction.
        /// </summary>
        private RuleBaseType _RuleBaseType = RuleBaseType.LuminanceClassification;
        private IImage _Image;
        /// <summary>
        /// Shared by reference with every rule in the run, each of which adds histograms and scores
        /// to it.
        /// </summary>
        private ClassifierHistogram _ClassifierHistogram;
        private IImage _MaskImage;

        public RuleBaseType RuleBaseType => _RuleBaseType;
        public IImage Image => _Image;
        public ClassifierHistogram ClassifierHistogram => _ClassifierHistogram;
        public IImage MaskImage => _MaskImage;

        public LuminanceClassificationInputData(IImage image, ClassifierHistogram classifierHistogram, IImage mask = null)
        {
            _Image = image;
            _ClassifierHistogram = classifierHistogram;
            _MaskImage = mask;
        }
    }
}
