using System.Collections;

namespace Belsarel.VI.App.ModelingTool.ViewModels
{
    /// <summary>
    /// Any() on the untyped lists of selected items that list views hand over (EF Core's internal
    /// EnumerableExtensions offered it once; the served version no longer does).
    /// </summary>
    internal static class EnumerableExtensions
    {
        public static bool Any(this IEnumerable source)
        {
            var enumerator = source.GetEnumerator();
            return enumerator.MoveNext();
        }
    }
}
