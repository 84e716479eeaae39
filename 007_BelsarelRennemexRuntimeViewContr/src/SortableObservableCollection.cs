using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Belsarel.Rennemex.Runtime.ViewControls
{
    /// <summary>
    /// Reorders items in place with Move, so bound views get move notifications instead of a full
    /// reset.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public SortableObservableCollection(List<T> list) : base(list)
        {
        }

        public SortableObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            // Any direction value other than Ascending or Descending leaves the order unchanged.
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    ApplySort(Items.OrderBy(keySelector));
                    break;

                case ListSortDirection.Descending:
                    ApplySort(Items.OrderByDescending(keySelector));
                    break;
            }
        }

        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }

        /// <summary>
        /// Each item, taken in sorted order, is moved to its final index, so earlier positions are
        /// already settled. For example, [c,a,b] becomes [a,c,b], then [a,b,c]. The index lookups
        /// make this quadratic in the item count.
        /// </summary>
        private void ApplySort(IEnumerable<T> sortedItems)
        {
            var sortedItemsList = sortedItems.ToList();

            for (var i = 0; i < sortedItemsList.Count; i++)
            {
                var oldIndex = i;
                while (!EqualityComparer<T>.Default.Equals(this[oldIndex], sortedItemsList[i]))
                {
                    oldIndex++;
                }

                Move(oldIndex, i);
            }
        }
    }
}
