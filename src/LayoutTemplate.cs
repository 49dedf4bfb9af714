/*
 * Adds layout-template features to the Layout tab of the MapInfo Pro ribbon and to the context
 * menu of layout designer frames. Initialize hides the stock new-page button and puts a template
 * gallery right after it, with a save-as-template button after that. The gallery has My Templates,
 * Shared and Sample groups, filled from the collections of LayoutTemplateFileManager.Instance. It
 * is rebuilt whenever those collections raise CollectionChanged. Each button on a gallery item
 * carries a parameter built by LayoutHelper.GalleryCommandParameter, which the handlers decode
 * again with LayoutHelper.ParseCommandParameter. The context-menu items are removed and re-added
 * on each frame selection change, so they match the current selection, and Unload undoes all of
 * this.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Command;
using MapInfo.MelsaNex.Samples.LayoutTemplate.Properties;
using MapInfo.Types;
using MessageBox = System.Windows.Forms.MessageBox;
using UMessageBox = System.Windows.MessageBox;

namespace MapInfo.MelsaNex.Samples.LayoutTemplate
{
	public partial class LayoutTemplate : LayoutTemplateBase
	{
		/// <summary>
		/// Stock new-page button. Initialize hides it and Unload shows it again. The gallery copies
		/// its size, and the blank-template item reuses its Command.
		/// </summary>
		private IRibbonButtonControl _newLayoutButton;
		private IRibbonButtonControl _saveLayoutAsTemplateRibbonButton;

		/// <summary>
		/// Rebuilt on every refresh: the old gallery is removed from the ribbon group and a new one
		/// is inserted in its place.
		/// </summary>
		private IRibbonGalleryControl _newLayoutGallery;

		private ICommand _galleryImportCommand;
		private ICommand _galleryItemCommand;
		private ICommand _galleryEditCommand;
		private ICommand _galleryDeleteCommand;
		private ICommand _galleryPublishCommand;
		private ICommand _galleryExportCommand;

		/// <summary>
		/// Nulled whenever the gallery is removed, so that CreateGalleryGroups and the import-menu
		/// check build fresh groups on the new gallery.
		/// </summary>
		private IRibbonGalleryGroup _layoutGalleryMyTemplates;
		private IRibbonMenuItemControl _layoutGalleryImportMenu;
		private IRibbonGalleryGroup _layoutGallerySamples;
		private IRibbonGalleryGroup _layoutGalleryShared;

		/// <summary>
		/// Each context-menu field is non-null only while its item is in the LayoutDesignerFrame
		/// menu. The Add methods skip a field that is already set, and RemoveContextMenuItems nulls
		/// each one it removes.
		/// </summary>
		private IMapInfoControl _layoutFrameContextMenuSeparator;
		private IContextMenuMenuItem _removeContentMenuItem;
		private IContextMenuMenuItem _removeFrameMenuItem;
		private IContextMenuMenuItem _insertMapMenuItem;
		private IContextMenuMenuItem _insertBrowserMenuItem;
		private IContextMenuMenuItem _insertImageMenuItem;
		private IContextMenuMenuItem _insertLegendMenuItem;

		private ICommand _removeContentCommand;
		private ICommand _removeFrameCommand;
		private ICommand _insertMapBrowserCommand;
		private ICommand _insertLegendCommand;

		/// <summary>
		/// Index of the stock button in its group, taken before the button is hidden. Null means
		/// the button was not found, and then neither the gallery nor the save button is added.
		/// </summary>
		private int? _newLayoutButtonIndex;

		private IRibbonControlGroup _layoutPageGroup;

		/// <summary>
		/// Publish buttons appear on My Templates and Sample items only when a shared template
		/// folder is configured.
		/// </summary>
		private bool ShowPublishButton => !string.IsNullOrEmpty(LayoutTemplateFileManager.Instance.SharedTemplateFolderPath);

		/// <summary>
		/// Each command is created on first read and then cached, so all gallery items and menu
		/// items share one instance per command.
		/// </summary>
		public ICommand GalleryImportCommand => _galleryImportCommand ?? (_galleryImportCommand = new RelayCommand(OnGalleryImportCommand));

		public ICommand GalleryItemCommand => _galleryItemCommand ?? (_galleryItemCommand = new RelayCommand(OnGalleryItemCommand));

		public ICommand GalleryEditCommand => _galleryEditCommand ?? (_galleryEditCommand = new RelayCommand(OnGalleryEditCommand));

		public ICommand GalleryDeleteCommand => _galleryDeleteCommand ?? (_galleryDeleteCommand = new RelayCommand(OnGalleryDeleteCommand));

		public ICommand GalleryPublishCommand => _galleryPublishCommand ?? (_galleryPublishCommand = new RelayCommand(OnGalleryPublishCommand));

		public ICommand GalleryExportCommand => _galleryExportCommand ?? (_galleryExportCommand = new RelayCommand(OnGalleryExportCommand));

		/// <summary>
		/// Of these commands, only RemoveContentCommand gets a can-execute callback, and that
		/// callback returns true.
		/// </summary>
		public ICommand RemoveContentCommand => _removeContentCommand ?? (_removeContentCommand = new RelayCommand(OnRemoveContentCommand, CanExecute));

		public ICommand InsertMapBrowserCommand => _insertMapBrowserCommand ?? (_insertMapBrowserCommand = new RelayCommand(OnInsertMapBrowserCommand));

		public ICommand RemoveFrameCommand => _removeFrameCommand ?? (_removeFrameCommand = new RelayCommand(OnRemoveFrameCommand));

		public ICommand InsertLegendCommand => _insertLegendCommand ?? (_insertLegendCommand = new RelayCommand(OnInsertLegendCommand));

		bool CanExecute(object o)
		{
			return true;
		}

		private const int DefaultGalleryTextHeight = 20;

		/// <summary>
		/// Gallery sizes are read from resource strings; any value that does not parse as an
		/// integer falls back to the default constant.
		/// </summary>
		public static double GalleryIconHeight
		{
			get { return int.TryParse(Resource.TemplateGallery_IconHeight, out var height) ? height : DefaultGalleryIconHeight; }
		}
		/// <summary>
		/// Defaults in device-independent units. With them the gallery text is 141 wide (145 - 4)
		/// and the icons are 139 wide (145 - 6).
		/// </summary>
		private const int DefaultGalleryItemWidth = 145;
		private const int DefaultGalleryItemHeight = 200;
		private const int DefaultGalleryIconHeight = 170;
		private const int DefaultExpandWidth = 800;

		private static int GalleryItemHeight => int.TryParse(Resource.LayoutTemplateGallery_ItemHeight, out var height) ? height : DefaultGalleryItemHeight;

		public static int GalleryItemWidth => int.TryParse(Resource.LayoutTemplateGallery_ItemWidth, out var width)	? width : DefaultGalleryItemWidth;

		public static int GalleryTextHeight => int.TryParse(Resource.TemplateGallery_TextHeight, out var height) ? height : DefaultGalleryTextHeight;
		/// <summary>
		/// One row of items when there are no sample files and no shared files, otherwise two rows.
		/// With the default item height of 200, that gives 200 or 400 plus the margin for that row.
		/// A null SampleFiles fails the Count == 0 test, so it gives two rows. Both margins go
		/// through int.Parse, so a margin resource that is not an integer throws.
		/// </summary>
		private static int ExpandHeight
		{
			get
			{
				return (LayoutTemplateFileManager.Instance.SampleFiles?.Count == 0 && ( LayoutTemplateFileManager.Instance.SharedFiles == null || LayoutTemplateFileManager.Instance.SharedFiles?.Count == 0)
						? GalleryItemHeight + int.Parse(Resource.TemplateGallery_HeightMargin_FirstRow)
						: GalleryItemHeight * 2 + int.Parse(Resource.TemplateGallery_HeightMargin_SecondRow));
			}
		}

		/// <summary>
		/// The configured width, or 800 by default, is capped at a third of the width of the screen
		/// that holds the main window. On a 1920-pixel screen the cap is 640, so the gallery opens
		/// 640 wide.
		/// </summary>
		private int ExpandWidth
		{
			get
			{
				var maxLimitWidth = System.Windows.Forms.Screen.FromHandle(MapInfoApplication.MainHwnd).Bounds.Width / 3;
				var fixedWidth = int.TryParse(Resource.LayoutTemplateGallery_ExpandWidth, out var width) ? width : DefaultExpandWidth;
				return Math.Min(fixedWidth, maxLimitWidth);
			}
		}

		/// <summary>
		/// Must mirror BindToCollectionChanged. The import handler calls both around a reload, so
		/// the gallery is rebuilt once instead of once for each collection change.
		/// </summary>
		private void UnBindToCollectionChanged()
		{
			if (LayoutTemplateFileManager.Instance.MyTemplateFiles != null)
				LayoutTemplateFileManager.Instance.MyTemplateFiles.CollectionChanged -= TemplateFiles_CollectionChanged;
			if (LayoutTemplateFileManager.Instance.SampleFiles != null)
				LayoutTemplateFileManager.Instance.SampleFiles.CollectionChanged -= TemplateFiles_CollectionChanged;
			if (LayoutTemplateFileManager.Instance.SharedFiles != null)
				LayoutTemplateFileManager.Instance.SharedFiles.CollectionChanged -= TemplateFiles_CollectionChanged;
		}

		/// <summary>
		/// Subscribes the same handler to all three template collections. Calling this twice
		/// without unbinding in between would make each change rebuild the gallery twice.
		/// </summary>
		private void BindToCollectionChanged()
		{
			if (LayoutTemplateFileManager.Instance.MyTemplateFiles != null)
				LayoutTemplateFileManager.Instance.MyTemplateFiles.CollectionChanged += TemplateFiles_CollectionChanged;
			if (LayoutTemplateFileManager.Instance.SampleFiles != null)
				LayoutTemplateFileManager.Instance.SampleFiles.CollectionChanged += TemplateFiles_CollectionChanged;
			if (LayoutTemplateFileManager.Instance.SharedFiles != null)
				LayoutTemplateFileManager.Instance.SharedFiles.CollectionChanged += TemplateFiles_CollectionChanged;
		}

		/// <summary>
		/// Returns without initializing the base when app is null or the name is empty. If any step
		/// of the ribbon and menu setup throws, an error box is shown and Unload removes whatever
		/// had been added so far.
		/// </summary>
		public override void Initialize(IMapInfoPro app, string addInName)
		{
			if (app == null || string.IsNullOrEmpty(addInName))
				return;

			base.Initialize(app, addInName);

			// The version and locale come from MapBasic SystemInfo queries. MiLocale is set only
			// when the trimmed locale is not "en", so for English it keeps its previous value.
			LayoutHelper.MiVersion = app.EvalMapBasicCommand("SystemInfo(3)");
			var locale = app.EvalMapBasicCommand("SystemInfo(23)");
			if (locale.Trim() != "en")
				LayoutHelper.MiLocale = locale;

			// These handlers must be removed in Unload, or the add-in keeps receiving events after
			// it is unloaded.
			MapInfoEvent.HelpExecuted += MapInfoEvent_HelpExecuted;
			MapInfoEvent.LayoutFrameChanged += MapInfoEvent_LayoutFrameChanged;
			MapInfoEvent.LayoutSelectionChanged += MapInfoEvent_LayoutSelectionChanged;

			try
			{
				BindToCollectionChanged();
				// Tab, group and control are looked up by their host key names; a missing key
				// along the chain leaves the fields null.
				var layoutTabPage = app.Ribbon.Tabs["TabLayout"];
				_layoutPageGroup = layoutTabPage?.Groups["LayoutPage"];
				_newLayoutButton = _layoutPageGroup?.Controls["LayoutNewPageButton"] as IRibbonButtonControl;
				// The index is recorded before the button is hidden. The gallery is later inserted
				// at index + 1 and the save button at index + 2.
				_newLayoutButtonIndex = _newLayoutButton == null ? null : _layoutPageGroup?.Controls.IndexOf(_newLayoutButton);
				if (_newLayoutButton != null)
					_newLayoutButton.Visibility = Visibility.Collapsed;

				AddControlsToRibbon();
				AddCommandToContextMenu();
			}
			catch (Exception)
			{
				MessageBox.Show(Resource.ErrorMessage_ErrorLoadingTool, Resource.MB_IDS_ADDIN_NAME, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				Unload();
			}
		}

		/// <summary>
		/// A new selection can change which insert or remove items apply, so the menu is rebuilt.
		/// </summary>
		private void MapInfoEvent_LayoutSelectionChanged(object sender, IWindowInfo e)
		{
			ResetContextMenuItems();
		}

		/// <summary>
		/// The removal must come first, because each Add method skips an item whose field is still
		/// set.
		/// </summary>
		private void ResetContextMenuItems()
		{
			RemoveContextMenuItems();
			AddCommandToContextMenu();
		}

		/// <summary>
		/// Each removal is guarded with Contains, so Unload also works after an Initialize that
		/// failed partway.
		/// </summary>
		public override void Unload()
		{
			var layoutTabPage = MapInfoApplication?.Ribbon?.Tabs["TabLayout"];
			var layoutPageGroup = layoutTabPage?.Groups["LayoutPage"];
			if (layoutPageGroup != null)
			{
				if (layoutPageGroup.Controls.Contains(_saveLayoutAsTemplateRibbonButton))
					layoutPageGroup.Controls.Remove(_saveLayoutAsTemplateRibbonButton);
				if (layoutPageGroup.Controls.Contains(_newLayoutGallery))
					layoutPageGroup.Controls.Remove(_newLayoutGallery);
			}
			// _newLayoutButton is null when Initialize did not find the stock button.
			if (_newLayoutButton != null)
				_newLayoutButton.Visibility = Visibility.Visible;
			RemoveContextMenuItems();

			MapInfoEvent.HelpExecuted -= MapInfoEvent_HelpExecuted;
			MapInfoEvent.LayoutFrameChanged -= MapInfoEvent_LayoutFrameChanged;
			MapInfoEvent.LayoutSelectionChanged -= MapInfoEvent_LayoutSelectionChanged;

			UnBindToCollectionChanged();
			base.Unload();
		}

		/// <summary>
		/// Looks up the resource named "MB_" plus the argument; for "X" it reads "MB_X". A missing
		/// resource gives an empty string rather than null.
		/// </summary>
		public static string GetMbResString(string stringDefine)
		{
			return Resource.ResourceManager.GetString("MB_" + stringDefine) ?? string.Empty;
		}

		/// <summary>
		/// Looks for the mapper window tied to the first selected legend frame through a chain of
		/// steps. The frame's "MapperFrameAssociationId" metadata gives the associated mapper
		/// frame, and that frame gives a window id. If any step yields nothing, the legend dialog
		/// is opened on the layout window itself.
		/// </summary>
		private void OnInsertLegendCommand(object obj)
		{
			var validMapCross = true;
			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			var selectedFrameIds = LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId);
			var currentPage = LayoutHelper.GetLayoutCurrentPage(MapInfoApplication, window.WindowId);
			var frameId = selectedFrameIds.First();
			// Frame id 0 means no usable selection, and then no dialog is opened.
			if (frameId == 0)
				return;

			var mapperFrameAssociationId = MapInfoApplication.EvalMapBasicCommand(
				$"LayoutItemMetadataValue({window.WindowId},{currentPage}, {frameId},\"MapperFrameAssociationId\")");
			if (string.IsNullOrEmpty(mapperFrameAssociationId))
				validMapCross = false;

			var associatedMFrameId = 0;
			if (validMapCross)
			{
				associatedMFrameId = LayoutHelper.GetAssociatedMapperFrameId(MapInfoApplication, window.WindowId, currentPage, mapperFrameAssociationId);
				if (associatedMFrameId == 0)
					validMapCross = false;
			}

			string mapperWindow = null;
			if (validMapCross)
			{
				// The result of this query is treated as the mapper window id; an empty result or
				// 0 ends the chain.
				mapperWindow = MapInfoApplication.EvalMapBasicCommand($"LayoutPageItemInfo({window.WindowId},{currentPage},{associatedMFrameId},5)");
				if (string.IsNullOrEmpty(mapperWindow) || Convert.ToInt32(mapperWindow) == 0)
					validMapCross = false;
			}

			if (validMapCross)
				MapInfoApplication.EvalMapBasicCommand($"CreateLegendDlg({mapperWindow},{frameId})");
			else
				MapInfoApplication.EvalMapBasicCommand($"CreateLegendDlg({window.WindowId},{frameId})");
		}

		/// <summary>
		/// obj is the window id stored as CommandParameter by AddContextMenuItemInsertWindow.
		/// Nothing happens unless exactly one frame is selected.
		/// </summary>
		private void OnInsertMapBrowserCommand(object obj)
		{
			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			var selectedFrameIds = LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId);
			if (selectedFrameIds.Count == 1 && obj != null)
				MapInfoApplication.RunMapBasicCommand($"Set Designer Frame Id {selectedFrameIds[0]} From Window {obj}", false);
		}

		/// <summary>
		/// Callers pass the stock button's index, which is non-null only when _newLayoutButton was
		/// found, so the reads of _newLayoutButton below have an object to read.
		/// </summary>
		private void AddNewLayoutFromTemplateGallery(IRibbonControlGroup layoutPageGroup, int newLayoutButtonIndex)
		{
			if (_newLayoutGallery != null && layoutPageGroup.Controls.Contains(_newLayoutGallery))
			{
				layoutPageGroup.Controls.Remove(_newLayoutGallery);

				_layoutGalleryMyTemplates = null;
				_layoutGallerySamples = null;
				_layoutGalleryShared = null;
				_layoutGalleryImportMenu = null;
			}

			// Insert at index + 1, right after the hidden stock button. On a rebuild the save
			// button has slid down to index + 1 after the old gallery was removed, and this insert
			// pushes it back to index + 2. Example: stock button at 0 gives gallery at 1 and save
			// button at 2.
			_newLayoutGallery =
				layoutPageGroup.Controls.Insert(newLayoutButtonIndex + 1, "NewLayoutSplitButton",
					Resource.NewLayoutGallery_Caption, ControlType.Gallery) as IRibbonGalleryControl;

			if (_newLayoutGallery != null)
			{
				_newLayoutGallery.Inline = false;
				// Matches the stock button's size. The KeyTip copied here is replaced below by the
				// gallery's own resource KeyTip.
				_newLayoutGallery.IsLarge = _newLayoutButton.IsLarge;
				_newLayoutGallery.KeyTip = _newLayoutButton.KeyTip;
				// NaN lets WPF size the gallery to its content.
				_newLayoutGallery.Height = double.NaN;
				_newLayoutGallery.Width = double.NaN;
				_newLayoutGallery.IsQatItem = false;

				// ExpandHeight is set again after RefreshTemplateGallery, once the file lists have
				// been checked, and that later value is the one that stays.
				_newLayoutGallery.ExpandWidth = ExpandWidth;        // define expanded width
				_newLayoutGallery.ExpandHeight = ExpandHeight;        // define expanded height

				_newLayoutGallery.ItemHeight = GalleryItemHeight;
				_newLayoutGallery.ItemWidth = GalleryItemWidth;
				// Define KeyTips
				_newLayoutGallery.KeyTip = Resource.NewLayoutGallery_KeyTip;

				//// Create Tooltip with RibbonToolTip
				_newLayoutGallery.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.NewLayoutGallery_Tooltip_Description,
					ToolTipText = Resource.NewLayoutGallery_Tooltip_Text
				};

				// Add Image if required
				_newLayoutGallery.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/newLayoutPage_16x16.png");
				_newLayoutGallery.LargeIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/newLayoutPage_32x32.png");

				// Add a custom filter to the gallery
				_newLayoutGallery.AddFilter(Resource.TemplateGalleryAll_Label);
				// The help id is shared by all of this add-in's controls, and MapInfoEvent_HelpExecuted
				// matches on it.
				_newLayoutGallery.ContextHelpIdentifier = LayoutHelper.ContextHelpIdentifier;

				// The field is nulled whenever the previous gallery is removed, so each new
				// gallery gets its own separator and Import item.
				if (_layoutGalleryImportMenu == null)
				{
					_newLayoutGallery.MenuItems.Add("ImportTemplateMenuItemSeparator", null, ControlType.ContextMenuSeparator);
					_layoutGalleryImportMenu = _newLayoutGallery.MenuItems.Add("ImportTemplateMenuItem", Resource.Gallery_Menu_Import, ControlType.MenuItem) as IRibbonMenuItemControl;
					if (_layoutGalleryImportMenu != null)
					{
						_layoutGalleryImportMenu.ToolTip = new MapInfoRibbonToolTip
						{
							ToolTipDescription = Resource.TemplateImportToolTipDescription,
							ToolTipText = Resource.TemplateImportToolTipText
						};
						_layoutGalleryImportMenu.ContextHelpIdentifier = LayoutHelper.ContextHelpIdentifier;
						// The pack URI points into the add-in's own assembly, found from its
						// CodeBase path.
						_layoutGalleryImportMenu.SmallIcon = PathToUri(string.Format("pack://addinorigin:,,,/file:///{0};component/Images/Import_32x32.png", new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
						_layoutGalleryImportMenu.LargeIcon = PathToUri(string.Format("pack://addinorigin:,,,/file:///{0};component/Images/Import_32x32.png", new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
						_layoutGalleryImportMenu.Command = CommandAdapters.ViewToContractAdapter(GalleryImportCommand);
					}
				}

				CreateGalleryGroups();

				RefreshTemplateGallery();
			}
		}

		/// <summary>
		/// Removes only the items actually present in the menu, and nulls each removed field so the
		/// next AddCommandToContextMenu can add it again.
		/// </summary>
		private void RemoveContextMenuItems()
		{
			var contextMenu = MapInfoApplication.ContextMenus.GetContextMenu(ContextMenuId.LayoutDesignerFrame);

			if (_layoutFrameContextMenuSeparator != null && contextMenu.Controls.Contains(_layoutFrameContextMenuSeparator))
			{
				contextMenu.Controls.Remove(_layoutFrameContextMenuSeparator);
				_layoutFrameContextMenuSeparator = null;
			}

			if (_removeFrameMenuItem != null && contextMenu.Controls.Contains(_removeFrameMenuItem))
			{
				contextMenu.Controls.Remove(_removeFrameMenuItem);
				_removeFrameMenuItem = null;
			}

			if (_removeContentMenuItem != null && contextMenu.Controls.Contains(_removeContentMenuItem))
			{
				contextMenu.Controls.Remove(_removeContentMenuItem);
				_removeContentMenuItem = null;
			}

			if (_insertBrowserMenuItem != null && contextMenu.Controls.Contains(_insertBrowserMenuItem))
			{
				contextMenu.Controls.Remove(_insertBrowserMenuItem);
				_insertBrowserMenuItem = null;
			}

			if (_insertImageMenuItem != null && contextMenu.Controls.Contains(_insertImageMenuItem))
			{
				contextMenu.Controls.Remove(_insertImageMenuItem);
				_insertImageMenuItem = null;
			}

			if (_insertMapMenuItem != null && contextMenu.Controls.Contains(_insertMapMenuItem))
			{
				contextMenu.Controls.Remove(_insertMapMenuItem);
				_insertMapMenuItem = null;
			}

			if (_insertLegendMenuItem != null && contextMenu.Controls.Contains(_insertLegendMenuItem))
			{
				contextMenu.Controls.Remove(_insertLegendMenuItem);
				_insertLegendMenuItem = null;
			}
		}

		/// <summary>
		/// Does nothing when the stock button was not found. The gallery is placed first, so the
		/// save button can then take index + 2.
		/// </summary>
		private void AddControlsToRibbon()
		{
			if (_newLayoutButtonIndex != null)
			{
				var index = _newLayoutButtonIndex.Value;
				AddNewLayoutFromTemplateGallery(_layoutPageGroup, index);

				// The group is read with ?. here, but AddNewLayoutFromTemplateGallery above has
				// already used it without a null check.
				_saveLayoutAsTemplateRibbonButton =
					_layoutPageGroup?.Controls.Insert(index + 2, "SaveLayoutAsTemplateRibbonButton", Resource.Command_TemplateFromLayout_Label, ControlType.Button) as IRibbonButtonControl;

				if (_saveLayoutAsTemplateRibbonButton != null)
				{
					_saveLayoutAsTemplateRibbonButton.IsLarge = true;

					_saveLayoutAsTemplateRibbonButton.KeyTip = Resource.Command_TemplateFromLayout_KeyTip;

					_saveLayoutAsTemplateRibbonButton.ToolTip = new MapInfoRibbonToolTip
					{
						ToolTipDescription = Resource.Command_TemplateFromLayout_Tooltip_Description,
						ToolTipText = Resource.Command_TemplateFromLayout_Tooltip_Text,
						ToolTipDisabledText = Resource.Command_TemplateFromLayout_Tooltip_DisabledText,
						ShowOnDisabled = true,
						HorizontalOffSet = 30,
						VerticalOffSet = -5
					};

					_saveLayoutAsTemplateRibbonButton.Command = CommandAdapters.ViewToContractAdapter(new SaveLayoutAsTemplateCommand(MapInfoApplication));

					_saveLayoutAsTemplateRibbonButton.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/frame_16x16.png");
					_saveLayoutAsTemplateRibbonButton.LargeIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/frame_32x32.png");

					_saveLayoutAsTemplateRibbonButton.IsQatItem = false;
				}
			}
		}

		/// <summary>
		/// The separator is added once and kept across rebuilds. With no active layout window only
		/// the separator is present. Otherwise an insert item is added only when exactly one frame
		/// is selected and that frame is empty, and the remove items are always offered.
		/// </summary>
		private void AddCommandToContextMenu()
		{
			var contextMenu = MapInfoApplication.ContextMenus.GetContextMenu(ContextMenuId.LayoutDesignerFrame);

			if (_layoutFrameContextMenuSeparator == null)
			{
				_layoutFrameContextMenuSeparator = contextMenu.Controls.Add("LayoutTemplateSeparator", "", ControlType.ContextMenuSeparator);
			}

			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			if (window != null)
			{
				var selectedFrames = LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId);
				if (selectedFrames.Count == 1 && !LayoutHelper.HasContent(MapInfoApplication, window.WindowId, selectedFrames.First()))
				{
					// The frame's content type decides which insert item is offered. The
					// frame-changed handler records this type through LayoutHelper when frames are
					// added or filled.
					var selectedFrameContentType = LayoutHelper.GetFrameContentType(MapInfoApplication, window.WindowId, LayoutHelper.GetLayoutCurrentPage(MapInfoApplication, window.WindowId), selectedFrames.First());
					// Any other content type adds no insert item.
					switch (selectedFrameContentType)
					{
						case "Mapper":
							AddContextMenuItemMap(contextMenu);
							break;

						case "Browser":
							AddContextMenuItemBrowser(contextMenu);
							break;

						case "Image":
							AddContextMenuItemImage(contextMenu);
							break;

						case "Legend":
							AddContextMenuItemLegend(contextMenu);
							break;
					}
				}

				AddContextMenuItemRemoveContent(contextMenu, window.WindowId, selectedFrames);
				AddContextMenuItemRemoveFrame(contextMenu);
			}
		}

		/// <summary>
		/// Added once; it stays until RemoveContextMenuItems clears the field.
		/// </summary>
		private void AddContextMenuItemRemoveFrame(IContextMenu contextMenu)
		{
			if (_removeFrameMenuItem != null)
				return;

			_removeFrameMenuItem = contextMenu.Controls.Add("RemoveFrameMenuItem", Resource.Command_RemoveFrame_Label, ControlType.StaticMenuItem) as IContextMenuMenuItem;
			if (_removeFrameMenuItem != null)
			{
				_removeFrameMenuItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.Command_RemoveFrame_Tooltip_Description,
					ToolTipText = Resource.Command_RemoveFrame_Tooltip_Text
				};
				_removeFrameMenuItem.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/removeFrame_16x16.png");
				_removeFrameMenuItem.VerticalAlignment = VerticalAlignment.Center;
				_removeFrameMenuItem.Command = new CommandViewToContractAddInAdapter(RemoveFrameCommand);
			}
		}

		/// <summary>
		/// The field stays null when AddContextMenuItemInsertWindow returns null, so the next menu
		/// rebuild checks again.
		/// </summary>
		private void AddContextMenuItemMap(IContextMenu contextMenu)
		{
			if (_insertMapMenuItem != null)
				return;

			_insertMapMenuItem = AddContextMenuItemInsertWindow(contextMenu, WindowType.Mapper, "InsertMapMenuItem", Resource.Command_InsertMap_Label, Resource.Command_InsertMap_Tooltip_Description, Resource.Command_InsertMap_Tooltip_Text, "insertMap_16x16.png");
		}

		private void AddContextMenuItemBrowser(IContextMenu contextMenu)
		{
			if (_insertBrowserMenuItem != null)
				return;

			_insertBrowserMenuItem = AddContextMenuItemInsertWindow(contextMenu, WindowType.Browser, "InsertBrowserMenuItem", Resource.Command_InsertBrowser_Label, Resource.Command_InsertBrowser_Tooltip_Description, Resource.Command_InsertBrowser_Tooltip_Text, "insertBrowser_16x16.png");
		}

		/// <summary>
		/// Adds an item that puts the one open window of the given type in the selected frame. With
		/// no such window, or more than one, no item is added and null is returned.
		/// </summary>
		private IContextMenuMenuItem AddContextMenuItemInsertWindow(IContextMenu contextMenu, WindowType windowType, string name, string label, string toolTipDescription, string toolTipText, string imageName)
		{
			// windowId comes back through the out parameter; 0 is treated as no window of that
			// type.
			if (LayoutHelper.IsMorethanOneWinTypeOpened(MapInfoApplication, windowType, out var windowId) || windowId == 0)
				return null;

			var menuItem = contextMenu.Controls.Add(name, label, ControlType.StaticMenuItem) as IContextMenuMenuItem;
			if (menuItem != null)
			{
				menuItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = toolTipDescription,
					ToolTipText = toolTipText
				};
				menuItem.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/" + imageName);
				// The command puts the window with this id in the selected frame.
				menuItem.Command = new CommandViewToContractAddInAdapter(InsertMapBrowserCommand);
				// This window id becomes the obj of OnInsertMapBrowserCommand and is written into
				// the MapBasic statement.
				menuItem.CommandParameter = windowId;
			}

			return menuItem;
		}

		/// <summary>
		/// Reuses the command of the host's insert-image button in the LayoutEdit group. When that
		/// button is not found, no image item is added.
		/// </summary>
		private void AddContextMenuItemImage(IContextMenu contextMenu)
		{
			if (_insertImageMenuItem != null)
				return;

			var layoutEditRibbonGroup = MapInfoApplication.Ribbon.Tabs["TabLayout"]?.Groups["LayoutEdit"];
			if (layoutEditRibbonGroup?.Controls["LayoutDesigneInsertImageButton"] is IRibbonButtonControl layoutDesignerInsertImageRibbonButton)
			{
				_insertImageMenuItem = contextMenu.Controls.Add("InsertImageMenuItem", Resource.Command_InsertImage_Label, ControlType.StaticMenuItem) as IContextMenuMenuItem;

				if (_insertImageMenuItem != null)
				{
					_insertImageMenuItem.ToolTip = new MapInfoRibbonToolTip
					{
						ToolTipDescription = Resource.Command_InsertImage_Tooltip_Description,
						ToolTipText = Resource.Command_InsertImage_Tooltip_Text
					};

					if (_insertImageMenuItem != null)
					{
						_insertImageMenuItem.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/image_16x16.png");
						_insertImageMenuItem.ToolTip = new MapInfoRibbonToolTip
						{
							ToolTipDescription = Resource.Command_InsertImage_Tooltip_Description,
							ToolTipText = Resource.Command_InsertImage_Tooltip_Text
						};
						_insertImageMenuItem.Command = layoutDesignerInsertImageRibbonButton.Command;
					}
				}
			}
		}

		/// <summary>
		/// Offered only when the whole chain from the selected legend frame resolves to a mapper
		/// window: association metadata, then mapper frame, then window id. The label shows that
		/// window's title. Any break in the chain adds no item.
		/// </summary>
		private void AddContextMenuItemLegend(IContextMenu contextMenu)
		{
			if (_insertLegendMenuItem != null)
				return;

			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			if (window == null)
				return;

			var selectedFrameIds = LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId);
			var currentpage = LayoutHelper.GetLayoutCurrentPage(MapInfoApplication, window.WindowId);
			var frameId = selectedFrameIds.First();
			if (frameId == 0)
				return;

			var mapperFrameAssociationId = LayoutHelper.GetFrameMetadataValue(MapInfoApplication, window.WindowId, currentpage, frameId, "MapperFrameAssociationId");
			var associatedMFrameId = LayoutHelper.GetAssociatedMapperFrameId(MapInfoApplication, window.WindowId, currentpage, mapperFrameAssociationId);
			if (associatedMFrameId == 0)
				return;

			var mapperWindow = MapInfoApplication.EvalMapBasicCommand($"LayoutPageItemInfo({window.WindowId},{currentpage},{associatedMFrameId},5)");
			if (Convert.ToInt32(mapperWindow) == 0)
				return;

			// The text returned for this window is put into the label through the format string in
			// Command_InsertLegend_Label.
			var associatedMapperTitle = MapInfoApplication.EvalMapBasicCommand($"WindowInfo({mapperWindow},1)");
			var title = string.Format(Resource.Command_InsertLegend_Label, associatedMapperTitle);
			_insertLegendMenuItem = contextMenu.Controls.Add("InsertLegendMenuItem", title, ControlType.StaticMenuItem) as IContextMenuMenuItem;

			if (_insertLegendMenuItem != null)
			{
				_insertLegendMenuItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.Command_InsertLegend_Tooltip_Description,
					ToolTipText = Resource.Command_InsertLegend_Tooltip_Text
				};
				_insertLegendMenuItem.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/insertLegend_16x16.png");
				_insertLegendMenuItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.Command_InsertLegend_Tooltip_Description,
					ToolTipText = Resource.Command_InsertLegend_Tooltip_Text
				};
				_insertLegendMenuItem.Command = new CommandViewToContractAddInAdapter(InsertLegendCommand);
			}
		}

		/// <summary>
		/// Added when at least one selected frame has content. The |= collects the result over all
		/// frames, and an empty selection leaves it false, so no item is added.
		/// </summary>
		private void AddContextMenuItemRemoveContent(IContextMenu contextMenu, int windowId, List<int> items)
		{
			if (_removeContentMenuItem != null)
				return;

			var bRemovePossible = false;
			foreach (var frameId in items)
			{
				bRemovePossible |= LayoutHelper.HasContent(MapInfoApplication, windowId, frameId);
			}

			if (!bRemovePossible)
				return;

			_removeContentMenuItem = contextMenu.Controls.Add("RemoveContentMenuItem", Resource.Command_RemoveFrameContent_Label, ControlType.StaticMenuItem) as IContextMenuMenuItem;
			if (_removeContentMenuItem != null)
			{
				_removeContentMenuItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.Command_RemoveFrameContent_Tooltip_Description,
					ToolTipText = Resource.Command_RemoveFrameContent_Tooltip_Text
				};
				_removeContentMenuItem.SmallIcon = PathToUri("pack://application:,,,/MapInfo.StyleResources;component/Images/Layout/removeContents_16x16.png");
				_removeContentMenuItem.VerticalAlignment = VerticalAlignment.Center;
				_removeContentMenuItem.Command = new CommandViewToContractAddInAdapter(RemoveContentCommand);
			}
		}

		/// <summary>
		/// Filters are added in this order: My Templates, then Shared if available, then Samples if
		/// available. Each group's FilterIndex pairs 0 (All) with its own filter position. With all
		/// three groups the positions are 1, 2 and 3; without Shared, Samples gets 2.
		/// </summary>
		private void CreateGalleryGroups()
		{
			var currentIndex = 1;

			if (_layoutGalleryMyTemplates == null)
			{
				_newLayoutGallery.AddFilter(Resource.TemplateGalleryMyTemplates_Label);

				_layoutGalleryMyTemplates = _newLayoutGallery.Groups.Add("TemplateGalleryGroupMyTemplates", Resource.TemplateGalleryMyTemplates_Label) as IRibbonGalleryGroup;
				if (_layoutGalleryMyTemplates != null)
				{
					_layoutGalleryMyTemplates.FilterIndex = new List<int> {0, currentIndex++};
				}
			}

			if (_layoutGalleryShared == null && LayoutTemplateFileManager.Instance.IsSharedTemplateAvailable)
			{
				_newLayoutGallery.AddFilter(Resource.TemplateGalleryShared_Label);

				_layoutGalleryShared = _newLayoutGallery.Groups.Add("TemplateGalleryGroupShared", Resource.TemplateGalleryShared_Label) as IRibbonGalleryGroup;
				if (_layoutGalleryShared != null)
				{
					_layoutGalleryShared.FilterIndex = new List<int>() {0, currentIndex++};
				}
			}

			if (_layoutGallerySamples == null && LayoutTemplateFileManager.Instance.IsSampleTemplateAvailable)
			{
				_newLayoutGallery.AddFilter(Resource.TemplateGallerySamples_Label);

				_layoutGallerySamples = _newLayoutGallery.Groups.Add("TemplateGalleryGroupSample", Resource.TemplateGallerySamples_Label) as IRibbonGalleryGroup;
				if (_layoutGallerySamples != null)
				{
					// Samples is the last group, so currentIndex is not advanced after it.
					_layoutGallerySamples.FilterIndex = new List<int>() {0, currentIndex};
				}
			}
		}

		/// <summary>
		/// Lists every template whose file exists under the folder. Entries whose file is missing
		/// are handed to RemoveTemplateFile only after the loop, so templateFiles is not changed
		/// while it is being enumerated. A null gallery adds no items, but missing entries are
		/// still removed.
		/// </summary>
		private void RefreshTemplateList(
			IRibbonGalleryGroup gallery,
			LayoutTemplateFiles templateFiles,
			string layoutTemplateFolderPath,
			bool bShowDeletebutton,
			bool bShowEditButton,
			bool bShowPublishButton,
			bool bShowExportButton)
		{
			var invalidTemplateFiles = new List<TemplateFile>();
			foreach (var layoutTemplateFile in templateFiles)
			{
				var fileName = Path.Combine(layoutTemplateFolderPath, layoutTemplateFile.FileName);
				if (!File.Exists(fileName))
				{
					invalidTemplateFiles.Add(layoutTemplateFile);
				}
				else
				{
					AddGalleryItem(gallery, layoutTemplateFile, layoutTemplateFolderPath, bShowDeletebutton, bShowEditButton, bShowPublishButton, bShowExportButton);
				}
			}

			foreach (var item in invalidTemplateFiles)
			{
				LayoutTemplateFileManager.Instance.RemoveTemplateFile(item, templateFiles);
			}
		}

		/// <summary>
		/// The three groups are refreshed in the same order as their filters. ExpandHeight is then
		/// recomputed, because the refresh may have dropped missing files.
		/// </summary>
		private void RefreshTemplateGallery()
		{
			RefreshTemplateGallery(TemplateFile.TemplateTypes.MyTemplate);
			RefreshTemplateGallery(TemplateFile.TemplateTypes.Shared);
			RefreshTemplateGallery(TemplateFile.TemplateTypes.Sample);

			_newLayoutGallery.ExpandHeight = ExpandHeight;
		}

		/// <summary>
		/// Each group is cleared before it is refilled. My Templates always starts with the blank
		/// item. Shared is listed only when its folder path is set and it has files, and its items
		/// get no Publish button.
		/// </summary>
		private void RefreshTemplateGallery(TemplateFile.TemplateTypes type)
		{
			switch (type)
			{
				case TemplateFile.TemplateTypes.MyTemplate:
					_layoutGalleryMyTemplates?.Controls.Clear();
					AddBlankTemplateGalleryItem(_layoutGalleryMyTemplates);

					RefreshTemplateList(_layoutGalleryMyTemplates, LayoutTemplateFileManager.Instance.MyTemplateFiles, LayoutTemplateFileManager.Instance.MyTemplateFolderPath, true, true, ShowPublishButton, true);
					break;
				case TemplateFile.TemplateTypes.Sample:
					_layoutGallerySamples?.Controls.Clear();
					RefreshTemplateList(_layoutGallerySamples, LayoutTemplateFileManager.Instance.SampleFiles, LayoutTemplateFileManager.Instance.SampleTemplateFolderPath, true, true, ShowPublishButton, true);
					break;
				case TemplateFile.TemplateTypes.Shared:
					_layoutGalleryShared?.Controls.Clear();
					if (LayoutTemplateFileManager.Instance.SharedTemplateFolderPath != null &&
						LayoutTemplateFileManager.Instance.SharedFiles != null &&
						LayoutTemplateFileManager.Instance.SharedFiles.Count > 0)
					{
						RefreshTemplateList(_layoutGalleryShared, LayoutTemplateFileManager.Instance.SharedFiles, LayoutTemplateFileManager.Instance.SharedTemplateFolderPath, true, true, false, true);
					}
					break;
			}
		}

		/// <summary>
		/// The blank item reuses the stock new-page command, so choosing it makes a plain new
		/// layout. It is sized like the template items.
		/// </summary>
		private void AddBlankTemplateGalleryItem(IRibbonGalleryGroup galleryGroup)
		{
			var galleryItem = galleryGroup?.Controls.Add("BlankTemplateGalleryItem", Resource.Layout_Gallery_BlankTemplate, ControlType.GalleryItem) as IRibbonGalleryItem;
			if (galleryItem != null)
			{
				galleryItem.LargeIcon = PathToUri(string.Format("pack://addinorigin:,,,/file:///{0};component/Images/blankTemplate.jpg", new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
				galleryItem.Orientation = Orientation.Vertical;
				galleryItem.Width = GalleryItemWidth;
				galleryItem.Height = GalleryItemHeight;
				galleryItem.TextWidth = GalleryItemWidth - 4;
				galleryItem.TextHeight = GalleryTextHeight;
				galleryItem.TextTrimming = TextTrimming.CharacterEllipsis;
				galleryItem.ContextHelpIdentifier = LayoutHelper.ContextHelpIdentifier;
				galleryItem.IconHeight = GalleryIconHeight;
				galleryItem.IconWidth = GalleryItemWidth - 6;
				galleryItem.Stretch = Stretch.Uniform;
				galleryItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = Resource.Layout_Gallery_BlankTemplate,
					ToolTipText = Resource.Layout_Gallery_BlankTemplateToolTipText
				};
				galleryItem.Command = _newLayoutButton.Command;
			}
		}

		/// <summary>
		/// The control name is "_" plus the file name without its extension, with each run of
		/// characters other than letters and digits replaced by one underscore. Example: "Site Plan
		/// (A4)" becomes "_Site_Plan_A4_". The leading underscore keeps a name from starting with a
		/// digit.
		/// </summary>
		private void AddGalleryItem(
			IRibbonGalleryGroup galleryGroup,
			TemplateFile layoutTemplateFile,
			string templateBasePath,
			bool bShowDeleteButton,
			bool bShowEditButton,
			bool bShowPubButton,
			bool bShowExportButton)
		{
			var templateFilePath = Path.Combine(templateBasePath, layoutTemplateFile.FileName);
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(layoutTemplateFile.FileName);
			var fileName = string.Format("_{0}", fileNameWithoutExtension);
			fileName = Regex.Replace(fileName, "[^0-9A-Za-z]+", "_");

			// Create a new RibbonGalleryItem
			if (galleryGroup?.Controls.Add(fileName, layoutTemplateFile.TemplateName, ControlType.GalleryItem) is IRibbonGalleryItem newGalleryItem)
			{
				// The thumbnail path is relative to the template folder. Without a thumbnail the
				// item has no large icon.
				if (layoutTemplateFile.ThumbnailPath != null)
					newGalleryItem.LargeIcon = new Uri(Path.Combine(templateBasePath, layoutTemplateFile.ThumbnailPath), UriKind.RelativeOrAbsolute);

				// Define Context Help Identifier
				newGalleryItem.ContextHelpIdentifier = LayoutHelper.ContextHelpIdentifier;
				newGalleryItem.Orientation = Orientation.Vertical;
				newGalleryItem.TextWidth = GalleryItemWidth - 4;
				newGalleryItem.TextHeight = GalleryTextHeight;
				newGalleryItem.TextWrapping = TextWrapping.NoWrap;
				newGalleryItem.TextTrimming = TextTrimming.CharacterEllipsis;
				newGalleryItem.ControlsVisibleOnMouseHover = true;

				newGalleryItem.IconHeight = GalleryIconHeight;
				newGalleryItem.IconWidth = GalleryItemWidth - 6;
				newGalleryItem.Stretch = Stretch.Uniform;
				newGalleryItem.ToolTip = new MapInfoRibbonToolTip
				{
					ToolTipDescription = layoutTemplateFile.TemplateName,
					ToolTipText = layoutTemplateFile.TemplateDescription
				};

				// The full template path becomes the obj of OnGalleryItemCommand.
				newGalleryItem.Command = new CommandViewToContractAddInAdapter(GalleryItemCommand);
				newGalleryItem.CommandParameter = templateFilePath;

				// Add Edit Button to Gallery Item
				if (bShowEditButton)
				{
					AddButtonToGalleryItem(newGalleryItem.Controls, layoutTemplateFile, "EditTemplate", Resource.EditButton_ToolTip_Text, Resource.EditButton_ToolTip_Description, "editTemplate_16x16.png", GalleryEditCommand);
				}

				// Add Delete Button to Gallery Item
				if (bShowDeleteButton)
				{
					AddButtonToGalleryItem(newGalleryItem.Controls, layoutTemplateFile, "DeleteTemplate", Resource.DeleteButton_ToolTip_Text, Resource.DeleteButton_ToolTip_Description, "delTemplate_16x16.png", GalleryDeleteCommand);
				}

				// Add Export Button to Gallery Item
				if (bShowExportButton)
				{
					AddButtonToGalleryItem(newGalleryItem.Controls, layoutTemplateFile, "ExportTemplate", Resource.ExportButton_ToolTip_Text, Resource.ExportButton_ToolTip_Description, "ExportTemplate_16x16.png", GalleryExportCommand);
				}

				// Add Publish Button to Gallery Item
				if (bShowPubButton)
				{
					// The Publish button is given a left margin of 60.
					var pubCtrl = AddButtonToGalleryItem(newGalleryItem.Controls, layoutTemplateFile, "PublishTemplate", Resource.PubButton_ToolTip_Text, Resource.PubButton_ToolTip_Description, "pubTemplate_16x16.png", GalleryPublishCommand);
					if (pubCtrl != null)
						pubCtrl.LeftMargin = 60;
				}
			}
		}

		/// <summary>
		/// Adds a tiny icon button to a gallery item. A null template adds nothing and returns
		/// null. The parameter encodes the template, and the handlers decode it with
		/// ParseCommandParameter.
		/// </summary>
		private IMapInfoControl AddButtonToGalleryItem(IMapInfoControlCollection controls, TemplateFile templateFile, string name, string toolTip, string toolTipDescription, string imagePath, ICommand command)
		{
			if (templateFile == null)
				return null;

			var imageBasePath = string.Format("pack://addinorigin:,,,/file:///{0};component/Images/", new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath);

			var galleryControl = controls.Add(name, string.Empty, ControlType.Button) as IRibbonButtonControl;
			if (galleryControl != null)
			{
				galleryControl.IsExtraSmall = true;
				galleryControl.ToolTip = new MapInfoRibbonToolTip {ToolTipDescription = toolTipDescription, ToolTipText = toolTip};
				galleryControl.TopMargin = -5;
				galleryControl.LeftPadding = 1;
				galleryControl.RightPadding = 0;
				galleryControl.TopPadding = 0;
				galleryControl.BottomPadding = 1;

				galleryControl.Command = new CommandViewToContractAddInAdapter(command);
				galleryControl.CommandParameter = LayoutHelper.GalleryCommandParameter(templateFile);
				galleryControl.LargeIcon = PathToUri(imageBasePath + imagePath);
				galleryControl.SmallIcon = PathToUri(imageBasePath + imagePath);
			}

			return galleryControl;
		}

		/// <summary>
		/// A string that Uri rejects gives null instead of an exception, so a bad image path leaves
		/// the icon unset.
		/// </summary>
		private static Uri PathToUri(string uri)
		{
			try
			{
				return new Uri(uri, UriKind.RelativeOrAbsolute);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Each chosen zip is extracted into the My Templates folder. A failure only adds that
		/// file's message, and the remaining files are still processed. Success text is shown only
		/// when no file failed; otherwise the failure text is followed by every collected message.
		/// </summary>
		private void OnGalleryImportCommand(object obj)
		{
			var openFileDialog = new OpenFileDialog
			{
				Filter = Resource.TemplateZipFilter,
				InitialDirectory = @"C:\",
				Title = Resource.ImportDialog_Title,
				Multiselect = true
			};

			if (openFileDialog.ShowDialog() == true)
			{
				var bImported = false;
				var message = "";

				// Process input if the user clicked OK.
				foreach (var fileName in openFileDialog.FileNames)
				{
					try
					{
						ZipFile.ExtractToDirectory(fileName, LayoutTemplateFileManager.Instance.MyTemplateFolderPath);
						bImported = true;
					}
					catch (Exception ex)
					{
						message += ex.Message + "\n";
					}
				}

				if (string.IsNullOrEmpty(message))
				{
					message = Resource.TemplateImportSucessfully;
				}
				else
				{
					message = Resource.TemplateImportFailed + "\n" + message;
				}

				if (bImported)
				{
					// The binding is dropped while the list reloads, so the reload's collection
					// changes do not each rebuild the gallery; one explicit rebuild follows.
					UnBindToCollectionChanged();
					LayoutTemplateFileManager.Instance.RefreshTemplateFilesList(TemplateFile.TemplateTypes.MyTemplate, false);
					BindToCollectionChanged();
					RefreshTemplateGalleryControl();
				}

				UMessageBox.Show(message, Resource.MB_IDS_ADDIN_NAME, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		/// <summary>
		/// obj is the template file path set as the gallery item's CommandParameter; LayoutCreator
		/// builds the new layout from that file.
		/// </summary>
		private void OnGalleryItemCommand(object obj)
		{
			if (obj != null)
			{
				var filePath = obj.ToString();
				var layoutCreator = new LayoutCreator(MapInfoApplication, filePath);
				layoutCreator.CreateNewLayoutFromTemplate();
			}
		}

		/// <summary>
		/// Removes every selected frame of the active layout, in descending id order, then rebuilds
		/// the context menu for the changed selection.
		/// </summary>
		private void OnRemoveFrameCommand(object obj)
		{
			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			foreach (var frameId in LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId).OrderByDescending(item => item))
				MapInfoApplication.RunMapBasicCommand($"Remove Designer Frame Window {window.WindowId} Id {frameId}", false);

			ResetContextMenuItems();
		}

		/// <summary>
		/// Clears the content of each selected frame in the active layout; the frames themselves
		/// stay.
		/// </summary>
		private void OnRemoveContentCommand(object obj)
		{
			var window = LayoutHelper.GetActiveLayoutwindow(MapInfoApplication);
			foreach (var frameId in LayoutHelper.GetSelectedFrameIds(MapInfoApplication, window.WindowId))
				MapInfoApplication.RunMapBasicCommand($"Set Designer Frame Window {window.WindowId} Id {frameId} Clear", false);
		}

		/// <summary>
		/// Editing needs Modify rights on the folder of the template's type. The gallery is rebuilt
		/// only when the edit reports a change. A missing right shows an error naming the folder.
		/// </summary>
		private void OnGalleryEditCommand(object obj)
		{
			if (obj == null)
				return;
			var parameter = obj as string;
			var templateName = "";
			var type = TemplateFile.TemplateTypes.MyTemplate;
			LayoutHelper.ParseCommandParameter(parameter, ref templateName, ref type);

			if (LayoutHelper.DirectoryHasPermission(LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type), FileSystemRights.Modify))
			{
				if (EditDeleteTemplate(templateName, type, false))
					RefreshTemplateGalleryControl();
			}
			else
			{
				UMessageBox.Show(string.Format(Resource.TemplateGalleryShared_ModifyAccess_Error, LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type)), Resource.MB_IDS_ADDIN_NAME);
			}
		}

		/// <summary>
		/// Returns false for an empty name, or for a type with no file collection or folder path.
		/// Otherwise it passes the request on to the overload below.
		/// </summary>
		private bool EditDeleteTemplate(string templateName, TemplateFile.TemplateTypes type, bool bDelete)
		{
			if (string.IsNullOrEmpty(templateName))
				return false;

			var templateFiles = LayoutTemplateFileManager.Instance.TemplateTypeToTemplateFiles(type);
			var templateFolderPath = LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type);

			if (templateFiles == null || string.IsNullOrEmpty(templateFolderPath))
				return false;

			return EditDeleteTemplate(templateName, templateFiles, templateFolderPath, bDelete);
		}

		/// <summary>
		/// Takes the first template whose name matches case-insensitively. A delete returns true;
		/// an edit returns what EditTemplateDetails returns; no match returns false.
		/// </summary>
		private bool EditDeleteTemplate(string templateName, LayoutTemplateFiles templateFiles, string templateFolderPath, bool bDelete)
		{
			var templateFile = templateFiles.FirstOrDefault(t => string.Equals(t.TemplateName, templateName, StringComparison.OrdinalIgnoreCase));
			if (templateFile != null)
			{
				if (bDelete)
				{
					LayoutTemplateFileManager.Instance.RemoveTemplateFile(templateFile, templateFiles);
					return true;
				}
				else
					return LayoutTemplateFileManager.Instance.EditTemplateDetails(templateFile, templateFiles, templateFolderPath, Resource.RenameTemplate_Title, MapInfoApplication);
			}

			return false;
		}

		/// <summary>
		/// Decodes a gallery button parameter into a template. Returns null for a parameter that is
		/// not a string, an empty decoded name, a type with no collection, or no case-insensitive
		/// name match.
		/// </summary>
		private TemplateFile ParseCommandAndGetTemplateFile(object obj)
		{
			if (!(obj is string parameter))
				return null;

			var templateName = "";
			var type = TemplateFile.TemplateTypes.MyTemplate;
			LayoutHelper.ParseCommandParameter(parameter, ref templateName, ref type);
			if (string.IsNullOrEmpty(templateName))
				return null;

			var templateFiles = LayoutTemplateFileManager.Instance.TemplateTypeToTemplateFiles(type);
			if (templateFiles == null)
				return null;

			return templateFiles.FirstOrDefault(item => string.Compare(item.TemplateName, templateName, StringComparison.OrdinalIgnoreCase) == 0);
		}

		private void OnGalleryExportCommand(object obj)
		{
			var template = ParseCommandAndGetTemplateFile(obj);
			if (template != null)
			{
				LayoutTemplateFileManager.Instance.ExportTemplate(template, MapInfoApplication);
			}
		}

		private void OnGalleryPublishCommand(object obj)
		{
			var template = ParseCommandAndGetTemplateFile(obj);
			if (template != null)
			{
				LayoutTemplateFileManager.Instance.PublishTemplate(template, MapInfoApplication);
			}
		}

		/// <summary>
		/// Asks for confirmation first. The delete then needs both Delete and
		/// DeleteSubdirectoriesAndFiles rights on the type's folder; without them an error naming
		/// the folder is shown.
		/// </summary>
		private void OnGalleryDeleteCommand(object obj)
		{
			if (obj == null)
				return;
			var parameter = obj as string;
			var templateName = "";
			var type = TemplateFile.TemplateTypes.MyTemplate;
			LayoutHelper.ParseCommandParameter(parameter, ref templateName, ref type);

			if (string.IsNullOrEmpty(templateName))
				return;

			if (UMessageBox.Show(string.Format(Resource.DeleteTemplate_Message, templateName), Resource.DeleteTemplate_Title, MessageBoxButton.YesNo) == MessageBoxResult.No)
				return;

			if (LayoutHelper.DirectoryHasPermission(LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type), FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.Delete))
			{
				EditDeleteTemplate(templateName, type, true);
			}
			else
			{
				UMessageBox.Show(string.Format(Resource.TemplateGalleryShared_DeleteAccess_Error, LayoutTemplateFileManager.Instance.TemplateTypeToFolderPath(type)), Resource.MB_IDS_ADDIN_NAME);
			}
		}

		/// <summary>
		/// Rebuilds the whole gallery. Does nothing when the stock new-page button was not found at
		/// Initialize.
		/// </summary>
		public void RefreshTemplateGalleryControl()
		{
			if (_newLayoutButtonIndex != null)
			{
				AddNewLayoutFromTemplateGallery(_layoutPageGroup, _newLayoutButtonIndex.Value);
			}
		}

		/// <summary>
		/// A change in any bound template collection rebuilds the whole gallery, not just the group
		/// that changed.
		/// </summary>
		private void TemplateFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RefreshTemplateGalleryControl();
		}

		/// <summary>
		/// Added and ContentSet frames get their content-type metadata recorded. Added and Removed
		/// also rebuild the context menu, and an ImageLoaded frame is recorded only when it is an
		/// image frame. Other event types are ignored.
		/// </summary>
		private void MapInfoEvent_LayoutFrameChanged(object sender, LayoutFrameChangedEventArgs e)
		{
			if (e != null && MapInfoApplication != null && e.WindowInfo != null)
			{
				var frameEventType = e.EventType;
				var frameId = e.FrameIndex;

				switch (frameEventType)
				{
					case LayoutFrameEventType.Added:
						LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(MapInfoApplication, e.WindowInfo.WindowId, frameId, e.LayoutPageNumber);
						ResetContextMenuItems();
						break;

					case LayoutFrameEventType.ContentSet:
						LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(MapInfoApplication, e.WindowInfo.WindowId, frameId, e.LayoutPageNumber);
						break;

					case LayoutFrameEventType.Removed:
						ResetContextMenuItems();
						break;

					case LayoutFrameEventType.ImageLoaded:
						if (LayoutHelper.IsImageFrame(MapInfoApplication, frameId, e.WindowInfo, e.LayoutPageNumber))
							LayoutHelper.SetMetadataContentTypeForMapperBrowserImageLegend(MapInfoApplication, e.WindowInfo.WindowId, frameId, e.LayoutPageNumber);
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Shows the add-in help for the save button, the stock new-page button, or any control
		/// carrying the add-in's help identifier. Any exception here is caught and dropped, such as
		/// an identifier that int.Parse cannot read, so it never leaves the handler.
		/// </summary>
		private void MapInfoEvent_HelpExecuted(object sender, IMapInfoControl e)
		{
			if (e != null)
			{
				try
				{
					var contextHelpIdentifier = 0;
					if (e.ContextHelpIdentifier != null)
						contextHelpIdentifier = int.Parse(e.ContextHelpIdentifier.ToString());
					if (e.ControlId == _saveLayoutAsTemplateRibbonButton.ControlId || LayoutHelper.ContextHelpIdentifier == contextHelpIdentifier || e.ControlId == _newLayoutButton.ControlId)
						LayoutHelper.ShowHelp(MapInfoApplication);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
