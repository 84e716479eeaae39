/*
 * Carries the image and optional mask that ImageProcessingDataList.Process reads, tagged with the
 * ImageProcessing rule type.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	public class ImageProcessingInputData : IRuleBaseInputData
	{
		public RuleBaseType RuleBaseType { get; }
		public IImage Image { get; }
		public IImage MaskImage { get; }

		public ImageProcessingInputData(IImage image, IImage maskImage = null)
		{
			this.RuleBaseType = RuleBaseType.ImageProcessing;
			this.Image = image;
			this.MaskImage = maskImage;
		}
	}
}
