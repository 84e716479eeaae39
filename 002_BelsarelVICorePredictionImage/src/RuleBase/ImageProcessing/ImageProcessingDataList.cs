/*
 * Runs a list of image filter entries, in list order, over a copy of an input image, using only
 * entries whose number lies in an inclusive range. When the input carries a mask, each step is
 * followed by copying the pre-step image back onto the result through the inverted mask. The
 * KnownType attributes name the concrete entry and filter types that the data contract serializer
 * must accept in the list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Prediction.Image.Preprocessing;
using Belsarel.VI.Core.Serialization;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	[KnownType(typeof(RuleBaseData))]
	[KnownType(typeof(ImageProcessingData))]
	[KnownType(typeof(GaussianImageProcessing))]
	[KnownType(typeof(MedianImageProcessing))]
	[KnownType(typeof(MeanImageProcessing))]
	[KnownType(typeof(BilateralImageProcessing))]
	[KnownType(typeof(SharpnessImageProcessing))]
	[KnownType(typeof(ContrastSmoothingImageProcessing))]
	[KnownType(typeof(BinarizationImageProcessing))]
	[KnownType(typeof(BinarizationAdaptiveImageProcessing))]
	[KnownType(typeof(ResizeImageProcessing))]
	[KnownType(typeof(GrayscaleImageProcessing))]
	[KnownType(typeof(GammaImageProcessing))]
	[KnownType(typeof(SobelImageProcessing))]
	[KnownType(typeof(LaplacianImageProcessing))]
	[KnownType(typeof(PrewittImageProcessing))]
	[KnownType(typeof(DilateImageProcessing))]
	[KnownType(typeof(ErodeImageProcessing))]
	[KnownType(typeof(OpeningImageProcessing))]
	[KnownType(typeof(ClosingImageProcessing))]
	[KnownType(typeof(BlobImageProcessing))]
	[KnownType(typeof(FillImageProcessing))]
	[KnownType(typeof(BrightnessAndContrastImageProcessing))]
	public class ImageProcessingDataList : RuleBaseDataList
	{
		public override IRuleBaseOutputData Process(IRuleBaseInputData ruleBaseInputData, int startNumber = int.MinValue, int endNumber = int.MaxValue)
		{
			// Any other kind of input yields null rather than an exception.
			ImageProcessingInputData imageProcessingInputData = ruleBaseInputData as ImageProcessingInputData;
			if (imageProcessingInputData == null)
				return null;

			// Work is done on a clone, so the caller's input image is left as it was; the output
			// returns both images.
			IImage image = imageProcessingInputData.Image.Clone();
			try
			{
				// The mask is inverted once, up front, and reused by every step.
				using (IImage maskImage = imageProcessingInputData.MaskImage?.CreateBitwiseNotImage())
				{
					foreach (ImageProcessingData imageProcessingData in this.RuleBaseDatas.OfType<ImageProcessingData>())
					{
						if (imageProcessingData.Number >= startNumber && imageProcessingData.Number <= endNumber)
						{
							if (imageProcessingData.ImageProcessingMethod != ImageProcessingMethod.None)
							{
								// A pre-step copy is taken only when masking is needed, and it is
								// disposed after each step.
								using (IImage nonProcImage = maskImage == null ? null : image.Clone())
								{
									imageProcessingData.ImageProcessing.Process(image);

									if (maskImage == null)
										continue;

									// サイズ変更用のプロセスかつ、マスク画像のサイズと異なる場合は、
									// マスク画像のサイズを変更後のサイズに合わせる
									if (imageProcessingData.ImageProcessingMethod == ImageProcessingMethod.Resize)
									{
										if (image.Width != maskImage.Width || image.Height != maskImage.Height)
										{
											// 強制的にリサイズする
											maskImage.Resize(image.Width, image.Height, ResizeMode.Normal);
										}
										// A resize step skips the paste-back, so its result is
										// kept over the whole image.
										continue;
									}

									// マスク処理によって画像が上書きされないようチャネル数が異なる場合はそろえる
									if (image.ChannelNum != imageProcessingInputData.Image.ChannelNum)
									{
										// A single-channel result, such as grayscale from a
										// three-channel input, is converted back to the input's
										// channel count. Any other mismatch is logged and fails.
										if (image.ChannelNum == 1)
											image.ConvertChannel(imageProcessingInputData.Image.ChannelNum);
										else
										{
											LogManager.Logger.Error(nameof(image.Width), null);
											throw new Exception();
										}
									}
									image.PasteImage(nonProcImage, 0, 0, maskImage);
								}
							}
						}
					}
				}

				// The output refers to the caller's original image and owns the processed clone.
				return new ImageProcessingOutputData(imageProcessingInputData.Image, image);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}

		/// <summary>
		/// Wraps the buffer's image and its mask, which may be null, by reference.
		/// </summary>
		public override IRuleBaseInputData CreateInputData(ProcessingImageBuffer processingImageBuffer)
		{
			if (processingImageBuffer == null)
				throw new ArgumentNullException(nameof(processingImageBuffer));

			return new ImageProcessingInputData(processingImageBuffer.Image, processingImageBuffer.MaskImage);
		}
	}
}
