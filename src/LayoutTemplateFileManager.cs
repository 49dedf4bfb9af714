/*
 * Keeps three lists of layout templates: the user's own, the bundled samples and a shared
 * workgroup set, each backed by a folder of XML descriptor files. Each descriptor names a layout
 * file and a thumbnail folder that sit beside it. A lazily created single instance resolves the
 * three folders and loads every list when first used. Later calls add, save, remove, export to zip
 * or publish entries, keeping the in-memory list and the files on disk in step. A template's Type
 * selects both its list and its folder, so the type mapping methods are shared by the methods that
 * touch the lists or the disk. Errors are mostly reported to the user in message boxes rather than
 * thrown to callers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Windows;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;
using MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel;
using MapInfo.Types;
using Microsoft.Win32;
using System.Globalization;
using System.Reflection;
using System.Windows.Interop;
using MapInfo.MelsaNex.Samples.LayoutTemplate.View;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
    /// <summary>
    /// Deriving from ObservableCollection means each Add, Remove or Clear raises CollectionChanged,
    /// so views bound to these lists update without further calls.
    /// </summary>
    public class LayoutTemplateFiles : System.Collections.ObjectModel.ObservableCollection<TemplateFile> { }

    /// <summary>
    /// Built only through Instance. The lists and folder paths are set up once in the constructor
    /// and then shared by every caller.
    /// </summary>
    public class LayoutTemplateFileManager
    {
        /// <summary>
        /// The my-templates path gets a locale suffix when a locale is set, and the folder is
        /// created if absent. The sample path may be replaced by a locale folder. The shared path
        /// comes from GetSharedTemplateFolderPath and is null when no usable workgroup folder
        /// exists.
        /// </summary>
        private readonly string _myTemplatesFolderPath;
        private readonly string _sampleTemplateFolderPath;
        private readonly string _sharedTemplateFolderPath;

        /// <summary>
        /// Backing field for the lazy singleton in Instance.
        /// </summary>
        private static LayoutTemplateFileManager _instance;

        /// <summary>
        /// Initialized before the constructor body runs, so these lists exist even if loading fails
        /// and the constructor's catch handles the error.
        /// </summary>
        public LayoutTemplateFiles MyTemplateFiles { get; private set; } = new LayoutTemplateFiles();
        public LayoutTemplateFiles SampleFiles { get; private set; } = new LayoutTemplateFiles();
        public LayoutTemplateFiles SharedFiles { get; private set; } = new LayoutTemplateFiles();

        /// <summary>
        /// The order matters: paths must be resolved and folders created before LoadTemplates reads
        /// them. An exception anywhere is shown to the user, and the half-built instance is still
        /// returned by Instance.
        /// </summary>
        private LayoutTemplateFileManager()
        {
            try
            {
                // my templates and sample folder
                var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The template root sits in a "Templates" folder next to the running assembly. It
                // is created first so the subfolders below can be made inside it.
                var templateFolderPath = Path.Combine(assemblyPath, "Templates");
                if (!Directory.Exists(templateFolderPath))
                {
                    Directory.CreateDirectory(templateFolderPath);
                }

                // May show a message box or return null. A null shared path later makes
                // ReadTemplateFiles skip the shared list and PublishTemplate do nothing.
                _sharedTemplateFolderPath = GetSharedTemplateFolderPath();
                _sampleTemplateFolderPath = Path.Combine(templateFolderPath, "Samples");
                _myTemplatesFolderPath = Path.Combine(templateFolderPath, "My Templates");

                // With a non-empty locale, the user folder becomes "My Templates." followed by the
                // locale, so each locale keeps its own templates. The samples folder becomes
                // whatever LayoutHelper.GetLocaleFolderIfExist returns for the base path.
                if (LayoutHelper.MiLocale != "")
                {
                    _myTemplatesFolderPath += "." + LayoutHelper.MiLocale;
                    _sampleTemplateFolderPath = LayoutHelper.GetLocaleFolderIfExist(_sampleTemplateFolderPath);
                }

                // Only the user folder is created here. A missing samples folder is left alone and
                // simply yields an empty sample list.
                if (!Directory.Exists(_myTemplatesFolderPath))
                {
                    Directory.CreateDirectory(_myTemplatesFolderPath);
                }

                // Fills all three lists from disk and reports any unreadable descriptors in one
                // message.
                LoadTemplates();
            }
            catch (Exception ex)
            {
                // No exception escapes, so a failure here leaves empty lists and possibly null
                // paths rather than a failed Instance access.
                MessageBox.Show(ex.Message, Properties.Resource.MB_IDS_ADDIN_NAME);
            }
        }

        /// <summary>
        /// Finds the shared folder from the current user's registry key for the application
        /// version. The key must say to use a workgroup and give a workgroup path. The folder is
        /// then that path plus "LayoutTemplates". Returns null when the setting is off, the path is
        /// empty, read access is denied, or the folder cannot be created.
        /// </summary>
        private string GetSharedTemplateFolderPath()
        {
            var version = LayoutHelper.MiVersion;

            string workgroupPath = null;
            var isWorkgroupTable = false;
            string sharedTemplatePath = null;

            // OpenSubKey returns null when the key is missing, which leaves isWorkgroupTable false
            // and the method returning null. The using block closes the key handle.
            using (var reg = Registry.CurrentUser.OpenSubKey(string.Format(@"Software\MapInfo\MapInfo\Professional\{0}", version)))
            {
                if (reg != null)
                {
                    var o = reg.GetValue("UseWorkgroup");
                    if (o != null)
                        isWorkgroupTable = Convert.ToBoolean(o);

                    // WorkgroupPath is read only when UseWorkgroup converts to true, so a path set
                    // without the flag is ignored.
                    if (isWorkgroupTable)
                    {
                        o = reg.GetValue("WorkgroupPath");
                        if (o != null)
                            workgroupPath = o.ToString();
                    }
                }
            }

            if (isWorkgroupTable && !string.IsNullOrEmpty(workgroupPath))
            {
                sharedTemplatePath = Path.Combine(workgroupPath, "LayoutTemplates");
                // An existing folder must at least be readable. If it is not, the user is told and
                // the shared list stays unavailable.
                if (Directory.Exists(sharedTemplatePath))
                {
                    if (!LayoutHelper.DirectoryHasPermission(sharedTemplatePath, FileSystemRights.Read))
                    {
                        MessageBox.Show(string.Format(Properties.Resource.TemplateGalleryShared_ReadAccess_Error, sharedTemplatePath), Properties.Resource.MB_IDS_ADDIN_NAME);
                        sharedTemplatePath = null;
                    }
                }
                else
                {
                    // A missing folder is created on the spot. Any failure, such as a bad path or
                    // no rights, is swallowed and treated as having no shared folder.
                    try
                    {
                        Directory.CreateDirectory(sharedTemplatePath);
                    }
                    catch (Exception)
                    {
                        sharedTemplatePath = null;
                    }
                }
            }

            return sharedTemplatePath;
        }

        public bool IsMyTemplateAvailable => MyTemplateFiles.Any();

        public bool IsSampleTemplateAvailable => SampleFiles.Any();

        /// <summary>
        /// True only when the shared list holds at least one entry, which needs a shared folder
        /// with readable descriptors.
        /// </summary>
        public bool IsSharedTemplateAvailable => SharedFiles != null && SharedFiles.Any();

        public string MyTemplateFolderPath => _myTemplatesFolderPath;

        public string SampleTemplateFolderPath => _sampleTemplateFolderPath;

        public string SharedTemplateFolderPath => _sharedTemplateFolderPath;

        /// <summary>
        /// The first access runs the constructor, which touches the disk and may show message
        /// boxes. Later accesses reuse the same object.
        /// </summary>
        public static LayoutTemplateFileManager Instance => _instance ?? (_instance = new LayoutTemplateFileManager());

        /// <summary>
        /// Puts the template into the list matching its Type and writes its XML descriptor. An
        /// unknown type leaves everything unchanged and saves nothing.
        /// </summary>
        public void AddTemplateFile(TemplateFile templateFile)
        {
            LayoutTemplateFiles templateFiles = TemplateTypeToTemplateFiles(templateFile.Type);
            if (templateFiles == null)
            {
                return;
            }

            // remove templates with same name
            foreach (var item in templateFiles.Where(item => string.Equals(item.TemplateName, templateFile.TemplateName, StringComparison.InvariantCultureIgnoreCase)).ToList())
            {
                // ToList copies the matches first, so removing items does not change the
                // collection while it is being enumerated. Names match case-insensitively under
                // the invariant culture, so "Report" replaces "REPORT".
                templateFiles.Remove(item);
            }
            templateFiles.Add(templateFile);

            // Goes through the private overload, which derives the folder from Type and, when
            // XmlFileName is empty, builds the descriptor name from FileName.
            SaveTemplate(templateFile); // save file as well
        }

        /// <summary>
        /// Deletes the layout file, descriptor and thumbnail folder of a template in the folder for
        /// its Type, after removing it from the given list. Returns false when that folder is
        /// unknown or lacks delete rights. Returns true otherwise, including when the list does not
        /// contain the template, in which case nothing is deleted.
        /// </summary>
        public bool RemoveTemplateFile(TemplateFile templateFile, LayoutTemplateFiles templateFiles)
        {
            string templateFolderPath = TemplateTypeToFolderPath(templateFile.Type);
            
            // validate paths
            if (string.IsNullOrEmpty(templateFolderPath))
            {
                return false;
            }

            // The rights check runs before anything is changed, so a refused delete leaves both
            // the list and the disk untouched.
            if (!LayoutHelper.DirectoryHasPermission(templateFolderPath, FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.Delete))
            {
                MessageBox.Show(string.Format(Properties.Resource.TemplateGalleryShared_DeleteAccess_Error, templateFolderPath), Properties.Resource.MB_IDS_ADDIN_NAME);
                return false;
            }

            if (templateFiles.Contains(templateFile))
            {
                templateFiles.Remove(templateFile);

                // delete file and its folder
                var oldFile = Path.Combine(templateFolderPath, templateFile.FileName);
                // TemplateFolderPath is a folder relative to the template folder. It holds the
                // thumbnail files and is deleted recursively below.
                var oldThumbnail = Path.Combine(templateFolderPath, templateFile.TemplateFolderPath);
                var oldXmlFile = Path.Combine(templateFolderPath, templateFile.XmlFileName);

                // Each item is deleted only if it exists, so a template with a missing file or
                // thumbnail folder still removes cleanly.
                if (File.Exists(oldFile))
                {
                    File.Delete(oldFile);
                }
                if (File.Exists(oldXmlFile))
                {
                    File.Delete(oldXmlFile);
                }
                if (Directory.Exists(oldThumbnail))
                {
                    Directory.Delete(oldThumbnail, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Saves a JPEG snapshot of the layout window sized to the gallery tile. It returns the
        /// path relative to the template folder that the caller records as ThumbnailPath.
        /// </summary>
        public string GenerateThumbnail(string templateFolderPath, string fileName, int windowId, IMapInfoPro application)
        {
            // Both values come back as strings from the application and are parsed with the
            // invariant culture, so a decimal point is read the same under any user locale.
            var width = Convert.ToDecimal(application.EvalMapBasicCommand($"LayoutInfo({windowId},2)"), CultureInfo.InvariantCulture);
            var height = Convert.ToDecimal(application.EvalMapBasicCommand($"LayoutInfo({windowId},3)"), CultureInfo.InvariantCulture);
            var thumbnailName = fileName + ".jpg";
            var thumbnailPath = fileName + "\\" + thumbnailName;
            // The JPEG is written directly into templateFolderPath under the name fileName plus
            // ".jpg".
            var fileThumbnailPath = Path.Combine(templateFolderPath, thumbnailName);

            // Starts from the gallery tile size. The longer side of the layout keeps its tile
            // dimension, and the other side is scaled to keep the layout's aspect ratio.
            double thumbnailWidth = LayoutTemplate.GalleryItemWidth;
            var thumbnailHeight = LayoutTemplate.GalleryIconHeight;

            // Worked example: with a gallery width of 200 and a layout reported as 11 by 8.5,
            // width is greater, so the height becomes 200 × 8.5 / 11 ≈ 154.5. A square layout
            // takes the else branch and keeps the icon height.
            if (width > height)
            {
                thumbnailHeight = (thumbnailWidth * (double)height / (double)width);
            }
            else
            {
                thumbnailWidth = (thumbnailHeight * (double)width / (double)height);
            }

            //In DPI Inches
            var heightInInches = thumbnailHeight / 96;
            // The pixel sizes are divided by 96 because the save command below gives sizes in
            // inches at a resolution of 96. For example, 200 pixels becomes about 2.0833 inches.
            var widthInInches = thumbnailWidth / 96;

            // The command's second argument is false. The numbers are formatted by
            // LayoutHelper.DoubleToMbString with 4 as its second argument.
            application.RunMapBasicCommand($"Save Window {windowId} As \"{fileThumbnailPath}\" Type \"JPEG\" Width {LayoutHelper.DoubleToMbString(widthInInches, 4)} Units \"in\" Height {LayoutHelper.DoubleToMbString(heightInInches, 4)} Units \"in\" Resolution 96", false);
            return thumbnailPath;
        }

        /// <summary>
        /// Returns full paths matching the pattern, oldest creation time first. This order decides
        /// the order in which templates appear in each list.
        /// </summary>
        private static IEnumerable<string> GetFiles(string path, string searchPatterns)
        {
            var di = new DirectoryInfo(path);
            return di.EnumerateFiles(searchPatterns).OrderBy(file => file.CreationTime).Select(file => file.FullName).Distinct();
        }

        /// <summary>
        /// Replaces the given list with the templates described by the XML files in the folder.
        /// Descriptors that fail to parse or fail validation are appended, one per line, to
        /// filesNotLoaded so the caller can report them all together.
        /// </summary>
        private void ReadTemplateFiles(string templateFolderPath, TemplateFile.TemplateTypes type, ref string filesNotLoaded, LayoutTemplateFiles layoutTemplateFiles)
        {
            // A null or missing folder, or a null list, leaves the list as it was, without
            // clearing it. This is how a null shared path is skipped.
            if (string.IsNullOrEmpty(templateFolderPath) || !Directory.Exists(templateFolderPath) || layoutTemplateFiles == null)
            {
                return;
            }

            // The list is cleared only after the folder is known to exist, so a refresh always
            // rebuilds from disk rather than merging.
            layoutTemplateFiles.Clear();

            try
            {
                var templateFilePaths = GetFiles(templateFolderPath, "*.xml");
                foreach (var templateFilePath in templateFilePaths)
                {
                    try
                    {
                        var templateFile = XmlHelper.DeSerializeObject<TemplateFile>(templateFilePath);
                        // Type and XmlFileName are marked XmlIgnore, so they are never in the
                        // file. They must be set from the folder being read and the descriptor's
                        // own name.
                        templateFile.Type = type;
                        templateFile.XmlFileName = Path.GetFileName(templateFilePath);
                        // An entry is kept only when it has a template name and names a layout
                        // file that really exists in the same folder. A descriptor whose layout
                        // was deleted is reported instead of shown.
                        if (string.IsNullOrEmpty(templateFile.FileName) || !File.Exists(Path.Combine(templateFolderPath, templateFile.FileName)) ||
                            string.IsNullOrEmpty(templateFile.XmlFileName) || string.IsNullOrEmpty(templateFile.TemplateName))
                        {
                            filesNotLoaded += templateFilePath + "\n";
                        }
                        else
                        {
                            layoutTemplateFiles.Add(templateFile);
                        }
                    }
                    catch (Exception)
                    {
                        // A descriptor that fails to deserialize is reported the same way, and the
                        // loop goes on to the next file.
                        filesNotLoaded += templateFilePath + "\n";
                    }
                }
            }
            catch (Exception ex)
            {
                // Only a failure to enumerate the folder reaches here. The list may then be left
                // empty.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reloads a single list from its folder. Any bad descriptors are reported unless
        /// showErrorMessage is false, which lets callers refresh quietly. An unlisted type reads
        /// nothing and shows nothing.
        /// </summary>
        public void RefreshTemplateFilesList(TemplateFile.TemplateTypes type, bool showErrorMessage = true)
        {
            string filesNotLoaded = "";
            switch (type)
            {
                case TemplateFile.TemplateTypes.MyTemplate:
                    ReadTemplateFiles(_myTemplatesFolderPath, type, ref filesNotLoaded, MyTemplateFiles);
                    break;

                case TemplateFile.TemplateTypes.Shared:
                    ReadTemplateFiles(_sharedTemplateFolderPath, type, ref filesNotLoaded, SharedFiles);
                    break;

                case TemplateFile.TemplateTypes.Sample:
                    ReadTemplateFiles(_sampleTemplateFolderPath, type, ref filesNotLoaded, SampleFiles);
                    break;
            }

            // show message
            if (!string.IsNullOrEmpty(filesNotLoaded) && showErrorMessage)
            {
                // The newline-separated list of failed paths is placed into the localized message
                // format.
                MessageBox.Show(string.Format(Resource.ErrorMessage_ErrorLoadingTemplate, filesNotLoaded), Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Reads all three lists in a fixed order, collecting failures from each into one string,
        /// so at most one message appears at startup.
        /// </summary>
        private void LoadTemplates()
        {
            string filesNotLoaded = "";
            ReadTemplateFiles(_myTemplatesFolderPath, TemplateFile.TemplateTypes.MyTemplate, ref filesNotLoaded, MyTemplateFiles);
            ReadTemplateFiles(_sharedTemplateFolderPath, TemplateFile.TemplateTypes.Shared, ref filesNotLoaded, SharedFiles);
            ReadTemplateFiles(_sampleTemplateFolderPath, TemplateFile.TemplateTypes.Sample, ref filesNotLoaded, SampleFiles);

            // show message
            if (!string.IsNullOrEmpty(filesNotLoaded))
            {
                MessageBox.Show(string.Format(Resource.ErrorMessage_ErrorLoadingTemplate, filesNotLoaded), Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Maps a type to the list it belongs to, or null for any other value. AddTemplateFile
        /// relies on that null to do nothing.
        /// </summary>
        public LayoutTemplateFiles TemplateTypeToTemplateFiles(TemplateFile.TemplateTypes type)
        {
            if (type == TemplateFile.TemplateTypes.MyTemplate)
            {
                return MyTemplateFiles;
            }

            if (type == TemplateFile.TemplateTypes.Sample)
            {
                return SampleFiles;
            }

            if (type == TemplateFile.TemplateTypes.Shared)
            {
                return SharedFiles;
            }

            return null;
        }

        /// <summary>
        /// Same mapping for folders. It returns an empty string for an unknown type and null for
        /// Shared when no shared folder was found, and callers test both with IsNullOrEmpty.
        /// </summary>
        public string TemplateTypeToFolderPath(TemplateFile.TemplateTypes type)
        {
            string templatePath = "";
            if (type == TemplateFile.TemplateTypes.MyTemplate)
            {
                templatePath = MyTemplateFolderPath;
            }
            else if (type == TemplateFile.TemplateTypes.Sample)
            {
                templatePath = SampleTemplateFolderPath;
            }
            else if (type == TemplateFile.TemplateTypes.Shared)
            {
                templatePath = SharedTemplateFolderPath;
            }
            return templatePath;
        }

        /// <summary>
        /// Saves to the folder for the template's Type. A null template returns false before Type
        /// is read.
        /// </summary>
        private bool SaveTemplate(TemplateFile templateFile)
        {
            if (templateFile == null)
            {
                return false;
            }

            string templateFolderPath = TemplateTypeToFolderPath(templateFile.Type);

            return SaveTemplate(templateFile, templateFolderPath);
        }

        /// <summary>
        /// Writes the template's descriptor into the given folder and returns whether that worked.
        /// The layout and thumbnail files are not touched.
        /// </summary>
        public bool SaveTemplate(TemplateFile templateFile, string templateFolderPath)
        {
            try
            {
                if (templateFile == null || string.IsNullOrEmpty(templateFolderPath))
                {
                    return false;
                }

                //unique file name for xml
                if (string.IsNullOrEmpty(templateFile.XmlFileName))
                {
                    // A template without a descriptor name gets one from its layout file name with
                    // an xml extension. For example, "Report.mbx" becomes "Report.xml".
                    var xmlFileName = Path.ChangeExtension(templateFile.FileName, @"xml");
                    if (File.Exists(Path.Combine(templateFolderPath, xmlFileName)))
                    {
                        // If that name is already taken in the folder,
                        // LayoutHelper.GetUniqueFileName provides another. The result is stored on
                        // the template so later saves overwrite the same file.
                        xmlFileName = LayoutHelper.GetUniqueFileName(xmlFileName);
                    }
                    templateFile.XmlFileName = xmlFileName;
                }

                var filePath = Path.Combine(templateFolderPath, templateFile.XmlFileName);
                // Fields marked XmlIgnore are not written, so Type and the descriptor's own name
                // are rebuilt by ReadTemplateFiles on load.
                XmlHelper.SerializeObject(templateFile, filePath);
            }
            catch (Exception ex)
            {
                // Errors are shown and turned into false, so callers never see the exception.
                MessageBox.Show(string.Format(Resource.ErrorMessage_UnableToSaveTemplate, ex.Message), Resource.MB_IDS_ADDIN_NAME);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks for a template name and description and settles name clashes against templateFiles.
        /// It returns true with the ref arguments updated, or false if the user cancels or an
        /// existing template cannot be removed.
        /// </summary>
        public bool ShowSaveTemplateDialog(LayoutTemplateFiles templateFiles, string templatesFolderPath, string title, IMapInfoPro application, ref string templateName, ref string templateDescription, bool bPublish)
        {
            bool isNameAccepted = false;
            SaveTemplateDialogViewModel dialogViewModel = null;

            // keep track of the old name and description
            var oldTemplateName = templateName;
            var oldTemplateDescription = templateDescription;
            // Repeats until the name is accepted. Each pass builds a new dialog, since a closed
            // WPF window cannot be shown again.
            do
            {
                // On later passes, the dialog is seeded with what the user typed last, so a
                // rejected name stays editable rather than going back to the original.
                if (dialogViewModel != null)
                {
                    oldTemplateName = dialogViewModel.Name;
                    oldTemplateDescription = dialogViewModel.Description;
                }
                dialogViewModel = new SaveTemplateDialogViewModel(application, false) { Name = oldTemplateName, Description = oldTemplateDescription };
                var saveTemplateDialog = new SaveTemplateDialog(application, title, ref dialogViewModel);
                // Setting Owner to the application's main window handle makes the application
                // window the dialog's owner. ShowDialog then blocks until the user closes it.
                var windowInteropHelper = new WindowInteropHelper(saveTemplateDialog) { Owner = application.MainHwnd };
                saveTemplateDialog.ShowDialog();

                // check save status
                if (string.IsNullOrEmpty(dialogViewModel.FileName) || !dialogViewModel.IsOk)
                {
                    return false;
                }

                isNameAccepted = true;
                // When editing, a name left unchanged is not checked, since it would match the
                // template itself. Publishing always checks, because the target list is the shared
                // one.
                if (bPublish || dialogViewModel.Name != templateName)
                {
                    // Names are compared with case ignored, so "Report" clashes with "report".
                    var temp = templateFiles.FirstOrDefault(item => string.Compare(item.TemplateName, dialogViewModel.Name, StringComparison.OrdinalIgnoreCase) == 0);
                    if (temp != null)
                    {
                        // template already exist, ask the user to over write the template
                        if (MessageBox.Show(string.Format(Resource.SaveTemplate_TemplateAlreadyExistMessage, dialogViewModel.Name), Resource.SaveTemplate_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            // Confirming overwrite deletes the existing template's files and list
                            // entry at once, before anything new is saved. If the delete is
                            // refused, the whole save stops.
                            if (!RemoveTemplateFile(temp, templateFiles))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // Declining leaves isNameAccepted false, so the loop shows the dialog
                            // again.
                            isNameAccepted = false; // let the user specify a different name
                        }
                    }
                }
            } while (!isNameAccepted);

            // update template name and description
            templateName = dialogViewModel.Name;
            // The caller's values change only on success, so a cancel leaves the originals intact.
            templateDescription = dialogViewModel.Description;

            return true;
        }

        /// <summary>
        /// Lets the user rename or redescribe a template within its own list. On success, the
        /// descriptor is rewritten with the new values.
        /// </summary>
        public bool EditTemplateDetails(TemplateFile templateFile, LayoutTemplateFiles templateFiles, string templatesFolderPath, string title, IMapInfoPro application)
        {
            string templateName = templateFile.TemplateName;
            string templateDescription = templateFile.TemplateDescription;
            // bPublish is false, so keeping the current name does not trigger the clash check
            // against the template itself.
            if (!ShowSaveTemplateDialog(templateFiles, templatesFolderPath, title, application, ref templateName, ref templateDescription, false)) 
            {
                return false;
            }

            // The template object is changed in place, and only after the dialog succeeds.
            templateFile.TemplateName = templateName;
            templateFile.TemplateDescription = templateDescription;
            return SaveTemplate(templateFile);
        }

        /// <summary>
        /// Packs a template's layout file, descriptor and thumbnail folder into a zip chosen by the
        /// user. A staging folder beside the zip holds the copies and is deleted afterwards.
        /// </summary>
        public void ExportTemplate(TemplateFile templateFile, IMapInfoPro application)
        {
            if (templateFile == null || application == null)
            {
                return;
            }

            // Declared outside the try so the catch block can remove a partly filled staging
            // folder.
            string tempDirPath = null;
            try
            {
                var saveFileDialog = new SaveFileDialog
                {
                    InitialDirectory = @"C:\",
                    RestoreDirectory = true,
                    Filter = Resource.TemplateZipFilter,
                    FileName = templateFile.TemplateName,
                    Title = Resource.TemplateExportDialogTitle
                };

                //check chancel
                if (saveFileDialog.ShowDialog() == true)
                {
                    //check path
                    var toFilePath = saveFileDialog.FileName;
                    if (string.IsNullOrEmpty(toFilePath))
                    {
                        return;
                    }

                    //temp dir path
                    var fileDir = Path.GetFileNameWithoutExtension(toFilePath);
                    // The staging folder is named after the zip without its extension. For
                    // example, C:\out\Report.zip stages in C:\out\Report.
                    tempDirPath = Path.GetDirectoryName(toFilePath);
                    if (string.IsNullOrEmpty(tempDirPath))
                    {
                        return;
                    }
                    tempDirPath = Path.Combine(tempDirPath, fileDir);

                    // An existing folder with that name is refused rather than reused. This avoids
                    // mixing its contents into the zip and deleting it afterwards.
                    if (!Directory.Exists(tempDirPath))
                    {
                        Directory.CreateDirectory(tempDirPath);
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Resource.ErrorMessage_DirectoryAlreadyExist, tempDirPath), Resource.MB_IDS_ADDIN_NAME);
                        return;
                    }

                    //copy layout
                    var fileTemplateFolderPath = LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(templateFile.Type);
                    // The sources come from the folder for the template's own Type, so templates
                    // from any of the three lists can be exported.
                    var fromFilePath = Path.Combine(fileTemplateFolderPath, templateFile.FileName);
                    toFilePath = Path.Combine(tempDirPath, templateFile.FileName);
                    // File.Copy without overwrite is enough here because the staging folder was
                    // just created empty.
                    File.Copy(fromFilePath, toFilePath);

                    // copy xml files
                    fromFilePath = Path.Combine(fileTemplateFolderPath, templateFile.XmlFileName);
                    toFilePath = Path.Combine(tempDirPath, templateFile.XmlFileName);
                    File.Copy(fromFilePath, toFilePath);

                    //copy thumbnail
                    var fromDirectoryPath = Path.Combine(fileTemplateFolderPath, templateFile.TemplateFolderPath);
                    var toDirectoryPath = Path.Combine(tempDirPath, templateFile.TemplateFolderPath);
                    // The thumbnail folder is copied under the same relative name, so the zip
                    // keeps the same layout as a template folder.
                    LayoutHelper.DirectoryCopy(fromDirectoryPath, toDirectoryPath, true);

                    // An existing zip is deleted first because ZipFile.CreateFromDirectory throws
                    // if the destination file already exists.
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        File.Delete(saveFileDialog.FileName);
                    }

                    //zip files
                    System.IO.Compression.ZipFile.CreateFromDirectory(tempDirPath, saveFileDialog.FileName);

                    //zip clean up
                    Directory.Delete(tempDirPath, true);
                }
            }
            catch (Exception ex)
            {
                //exception clean up
                if (!string.IsNullOrEmpty(tempDirPath) && Directory.Exists(tempDirPath))
                {
                    // Any failure, including during zipping, removes the staging folder before the
                    // error is shown.
                    Directory.Delete(tempDirPath, true);
                }
                MessageBox.Show(ex.Message, Resource.MB_IDS_ADDIN_NAME);
                return;
            }
        }

        /// <summary>
        /// Copies a template from its own folder into the shared folder under a name the user
        /// confirms, then adds a Shared entry with that name. It does nothing without a shared
        /// folder, and it stops on denied write access, cancel, or a failed removal of a
        /// conflicting template.
        /// </summary>
        public void PublishTemplate(TemplateFile templateFile, IMapInfoPro application)
        {
            try
            {
                if (templateFile == null || application == null || string.IsNullOrEmpty(SharedTemplateFolderPath) || SharedFiles == null)
                {
                    return;
                }

                // The folder is looked up again by type, and the method returns early if the
                // lookup gives an empty result.
                string sharedDirectoryPath = TemplateTypeToFolderPath(TemplateFile.TemplateTypes.Shared);
                if (string.IsNullOrEmpty(sharedDirectoryPath))
                {
                    return;
                }

                // create template folder
                if (!Directory.Exists(sharedDirectoryPath))
                {
                    // The shared folder may have been removed since startup, so it is recreated
                    // before its write rights are checked by type below.
                    Directory.CreateDirectory(sharedDirectoryPath);
                }

                // check shared directory permission
                if (!LayoutHelper.DirectoryHasPermission(TemplateFile.TemplateTypes.Shared, FileSystemRights.Write))
                {
           
                    MessageBox.Show(string.Format(Resource.TemplateGalleryShared_WriteAccess_Error, TemplateTypeToFolderPath(TemplateFile.TemplateTypes.Shared)), Resource.MB_IDS_ADDIN_NAME);
                    return;
                }

                string templateName = templateFile.TemplateName;
                string templateDescription = templateFile.TemplateDescription;

                // bPublish is true, so the chosen name is always checked against the shared list.
                // A same-named shared template is removed there if the user agrees.
                if (!ShowSaveTemplateDialog(SharedFiles, SharedTemplateFolderPath, Resource.SaveDialogTitle_Publish, application, ref templateName, ref templateDescription, true))
                {
                    return;
                }

                // copy files to shared folder
                string fromDirectoryPath = TemplateTypeToFolderPath(templateFile.Type);
                // The descriptor, layout and thumbnail folder keep their original file names in
                // the shared folder. Only the display name and description may change.
                var fromXmlFilePath = Path.Combine(fromDirectoryPath, templateFile.XmlFileName);
                var fromTemplateFilePath = Path.Combine(fromDirectoryPath, templateFile.FileName);
                var fromThumbnailPath = Path.Combine(fromDirectoryPath, templateFile.TemplateFolderPath);

                var saveTemplatePath = Path.Combine(sharedDirectoryPath, templateFile.TemplateFolderPath);
                var toXmlFilePath = Path.Combine(sharedDirectoryPath, templateFile.XmlFileName);
                var toTemplateFilePath = Path.Combine(sharedDirectoryPath, templateFile.FileName);

                // Even after a name check, the file names themselves can collide with a different
                // shared template. That template is found by descriptor name, then layout name,
                // then thumbnail folder, all compared with case ignored.
                if (File.Exists(toXmlFilePath) || File.Exists(toTemplateFilePath) || Directory.Exists(saveTemplatePath))
                {
                    var temp = SharedFiles.FirstOrDefault(item => string.Compare(item.XmlFileName, templateFile.XmlFileName, StringComparison.OrdinalIgnoreCase) == 0);
                    if (temp == null)
                    {
                        temp = SharedFiles.FirstOrDefault(item => string.Compare(item.FileName, templateFile.FileName, StringComparison.OrdinalIgnoreCase) == 0);
                    }

                    if (temp == null)
                    {
                        temp = SharedFiles.FirstOrDefault(item => string.Compare(item.TemplateFolderPath, templateFile.TemplateFolderPath, StringComparison.OrdinalIgnoreCase) == 0);
                    }

                    if (temp != null)
                    {
                        //ask user to cancel
                        if (MessageBox.Show(string.Format(Resource.ErrorMessage_TemplateFilesAlreadyExist, temp.TemplateName), Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        // With OK chosen, the conflicting template's files and entry are deleted
                        // before the copy. If no list entry matched, the files on disk are simply
                        // overwritten by the copies below.
                        if (!RemoveTemplateFile(temp, SharedFiles))
                        {
                            return;
                        }
                    }
                }

                //copy file
                File.Copy(fromXmlFilePath, toXmlFilePath, true);
                // The overwrite flag is true, so leftover files with these names are replaced
                // rather than causing an error.
                File.Copy(fromTemplateFilePath, toTemplateFilePath, true);
                LayoutHelper.DirectoryCopy(fromThumbnailPath, saveTemplatePath, true);

                // The new entry has no XmlFileName. AddTemplateFile replaces any same-named shared
                // entry and saves a descriptor whose name SaveTemplate derives from FileName,
                // making it unique if a file with that name already exists.
                AddTemplateFile(new TemplateFile
                {
                    ThumbnailPath = templateFile.ThumbnailPath,
                    FileName = templateFile.FileName,
                    TemplateName = templateName,
                    TemplateDescription = templateDescription,
                    TemplateFolderPath = templateFile.TemplateFolderPath,
                    Type = TemplateFile.TemplateTypes.Shared,
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resource.MB_IDS_ADDIN_NAME);
                return;
            }
        }
    }


    /// <summary>
    /// Adds an indented line overload to StringBuilder. Its two arguments do not fit the built-in
    /// AppendLine overloads, so calls with an int and a string bind to this one.
    /// </summary>
    public static class StringBuilderExtension
    {
        /// <summary>
        /// Writes the value preceded by a number of spaces, then a line break. For example, 3 and
        /// "x" give "   x" plus a newline. Zero or a negative count adds no indent.
        /// </summary>
        public static void AppendLine(this StringBuilder stringBuilder, int spaces, string value)
        {
            var prefix = "";
            // Builds the indent one space per pass, so the cost grows with the count.
            for (int i = 0; i < spaces; i++)
            {
                prefix += " ";
            }

            stringBuilder.Append(prefix);
            stringBuilder.AppendLine(value);
        }
    }
}
