/*
 * Rule step that applies a Sobel filter in place to the given image, using the serialized x
 * derivative order, y derivative order and kernel size.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	public class SobelImageProcessing : IImageProcessing
	{
		private int _XOrder;
		[DataMember(Name = "xOrder")]
		public int XOrder
		{
			get
			{
				return this._XOrder;
			}
			set
			{
				this._XOrder = value;
			}
		}

		private int _YOrder;
		[DataMember(Name = "yOrder")]
		public int YOrder
		{
			get
			{
				return this._YOrder;
			}
			set
			{
				this._YOrder = value;
			}
		}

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

		public SobelImageProcessing(int xOrder, int yOrder, int kernelSize)
		{
			this._XOrder = xOrder;
			this._YOrder = yOrder;
			this._KernelSize = kernelSize;
		}

		public void Process(IImage image)
		{
			// A null image raises NullReferenceException rather than ArgumentNullException.
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				// The three values go to SobelFilter unchanged, with no checks here; any failure
				// is logged and rethrown.
				image.SobelFilter(XOrder, YOrder, KernelSize);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
