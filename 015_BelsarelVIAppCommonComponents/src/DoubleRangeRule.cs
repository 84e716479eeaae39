/*
 * Checks WPF binding input by parsing its text as a double and accepting it only inside an
 * inclusive range; null, unparsable and out-of-range input each get their own failure message.
 */
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    public class DoubleRangeRule : ValidationRule
    {
        /// <summary>
        /// 最小値
        /// </summary>
        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        /// <summary>
        /// The defaults cover the whole double range, so only the parse check matters until a bound
        /// is set.
        /// </summary>
        public DoubleRangeRule()
        {
            this.MinValue = double.MinValue;
            this.MaxValue = double.MaxValue;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null) return new ValidationResult(false, "パラメータが入力されていません");

            if (!double.TryParse(value.ToString(), out double result)) return new ValidationResult(false, "入力した値が数値ではありません");

            // Both bounds are inclusive: with MinValue 0 and MaxValue 10, "10" passes and "10.5"
            // fails.
            if (result < MinValue || MaxValue < result)
            {
                return new ValidationResult(false, "入力した値が指定した値の範囲に入っていません");
            }

            return ValidationResult.ValidResult;
        }
    }
}
