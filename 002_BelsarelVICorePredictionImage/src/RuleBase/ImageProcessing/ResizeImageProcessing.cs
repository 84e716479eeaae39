/*
 * Rule step that scales the given image in place by a whole-number factor, using the serialized
 * resize mode.
 */
using System;
using System.Runtime.Serialization;

using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	[Serializable]
	[DataContract]
	public class ResizeImageProcessing : IImageProcessing
	{
		private int? _ResizeSize;
		[DataMember(Name = "resizeSize")]
		public int? ResizeSize
		{
			get
			{
				return this._ResizeSize;
			}
			set
			{
				this._ResizeSize = value;
			}
		}

		private ResizeMode _ResizeMode;
		[DataMember(Name = "resizeMode")]
		public ResizeMode ResizeMode
		{
			get
			{
				return this._ResizeMode;
			}
			set
			{
				this._ResizeMode = value;
			}
		}

		public ResizeImageProcessing(int? resizeSize, ResizeMode resizeMode)
		{
			this._ResizeSize = resizeSize;
			this._ResizeMode = resizeMode;
		}

		public void Process(IImage image)
		{
			if (image == null)
				throw new NullReferenceException(nameof(image));

			try
			{
				// A null ResizeSize makes the step do nothing.
				if (!this.ResizeSize.HasValue)
					return;

				int width = image.Width;
				int height = image.Height;
				int scale = this.ResizeSize.Value;
				// Positive values shrink the image and negative values enlarge it. For a 640 by
				// 480 image, 2 gives 320 by 240 (division truncates, so a width of 641 also gives
				// 320), and -2 gives 1280 by 960. Zero keeps the size but still calls Resize.
				if (scale > 0)
				{
					width /= scale;
					height /= scale;
				}
				else if (scale < 0)
				{
					width *= -scale;
					height *= -scale;
				}
				image.Resize(width, height, this.ResizeMode);
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
