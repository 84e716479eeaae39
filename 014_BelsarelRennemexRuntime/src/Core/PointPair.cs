/*
 * Wraps a VI.Core point pair. It forwards Distance and Angle and creates new PointD and Blob
 * wrappers on each read.
 */
namespace Belsarel.Rennemex.Runtime.Core
{
    internal class PointPair : IPointPair
    {
        public IPointD Point0 { get { return new PointD(InnerPointPair.Point0); } }
        public IPointD Point1 { get { return new PointD(InnerPointPair.Point1); } }
        public double Distance { get { return InnerPointPair.Distance; } }
        public double Angle { get { return InnerPointPair.Angle; } }
        /// <summary>
        /// ToBlob runs on every read, and each call gives a new Blob.
        /// </summary>
        public IBlob Blob { get { return new Blob(this.InnerPointPair.ToBlob()); } }

        private VI.Core.Data.PointPair InnerPointPair { get; set; }

        public PointPair(VI.Core.Data.PointPair pointPair)
        {
            this.InnerPointPair = pointPair;
        }
    }
}
