/*
 * Applies the same check as the double rule but to whole numbers: the input text must parse as an
 * int and lie between MinValue and MaxValue inclusive.
 */
using System.Windows.Controls;

namespace Belsarel.VI.App.Common.Components
{
    public class IntRangeRule: ValidationRule
    {
        /// <summary>
        /// 最小値
        /// </summary>
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        public IntRangeRule()
        {
            this.MinValue = int.MinValue;
            this.MaxValue = int.MaxValue;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (value == null) return new ValidationResult(false, "パラメータが入力されていません");

            // Text such as "1.5" or "3000000000" fails parsing, so it gets the not-a-number
            // message rather than the range message.
            if (!int.TryParse(value.ToString(), out int result)) return new ValidationResult(false, "入力した値が数値ではありません");

            if (result < MinValue || MaxValue < result)
            {
                return new ValidationResult(false, "入力した値が指定した値の範囲に入っていません");
            }

            return ValidationResult.ValidResult;
        }
    }
}
