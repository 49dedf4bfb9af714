// Stand-in for MapInfo Pro's .NET API (the MapInfo.Types assembly), which can't be had here.
// It holds only the types and members that the add-in calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MapInfo.Types
{
    /// <summary>
    /// The running MapInfo Pro, as an add-in sees it.
    /// </summary>
    public interface IMapInfoPro
    {
        /// <summary>Evaluates a MapBasic expression and returns its value as text.</summary>
        string EvalMapBasicCommand(string expression);

        /// <summary>Runs a MapBasic statement.</summary>
        void RunMapBasicCommand(string command, bool runAsync);

        /// <summary>Handle of the main window.</summary>
        IntPtr MainHwnd { get; }

        /// <summary>The main ribbon.</summary>
        IRibbon Ribbon { get; }

        /// <summary>The context menus of the host's windows.</summary>
        IContextMenus ContextMenus { get; }

        /// <summary>The docking manager of the document windows.</summary>
        IDockingManager DockingManager { get; }

        /// <summary>Opens the help topic with the given context id.</summary>
        void OpenHelp(int contextHelpId);
    }

    /// <summary>
    /// The MapBasic application that hosts an add-in.
    /// </summary>
    public interface IMapBasicApplication
    {
    }

    /// <summary>
    /// The ribbon with its tabs.
    /// </summary>
    public interface IRibbon
    {
        /// <summary>The tabs by name.</summary>
        IRibbonTabCollection Tabs { get; }
    }

    /// <summary>
    /// The tabs of the ribbon.
    /// </summary>
    public interface IRibbonTabCollection
    {
        /// <summary>The tab of that name, or null.</summary>
        IRibbonTab this[string name] { get; }
    }

    /// <summary>
    /// A ribbon tab with its groups.
    /// </summary>
    public interface IRibbonTab
    {
        /// <summary>The groups by name.</summary>
        IRibbonControlGroupCollection Groups { get; }
    }

    /// <summary>
    /// The groups of a ribbon tab.
    /// </summary>
    public interface IRibbonControlGroupCollection
    {
        /// <summary>The group of that name, or null.</summary>
        IRibbonControlGroup this[string name] { get; }
    }

    /// <summary>
    /// A group of ribbon controls.
    /// </summary>
    public interface IRibbonControlGroup
    {
        /// <summary>The controls of the group.</summary>
        IMapInfoControlCollection Controls { get; }
    }

    /// <summary>
    /// The context menus of the host.
    /// </summary>
    public interface IContextMenus
    {
        /// <summary>The context menu of that id.</summary>
        IContextMenu GetContextMenu(ContextMenuId id);
    }

    /// <summary>
    /// A context menu.
    /// </summary>
    public interface IContextMenu
    {
        /// <summary>The items of the menu.</summary>
        IMapInfoControlCollection Controls { get; }
    }

    /// <summary>
    /// The docking manager of the document windows.
    /// </summary>
    public interface IDockingManager
    {
        /// <summary>The document window in front, or null.</summary>
        IWindowInfo FrontDocumentWindow { get; }
    }

    /// <summary>
    /// A document window.
    /// </summary>
    public interface IWindowInfo
    {
        /// <summary>The MapBasic window id.</summary>
        int WindowId { get; }

        /// <summary>The kind of window.</summary>
        WindowType WindowType { get; }
    }

    /// <summary>
    /// Kinds of window, numbered as WindowInfo(id, 3) answers.
    /// </summary>
    public enum WindowType
    {
        Mapper = 1,
        Browser = 2,
        Layout = 3
    }

    /// <summary>
    /// Kinds of control that a control collection creates.
    /// </summary>
    public enum ControlType
    {
        Button,
        Gallery,
        GalleryItem,
        MenuItem,
        StaticMenuItem,
        ContextMenuSeparator
    }

    /// <summary>
    /// Ids of the host's context menus.
    /// </summary>
    public enum ContextMenuId
    {
        LayoutDesignerFrame
    }

    /// <summary>
    /// A control of the ribbon or of a menu.
    /// </summary>
    public interface IMapInfoControl
    {
        /// <summary>The id of the control: the name it was created with.</summary>
        string ControlId { get; }

        /// <summary>The text shown on the control.</summary>
        string Caption { get; set; }

        /// <summary>Whether the control is shown.</summary>
        Visibility Visibility { get; set; }

        /// <summary>The help topic id of the control.</summary>
        object ContextHelpIdentifier { get; set; }

        /// <summary>The tooltip.</summary>
        MapInfoRibbonToolTip ToolTip { get; set; }

        /// <summary>The small icon.</summary>
        Uri SmallIcon { get; set; }

        /// <summary>The large icon.</summary>
        Uri LargeIcon { get; set; }

        /// <summary>The command run when the control is clicked.</summary>
        ICommand Command { get; set; }

        /// <summary>The parameter handed to the command.</summary>
        object CommandParameter { get; set; }

        /// <summary>The left margin.</summary>
        double LeftMargin { get; set; }

        /// <summary>The top margin.</summary>
        double TopMargin { get; set; }

        /// <summary>The left padding.</summary>
        double LeftPadding { get; set; }

        /// <summary>The right padding.</summary>
        double RightPadding { get; set; }

        /// <summary>The top padding.</summary>
        double TopPadding { get; set; }

        /// <summary>The bottom padding.</summary>
        double BottomPadding { get; set; }
    }

    /// <summary>
    /// The controls of a group, gallery item, menu or context menu, in order.
    /// </summary>
    public interface IMapInfoControlCollection : IEnumerable<IMapInfoControl>
    {
        /// <summary>The control of that name, or null.</summary>
        IMapInfoControl this[string name] { get; }

        /// <summary>Creates a control at the end.</summary>
        IMapInfoControl Add(string name, string caption, ControlType type);

        /// <summary>Creates a control at the index.</summary>
        IMapInfoControl Insert(int index, string name, string caption, ControlType type);

        /// <summary>The index of the control, or -1.</summary>
        int IndexOf(IMapInfoControl control);

        /// <summary>Whether the control is in the collection.</summary>
        bool Contains(IMapInfoControl control);

        /// <summary>Removes the control.</summary>
        bool Remove(IMapInfoControl control);

        /// <summary>Removes every control.</summary>
        void Clear();
    }

    /// <summary>
    /// A ribbon button.
    /// </summary>
    public interface IRibbonButtonControl : IMapInfoControl
    {
        /// <summary>Whether the button is large.</summary>
        bool IsLarge { get; set; }

        /// <summary>Whether the button is extra small.</summary>
        bool IsExtraSmall { get; set; }

        /// <summary>The key tip.</summary>
        string KeyTip { get; set; }

        /// <summary>Whether the button may go on the quick access toolbar.</summary>
        bool IsQatItem { get; set; }
    }

    /// <summary>
    /// A ribbon gallery.
    /// </summary>
    public interface IRibbonGalleryControl : IMapInfoControl
    {
        /// <summary>Whether the gallery shows inline in the ribbon.</summary>
        bool Inline { get; set; }

        /// <summary>Whether the gallery button is large.</summary>
        bool IsLarge { get; set; }

        /// <summary>The key tip.</summary>
        string KeyTip { get; set; }

        /// <summary>Whether the gallery may go on the quick access toolbar.</summary>
        bool IsQatItem { get; set; }

        /// <summary>The width.</summary>
        double Width { get; set; }

        /// <summary>The height.</summary>
        double Height { get; set; }

        /// <summary>The width when expanded.</summary>
        double ExpandWidth { get; set; }

        /// <summary>The height when expanded.</summary>
        double ExpandHeight { get; set; }

        /// <summary>The width of an item.</summary>
        double ItemWidth { get; set; }

        /// <summary>The height of an item.</summary>
        double ItemHeight { get; set; }

        /// <summary>The groups of the gallery.</summary>
        IRibbonGalleryGroupCollection Groups { get; }

        /// <summary>The menu items below the gallery.</summary>
        IMapInfoControlCollection MenuItems { get; }

        /// <summary>Adds a filter; filters are numbered from 0 in the order added.</summary>
        void AddFilter(string filter);
    }

    /// <summary>
    /// The groups of a gallery.
    /// </summary>
    public interface IRibbonGalleryGroupCollection
    {
        /// <summary>Creates a group at the end.</summary>
        IRibbonGalleryGroup Add(string name, string caption);
    }

    /// <summary>
    /// A group of gallery items.
    /// </summary>
    public interface IRibbonGalleryGroup : IMapInfoControl
    {
        /// <summary>The filters under which the group shows.</summary>
        List<int> FilterIndex { get; set; }

        /// <summary>The items of the group.</summary>
        IMapInfoControlCollection Controls { get; }
    }

    /// <summary>
    /// An item of a gallery.
    /// </summary>
    public interface IRibbonGalleryItem : IMapInfoControl
    {
        /// <summary>The width.</summary>
        double Width { get; set; }

        /// <summary>The height.</summary>
        double Height { get; set; }

        /// <summary>How icon and text are stacked.</summary>
        Orientation Orientation { get; set; }

        /// <summary>The width of the text.</summary>
        double TextWidth { get; set; }

        /// <summary>The height of the text.</summary>
        double TextHeight { get; set; }

        /// <summary>How the text wraps.</summary>
        TextWrapping TextWrapping { get; set; }

        /// <summary>How the text is cut.</summary>
        TextTrimming TextTrimming { get; set; }

        /// <summary>The width of the icon.</summary>
        double IconWidth { get; set; }

        /// <summary>The height of the icon.</summary>
        double IconHeight { get; set; }

        /// <summary>How the icon is stretched.</summary>
        Stretch Stretch { get; set; }

        /// <summary>Whether the item's buttons show only under the mouse.</summary>
        bool ControlsVisibleOnMouseHover { get; set; }

        /// <summary>The buttons of the item.</summary>
        IMapInfoControlCollection Controls { get; }
    }

    /// <summary>
    /// A menu item of a ribbon control.
    /// </summary>
    public interface IRibbonMenuItemControl : IMapInfoControl
    {
    }

    /// <summary>
    /// An item of a context menu.
    /// </summary>
    public interface IContextMenuMenuItem : IMapInfoControl
    {
        /// <summary>The vertical alignment.</summary>
        VerticalAlignment VerticalAlignment { get; set; }
    }

    /// <summary>
    /// The tooltip of a ribbon or menu control.
    /// </summary>
    public class MapInfoRibbonToolTip
    {
        /// <summary>The title.</summary>
        public string ToolTipText { get; set; }

        /// <summary>The description.</summary>
        public string ToolTipDescription { get; set; }

        /// <summary>The text shown while the control is disabled.</summary>
        public string ToolTipDisabledText { get; set; }

        /// <summary>Whether the tooltip shows while the control is disabled.</summary>
        public bool ShowOnDisabled { get; set; }

        /// <summary>The horizontal offset.</summary>
        public double HorizontalOffSet { get; set; }

        /// <summary>The vertical offset.</summary>
        public double VerticalOffSet { get; set; }
    }

    /// <summary>
    /// Hands an add-in's command to the host.
    /// </summary>
    public class CommandViewToContractAddInAdapter : ICommand
    {
        private readonly ICommand _command;

        /// <summary>Wraps the add-in's command.</summary>
        public CommandViewToContractAddInAdapter(ICommand command)
        {
            _command = command ?? throw new ArgumentNullException(nameof(command));
        }

        /// <summary>Raised when the wrapped command's state changes.</summary>
        public event EventHandler CanExecuteChanged
        {
            add { _command.CanExecuteChanged += value; }
            remove { _command.CanExecuteChanged -= value; }
        }

        /// <summary>Asks the wrapped command.</summary>
        public bool CanExecute(object parameter)
        {
            return _command.CanExecute(parameter);
        }

        /// <summary>Runs the wrapped command.</summary>
        public void Execute(object parameter)
        {
            _command.Execute(parameter);
        }
    }

    /// <summary>
    /// Makes the adapters that hand commands to the host.
    /// </summary>
    public static class CommandAdapters
    {
        /// <summary>Wraps an add-in's command for the host.</summary>
        public static ICommand ViewToContractAdapter(ICommand command)
        {
            return new CommandViewToContractAddInAdapter(command);
        }
    }

    /// <summary>
    /// What happened to a layout frame.
    /// </summary>
    public enum LayoutFrameEventType
    {
        Added,
        Removed,
        ContentSet,
        ImageLoaded
    }

    /// <summary>
    /// Tells which frame of which layout changed, and how.
    /// </summary>
    public class LayoutFrameChangedEventArgs : EventArgs
    {
        /// <summary>Makes the arguments.</summary>
        public LayoutFrameChangedEventArgs(IWindowInfo windowInfo, LayoutFrameEventType eventType, int frameIndex, int layoutPageNumber)
        {
            WindowInfo = windowInfo;
            EventType = eventType;
            FrameIndex = frameIndex;
            LayoutPageNumber = layoutPageNumber;
        }

        /// <summary>The layout window.</summary>
        public IWindowInfo WindowInfo { get; }

        /// <summary>What happened.</summary>
        public LayoutFrameEventType EventType { get; }

        /// <summary>The frame's index on its page.</summary>
        public int FrameIndex { get; }

        /// <summary>The frame's page.</summary>
        public int LayoutPageNumber { get; }
    }

    /// <summary>
    /// The host's events that add-ins subscribe to.
    /// </summary>
    public static class MapInfoEvent
    {
        /// <summary>Raised when help is asked for on a control.</summary>
        public static event EventHandler<IMapInfoControl> HelpExecuted;

        /// <summary>Raised when a layout frame is added, removed or filled.</summary>
        public static event EventHandler<LayoutFrameChangedEventArgs> LayoutFrameChanged;

        /// <summary>Raised when the selection of a layout changes.</summary>
        public static event EventHandler<IWindowInfo> LayoutSelectionChanged;

        internal static void RaiseHelpExecuted(object sender, IMapInfoControl control)
        {
            HelpExecuted?.Invoke(sender, control);
        }

        internal static void RaiseLayoutFrameChanged(object sender, LayoutFrameChangedEventArgs e)
        {
            LayoutFrameChanged?.Invoke(sender, e);
        }

        internal static void RaiseLayoutSelectionChanged(object sender, IWindowInfo window)
        {
            LayoutSelectionChanged?.Invoke(sender, window);
        }
    }
}
