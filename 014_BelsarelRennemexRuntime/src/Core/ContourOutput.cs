/*
 * Wraps a VI.Core contour output and exposes its points and the geometry derived from them. Points
 * is converted once and cached. Every other geometry property builds a new wrapper on each read,
 * so two reads give different objects over the same data.
 */
using Belsarel.VI.Core.Data;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.Rennemex.Runtime.Core
{
    internal class ContourOutput : IContourOutput
    {
        private List<IPointD> _Points;
        public List<IPointD> Points
        {
            // Built on the first read and reused after that. Later changes to the wrapped point
            // list do not show in this cached copy.
            get { return _Points ?? (_Points = InnerContourOutput.Points.Select(point => new PointD(point) as IPointD).ToList()); }
        }

        public ILineLength LineLength
        {
            get
            {
                // A new wrapper on every call, so reference comparisons between two reads are
                // never equal.
                return new LineLength(InnerContourOutput.LineLength);
            }
        }
        public IPolygon Polygon
        {
            get { return new Polygon(InnerContourOutput.Polygon); }
        }
        public IPointPair FarthestDistancePointPair
        {
            get { return new PointPair(InnerContourOutput.FarthestDistancePointPair); }
        }
        public ILineSlope LineSlope
        {
            get { return new LineSlope(InnerContourOutput.LineSlope); }
        }
        public IBlob Blob
        {
            get { return new Blob(InnerContourOutput.Blob); }
        }

        public bool IsEnabled { get { return InnerContourOutput.IsEnabled; } }

        private VI.Core.Prediction.Image.Output.ContourOutput InnerContourOutput { get; set; }

        /// <summary>
        /// There is no null check. A null source only fails later, with a NullReferenceException on
        /// the first property read.
        /// </summary>
        public ContourOutput(VI.Core.Prediction.Image.Output.ContourOutput contourOutput)
        {
            InnerContourOutput = contourOutput;
        }
    }
}
