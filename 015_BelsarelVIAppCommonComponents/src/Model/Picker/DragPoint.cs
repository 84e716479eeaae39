/*
 * Remembers where a drag began and turns later offsets into absolute points by adding them, e.g.
 * start (10,20) plus delta (5,-3) gives (15,17).
 */
using System.Windows;

namespace Belsarel.VI.App.Common.Components.Model.Picker
{
    public class DragPoint
    {
        private Point startPoint;

        public void SetDragStartPoint(Point startPoint)
        {
            this.startPoint = startPoint;
        }

        public Point GetDragPoint(Point deltaPoint)
        {
            return new Point(deltaPoint.X + this.startPoint.X, deltaPoint.Y + this.startPoint.Y);
        }
    }
}
