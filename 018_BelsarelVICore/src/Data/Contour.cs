/*
 * Holds outlines found in an image and the shape measures OpenCV computes for them, plus a list
 * that filters and draws many outlines. A Contour works out its points, holes, upright rectangle,
 * area and length when it is built; every other measure stays null until its Calculate method
 * runs. ContourList runs the Calculate methods over its Contour items, and its Check methods read
 * those results to turn outlines off, so a Check run before its Calculate sees null and, with
 * isOutRange false, disables every enabled outline. Points sit in the coordinates of the image
 * they were found in, and BoundingBox offsets them into the original image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Belsarel.VI.Core.Data.OpenCv;
using Cv = OpenCvSharp;

namespace Belsarel.VI.Core.Data
{
    /// <summary>The points of an outline, in the coordinates of the image it was found in.</summary>
    public class ContourPoints
    {
        /// <summary>
        /// Internal so that OpenCV calls in this assembly can take the array directly.
        /// </summary>
        internal Cv.Point[] Points { get; }

        /// <summary>
        /// ToArray runs the sequence once, so later reads don't enumerate the caller's source again
        /// and Count is just the array length.
        /// </summary>
        internal ContourPoints(IEnumerable<Cv.Point> points) { Points = points.ToArray(); }

        public int Count => Points.Length;

        /// <summary>The points moved by the offset.</summary>
        public List<PointD> ToPoints(int offsetX, int offsetY)
        {
            // Example: point (3,4) with offset (10,20) becomes (13,24).
            return Points.Select(p => new PointD(p.X + offsetX, p.Y + offsetY)).ToList();
        }

        /// <summary>Every <paramref name="steps"/>-th point; relative to the points' centroid when <paramref name="centraOriented"/>.</summary>
        public List<PointD> ToPoints(bool centraOriented, int steps)
        {
            // A step of zero or less becomes 1, which keeps every point and avoids taking a
            // remainder by zero.
            steps = Math.Max(steps, 1);
            double cx = 0, cy = 0;
            // The centroid is the mean of the integer coordinates; with no points it stays (0,0),
            // so nothing is shifted.
            if (centraOriented && Points.Length > 0) { cx = Points.Average(p => p.X); cy = Points.Average(p => p.Y); }
            // Points are picked by index before the shift. Example: square (0,0),(4,0),(4,4),(0,4)
            // with centroid (2,2) and steps 2 keeps indices 0 and 2, giving (-2,-2) and (2,2).
            return Points.Where((p, i) => i % steps == 0).Select(p => new PointD(p.X - cx, p.Y - cy)).ToList();
        }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            // Drawn as a polyline through the OpenCvImage wrapper, shifted by the offset.
            OpenCvImage.Of(image).DrawPolyline(Points, color, thickness, offsetX, offsetY);
        }
    }

    /// <summary>The holes of an outline.</summary>
    public class ContourHoles
    {
        public IEnumerable<ContourPoints> HolesPoints { get; }
        /// <summary>
        /// HolesPoints is a list, so this counts its items without building anything new.
        /// </summary>
        public int Count => HolesPoints.Count();

        /// <summary>
        /// ToList runs the caller's Select once, so each hole keeps one ContourPoints object rather
        /// than a new one on every enumeration.
        /// </summary>
        internal ContourHoles(IEnumerable<ContourPoints> holes) { HolesPoints = holes.ToList(); }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            // Each hole is drawn as its own polyline.
            foreach (var hole in HolesPoints) hole.Draw(image, color, thickness, offsetX, offsetY);
        }
    }

    /// <summary>The convex hull of an outline and how many of its dents (at least a pixel deep) lie in the depth bounds it was calculated with.</summary>
    public class ConvexHull
    {
        public ContourPoints Points { get; }
        /// <summary>Number of dents (convexity defects) whose depth lies in the bounds.</summary>
        public int Count { get; }
        /// <summary>The deepest point of each counted dent.</summary>
        internal List<PointD> DefectPoints { get; }

        /// <summary>
        /// Count is fixed from the defect list here and doesn't follow later changes to it.
        /// </summary>
        internal ConvexHull(ContourPoints points, List<PointD> defectPoints) { Points = points; DefectPoints = defectPoints; Count = defectPoints.Count; }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            Points.Draw(image, color, thickness, offsetX, offsetY);
            // Each dent is drawn as a filled circle (thickness -1) with radius at least 2, so it
            // stays visible when thickness is 1.
            foreach (var point in DefectPoints)
                OpenCvImage.Of(image).DrawCircle(point.ToPoint(offsetX, offsetY), Math.Max(thickness, 2), color, -1);
        }
    }

    /// <summary>
    /// One outline found in an image. Its points are in the coordinates of that image;
    /// <see cref="BoundingBox"/> places that image in the original one.
    /// </summary>
    public interface IContour
    {
        int Id { get; set; }
        bool IsEnabled { get; set; }
        IBoundingBox BoundingBox { get; set; }
        ContourPoints Points { get; }
        /// <summary>Upright rectangle around the points.</summary>
        IBoundingBox PointsBoundingBox { get; }
        double Area { get; }
        double ContourLength { get; }
        /// <summary>
        /// Null until CalculateCircularity runs.
        /// </summary>
        double? Circularity { get; }
        ContourHoles Holes { get; }
        ConvexHull ConvexHull { get; }
        Roundness Roundness { get; }
        Linearity Linearity { get; }
        LineLength LineLength { get; }
        LineSlope LineSlope { get; }
        Polygon Polygon { get; }
        PointPair FarthestDistancePointPair { get; }
        /// <summary>The points' rectangle in the original image's coordinates.</summary>
        IBoundingBox GetOriginBoundingBox();
        /// <summary>The outline as a blob, in the original image's coordinates when <paramref name="isOrigin"/>.</summary>
        IBlob ToBlob(bool isOrigin);
        void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0);
    }

    /// <summary>
    /// Each Calculate method overwrites its own measure from Points and doesn't depend on the other
    /// measures.
    /// </summary>
    public class Contour : IContour
    {
        public int Id { get; set; }
        /// <summary>
        /// Outlines start enabled; the Check methods of ContourList only ever set this to false.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        /// <summary>
        /// Its X and Y are the offsets added by GetOriginBoundingBox and ToBlob; a null value means
        /// no offset.
        /// </summary>
        public IBoundingBox BoundingBox { get; set; } = new BoundingBox();
        public ContourPoints Points { get; }
        public IBoundingBox PointsBoundingBox { get; }
        public double Area { get; private set; }
        public double ContourLength { get; private set; }
        public double? Circularity { get; private set; }
        public ContourHoles Holes { get; }
        public ConvexHull ConvexHull { get; private set; }
        public Roundness Roundness { get; private set; }
        public Linearity Linearity { get; private set; }
        public LineLength LineLength { get; private set; }
        public LineSlope LineSlope { get; private set; }
        public Polygon Polygon { get; private set; }
        public PointPair FarthestDistancePointPair { get; private set; }

        /// <summary>
        /// A null holes sequence means the outline has no holes. Area and length are computed
        /// eagerly, so they are valid right after construction.
        /// </summary>
        internal Contour(int id, IEnumerable<Cv.Point> points, IEnumerable<IEnumerable<Cv.Point>> holes)
        {
            Id = id;
            Points = new ContourPoints(points);
            Holes = new ContourHoles((holes ?? Enumerable.Empty<IEnumerable<Cv.Point>>()).Select(hole => new ContourPoints(hole)));
            // BoundingRect gives the upright integer rectangle around the points.
            var rect = Cv.Cv2.BoundingRect(Points.Points);
            PointsBoundingBox = new BoundingBox(new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
            CalculateArea();
            CalculateLength();
        }

        /// <summary>
        /// Points, Holes and ConvexHull are shared by reference with the source, while the other
        /// measures and the rectangles are copied through their Clone methods.
        /// </summary>
        private Contour(Contour source)
        {
            Id = source.Id;
            IsEnabled = source.IsEnabled;
            // Null-conditional because the public setter allows BoundingBox to be null.
            BoundingBox = source.BoundingBox?.Clone();
            Points = source.Points;
            Holes = source.Holes;
            PointsBoundingBox = source.PointsBoundingBox.Clone();
            Area = source.Area;
            ContourLength = source.ContourLength;
            Circularity = source.Circularity;
            ConvexHull = source.ConvexHull;
            Roundness = source.Roundness?.Clone();
            Linearity = source.Linearity?.Clone();
            LineLength = source.LineLength?.Clone();
            LineSlope = source.LineSlope?.Clone();
            Polygon = source.Polygon?.Clone();
            FarthestDistancePointPair = source.FarthestDistancePointPair?.Clone();
        }

        public Contour Clone() { return new Contour(this); }

        /// <summary>Pixel area inside the outline, less its holes.</summary>
        public void CalculateArea()
        {
            // Without the oriented flag ContourArea returns an unsigned area, so the direction of
            // the outline doesn't matter. Example: a square of area 100 with a hole of area 4
            // gives 96.
            Area = Cv.Cv2.ContourArea(Points.Points) - Holes.HolesPoints.Sum(hole => Cv.Cv2.ContourArea(hole.Points));
        }

        public void CalculateLength()
        {
            // Measured as a closed curve; zero or one point gives 0.
            ContourLength = Points.Count > 1 ? Cv.Cv2.ArcLength(Points.Points, true) : 0;
        }

        /// <summary>4πA/P²: 1 for a circle, less for other shapes.</summary>
        public void CalculateCircularity()
        {
            // Measures the outer outline afresh, without subtracting holes.
            var length = Points.Count > 1 ? Cv.Cv2.ArcLength(Points.Points, true) : 0;
            // Example: a 10-pixel square has A=100 and P=40, giving 4π·100/1600 ≈ 0.785. Values
            // are capped at 1, and an empty length gives 0 rather than null.
            Circularity = length > 0 ? Math.Min(4 * Math.PI * Cv.Cv2.ContourArea(Points.Points) / (length * length), 1.0) : 0;
        }

        /// <summary>The hull and the dents in it whose depth lies between the lengths (a negative maximum is no limit).</summary>
        public void CalculateConvexHull(double minLength, double maxLength)
        {
            // Hull points are always stored; dents are looked for only when there are more than
            // three points.
            var hull = Cv.Cv2.ConvexHull(Points.Points);
            var defects = new List<PointD>();
            if (Points.Count > 3)
            {
                // ConvexityDefects takes hull indices into Points, not hull points, and needs more
                // than three of them.
                var indices = Cv.Cv2.ConvexHullIndices(Points.Points);
                if (indices.Length > 3)
                {
                    try
                    {
                        foreach (var defect in Cv.Cv2.ConvexityDefects(Points.Points, indices))
                        {
                            // OpenCV stores depth as fixed point with 8 fractional bits, so
                            // dividing by 256 gives pixels (640 → 2.5). Item2 is the index of the
                            // dent's deepest point.
                            var depth = defect.Item3 / 256.0;
                            // Dents under a pixel deep are the outline's own pixel steps.
                            if (depth >= 1.0 && ContourList.InRange(depth, minLength, maxLength))
                                defects.Add(new PointD(Points.Points[defect.Item2].X, Points.Points[defect.Item2].Y));
                        }
                    }
                    catch (Cv.OpenCVException)
                    {
                        // A self-crossing outline has no defects OpenCV can measure.
                    }
                }
            }
            // When no dent qualifies, Count is 0.
            ConvexHull = new ConvexHull(new ContourPoints(hull), defects);
        }

        /// <summary>The two points of the outline farthest apart.</summary>
        public void CalculateFarthestDistance()
        {
            // The farthest pair always lies on the hull, so only hull points are paired, which
            // costs h² checks for h hull points.
            var hull = Cv.Cv2.ConvexHull(Points.Points);
            // Needs at least one point; with a single hull point both ends are that point and the
            // distance is 0.
            Cv.Point best0 = Points.Points[0], best1 = Points.Points[0];
            double best = -1;
            for (int i = 0; i < hull.Length; i++)
                for (int j = i + 1; j < hull.Length; j++)
                {
                    // Straight-line (Euclidean) distance between two hull points.
                    var d = hull[i].DistanceTo(hull[j]);
                    if (d > best) { best = d; best0 = hull[i]; best1 = hull[j]; }
                }
            FarthestDistancePointPair = new PointPair(new PointD(best0.X, best0.Y), new PointD(best1.X, best1.Y));
        }

        /// <summary>Length along the long axis of the smallest turned rectangle around the outline.</summary>
        public void CalculateLineLength()
        {
            // MinAreaRect finds the smallest turned rectangle, and Points() returns its four
            // corners in order around it.
            var box = Cv.Cv2.MinAreaRect(Points.Points);
            var corners = box.Points();
            // Midpoints of the two short sides.
            var side01 = corners[0].DistanceTo(corners[1]);
            // Adjacent sides are compared to tell which pair is short. Example: a 10×2 box with
            // side01 = 2 joins the midpoints of sides 0–1 and 2–3, giving a length of 10.
            var side12 = corners[1].DistanceTo(corners[2]);
            Cv.Point2f a0, a1, b0, b1;
            if (side01 <= side12) { a0 = corners[0]; a1 = corners[1]; b0 = corners[2]; b1 = corners[3]; }
            else { a0 = corners[1]; a1 = corners[2]; b0 = corners[3]; b1 = corners[0]; }
            // The segment between the two short-side midpoints runs along the long axis.
            LineLength = new LineLength(new PointD((a0.X + a1.X) / 2, (a0.Y + a1.Y) / 2), new PointD((b0.X + b1.X) / 2, (b0.Y + b1.Y) / 2));
        }

        /// <summary>Slope of the line fitted to the outline, 0 to 180 degrees, drawn across the outline's extent.</summary>
        public void CalculateLineSlope()
        {
            var line = FitLine(out var point0, out var point1);
            // Atan2 gives -180 to 180 degrees; a line has no direction, so negative values fold
            // into 0–180. Example: direction (-1,-1) gives -135, which becomes 45.
            var slope = Math.Atan2(line.Vy, line.Vx) * 180.0 / Math.PI;
            if (slope < 0) slope += 180.0;
            // Only an exact 180 (direction (-1,0)) reaches this, and it becomes 0.
            if (slope >= 180.0) slope -= 180.0;
            LineSlope = new LineSlope(slope, point0, point1);
        }

        /// <summary>Fits a line and counts the share of points within <paramref name="allowableDistance"/> of it.</summary>
        public void CalculateLinearity(double allowableDistance)
        {
            var line = FitLine(out var point0, out var point1);
            // FitLine returns a unit direction, so this cross product is each point's
            // perpendicular distance from the line. Example: line through (0,0) along (1,0) and
            // point (5,3) gives 3.
            int within = Points.Points.Count(p => Math.Abs((p.X - line.X1) * line.Vy - (p.Y - line.Y1) * line.Vx) <= allowableDistance);
            // The rate is the share of points within the distance; an outline without points gets
            // 0.
            Linearity = new Linearity(new PointPair(point0, point1), allowableDistance, Points.Count == 0 ? 0 : (double)within / Points.Count);
        }

        /// <summary>Approximates the outline by a polygon of at most <paramref name="lineCount"/> sides.</summary>
        public void CalculatePolygonApproximation(int lineCount)
        {
            // The length is at least 1, so the tolerance is never zero.
            var length = Math.Max(Cv.Cv2.ArcLength(Points.Points, true), 1);
            // If no tolerance brings the corners down far enough, the last result (epsilon near
            // 0.5) is kept.
            Cv.Point[] approx = Points.Points;
            // Widen the tolerance until the polygon has no more than lineCount corners.
            for (double epsilon = 0.005; epsilon < 0.5; epsilon *= 1.2)
            {
                // Douglas–Peucker tolerance as a fraction of the perimeter, growing by 1.2 from
                // 0.5% while under 50%, which gives 26 tries.
                approx = Cv.Cv2.ApproxPolyDP(Points.Points, length * epsilon, true);
                // A lineCount below 3 is treated as 3. The first tolerance that reaches the limit
                // wins, so the polygon keeps as many corners as the limit allows.
                if (approx.Length <= Math.Max(lineCount, 3)) break;
            }
            Polygon = new Polygon(approx.Select(p => new PointD(p.X, p.Y)));
        }

        /// <summary>Largest inscribed circle (by distance transform) and smallest enclosing circle.</summary>
        public void CalculateRoundness()
        {
            Cv.Cv2.MinEnclosingCircle(Points.Points, out var center, out var radius);
            var rect = Cv.Cv2.BoundingRect(Points.Points);
            // The mask is one pixel larger on each side, so there is always background around the
            // shape and the distance transform measures the distance to the outline.
            using var mask = new Cv.Mat(rect.Height + 2, rect.Width + 2, Cv.MatType.CV_8UC1, Cv.Scalar.All(0));
            // Filled (thickness -1) and shifted into the mask by 1-rect.X, 1-rect.Y. Holes aren't
            // drawn, so the inscribed circle ignores them.
            Cv.Cv2.DrawContours(mask, new[] { Points.Points }, 0, Cv.Scalar.All(255), -1, Cv.LineTypes.Link8, null, int.MaxValue, new Cv.Point(1 - rect.X, 1 - rect.Y));
            using var distance = new Cv.Mat();
            // Each inside pixel gets its exact distance to the nearest background pixel; the
            // largest value is the radius of the biggest circle that fits.
            Cv.Cv2.DistanceTransform(mask, distance, Cv.DistanceTypes.L2, Cv.DistanceTransformMasks.Precise);
            Cv.Cv2.MinMaxLoc(distance, out _, out double maxDistance, out _, out Cv.Point maxLocation);
            // The mask location is mapped back by adding the rectangle origin and removing the
            // one-pixel border. Example: rect at (50,30) with maxLocation (6,4) gives centre
            // (55,33).
            Roundness = new Roundness(
                new Circle(new PointD(maxLocation.X + rect.X - 1, maxLocation.Y + rect.Y - 1), maxDistance),
                new Circle(new PointD(center.X, center.Y), radius));
        }

        private Cv.Line2D FitLine(out PointD point0, out PointD point1)
        {
            // L2 fitting is least squares; 0.01 is the accuracy for both the radius and the angle.
            var line = Cv.Cv2.FitLine(Points.Points.Select(p => new Cv.Point2f(p.X, p.Y)).ToArray(), Cv.DistanceTypes.L2, 0, 0.01, 0.01);
            // Ends: the extreme projections of the points on the line.
            var t = Points.Points.Select(p => (p.X - line.X1) * line.Vx + (p.Y - line.Y1) * line.Vy).ToList();
            // With no points, both ends fall on the base point.
            double t0 = t.Count > 0 ? t.Min() : 0, t1 = t.Count > 0 ? t.Max() : 0;
            point0 = new PointD(line.X1 + t0 * line.Vx, line.Y1 + t0 * line.Vy);
            point1 = new PointD(line.X1 + t1 * line.Vx, line.Y1 + t1 * line.Vy);
            return line;
        }

        /// <summary>
        /// Example: points rectangle (5,5,10,10) with BoundingBox at (100,200) gives
        /// (105,205,10,10).
        /// </summary>
        public IBoundingBox GetOriginBoundingBox()
        {
            var rect = PointsBoundingBox.Rect;
            rect.Offset(BoundingBox?.X ?? 0, BoundingBox?.Y ?? 0);
            return new BoundingBox(rect);
        }

        public IBlob ToBlob(bool isOrigin)
        {
            // Offsets apply only when isOrigin is true; otherwise the blob stays in the outline's
            // own image coordinates.
            int offsetX = isOrigin ? BoundingBox?.X ?? 0 : 0, offsetY = isOrigin ? BoundingBox?.Y ?? 0 : 0;
            var moments = Cv.Cv2.Moments(Points.Points);
            var rect = PointsBoundingBox.Rect;
            // The centroid comes from the moments (M10/M00, M01/M00). A zero-area outline such as
            // a straight line falls back to the rectangle centre, which avoids dividing by zero.
            var centroid = moments.M00 != 0
                ? new PointD(moments.M10 / moments.M00 + offsetX, moments.M01 / moments.M00 + offsetY)
                : new PointD(rect.X + rect.Width / 2.0 + offsetX, rect.Y + rect.Height / 2.0 + offsetY);
            rect.Offset(offsetX, offsetY);
            // Area is the hole-corrected area rounded to an integer, Label carries Id, and
            // Threshold is always 0.5.
            return new Blob { Rect = rect, Centroid = centroid, Area = (int)Math.Round(Area), Label = Id, Threshold = 0.5 };
        }

        public void Draw(IImage image, Color color, int thickness, int offsetX = 0, int offsetY = 0)
        {
            Points.Draw(image, color, thickness, offsetX, offsetY);
        }
    }

    /// <summary>The outlines a shape extraction works on. Check* turn off the enabled outlines whose measure falls outside (or, with isOutRange, inside) the bounds.</summary>
    public class ContourList : IDisposable
    {
        /// <summary>
        /// The Check methods disable outlines by flipping IsEnabled rather than removing them from
        /// this list.
        /// </summary>
        public List<IContour> Contours { get; } = new List<IContour>();

        public ContourList() { }

        public ContourList(IEnumerable<IContour> contours) { Contours.AddRange(contours); }

        public void Add(IContour contour) { Contours.Add(contour); }

        /// <summary>
        /// Contour items get their own copies, so checks on the clone don't change the source's
        /// IsEnabled; other IContour implementations are shared.
        /// </summary>
        public ContourList Clone()
        {
            return new ContourList(Contours.Select(contour => contour is Contour c ? c.Clone() : contour));
        }

        public int GetEnableCount() { return Contours.Count(contour => contour.IsEnabled); }

        /// <summary>
        /// By default, blobs are reported in the original image's coordinates.
        /// </summary>
        public List<IBlob> ToBlobList(bool isOrigin = true)
        {
            return Contours.Where(contour => contour.IsEnabled).Select(contour => contour.ToBlob(isOrigin)).ToList();
        }

        /// <summary>Whether min ≤ value ≤ max; a negative maximum is no upper limit.</summary>
        internal static bool InRange(double value, double min, double max)
        {
            // Example: InRange(5, 2, -1) is true and InRange(5, 2, 4) is false.
            return value >= min && (max < 0 || value <= max);
        }

        /// <summary>
        /// The Calculate methods skip IContour implementations other than Contour.
        /// </summary>
        private IEnumerable<Contour> Own => Contours.OfType<Contour>();

        public void CalculateArea() { foreach (var c in Own) c.CalculateArea(); }
        public void CalculateLength() { foreach (var c in Own) c.CalculateLength(); }
        public void CalculateCircularity() { foreach (var c in Own) c.CalculateCircularity(); }
        public void CalculateConvexHull(double minLength, double maxLength) { foreach (var c in Own) c.CalculateConvexHull(minLength, maxLength); }
        public void CalculateFarthestDistance() { foreach (var c in Own) c.CalculateFarthestDistance(); }
        public void CalculateLineLength() { foreach (var c in Own) c.CalculateLineLength(); }
        public void CalculateLineSlope() { foreach (var c in Own) c.CalculateLineSlope(); }
        public void CalculateLinearity(double allowableDistance) { foreach (var c in Own) c.CalculateLinearity(allowableDistance); }
        public void CalculatePolygonApproximation(int lineCount) { foreach (var c in Own) c.CalculatePolygonApproximation(lineCount); }
        public void CalculateRoundness() { foreach (var c in Own) c.CalculateRoundness(); }

        /// <summary>
        /// An outline is disabled when its in-range result equals isOutRange. Disabled outlines are
        /// never re-enabled, so a series of checks keeps only outlines that pass all of them.
        /// </summary>
        private void Check(Func<IContour, bool> inRange, bool isOutRange)
        {
            foreach (var contour in Contours.Where(contour => contour.IsEnabled))
                if (inRange(contour) == isOutRange) contour.IsEnabled = false;
        }

        /// <summary>
        /// The integer bounds follow InRange, so a negative maximum sets no upper limit.
        /// </summary>
        public void CheckArea(int minArea, int maxArea, bool isOutRange) { Check(c => InRange(c.Area, minArea, maxArea), isOutRange); }
        public void CheckLength(int minLength, int maxLength, bool isOutRange) { Check(c => InRange(c.ContourLength, minLength, maxLength), isOutRange); }
        /// <summary>
        /// A missing Holes object counts as zero holes.
        /// </summary>
        public void CheckHoles(int minCount, int maxCount, bool isOutRange) { Check(c => InRange(c.Holes?.Count ?? 0, minCount, maxCount), isOutRange); }
        /// <summary>
        /// A null measure makes the predicate false, so with isOutRange false that outline is
        /// turned off.
        /// </summary>
        public void CheckConvexHull(int minCount, int maxCount, bool isOutRange) { Check(c => c.ConvexHull != null && InRange(c.ConvexHull.Count, minCount, maxCount), isOutRange); }
        public void CheckCircularity(double minRate, double maxRate, bool isOutRange) { Check(c => c.Circularity.HasValue && InRange(c.Circularity.Value, minRate, maxRate), isOutRange); }
        public void CheckFarthestDistance(double minLength, double maxLength, bool isOutRange) { Check(c => c.FarthestDistancePointPair != null && InRange(c.FarthestDistancePointPair.Distance, minLength, maxLength), isOutRange); }
        public void CheckLineLength(double minLength, double maxLength, bool isOutRange) { Check(c => c.LineLength != null && InRange(c.LineLength.Length, minLength, maxLength), isOutRange); }
        public void CheckLineSlope(double minSlope, double maxSlope, bool isOutRange) { Check(c => c.LineSlope != null && InRange(c.LineSlope.Slope, minSlope, maxSlope), isOutRange); }
        public void CheckLinearity(double minRate, double maxRate, bool isOutRange) { Check(c => c.Linearity != null && InRange(c.Linearity.Rate, minRate, maxRate), isOutRange); }
        public void CheckRoundness(double minRate, double maxRate, bool isOutRange) { Check(c => c.Roundness != null && InRange(c.Roundness.Rate, minRate, maxRate), isOutRange); }

        /// <summary>Keeps polygons of exactly <paramref name="lineCount"/> sides whose every side lies between the lengths.</summary>
        public void CheckPolygonApproximation(int lineCount, double minLength, double maxLength, bool isOutRange)
        {
            // The side count must match exactly, and an outline with no sides passes the length
            // test, since All is true on an empty sequence.
            Check(c => c.Polygon != null && c.Polygon.LineCount == lineCount && c.Polygon.Distances.All(d => InRange(d, minLength, maxLength)), isOutRange);
        }

        private IEnumerable<IContour> Enabled => Contours.Where(contour => contour.IsEnabled);

        /// <summary>
        /// A negative thickness fills each outline by passing its outer points followed by its
        /// holes in one call; otherwise only the outer outline is drawn, without offset.
        /// </summary>
        public void DrawContours(IImage image, Color color, int thickness = -1)
        {
            foreach (var c in Enabled)
            {
                if (thickness < 0)
                    OpenCvImage.Of(image).FillPolygons(new[] { c.Points.Points }.Concat(c.Holes.HolesPoints.Select(h => h.Points)), color);
                else
                    c.Draw(image, color, thickness);
            }
        }

        /// <summary>
        /// Only enabled outlines are drawn, and a null measure is skipped.
        /// </summary>
        public void DrawHoles(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.Holes?.Draw(image, color, thickness); }
        public void DrawConvexHull(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.ConvexHull?.Draw(image, color, thickness); }
        public void DrawFarthestDistance(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.FarthestDistancePointPair?.DrawLine(image, color, thickness); }
        public void DrawLineLength(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.LineLength?.Draw(image, color, thickness); }
        public void DrawLineSlope(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.LineSlope?.Draw(image, color, thickness); }
        public void DrawPolygonApproximation(IImage image, Color color, int thickness) { foreach (var c in Enabled) c.Polygon?.Draw(image, color, thickness); }

        public void DrawRoundness(IImage image, Color inscribedColor, Color circumscribedColor, int thickness)
        {
            // Outlines without a Roundness result are skipped.
            foreach (var c in Enabled.Where(c => c.Roundness != null))
            {
                c.Roundness.DrawInscribedCircle(image, inscribedColor, thickness);
                c.Roundness.DrawCircumscribedCircle(image, circumscribedColor, thickness);
            }
        }

        public void DrawLinearity(IImage image, Color fitLineColor, Color borderLineColor, int thickness)
        {
            // The fitted line is drawn in one colour and both border lines in the other.
            foreach (var c in Enabled.Where(c => c.Linearity != null))
            {
                c.Linearity.DrawFitLine(image, fitLineColor, thickness);
                c.Linearity.DrawUpperLine(image, borderLineColor, thickness);
                c.Linearity.DrawLowerLine(image, borderLineColor, thickness);
            }
        }

        public void Dispose()
        {
            // Dispose only empties the list; the outlines themselves are left as they are.
            Contours.Clear();
        }
    }
}
