namespace Belsarel.VI.Core.Imaging.CompositeImage
{
    /// <summary>How the images of the selected image types are merged.</summary>
    public enum CompositeImageType
    {
        SingleShot,
        GrayTiling,
        ColorTiling,

        // The 015 editors' names for the same three kinds. The item editor shows one image as it is
        // (Simple), tiles on a 1-channel canvas (Split) or on a 3-channel canvas with a colour per
        // item (Tiling). The dialog fixes the placement at one tile for Average and offers only it
        // for a single grayscale image, so it is the single shot; Overlay lays the items over each
        // other as the colour channels of one tile, as ColorTiling does; LighterOn is the remaining one.
        Simple = SingleShot,
        Split = GrayTiling,
        Tiling = ColorTiling,
        Average = SingleShot,
        Overlay = ColorTiling,
        LighterOn = GrayTiling,
    }
}
