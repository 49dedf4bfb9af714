using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using MapInfo.Types;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;


namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
	public static class LayoutHelper
	{
		public const int ContextHelpIdentifier = 101002;

		
		public static string MiVersion = "";
		public static string MiLocale = "";
		#region File Operations

		public static void DirectoryCopy(string sourceDirPath, string destDirPath, bool copySubDirs)
		{
			// Only an exact string match is treated as the same folder; the method returns without
			// copying anything.
			if (sourceDirPath == destDirPath)
			{
				return;
			}

			var sourceDirInfo = new DirectoryInfo(sourceDirPath);
			if (!sourceDirInfo.Exists)
			{
				throw new DirectoryNotFoundException(
					string.Format(Resource.TemplateSourceDirNotExist, sourceDirPath));
			}

			// Path.Combine returns an absolute destination unchanged, so only a relative
			// destination is placed beside the source folder, under the source's parent.
			destDirPath = Path.Combine(Directory.GetParent(sourceDirInfo.FullName).FullName, destDirPath);

			if (!Directory.Exists(destDirPath))
			{
				Directory.CreateDirectory(destDirPath);
			}

			var files = sourceDirInfo.GetFiles();
			foreach (var file in files)
			{
				var temppath = Path.Combine(destDirPath, file.Name);
				if (File.Exists(temppath))
				{
					// An existing target file is deleted first because CopyTo with overwrite set
					// to false throws when the target exists.
					File.Delete(temppath);
				}
				
				file.CopyTo(temppath, false);
			}

			if (copySubDirs)
			{
				var subDirs = sourceDirInfo.GetDirectories();
				foreach (var subdir in subDirs)
				{
					var temppath = Path.Combine(destDirPath, subdir.Name);
					// Each subfolder is copied into a folder of the same name under the
					// destination, and deeper levels are always copied once copySubDirs is true.
					DirectoryCopy(subdir.FullName, temppath, true);
				}
			}
		}

		public static bool DirectoryHasPermission(string directoryPath, FileSystemRights accessRight)
		{
			var hasPermission = false;
			try
			{
				var dirInfo = new DirectoryInfo(directoryPath);
				// Both explicit and inherited rules are read, with identities resolved to account
				// names so they can be checked with IsInRole.
				var accessRules = dirInfo.GetAccessControl().GetAccessRules(true, true, typeof(NTAccount));
				var identity = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				foreach (AuthorizationRule rule in accessRules)
				{
					var fileSystemRule = rule as FileSystemAccessRule;
					if (fileSystemRule == null)
					{
						continue;
					}

					// A rule counts if it shares any bit with accessRight, not only when it covers
					// every requested bit.
					if ((fileSystemRule.FileSystemRights & accessRight) <= 0)
					{
						continue;
					}

					var curUser = rule.IdentityReference as NTAccount;
					// IsInRole matches the current user's own account and any group the user
					// belongs to.
					if (curUser == null || !identity.IsInRole(curUser.Value))
					{
						continue;
					}

					// A matching deny rule returns false at once, whatever allow rules came before
					// or after it.
					if (fileSystemRule.AccessControlType == AccessControlType.Deny)
					{
						return false;
					}

					hasPermission = true;
				}
			}
			catch (UnauthorizedAccessException)
			{
				// A folder whose access rules cannot be read is reported as having no permission.
				return false;
			}

			return hasPermission;
		}
		
		public static bool DirectoryHasPermission(TemplateFile.TemplateTypes type, FileSystemRights accessRight)
		{
			var folderPath = LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type);

			// A missing folder or an empty path for the template type means no permission, without
			// reading any rules.
			if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
			{
				return false;
			}

			return DirectoryHasPermission(folderPath, accessRight);
		}

		/// <summary>
		/// Check if there is a sub folder in the format of {ProductFolderName}.{Locale} in [path].
		/// If yes, return the sub folder.
		/// Otherwise, return path itself.
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string GetLocaleFolderIfExist(string path)
		{
			var localeFolder = path;
			//{ProductFolderName}.{Locale}
			localeFolder = localeFolder + "." + MiLocale;
			if (Directory.Exists(localeFolder))
			{
				return localeFolder;
			}
			return path;
		}

		#endregion File Operations

		#region UI

		public static string GalleryCommandParameter(TemplateFile file)
		{
			// Builds "Type$Name"; ParseCommandParameter reverses it.
			return (string.Format("{0}${1}", file.Type, file.TemplateName));
		}

		public static void ParseCommandParameter(string commandParameter, ref string templateName,
			ref TemplateFile.TemplateTypes type)
		{
			var parameters = commandParameter.Split('$');
			if (parameters.Length >= 2)
			{
				// On a failed parse TryParse sets type to the enum default; input with no '$'
				// leaves both refs unchanged.
				Enum.TryParse(parameters[0], out type);
				// Only the first '$' separates the parts, so a name that holds '$' survives:
				// "Custom$My$Plan" gives the name "My$Plan".
				templateName = commandParameter.Substring(parameters[0].Length + 1);
			}
		}

		/// <summary>
		/// Iterate fileName, fileName_1 ... fileName_98 until the filename is not used.
		/// For example: When fileName has already existed, the method returns fileName_1.
		/// If fileName_1 already exists too, the method returns fileName_2.
		/// When fileName ... fileName_98 are all existed, the method returns fileName_99.
		/// </summary>
		/// <param name="fileName">The fileName need to check</param>
		/// <returns>A filename has not been used</returns>
		public static string GetUniqueFileName(string fileName)
		{
			var outFileName = fileName;
			// Candidates run fileName, fileName_1 up to fileName_99; the last one is returned
			// without being checked.
			for (var i = 1; i < 100; i++)
			{
				// Existence is checked only for ".lay" files in the user's template folder.
				if (File.Exists(Path.Combine(LayoutTemplateFileManager.Instance.MyTemplateFolderPath,
					outFileName + "." + "lay")))
				{
					outFileName = fileName + string.Format("_{0}", i);
				}
				else
				{
					break;
				}
			}
			return outFileName;
		}

		#endregion UI

		#region MapInfo MapBasic Operations

		public static string GetWindowInfo(IMapInfoPro application, int windowId, int attribute)
		{
			if (application == null)
			{
				return null;
			}

			return application.EvalMapBasicCommand(string.Format("WindowInfo({0}, {1})", windowId, attribute));
		}
		#endregion MapInfo MapBasic Operations

		#region MapInfoHelper

		/// <summary>
		/// The folder path for image folder of a template
		/// </summary>
		/// <param name="templateFolderPath">The template folder path</param>
		/// <returns>The folder path for image folder</returns>
		public static string GetImageFolderPath(string templateFolderPath)
		{
			if (templateFolderPath == null)
			{
				return null;
			}

			// Only the last folder name is kept, so "C:\T\Plan" gives "Plan\Images", a relative
			// path.
			return GetDirectoryName(templateFolderPath) + "\\Images";
		}

		/// <summary>
		/// Get a directory name from the path
		/// </summary>
		/// <param name="dirPath">The folder path </param>
		/// <returns>The name of directory</returns>
		public static string GetDirectoryName(string dirPath)
		{
			return new DirectoryInfo(dirPath).Name;
		}

		/// <summary>
		/// Opens the help topic associated with the context ID. 
		/// </summary>
		/// <param name="application">Current application</param>
		public static void ShowHelp(IMapInfoPro application)
		{
			if (application == null)
			{
				return;
			}

			application.OpenHelp(ContextHelpIdentifier);
		}

		/// <summary>
		/// Test if current front window is LayoutWindow. 
		/// </summary>
		/// <param name="application">Current application</param>
		/// <returns>True, current front window is LayoutWindow </returns>
		public static bool IsLayoutWindowActive(IMapInfoPro application)
		{
			if (application == null)
			{
				return false;
			}

			var frontWindow = application.DockingManager.FrontDocumentWindow;
			return frontWindow != null && frontWindow.WindowType == WindowType.Layout;
		}

		/// <summary>
		/// Set the current page of LayoutWindow. 
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="pageIndex">The page index to show</param>
		public static void SetCurrentPage(IMapInfoPro application, int layoutWindowId, int pageIndex)
		{
			if (application == null)
			{
				return;
			}

			var index = GetLayoutCurrentPage(application, layoutWindowId);
			// The page command is sent only when the requested page differs from the current one.
			if(index != pageIndex)
			{
				application.RunMapBasicCommand(string.Format("Set Layout window {0} page {1}", layoutWindowId, pageIndex), false);
			}
		}

		/// <summary>
		///  Get the metadata value of a Layout Frame.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="frameId">Frame's Id</param>
		/// <param name="pageIndex"> </param>
		/// <param name="key">metadata's key value</param>
		/// <returns> An empty string will be returned, if the key name does not exist</returns>
		public static string GetFrameMetadataValue(IMapInfoPro application, int layoutWindowId, int pageIndex,
			int frameId, string key)
		{
			var value = application != null
				? application.EvalMapBasicCommand(String.Format(
					"LayoutItemMetadataValue({0},{1}, {2},\"{3}\")", layoutWindowId, pageIndex, frameId,
					key))
				: null;
			// A null application, a missing key and an empty value all return "", never null.
			return !String.IsNullOrEmpty(value) ? value : "";
		}

		/// <summary>
		/// Get the unique id for frame. 
		/// The unique id will not be changed after app restart.It can be used for one frame to find the associated frame.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="frameId">Frame's Id</param>
		/// <param name="pageIndex">The page index of frame. </param>
		/// <returns></returns>
		public static string GetFrameUniqueId(IMapInfoPro application, int layoutWindowId, int frameId, int pageIndex)
		{
			var value = application != null
				? application.EvalMapBasicCommand(String.Format(
					"LayoutPageItemInfo({0},{1},{2}, 23)", layoutWindowId, pageIndex,
					frameId))
				: null;
			// As with metadata, a missing id comes back as "".
			return !String.IsNullOrEmpty(value) ? value : "";
		}

		/// <summary>
		/// Set the metadata value of a Layout Frame.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="frameId">Frame's Id</param>
		/// <param name="key">metadata's key value which will be set to</param>
		/// <param name="value"> the value to be set</param>
		public static void SetFrameMetadataValue(IMapInfoPro application, int frameId, string key, string value)
		{
			if (application == null)
			{
				throw new ArgumentNullException("application");
			}

			// key and value are inserted inside double quotes as given, so values holding quotes
			// should go through ConvertTextForTemplate first.
			application.RunMapBasicCommand(String.Format(
				"Alter Designer Frame Id {0} Metadata SetKey \"{1}\" To \"{2}\" ", frameId, key, value), false);
		}

		/// <summary>
		/// Get the content type of the item.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="pageIndex"> </param>
		/// <param name="frameId">Frame's Id</param>
		public static string GetFrameContentType(IMapInfoPro application, int layoutWindowId, int pageIndex, int frameId)
		{
			return GetFrameMetadataValue(application, layoutWindowId, pageIndex, frameId, "ContentType");
		}

		/// <summary>
		/// Get all the windows value.
		/// </summary>
		/// <param name="typeId">WindowInfo or LayoutInfo </param>
		/// <param name="application">Current MI application </param>
		/// <returns>All window ids</returns>
		public static List<int> GetWindows(int typeId, IMapInfoPro application)
		{
			if (application == null)
			{
				throw new ArgumentNullException("application");
			}

			var windowIdList = new List<int>();
			var numWindows = Convert.ToInt32(application.EvalMapBasicCommand("NumWindows()"));
			// NumWindows counts windows by position from 1; WindowID turns each position into the
			// id that is compared and returned.
			for (var i = 1; i <= numWindows; i++)
			{
				var windowId = application.EvalMapBasicCommand(String.Format("WindowID({0})", i));
				var id = application.EvalMapBasicCommand(String.Format("WindowInfo({0},3)", windowId));
				if (typeId == Convert.ToInt32(id))
				{
					windowIdList.Add(Convert.ToInt32(windowId));
				}
			}
			return windowIdList;
		}

		/// <summary>
		/// Check if there are more than one Window of the specific Windows Type existed.
		/// [Get the result of WindowInfo(-1, 3) or LayoutInfo(-1, 3).
		/// and check if the return values has more than one  WindowType.Mapper or WindowType.Browser(WindowInfo(-1, 49)=0)
		///  or WindowType.Layout ]
		/// To decide the enable and diable state of Gallery template Item.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="winType">WindowType [Warning: Only support Mapper, Browser and Layout]</param>
		/// <param name="winId">Output the right window id which opens the winType</param>
		/// <returns> True, if the number of the window is more than one</returns>
		public static bool IsMorethanOneWinTypeOpened(IMapInfoPro application, WindowType winType, out int winId)
		{
			winId = 0;
			if (application == null)
			{
				return false;
			}

			var numWindows = Convert.ToInt32(application.EvalMapBasicCommand("NumWindows()"));
			var matchCount = 0;

			for (int position = 1; position <= numWindows; position++)
			{
				var windowIdString = application.EvalMapBasicCommand(String.Format("WindowID({0})", position));
				var winTypeString = String.Format("WindowInfo({0}, 3)", windowIdString);
				var winTypeNum = application.EvalMapBasicCommand(winTypeString);

				//Only accept one Mapper/Browser
				var stealthyString = String.Format("WindowInfo({0}, 49)", windowIdString);
				var stealthyNum = application.EvalMapBasicCommand(stealthyString);

				// Mapper and Browser windows count only when attribute 49 is 0; other types count
				// unconditionally.
				if (Convert.ToInt32(winTypeNum) == (Int32) winType &&
				    ((winType != WindowType.Mapper && winType != WindowType.Browser) ||
				     // Verify the winType is Mapper or Browser 
				     Convert.ToInt32(stealthyNum) == 0))
				{
					matchCount++;
					// winId ends as the id of the last matching window found, or stays 0 when none
					// match.
					winId = Convert.ToInt32(windowIdString);
				}
			}
			// One matching window returns false; it takes two or more to return true.
			return matchCount > 1;
		}

		/// <summary>
		/// If the current front window is Layout Window，return the current window；
		///  else， return null.
		/// </summary>
		/// <returns>Current LayoutWindow or null </returns>
		public static IWindowInfo GetActiveLayoutwindow(IMapInfoPro application)
		{
			var frontWindow = application?.DockingManager.FrontDocumentWindow;
			// Same test as IsLayoutWindowActive but returns the window itself; a null application
			// gives null.
			return frontWindow != null && frontWindow.WindowType == WindowType.Layout ? frontWindow : null;
		}

		/// <summary>
		/// Get current [page] index of the LayoutWindow.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="windowId"></param>
		/// <returns>Current Page's Index</returns>
		public static int GetLayoutCurrentPage(IMapInfoPro application, int windowId)
		{
			if (application == null)
			{
				throw new ArgumentNullException("application");
			}

			return
				Convert.ToInt32(application.EvalMapBasicCommand(string.Format("LayoutInfo({0}, 12)", windowId)));
		}

		/// <summary>
		/// Check if the target LayoutFrame content is ImageFrame.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="frameId">Frame's Id</param>
		/// <param name="windowInfo">The specific LayoutWindow's Id</param>
		///  <param name="pageIndex">The specific page Index</param>
		/// <returns></returns>
		public static bool IsImageFrame(IMapInfoPro application, int frameId, IWindowInfo windowInfo, int pageIndex)
		{
			var result = application != null
				? application.EvalMapBasicCommand(string.Format("LayoutPageItemInfo({0},{1},{2},11)",
					windowInfo.WindowId, pageIndex, frameId))
				: null;
			// This is the same item type that SetMetadataContentTypeForMapperBrowserImageLegend
			// tags as "Image".
			if (result != null && (LayoutContentType)Convert.ToInt32(result) == LayoutContentType.Image)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks if the frame has a content.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The LayoutWindow's Id</param>
		/// <param name="itemId">Frame's Id or index</param>
		/// <returns></returns>
		public static bool HasContent(IMapInfoPro application, int layoutWindowId, int itemId)
		{
			// The frame is checked on the layout's current page only, and the result is true only
			// for the exact reply "F".
			return application != null && application.EvalMapBasicCommand(String.Format(
				       "LayoutPageItemInfo({0},{1},{2},8)",
				       layoutWindowId, GetLayoutCurrentPage(application, layoutWindowId), itemId)
			       ) == "F";
		}

		/// <summary>
		/// Get the select frames id list.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <returns>selected frameIdList</returns>
		public static List<int> GetSelectedFrameIds(IMapInfoPro application, int layoutWindowId)
		{
			// The list holds 1-based item indexes on the current page, not unique ids; a null
			// application gives an empty list.
			var selectedFrameIds = new List<int>();
			if (application != null)
			{
				var curPageindex = GetLayoutCurrentPage(application, layoutWindowId);
				var framesCount =
					Convert.ToInt32(application.EvalMapBasicCommand(String.Format(
						"LayoutPageItemInfo({0}, {1}, -1, 22)", layoutWindowId, curPageindex)));
				for (var i = 1; i <= framesCount; i++)
				{
					// Only the exact reply "T" marks an item as selected.
					if (application.EvalMapBasicCommand(String.Format("LayoutPageItemInfo({0},{1},{2},6)",
						    layoutWindowId, curPageindex, i)) == "T")
					{
						selectedFrameIds.Add(i);
					}
				}
			}

			return selectedFrameIds;
		}

		/// <summary>
		/// Convert string value to double, and then convert double value to string format.
		/// </summary>
		/// <param name="value"> The value to be convert</param>
		/// <param name="sigDigits">Significant decimal digits</param>
		/// <returns>String format value of double</returns>
		public static string DoubleToMbString(string value, int sigDigits = 4)
		{
			return DoubleToMbString(StringToDouble(value), sigDigits);
		}

		/// <summary>
		/// Convert string value to double.
		/// </summary>
		/// <param name="value">value</param>
		/// <returns>double value</returns>
		public static double StringToDouble(string value)
		{
			try
			{
				// NumberStyles.Any with the invariant culture accepts "1,234.5" as 1234.5 whatever
				// the user's locale.
				return double.Parse(value, System.Globalization.NumberStyles.Any,
					System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				// Any failure to parse, including null or empty input, gives 0.0 rather than an
				// exception.
				return 0.0;
			}
		}

		/// <summary>
		/// Convert double value to string format.
		/// </summary>
		/// <param name="value"> The value to be convert</param>
		/// <param name="sigDigits">Significant decimal digits</param>
		/// <returns>String format value of double</returns>
		public static string DoubleToMbString(double value, int sigDigits = 4)
		{
			var strformat = "";
			// sigDigits 4 builds "0.####", so 3.14159 gives "3.1416" and 2.5 gives "2.5"; trailing
			// zeros are dropped.
			strformat = strformat.PadRight(sigDigits, '#');
			// The invariant culture always writes '.' as the decimal separator, as MapBasic
			// expects; with sigDigits 0 the value is rounded to a whole number.
			return value.ToString("0." + strformat, System.Globalization.CultureInfo.InvariantCulture);
		}

		public static string ConvertTextForTemplate(string text)
		{
			// Quotes are doubled and newlines become the two characters \n so the text can sit
			// inside a quoted MapBasic string: He said "hi" becomes He said ""hi"".
			return text.Replace("\"", "\"\"").Replace("\n", "\\n");
		}

		/// <summary>
		/// Introduce a metadata in anchored frame that keeps the information for content type.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="itemId">Frame's Id or index</param>
		/// <param name="pageIndex">The specific page Index</param>
		public static void SetMetadataContentTypeForMapperBrowserImageLegend(IMapInfoPro application,
			int layoutWindowId, int itemId, int pageIndex)
		{
			if (application == null)
			{
				return;
			}

			var result = application.EvalMapBasicCommand(String.Format("LayoutPageItemInfo({0},{1},{2},11)",
				layoutWindowId, pageIndex, itemId));
			if (result == null)
			{
				// Without an item type there is nothing to tag, so metadata stays unchanged.
				return; // No ItemType was found.
			}

			var itemType = (LayoutContentType)Convert.ToInt32(result);

			// The Layout frame type affects the metadata state, if it is not the right value, it needs to be correct. 

			var metadataContentType =
				GetFrameMetadataValue(application, layoutWindowId, pageIndex, itemId, "ContentType");
			// The new Layout frame type is 1, i.e. mapper with new ContentType setting attribute but
			// metadata is not right.
			if (itemType == LayoutContentType.Mapper && "Mapper" != metadataContentType.Trim())
			{
				SetFrameMetadataValue(application, itemId, "ContentType", "Mapper");
				return;
			}

			// The new Layout frame type is 2, i.e. browser with new ContentType setting attribute but
			// metadata is not right.
			if (itemType == LayoutContentType.Browser && "Browser" != metadataContentType.Trim())
			{
				SetFrameMetadataValue(application, itemId, "ContentType", "Browser");
				return;
			}

			// The new Layout frame type is 6, i.e. image with new ContentType setting attribute but
			// metadata is not right.
			if (itemType == LayoutContentType.Image && "Image" != metadataContentType.Trim())
			{
				SetFrameMetadataValue(application, itemId, "ContentType", "Image");
				return;
			}

			// The new Layout frame type is 3, i.e. Legend with new ContentType setting attribute but
			// metadata is not right.
			if (itemType == LayoutContentType.Legend && "Legend" != metadataContentType.Trim())
			{
				SetFrameMetadataValue(application, itemId, "ContentType", "Legend");

				// Set the metadata value for Legend or mapper,which is used to identify the associated mapper when sorting by Z order
				var mapperWindowId = GetLegendInfo(application, layoutWindowId, itemId, 1, pageIndex);
				if (!string.IsNullOrEmpty(mapperWindowId))
				{
					var mapperWindow = Convert.ToInt32(mapperWindowId);
					int mapperItemPageIndex;
					var mapperItemId = GetFrameIdFromMapWindowId(application, layoutWindowId, mapperWindow,
						out mapperItemPageIndex);
					// -1 means no mapper frame in this layout shows that window, so no association
					// is written.
					if (mapperItemId != -1)
					{
						var mapperItemUniqueId = GetFrameUniqueId(application, layoutWindowId, mapperItemId, mapperItemPageIndex);
						// Legend and mapper get the same value, the mapper frame's unique id, so
						// either can be found from the other after a restart.
						SetFrameMetadataValue(application, itemId, "MapperFrameAssociationId", mapperItemUniqueId);
						SetFrameMetadataValue(application, mapperItemId, "MapperFrameAssociationId", mapperItemUniqueId);
						//Set mapper also.
					}
				}
			}
		}

		/// <summary>
		/// Get the legend info for an anchored Layout legend.
		/// </summary>
		/// <param name="application">Current MI application</param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="itemId">Frame's Id or index</param>
		/// <param name="attribute">Attribute for legend info [Mapper window id]</param>
		/// <param name="pageIndex">The specific page Index</param>
		/// <returns>The legend information (e.g windows ID of mapper)</returns>
		public static string GetLegendInfo(IMapInfoPro application, int layoutWindowId, int itemId, int attribute,
			int pageIndex)
		{
			if (application == null)
			{
				return null;
			}

			// Get legend 
			var legendWindowId = application.EvalMapBasicCommand(String.Format(
				"LayoutPageItemInfo({0},{1},{2},10)", layoutWindowId, pageIndex, itemId));
			if (legendWindowId == null)
			{
				return null;
			}

			var legendId = Convert.ToInt32(legendWindowId);
			// An attribute 10 value of 0 means the item has no legend window, so null is returned
			// as when the query fails.
			if (legendId == 0)
			{
				return null;
			}

			return application.EvalMapBasicCommand(String.Format("Legendinfo({0},{1})", legendId, attribute));
		}

		/// <summary>
		/// Transfer window id to layout item id
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="mapperwindowId">Mapper Window's Id</param>
		/// <param name="pageIndex">The specific page Index</param>
		/// <returns> Mapper/Browser Item Id in specific layout window</returns>
		public static int GetFrameIdFromMapWindowId(IMapInfoPro application, int layoutWindowId, int mapperwindowId,
			out int pageIndex)
		{
			var pagesPerLayoutwindow =
				Convert.ToInt32(application.EvalMapBasicCommand(String.Format("LayoutInfo({0},11)", layoutWindowId)));
			pageIndex = 0;
			// Pages are scanned in order and the first mapper frame showing the window wins;
			// pageIndex stays 0 when none does.
			for (var i = 1; i <= pagesPerLayoutwindow; i++)
			{
				var numFrames =
					Convert.ToInt32(application.EvalMapBasicCommand(String.Format(
						"LayoutPageItemInfo({0}, {1}, -1, 22)", layoutWindowId, i)));
				for (var itemindex = 1; itemindex <= numFrames; itemindex++)
				{
					var frameType = application.EvalMapBasicCommand(String.Format(
						"LayoutPageItemInfo({0},{1},{2},11)", layoutWindowId, i, itemindex));
					if (frameType == null)
					{
						// A frame whose type cannot be read stops the whole search with -1, even
						// if later frames would match.
						return -1;
					}

					// Mapper
					if ((LayoutContentType)Convert.ToInt32(frameType) == LayoutContentType.Mapper)
					{
						var id = application.EvalMapBasicCommand(String.Format("LayoutPageItemInfo({0},{1},{2},5)",
							layoutWindowId, i, itemindex));
						if (id == null)
						{
							return -1;
						}

						if (Convert.ToInt32(id) == mapperwindowId)
						{
							pageIndex = i;
							return itemindex;
						}
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Check if the frame item name is empty or default name.
		/// </summary>
		/// <param name="name">Frame item name</param>
		/// <returns>A bool value indicates if the name is empty or default name</returns>
		public static bool IsItemNameEmptyOrDefault(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				return true;
			}

			var testName = name.Trim();
			// The comparison ignores case and surrounding spaces, so " no window " matches the
			// default name in any case.
			return string.Equals(Resource.No_Window, testName, StringComparison.CurrentCultureIgnoreCase) ||
			       string.Equals(Resource.No_Content, testName, StringComparison.CurrentCultureIgnoreCase);
		}
		
		/// <summary>
		/// Get the frame item name list from the specific layout window.
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <returns>The name list of frame item in the layout window</returns>
		public static HashSet<string> GetItemNameList(IMapInfoPro application, int layoutWindowId)
		{
			// A HashSet keeps each name once, even when frames on different pages share a name.
			var curNameList = new HashSet<string>();

			if (application == null)
			{
				return curNameList;
			}

			var pageCount =
				Convert.ToInt32(application.EvalMapBasicCommand(String.Format("LayoutInfo({0},11)", layoutWindowId)));
			for (var i = 1; i <= pageCount; i++)
			{
				var numFrames =
					Convert.ToInt32(application.EvalMapBasicCommand(String.Format(
						"LayoutPageItemInfo({0}, {1}, -1, 22)", layoutWindowId, i)));
				for (var itemindex = 1; itemindex <= numFrames; itemindex++)
				{
					var frameType = application.EvalMapBasicCommand(String.Format(
						"LayoutPageItemInfo({0},{1},{2},11)", layoutWindowId, i, itemindex));
					// Frames whose type cannot be read are skipped, and empty names are never
					// added.
					if (frameType != null)
					{
						var itemName =
							application.EvalMapBasicCommand(
								String.Format("LayoutPageItemInfo({0}, {1}, {2}, 14)", layoutWindowId, i,
									itemindex));
						if (!string.IsNullOrEmpty(itemName))
						{
							curNameList.Add(itemName);
						}
					}
				}
			}

			return curNameList;
		}

		/// <summary>
		/// Get the mapper associated with the legend
		/// </summary>
		/// <param name="application">Current MI application </param>
		/// <param name="layoutWindowId">The specific LayoutWindow's Id</param>
		/// <param name="pageindex">The specific page Index</param>
		/// <param name="mapperLegendAssociationId">The unique Id in specific page</param>
		/// <returns> The mapper frame id, or 0 if none is found</returns>
		public static int GetAssociatedMapperFrameId(IMapInfoPro application, int layoutWindowId, int pageindex,
			string mapperLegendAssociationId)
		{
			if (application == null)
			{
				return 0;
			}

			// Only the given page is searched, and 0 means not found here, unlike the -1 used by
			// GetFrameIdFromMapWindowId.
			var numFrames = Convert.ToInt32(application.EvalMapBasicCommand(String.Format("LayoutPageItemInfo({0}, {1}, -1, 22)", layoutWindowId,
				pageindex)));
			for (var i = 1; i <= numFrames; i++)
			{
				var itemType = application.EvalMapBasicCommand(String.Format("LayoutPageItemInfo({0},{1},{2},11)", layoutWindowId, pageindex,
					i));
				// Only mapper frames are compared, so the legend that shares the same association id
				// is never returned.
				if (itemType != null && (LayoutContentType)Convert.ToInt32(itemType) == LayoutContentType.Mapper)
				{
					var unitId = application.EvalMapBasicCommand(String.Format("LayoutItemMetadataValue({0},{1}, {2},\"{3}\")", layoutWindowId,
						pageindex, i, "MapperFrameAssociationId"));
					if (mapperLegendAssociationId == unitId)
					{
						return i;
					}
				}
			}

			return 0;
		}
		#endregion MapInfoHelper
	}
}
