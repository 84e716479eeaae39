using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data.OpenCv;

namespace Belsarel.VI.Core.Data
{
    /// <summary>A connected region of an image: its upright rectangle, pixel count and centroid.</summary>
    public interface IBlob
    {
        Rectangle Rect { get; }
        int Left { get; }
        int Top { get; }
        int Right { get; }
        int Bottom { get; }
        int Width { get; }
        int Height { get; }
        int Area { get; }
        /// <summary>Centre of the rectangle.</summary>
        PointD Center { get; }
        /// <summary>Mean position of the region's pixels.</summary>
        PointD Centroid { get; }
        /// <summary>Label of the region in the connected-component labelling it came from.</summary>
        int Label { get; }
        /// <summary>The threshold (fraction of full scale) the region was found with.</summary>
        double Threshold { get; }
        /// <summary>An image of the size of <paramref name="image"/> holding only this region (255) of it.</summary>
        IImage GetBlobImage(IImage image);
    }

    [Serializable]
    [DataContract]
    public class Blob : IBlob
    {
        [DataMember(Name = "rect")]
        public Rectangle Rect { get; set; }
        [DataMember(Name = "centroid")]
        public PointD Centroid { get; set; }
        [DataMember(Name = "area")]
        public int Area { get; set; }
        [DataMember(Name = "label")]
        public int Label { get; set; }
        [DataMember(Name = "threshold")]
        public double Threshold { get; set; }

        public int Left => Rect.Left;
        public int Top => Rect.Top;
        public int Right => Rect.Right;
        public int Bottom => Rect.Bottom;
        public int Width => Rect.Width;
        public int Height => Rect.Height;
        public PointD Center => new PointD(Rect.X + Rect.Width / 2.0, Rect.Y + Rect.Height / 2.0);

        public IImage GetBlobImage(IImage image)
        {
            return OpenCvImage.Of(image).CreateLabelImage(Threshold, Label);
        }

        public Blob Clone()
        {
            return new Blob { Rect = Rect, Centroid = Centroid?.Clone(), Area = Area, Label = Label, Threshold = Threshold };
        }

        internal static Blob FromPoints(IEnumerable<PointD> points)
        {
            var list = points.ToList();
            int left = (int)Math.Floor(list.Min(p => p.X)), top = (int)Math.Floor(list.Min(p => p.Y));
            int right = (int)Math.Floor(list.Max(p => p.X)) + 1, bottom = (int)Math.Floor(list.Max(p => p.Y)) + 1;
            return new Blob
            {
                Rect = new Rectangle(left, top, right - left, bottom - top),
                Centroid = new PointD(list.Average(p => p.X), list.Average(p => p.Y)),
                Area = (right - left) * (bottom - top),
            };
        }
    }

    /// <summary>A list of blobs that is filtered, resized, merged and moved in place.</summary>
    public class BlobList
    {
        public List<IBlob> Blobs { get; private set; }

        public BlobList(IEnumerable<IBlob> blobs)
        {
            Blobs = blobs?.ToList() ?? throw new ArgumentNullException(nameof(blobs));
        }

        /// <summary>Keeps the blobs whose longer side and area lie in the bounds; a maximum below 1 is no limit.</summary>
        public void Check(int minSize, int maxSize, int minArea, int maxArea)
        {
            Blobs = Blobs.Where(blob =>
            {
                var size = Math.Max(blob.Width, blob.Height);
                return size >= minSize && (maxSize < 1 || size <= maxSize)
                    && blob.Area >= minArea && (maxArea < 1 || blob.Area <= maxArea);
            }).ToList();
        }

        /// <summary>Keeps the blobs lying wholly inside <paramref name="rect"/>.</summary>
        public void CheckRect(Rectangle rect)
        {
            Blobs = Blobs.Where(blob => rect.Contains(blob.Rect)).ToList();
        }

        /// <summary>Drops the blobs left without width or height.</summary>
        public void CheckSize()
        {
            Blobs = Blobs.Where(blob => blob.Width > 0 && blob.Height > 0).ToList();
        }

        /// <summary>Gives every blob a rectangle of the given size, centred on its centroid or on its rectangle's centre.</summary>
        public void FixedSize(int width, int height, bool centerized)
        {
            Blobs = Blobs.Select(blob => Resized(blob, width, height, centerized)).ToList();
        }

        /// <summary>Scales every blob's rectangle by the rates, about its centroid or its rectangle's centre.</summary>
        public void MultiplySizeRate(float widthRate, float heightRate, bool centerized)
        {
            Blobs = Blobs.Select(blob => Resized(blob, (int)Math.Round(blob.Width * widthRate), (int)Math.Round(blob.Height * heightRate), centerized)).ToList();
        }

        /// <summary>
        /// Merges blobs that overlap by more than <paramref name="overlappingLimit"/> of the smaller
        /// one's rectangle into one blob over both rectangles, until no such pair is left.
        /// </summary>
        public void MergeBlobs(double overlappingLimit)
        {
            var blobs = Blobs.Select(ToBlob).ToList();
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < blobs.Count && !merged; i++)
                {
                    for (int j = i + 1; j < blobs.Count && !merged; j++)
                    {
                        var intersection = Rectangle.Intersect(blobs[i].Rect, blobs[j].Rect);
                        if (intersection.IsEmpty) continue;
                        var smaller = Math.Min(blobs[i].Width * blobs[i].Height, blobs[j].Width * blobs[j].Height);
                        if (smaller <= 0 || (double)intersection.Width * intersection.Height / smaller <= overlappingLimit) continue;
                        int area = blobs[i].Area + blobs[j].Area;
                        var centroid = area == 0 ? blobs[i].Centroid :
                            new PointD((blobs[i].Centroid.X * blobs[i].Area + blobs[j].Centroid.X * blobs[j].Area) / area,
                                (blobs[i].Centroid.Y * blobs[i].Area + blobs[j].Centroid.Y * blobs[j].Area) / area);
                        blobs[i] = new Blob { Rect = Rectangle.Union(blobs[i].Rect, blobs[j].Rect), Area = area, Centroid = centroid, Label = blobs[i].Label, Threshold = blobs[i].Threshold };
                        blobs.RemoveAt(j);
                        merged = true;
                    }
                }
            }
            Blobs = blobs.Cast<IBlob>().ToList();
        }

        public void Shift(int x, int y)
        {
            Blobs = Blobs.Select(blob =>
            {
                var copy = ToBlob(blob);
                copy.Rect = new Rectangle(blob.Left + x, blob.Top + y, blob.Width, blob.Height);
                copy.Centroid = new PointD(blob.Centroid.X + x, blob.Centroid.Y + y);
                return (IBlob)copy;
            }).ToList();
        }

        public IEnumerable<Rectangle> ToRectangles()
        {
            return Blobs.Select(blob => blob.Rect).ToList();
        }

        private static Blob ToBlob(IBlob blob)
        {
            return blob is Blob b ? b.Clone() : new Blob { Rect = blob.Rect, Centroid = blob.Centroid?.Clone() ?? blob.Center, Area = blob.Area, Label = blob.Label, Threshold = blob.Threshold };
        }

        private static IBlob Resized(IBlob blob, int width, int height, bool centerized)
        {
            var center = centerized && blob.Centroid != null ? blob.Centroid : blob.Center;
            var copy = ToBlob(blob);
            copy.Rect = new Rectangle((int)Math.Round(center.X - width / 2.0), (int)Math.Round(center.Y - height / 2.0), width, height);
            return copy;
        }
    }
}
