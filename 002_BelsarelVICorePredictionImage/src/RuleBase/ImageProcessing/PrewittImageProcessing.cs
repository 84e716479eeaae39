/*
 * Rule step with no settings that applies a Prewitt filter in place to the given image.
 */
using System;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[System.Runtime.Serialization.DataContract]
	public class PrewittImageProcessing : IImageProcessing
	{
		public PrewittImageProcessing()
		{
		}

		public void Process(IImage image)
		{
			// A null image raises NullReferenceException; filter failures are logged and rethrown.
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				image.PrewittFilter();
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
