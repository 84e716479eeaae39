/*
 * Public wrapper over a VI.Core line length. It forwards Length and returns a new PointD for each
 * endpoint on every read.
 */
namespace Belsarel.Rennemex.Runtime.Core
{
    public class LineLength : ILineLength
    {
        public double Length { get { return InnerLineLength.Length; } }
        public IPointD Point0 { get { return new PointD(InnerLineLength.Point0); } }
        public IPointD Point1 { get { return new PointD(InnerLineLength.Point1); } }

        private VI.Core.Data.LineLength InnerLineLength;

        public LineLength(VI.Core.Data.LineLength lineLength)
        {
            this.InnerLineLength = lineLength;
        }
    }
}
