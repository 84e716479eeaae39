/*
 * Maps values of the two `Belsarel.VI.Core.Data` operator enums onto the `ComparisonOperator` type
 * named unqualified in this namespace. Each supported member is matched by name, and any unmatched
 * value throws `NotSupportedException`.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.Rennemex.Runtime
{
    /// <summary>
    /// 比較演算子に関する拡張メソッドを定義するクラスです。
    /// </summary>
    internal static class ComparisonOperatorExtensions
    {
        #region メソッド (2)

        /// <summary>
        /// 比較演算子に変換します。
        /// </summary>
        /// <param name="comparisonOperator">比較演算子。</param>
        /// <returns><see cref="ComparisonOperator"/></returns>
        public static ComparisonOperator ConvertComparisonOperator(this Belsarel.VI.Core.Data.ComparisonOperator comparisonOperator)
        {
            // All six operators map one-to-one by name; a value outside these cases, such as an
            // integer cast to the enum, reaches the default branch.
            switch (comparisonOperator)
            {
                case Belsarel.VI.Core.Data.ComparisonOperator.Equal:
                    return ComparisonOperator.Equal;
                case Belsarel.VI.Core.Data.ComparisonOperator.GreaterThan:
                    return ComparisonOperator.GreaterThan;
                case Belsarel.VI.Core.Data.ComparisonOperator.GreaterThanOrEqual:
                    return ComparisonOperator.GreaterThanOrEqual;
                case Belsarel.VI.Core.Data.ComparisonOperator.LessThan:
                    return ComparisonOperator.LessThan;
                case Belsarel.VI.Core.Data.ComparisonOperator.LessThanOrEqual:
                    return ComparisonOperator.LessThanOrEqual;
                case Belsarel.VI.Core.Data.ComparisonOperator.NotEqual:
                    return ComparisonOperator.NotEqual;
                default:
                    // Throwing rather than returning a default keeps an unknown operator from
                    // silently becoming a different comparison.
                    throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// サイズ制限付き比較演算子に変換します。
        /// </summary>
        /// <param name="comparisonOperator">サイズ制限付き比較演算子。</param>
        /// <returns><see cref="ComparisonOperator"/></returns>
        public static ComparisonOperator ConvertComparisonOperator(
            this Belsarel.VI.Core.Data.ComparisonSizeLimitedOperator comparisonOperator)
        {
            // Only the four ordering comparisons are handled for the size-limited enum, so
            // equality-style results can never come from this overload.
            switch (comparisonOperator)
            {
                case Belsarel.VI.Core.Data.ComparisonSizeLimitedOperator.GreaterThan:
                    return ComparisonOperator.GreaterThan;
                case Belsarel.VI.Core.Data.ComparisonSizeLimitedOperator.GreaterThanOrEqual:
                    return ComparisonOperator.GreaterThanOrEqual;
                case Belsarel.VI.Core.Data.ComparisonSizeLimitedOperator.LessThan:
                    return ComparisonOperator.LessThan;
                case Belsarel.VI.Core.Data.ComparisonSizeLimitedOperator.LessThanOrEqual:
                    return ComparisonOperator.LessThanOrEqual;
                default:
                    // Any size-limited value other than the four listed throws here instead of
                    // being mapped.
                    throw new System.NotSupportedException();
            }
        }

        #endregion メソッド
    }
}
