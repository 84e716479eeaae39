using System;

using Belsarel.VI.Core.Data;

namespace Belsarel.VI.App.Common.Components
{
    /// <summary>
    /// The box that a bounding box control changed or selected.
    /// </summary>
    public class BoundingBoxChangedEventArgs : EventArgs
    {
        public IBoundingBox BoundingBox { get; }

        public BoundingBoxChangedEventArgs(IBoundingBox boundingBox)
        {
            BoundingBox = boundingBox;
        }
    }
}
