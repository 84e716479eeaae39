/*
 * Rule step that runs a morphological opening in place on the given image, using a serialized
 * kernel size and kernel shape.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	public class OpeningImageProcessing : IImageProcessing
	{
		private int _KernelSize;
		[DataMember(Name = "kernelSize")]
		public int KernelSize
		{
			get
			{
				return this._KernelSize;
			}
			set
			{
				this._KernelSize = value;
			}
		}

		private KernelShape _KernelShape;
		[DataMember(Name = "kernelShape")]
		public KernelShape KernelShape
		{
			get
			{
				return this._KernelShape;
			}
			set
			{
				this._KernelShape = value;
			}
		}

		public OpeningImageProcessing(int kernelSize, KernelShape kernelShape)
		{
			this._KernelSize = kernelSize;
			this._KernelShape = kernelShape;
		}

		public void Process(IImage image)
		{
			// A null image raises NullReferenceException rather than ArgumentNullException.
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				// Size and shape go to Morphology unchanged, with no checks here; any failure is
				// logged and rethrown.
				image.Morphology(MorphologyType.Opening, KernelSize, KernelShape, true);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
