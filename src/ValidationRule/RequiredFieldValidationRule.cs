using System.Globalization;
using System.Windows.Controls;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.ValidationRule
{
    /// <summary>
    /// RequiredFieldValidationRule class is used for mandatory text field validation.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    public class RequiredFieldValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
             // Null, a non-string value and the empty string all fail; whitespace-only text such
             // as " " passes, because only null or zero length is rejected.
             if (string.IsNullOrEmpty(value as string))
             {
                 return new ValidationResult(false, ErrorMessage);
             }
             // A passing result carries no error content.
             return new ValidationResult(true, null);
        }
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
