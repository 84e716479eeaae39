/*
 * Holds the result of an image processing run next to the image it started from, and can bring the
 * result back to that image's size and channel count. Clone shares the input image but copies the
 * result. Dispose releases only the result and leaves the input image to its owner.
 */
using System;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.Core.Prediction.Image.RuleBase.ImageProcessing
{
	public class ImageProcessingOutputData : IRuleBaseOutputData, IImageProcessingOutput, IDisposable
	{
		public RuleBaseType RuleBaseType { get; }
		public IImage InputImage { get; set; }
		public IImage Image { get; private set; }

		public ImageProcessingOutputData(IImage inputImage, IImage image)
		{
			this.RuleBaseType = RuleBaseType.ImageProcessing;
			this.InputImage = inputImage;
			this.Image = image;
		}

		private bool EqualsSize()
		{
			return this.Image.Width == this.InputImage.Width && this.Image.Height == this.InputImage.Height;
		}

		public void RevertSize()
		{
			if (!this.EqualsSize())
				this.Image.Resize(this.InputImage.Width, this.InputImage.Height, ResizeMode.Normal);
		}

		private bool EqualsChannelNum()
		{
			return this.Image.ChannelNum == this.InputImage.ChannelNum;
		}

		public void RevertChannels()
		{
			if (!this.EqualsChannelNum())
				this.Image.ConvertChannel(this.InputImage.ChannelNum);
		}

		public IImageProcessingOutput Clone()
		{
			return new ImageProcessingOutputData(this.InputImage, this.Image?.Clone());
		}

		private bool disposed;

		protected virtual void Dispose(bool disposing)
		{
			// Calls after the first do nothing.
			if (this.disposed)
				return;

			if (disposing)
			{
				this.Image?.Dispose();
				this.Image = null;
			}

			this.disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
