/*
 * Rule step that applies a median filter in place to the given image, using the serialized kernel
 * size.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	public class MedianImageProcessing : IImageProcessing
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

		public MedianImageProcessing(int kernelSize)
		{
			this._KernelSize = kernelSize;
		}

		public void Process(IImage image)
		{
			// A null image raises NullReferenceException; filter failures are logged and rethrown.
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				// The kernel size goes to MedianFilter unchanged, with no check here.
				image.MedianFilter(KernelSize);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
