/*
 * Carries the direction of an image switch, Next (1) or Prev (-1), fixed when the object is
 * constructed.
 */
using System;

namespace Belsarel.VI.App.Common.Components
{
    public class SwitchImageEventArgs : EventArgs
    {
        public SwitchType MoveTo { get; private set; }
        public enum SwitchType
        {
            Next = 1,
            Prev = -1
        }
        public SwitchImageEventArgs(SwitchType moveTo)
        {
            MoveTo = moveTo;
        }
    }
}
