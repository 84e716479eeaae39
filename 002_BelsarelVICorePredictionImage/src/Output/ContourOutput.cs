/*
 * Builds a serializable snapshot of one contour's measurements from an IContour. Point lists and
 * geometric results are translated by the contour bounding box's X and Y, while scalar values are
 * copied unchanged. All members except Id have private setters, so the constructor is the only
 * place in this class that fills them. Point names Belsarel.VI.Core.Data.PointD through the using
 * alias.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Belsarel.VI.Core.Data;
using Point = Belsarel.VI.Core.Data.PointD;

namespace Belsarel.VI.Core.Prediction.Image.Output
{
    /// <summary>
    /// 輪郭データを保持するクラスです。
    /// </summary>
    [Serializable]
    [DataContract]
    public class ContourOutput
    {
        //座標を格納
        private List<Point> _Points;

        /// <summary>
        /// 輪郭の座標を取得します。
        /// </summary>
        [DataMember(Name = "points")]
        public List<Point> Points
        {
            get
            {
                return this._Points;
            }
            private set
            {
                this._Points = value;
            }
        }

        /// <summary>
        /// Nullable, because the source contour's Area is taken as is and may be absent.
        /// </summary>
        private double? _Area;

        /// <summary>
        /// 面積を取得します。
        /// </summary>
        [DataMember(Name = "area")]
        public double? Area
        {
            get
            {
                return this._Area;
            }
            private set
            {
                this._Area = value;
            }
        }

        private double? _ContourLength = default;

        /// <summary>
        /// 輪郭の長さを取得します。
        /// </summary>
        [DataMember(Name = "contourLength")]
        public double? ContourLength
        {
            get
            {
                return this._ContourLength;
            }
            private set
            {
                this._ContourLength = value;
            }
        }

        private List<List<Point>> _Holes = default;

        /// <summary>
        /// 穴を取得します。
        /// </summary>
        [DataMember(Name = "holes")]
        public List<List<Point>> Holes
        {
            get
            {
                return this._Holes;
            }
            private set
            {
                this._Holes = value;
            }
        }

        private Roundness _Roundness = default;

        /// <summary>
        /// 真円度を取得します。
        /// </summary>
        [DataMember(Name = "roundness")]
        public Roundness Roundness
        {
            get
            {
                return this._Roundness;
            }
            private set
            {
                this._Roundness = value;
            }
        }

        private double? _Circularity = default;

        /// <summary>
        /// 円形度を取得します。
        /// </summary>
        [DataMember(Name = "circularity")]
        public double? Circularity
        {
            get
            {
                return this._Circularity;
            }
            private set
            {
                this._Circularity = value;
            }
        }

        private Linearity _Linearity = default;

        /// <summary>
        /// 直線度を取得します。
        /// </summary>
        [DataMember(Name = "linearity")]
        public Linearity Linearity
        {
            get
            {
                return this._Linearity;
            }
            private set
            {
                this._Linearity = value;
            }
        }

        private List<Point> _ConvexHull = default;

        /// <summary>
        /// 凸包を取得します。
        /// </summary>
        [DataMember(Name = "convexHull")]
        public List<Point> ConvexHull
        {
            get
            {
                return this._ConvexHull;
            }
            private set
            {
                this._ConvexHull = value;
            }
        }

        private LineLength _LineLength = default;

        /// <summary>
        /// 線の長さを取得します。
        /// </summary>
        [DataMember(Name = "lineLength")]
        public LineLength LineLength
        {
            get
            {
                return this._LineLength;
            }
            private set
            {
                this._LineLength = value;
            }
        }

        private Polygon _Polygon = default;

        /// <summary>
        /// 多角形を取得します。
        /// </summary>
        [DataMember(Name = "polygon")]
        public Polygon Polygon
        {
            get
            {
                return this._Polygon;
            }
            private set
            {
                this._Polygon = value;
            }
        }

        private PointPair _FarthestDistancePointPair = default;

        /// <summary>
        /// 最遠距離の点ペアを取得します。
        /// </summary>
        [DataMember(Name = "farthestDistancePointPair")]
        public PointPair FarthestDistancePointPair
        {
            get
            {
                return this._FarthestDistancePointPair;
            }
            private set
            {
                this._FarthestDistancePointPair = value;
            }
        }

        private LineSlope _LineSlope = default;

        /// <summary>
        /// 線の傾きを取得します。
        /// </summary>
        [DataMember(Name = "lineSlope")]
        public LineSlope LineSlope
        {
            get
            {
                return this._LineSlope;
            }
            private set
            {
                this._LineSlope = value;
            }
        }

        private IBlob _Blob = default;

        /// <summary>
        /// Blobを取得します。
        /// </summary>
        [DataMember(Name = "blob")]
        public IBlob Blob
        {
            get
            {
                return this._Blob;
            }
            private set
            {
                this._Blob = value;
            }
        }

        /// <summary>
        /// Initialized to true, but the constructor always overwrites it with the contour's own
        /// IsEnabled.
        /// </summary>
        private bool _IsEnabled = true;

        /// <summary>
        /// 有効かどうかを取得します。
        /// </summary>
        [DataMember(Name = "isEnabled")]
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            private set
            {
                this._IsEnabled = value;
            }
        }

        /// <summary>
        /// The only member with a public setter, so callers can renumber a contour after it is
        /// built.
        /// </summary>
        private int _Id;

        /// <summary>
        /// IDを取得または設定します。
        /// </summary>
        [DataMember(Name = "id")]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                this._Id = value;
            }
        }

        /// <summary>
        /// ContourOutput クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="contour"></param>
        public ContourOutput(IContour contour)
        {
            // Every later step reads from contour, so a null argument fails here before any field
            // is set.
            if (contour is null)
            {
                throw new ArgumentNullException(nameof(contour));
            }

            // The bounding box origin is read once and applied to every point list and shape
            // below. For example, a box at (100, 50) passes offsets 100 and 50 to each ToPoints
            // and Shift call.
            int offsetX = contour.BoundingBox.X;
            int offsetY = contour.BoundingBox.Y;

            this._IsEnabled = contour.IsEnabled;
            this._Id = contour.Id;
            // The null-conditional operator leaves Points null when the contour has no point list,
            // and the same holds for each member below.
            this._Points = contour.Points?.ToPoints(offsetX, offsetY);
            this._Area = contour.Area;
            this._ContourLength = contour.ContourLength;
            // Each hole's point list is converted with the same offsets. The result is null when
            // either Holes or HolesPoints is missing.
            this._Holes = contour.Holes?.HolesPoints?.Select((holes) => holes.ToPoints(offsetX, offsetY)).ToList();
            // Shift is called on the result of Clone rather than on the contour's own object, for
            // Roundness and for the other cloned members below.
            this._Roundness = contour.Roundness?.Clone();
            this._Roundness?.InscribedCircle.Shift(offsetX, offsetY);
            this._Roundness?.CircumscribedCircle.Shift(offsetX, offsetY);
            this._Circularity = contour.Circularity;
            this._Linearity = contour.Linearity?.Clone();
            this._Linearity?.FitLine.Shift(offsetX, offsetY);
            // Only the hull's point list is stored, not the hull object itself.
            this._ConvexHull = contour.ConvexHull?.Points?.ToPoints(offsetX, offsetY);
            this._LineLength = contour.LineLength?.Clone();
            this._LineLength?.Shift(offsetX, offsetY);
            this._Polygon = contour.Polygon?.Clone();
            this._Polygon?.Shift(offsetX, offsetY);
            this._FarthestDistancePointPair = contour.FarthestDistancePointPair?.Clone();
            this._FarthestDistancePointPair?.Shift(offsetX, offsetY);
            this._LineSlope = contour.LineSlope?.Clone();
            this._LineSlope?.Shift(offsetX, offsetY);
            // ToBlob(true) is always called, so Blob is never null. Its bounds, centroid and area
            // are copied into a new Blob without the offsets applied to the other members.
            var blob = contour.ToBlob(true);
            this._Blob = new Blob()
            {
                Rect = new Rectangle(blob.Left, blob.Top, blob.Width, blob.Height),
                Centroid = new PointD(blob.Centroid.X, blob.Centroid.Y),
                Area = blob.Area
            };
        }
    }
}
