/*
 * Event data carrying one image file name, set only through the constructor.
 */
using System;

namespace Belsarel.VI.App.Common.Components;

public class SelectImageEventArgs : EventArgs
{
    public string? ImageFileName { get; private set; }

    public SelectImageEventArgs(string imageFileName)
    {
        this.ImageFileName = imageFileName;
    }
}
