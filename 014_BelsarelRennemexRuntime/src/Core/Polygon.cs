/*
 * Wraps a VI.Core polygon. It exposes the line count and edge distances directly and a cached
 * IPointD view of its vertices.
 */
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class Polygon : IPolygon
    {
        public int LineCount { get { return this.InnerPolygon.LineCount; } }

        private List<IPointD> _Points;
        public List<IPointD> Points
        {
            // Converted on the first read and then reused, the same way as ContourOutput.Points.
            get { return _Points ?? (_Points = InnerPolygon.Points.Select(point => new PointD(point) as IPointD).ToList()); }
        }
        /// <summary>
        /// Returned as the wrapped polygon gives it, with no caching or copying here.
        /// </summary>
        public List<double> Distances { get { return InnerPolygon.Distances; } }

        private VI.Core.Data.Polygon InnerPolygon { get; set; }

        public Polygon(VI.Core.Data.Polygon polygon)
        {
            this.InnerPolygon = polygon;
        }
    }
}
