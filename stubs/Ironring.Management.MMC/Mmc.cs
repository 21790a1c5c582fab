// Stand-in for the MMC .NET library (Ironring.Management.MMC) that the Microsoft Management
// Console loads the snap-in through. MMC is not on this machine, so this is not that library:
// it holds only the types and members that MMCLinkAlgorithm and the host example (stubs/MmcHost)
// call, in memory: the node tree, the menu items, the result items over a node's DataTable with
// their selection, the verb states and the status text. Images are loaded by name from the
// snap-in assembly's manifest resources, so a missing resource fails as it would in MMC.

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ironring.Management.MMC
{
    public delegate void NodeNotificationHandler(object sender, NodeEventArgs args);
    public delegate void MenuCommandHandler(object sender, BaseNode node);

    public enum MMC_CONSOLE_VERB { MMC_VERB_DELETE, MMC_VERB_PROPERTIES, MMC_VERB_REFRESH }
    public enum MMC_BUTTON_STATE { ENABLED = 1 }
    public enum MMC_CONTROL_TYPE { TOOLBAR }
    public enum MMC_VIEW_OPTIONS { MMC_VIEW_OPTIONS_MULTISELECT = 0x0002 }
    public enum tagMMC_VIEW_OPTIONS { MMC_VIEW_OPTIONS_MULTISELECT = 0x0002 }
    public enum eMMC_LV_CONTENT_TYPE { MMC_LV_CONTENT_TYPE_REPORT = 4 }
    public enum HDF { LEFT = 0 }

    public class SnapinException : Exception
    {
        public SnapinException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SnapinInAttribute : Attribute
    {
        public SnapinInAttribute(string name, string provider, string version)
        {
            Name = name;
            Provider = provider;
            Version = version;
        }
        public string Name { get; private set; }
        public string Provider { get; private set; }
        public string Version { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AboutSnapinAttribute : Attribute
    {
        public AboutSnapinAttribute(Type snapinType) { SnapinType = snapinType; }
        public Type SnapinType { get; private set; }
    }

    internal static class Images
    {
        /// <summary>Loads an icon from the manifest resources of the snap-in assembly.</summary>
        internal static Icon Load(Assembly assembly, string name)
        {
            Stream stream = assembly.GetManifestResourceStream(name);
            if (stream == null)
                throw new SnapinException("Image resource not found: " + name);
            using (stream)
                return new Icon(stream);
        }
    }

    public class ImageList
    {
        public readonly List<Icon> Icons = new List<Icon>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(string resourceName)
        {
            Icons.Add(Images.Load(Assembly.GetCallingAssembly(), resourceName));
        }
    }

    /// <summary>The snap-in's about information, which the console shows with its icons.</summary>
    public class About
    {
        public string Description { get; set; }
        public string MainIconName { get; set; }
        public string SmallOpenImageName { get; set; }
        public string SmallClosedImageName { get; set; }
        public string LargeImageName { get; set; }

        public List<Icon> LoadImages()
        {
            List<Icon> icons = new List<Icon>();
            foreach (string name in new[] { MainIconName, SmallOpenImageName, SmallClosedImageName, LargeImageName })
                icons.Add(Images.Load(GetType().Assembly, name));
            return icons;
        }
    }

    public interface IConsoleVerb
    {
        void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, int value);
    }

    public interface IHeaderCtrl2
    {
        void InsertColumn(int nCol, string title, int nFormat, int nWidth);
    }

    public interface IControlbar
    {
        void Attach(MMC_CONTROL_TYPE type, object control);
        void Detach(object control);
    }

    /// <summary>The verbs the console offers for the current selection.</summary>
    public class ConsoleVerb : IConsoleVerb
    {
        public readonly Dictionary<MMC_CONSOLE_VERB, bool> Enabled = new Dictionary<MMC_CONSOLE_VERB, bool>();

        /// <summary>
        /// The stub records only the ENABLED state, as one bool per verb that a later call
        /// overwrites. In MMC, IConsoleVerb.SetVerbState also takes other states, such as hidden or
        /// checked, and changes the console's toolbar and menus.
        /// </summary>
        public void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, int value)
        {
            if (state == MMC_BUTTON_STATE.ENABLED)
                Enabled[verb] = value != 0;
        }
    }

    /// <summary>The console of the result view: status bar and verbs.</summary>
    public class ResultViewConsole
    {
        public readonly ConsoleVerb Verbs = new ConsoleVerb();
        public string StatusText { get; private set; }

        /// <summary>
        /// The stub keeps only the last text, in StatusText. MMC's IConsole2.SetStatusText shows
        /// the text in the console's status bar.
        /// </summary>
        public void SetStatusText(string text) { StatusText = text; }

        public void QueryConsoleVerb(out IConsoleVerb consoleVerb) { consoleVerb = Verbs; }
    }

    public class NodeEventArgs : EventArgs { }

    public class SetToolbarArgs : NodeEventArgs
    {
        public object Toolbar;
        public bool bSelect;
        public IControlbar ControlBar;
    }

    public class ToolbarCommandArgs : NodeEventArgs
    {
        public int verb;
    }

    public class MenuItem
    {
        private readonly MenuCommandHandler handler;

        public MenuItem(string name, string statusText, MenuCommandHandler handler)
        {
            Name = name;
            StatusText = statusText;
            this.handler = handler;
        }
        public string Name { get; private set; }
        public string StatusText { get; private set; }

        public void Run(BaseNode node) { handler(this, node); }
    }

    public class SnapinBase
    {
        public readonly List<Icon> ScopeImages = new List<Icon>();
        public readonly ResultViewConsole ResultViewConsole = new ResultViewConsole();

        public BaseNode RootNode { get; set; }

        /// <summary>Raised when the snap-in asks the console to redraw.</summary>
        public event EventHandler Refreshed;

        public void AddImage(string resourceName)
        {
            ScopeImages.Add(Images.Load(GetType().Assembly, resourceName));
        }

        public void Refresh()
        {
            if (Refreshed != null)
                Refreshed(this, EventArgs.Empty);
        }
    }

    public class BaseNode
    {
        public static ImageList DefaultResultPaneImages;

        public readonly List<BaseNode> Children = new List<BaseNode>();
        public readonly List<MenuItem> MenuItems = new List<MenuItem>();
        private bool initialized;

        public BaseNode(SnapinBase snapin) { Snapin = snapin; }

        public SnapinBase Snapin { get; private set; }
        public BaseNode Parent { get; private set; }
        public bool Pasteable { get; set; }
        public string DisplayName { get; set; }

        public event NodeNotificationHandler OnSelectScopeEvent;
        public event NodeNotificationHandler OnDeleteEvent;
        public event NodeNotificationHandler OnDblClickEvent;

        public void AddChild(BaseNode node)
        {
            node.Parent = this;
            Children.Add(node);
        }

        /// <summary>Takes the node (or, with childrenOnly, only its children) out of the tree.</summary>
        public void Remove(bool childrenOnly)
        {
            Children.Clear();
            if (childrenOnly)
                return;
            if (Parent != null)
                Parent.Children.Remove(this);
            else if (Snapin.RootNode == this)
                Snapin.RootNode = null;
        }

        public void UpdateThisNode(string displayName, string statusText)
        {
            DisplayName = displayName;
            if (statusText != null)
                Snapin.ResultViewConsole.SetStatusText(statusText);
        }

        public void AddTaskMenuItem(MenuItem item) { MenuItems.Add(item); }

        public void AddTopMenuItem(MenuItem item) { MenuItems.Add(item); }

        public void SetVerbState(MMC_CONSOLE_VERB verb, MMC_BUTTON_STATE state, bool value)
        {
            IConsoleVerb consoleVerb;
            Snapin.ResultViewConsole.QueryConsoleVerb(out consoleVerb);
            consoleVerb.SetVerbState(verb, state, value ? 1 : 0);
        }

        public virtual Guid Guid { get { return GetType().GUID; } }

        public virtual void Initialize() { }

        public virtual string GetResultViewType(ref int pViewOptions) { return string.Empty; }

        public virtual int GetViewType() { return (int)eMMC_LV_CONTENT_TYPE.MMC_LV_CONTENT_TYPE_REPORT; }

        public virtual void OnRefresh() { }

        public virtual void OnSelectResult() { }

        public virtual void OnDelete() { }

        public virtual void OnShowHeader(IHeaderCtrl2 header) { }

        /// <summary>The console selects the node: initialized on its first selection.</summary>
        public void Select()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
            }
            Raise(OnSelectScopeEvent);
        }

        public void DoubleClick() { Raise(OnDblClickEvent); }

        public void Delete() { Raise(OnDeleteEvent); }

        private void Raise(NodeNotificationHandler handler)
        {
            if (handler != null)
                handler(this, new NodeEventArgs());
        }
    }

    public struct RESULTDATAITEM
    {
        public int nIndex;
        public int lParam;
    }

    /// <summary>A row of the result pane: the text it shows until the snap-in updates it.</summary>
    public class ResultItem
    {
        internal ResultItem(int lParam, DataRow row)
        {
            LParam = lParam;
            Row = row;
            Update();
        }
        public int LParam { get; private set; }
        public DataRow Row { get; private set; }
        public string[] Text { get; private set; }
        public bool Selected { get; set; }

        internal void Update()
        {
            Text = Array.ConvertAll(Row.ItemArray, Convert.ToString);
        }
    }

    public class ReportNode : BaseNode
    {
        protected DataTable m_table;
        public readonly List<ResultItem> Items = new List<ResultItem>();
        private int nextLParam = 1;

        public ReportNode(SnapinBase snapin) : base(snapin) { }

        public ReportNode(SnapinBase snapin, BaseNode parent) : base(snapin)
        {
            parent.AddChild(this);
        }

        public DataTable Table
        {
            get { return m_table; }
            set { m_table = value; }
        }

        public RESULTDATAITEM GetSelectedItem()
        {
            RESULTDATAITEM item = new RESULTDATAITEM();
            item.nIndex = Items.FindIndex(i => i.Selected);
            if (item.nIndex != -1)
                item.lParam = Items[item.nIndex].LParam;
            return item;
        }

        public int GetTableRowID(int lParam)
        {
            return m_table.Rows.IndexOf(Find(lParam).Row);
        }

        public void InsertItem(DataRow row, int index)
        {
            Items.Insert(Math.Min(index, Items.Count), new ResultItem(nextLParam++, row));
        }

        public void DeleteItem(int lParam)
        {
            Items.Remove(Find(lParam));
        }

        public void UpdateItem(int lParam)
        {
            Find(lParam).Update();
        }

        /// <summary>Redraws the result pane from the rows of the table.</summary>
        public void RefreshResultView()
        {
            Items.Clear();
            if (m_table != null)
                foreach (DataRow row in m_table.Rows)
                    if (row.RowState != DataRowState.Deleted)
                        Items.Add(new ResultItem(nextLParam++, row));
        }

        private ResultItem Find(int lParam)
        {
            ResultItem item = Items.Find(i => i.LParam == lParam);
            if (item == null)
                throw new SnapinException("No result item " + lParam);
            return item;
        }
    }
}
