/*
 * Checks three rules of the composite parameter using hand-built items. These are repairing an
 * invalid single-shot layout, setting up items from a device that offers no image types, and
 * deciding which items on one tile conflict in colour tiling. The Item helper places each item at
 * a given row and column and marks it used, so each test states only what differs.
 */
using System.Collections.Generic;
using Belsarel.VI.Core.Data;
using Belsarel.VI.Core.Imaging;
using Belsarel.VI.Core.Imaging.CompositeImage;

namespace Imaging.Tests
{
    /// <summary>The parameter's rules that composing rests on: grid repair and tile conflicts.</summary>
    public class CompositeImageParameterTests
    {
        /// <summary>
        /// Every item starts with UseImageType set, so a false value afterwards shows that a rule
        /// cleared it.
        /// </summary>
        private static CompositeImageItem Item(string id, int row, int column, ColorType colorType) =>
            new CompositeImageItem { ImageType = new ImageType { Id = id }, RowIndex = row, ColumnIndex = column, ColorType = colorType, UseImageType = true };

        [Fact]
        public void FixInvalidValues_SingleShotKeepsOnlyThePriorityItem_AndUnplacesItemsOutsideTheGrid()
        {
            var first = Item("a", 1, 1, ColorType.Mono);
            var second = Item("b", 1, 2, ColorType.Mono);
            var parameter = new CompositeImageParameter
            {
                CompositeImageType = CompositeImageType.SingleShot,
                CompositeImageTilingType = CompositeImageTilingType.R2C1,
                CompositeImageItems = new List<CompositeImageItem> { first, second },
            };

            // second is passed as the item to keep. The test expects first's image type to be
            // switched off. R2C1 has a single column, so second at column 2 lies off the grid: it
            // should be unplaced with column -1 and stop being used.
            parameter.FixInvalidValues(second);

            Assert.False(first.UseImageType);
            Assert.Equal(-1, second.ColumnIndex);
            Assert.False(second.UseItem);
        }

        private class DeviceWithoutImageTypes : Belsarel.VI.Core.Imaging.Nikon.NikonImagingDevice
        {
            public DeviceWithoutImageTypes() : base(new Belsarel.VI.Core.Imaging.Nikon.NikonImagingDeviceConfig(ModelType.D810)) { }

            /// <summary>
            /// An empty list lets InitializeItems run against a device that reports no image types
            /// at all.
            /// </summary>
            public override IEnumerable<IImageType> MultiCaptureImageTypes => new List<IImageType>();
        }

        [Fact]
        public void InitializeItems_ForADeviceWithoutImageTypesLeavesNoItems()
        {
            var parameter = new CompositeImageParameter();

            parameter.InitializeItems(new DeviceWithoutImageTypes());

            Assert.Empty(parameter.CompositeImageItems);
        }

        [Fact]
        public void ColorTiling_ChannelItemsOnOneTileConflictOnlyWithTheSameChannelOrFullColour()
        {
            var red = Item("r", 1, 1, ColorType.R);
            var green = Item("g", 1, 1, ColorType.G);
            var otherRed = Item("r2", 1, 1, ColorType.R);
            var full = Item("f", 1, 1, ColorType.FullColor);
            var parameter = new CompositeImageParameter
            {
                CompositeImageType = CompositeImageType.ColorTiling,
                CompositeImageItems = new List<CompositeImageItem> { red, green, otherRed, full },
            };

            // All four items sit on tile (1,1). A red item conflicts with the other red and with
            // the full-colour item, but not with green. The full-colour item conflicts with every
            // other item, returned in list order.
            Assert.Equal(new[] { otherRed, full }, red.GetConflictCompositeImageItem(parameter));
            Assert.Equal(new[] { red, green, otherRed }, full.GetConflictCompositeImageItem(parameter));
        }
    }
}
