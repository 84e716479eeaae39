/*
 * Rule step that sharpens the given image in place by unsharp masking, passing the serialized K
 * value unchanged.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	public class SharpnessImageProcessing : IImageProcessing
	{
		private int _K;
		[DataMember(Name = "k")]
		public int K
		{
			get
			{
				return this._K;
			}
			set
			{
				this._K = value;
			}
		}

		public SharpnessImageProcessing(int k)
		{
			this._K = k;
		}

		public void Process(IImage image)
		{
			// A null image raises NullReferenceException; filter failures are logged and rethrown.
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				image.UnSharpMaskingFilter(K);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
