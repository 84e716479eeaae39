/*
 * Holds a named composite-image setup made of a device configuration, a composite mode, a tiling
 * layout and a list of CompositeImageItem placements. Building an instance from a device picks up
 * the device's config and sets SingleShot mode. InitializeItems then creates one item per capture
 * image type and enables only the first. FixInvalidValues brings the items back in line with the
 * mode and the tiling. Save and Load store the whole object as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Serialization;

using Keyence = Belsarel.VI.Core.Imaging.Keyence;
using Nikon = Belsarel.VI.Core.Imaging.Nikon;
using Omron = Belsarel.VI.Core.Imaging.Omron;
using Pylon = Belsarel.VI.Core.Imaging.Basler;

namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    [DataContract]
    [KnownType(typeof(ImagingDeviceConfig))]
    [KnownType(typeof(FileBaseImagingDeviceConfig))]
    [KnownType(typeof(VideoCapture.Windows.WindowsDeviceConfig))]
    [KnownType(typeof(Keyence.KeyenceImagingDeviceConfig))]
    [KnownType(typeof(Nikon.NikonImagingDeviceConfig))]
    [KnownType(typeof(Omron.OmronImagingDeviceConfig))]
    [KnownType(typeof(Pylon.BaslerImagingDeviceConfig))]
    public class CompositeImageParameter
    {
        public const string DefaultCompositeImageParameterExtension = ".mcip";

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "imagingDeviceConfig")]
        public IImagingDeviceConfig ImagingDeviceConfig { get; set; }

        public string DeviceName => ImagingDeviceConfig.Name;

        [DataMember(Name = "compositeImageType")]
        public CompositeImageType CompositeImageType { get; set; }

        [DataMember(Name = "compositeImageTilingType")]
        public CompositeImageTilingType CompositeImageTilingType { get; set; } = CompositeImageTilingType.R1C1;

        /// <summary>
        /// Gives the number of rows in the tiling grid. R1C1, R1C2 and R1C3 give 1, R2C1 and R2C2
        /// give 2, and R3C1 gives 3. Any other value gives 0, which makes FixInvalidValues set
        /// every item's row to -1.
        /// </summary>
        public int TilingRowCount
        {
            get
            {
                switch (this.CompositeImageTilingType)
                {
                    case CompositeImageTilingType.R1C1:
                    case CompositeImageTilingType.R1C2:
                    case CompositeImageTilingType.R1C3:
                        return 1;

                    case CompositeImageTilingType.R2C1:
                    case CompositeImageTilingType.R2C2:
                        return 2;

                    case CompositeImageTilingType.R3C1:
                        return 3;

                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Gives the number of columns, in the same way as TilingRowCount: R1C2 and R2C2 give 2,
        /// and R1C3 gives 3.
        /// </summary>
        public int TilingColumnCount
        {
            get
            {
                switch (this.CompositeImageTilingType)
                {
                    case CompositeImageTilingType.R1C1:
                    case CompositeImageTilingType.R2C1:
                    case CompositeImageTilingType.R3C1:
                        return 1;

                    case CompositeImageTilingType.R1C2:
                    case CompositeImageTilingType.R2C2:
                        return 2;

                    case CompositeImageTilingType.R1C3:
                        return 3;

                    default:
                        return 0;
                }
            }
        }

        [DataMember(Name = "CompositeImageItems")]
        public List<CompositeImageItem> CompositeImageItems { get; set; }

        /// <summary>
        /// Returns an empty sequence when the item list is null. Otherwise it yields each image
        /// type Id once.
        /// </summary>
        public IEnumerable<string> CompositeImageItemsTypeID => CompositeImageItems?.Select(data => data.ImageType.Id)?.Distinct() ?? new List<string>();

        public static string SupportedFileTypeFilter
        {
            get
            {
                // This is a file dialog filter that matches only the .mcip extension.
                return "物體特徵合成映像設定ファイル (.mcip)|*.mcip";
            }
        }

        public CompositeImageParameter()
        {

        }

        /// <summary>
        /// The item list stays null until InitializeItems is called.
        /// </summary>
        public CompositeImageParameter(IImagingDevice device)
        {
            CompositeImageType = CompositeImageType.SingleShot;

            Name = "new";
            ChangeDevice(device.Config);
        }


        /// <summary>
        /// Sets ImagingDeviceConfig to a config rebuilt from the JSON form of deviceConfig,
        /// deserialized as its concrete type. Only the five listed types are handled. For any other
        /// type, including a plain or file-based config, ImagingDeviceConfig keeps its previous
        /// value.
        /// </summary>
        public void ChangeDevice(IImagingDeviceConfig deviceConfig)
        {
            var jsonString = JsonSerializer.ToJsonString(deviceConfig);

            if (deviceConfig is VideoCapture.Windows.WindowsDeviceConfig windowsDeviceConfig)
            {
                ImagingDeviceConfig = JsonSerializer.FromJsonString<VideoCapture.Windows.WindowsDeviceConfig>(jsonString);
            }
            else
            if (deviceConfig is Nikon.NikonImagingDeviceConfig nikonImagingDeviceSetting)
            {
                ImagingDeviceConfig = JsonSerializer.FromJsonString<Nikon.NikonImagingDeviceConfig>(jsonString);
            }
            else
            if (deviceConfig is Omron.OmronImagingDeviceConfig omronImagingDeviceConfig)
            {
                ImagingDeviceConfig = JsonSerializer.FromJsonString<Omron.OmronImagingDeviceConfig>(jsonString);
            }
            else
            if (deviceConfig is Keyence.KeyenceImagingDeviceConfig keyenceImagingDeviceConfig)
            {
                ImagingDeviceConfig = JsonSerializer.FromJsonString<Keyence.KeyenceImagingDeviceConfig>(jsonString);
            }
            else
            if (deviceConfig is Pylon.BaslerImagingDeviceConfig baslerImagingDeviceConfig)
            {
                ImagingDeviceConfig = JsonSerializer.FromJsonString<Pylon.BaslerImagingDeviceConfig>(jsonString);
            }

        }

        /// <summary>
        /// A bare file name has no directory part, so no folder is created for it.
        /// </summary>
        public void Save(string filePath)
        {
            var directory = System.IO.Path.GetDirectoryName(filePath);

            if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            JsonSerializer.Serialize(this, filePath);
        }

        /// <summary>
        /// Returns a new object read from the file and leaves this instance unchanged. If the file
        /// is missing, it returns null.
        /// </summary>
        public CompositeImageParameter Load(string filePath)
        {
            if (System.IO.File.Exists(filePath))
            {
                return JsonSerializer.Deserialize<CompositeImageParameter>(filePath);
            }

            return null;
        }

        /// <summary>
        /// Replaces the items with one per capture image type, each in cell (1,1), Mono and
        /// disabled, then enables the first so that single-shot mode starts valid.
        /// </summary>
        public void InitializeItems(IImagingDevice device)
        {
            CompositeImageItems = device.MultiCaptureImageTypes.Select(data => new CompositeImageItem() { ImageType = data }).ToList();
            var firstItem = CompositeImageItems.FirstOrDefault();
            if (firstItem != null)
            {
                firstItem.UseImageType = true;
            }
        }

        /// <summary>
        /// Copies the mode and shares the source's item list by reference, so an edit to an item
        /// through either parameter shows in both. Name, device config and tiling are not copied.
        /// </summary>
        public void ApplyParameter(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter == null)
            {
                throw new ArgumentNullException(nameof(compositeImageParameter));
            }

            this.CompositeImageType = compositeImageParameter.CompositeImageType;
            CompositeImageItems = compositeImageParameter.CompositeImageItems;
        }


        /// <summary>
        /// In SingleShot mode, a given priorityItem makes every other enabled item switch off. If
        /// no item is then enabled, the first item other than priorityItem is enabled, or
        /// priorityItem itself when it is the only item. After that, in every mode, any index
        /// beyond the tiling grid is set to -1, and UseItem stays false until UseImageType is set
        /// again.
        /// </summary>
        public void FixInvalidValues(CompositeImageItem priorityItem = null)
        {
            bool hasUsedItem = false;

            if (CompositeImageItems != null)
            {
                hasUsedItem = CompositeImageItems.Any();
            }

            if (!hasUsedItem)
            {
                return;
            }

            if (CompositeImageType == CompositeImageType.SingleShot)
            {
                if(priorityItem != null)
                {
                    foreach (var conflictItem in CompositeImageItems.Where(data => data != priorityItem && data.UseImageType))
                    {
                        conflictItem.UseImageType = false;
                    }
                }

                if (CompositeImageItems.FirstOrDefault(data => data.UseImageType) == null)
                {
                    // Skipping priorityItem means that a priorityItem which is itself disabled
                    // passes the enabled slot to the first other item.
                    var targetItems = CompositeImageItems.Where(data => data != priorityItem);
                    if (targetItems.Any())
                    {
                        targetItems.First().UseImageType = true;
                    }
                    else
                    {
                        if (priorityItem != null)
                        {
                            priorityItem.UseImageType = true;
                        }
                    }
                }
            }

            foreach (var item in CompositeImageItems)
            {
                var tilingRowCount = this.TilingRowCount;
                var tilingColumnCount = this.TilingColumnCount;

                // Example: with R1C2, an item at (2,2) becomes (-1,2), and an item at (1,3)
                // becomes (1,-1).
                if (item.RowIndex > tilingRowCount)
                {
                    item.RowIndex = -1;
                }
                if (item.ColumnIndex > tilingColumnCount)
                {
                    item.ColumnIndex = -1;
                }
            }
        }
    }
}
