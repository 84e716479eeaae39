/*
 * Cuts a patch around an already classified region, but only when the region's best class is one
 * of the configured class names. Process reads the classifier output on the incoming buffer and
 * centres a new box on the buffer's bounding box. It crops that box from the full original image
 * at the box's angle and, for masked buffers, cuts a matching mask the same way. The result list
 * holds at most one buffer, and on failure the images built so far are disposed before the
 * exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Logging;
using Belsarel.VI.Core.Engine;

namespace Belsarel.VI.Core.Prediction.Image.Preprocessing
{
	[Serializable]
	[DataContract]
	[SuppressMessage("Microsoft.Serialization", "CA2229:ImplementSerializationConstructors")]
	public class CropClassifiedRectProcessor : CropProcessor
	{
		public CropClassifiedRectProcessor()
			: base(CropType.ClassifiedRect)
		{
		}

		/// <summary>
		/// Reports a size only when SpecifySize is on, because otherwise the crop size follows each
		/// incoming buffer's image.
		/// </summary>
		public override Size? MaxAreaCropSize
		{
			get
			{
				if (this.SpecifySize)
					return this.Size;
				else
					return null;
			}
		}

		[DataMember(Name = "classNames")]
		private List<string> _ClassNames = new List<string>();
		public IReadOnlyList<string> ClassNames
		{
			get
			{
				return this._ClassNames;
			}
			set
			{
				// Stores a new list copied from the given sequence, so later changes to the
				// caller's list are not seen here.
				this._ClassNames = value == null ? null : value.ToList();
			}
		}

		[DataMember(Name = "specifySize")]
		public bool SpecifySize
		{
			get;
			set;
		}

		/// <summary>
		/// Defaults to 100 by 100 and is used only when SpecifySize is true.
		/// </summary>
		[DataMember(Name = "size")]
		public Size Size
		{
			get;
			set;
		} = new Size(100, 100);

		/// <summary>
		/// Shifts the crop away from the centre of the incoming box; like Size, it is ignored when
		/// SpecifySize is false.
		/// </summary>
		[DataMember(Name = "offset")]
		public Point Offset
		{
			get;
			set;
		}

		public override IList<ProcessingImageBuffer> Process(IImage originalImage, ProcessingImageBuffer imageBuffer)
		{
			if (originalImage == null)
				throw new ArgumentNullException(nameof(originalImage));

			if (imageBuffer == null)
				throw new ArgumentNullException(nameof(imageBuffer));

			try
			{
				List<ProcessingImageBuffer> results = new List<ProcessingImageBuffer>();
				IImage maskImage = null;
				IImage cropedMaskImage = null;

				LogManager.Logger.Debug(nameof(CropClassifiedRectProcessor), null);
				(imageBuffer.Output as IImageClassifierOutput)?.AsIfNotNull(imageClassifierOutput =>
				{
					try
					{
						// Bounds of the whole original image, used to drop boxes that lie entirely
						// outside it.
						Rectangle rect = new Rectangle(0, 0, originalImage.Width, originalImage.Height);
						int width = this.Size.Width;
						int height = this.Size.Height;
						int offsetX = Offset.X;
						int offsetY = Offset.Y;

						// Without a specified size, the crop takes the incoming buffer's image
						// size and sits exactly centred, with no offset.
						if (!this.SpecifySize)
						{
							width = imageBuffer.Image.Width;
							height = imageBuffer.Image.Height;
							offsetX = 0;
							offsetY = 0;
						}

						if (imageClassifierOutput.BestClassName != null && this.ClassNames.Contains(imageClassifierOutput.BestClassName))
						{
							// Centres the new box on the incoming box, then adds the offset. For
							// example, a box at X 50 with width 80, a crop width of 100 and offset
							// X 10 gives 50 + (80 - 100) / 2 + 10 = 50. The angle is kept, so the
							// crop turns with the region.
							BoundingBox box = new BoundingBox()
							{
								Angle = imageBuffer.BoundingBox.Angle,
								Rect = new Rectangle()
								{
									X = imageBuffer.BoundingBox.Rect.X + ((imageBuffer.BoundingBox.Rect.Width - width) / 2) + offsetX,
									Y = imageBuffer.BoundingBox.Rect.Y + ((imageBuffer.BoundingBox.Rect.Height - height) / 2) + offsetY,
									Width = width,
									Height = height
								}
							};

							// A box only partly inside the image is still cropped, while a box
							// wholly outside yields no result.
							if (rect.IntersectsWith(box.Rect))
							{
								IImage cropedImage = originalImage.CropRotatedRect(box.Rect.X, box.Rect.Y, box.Rect.Width, box.Rect.Height, box.Angle);

								if (imageBuffer.IsMasked && imageBuffer.MaskImage != null)
								{
									// The buffer's mask is pasted onto a blank grayscale canvas
									// the size of the original image, at the buffer's own box and
									// angle. It can then be cut with exactly the same rotated
									// rectangle as the image.
									using (IImage zeroedImage = originalImage.CreateZeroedImage())
										maskImage = zeroedImage.CreateGrayscaledImage();
									maskImage.PasteRotatedImage(imageBuffer.MaskImage, imageBuffer.BoundingBox.Rect.X, imageBuffer.BoundingBox.Rect.Y, imageBuffer.BoundingBox.Angle);

									cropedMaskImage = maskImage.CropRotatedRect(box.Rect.X, box.Rect.Y, box.Rect.Width, box.Rect.Height, box.Angle);
									// The full-size canvas is released here and set to null, so
									// the catch block does not dispose it a second time.
									maskImage.Dispose();
									maskImage = null;
									// Only rotated crops have their mask thresholded at 0.5; an
									// unrotated crop keeps the mask values as cut.
									if (box.Angle != 0)
										cropedMaskImage.Threshold(0.5, false);
								}

								// The new buffer owns the cropped image, while its output gets a
								// separate clone and reuses the source classifier's scores.
								results.Add(new ProcessingImageBuffer(cropedImage, disposableImage: true) { BoundingBox = box, MaskImage = cropedMaskImage, IsMasked = imageBuffer.IsMasked, Output = new ImageClassifierOutput() { InputImage = cropedImage.Clone(), Scores = imageClassifierOutput.Scores } });
							}
						}
					}
					catch (Exception e)
					{
						LogManager.Logger.Error(nameof(e), e);

						// Releases every image created so far, including those already placed in
						// results, before rethrowing.
						maskImage?.Dispose();
						cropedMaskImage?.Dispose();
						foreach (ProcessingImageBuffer tempProcessingImageHolder in results)
							tempProcessingImageHolder.Image?.Dispose();

						throw;
					}
					LogManager.Logger.Debug(".", null);
				});
				return results;
			}
			catch (Exception e)
			{
				LogManager.Logger.Error(nameof(e), e);
				throw;
			}
		}
	}
}
