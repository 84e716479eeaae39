/*
 * Wraps an imaging device with a composite parameter set: it captures several image types in one
 * pass and combines them into one image, either a single selected image, a grayscale tile grid, or
 * a color tile grid whose tiles may be merged from R, G and B planes. StartCapturing configures
 * and starts the device and fills DeviceGetImageTypes, which CompositeCapture filters against, so
 * it must run first. CompositeCapture holds a lock, sets IsCapturing, captures, composites and
 * disposes every captured image. StopCapturing waits on IsCapturing before stopping the device.
 */
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Data.OpenCv;
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belsarel.VI.Core.Imaging.CompositeImage
{
	public class CompositeImageDevice
	{
		#region プロパティ

		#region 外部参照

		/// <summary>
		/// Can be replaced through ChangeDevice, which does not repeat the constructor's name
		/// check.
		/// </summary>
		public IImagingDevice Device { get; private set; }

		public bool IsStartedCapturing
		{
			get => Device.IsStartedCapturing;
		}

		#endregion 外部参照

		public bool IsCapturing { get; private set; }

		public CompositeImageParameter CompositeImageParameter { get; private set; }

		public string DeivceName
		{
			get => CompositeImageParameter?.DeviceName;
		}

		public string ParameterName
		{
			get => CompositeImageParameter?.Name;
		}

		/// <summary>
		/// Assigned in StartCapturing as a deferred LINQ query, so it is re-filtered each time it
		/// is enumerated; it stays null until StartCapturing runs.
		/// </summary>
		public IEnumerable<IImageType> DeviceGetImageTypes;

		public IEnumerable<IImageType> MultiCaptureImageTypes
		{
			get => Device.MultiCaptureImageTypes;
		}

		#endregion プロパティ

		/// <summary>
		/// Serializes CompositeCapture only; the other capture methods set IsCapturing without
		/// taking this lock.
		/// </summary>
		private object captureLock = new object();

		#region コンストラクタ

		public CompositeImageDevice(IImagingDevice imagingDevice, CompositeImageParameter compositeImageParameter)
		{
			Device = imagingDevice ?? throw new ArgumentNullException(nameof(imagingDevice));

			CompositeImageParameter = compositeImageParameter ?? throw new ArgumentNullException(nameof(compositeImageParameter));

			// The parameter set must name this exact device, otherwise construction fails with
			// MissingMemberException.
			if (imagingDevice.Name != compositeImageParameter.DeviceName)
			{
				throw new MissingMemberException();
			}
		}

		#endregion コンストラクタ

		#region パブリックメソッド

		#region 外部参照

		public void ChangeDevice(IImagingDevice imagingDevice)
		{
			Device = imagingDevice;
		}

		public void StartCapturing()
		{
			// The configuration is pushed before the device starts so that the first capture
			// already uses it.
			Device.UpdateConfig(CompositeImageParameter.ImagingDeviceConfig);

			Device.StartCapturing();

			var selectedImageTypes = CompositeImageParameter.CompositeImageItemsTypeID;

			DeviceGetImageTypes = Device.MultiCaptureImageTypes.Where(data => selectedImageTypes.Contains(data.Id));

			// If none of the selected type IDs are offered by the device, the first offered type
			// is used instead; when the device offers none, the list holds a single null entry.
			if (DeviceGetImageTypes?.Any() != true)
			{
				DeviceGetImageTypes = new List<IImageType>(){ Device.MultiCaptureImageTypes.FirstOrDefault() };
			}

			CompositeImageParameter.FixInvalidValues(null);

			// Items are built from the device only when the parameter set has none after
			// FixInvalidValues.
			if (CompositeImageParameter.CompositeImageItems?.Any() != true)
			{
				CompositeImageParameter.InitializeItems(Device);
			}
		}

		/// <summary>
		/// Polls every 50 ms while a capture is flagged, for at most timeout milliseconds (default
		/// 10 s), then stops the device whether or not the capture has finished.
		/// </summary>
		public void StopCapturing(uint timeout = 10000)
		{
			var timer = new Stopwatch();
			timer.Start();
			while (IsCapturing && timer.ElapsedMilliseconds < timeout)
			{
				Thread.Sleep(50);
			}
			Device.StopCapturing();
		}

		#endregion 外部参照

		public IImage CompositeCapture()
		{
			lock (captureLock)
			{
				IsCapturing = true;
				try
				{
					// Only items with UseItem are requested, and only types the device reported in
					// StartCapturing, so unsupported types are never passed to MultiCapture.
					var useImageTypesID = CompositeImageParameter.CompositeImageItems.Where(data => data.UseItem).Select(data => data.ImageType.Id).ToList();

					var imageTypes = DeviceGetImageTypes.Where(data => useImageTypesID.Contains(data.Id));

					var images = Device.MultiCapture(imageTypes);

					// One missing frame invalidates the whole composite: every frame that did
					// arrive is disposed and null is returned.
					if (images.Values.Contains(null))
					{
						LogManager.Logger.Debug("キャプチャ漏れが発生しました");
						foreach (var captured in images.Values)
						{
							captured?.Dispose();
						}
						return null;
					}

					IImage result = null;
					try
					{
						result = Composite(images);
					}
					finally
					{
						// Captured frames are always disposed after compositing, which is why
						// ExecuteSingleShot returns a clone rather than the frame itself.
						if (images?.Any() == true)
						{
							foreach (var image in images)
							{
								image.Value?.Dispose();
							}
						}
					}

					return result;
				}
				finally
				{
					// Cleared even when capture or compositing throws, so StopCapturing does not
					// wait for the full timeout.
					IsCapturing = false;
				}
			}
		}

		public IImage Composite(IReadOnlyDictionary<IImageType, IImage> images)
		{
			// Any composite type other than the three handled cases throws
			// NotImplementedException.
			switch (CompositeImageParameter.CompositeImageType)
			{
				case CompositeImageType.SingleShot:
					return ExecuteSingleShot(images);

				case CompositeImageType.GrayTiling:
					return ExecuteGrayTiling(images);

				case CompositeImageType.ColorTiling:
					return ExecuteColorTiling(images);

				default:
					throw new NotImplementedException();
			}
		}

		private IImage ExecuteSingleShot(IReadOnlyDictionary<IImageType, IImage> images)
		{
			// Selects by UseImageType, not UseItem. The loop body returns on every path, so it
			// acts as an if; a missing item or missing frame yields null.
			var useItem = CompositeImageParameter.CompositeImageItems.FirstOrDefault(data => data.UseImageType);
			while (useItem != null)
			{
				var target = images.FirstOrDefault(data => data.Key.Id == useItem.ImageType.Id);
				var image = target.Value;
				if (image == null)
				{
					return null;
				}
				return image.Clone();
			}

			return null;
		}

		private IImage ExecuteGrayTiling(IReadOnlyDictionary<IImageType, IImage> images)
		{
			//打ち出す1箇所単位の画像のサイズのままのHeight、Weidth
			int originalImageW = images.Max(image => image.Value.Width);
			// Each tile is as large as the largest frame; e.g. frames of 640x480 and 800x600 on a
			// 2-row, 3-column grid give an 800x600 tile and a 2400x1200 canvas.
			int originalImageH = images.Max(image => image.Value.Height);

			int bytePerPixel = 1;
			int channel = bytePerPixel;
			int tile_row_num = CompositeImageParameter.TilingRowCount;
			int tile_col_num = CompositeImageParameter.TilingColumnCount;

			//タイリング後の最終画像の大きさの確保
			IImage canvas = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(originalImageW * tile_col_num, originalImageH * tile_row_num), channel);

			var imageTypesId = images.Keys.Select(data => data.Id);

			// Up to four items are processed at once, each pasted at an offset given by the tile
			// size times its column and row index.
			System.Threading.Tasks.Parallel.ForEach(
				 CompositeImageParameter.CompositeImageItems.Where(data => data.UseItem && imageTypesId.Contains(data.ImageType.Id)),
				 new ParallelOptions { MaxDegreeOfParallelism = 4 }, //最大4スレッドで実行する
				 (item) =>
				 {
		 			 var target = images.FirstOrDefault(data => data.Key.Id == item.ImageType.Id).Value;
		 			 IImage trelease = null;
		 			 try
		 			 {
					 	 // A frame that is not single-channel is converted according to the item's
					 	 // ColorType; a single-channel frame is cloned. Either way the temporary
					 	 // copy is disposed after pasting.
					 	 if (target.ChannelNum != channel)
					 	 {
						     if (item.ColorType == ColorType.Gray)
						     {
			   					 trelease = target.CreateGrayscaledImage();
			 				 }
						     else if (item.ColorType == ColorType.Color)
						     {
							     trelease = target.CreateColorImage(false);
						     }
						     else
						     {
							     trelease = target.CreateSplitImage(item.ColorType);
						     }
		 			     }
		 			     else
		 			     {
							 trelease = target.Clone();
		 			     }

						// For an 800x600 tile, the item at column 2, row 1 is pasted at (1600,
						// 600).
						canvas.PasteImage(trelease, originalImageW * item.ColumnIndexFrom0, originalImageH * item.RowIndexFrom0);
					 }
					 finally
					 {
					 	 trelease?.Dispose();
					 }

			         return;
			     }
			 );

			return canvas;
		}

		private IImage ExecuteColorTiling(IReadOnlyDictionary<IImageType, IImage> images)
		{
			// The canvas has three channels, while each plane built below has one byte per pixel.
			int channel = 3;
			int bytePerPixel = 1;
			int tile_row_num = CompositeImageParameter.TilingRowCount; //タイリングの行数
			int tile_col_num = CompositeImageParameter.TilingColumnCount;

			//打ち出す1箇所単位の画像のサイズのままのHeight、Weidth
			int originalImageW = images.Max(image => image.Value.Width);
			int originalImageH = images.Max(image => image.Value.Height);

			//タイリング後の最終画像の大きさの確保
			var canvas = OpenCvImage.CreateZeroedImage(new System.Drawing.Size(originalImageW * tile_col_num, originalImageH * tile_row_num), channel);

			var imageTypesId = images.Keys.Select(data => data.Id);

			var items = CompositeImageParameter.CompositeImageItems.Where(data => data.UseItem && imageTypesId.Contains(data.ImageType.Id));

			// Keys are {column, row} arrays; each grid cell is visited once, so no cell is added
			// twice. Items placed outside the grid are never grouped and are ignored.
			var processItemListDictionary = new Dictionary<int[], IList<CompositeImageItem>>();

			for (var r = 0; r < tile_row_num; r++)
			{
				for (var c = 0; c < tile_col_num; c++)
				{
					var processItemList = items.Where(data => data.ColumnIndexFrom0 == c && data.RowIndexFrom0 == r)?.ToList();
					if (processItemList != null && processItemList.Any())
					{
						processItemListDictionary.Add(new[] { c, r }, processItemList);
					}
				}
			}

			System.Threading.Tasks.Parallel.ForEach(
				processItemListDictionary,
				new ParallelOptions { MaxDegreeOfParallelism = 4 }, //最大4スレッドで実行する
				(processItemList) =>
				{
					// A cell with a Color item is pasted from that frame directly; otherwise a
					// color tile is merged from R, G and B planes.
					var colorImage = processItemList.Value.FirstOrDefault(data => data.ColorType == ColorType.Color);

					if (colorImage == null)
					{
						// A channel with no item gets a zeroed tile-sized plane; e.g. a cell
						// holding only R and G items produces a tile with an empty B plane.
						var linkImage = new Dictionary<ColorType, IImage>();
						try
						{
							var rTarget = processItemList.Value.FirstOrDefault(data => data.ColorType == ColorType.R);
							if (rTarget == null)
							{
								linkImage.Add(ColorType.R, OpenCvImage.CreateZeroedImage(new System.Drawing.Size(originalImageW, originalImageH), bytePerPixel));
							}
							else
							{
								linkImage.Add(ColorType.R, images.FirstOrDefault(data => data.Key.Id == rTarget.ImageType.Id).Value.CreateGrayscaledImage());
							}

							var bTarget = processItemList.Value.FirstOrDefault(data => data.ColorType == ColorType.B);
							if (bTarget == null)
							{
								linkImage.Add(ColorType.B, OpenCvImage.CreateZeroedImage(new System.Drawing.Size(originalImageW, originalImageH), bytePerPixel));
							}
							else
							{
								linkImage.Add(ColorType.B, images.FirstOrDefault(data => data.Key.Id == bTarget.ImageType.Id).Value.CreateGrayscaledImage());
							}

							var gTarget = processItemList.Value.FirstOrDefault(data => data.ColorType == ColorType.G);
							if (gTarget == null)
							{
								linkImage.Add(ColorType.G, OpenCvImage.CreateZeroedImage(new System.Drawing.Size(originalImageW, originalImageH), bytePerPixel));
							}
							else
							{
								linkImage.Add(ColorType.G, images.FirstOrDefault(data => data.Key.Id == gTarget.ImageType.Id).Value.CreateGrayscaledImage());
							}

							// The return skips the direct paste below. The merged image is
							// disposed by the using declaration and the planes by the finally
							// block.
							using var linkedColorImage = OpenCvImage.CreateMergeImage(linkImage);
							{
								canvas.PasteImage(linkedColorImage, originalImageW * processItemList.Key[0], originalImageH * processItemList.Key[1]);
								return;
							}
						}
						finally
						{
							foreach (var link in linkImage)
							{
								link.Value.Dispose();
							}
						}
					}

					// Only reached when a Color item exists; its frame is pasted unconverted.
					canvas.PasteImage(
						images.FirstOrDefault(data => data.Key.Id == colorImage.ImageType.Id).Value,
						originalImageW * processItemList.Key[0], originalImageH * processItemList.Key[1]);
				}
			);

			return canvas;
		}

		#region 1shotだけではなく複数のImageTypeについて1つづつ撮る

		/// <summary>
		/// 一通りのパラメータで1回撮ります
		/// </summary>
		/// <returns></returns>
		public Dictionary<IImageType, IImage> MultiCapture()
		{
			IsCapturing = true;
			try
			{
				// Requests every type the device offers, not only the composite selection.
				return Device.MultiCapture(MultiCaptureImageTypes);
			}
			finally
			{
				IsCapturing = false;
			}
		}

		/// <summary>
		/// 変更されていないパラメータで1回撮ります
		/// </summary>
		/// <returns></returns>
		public Dictionary<IImageType, IImage> MultiCaptureSequence()
		{
			IsCapturing = true;
			try
			{
				return Device.MultiCapture();
			}
			finally
			{
				IsCapturing = false;
			}
		}

		/// <summary>
		/// 指定したImageTypeで1回撮ります
		/// </summary>
		/// <returns></returns>
		public IImage SingleTypeCapture(IImageType imageType)
		{
			IsCapturing = true;
			try
			{
				// A null type falls back to the device's plain Capture. Otherwise the first value
				// of the result is returned, which is null if the dictionary is null or empty.
				if (imageType is null)
				{
					return Device.Capture();
				}
				return Device.MultiCapture(new List<IImageType>() { imageType })?.FirstOrDefault().Value;
			}
			finally
			{
				IsCapturing = false;
			}
		}

		#endregion 1shotだけではなく複数のImageTypeについて1つづつ撮る

		#endregion パブリックメソッド
	}
}
