/*
 * Wraps a VI.Core blob as an IBlob. Every geometric value is read live from the wrapped object,
 * and the floating centroid and center are cut to integer Points. It also offers rectangle
 * containment and field-by-field equality against any other IBlob.
 */
using System;
using System.Drawing;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class Blob : IBlob
    {
        /// <summary>
        /// The int casts truncate toward zero, so a centroid of (12.7, 3.2) becomes (12, 3), and
        /// -0.5 becomes 0.
        /// </summary>
        public Point Centroid { get { return new Point((int)InnerBlob.Centroid.X, (int)InnerBlob.Centroid.Y); } }
        public Point Center { get { return new Point((int)InnerBlob.Center.X, (int)InnerBlob.Center.Y); } }
        public int X { get { return InnerBlob.Left; } }
        public int Y { get { return InnerBlob.Top; } }
        public int Width { get { return InnerBlob.Width; } }
        public int Height { get { return InnerBlob.Height; } }
        public Rectangle Rect { get { return InnerBlob.Rect; } }
        public int Area { get { return InnerBlob.Area; } }

        private VI.Core.Data.IBlob InnerBlob { get; set; }

        public Blob(VI.Core.Data.IBlob blob)
        {
            if (blob == null) { throw new ArgumentNullException(nameof(blob)); }

            InnerBlob = blob;
        }

        public bool Contains(IBlob blob)
        {
            if (blob == null) { throw new ArgumentNullException(nameof(blob)); }

            // Edges are inclusive, so a blob contains itself and any blob that shares an edge with
            // it. Only the bounding rectangles are compared, not the pixels.
            if (this.X <= blob.X &&
                (this.X + this.Width) >= (blob.X + blob.Width) &&
                this.Y <= blob.Y &&
                (this.Y + this.Height) >= (blob.Y + blob.Height))
            {
                return true;
            }
            return false;
        }

        public bool Equals(IBlob blob)
        {
            if (blob == null) { throw new ArgumentNullException(nameof(blob)); }

            // Centroid is compared after integer truncation, so centroids of 10.2 and 10.9 count
            // as equal. This overload takes an IBlob and does not change object.Equals or
            // GetHashCode.
            if (this.X == blob.X &&
                this.Width == blob.Width &&
                this.Y == blob.Y &&
                this.Height == blob.Height &&
                this.Area == blob.Area &&
                this.Centroid == blob.Centroid)
            {
                return true;
            }
            return false;
        }
    }
}
