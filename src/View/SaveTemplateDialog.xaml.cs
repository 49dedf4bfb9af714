/*
 * Code-behind for the save-template dialog: it sets the title, binds to the given view model,
 * which supplies the data and commands, and enables the name box's tooltip only while the box
 * holds no visible text.
 */
using System.Windows;
using System.Windows.Controls;
using MapInfo.Types;
using MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.View
{
    /// <summary>
    /// Interaction logic for SaveTemplateDialog.xaml
    /// </summary>
    public partial class SaveTemplateDialog
    {
        public SaveTemplateDialog(IMapInfoPro application, string title, ref SaveTemplateDialogViewModel dialogViewModel)
        {
            InitializeComponent();
            Title = title;
            DataContext = dialogViewModel;

            // Runs validation on the name binding without writing to the source, so any rule on it
            // is reported as the dialog opens; skipped if no binding exists.
            TemplateNameTextBox.GetBindingExpression(TextBox.TextProperty)?.ValidateWithoutUpdate();
        }

        private void TemplateNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only text counts as empty, so "   " keeps the tooltip enabled.
            if (TemplateNameTextBox.Text.Trim().Length > 0)
            {
                ToolTipService.SetIsEnabled(TemplateNameTextBox, false);
            }
            else
            {
                ToolTipService.SetIsEnabled(TemplateNameTextBox, true);
            }
        }
    }
}
