/*
 * Orders dataset images by file name, registration ID or ROI count, ascending or descending, and
 * supplies localized labels for those three sort choices. Sort copies the input into a new list
 * and sorts only that copy, so the caller's sequence keeps its order.
 */
using Belsarel.VI.App.Common.Components;
using Belsarel.VI.App.ModelingTool.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belsarel.VI.App.ModelingTool.Models
{
    public static class SortImages
    {
        public static IEnumerable<DatasetImageAdapter> Sort(IEnumerable<DatasetImageAdapter> images, SortOrderType sortOrderType, bool descendingOrder)
        {
            if (images == null)
                return null;

            // The source is enumerated once here; an empty result is returned unchanged.
            var result = images.ToList();
            if (result == null || !result.Any())
                return result;
            
            switch (sortOrderType)
            {
                case SortOrderType.Name:
                    // Descending swaps the comparer's arguments instead of reversing afterwards;
                    // List.Sort is unstable, so equal names keep no fixed relative order.
                    if (descendingOrder)
                        result.Sort((a, b) => string.Compare(b.FileName, a.FileName, StringComparison.OrdinalIgnoreCase));
                    else
                        result.Sort((a, b) => string.Compare(a.FileName, b.FileName, StringComparison.OrdinalIgnoreCase));
                    break;
                case SortOrderType.Registration:
                    if (descendingOrder)
                        result.Sort((a, b) => b.ID - a.ID);
                    else
                        result.Sort((a, b) => a.ID - b.ID);
                    break;
                case SortOrderType.ROICount:
                    // An image with null ROIs counts as zero, so ascending puts it with empty-ROI
                    // images, ahead of one with 3 ROIs.
                    if (descendingOrder)
                        result.Sort((a, b) => (b.ROIs?.Count ?? 0) - (a.ROIs?.Count ?? 0));
                    else
                        result.Sort((a, b) => (a.ROIs?.Count ?? 0) - (b.ROIs?.Count ?? 0));
                    break;
            }

            // A sortOrderType matching no case returns the copy in input order.
            return result;
        }

        public static IReadOnlyDictionary<SortOrderType, string> GetSortOrderTypeDictionary()
        {
            var reader = new ResourceDictionaryReader(null);
            return new Dictionary<SortOrderType, string>()
            {
                [SortOrderType.Name] = reader.GetValue<string>("Lang.Sort.Name"),
                [SortOrderType.Registration] = reader.GetValue<string>("Lang.Sort.Registration"),
                [SortOrderType.ROICount] = reader.GetValue<string>("Lang.Sort.ROICount")
            };
        }
    }
}
