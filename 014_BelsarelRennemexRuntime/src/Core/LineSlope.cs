/*
 * Public wrapper over a VI.Core line slope. It forwards Slope and wraps each endpoint in a new
 * PointD on every read.
 */
namespace Belsarel.Rennemex.Runtime.Core
{
    public class LineSlope : ILineSlope
    {
        public double Slope { get { return InnerLineSlope.Slope; } }
        public IPointD Point0 { get { return new PointD(InnerLineSlope.Point0); } }
        public IPointD Point1 { get { return new PointD(InnerLineSlope.Point1); } }

        private VI.Core.Data.LineSlope InnerLineSlope;

        public LineSlope(VI.Core.Data.LineSlope lineSlope)
        {
            this.InnerLineSlope = lineSlope;
        }
    }
}
