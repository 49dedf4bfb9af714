using System;
using System.Windows;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;
using MapInfo.Types;
using Microsoft.Win32;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    /// <summary>
    /// Creates a new layout from a template: the template's .lay file is a workspace script that
    /// builds the whole layout, so the host runs it.
    /// </summary>
    public class LayoutCreator
    {
        private readonly IMapInfoPro _application;
        private readonly string _templateFilePath;

        /// <summary>
        /// Prepares a layout from the template file; with a null or empty path the user is asked
        /// for one.
        /// </summary>
        /// <param name="application">The host application.</param>
        /// <param name="templateFilePath">Full path of the template's .lay file, or null.</param>
        public LayoutCreator(IMapInfoPro application, string templateFilePath)
        {
            _application = application;
            _templateFilePath = templateFilePath;
        }

        /// <summary>
        /// Runs the template in the host. A cancelled file dialog ends quietly; a failure is shown
        /// to the user.
        /// </summary>
        public void CreateNewLayoutFromTemplate()
        {
            try
            {
                var templateFilePath = string.IsNullOrEmpty(_templateFilePath) ? AskForTemplateFile() : _templateFilePath;
                if (string.IsNullOrEmpty(templateFilePath))
                    return;

                _application.RunMapBasicCommand(string.Format("Run Application \"{0}\"", templateFilePath), false);
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        /// <summary>
        /// Asks for a template file, starting in My Templates.
        /// </summary>
        /// <returns>The chosen file's path, or null when cancelled.</returns>
        private static string AskForTemplateFile()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = Resource.TemplateFileDialogFilter,
                Title = Resource.OpenTemplateFileDialogTitle,
                InitialDirectory = LayoutTemplateFileManager.Instance.MyTemplateFolderPath
            };
            return openFileDialog.ShowDialog() == true ? openFileDialog.FileName : null;
        }

        /// <summary>
        /// Tells the user that the template could not be opened.
        /// </summary>
        private static void ShowError(Exception ex)
        {
            MessageBox.Show(string.Format(Resource.ErrorMessage_ErrorInOpenTemplate, ex.Message), Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
