/*
 * Exposes a VI.Core bounding box as IBoundingBox by forwarding X, Y, Width and Height on every
 * read, so the values follow any later change to the wrapped object.
 */
using System;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class BoundingBox : IBoundingBox
    {
        public int X { get { return InnnerBoundingBox.X; } }
        public int Y { get { return InnnerBoundingBox.Y; } }
        public int Width { get { return InnnerBoundingBox.Width; } }
        public int Height { get { return InnnerBoundingBox.Height; } }

        /// <summary>
        /// Set once, by the constructor, which rejects null.
        /// </summary>
        private VI.Core.Data.IBoundingBox InnnerBoundingBox { get; set; }

        public BoundingBox(VI.Core.Data.IBoundingBox boundingBox)
        {
            if (boundingBox == null) { throw new ArgumentNullException(nameof(boundingBox)); }

            InnnerBoundingBox = boundingBox;
        }
    }
}
