/*
 * Event data pairing an image with its `Rect` and the `PaintingModes` value to apply.
 */
using Belsarel.VI.Core.Data;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    public class ApplyStrokeEventArgs : EventArgs
    {
        public KeyValuePair<IImage, Rect> StrokeRectImage { get; }
        public PaintingModes PaintingMode { get; }

        public ApplyStrokeEventArgs(KeyValuePair<IImage, Rect> strokeRectImage, PaintingModes paintingMode)
        {
            StrokeRectImage = strokeRectImage;
            PaintingMode = paintingMode;
        }
    }
}
