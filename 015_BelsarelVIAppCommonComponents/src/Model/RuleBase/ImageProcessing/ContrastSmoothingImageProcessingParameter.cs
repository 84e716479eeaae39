/*
 * Parameter model for a contrast smoothing step that carries no settings of its own. It only tags
 * its base with ImageProcessingMethod.ContrastSmoothing.
 */
using Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing;

namespace Belsarel.VI.App.Common.Components.Model.RuleBase.ImageProcessing
{
    public class ContrastSmoothingImageProcessingParameter : ImageProcessingParameter
    {
        public ContrastSmoothingImageProcessingParameter() : base(ImageProcessingMethod.ContrastSmoothing)
        {
        }
    }
}
