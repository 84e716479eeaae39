/*
 * Describes one connection point of a task: its ContactType, the owning TaskData, a class name and
 * an optional relative position.
 */
using System.Windows;

namespace Belsarel.VI.App.Common.Components
{
    public class ContactData
    {
        public ContactType ContactType { get; set; }

        public TaskData ParentTask { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// 始点や終点の場合は座標が相対座標になり、それ以外はnull
        /// </summary>
        public Point? RelativePoint { get; set; }
    }
}
