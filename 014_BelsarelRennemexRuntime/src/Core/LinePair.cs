/*
 * Wraps a VI.Core line pair. It exposes both point pairs and the angle, and turns the pair into a
 * blob through ToBlob on each Blob read.
 */
namespace Belsarel.Rennemex.Runtime.Core
{
    internal class LinePair : ILinePair
    {
        public IPointPair PointPair0 { get { return new PointPair(InnerLinePair.PointPair0); } }
        public IPointPair PointPair1 { get { return new PointPair(InnerLinePair.PointPair1); } }
        public double Angle { get { return InnerLinePair.Angle; } }
        /// <summary>
        /// Converted anew on each access, so the result is not cached.
        /// </summary>
        public IBlob Blob { get { return new Blob(this.InnerLinePair.ToBlob()); } }

        private VI.Core.Data.LinePair InnerLinePair { get; set; }

        public LinePair(VI.Core.Data.LinePair linePair)
        {
            this.InnerLinePair = linePair;
        }
    }
}
