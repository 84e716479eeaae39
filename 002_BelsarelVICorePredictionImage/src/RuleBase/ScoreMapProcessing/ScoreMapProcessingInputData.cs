/*
 * Read-only carrier for one score map processing run: the source image and the named score maps to
 * process.
 */
using Belsarel.VI.Core.Data;
using System.Collections.Generic;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ScoreMapProcessing
{
    public class ScoreMapProcessingInputData : IRuleBaseInputData
    {
        private RuleBaseType _RuleBaseType = RuleBaseType.ScoreMapProcessing;
        private IImage _Image;
        /// <summary>
        /// Keyed by class name; the shown processing clones these maps rather than modifying them.
        /// </summary>
        private IReadOnlyDictionary<string, IImage> _ScoreMaps;

        public RuleBaseType RuleBaseType => _RuleBaseType;
        public IImage Image => _Image;
        public IReadOnlyDictionary<string, IImage>  ScoreMaps => _ScoreMaps;

        public ScoreMapProcessingInputData(IImage image, IReadOnlyDictionary<string, IImage> scoreMaps)
        {
            _Image = image;
            _ScoreMaps = scoreMaps;
        }
    }
}
