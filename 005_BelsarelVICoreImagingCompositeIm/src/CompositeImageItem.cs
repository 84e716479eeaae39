/*
 * Describes where one image type sits in a composite image and finds clashes with other
 * placements. Each item holds a 1-based row and column, a color type and an on/off flag. UseItem
 * treats an item as active only when the flag is set and both indices are positive.
 * GetConflictCompositeImageItem checks this item against the active items of a parameter set, and
 * the set's composite mode decides what counts as a clash.
 */
using Belsarel.VI.Core.Imaging.Keyence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    [DataContract]
    [KnownType(typeof(ImageType))]
    [KnownType(typeof(KeyenceImageType))]
    public class CompositeImageItem
    {
        [DataMember(Name = "imageType")]
        public IImageType ImageType { get; set; }

        [DataMember(Name = "rowIndex")]
        public int RowIndex { get; set; } = 1;

        [DataMember(Name = "columnIndex")]
        public int ColumnIndex { get; set; } = 1;

        [DataMember(Name = "colorType")]
        public Data.ColorType ColorType { get; set; } = Data.ColorType.Mono;

        /// <summary>
        /// This private member is the serialized form of UseImageType, so reading it back sets the
        /// flag without running the setter's index repair.
        /// </summary>
        [DataMember(Name = "useImageType")]
        private bool _UseImageType { get; set; } = false;

        public bool UseImageType
        {
            get
            {
                return _UseImageType;
            }
            // Turning the flag on resets any non-positive index to 1, so an item whose indices
            // were set to -1 becomes active in cell (1,1). Turning the flag off leaves the indices
            // unchanged.
            set
            {
                _UseImageType = value;
                if (value)
                {
                    if (RowIndex <= 0)
                    {
                        RowIndex = 1;
                    }
                    if (ColumnIndex <= 0)
                    {
                        ColumnIndex = 1;
                    }
                }
            }
        }

        /// <summary>
        /// These are zero-based forms of the 1-based indices: a RowIndex of 2 gives 1, and an index
        /// of -1 gives -2.
        /// </summary>
        public int RowIndexFrom0 => RowIndex - 1;
        public int ColumnIndexFrom0 => ColumnIndex - 1;

        public bool UseItem
        {
            get
            {
                if (UseImageType)
                {
                    if (RowIndex > 0)
                    {
                        return ColumnIndex > 0;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the other active items that clash with this one. The list is empty when this
        /// item is inactive, when the parameter has no items, or when no other image type is
        /// active. Items with the same ImageType.Id as this one are never reported.
        /// </summary>
        public IList<CompositeImageItem> GetConflictCompositeImageItem(CompositeImageParameter compositeImageParameter)
        {
            if (compositeImageParameter == null)
            {
                throw new ArgumentNullException(nameof(compositeImageParameter));
            }

            IList<CompositeImageItem> returns = new List<CompositeImageItem>();

            var target = compositeImageParameter.CompositeImageItems?.Where(item => item.ImageType.Id != this.ImageType.Id && item.UseItem)?.ToList();

            if (target != null && target.Any() && UseItem)
            {
                switch (compositeImageParameter.CompositeImageType)
                {
                    // Single-shot mode allows one active image type, so every other active item
                    // clashes.
                    case CompositeImageType.SingleShot:
                        returns = target;
                        break;

                    // In gray tiling, two items clash only when they share a cell.
                    case CompositeImageType.GrayTiling:
                        returns = target.Where(item => item.RowIndex == RowIndex && item.ColumnIndex == ColumnIndex).ToList();
                        break;

                    // Example: a Mono item at (1,2) clashes with a Mono or FullColor item at
                    // (1,2). A FullColor item clashes with every active item in its cell.
                    case CompositeImageType.ColorTiling:
                        var conflictItems = target.Where(item => item.RowIndex == RowIndex && item.ColumnIndex == ColumnIndex).ToList();

                        if (conflictItems.Any())
                        {
                            if (this.ColorType == Data.ColorType.FullColor)
                            {
                                returns = conflictItems;
                            }
                            else
                            {
                                returns = conflictItems.Where(item => item.ColorType == this.ColorType || item.ColorType == Data.ColorType.FullColor).ToList();
                            }
                        }

                        break;

                    default:
                        break;
                }
            }

            return returns;
        }
    }
}
