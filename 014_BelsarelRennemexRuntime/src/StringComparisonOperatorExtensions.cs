/*
 * Converts a VI.Core.Data.StringComparisonOperator into the unqualified StringComparisonOperator
 * as resolved in this namespace, through an extension method with one case per operator.
 */
using Belsarel.VI.Core.Data;

namespace Belsarel.Rennemex.Runtime
{
    internal static class StringComparisonOperatorExtensions
    {
        public static StringComparisonOperator ConvertComparisonOperator(this VI.Core.Data.StringComparisonOperator comparisonOperator)
        {
            // Each case maps by member name, so the result does not depend on the two enums'
            // numeric values; any value without a case, including an undefined integer cast to the
            // enum, throws NotSupportedException.
            switch (comparisonOperator)
            {
                case VI.Core.Data.StringComparisonOperator.Equal:
                    return StringComparisonOperator.Equal;
                case VI.Core.Data.StringComparisonOperator.EqualOrdinalIgnoreCase:
                    return StringComparisonOperator.EqualOrdinalIgnoreCase;
                case VI.Core.Data.StringComparisonOperator.NotEqual:
                    return StringComparisonOperator.NotEqual;
                case VI.Core.Data.StringComparisonOperator.NotEqualOrdinalIgnoreCase:
                    return StringComparisonOperator.NotEqualOrdinalIgnoreCase;
                case VI.Core.Data.StringComparisonOperator.Include:
                    return StringComparisonOperator.Include;
                case VI.Core.Data.StringComparisonOperator.IncludeOrdinalIgnoreCase:
                    return StringComparisonOperator.IncludeOrdinalIgnoreCase;
                case VI.Core.Data.StringComparisonOperator.NotInclude:
                    return StringComparisonOperator.NotInclude;
                case VI.Core.Data.StringComparisonOperator.NotIncludeOrdinalIgnoreCase:
                    return StringComparisonOperator.NotIncludeOrdinalIgnoreCase;
                case VI.Core.Data.StringComparisonOperator.RegularExpression:
                    return StringComparisonOperator.RegularExpression;
                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
