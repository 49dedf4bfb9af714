/*
 * View model for the save-template dialog: the typed Name yields a cleaned FileName, an optional
 * location choice picks the shared or personal template folder, and the path properties join that
 * folder with FileName, adding ".lay" for the file path. Save or Cancel sets IsClose and raises
 * its change. Afterwards IsOk and FileName tell the caller whether to save and under what name. If
 * the dialog was built without the location option, SelectedSaveOption reads empty and every path
 * falls back to the personal folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using MapInfo.Types;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Command;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel
{
    public class SaveTemplateDialogViewModel : ViewModelBase
    {
        #region Variable

        private string _name;
        private string _fileName;
        private string _description;
        private ICommand _saveCommand;
        private bool _isClose;
        private ICommand _cancelCommand;
        private ICommand _helpCommand;
        private readonly IMapInfoPro _application;
        private readonly bool _showChooseLocationOption;
        /// <summary>
        /// Starts false and is set to true only by a Save that passes the length check.
        /// </summary>
        private bool _isOk;

        public bool IsOk
        {
            get => _isOk;
            set => _isOk = value;
        }

        #endregion

        #region Construction

        public SaveTemplateDialogViewModel(IMapInfoPro application, bool showChooseLocationOption)
        {
            _showChooseLocationOption = showChooseLocationOption;
            _application = application;
            _isOk = false;
        }

        #endregion

        #region Public Properties

        public List<string> SaveOptionList
        {
            get
            {
                // The shared location is offered only when a shared folder path is set; a new list
                // is built on each read.
                if (String.IsNullOrEmpty(LayoutTemplateFileManager.Instance.SharedTemplateFolderPath))
                {
                    return new List<string>() { Resource.TemplateGalleryMyTemplates_Label, Resource.Template_SaveOption_ExportAsZipFile };
                }

                return new List<string>() { Resource.TemplateGalleryMyTemplates_Label, Resource.TemplateGalleryShared_Label, Resource.Template_SaveOption_ExportAsZipFile };
            }
        }

        private string _selectedSaveOption;
        public string SelectedSaveOption
        {
            get
            {
                // With the chooser hidden, a stale selection is ignored and the path properties
                // use the personal folder.
                if (ChooseLocationVisible == Visibility.Visible)
                    return _selectedSaveOption;

                return string.Empty;
            }
            set => _selectedSaveOption = value;
        }

        /// <summary>
        /// Method which converts the selected saveType to TemplateType
        /// which is used for files path generation
        /// </summary>
        public TemplateFile.TemplateTypes SelectedSaveOptionType()
        {
            // Reads the field directly, so unlike the path properties it ignores whether the
            // chooser is visible; any value other than the shared label maps to MyTemplate.
            return _selectedSaveOption == Resource.TemplateGalleryShared_Label
                ? TemplateFile.TemplateTypes.Shared
                : TemplateFile.TemplateTypes.MyTemplate;
        }

        public Visibility ChooseLocationVisible
        {
            get
            {
                if (_showChooseLocationOption == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                // Removes the characters Windows forbids in file names; Name must be non-null when
                // set, since Replace is called on it.
                string filteredFileName = _name.Replace(@"\", "")
                    .Replace(@"/", "")
                    .Replace(":", "")
                    .Replace("*", "")
                    .Replace("?", "")
                    .Replace("\"", "")
                    .Replace("<", "")
                    .Replace(">", "")
                    .Replace("|", "");
                // Trimming repeats until stable because spaces and dots can alternate: ". . x"
                // becomes " . x", then "x" after the next pass.
                string replaceString = filteredFileName.Trim().Trim(new char[]{'.'});
                while (filteredFileName != replaceString)
                {
                    filteredFileName = replaceString;
                    replaceString = filteredFileName.Trim().Trim(new char[] {'.'});
                }

                // The field is written directly so FileName's setter does not notify first; both
                // changes are raised together below.
                _fileName = replaceString;
                OnPropertyChanged(nameof(Name));//When updating property pass the property name itself
                OnPropertyChanged(nameof(FileName));
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Gives a folder named after FileName inside the chosen root, with no extension.
        /// </summary>
        public string TemplateFolderPath
        {
            get
            {
                if (SelectedSaveOption == Resource.TemplateGalleryShared_Label) //Shared
                {
                    return Path.Combine(LayoutTemplateFileManager.Instance.SharedTemplateFolderPath, FileName);
                }

                return Path.Combine(LayoutTemplateFileManager.Instance.MyTemplateFolderPath, FileName);
            }
        }

        /// <summary>
        /// Same root choice as TemplateFolderPath, but the result is the file itself, e.g. "Roads"
        /// gives "&lt;root&gt;\Roads.lay".
        /// </summary>
        public string FullFilePath
        {
            get
            {
                if (SelectedSaveOption == Resource.TemplateGalleryShared_Label) //Shared
                {
                    return Path.Combine(LayoutTemplateFileManager.Instance.SharedTemplateFolderPath, _fileName + "." + "lay");
                }

                return Path.Combine(LayoutTemplateFileManager.Instance.MyTemplateFolderPath, _fileName + "." + "lay");
            }
        }

        public string FileNameWithExtension => _fileName + "." + "lay";

        public bool IsClose
        {
            get => _isClose;
            set
            {
                _isClose = value;
                OnPropertyChanged(nameof(IsClose));
            }
        }

        #endregion

        #region User Commands

        public ICommand SaveCommand
        {
            // Commands are created on first access and cached, so bindings always get the same
            // instance.
            get { return _saveCommand ?? (_saveCommand = new RelayCommand(OnSaveCommand)); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(OnCancelCommand)); }
        }

        private void OnCancelCommand(object obj)
        {
            // Clearing the name without notifying marks the result as cancelled for the caller,
            // and IsOk stays false.
            _fileName = null;
            IsClose = true;
        }

        private void OnSaveCommand(object obj)
        {
            // The limit of 71 characters applies to the typed Name, not to the filtered file name.
            // A name that is too long keeps the dialog open; no name at all closes it without a
            // FileName, which the caller treats as nothing to save.
            if (Name?.Length > 71)
            {
                // The limit is passed as the format argument, so the message shows the same number
                // the check uses.
                MessageBox.Show(string.Format(Resource.ErrorMessage_ErrorTemplateNameSize, 71), Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // IsOk is set before IsClose, so anything reacting to the close notification already
            // sees a successful result.
            _isOk = true;
            IsClose = true;
        }

        public ICommand HelpCommand
        {
            get { return _helpCommand ?? (_helpCommand = new RelayCommand(OnHelpCommand)); }
        }

        private void OnHelpCommand(object obj)
        {
            // Help needs only the host application, which is why the view model keeps a reference
            // to it.
            LayoutHelper.ShowHelp(_application);
        }
        #endregion
    }
}
