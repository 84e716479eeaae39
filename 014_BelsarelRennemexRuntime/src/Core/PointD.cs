/*
 * Exposes a VI.Core double-precision point as IPointD by forwarding X and Y.
 */
namespace Belsarel.Rennemex.Runtime.Core
{
    internal class PointD : IPointD
    {
        public double X { get { return InnerPointD.X; } }
        public double Y { get { return InnerPointD.Y; } }

        private VI.Core.Data.PointD InnerPointD { get; set; }

        public PointD(VI.Core.Data.PointD pointD)
        {
            this.InnerPointD = pointD;
        }
    }
}
