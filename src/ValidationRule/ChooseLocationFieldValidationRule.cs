using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;
using System.Globalization;
using System.Windows.Controls;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.ValidationRule
{

    /// <summary>
    /// ChooseLocationFieldValidationRule class is used for text validation on choose location field. 
    /// This will allow input as available location option ,string.empty and textbox error message.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ValidationRule" />
    public class ChooseLocationFieldValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture information.</param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value, including null, fails here, so only text is ever compared
            // against the offered locations.
            string inputText = (value as string);
            if (inputText == null)
            {
                return new ValidationResult(false, ErrorMessage);
            }
            // An empty field passes so that leaving the box untouched shows no error; a required
            // check must come from another rule.
            if (inputText == string.Empty) //mouse out or move textbox without input text, string.empty is valid
            {
                return new ValidationResult(true, null);
            }
            else 
            {
                // The comparison is exact and case-sensitive against the localized labels, so any
                // change to these resource strings changes what is accepted.
                if (inputText == Resource.TemplateGalleryMyTemplates_Label || inputText == Resource.TemplateGalleryShared_Label || inputText == Resource.Template_SaveOption_ExportAsZipFile) 
                {
                    return new ValidationResult(true, null);
                }
                else //textbox error message
                {
                    return new ValidationResult(false, ErrorMessage);
                }
            }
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
