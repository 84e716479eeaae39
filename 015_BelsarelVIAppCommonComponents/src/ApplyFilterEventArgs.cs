/*
 * Event data carrying a read-only view of filter image names, cast from the given `IList`.
 */
using System;
using System.Collections.Generic;

namespace Belsarel.VI.App.Common.Components
{
    public class ApplyFilterEventArgs : EventArgs
    {
        public IReadOnlyList<string> FilterImageNames { get; }

        public ApplyFilterEventArgs(IList<string> filterImageNames)
        {
            // A list type that does not implement `IReadOnlyList<string>` throws
            // `InvalidCastException` here; `List<string>` and arrays do implement it. A null list
            // gives a null property.
            FilterImageNames = (IReadOnlyList<string>)filterImageNames;
        }
    }
}
