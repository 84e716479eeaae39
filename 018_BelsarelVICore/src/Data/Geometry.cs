/*
 * Holds the serializable results of geometric measurements, all built from the double-precision
 * PointD: segments, pairs of segments, lengths, slopes, polygons, circles, roundness and
 * linearity. Each type deep-copies its points in Clone, moves them in place by whole pixels in
 * Shift, and draws onto an IImage by rounding its points to integer pixels with ToPoint and adding
 * an offset. Some derived values are computed once in the constructor and stored
 * (LineLength.Length, Polygon.Distances, Roundness.Rate). Clone copies them rather than
 * recomputing them, and setting points later leaves them unchanged. Others (PointPair.Distance and
 * Angle, LinePair.Angle) are computed on each read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace Belsarel.VI.Core.Data
{
    [Serializable]
    [DataContract]
    public class PointD
    {
        [DataMember(Name = "x")]
        public double X { get; set; }
        [DataMember(Name = "y")]
        public double Y { get; set; }

        public PointD() { }
        public PointD(double x, double y) { X = x; Y = y; }
        public PointD(float x, float y) : this((double)x, (double)y) { }
        public PointD(int x, int y) : this((double)x, (double)y) { }

        public PointD Clone() { return new PointD(X, Y); }

        /// <summary>
        /// Moves this object in place. A PointD shared by two owners moves once for each owner's
        /// Shift, so owners that must move independently need their own points, which Clone gives
        /// them.
        /// </summary>
        public void Shift(int x, int y) { X += x; Y += y; }

        public double CalculateDistance(PointD point)
        {
            return Math.Sqrt((X - point.X) * (X - point.X) + (Y - point.Y) * (Y - point.Y));
        }

        /// <summary>The point of the line through <paramref name="point0"/> and <paramref name="point1"/> nearest to this point.</summary>
        public PointD CalculateNearestPointOnLine(PointD point0, PointD point1)
        {
            // Projects this point onto the line: t is the position along point0→point1 (0 at
            // point0, 1 at point1) and is not clamped, so the result can lie beyond the segment's
            // ends. For this point at (2, 3) and the line (0, 0)→(4, 0): dx = 4, dy = 0, length2 =
            // 16, t = 8 / 16 = 0.5, giving (2, 0). For (6, 1), t = 1.5 gives (6, 0).
            double dx = point1.X - point0.X, dy = point1.Y - point0.Y;
            double length2 = dx * dx + dy * dy;
            // Coinciding points define no line; returning a copy of point0 avoids dividing by
            // zero.
            if (length2 == 0) return point0.Clone();
            double t = ((X - point0.X) * dx + (Y - point0.Y) * dy) / length2;
            return new PointD(point0.X + t * dx, point0.Y + t * dy);
        }

        internal Point ToPoint(int offsetX = 0, int offsetY = 0)
        {
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; the offsets
            // are added after rounding.
            return new Point((int)Math.Round(X) + offsetX, (int)Math.Round(Y) + offsetY);
        }
    }

    /// <summary>Two points and the segment between them.</summary>
    [Serializable]
    [DataContract]
    public class PointPair
    {
        [DataMember(Name = "point0")]
        public PointD Point0 { get; set; }
        [DataMember(Name = "point1")]
        public PointD Point1 { get; set; }

        public PointPair() { }
        public PointPair(PointD point0, PointD point1) { Point0 = point0; Point1 = point1; }

        /// <summary>
        /// Recomputed on each read from the current points, unlike LineLength.Length.
        /// </summary>
        public double Distance => Point0.CalculateDistance(Point1);

        /// <summary>Angle of the segment from Point0 to Point1 in degrees (-180 to 180, clockwise on screen).</summary>
        public double Angle => Math.Atan2(Point1.Y - Point0.Y, Point1.X - Point0.X) * 180.0 / Math.PI;

        public PointPair Clone() { return new PointPair(Point0.Clone(), Point1.Clone()); }

        public void Shift(int x, int y) { Point0.Shift(x, y); Point1.Shift(x, y); }

        /// <summary>The blob of the segment's upright bounding rectangle, centred on its midpoint.</summary>
        public IBlob ToBlob()
        {
            return Blob.FromPoints(new[] { Point0, Point1 });
        }

        public void DrawLine(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            image.DrawLine(Point0.ToPoint(offsetX, offsetY), Point1.ToPoint(offsetX, offsetY), color, thickness);
        }
    }

    /// <summary>Two segments and the angle between them.</summary>
    [Serializable]
    [DataContract]
    public class LinePair
    {
        [DataMember(Name = "pointPair0")]
        public PointPair PointPair0 { get; set; }
        [DataMember(Name = "pointPair1")]
        public PointPair PointPair1 { get; set; }

        public LinePair() { }
        public LinePair(PointPair pointPair0, PointPair pointPair1) { PointPair0 = pointPair0; PointPair1 = pointPair1; }
        public LinePair(PointD point0, PointD point1, PointD point2, PointD point3) : this(new PointPair(point0, point1), new PointPair(point2, point3)) { }

        /// <summary>The angle between the two segments in degrees (0 to 180).</summary>
        public double Angle
        {
            get
            {
                // Each segment angle lies in -180 to 180, so the difference lies in 0 to 360; %
                // 360 maps 360 to 0, and angles over 180 are folded back. For angles 170 and -170
                // the difference is 340, giving 360 - 340 = 20. Direction counts: reversing one of
                // two parallel segments turns 0 into 180.
                var angle = Math.Abs(PointPair1.Angle - PointPair0.Angle) % 360.0;
                return angle > 180.0 ? 360.0 - angle : angle;
            }
        }

        public LinePair Clone() { return new LinePair(PointPair0.Clone(), PointPair1.Clone()); }

        public void Shift(int x, int y) { PointPair0.Shift(x, y); PointPair1.Shift(x, y); }

        public IBlob ToBlob()
        {
            return Blob.FromPoints(new[] { PointPair0.Point0, PointPair0.Point1, PointPair1.Point0, PointPair1.Point1 });
        }
    }

    /// <summary>The length of a contour along its long axis, between the ends Point0 and Point1.</summary>
    [Serializable]
    [DataContract]
    public class LineLength
    {
        [DataMember(Name = "length")]
        public double Length { get; set; }
        [DataMember(Name = "point0")]
        public PointD Point0 { get; set; }
        [DataMember(Name = "point1")]
        public PointD Point1 { get; set; }

        public LineLength() { }
        /// <summary>
        /// Length is measured once here. The parameterless constructor leaves Length 0 and both
        /// points null until they are set.
        /// </summary>
        public LineLength(PointD point0, PointD point1) { Point0 = point0; Point1 = point1; Length = point0.CalculateDistance(point1); }

        /// <summary>
        /// Copies the stored Length rather than measuring the cloned points.
        /// </summary>
        public LineLength Clone() { return new LineLength { Length = Length, Point0 = Point0.Clone(), Point1 = Point1.Clone() }; }

        public void Shift(int x, int y) { Point0.Shift(x, y); Point1.Shift(x, y); }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            image.DrawLine(Point0.ToPoint(offsetX, offsetY), Point1.ToPoint(offsetX, offsetY), color, thickness);
        }
    }

    /// <summary>The slope of a contour's fitted line in degrees (0 to 180, clockwise from the x axis on screen), with the line's ends.</summary>
    [Serializable]
    [DataContract]
    public class LineSlope
    {
        [DataMember(Name = "slope")]
        public double Slope { get; set; }
        [DataMember(Name = "point0")]
        public PointD Point0 { get; set; }
        [DataMember(Name = "point1")]
        public PointD Point1 { get; set; }

        public LineSlope() { }
        /// <summary>
        /// Slope is stored as given and is not checked against the two points.
        /// </summary>
        public LineSlope(double slope, PointD point0, PointD point1) { Slope = slope; Point0 = point0; Point1 = point1; }

        public LineSlope Clone() { return new LineSlope(Slope, Point0.Clone(), Point1.Clone()); }

        public void Shift(int x, int y) { Point0.Shift(x, y); Point1.Shift(x, y); }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            image.DrawLine(Point0.ToPoint(offsetX, offsetY), Point1.ToPoint(offsetX, offsetY), color, thickness);
        }
    }

    /// <summary>A closed polygon: its corners and the length of each side (side i runs from corner i to corner i+1).</summary>
    [Serializable]
    [DataContract]
    public class Polygon
    {
        [DataMember(Name = "points")]
        public List<PointD> Points { get; set; } = new List<PointD>();
        [DataMember(Name = "distances")]
        public List<double> Distances { get; set; } = new List<double>();

        /// <summary>
        /// A closed polygon has one side per corner, so the side count equals Points.Count.
        /// </summary>
        public int LineCount => Points.Count;

        public Polygon() { }

        public Polygon(IEnumerable<PointD> points)
        {
            Points = points.ToList();
            // The modulo wraps the last side back to corner 0: corners (0, 0), (2, 0), (2, 2), (0,
            // 2) give sides [2, 2, 2, 2]. One corner gives [0], and no corners give an empty list
            // without evaluating the modulo.
            Distances = Points.Select((point, i) => point.CalculateDistance(Points[(i + 1) % Points.Count])).ToList();
        }

        /// <summary>
        /// Distances is copied, not recomputed from the cloned corners.
        /// </summary>
        public Polygon Clone() { return new Polygon { Points = Points.Select(p => p.Clone()).ToList(), Distances = Distances.ToList() }; }

        public void Shift(int x, int y) { Points.ForEach(point => point.Shift(x, y)); }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            // Index (i + 1) % Count draws the closing side from the last corner to the first; a
            // single corner draws a zero-length line to itself.
            for (int i = 0; i < Points.Count; i++)
                image.DrawLine(Points[i].ToPoint(offsetX, offsetY), Points[(i + 1) % Points.Count].ToPoint(offsetX, offsetY), color, thickness);
        }
    }

    [Serializable]
    [DataContract]
    public class Circle
    {
        [DataMember(Name = "center")]
        public PointD Center { get; set; }
        [DataMember(Name = "radius")]
        public double Radius { get; set; }

        public Circle() { }
        public Circle(PointD center, double radius) { Center = center; Radius = radius; }

        public Circle Clone() { return new Circle(Center.Clone(), Radius); }

        public void Shift(int x, int y) { Center.Shift(x, y); }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            // The radius is rounded to whole pixels, half to even, as the centre is.
            OpenCv.OpenCvImage.Of(image).DrawCircle(Center.ToPoint(offsetX, offsetY), (int)Math.Round(Radius), color, thickness);
        }
    }

    /// <summary>
    /// Roundness of a contour: the largest circle inside it and the smallest circle around it.
    /// Rate is the ratio of their radii (1 for a true circle).
    /// </summary>
    [Serializable]
    [DataContract]
    public class Roundness
    {
        [DataMember(Name = "inscribedCircle")]
        public Circle InscribedCircle { get; set; }
        [DataMember(Name = "circumscribedCircle")]
        public Circle CircumscribedCircle { get; set; }
        [DataMember(Name = "rate")]
        public double Rate { get; set; }

        public Roundness() { }
        public Roundness(Circle inscribedCircle, Circle circumscribedCircle)
        {
            InscribedCircle = inscribedCircle;
            CircumscribedCircle = circumscribedCircle;
            // Rate is the inscribed radius over the circumscribed radius, capped at 1. It is 0
            // when the circumscribed radius is not positive. Radii 4 and 5 give 0.8.
            Rate = circumscribedCircle.Radius > 0 ? Math.Min(inscribedCircle.Radius / circumscribedCircle.Radius, 1.0) : 0;
        }

        /// <summary>
        /// Rate is copied as stored rather than recomputed from the cloned circles.
        /// </summary>
        public Roundness Clone() { return new Roundness { InscribedCircle = InscribedCircle.Clone(), CircumscribedCircle = CircumscribedCircle.Clone(), Rate = Rate }; }

        public void DrawInscribedCircle(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            InscribedCircle.Draw(image, color, thickness, offsetX, offsetY);
        }

        public void DrawCircumscribedCircle(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            CircumscribedCircle.Draw(image, color, thickness, offsetX, offsetY);
        }
    }

    /// <summary>
    /// Linearity of a contour: the line fitted to its points, and the share of the points lying
    /// within AllowableDistance of it (Rate, 1 when all do). The upper and lower lines are the
    /// fitted line moved by the allowable distance to either side.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Linearity
    {
        [DataMember(Name = "fitLine")]
        public PointPair FitLine { get; set; }
        [DataMember(Name = "allowableDistance")]
        public double AllowableDistance { get; set; }
        [DataMember(Name = "rate")]
        public double Rate { get; set; }

        public Linearity() { }
        public Linearity(PointPair fitLine, double allowableDistance, double rate) { FitLine = fitLine; AllowableDistance = allowableDistance; Rate = rate; }

        public Linearity Clone() { return new Linearity(FitLine.Clone(), AllowableDistance, Rate); }

        /// <summary>
        /// The upper line moves against the normal (up the screen for a level line), and the lower
        /// line moves along it.
        /// </summary>
        private PointPair UpperLine => OffsetLine(-AllowableDistance);
        private PointPair LowerLine => OffsetLine(AllowableDistance);

        private PointPair OffsetLine(double distance)
        {
            var length = FitLine.Distance;
            // A zero-length fit line has no direction to offset along, so both offset lines are
            // copies of it.
            if (length == 0) return FitLine.Clone();
            // Unit normal of the line, pointing down the screen for a level line.
            double nx = -(FitLine.Point1.Y - FitLine.Point0.Y) / length, ny = (FitLine.Point1.X - FitLine.Point0.X) / length;
            // Flipping the normal makes the offsets independent of which end is Point0. For a
            // level line the normal is (0, 1) either way, so with AllowableDistance 3 the line y =
            // 0 gives an upper line at y = -3 and a lower line at y = 3. For a vertical line ny is
            // 0 and nx is made positive, so the lower line lies to the right.
            if (ny < 0 || (ny == 0 && nx < 0)) { nx = -nx; ny = -ny; }
            // Both ends move by the same vector, so the offset line stays parallel to the fit line
            // and keeps its length.
            return new PointPair(new PointD(FitLine.Point0.X + nx * distance, FitLine.Point0.Y + ny * distance),
                new PointD(FitLine.Point1.X + nx * distance, FitLine.Point1.Y + ny * distance));
        }

        public void DrawFitLine(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            FitLine.DrawLine(image, color, thickness, offsetX, offsetY);
        }

        public void DrawUpperLine(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            UpperLine.DrawLine(image, color, thickness, offsetX, offsetY);
        }

        public void DrawLowerLine(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            LowerLine.DrawLine(image, color, thickness, offsetX, offsetY);
        }
    }
}
