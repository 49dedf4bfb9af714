// Stand-in for the MapInfo Pro host program, which can't be had here: a plain host that lets
// the add-in's code run. It answers MapBasic expressions from a table that its user fills,
// keeps the statements it is asked to run, and holds a ribbon and context menus of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MapInfo.Types
{
    /// <summary>
    /// A plain stand-in for MapInfo Pro. The ribbon and the context menus are built on first use,
    /// so that the host itself loads where WPF does not run.
    /// </summary>
    public class StandInMapInfoPro : IMapInfoPro, IDockingManager, IContextMenus
    {
        private readonly Dictionary<string, string> _replies = new Dictionary<string, string>();
        private readonly Dictionary<ContextMenuId, IContextMenu> _contextMenus = new Dictionary<ContextMenuId, IContextMenu>();
        private IRibbon _ribbon;

        /// <summary>The MapBasic statements run so far, in order.</summary>
        public List<string> Commands { get; } = new List<string>();

        /// <summary>The help ids opened so far, in order.</summary>
        public List<int> OpenedHelpIds { get; } = new List<int>();

        /// <summary>The document window in front, or null.</summary>
        public IWindowInfo FrontDocumentWindow { get; private set; }

        /// <summary>Handle of the main window: none here.</summary>
        public IntPtr MainHwnd => IntPtr.Zero;

        /// <summary>The ribbon: tab "TabLayout" with groups "LayoutPage" and "LayoutEdit".</summary>
        public IRibbon Ribbon => _ribbon ?? (_ribbon = BuildRibbon());

        /// <summary>The context menus.</summary>
        public IContextMenus ContextMenus => this;

        /// <summary>The docking manager.</summary>
        public IDockingManager DockingManager => this;

        /// <summary>Sets the reply to a MapBasic expression; spaces in it are ignored.</summary>
        public void SetReply(string expression, string reply)
        {
            _replies[WithoutSpaces(expression)] = reply;
        }

        /// <summary>The reply set for the expression, or null.</summary>
        public string EvalMapBasicCommand(string expression)
        {
            // MapInfo Pro evaluates the MapBasic expression itself. This stub evaluates nothing,
            // so any expression without a reply set by SetReply gives null, however valid it is.
            return _replies.TryGetValue(WithoutSpaces(expression), out var reply) ? reply : null;
        }

        /// <summary>Keeps the statement.</summary>
        public void RunMapBasicCommand(string command, bool runAsync)
        {
            // The statement is only recorded and runAsync is ignored. MapInfo Pro would run the
            // MapBasic statement, so a statement such as Run Application has no effect here.
            Commands.Add(command);
        }

        /// <summary>Keeps the help id.</summary>
        public void OpenHelp(int contextHelpId)
        {
            // MapInfo Pro opens its help at the topic; this stub only records the id.
            OpenedHelpIds.Add(contextHelpId);
        }

        /// <summary>Puts a window of that id and kind in front.</summary>
        public void SetFrontWindow(int windowId, WindowType windowType)
        {
            FrontDocumentWindow = new Window(windowId, windowType);
        }

        /// <summary>The context menu of that id, made on first use.</summary>
        public IContextMenu GetContextMenu(ContextMenuId id)
        {
            if (!_contextMenus.TryGetValue(id, out var menu))
            {
                menu = new ControlGroup();
                _contextMenus[id] = menu;
            }
            return menu;
        }

        /// <summary>Raises MapInfoEvent.HelpExecuted.</summary>
        public void RaiseHelpExecuted(IMapInfoControl control)
        {
            MapInfoEvent.RaiseHelpExecuted(this, control);
        }

        /// <summary>Raises MapInfoEvent.LayoutFrameChanged.</summary>
        public void RaiseLayoutFrameChanged(LayoutFrameChangedEventArgs e)
        {
            MapInfoEvent.RaiseLayoutFrameChanged(this, e);
        }

        /// <summary>Raises MapInfoEvent.LayoutSelectionChanged.</summary>
        public void RaiseLayoutSelectionChanged(IWindowInfo window)
        {
            MapInfoEvent.RaiseLayoutSelectionChanged(this, window);
        }

        private static string WithoutSpaces(string expression)
        {
            return (expression ?? string.Empty).Replace(" ", string.Empty);
        }

        private IRibbon BuildRibbon()
        {
            var layoutPage = new ControlGroup();
            var newLayoutButton = layoutPage.Controls.Add("LayoutNewPageButton", "New Layout", ControlType.Button);
            newLayoutButton.Command = new RunCommand(this, "Layout Designer");
            var layoutEdit = new ControlGroup();
            layoutEdit.Controls.Add("LayoutDesigneInsertImageButton", "Image", ControlType.Button);

            var layoutTab = new Tab();
            layoutTab.GroupsByName["LayoutPage"] = layoutPage;
            layoutTab.GroupsByName["LayoutEdit"] = layoutEdit;
            var ribbon = new StandInRibbon();
            ribbon.TabsByName["TabLayout"] = layoutTab;
            return ribbon;
        }

        private sealed class Window : IWindowInfo
        {
            public Window(int windowId, WindowType windowType)
            {
                WindowId = windowId;
                WindowType = windowType;
            }

            public int WindowId { get; }

            public WindowType WindowType { get; }
        }

        private sealed class RunCommand : ICommand
        {
            private readonly IMapInfoPro _host;
            private readonly string _statement;

            public RunCommand(IMapInfoPro host, string statement)
            {
                _host = host;
                _statement = statement;
            }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _host.RunMapBasicCommand(_statement, false);
            }
        }

        private sealed class StandInRibbon : IRibbon, IRibbonTabCollection
        {
            public readonly Dictionary<string, IRibbonTab> TabsByName = new Dictionary<string, IRibbonTab>();

            public IRibbonTabCollection Tabs => this;

            public IRibbonTab this[string name] => TabsByName.TryGetValue(name, out var tab) ? tab : null;
        }

        private sealed class Tab : IRibbonTab, IRibbonControlGroupCollection
        {
            public readonly Dictionary<string, IRibbonControlGroup> GroupsByName = new Dictionary<string, IRibbonControlGroup>();

            public IRibbonControlGroupCollection Groups => this;

            public IRibbonControlGroup this[string name] => GroupsByName.TryGetValue(name, out var group) ? group : null;
        }

        private sealed class ControlGroup : IRibbonControlGroup, IContextMenu
        {
            public IMapInfoControlCollection Controls { get; } = new ControlCollection();
        }

        private sealed class ControlCollection : IMapInfoControlCollection
        {
            private readonly List<IMapInfoControl> _controls = new List<IMapInfoControl>();

            public IMapInfoControl this[string name] => _controls.Find(control => control.ControlId == name);

            public IMapInfoControl Add(string name, string caption, ControlType type)
            {
                return Insert(_controls.Count, name, caption, type);
            }

            public IMapInfoControl Insert(int index, string name, string caption, ControlType type)
            {
                Control control;
                switch (type)
                {
                    case ControlType.Button: control = new Button(); break;
                    case ControlType.Gallery: control = new Gallery(); break;
                    case ControlType.GalleryItem: control = new GalleryItem(); break;
                    case ControlType.MenuItem: control = new RibbonMenuItem(); break;
                    case ControlType.StaticMenuItem: control = new ContextMenuItem(); break;
                    default: control = new Control(); break;
                }
                control.ControlId = name;
                control.Caption = caption;
                _controls.Insert(index, control);
                return control;
            }

            public int IndexOf(IMapInfoControl control) => _controls.IndexOf(control);

            public bool Contains(IMapInfoControl control) => _controls.Contains(control);

            public bool Remove(IMapInfoControl control) => _controls.Remove(control);

            public void Clear() => _controls.Clear();

            public IEnumerator<IMapInfoControl> GetEnumerator() => _controls.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private class Control : IMapInfoControl
        {
            public string ControlId { get; set; }
            public string Caption { get; set; }
            public Visibility Visibility { get; set; }
            public object ContextHelpIdentifier { get; set; }
            public MapInfoRibbonToolTip ToolTip { get; set; }
            public Uri SmallIcon { get; set; }
            public Uri LargeIcon { get; set; }
            public ICommand Command { get; set; }
            public object CommandParameter { get; set; }
            public double LeftMargin { get; set; }
            public double TopMargin { get; set; }
            public double LeftPadding { get; set; }
            public double RightPadding { get; set; }
            public double TopPadding { get; set; }
            public double BottomPadding { get; set; }
            public bool IsLarge { get; set; }
            public string KeyTip { get; set; }
            public bool IsQatItem { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public IMapInfoControlCollection Controls { get; } = new ControlCollection();
        }

        private sealed class Button : Control, IRibbonButtonControl
        {
            public bool IsExtraSmall { get; set; }
        }

        private sealed class Gallery : Control, IRibbonGalleryControl, IRibbonGalleryGroupCollection
        {
            private readonly List<string> _filters = new List<string>();
            private readonly List<IRibbonGalleryGroup> _groups = new List<IRibbonGalleryGroup>();

            public bool Inline { get; set; }
            public double ExpandWidth { get; set; }
            public double ExpandHeight { get; set; }
            public double ItemWidth { get; set; }
            public double ItemHeight { get; set; }
            public IRibbonGalleryGroupCollection Groups => this;
            public IMapInfoControlCollection MenuItems { get; } = new ControlCollection();

            public void AddFilter(string filter)
            {
                _filters.Add(filter);
            }

            public IRibbonGalleryGroup Add(string name, string caption)
            {
                var group = new GalleryGroup { ControlId = name, Caption = caption };
                _groups.Add(group);
                return group;
            }
        }

        private sealed class GalleryGroup : Control, IRibbonGalleryGroup
        {
            public List<int> FilterIndex { get; set; }
        }

        private sealed class GalleryItem : Control, IRibbonGalleryItem
        {
            public Orientation Orientation { get; set; }
            public double TextWidth { get; set; }
            public double TextHeight { get; set; }
            public TextWrapping TextWrapping { get; set; }
            public TextTrimming TextTrimming { get; set; }
            public double IconWidth { get; set; }
            public double IconHeight { get; set; }
            public Stretch Stretch { get; set; }
            public bool ControlsVisibleOnMouseHover { get; set; }
        }

        private sealed class RibbonMenuItem : Control, IRibbonMenuItemControl
        {
        }

        private sealed class ContextMenuItem : Control, IContextMenuMenuItem
        {
            public VerticalAlignment VerticalAlignment { get; set; }
        }
    }
}
