using System;

namespace Belsarel.VI.App.ModelingTool.Models
{
    /// <summary>
    /// Type of sorter.
    /// </summary>
    public enum SortOrderType
    {
        /// <summary>
        /// Ordered by name.
        /// </summary>
        Name,

        /// <summary>
        /// Ordered by registration.
        /// </summary>
        Registration,

        /// <summary>
        /// Ordered by ROI(Region of Interest) count.
        /// </summary>
        ROICount,
    }
}
