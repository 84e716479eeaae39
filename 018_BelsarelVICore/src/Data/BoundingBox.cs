/*
 * Holds a rectangle and an angle in degrees, and serializes through the data contract under
 * lower-case member names. The centre tests rotate a point back into a box's own axes. The
 * nearest-box search and the upright-rectangle calculation both build on that rotation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// A rectangle in image coordinates, turned by <see cref="Angle"/> degrees (clockwise on
    /// screen) about its centre.
    /// </summary>
    public interface IBoundingBox
    {
        int X { get; }
        int Y { get; }
        int Width { get; }
        int Height { get; }
        double Angle { get; set; }
        Rectangle Rect { get; set; }
        IBoundingBox Clone();
        bool Equal(IBoundingBox boundingBox);
        bool ContainsCenterPoint(IBoundingBox boundingBox);
        IBoundingBox GetContainsCenterPointBoundingBox(List<IBoundingBox> boundingBoxes);
        Rectangle GetRotatedRectangle();
        string ToStringRegion();
    }

    /// <summary>
    /// Rect carries no DataMember, so the box is stored only through its four integer fields and
    /// the angle.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BoundingBox : IBoundingBox
    {
        [DataMember(Name = "x")]
        public int X { get; set; }
        [DataMember(Name = "y")]
        public int Y { get; set; }
        [DataMember(Name = "width")]
        public int Width { get; set; }
        [DataMember(Name = "height")]
        public int Height { get; set; }
        [DataMember(Name = "angle")]
        public double Angle { get; set; }

        public Rectangle Rect
        {
            get { return new Rectangle(X, Y, Width, Height); }
            // Setting Rect replaces all four fields at once and leaves Angle unchanged.
            set { X = value.X; Y = value.Y; Width = value.Width; Height = value.Height; }
        }

        public BoundingBox() { }

        public BoundingBox(Rectangle rect, double angle = 0)
        {
            Rect = rect;
            Angle = angle;
        }

        public IBoundingBox Clone()
        {
            return new BoundingBox(Rect, Angle);
        }

        public bool Equal(IBoundingBox boundingBox)
        {
            // Angle is compared with exact double equality, so 90 and 90.0000001 count as
            // different. A null argument gives false.
            return boundingBox != null && boundingBox.Rect == Rect && boundingBox.Angle == Angle;
        }

        /// <summary>Whether the centre of <paramref name="boundingBox"/> lies inside this box (turned by its angle).</summary>
        public bool ContainsCenterPoint(IBoundingBox boundingBox)
        {
            if (boundingBox == null) throw new ArgumentNullException(nameof(boundingBox));
            // Floating-point division keeps half pixels: with X=10 and Width=5, the centre is at
            // 12.5.
            var cx = boundingBox.X + boundingBox.Width / 2.0;
            var cy = boundingBox.Y + boundingBox.Height / 2.0;
            // Turn the point back into this box's own axes.
            var dx = cx - (X + Width / 2.0);
            var dy = cy - (Y + Height / 2.0);
            // Negating the angle undoes this box's turn. With Angle=90 and a point 10 below the
            // centre, u=10 and v=0, so the point lies along the width axis.
            var rad = -Angle * Math.PI / 180.0;
            var u = dx * Math.Cos(rad) - dy * Math.Sin(rad);
            var v = dx * Math.Sin(rad) + dy * Math.Cos(rad);
            // The edges count as inside.
            return Math.Abs(u) <= Width / 2.0 && Math.Abs(v) <= Height / 2.0;
        }

        /// <summary>The box of the list that contains this box's centre, the one with the nearest centre when several do; null when none.</summary>
        public IBoundingBox GetContainsCenterPointBoundingBox(List<IBoundingBox> boundingBoxes)
        {
            // A null list gives null rather than throwing, and null entries are skipped.
            if (boundingBoxes == null) return null;
            var cx = X + Width / 2.0;
            var cy = Y + Height / 2.0;
            // Each candidate tests containment in its own turned frame. Ties on squared distance
            // keep list order, because OrderBy is stable.
            return boundingBoxes
                .Where(box => box != null && box.ContainsCenterPoint(this))
                .OrderBy(box => Math.Pow(box.X + box.Width / 2.0 - cx, 2) + Math.Pow(box.Y + box.Height / 2.0 - cy, 2))
                .FirstOrDefault();
        }

        /// <summary>The upright rectangle that holds the turned box.</summary>
        public Rectangle GetRotatedRectangle()
        {
            // With no turn, the box is already upright.
            if (Angle == 0) return Rect;
            var corners = GetCorners();
            // The 1e-6 margins absorb rounding in the corners. For example, X=0, Y=0, W=10, H=4
            // and Angle=90 give corners with x from 3 to 7 and y from -3 to 7, so the result is
            // (3,-3,4,10).
            int left = (int)Math.Floor(corners.Min(p => p.X) + 1e-6), top = (int)Math.Floor(corners.Min(p => p.Y) + 1e-6);
            int right = (int)Math.Ceiling(corners.Max(p => p.X) - 1e-6), bottom = (int)Math.Ceiling(corners.Max(p => p.Y) - 1e-6);
            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>The four corners of the turned box, clockwise from the top left.</summary>
        public PointF[] GetCorners()
        {
            double cx = X + Width / 2.0, cy = Y + Height / 2.0;
            double rad = Angle * Math.PI / 180.0, cos = Math.Cos(rad), sin = Math.Sin(rad);
            // Half-size offsets run top-left, top-right, bottom-right, bottom-left, before
            // rotation about the centre.
            var offsets = new[] { (-Width / 2.0, -Height / 2.0), (Width / 2.0, -Height / 2.0), (Width / 2.0, Height / 2.0), (-Width / 2.0, Height / 2.0) };
            return offsets.Select(o => new PointF((float)(cx + o.Item1 * cos - o.Item2 * sin), (float)(cy + o.Item1 * sin + o.Item2 * cos))).ToArray();
        }

        public string ToStringRegion()
        {
            // Values are space-separated in parentheses, and the angle is added only when it is
            // non-zero, for example "(1 2 3 4)" or "(1 2 3 4 45)".
            return Angle == 0 ? $"({X} {Y} {Width} {Height})" : $"({X} {Y} {Width} {Height} {Angle})";
        }
    }
}
