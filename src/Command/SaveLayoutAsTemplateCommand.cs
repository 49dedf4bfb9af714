/*
 * Turns the active MapInfo Pro layout window into a MapBasic workspace script and saves it either
 * into a template gallery folder or as a zip file. Execute runs SaveLayoutAsTemplate, which shows
 * a save dialog until a name is accepted or the user cancels. CreateLayFile then builds the script
 * in a StringBuilder, page by page and item by item, and hands each item to an Append method
 * chosen by its content type. CreateThumbnail renders a preview, and the template file manager
 * registers the result. Every value comes from MapBasic expressions evaluated through the shared
 * _application. CreateLayFile must start before any item is appended, because it sets
 * _templateFolderPath, _itemNamelist and the name counters that the image, custom frame and
 * frame-naming methods read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;
using MapInfo.MelsaNex.Samples.LayoutTemplate.View;
using MapInfo.MelsaNex.Samples.LayoutTemplate.ViewModel;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate.Command
{
   /// <summary>
   /// Implements ICommand. CanExecute checks only that an active layout window exists. Execute
   /// turns any exception from the save flow into a message box, so failures do not reach the
   /// caller.
   /// </summary>
   public class SaveLayoutAsTemplateCommand : System.Windows.Input.ICommand
    {
        #region Members
        /// <summary>
        /// Host used for every MapBasic evaluation and command in this class. The constructor sets
        /// it once and never to null, so later calls use it without checks.
        /// </summary>
        private readonly MapInfo.Types.IMapInfoPro _application;
        /// <summary>
        /// Counters for generated frame names: _mapIndex here, with _browserIndex and _legendIndex
        /// below. ResetItemsIndex sets all three to 1 at the start of each CreateLayFile, and
        /// GetNextNameString advances one of them each time it tries a name.
        /// </summary>
        private int _mapIndex;
        private int _browserIndex;
        private int _legendIndex;
        /// <summary>
        /// Folder that receives copied images and custom frame files for the file being written.
        /// CreateLayFile sets it before any item is appended, and CopyImagetoImagesFolder,
        /// GetCustomFrameFolderName and the custom frame and image appenders all build paths from
        /// it.
        /// </summary>
        private string _templateFolderPath;
        /// <summary>
        /// Names already used by items in the layout, plus every name generated so far for this
        /// file. GetNextNameString checks it, so two frames in the same file never get the same
        /// generated name.
        /// </summary>
        private HashSet<string> _itemNamelist;
        #endregion // Members

        #region Constructors
        /// <summary>
        /// Rejects a null host at construction, so no other method has to guard against a missing
        /// application.
        /// </summary>
        public SaveLayoutAsTemplateCommand(MapInfo.Types.IMapInfoPro application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }
            _application = application;
           
        }
        #endregion // Constructors
        public bool CanExecute(object parameter)
        {
         // The command is enabled only while LayoutHelper reports an active layout window. Nothing
         // else is checked here, so the save flow must still handle its own failures.
         if (LayoutHelper.GetActiveLayoutwindow(_application) == null)
            {
               return false;
            }
            return true;
        }

        public event EventHandler CanExecuteChanged;

        protected virtual void OnCanExecuteChanged()
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a null reference.
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        public void Execute(object parameter)
        {
            // Any exception thrown while saving, whether from MapBasic evaluation, dialogs or file
            // IO, is shown with the add-in name as the caption. Execute itself never throws.
            try
            {
                SaveLayoutAsTemplate();
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format(Resource.ErrorMessage_UnableToSaveTemplate, e.Message), Resource.MB_IDS_ADDIN_NAME);
            }
        }

        /// <summary>
        /// Stages the template in a temporary folder next to the chosen zip path, zips that folder
        /// and then deletes it. For example, choosing C:\Out\Roads.zip stages into C:\Out\Roads.
        /// The lay file and an asset subfolder named after the dialog's FileName are written there,
        /// and the folder is then zipped into C:\Out\Roads.zip.
        /// </summary>
        private void ExportAsZipFile(SaveTemplateDialogViewModel dialogViewModel)
        {
            // Without a file name there is nothing to name the lay file after, so the export ends
            // silently.
            if(string.IsNullOrEmpty(dialogViewModel.FileName))
            {
                return;
            }

            // Declared outside the try so the catch block can remove a partly built staging
            // folder.
            string zipFolder = null;
            try
            {
                // The dialog proposes the template's file name as the zip name. RestoreDirectory
                // puts the process working directory back after the dialog closes.
                var saveFileDialog = new SaveFileDialog
                {
                    InitialDirectory = @"C:\",
                    RestoreDirectory = true,
                    Filter = Resource.TemplateZipFilter,
                    FileName = dialogViewModel.FileName,
                    Title = Resource.TemplateExportDialogTitle
                };
               
                // ShowDialog returns a nullable bool. Only an explicit true means the user
                // confirmed a path; false or null ends the export.
                if (saveFileDialog.ShowDialog() == true)
                {
                    var selectedFileFullPath = saveFileDialog.FileName;
                    if (!string.IsNullOrEmpty(selectedFileFullPath))
                    {
                        string templateName = Path.GetFileNameWithoutExtension(selectedFileFullPath);
                        var parentFolderPath = Path.GetDirectoryName(selectedFileFullPath);

                        // A path with no parent folder leaves nowhere to stage the files, so the
                        // export stops without writing anything.
                        if (string.IsNullOrEmpty(parentFolderPath))
                        {
                            return;
                        }

                        // The staging folder takes the zip's name without its extension, so
                        // Roads.zip stages into a sibling folder named Roads.
                        zipFolder = Path.Combine(parentFolderPath, templateName);

                        // An existing folder of that name is never reused. The user is told and
                        // the export ends, so the recursive delete at the end can only remove a
                        // folder this method created.
                        if (!Directory.Exists(zipFolder))
                        {
                            Directory.CreateDirectory(zipFolder);
                        }
                        else
                        {
                            MessageBox.Show(string.Format(Resource.ErrorMessage_DirectoryAlreadyExist, zipFolder),Resource.MB_IDS_ADDIN_NAME);
                            return;
                        }
                        // The lay file and its asset folder both sit inside the staging folder, so
                        // the zip holds them side by side.
                        var layFileFullPath = Path.Combine(zipFolder, dialogViewModel.FileNameWithExtension);
                        var templateFolderPath = Path.Combine(zipFolder, dialogViewModel.FileName);
                        // CreateLayFile must run before the thumbnail. It sets _templateFolderPath
                        // and creates the asset folder that image and custom frame items copy
                        // files into.
                        CreateLayFile(layFileFullPath, templateFolderPath);

                        // Creates the thumbnail inside the asset folder and returns the relative
                        // path stored in the template record.
                        var relativeThumbnailPath = CreateThumbnail(templateFolderPath, dialogViewModel.FileName);
                        // TemplateFolderPath is taken from the dialog's TemplateFolderPath through
                        // LayoutHelper.GetDirectoryName, not from the staging folder. No Type is
                        // set here, unlike the gallery path in SaveLayoutAsTemplate.
                        TemplateFile templateFile = new TemplateFile
                        {
                            ThumbnailPath = relativeThumbnailPath,
                            FileName = dialogViewModel.FileNameWithExtension,
                            TemplateName = dialogViewModel.Name,
                            TemplateDescription = dialogViewModel.Description,
                            TemplateFolderPath = LayoutHelper.GetDirectoryName(dialogViewModel.TemplateFolderPath)
                        };
                        // The zip is created only when the manager reports the template saved into
                        // the staging folder. An existing file at the chosen path is deleted
                        // first, because ZipFile.CreateFromDirectory throws when its destination
                        // already exists.
                        if (LayoutTemplateFileManager.Instance.SaveTemplate(templateFile, zipFolder))
                        {
                            if (File.Exists(saveFileDialog.FileName))
                            {
                                File.Delete(saveFileDialog.FileName);
                            }
                            System.IO.Compression.ZipFile.CreateFromDirectory(zipFolder, saveFileDialog.FileName);
                        }
                        // The staging folder is removed whether or not the save succeeded. On
                        // success only the zip remains.
                        Directory.Delete(zipFolder, true);
                    }
                }
            }
            catch(Exception ex)
            {
                // On any failure the partly built staging folder is deleted before the full
                // exception text is shown. Because of this catch, ExportAsZipFile never throws
                // back into SaveLayoutAsTemplate.
                if (!string.IsNullOrEmpty(zipFolder) && Directory.Exists(zipFolder))
                { 
                    Directory.Delete(zipFolder, true);
                }
                MessageBox.Show(ex.ToString(),Resource.MB_IDS_ADDIN_NAME);
            }
        }

        /// <summary>
        /// Renders the preview from page 1 whatever page the user is viewing, then returns to the
        /// earlier page. For example, on page 3 of 4 it switches to page 1, generates the thumbnail
        /// and goes back to page 3. Returns null without touching the layout when either argument
        /// is empty; otherwise returns the path from GenerateThumbnail.
        /// </summary>
        private string CreateThumbnail(string templateFolderPath, string fileName)
        {
            if (string.IsNullOrEmpty(templateFolderPath) || string.IsNullOrEmpty(fileName))
            {
               return null;
            }
            // Makes sure the target folder exists before the generator writes into it.
            if (!Directory.Exists(templateFolderPath))
            {
                Directory.CreateDirectory(templateFolderPath);
            }
            // Looks up the active layout again rather than receiving the window id from
            // CreateLayFile.
            int layoutwindowId = LayoutHelper.GetActiveLayoutwindow(_application).WindowId;
            int pageNumber = LayoutHelper.GetLayoutCurrentPage(_application, layoutwindowId);
            LayoutHelper.SetCurrentPage(_application, layoutwindowId, 1);
            var relativeThumbnailPath = LayoutTemplateFileManager.Instance.GenerateThumbnail(templateFolderPath, fileName, layoutwindowId, _application);
            LayoutHelper.SetCurrentPage(_application, layoutwindowId, pageNumber);
            return relativeThumbnailPath;
        }

        /// <summary>
        /// Saves the selected layout as template.
        /// </summary>
        private void CreateLayFile(string layFileFullPath, string templateFolderPath)
        {
            // Builds the complete script in memory: template header, layout header, one block per
            // page with every item, a final switch to page 1, the printer line and the footer. It
            // then writes the script to layFileFullPath. While reading, it switches the session to
            // layout coordinates in the current units, so every position and size read matches the
            // Units text written beside it. It restores the session before the file is opened.
            if (!Directory.Exists(templateFolderPath))
            {
                Directory.CreateDirectory(templateFolderPath);
            }
            // Must be set before any item is appended. Image copies and CustomFrame_n folders are
            // created under this path.
            _templateFolderPath = templateFolderPath;
            // Every later LayoutInfo and LayoutPageItemInfo call in this method uses this id. It
            // must not change while the script is built.
            int windowId = LayoutHelper.GetActiveLayoutwindow(_application).WindowId;
                
            //save the current session information
            string restoreSessionInfo = string.Format("Set {0}", _application.EvalMapBasicCommand("SessionInfo(1)"));

            //sets the current coordinate system to that of the layout
            _application.RunMapBasicCommand(string.Format("Set CoordSys Layout {0}", GetUnitsText()), false);

            //get the total number of pages in the layout
            int numberOfPages = Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("LayoutInfo({0},11)", windowId)));
            // With one page, no page statements are written at all. With 3 pages, pages 2 and 3
            // each get an Add Designer Page line, every page gets a Set Layout Window ... Page n
            // line before its items, and Page 1 is selected again at the end.
            bool hasMultiplePages = numberOfPages > 1;

            // Nothing reaches the disk until every MapBasic read is done and the session has been
            // restored.
            var templateFile = new StringBuilder();

            // The value of preference 0,35 chooses the encoding. When it is 1, the header says
            // UTF-8 and the file is written as UTF-8; any other value uses SystemInfo(5) as the
            // charset and Encoding.Default for the file.
            int writeUnicodeData = Convert.ToInt32(_application.EvalMapBasicCommand("GetPreference(0,35)"));

            AppendTemplateHeader(templateFile, writeUnicodeData);

            AppendLayoutHeader(templateFile, windowId);
            // Existing item names are captured before the counters reset, so names generated for
            // unnamed frames skip every name already in the layout.
            _itemNamelist = LayoutHelper.GetItemNameList(_application, windowId);
            // Counters start again at 1 for each file written, so names in this file do not depend
            // on earlier saves.
            ResetItemsIndex();

            // Pages are numbered from 1 up to and including numberOfPages. A count of 0 writes no
            // page blocks, only the header, printer line and footer.
            for (int pageIndex = 1; pageIndex <= numberOfPages; pageIndex++)
            {
                //Add another page
                if (pageIndex > 1)
                {
                    // The page is added before its Set Page line and its items, so the following
                    // statements have a page to select and draw on.
                    templateFile.AppendLine(2, "Add Designer Page Window FrontWindow()");
                }

                //Set the front page to the current page when the template is applied
                if (hasMultiplePages)
                {
                    templateFile.AppendLine(2, "Set Layout Window FrontWindow() Page " + pageIndex);
                }

                //Get the total number of items in the current page
                int numberOfItems = Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0}, {1}, -1, 22)", windowId, pageIndex)));

                //Append each item in the current layout page
                for (int count = 1; count <= numberOfItems; count++ )
                {
                    // Item ids run from 1 to the count reported for this page. AppendLayoutItem
                    // reads each item's type itself and writes nothing for types it does not
                    // handle.
                    AppendLayoutItem(templateFile, count, windowId, pageIndex);
                }
            }
            if(hasMultiplePages)
            { 
                // Leaves page 1 in front once the template has been applied, matching the
                // single-page case where no page is ever switched.
                templateFile.AppendLine(2, "Set Layout Window FrontWindow() Page 1");
            }
            // The layout footer is only the printer settings line; the template footer that
            // follows closes the variables opened by the layout header.
            AppendLayoutFooter(templateFile, windowId);

            AppendTemplateFooter(templateFile);

            //restore the current session information
            _application.RunMapBasicCommand(restoreSessionInfo, false);

            //save the template file as layout
            using (FileStream templateStream = new FileStream(layFileFullPath, FileMode.Create))
            {
                // FileMode.Create truncates an existing file. The encoding must match the Charset
                // header written earlier. Encoding.UTF8 also writes a byte order mark at the start
                // of the file.
                using (StreamWriter templateWriter = new StreamWriter(templateStream, writeUnicodeData==1?Encoding.UTF8:Encoding.Default))
                {
                    templateWriter.Write(templateFile.ToString());
                }
            }
        }
   
        /// <summary>
        /// Shows the save dialog until the user cancels, chooses zip export, or gives a name that
        /// is either new in the chosen gallery or confirmed for overwrite. It then writes the lay
        /// file and thumbnail and registers the template. Every early return leaves no new file in
        /// the gallery.
        /// </summary>
        private void SaveLayoutAsTemplate()
        {
            bool isNameAccepted = false;
            // Clears any folder left from an earlier run. CreateLayFile sets it again before
            // anything reads it.
            _templateFolderPath = null;
            bool bOverwrite = false;
            SaveTemplateDialogViewModel dialogViewModel = null;
            string name = "";
            string description = "";
            string selectionSaveOption = null;
            do
            {
                // On a repeat pass, the answers from the previous dialog are copied into the new
                // view model, so the user does not retype them after declining an overwrite.
                if(dialogViewModel!=null)
                {
                    name = dialogViewModel.Name;
                    description = dialogViewModel.Description;
                    selectionSaveOption = dialogViewModel.SelectedSaveOption;
                }
                // A fresh view model is built on each pass. It is passed to the dialog by ref, so
                // the dialog can swap the instance, and dialogViewModel is read only after
                // ShowDialog returns.
                dialogViewModel = new SaveTemplateDialogViewModel(_application, true)
                {
                    Name = name,
                    Description = description,
                    SelectedSaveOption = selectionSaveOption
                };
                var saveTemplateDialog = new SaveTemplateDialog(_application, Resource.SaveTemplate_Title, ref dialogViewModel);
                WindowInteropHelper winInterop = new WindowInteropHelper(saveTemplateDialog);
                winInterop.Owner = _application.MainHwnd; //this keeps the dialog modal 
                saveTemplateDialog.ShowDialog();

                // Cancel, or OK with an empty file name, ends the command without writing
                // anything.
                if(string.IsNullOrEmpty(dialogViewModel.FileName) || !dialogViewModel.IsOk)
                {
                    return;
                }
                // Zip export is detected by comparing the selected option with the resource text.
                // It skips the gallery permission and duplicate-name checks entirely.
                if(dialogViewModel.SelectedSaveOption == Resource.Template_SaveOption_ExportAsZipFile)
                {
                    ExportAsZipFile(dialogViewModel);
                    return;
                }
                // Write access to the gallery folder for the chosen type is checked before
                // anything is written. Without it, the user is shown that folder's path and
                // nothing changes.
                if(!LayoutHelper.DirectoryHasPermission(dialogViewModel.SelectedSaveOptionType(), FileSystemRights.Write))
                {
                    MessageBox.Show(string.Format(Resource.TemplateGalleryShared_WriteAccess_Error, LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(dialogViewModel.SelectedSaveOptionType())), Resource.MB_IDS_ADDIN_NAME);
                    return;
                }
                var templateFiles = LayoutTemplateFileManager.Instance.TemplateTypeToTemplateFiles(dialogViewModel.SelectedSaveOptionType());

                // A null list gives nothing to compare names against, so the command ends.
                if (templateFiles == null)
                {
                    return;
                }
                // Template names are compared ignoring case, so Roads and ROADS count as the same
                // template.
                if (templateFiles.Any(item => string.Compare(item.TemplateName, dialogViewModel.Name, StringComparison.OrdinalIgnoreCase)==0))
                {
                    // Answering No leaves isNameAccepted false, so the loop shows the dialog again
                    // with the same name, description and save option filled in.
                    if (MessageBox.Show(string.Format(Resource.SaveTemplate_TemplateAlreadyExistMessage, dialogViewModel.Name), Resource.SaveTemplate_Title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                     // Finds the same case-insensitive match that Any just found, so templateFile
                     // is not null here.
                     var templateFile =   templateFiles.FirstOrDefault(item => string.Compare(item.TemplateName, dialogViewModel.Name, StringComparison.OrdinalIgnoreCase) == 0);
                      
                        // If the old template cannot be removed the command stops, so no second
                        // entry with the same name is registered.
                        if (!LayoutTemplateFileManager.Instance.RemoveTemplateFile(templateFile, templateFiles))
                        {
                            return;
                        }
                        // bOverwrite lets the new lay file take the removed template's file name.
                        // Without it, the existing-file check below would rename the new file.
                        bOverwrite = true;
                        isNameAccepted = true;
                    }
                }
                else
                {
                    isNameAccepted = true;
                }

            } while (!isNameAccepted);

            // When a lay file with this name already exists and this is not a confirmed overwrite,
            // GetUniqueFileName supplies another file name so the existing file is kept.
            if (File.Exists(dialogViewModel.FullFilePath) && !bOverwrite)
            {
                dialogViewModel.FileName = LayoutHelper.GetUniqueFileName(dialogViewModel.FileName);

            }
            // The lay file must come first. CreateLayFile sets _templateFolderPath and creates the
            // folder that the thumbnail step writes into.
            CreateLayFile(dialogViewModel.FullFilePath, dialogViewModel.TemplateFolderPath);
        
            var relativeThumbnailPath = CreateThumbnail(dialogViewModel.TemplateFolderPath, dialogViewModel.FileName);
            // Registration comes last, after both the lay file and the thumbnail exist. Type
            // records which gallery the template belongs to.
            LayoutTemplateFileManager.Instance.AddTemplateFile(new TemplateFile
            {
                ThumbnailPath = relativeThumbnailPath,
                FileName = dialogViewModel.FileNameWithExtension,
                TemplateName = dialogViewModel.Name,
                TemplateDescription = dialogViewModel.Description,
                TemplateFolderPath = LayoutHelper.GetDirectoryName(dialogViewModel.TemplateFolderPath),
                Type = dialogViewModel.SelectedSaveOptionType()
            });
        }

        /// <summary>
        /// Resets the item indices. This must be re-initialised after for every file processed.
        /// </summary>
        private void ResetItemsIndex()
        {
            // Starting at 1 means the first unnamed frame of each type tries name 1 first, for
            // example <Map>-1, and moves on only if that name is taken.
            _mapIndex = 1;
            _browserIndex = 1;
            _legendIndex = 1;
        }

        /// <summary>
        /// Adds the template header.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        private void AppendTemplateHeader(StringBuilder templateFile, int writeUnicodeData)
        {
            // The three header lines mark the text as a workspace. The Charset line must agree
            // with the encoding CreateLayFile uses for the file: UTF-8 when writeUnicodeData is 1,
            // otherwise whatever SystemInfo(5) returns.
            templateFile.AppendLine("!Workspace");
            templateFile.AppendLine(string.Format("!Version {0}", Resource.Template_ApplicationVersion));
            templateFile.AppendLine(string.Format("!Charset {0}", writeUnicodeData==1?"UTF-8": _application.EvalMapBasicCommand("SystemInfo(5)")));
        }

        /// <summary>
        /// Appends the layout header.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        private void AppendLayoutHeader(StringBuilder templateFile, int layoutWindowId)
        {
            // Opens the Layout Designer statement with the source page width and height in current
            // units. It then declares uniqueLayoutWin and restoreCoordSysString, saves the
            // applying session's coordinate system and switches to layout units.
            // AppendTemplateFooter runs and undims these variables, so the two methods must be
            // changed together.
            templateFile.AppendLine("Layout Designer");
            templateFile.AppendLine(2, "Width " + _application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 2)", layoutWindowId)) + " " + GetUnitsText());
            templateFile.AppendLine(2, "Height " + _application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 3)", layoutWindowId)) + " " + GetUnitsText());
            templateFile.AppendLine(2, "Dim uniqueLayoutWin As Integer");
            templateFile.AppendLine(2, "uniqueLayoutWin = FrontWindow()");
            templateFile.AppendLine(2, "Dim restoreCoordSysString As String");
            templateFile.AppendLine(2, "restoreCoordSysString = \"Set \" + SessionInfo(1)");
            templateFile.AppendLine(2, "Set CoordSys Layout " + GetUnitsText());
            // Zoom and centre come from LayoutInfo attributes 8, 9 and 10 of the source window, so
            // the applied template opens at the same view.
            templateFile.AppendLine(2, "Set Layout Window uniqueLayoutWin Zoom " + _application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 8)", layoutWindowId)) + " Center(" + _application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 9)", layoutWindowId)) + " , " + _application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 10)", layoutWindowId)) + ")");
        }

        /// <summary>
        /// Appends the layout footer.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="windowId">The window id.</param>
        private void AppendLayoutFooter(StringBuilder templateFile, int windowId)
        {
            // Adds only the printer settings line, built from the source window.
            AppendPageInformation(templateFile, windowId);
        }

        /// <summary>
        /// Appends the template footer.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        private void AppendTemplateFooter(StringBuilder templateFile)
        {
            // Runs the coordinate system string saved in the layout header, then releases both
            // variables declared there. Renaming either variable in AppendLayoutHeader requires
            // the same change here.
            templateFile.AppendLine("Run Command restoreCoordSysString");
            templateFile.AppendLine("Undim restoreCoordSysString");
            templateFile.AppendLine("UnDim uniqueLayoutWin");
        }

        /// <summary>
        /// Appends the page information.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="windowId">The window id.</param>
        private void AppendPageInformation(StringBuilder templateFile, int windowId)
        {
            // Builds one Set Window FrontWindow() Printer statement. Each clause is added only
            // when its window attribute is not empty. Orientation starts as Portrait: an empty
            // attribute 22, a 1, or any value other than 2 keeps Portrait, and 2 gives Landscape.
            var orientation = 1;
            const string defaultOrientation = "Portrait";
            var orientationName = defaultOrientation;
            var orientationInfo = LayoutHelper.GetWindowInfo(_application, windowId, 22);
            if (!string.IsNullOrEmpty(orientationInfo))
            {
                orientation = Convert.ToInt32(orientationInfo);
                if (orientation == 1)
                {
                    orientationName = defaultOrientation;
                }
                else if (orientation == 2)
                {
                    orientationName = "Landscape";
                }
            }
            // Attributes 24, 21, 23, 25 to 28 and 52 are used for the paper size, printer name,
            // copies, the four margins and the resolution, each written into the clause of that
            // name.
            var papersize = LayoutHelper.GetWindowInfo(_application, windowId, 24);
            var name = LayoutHelper.GetWindowInfo(_application, windowId, 21);
            var copy = LayoutHelper.GetWindowInfo(_application, windowId, 23);
            var left = LayoutHelper.GetWindowInfo(_application, windowId, 25);
            var right = LayoutHelper.GetWindowInfo(_application, windowId, 26);
            var top = LayoutHelper.GetWindowInfo(_application, windowId, 27);
            var bottom = LayoutHelper.GetWindowInfo(_application, windowId, 28);
            var resolution = LayoutHelper.GetWindowInfo(_application, windowId, 52);


            var printer = "Set Window FrontWindow() Printer";
            if (!string.IsNullOrEmpty(name))
            {
                printer += string.Format(" Name \"{0}\"", name);
            }
            // orientationName is always either Portrait or Landscape here, so the Orientation
            // clause is always written.
            if (!string.IsNullOrEmpty(orientationName))
            {
                printer += string.Format(" Orientation {0}", orientationName);
            }
            if (!string.IsNullOrEmpty(copy))
            {
                printer += string.Format(" Copies {0}", copy);
            }
            if (!string.IsNullOrEmpty(papersize))
            {
                printer += string.Format(" Papersize {0}", papersize);
            }

            if (!string.IsNullOrEmpty(resolution))
            {
                printer += string.Format(" Resolution {0}", resolution);
            }
            // The Margins clause is left out only when all four margins are exactly "0". For
            // example, margins 0, 0, 0.5 and 0 are all written, followed by the current Units
            // text.
            if (!IsMarginsZero(left, right, top, bottom))
            {
                printer += string.Format(" Margins Left {0} Right {1} Top {2} Bottom {3} {4}", left, right, top, bottom, GetUnitsText());
            }
            templateFile.AppendLine(printer);
        }
        /// <summary>
        /// This returns true only when all four margins read exactly "0". In that case the whole
        /// Margins clause is left out of the printer line. Empty margins do not count as zero.
        /// </summary>
        private bool IsMarginsZero(string leftMargin, string rightMargin, string topMargin, string bottomMargin)
        {
            // The comparison is on the text, so values such as "0.0" do not count as zero and the
            // Margins clause is kept.
            if ((!string.IsNullOrEmpty(leftMargin) && leftMargin == "0")
               && (!string.IsNullOrEmpty(rightMargin) && rightMargin == "0")
               && (!string.IsNullOrEmpty(topMargin) && topMargin == "0")
               && (!string.IsNullOrEmpty(bottomMargin) && bottomMargin == "0"))

            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Appends the layout item.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItem(StringBuilder templateFile, int itemId, int layoutWindowId, int pageIndex)
        {
            // Attribute 11 gives the item's content type as an integer, which is cast to
            // LayoutContentType. Each handled type appends its own block. None, or any value not
            // listed, writes nothing for the item.
            var layoutItemType = (LayoutContentType)Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},11)", layoutWindowId, pageIndex, itemId)));

            switch (layoutItemType)
            {
                case LayoutContentType.None: 
                    break;
                case LayoutContentType.EmptyFrame: 
                     AppendLayoutItemEmpty(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Mapper:
                    AppendLayoutItemMapper(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Browser:
                    AppendLayoutItemBrowser(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Legend:
                    AppendLayoutItemLegends(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Text:
                    AppendLayoutItemText(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Shape:
                    AppendLayoutItemShape(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.Image:
                    AppendLayoutItemImage(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
                case LayoutContentType.CustomFrame:
                    AppendLayoutItemCustomFrame(templateFile, layoutWindowId, itemId, pageIndex);
                    break;
            }
        }

        /// <summary>
        /// Returns the bare file name of the first file in the folder whose extension matches,
        /// ignoring case, or an empty string if none matches. The extension argument includes its
        /// leading dot. With several matches, the order returned by Directory.GetFiles decides
        /// which one is used.
        /// </summary>
        private string GetfileName(string folder, string extension)
        {
            var files = Directory.GetFiles(folder);
            foreach (var file in files)
            {
                var fileExt = Path.GetExtension(file);
                if(fileExt!=null && string.Equals(fileExt, extension, StringComparison.OrdinalIgnoreCase))
                {
                    return Path.GetFileName(file);
                }
            }
            return "";
        }
        /// <summary>
        /// Copies the image into an Images subfolder of _templateFolderPath, replacing a file of
        /// the same name, and returns the new full path. Any exception, such as a missing source
        /// file, gives null, and AppendLayoutItemImage then writes nothing for that item.
        /// </summary>
        private string CopyImagetoImagesFolder(string imageFilePath)
        {
            try
            { 
                var folderPath = Path.Combine(_templateFolderPath, "Images");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                var imageFileName = Path.GetFileName(imageFilePath);
                if (imageFileName != null)
                {
                    var newImageFile = Path.Combine(Path.Combine(_templateFolderPath, "Images"), imageFileName);
                    File.Copy(imageFilePath, newImageFile, true);
                    return newImageFile;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Tries CustomFrame_1, CustomFrame_2 and so on under _templateFolderPath and returns the
        /// first path that does not exist yet. For example, with CustomFrame_1 and CustomFrame_2
        /// present it returns ...\CustomFrame_3. It does not create the folder.
        /// </summary>
        private string GetCustomFrameFolderName()
        {
            var index = 1;
            string newFolderPath;
            bool exists;
            do
            {
                newFolderPath = _templateFolderPath;
                newFolderPath += string.Format("\\CustomFrame_{0}", index++);
                exists = Directory.Exists(newFolderPath);
            }while (exists);
            return newFolderPath;
        }
        /// <summary>
        /// Asks the host to save the frame's files into a fresh CustomFrame_n folder. Only when the
        /// reply is "T" and both a .mlcf and an .xps file appear in that folder does it write the
        /// Add Custom Frame block that points at them. Any other reply leaves the created folder
        /// empty and writes no script for the item.
        /// </summary>
        private void AppendLayoutItemCustomFrame(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            var customFrameFolderPath = GetCustomFrameFolderName();
            if(!Directory.Exists(customFrameFolderPath))
            {
                Directory.CreateDirectory(customFrameFolderPath);
            }
            // The folder path is placed between double quotes inside the MapBasic call that saves
            // the files.
            var filesSaved = _application.EvalMapBasicCommand(string.Format("SaveLayoutItemCustomFrameFiles({0},{1}, {2},\"{3}\" ) ", layoutWindowId, pageIndex, itemId, customFrameFolderPath));
            if (filesSaved == null)
                return;

            if (filesSaved == "T")
            {
                var generatedLayoutCustomFrameFilePath = GetfileName(customFrameFolderPath, ".mlcf");
                var generatedLayoutCustomFrameViewFilePath = GetfileName(customFrameFolderPath, ".xps");
                if (!string.IsNullOrEmpty(generatedLayoutCustomFrameFilePath) && !string.IsNullOrEmpty(generatedLayoutCustomFrameViewFilePath))
                {
                    // Position, width and height are written in the current units, each followed
                    // by the same Units text.
                    templateFile.AppendLine(string.Format("Add Custom Frame Position ({0}, {1}) {2}", GetLayoutItemPositionX(layoutWindowId, itemId, pageIndex), GetLayoutItemPositionY(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                    templateFile.AppendLine(string.Format("Width {0} {1}", GetLayoutItemWidth(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                    templateFile.AppendLine(string.Format("Height {0} {1}", GetLayoutItemHeight(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                    // Pen and brush lines are written only when the brush text differs from that
                    // exact string. When they are equal, neither pen nor brush is written.
                    if (GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex) != "Brush (1, 0, 16777215)")
                    {
                        templateFile.AppendLine(GetLayoutItemPenString(layoutWindowId, itemId, pageIndex));
                        templateFile.AppendLine(GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));
                    }
                    templateFile.AppendLine(GetLayoutItemPriorityString(layoutWindowId, itemId, pageIndex));
                    templateFile.AppendLine(GetLayoutItemNameText(layoutWindowId, itemId, pageIndex));
                    // Attribute 19 is the file the frame loads from. Only its file name, without
                    // folder, goes into the From File clause.
                    var fileToLoadPath = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0}, {1}, {2}, 19)", layoutWindowId, pageIndex, itemId));
                    if(!string.IsNullOrEmpty(fileToLoadPath))
                    {
                        templateFile.AppendLine(string.Format("From File \"{0}\"", Path.GetFileName(fileToLoadPath)));
                    }

                    // The using and view paths are not the absolute paths where the files were
                    // saved. Each is rebuilt from LayoutHelper.GetDirectoryName of the template
                    // folder, a backslash, the custom frame folder name and the generated file
                    // name.
                    var customFrameFolderName = LayoutHelper.GetDirectoryName(customFrameFolderPath);
                    var templateFolder = LayoutHelper.GetDirectoryName(_templateFolderPath)+ "\\"+ customFrameFolderName;
                    if(!string.IsNullOrEmpty(generatedLayoutCustomFrameFilePath))
                    {
                        generatedLayoutCustomFrameFilePath = Path.Combine(templateFolder, generatedLayoutCustomFrameFilePath);
                        templateFile.AppendLine(string.Format("using \"{0}\"", generatedLayoutCustomFrameFilePath));
                    }
                    if(!string.IsNullOrEmpty(generatedLayoutCustomFrameViewFilePath))
                    {
                        generatedLayoutCustomFrameViewFilePath = Path.Combine(templateFolder, generatedLayoutCustomFrameViewFilePath);
                        templateFile.AppendLine(string.Format("view \"{0}\"", generatedLayoutCustomFrameViewFilePath));
                    }
                }
            }
        }
        /// <summary>
        /// Appends the layout item text.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItemText(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // Reads the text item's object (attribute 13) through ObjectInfo: 4 for spacing and 3
            // for the text itself, plus item attribute 18 for the angle. It writes a Create Text
            // statement in which each optional clause appears only when it differs from the
            // default tested below.
            string characterSpacing = _application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),4)", layoutWindowId, pageIndex, itemId));
            string textAngle = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},18)", layoutWindowId, pageIndex, itemId));
            string textJustify = GetLayoutItemTextJustify(layoutWindowId, itemId, pageIndex);
            string penString = GetLayoutItemPenString(layoutWindowId, itemId, pageIndex);
            string brushString = GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex);
            string priorityString = GetLayoutItemPriorityString(layoutWindowId, itemId, pageIndex);
            string text = _application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),3)", layoutWindowId, pageIndex, itemId));

            templateFile.AppendLine("Create Text");
            templateFile.AppendLine(2, "Into Window FrontWindow()");
            // The text goes through LayoutHelper.ConvertTextForTemplate before it is placed
            // between quotes.
            templateFile.AppendLine(2, string.Format("\"{0}\"", LayoutHelper.ConvertTextForTemplate(text)));
            templateFile.AppendLine(2, GetLayoutItemShapePosition(layoutWindowId, itemId, pageIndex));
            templateFile.AppendLine(2, GetLayoutItemFontText(layoutWindowId, itemId, pageIndex));

            // Spacing, from ObjectInfo attribute 4, is left out when it is "1". Angle, from item
            // attribute 18, is left out when it is "0".
            if (!string.Equals(characterSpacing, "1", StringComparison.InvariantCultureIgnoreCase))
            {
                templateFile.AppendLine(2, string.Format("Spacing {0}", characterSpacing));
            }

            // Left justification and an empty result are both omitted, so only Center and Right
            // add a justify line.
            if (!string.IsNullOrEmpty(textJustify) && !string.Equals(textJustify, "justify Left"))
            {
                templateFile.AppendLine(2, textJustify);
            }

            if (!string.Equals(textAngle, "0", StringComparison.InvariantCultureIgnoreCase))
            {
                templateFile.AppendLine(2, string.Format("Angle {0}", textAngle));
            }

            // Pen and brush are written together on one line when either one differs from its
            // exact default string. When both equal their defaults, neither is written.
            if (brushString != "Brush (1, 0, 16777215)" || penString != "Pen (1, 2, 0)")
            {
                templateFile.AppendLine(2, string.Format("{0} {1}", penString, brushString));
            }

            // Priority and name always share the last line. With no name, the line is just the
            // priority followed by a space.
            templateFile.AppendLine(2, string.Format("{0} {1}", priorityString, GetLayoutItemNameText(layoutWindowId, itemId, pageIndex)));
        }

        /// <summary>
        /// Gets the meta data map basic string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private string GetMetadataMapBasicString(int layoutWindowId, int pageIndex, int itemId, string key)
        {
            // Builds a SetKey "key" To "value" fragment with a trailing space from the frame's
            // metadata. For example, key ContentType with value Image gives SetKey "ContentType"
            // To "Image". An empty or null value gives an empty string, which callers test to
            // leave out the Metadata clause.
            string value = LayoutHelper.GetFrameMetadataValue(_application,layoutWindowId, pageIndex, itemId, key);
            if(!string.IsNullOrEmpty(value))
            { 
                return string.Format("{0} \"{1}\" {2} \"{3}\" ", "SetKey", key, "To", value);
            }
            return "";
        }

        /// <summary>
        /// Gets the name of the layout item.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemName(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 14 is the item's name as the host reports it, which can be empty or a
            // default name.
            return _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},14)", layoutWindowId, pageIndex, itemId)).ToString();
        }
        /// <summary>
        /// Gets the name of the layout item.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemNameText(int layoutWindowId, int itemId, int pageIndex)
        {
            // Returns Name "x" for a non-empty name, and an empty string otherwise, so callers can
            // test the result before writing a line.
            string name = GetLayoutItemName(layoutWindowId, itemId, pageIndex);
            if (!string.IsNullOrEmpty(name))
            {
                return string.Format("Name \"{0}\"", name);
            }
            return "";
        }


        /// <summary>
        /// Gets the layout item font text.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemFontText(int layoutWindowId, int itemId, int pageIndex)
        {
            // ObjectInfo attribute 2 returns the font clause text, which is written unchanged as
            // its own line.
            return _application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),2)", layoutWindowId, pageIndex, itemId));
        }

        /// <summary>
        /// Appends the layout item shape.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The current layout window id.</param>
        /// <param name="itemId">The current item id.</param>
        /// <param name="pageIndex">Index of the current page.</param>
        private void AppendLayoutItemShape(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // The type code from ObjectInfo attribute 1 picks the Create statement. Text objects
            // and unlisted types return at once without writing anything. Handled shapes fall
            // through to the shared pen, priority and name lines after the switch.
            var shapeType = (ObjectType)Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),1)", layoutWindowId, pageIndex, itemId)));
            switch (shapeType)
            {
                case ObjectType.Ellipse:
                    templateFile.AppendLine("Create Ellipse " + GetLayoutItemShapePosition(layoutWindowId, itemId, pageIndex));
                    templateFile.AppendLine(2, GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));
                    break;
                case ObjectType.Line:
                    templateFile.AppendLine("Create Line " + GetLayoutItemShapePosition(layoutWindowId, itemId, pageIndex));
                    break;
                case ObjectType.Pline:
                    // Writes the node count, then one (x,y) line for each node of section 1. Each
                    // coordinate goes through DoubleToMbString with precision argument 4.
                    int nodeCount = Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2},13),20)", layoutWindowId, pageIndex, itemId)));
                    templateFile.AppendLine(string.Format("Create Pline {0}", nodeCount));
                    for (int count = 1; count <= nodeCount; count++)
                    {
                        var x = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("ObjectNodeX(LayoutPageItemInfo({0}, {1}, {2},13),1,{3})", layoutWindowId, pageIndex, itemId, count)),
                            4);
                        var y = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("ObjectNodeY(LayoutPageItemInfo({0}, {1}, {2},13),1,{3})", layoutWindowId, pageIndex, itemId, count)),
                            4);
                        templateFile.AppendLine(2, string.Format("({0},{1})", x, y));
                    }
                    break;
                case ObjectType.Point:
                    // A point is written from its left-top position and the symbol clause from
                    // ObjectInfo 2. It gets no pen line after the switch.
                    templateFile.AppendLine(string.Format("Create Point {0}", GetLayoutItemShapeLeftTopPosition(layoutWindowId, itemId, pageIndex)));
                    templateFile.AppendLine(2, _application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),2)", layoutWindowId, pageIndex, itemId)));
                    break;
                case ObjectType.Rectangle:
                    templateFile.AppendLine("Create Rect " + GetLayoutItemShapePosition(layoutWindowId, itemId, pageIndex));
                    templateFile.AppendLine(2, GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));
                    break;
                case ObjectType.RoundRect:
                    // The rounding from ObjectGeography 5 is made positive with Math.Abs and
                    // written with precision argument 3. For example, -0.25 is written from 0.25.
                    var rounding = Math.Abs(LayoutHelper.StringToDouble(_application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0}, {1}, {2}, 13), 5)", layoutWindowId, pageIndex, itemId))));
                    templateFile.AppendLine("Create Roundrect " + GetLayoutItemShapePosition(layoutWindowId, itemId, pageIndex) + string.Format(" {0}", LayoutHelper.DoubleToMbString(rounding, 3)));
                    templateFile.AppendLine(2, GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));
                    break;
                case ObjectType.Region:
                    // Writes the polygon count from ObjectInfo 21, then the node count from
                    // ObjectInfo 20 on its own line. The loop reads node indexes 1 up to that
                    // count from polygon 1.
                    int polygonCount = Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),21)", layoutWindowId, pageIndex, itemId)));
                    templateFile.AppendLine(string.Format("Create Region {0}", polygonCount));
                    nodeCount = Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2},13),20)", layoutWindowId, pageIndex, itemId)));
                    templateFile.AppendLine(2, nodeCount.ToString());
                    for (int count = 1; count <= nodeCount; count++)
                    {
                        var x = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("ObjectNodeX(LayoutPageItemInfo({0}, {1}, {2},13),1,{3})", layoutWindowId, pageIndex, itemId, count)),
                            4);
                        var y = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("ObjectNodeY(LayoutPageItemInfo({0}, {1}, {2},13),1,{3})", layoutWindowId, pageIndex, itemId, count)),
                            4);
                        templateFile.AppendLine(2, string.Format("({0},{1})", x, y));
                    }
                    templateFile.AppendLine(GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));

                    // The centroid is written as a Center clause after the brush line, using the
                    // same coordinate precision as the nodes.
                    var centerX = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("CentroidX(LayoutPageItemInfo({0}, {1}, {2},13))", layoutWindowId, pageIndex, itemId)), 4);
                    var centerY = LayoutHelper.DoubleToMbString(_application.EvalMapBasicCommand(string.Format("CentroidY(LayoutPageItemInfo({0}, {1}, {2},13))", layoutWindowId, pageIndex, itemId)), 4);
                    templateFile.AppendLine(String.Format("Center ({0},{1})",
                                                           centerX,
                                                           centerY));
                    break;
                case ObjectType.Text:
                    return; // return, don't do any of follow default actions
                default:
                    return;
            }
            // Every handled shape except Point gets a pen line. The priority follows for all of
            // them, and the name only when one is set.
            if (shapeType != ObjectType.Point)
            {
                templateFile.AppendLine(2, GetLayoutItemPenString(layoutWindowId, itemId, pageIndex));
            }
            templateFile.AppendLine(2, GetLayoutItemPriorityString(layoutWindowId, itemId, pageIndex));
            string itemName = GetLayoutItemNameText(layoutWindowId, itemId, pageIndex);
            if (!string.IsNullOrEmpty(itemName))
            {
                templateFile.AppendLine(2, itemName);
            }
        }

        /// <summary>
        /// Appends the layout item image.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="itemId">The item id.</param>
        private void AppendLayoutItemImage(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 12 is the source image path. The overload below copies the file and writes
            // the frame.
            string imageFilePath = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},12)", layoutWindowId, pageIndex, itemId));
            AppendLayoutItemImage(templateFile, layoutWindowId, itemId, imageFilePath, pageIndex);
        }
        private void AppendLayoutItemImage(StringBuilder templateFile, int layoutWindowId, int itemId, string imageFilePath, int pageIndex)
        {
            // Nothing is written if the copy fails, so an image whose file cannot be copied is
            // left out of the template.
            var imagePath = CopyImagetoImagesFolder(imageFilePath);
            if(!string.IsNullOrEmpty(imagePath))
            { 
                templateFile.AppendLine(string.Format("Add Image Frame Position ({0}, {1}) {2}", GetLayoutItemPositionX(layoutWindowId, itemId, pageIndex), GetLayoutItemPositionY(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                templateFile.AppendLine(string.Format("Width {0} {1}", GetLayoutItemWidth(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                templateFile.AppendLine(string.Format("Height {0} {1}", GetLayoutItemHeight(layoutWindowId, itemId, pageIndex), GetUnitsText()));
                // Same rule as for custom frames: pen and brush lines appear only when the brush
                // differs from that exact string.
                if (GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex) != "Brush (1, 0, 16777215)")
                {
                    templateFile.AppendLine(GetLayoutItemPenString(layoutWindowId, itemId, pageIndex));
                    templateFile.AppendLine(GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex));
                }
                var angle = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},18)", layoutWindowId, pageIndex, itemId));
                if (!string.Equals(angle, "0", StringComparison.InvariantCultureIgnoreCase))
                {
                    templateFile.AppendLine(string.Format("Angle {0}", angle));
                }
                templateFile.AppendLine(GetLayoutItemPriorityString(layoutWindowId, itemId, pageIndex));
                string itemName = GetLayoutItemNameText(layoutWindowId, itemId, pageIndex);
                if (!string.IsNullOrEmpty(itemName))
                {
                    templateFile.AppendLine(itemName); 
                }
                // The From File path joins LayoutHelper.GetImageFolderPath of the template folder
                // with the copied file name, not with the image's original location.
                var fileName = Path.GetFileName(imagePath);
                var folder = LayoutHelper.GetImageFolderPath(_templateFolderPath);
                if (!String.IsNullOrEmpty(fileName) || !String.IsNullOrEmpty(folder))
                {
                    var imageFileToSave = folder + "\\" + fileName;
                    templateFile.AppendLine(String.Format("From File \"{0}\"", imageFileToSave));
                }
                else
                {
                    templateFile.AppendLine(String.Format("From File \"{0}\"", imagePath));
                }
            }

        }
        /// <summary>
        /// Appends the layout item empty.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItemEmpty(StringBuilder templateFile, int layoutWindowId, int itemId,
            int pageIndex)
        {
            // Writes Create Frame for an empty frame, then a name line and a Metadata line. If
            // LayoutHelper treats the name as empty or default, a frame whose ContentType metadata
            // is Image is named with Resource.Image_Frame_Tag. Any other non-empty default name is
            // written as it is, and an empty name is left out.
            templateFile.AppendLine(GetCreateFrameMapBasic(layoutWindowId,itemId, pageIndex));
            string itemName = GetLayoutItemName(layoutWindowId, itemId, pageIndex);
            if (LayoutHelper.IsItemNameEmptyOrDefault(itemName))
            {
                if (LayoutHelper.GetFrameMetadataValue(_application, layoutWindowId, pageIndex, itemId, "ContentType") == "Image")
                {
                    templateFile.AppendLine(string.Format(" Name \"{0}\"", Resource.Image_Frame_Tag));
                }
                else if(!string.IsNullOrEmpty(itemName))
                {
                    templateFile.AppendLine(GetLayoutItemNameText(layoutWindowId, itemId, pageIndex));
                }
            }
            else
            {
                templateFile.AppendLine(GetLayoutItemNameText(layoutWindowId, itemId, pageIndex));
            }
            // The Metadata line is written only when the frame has a ContentType value.
            string metadataParam = GetMetadataMapBasicString(layoutWindowId, pageIndex, itemId, "ContentType");
            if (metadataParam != "")
            {
                templateFile.AppendLine(string.Format(" {0} {1} ", "Metadata",metadataParam));
            }
        }
        /// <summary>
        /// Gets the create frame map basic script string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetCreateFrameMapBasic(int layoutWindowId,  int itemId, int pageIndex)
        {
            // Combines the item's corner points from GetLayoutItemXy with its pen, brush and
            // priority into one Create Frame line. The mapper, browser and legend appenders add
            // name and metadata clauses to this same line.
            string pen = GetLayoutItemPenString(layoutWindowId, itemId, pageIndex);
            string brush = GetLayoutItemBrushString(layoutWindowId, itemId, pageIndex);
            string priority = GetLayoutItemPriorityString(layoutWindowId, itemId, pageIndex);
            return string.Format("Create Frame {0} {1} {2} {3}", GetLayoutItemXy(layoutWindowId, itemId, pageIndex), pen, brush, priority);
        }

        /// <summary>
        /// Gets the next name string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemType">Type of the item.</param>
        /// <returns></returns>
        private string GetNextNameString(int layoutWindowId, int itemType)
        {
            // Only the Mapper, Browser and Legend item types produce a name; any other value returns
            // null. The counter keeps counting until it finds a name not in _itemNamelist. For
            // example, if "<Map>-1" and "<Map>-2" already exist and _mapIndex is 1, the result is
            // "<Map>-3" and _mapIndex is left at 4.
            string name = null;
            switch ((LayoutContentType)itemType)
            {
                case LayoutContentType.Mapper:
                    name = string.Format("{0}-{1}", Resource.Map, _mapIndex++);
                    while (_itemNamelist.Contains(name))
                    {
                        name = string.Format("{0}-{1}", Resource.Map, _mapIndex++);
                    }
                    break;
                case LayoutContentType.Browser:
                    name = string.Format("{0}-{1}", Resource.Browser, _browserIndex++);
                    while (_itemNamelist.Contains(name))
                    {
                        name = string.Format("{0}-{1}",Resource.Browser, _browserIndex++);
                    }
                    break;
                case LayoutContentType.Legend:
                    name = string.Format("{0}-{1}", Resource.Legend, _legendIndex++);
                    while (_itemNamelist.Contains(name))
                    {
                        name = string.Format("{0}-{1}", Resource.Legend, _legendIndex++);
                    }
                    break;
            }
            // Each generated name is recorded, so a later frame of the same type in this file
            // moves past it.
            if (!string.IsNullOrEmpty(name))
            { 
               _itemNamelist.Add(name);
            }
            return name;
        }
        /// <summary>
        /// Gets the incremented item name text.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetIncrementedItemNameText(int layoutWindowId, int itemId, int pageIndex)
        {
            
            // Returns a name clause for a frame. An empty or default name is replaced by a
            // generated one and written with spaces on both sides; any other name is kept with one
            // leading space. Returns null when the item type cannot be read. For example, an
            // unnamed mapper with <Map>-1 still free gives Name "<Map>-1". itemName starts as
            // null, and += on a null string yields only the appended text.
            string layoutContentType = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},11)", layoutWindowId, pageIndex, itemId));
            if (layoutContentType == null)
            {
                return null;
            }
            string itemName = null;
              
            var layoutItemType = Convert.ToInt32(layoutContentType);
            if (LayoutHelper.IsItemNameEmptyOrDefault(GetLayoutItemName(layoutWindowId, itemId, pageIndex)))
            {
                // Types other than mapper, browser and legend get no generated name, so itemName
                // stays null and the caller adds nothing.
                string name = GetNextNameString(layoutWindowId, layoutItemType);
                if(!string.IsNullOrEmpty(name))
                { 
                    itemName += string.Format(" Name \"{0}\" ", name); 
                }
            }
            else
            {
                itemName += string.Format(" {0}", GetLayoutItemNameText(layoutWindowId, itemId, pageIndex));
            }
            return itemName;
        }
        /// <summary>
        /// Appends the layout item legends.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItemLegends(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // Builds one long Create Frame line: frame geometry and style, the name clause,
            // ContentType Legend metadata, an association key to the legend's map frame when one
            // is found, and then each legend default that has a value.
            string createFrameParams = GetCreateFrameMapBasic(layoutWindowId, itemId, pageIndex);
            //add name
            var incrementedItemName = GetIncrementedItemNameText(layoutWindowId, itemId, pageIndex);
            if(!string.IsNullOrEmpty(incrementedItemName))
            {
                createFrameParams += incrementedItemName;
            }
            createFrameParams += string.Format(" Metadata Setkey \"{0}\" To \"{1}\"", "ContentType", "Legend");

            // GetLegendInfo attribute 1 is read as the id of the map window the legend belongs to.
            // Empty or 0 means no map, and no association key is written.
            string legendForWindowID = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 1, pageIndex);
            if (!string.IsNullOrEmpty(legendForWindowID))
            {
                int mapId = Convert.ToInt32(legendForWindowID);
                if(mapId!=0)
                { 
                    int mapperPageIndex = 0;
                    // The lookup returns -1 when no frame in this layout shows that map window. It
                    // also returns, through mapperPageIndex, the page where that frame sits.
                    var frameId = LayoutHelper.GetFrameIdFromMapWindowId(_application, layoutWindowId, mapId, out mapperPageIndex);
                    if(frameId!=-1)
                    {
                        // The page index comes from the frame lookup, as the mapper frame's own
                        // page index does in AppendLayoutItemMapper.
                        string frameUniqueId = LayoutHelper.GetFrameUniqueId(_application, layoutWindowId, frameId, mapperPageIndex);
                        if(!string.IsNullOrEmpty(frameUniqueId))
                        {
                            // AppendLayoutItemMapper writes the same MapperFrameAssociationId key
                            // on the map frame from the same GetFrameUniqueId call. Matching
                            // values link a legend to its map frame in the template.
                            createFrameParams += string.Format(" Setkey \"{0}\" To \"{1}\" ", "MapperFrameAssociationId", frameUniqueId);
                        }
                    }

                }
            }

            string defaultTitle = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 9, pageIndex);
            string defaultTitleFont = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 10, pageIndex);
            // Each double quote in the font text is replaced by a backslash and two quotes before
            // the text is embedded in the quoted To value. The same is done for the subtitle and
            // style fonts below.
            defaultTitleFont = defaultTitleFont.Replace("\"", "\\\"\"");
            string defaultSubTitle = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 11, pageIndex);
            string defaultSubTitleFont = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 12, pageIndex);
            defaultSubTitleFont = defaultSubTitleFont.Replace("\"", "\\\"\"");
            string defaultStyle = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 13, pageIndex);
            string defaultStyleFont = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 14, pageIndex);
            defaultStyleFont = defaultStyleFont.Replace("\"", "\\\"\"");
            string autoFontSize = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 15, pageIndex);
            string defaultLinewidth = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 5, pageIndex);
            string defaultRegionWidth = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 6, pageIndex);
            string defaultRegionHeight = LayoutHelper.GetLegendInfo(_application, layoutWindowId, itemId, 7, pageIndex);

            // Each legend default is added as a Setkey fragment only when its value is not empty.
            if (!string.IsNullOrEmpty(defaultTitle))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultTitle", defaultTitle);
            }
            if (!string.IsNullOrEmpty(defaultTitleFont))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultTitleFont", defaultTitleFont);
            }
            if (!string.IsNullOrEmpty(defaultSubTitle))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultSubTitle", defaultSubTitle);
            }
            if (!string.IsNullOrEmpty(defaultSubTitleFont))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultSubtitleFont", defaultSubTitleFont);
            }
            if (!string.IsNullOrEmpty(defaultStyle))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultStyle", defaultStyle);
            }
            if (!string.IsNullOrEmpty(defaultStyleFont))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultStyleFont", defaultStyleFont);
            }
            if (!string.IsNullOrEmpty(autoFontSize))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultAutoFontSize", autoFontSize);
            }
            if (!string.IsNullOrEmpty(defaultLinewidth))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultLineWidth", defaultLinewidth);
            }
            if (!string.IsNullOrEmpty(defaultRegionWidth))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultRegionWidth", defaultRegionWidth);
            }
            if (!string.IsNullOrEmpty(defaultRegionHeight))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultRegionHeight", defaultRegionHeight);
            }
            // The region unit is the same unit text used for every Units clause in the file.
            string defaultRegionUnit = GetUnit();
            if (!string.IsNullOrEmpty(defaultRegionUnit))
            {
                createFrameParams += string.Format("Setkey \"{0}\" To \"{1}\" ", "LegendDefaultRegionUnit", defaultRegionUnit);
            }

            templateFile.AppendLine(createFrameParams);
        }

        /// <summary>
        /// Appends the layout item mapper.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItemMapper(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // Writes the map frame's Create Frame line with its name clause, ContentType Mapper,
            // and its own unique id as MapperFrameAssociationId, the key that legends reference.
            string createFrameParams = GetCreateFrameMapBasic(layoutWindowId, itemId, pageIndex);
            string incrementedItemName = GetIncrementedItemNameText(layoutWindowId, itemId, pageIndex);
            if (!string.IsNullOrEmpty(incrementedItemName))
            {
                createFrameParams += incrementedItemName;
            }
            createFrameParams += string.Format(" Metadata Setkey \"{0}\" To \"{1}\"", "ContentType", "Mapper");
            createFrameParams += string.Format(" Setkey \"{0}\" To \"{1}\"", "MapperFrameAssociationId", LayoutHelper.GetFrameUniqueId(_application, layoutWindowId,  itemId, pageIndex));

            templateFile.AppendLine(createFrameParams);
        }


        /// <summary>
        /// Appends the layout item browser.
        /// </summary>
        /// <param name="templateFile">The template file.</param>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        private void AppendLayoutItemBrowser(StringBuilder templateFile, int layoutWindowId, int itemId, int pageIndex)
        {
            // Same as the mapper line but with ContentType Browser and no association key.
            string createFrameParams = GetCreateFrameMapBasic(layoutWindowId, itemId, pageIndex);
            string incrementedItemName = GetIncrementedItemNameText(layoutWindowId, itemId, pageIndex);
            if (!string.IsNullOrEmpty(incrementedItemName))
            {
                createFrameParams += incrementedItemName;
            }
            createFrameParams += string.Format(" Metadata Setkey \"{0}\" To \"{1}\" ", "ContentType", "Browser");
            templateFile.AppendLine(createFrameParams);
        }

        #region BaseConversion

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <returns></returns>
        private string GetUnit()
        {
            // Returns the unit text that SessionInfo(4) gives. GetUnitsText and the legend region
            // unit both read it.
            return _application.EvalMapBasicCommand("SessionInfo(4)");
        }
        /// <summary>
        /// Gets the units text.
        /// </summary>
        /// <returns></returns>
        private string GetUnitsText()
        {
            // Returns Units "x", or an empty string when the session gives no unit. Every size and
            // position clause appends this text, so an empty unit leaves those clauses without
            // units.
            string unit = GetUnit();
            if (!string.IsNullOrEmpty(unit))
            {
                return string.Format("Units \"{0}\"", unit);
            }
            return "";
        }

        /// <summary>
        /// Gets the layout item brush string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemBrushString(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 16 gives the brush as MapBasic clause text. Callers compare it with
            // literal strings to decide whether to write it, so a change in its formatting changes
            // what is written.
            return _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0}, {1}, {2}, 16)", layoutWindowId, pageIndex, itemId));
        }

        /// <summary>
        /// Gets the layout item pen string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemPenString(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 15 gives the pen as MapBasic clause text. The text item compares it with a
            // literal default string.
            return _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0}, {1}, {2}, 15)", layoutWindowId, pageIndex, itemId));
        }

        /// <summary>
        /// Gets the layout item priority string.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemPriorityString(int layoutWindowId, int itemId, int pageIndex)
        {
            // The reply passes through Convert.ToInt32, so "3" gives Priority 3 and a null reply
            // gives Priority 0.
            return "Priority " + Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},17)", layoutWindowId, pageIndex, itemId)));
        }

        /// <summary>
        /// Gets the layout item text justify.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemTextJustify(int layoutWindowId, int itemId, int pageIndex)
        {
            var justify = "";
            // ObjectInfo attribute 5 is cast to JustifyType. Left, Center and Right map to
            // "justify Left", "justify Center" and "justify Right", and any other value to an
            // empty string.
            switch ((JustifyType)Convert.ToInt32(_application.EvalMapBasicCommand(string.Format("ObjectInfo(LayoutPageItemInfo({0}, {1}, {2}, 13),5)", layoutWindowId, pageIndex, itemId))))
            {
                case JustifyType.Left: justify = "Left"; break;
                case JustifyType.Center: justify = "Center"; break;
                case JustifyType.Right: justify = "Right"; break;
            }

            if ((!string.IsNullOrEmpty(justify)))
            {
                return "justify " + justify;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Gets the layout item position x.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemPositionX(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 1 is formatted through DoubleToMbString with precision argument 4. A null
            // reply stays null, and the calling string.Format writes nothing in its place.
            string positionX = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},1)", layoutWindowId, pageIndex, itemId));
            if (positionX != null)
            {
                return LayoutHelper.DoubleToMbString(positionX, 4);
            }
            return null;
        }

        /// <summary>
        /// Gets the layout item position y.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemPositionY(int layoutWindowId, int itemId, int pageIndex)
        {
            // Same as the X position, but from attribute 2.
            string positionY = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},2)", layoutWindowId, pageIndex, itemId));
            if (positionY != null)
            {
                return LayoutHelper.DoubleToMbString(positionY, 4);
            }
            return null;
        }

        /// <summary>
        /// Gets the width of the layout item.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemWidth(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 3, formatted the same way as the positions.
            string width = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},3)", layoutWindowId, pageIndex, itemId));
            if (width != null)
            {
                return LayoutHelper.DoubleToMbString(width, 4);
            }
            return null;
        }

        /// <summary>
        /// Gets the height of the layout item.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemHeight(int layoutWindowId, int itemId, int pageIndex)
        {
            // Attribute 4, formatted the same way as the positions.
            string height = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},4)", layoutWindowId, pageIndex, itemId));
            if (height != null)
            {
                return LayoutHelper.DoubleToMbString(height, 4);
            }
            return null;
        }
        /// <summary>
        /// Gets the layout item xy.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemXy(int layoutWindowId, int itemId, int pageIndex)
        {
            // Turns the item's left, top, width and height (attributes 1 to 4) into two corner
            // points by adding the size to the position. For example, x 1, y 2, width 3 and height
            // 4 give (1,2) (4, 6) before formatting.
            string positionX = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},1)", layoutWindowId, pageIndex, itemId));
            string positionY = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},2)", layoutWindowId, pageIndex, itemId));
          
            var width = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},3)", layoutWindowId, pageIndex, itemId));
            var height = _application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},4)", layoutWindowId, pageIndex, itemId));
       
            var rightEdge = LayoutHelper.StringToDouble(positionX) + LayoutHelper.StringToDouble(width);
            var bottomEdge = LayoutHelper.StringToDouble(positionY) + LayoutHelper.StringToDouble(height);

            string x = LayoutHelper.DoubleToMbString(positionX, 4);
            string y = LayoutHelper.DoubleToMbString(positionY, 4);

            string rightDec = LayoutHelper.DoubleToMbString(rightEdge, 4);
            string bottomDec = LayoutHelper.DoubleToMbString(bottomEdge, 4);


            return string.Format("({0},{1}) ({2}, {3})", x, y, rightDec, bottomDec);
        }

        /// <summary>
        /// Gets the layout item shape left top position.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemShapeLeftTopPosition(int layoutWindowId, int itemId, int pageIndex)
        {
            // Left and top come from ObjectGeography 1 and 2 of the item's object, which places a
            // point by its upper-left coordinate.
            string left = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 1)", layoutWindowId, pageIndex, itemId));
            string top = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 2)", layoutWindowId, pageIndex, itemId));

            string leftDec = LayoutHelper.DoubleToMbString(left, 4);
            string topDec = LayoutHelper.DoubleToMbString(top, 4);

            return string.Format("({0},{1})", leftDec, topDec);
        }

        /// <summary>
        /// Gets the layout item shape position.
        /// </summary>
        /// <param name="layoutWindowId">The layout window id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <returns></returns>
        private string GetLayoutItemShapePosition(int layoutWindowId, int itemId, int pageIndex)
        {
            // Reads all four bounds of the item's object from ObjectGeography 1 to 4 instead of
            // adding width and height. Shapes and text therefore keep the object's own extent
            // rather than the frame's.
            string left = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 1)", layoutWindowId, pageIndex, itemId));
            string top = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 2)", layoutWindowId, pageIndex, itemId));

            string right = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 3)", layoutWindowId, pageIndex, itemId));
            string bottom = _application.EvalMapBasicCommand(string.Format("ObjectGeography(LayoutPageItemInfo({0},{1},{2},13), 4)", layoutWindowId, pageIndex, itemId));

            string leftDec = LayoutHelper.DoubleToMbString(left, 4);
            string topDec = LayoutHelper.DoubleToMbString(top, 4);

            string rightDec = LayoutHelper.DoubleToMbString(right, 4);
            string bottomDec = LayoutHelper.DoubleToMbString(bottom, 4);

            return string.Format("({0},{1}) ({2}, {3})", leftDec, topDec, rightDec, bottomDec);
        }
        #endregion

       

    }
}
