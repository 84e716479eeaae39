/*
 * Tracks the selected point on a 0–255 square and a drawing position offset by half of the stored
 * Size. UpdatePoint clamps incoming points to the square and filters out small jitter. A real
 * change to SelectPoint raises PropertyChanged and Update, which PickerColor uses to recompute the
 * colour.
 */
using System;

using Prism.Mvvm;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public class PickerPoint : BindableBase
    {

        #region Defines

        /// <summary>
        /// Moves shorter than this distance count as small and may be skipped.
        /// </summary>
        private const double INSIDE_APP_AREA = 10;
        /// <summary>
        /// Number of consecutive short moves that are skipped before one is accepted.
        /// </summary>
        private const uint REMOVE_COUNT_MAX = 2;

        #endregion


        #region Field

        private readonly System.Windows.Size size;
        private System.Windows.Point selectPoint;
        private System.Windows.Point drawPoint;
        private uint removeCounter;

        #endregion


        #region Event

        public event Action<PickerPoint> Update;

        #endregion


        #region Property

        public System.Windows.Size Size => this.size;

        public System.Windows.Point SelectPoint
        {
            get => this.selectPoint;
            private set
            {
                if (this.selectPoint.Equals(value))
                {
                    return;
                }

                this.SetProperty(ref this.selectPoint, value);
                this.Update?.Invoke(this);
            }
        }

        public System.Windows.Point DrawPoint
        {
            get => this.drawPoint;
            set => this.SetProperty(ref this.drawPoint, value);
        }

        #endregion


        #region Constructor

        public PickerPoint(System.Windows.Size size, System.Windows.Point point)
        {
            this.size = size;
            this.removeCounter = 0;
            this.UpdatePoint(point);
        }

        #endregion


        #region Function

        private static System.Windows.Point pointCorrect(System.Windows.Point point)
        {
            point.X = Math.Max(point.X, 0.0);
            point.Y = Math.Max(point.Y, 0.0);
            point.X = Math.Min(point.X, 255.0);
            point.Y = Math.Min(point.Y, 255.0);
            return point;
        }

        private System.Windows.Point drawPointCorrect(System.Windows.Point point)
        {
            // Subtracts half the stored size, so an element of that size placed at DrawPoint is
            // centred on SelectPoint; e.g. size 10×10 and point (50,50) give (45,45).
            return new System.Windows.Point(point.X - (this.size.Width * 0.5), point.Y - (this.size.Height * 0.5));
        }

        private double checkPointMoveLength(System.Windows.Point point)
        {
            double lengthX = this.selectPoint.X - point.X;
            double lengthY = this.selectPoint.Y - point.Y;
            return Math.Sqrt((lengthX * lengthX) + (lengthY * lengthY));
        }

        public void UpdatePoint(System.Windows.Point point)
        {
            // Distance is measured from the stored, already clamped SelectPoint to the raw point;
            // the constructor's first call compares against the default (0,0).
            double length = this.checkPointMoveLength(point);

            // Example: from (100,100), the points (103,100) and (105,100) are skipped as the
            // counter goes to 1 and then 2, and (106,100) is accepted with the counter reset; any
            // move of 10 or more resets the counter and applies at once.
            if (length < INSIDE_APP_AREA)
            {
                if (this.removeCounter >= REMOVE_COUNT_MAX)
                {
                    this.removeCounter = 0;
                }
                else
                {
                    this.removeCounter++;
                    return;
                }
            }
            else
            {
                this.removeCounter = 0;
            }

            this.SelectPoint = pointCorrect(point);
            this.DrawPoint = this.drawPointCorrect(this.selectPoint);
        }

        #endregion
    }
}
