// Stands in for the Infragistics Win controls: the toolbars manager over WinForms ToolStrips. Each
// visible toolbar becomes a ToolStrip in the top dock area; buttons and popup menus share, per key,
// the properties of the manager's tool of that key (Tools[key].SharedProps: Caption, Enabled,
// Visible), and a click raises ToolClick with that tool. Shortcuts work on the form's keys; a popup
// tool can be a control's context menu.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinToolbars
{
    /// <summary>Values match System.Windows.Forms.DockStyle.</summary>
    public enum DockedPosition { Top = 1, Bottom = 2, Left = 3, Right = 4 }
    public enum RuntimeCustomizationOptions { None }
    public enum ToolDisplayStyle { DefaultForToolType, ImageAndText, TextOnlyAlways }

    public delegate void ToolClickEventHandler(object sender, ToolClickEventArgs e);

    public class ToolClickEventArgs : EventArgs
    {
        public ToolClickEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }

    public class AppearanceHolder
    {
        public Appearance Appearance { get; set; }
    }

    public class SharedProps
    {
        internal readonly List<ToolStripItem> Items = new List<ToolStripItem>();
        private string caption;
        private bool enabled = true;
        private bool visible = true;
        private readonly AppearanceHolder large = new AppearanceHolder();
        private readonly AppearanceHolder small = new AppearanceHolder();

        public string Caption { get { return caption; } set { caption = value; Items.ForEach(i => i.Text = value); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Items.ForEach(i => i.Enabled = value); } }
        public bool Visible { get { return visible; } set { visible = value; Items.ForEach(i => i.Visible = value); } }
        public string CustomizerCaption { get; set; }
        public Shortcut Shortcut { get; set; }
        public ToolDisplayStyle DisplayStyle { get; set; }
        public AppearanceHolder AppearancesLarge { get { return large; } }
        public AppearanceHolder AppearancesSmall { get { return small; } }
    }

    public class InstanceProps
    {
        public bool IsFirstInGroup { get; set; }
    }

    public abstract class ToolBase
    {
        private readonly SharedProps shared = new SharedProps();
        private readonly InstanceProps instance = new InstanceProps();
        protected ToolBase(string key) { Key = key; }
        public string Key { get; private set; }
        public SharedProps SharedProps { get { return shared; } }
        public SharedProps SharedPropsInternal { get { return shared; } }
        public InstanceProps InstanceProps { get { return instance; } }
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key) { }
    }

    public class PopupMenuTool : ToolBase
    {
        private readonly ToolsCollection tools = new ToolsCollection();
        public PopupMenuTool(string key) : base(key) { }
        public ToolsCollection Tools { get { return tools; } }
    }

    public class ToolsCollection : List<ToolBase>
    {
        public ToolBase this[string key] { get { return Find(t => t.Key == key); } }
    }

    public class ToolbarSettings
    {
        public DefaultableBoolean AllowCustomize { get; set; }
        public DefaultableBoolean FillEntireRow { get; set; }
        public DefaultableBoolean UseLargeImages { get; set; }
    }

    public class UltraToolbar
    {
        private readonly ToolsCollection tools = new ToolsCollection();
        private readonly ToolbarSettings settings = new ToolbarSettings();
        public UltraToolbar(string key) { Key = key; Visible = true; }
        public string Key { get; private set; }
        public ToolsCollection NonInheritedTools { get { return tools; } }
        public ToolbarSettings Settings { get { return settings; } }
        public int DockedColumn { get; set; }
        public int DockedRow { get; set; }
        public bool ShowInToolbarList { get; set; }
        public string Text { get; set; }
        public bool Visible { get; set; }
    }

    public class UltraToolbarsDockArea : Control
    {
        private DockedPosition position;
        private UltraToolbarsManager manager;

        public DockedPosition DockedPosition
        {
            get { return position; }
            set { position = value; Dock = (DockStyle)value; }
        }

        public UltraToolbarsManager ToolbarsManager
        {
            get { return manager; }
            set { manager = value; manager.DockAreas.Add(this); }
        }
    }

    public class UltraToolbarsManager : Component, ISupportInitialize
    {
        internal readonly List<UltraToolbarsDockArea> DockAreas = new List<UltraToolbarsDockArea>();
        private readonly List<UltraToolbar> toolbars = new List<UltraToolbar>();
        private readonly ToolsCollection tools = new ToolsCollection();
        private readonly ToolbarSettings toolbarSettings = new ToolbarSettings();

        public UltraToolbarsManager(IContainer container) { container.Add(this); }

        public event ToolClickEventHandler ToolClick;

        public List<UltraToolbar> Toolbars { get { return toolbars; } }
        public ToolsCollection Tools { get { return tools; } }
        public ToolbarSettings ToolbarSettings { get { return toolbarSettings; } }
        public Control DockWithinContainer { get; set; }
        public Type DockWithinContainerBaseType { get; set; }
        public int DesignerFlags { get; set; }
        public bool LockToolbars { get; set; }
        public RuntimeCustomizationOptions RuntimeCustomizationOptions { get; set; }
        public int ShowFullMenusDelay { get; set; }
        public bool ShowQuickCustomizeButton { get; set; }

        public void BeginInit() { }

        /// <summary>Builds the visible toolbars once the designer has set every tool.</summary>
        public void EndInit()
        {
            // Every visible toolbar goes to the Top dock area as its own ToolStrip, and DockedRow
            // and DockedColumn are not read. The Infragistics manager places toolbars in any dock
            // area by row and column.
            UltraToolbarsDockArea top = DockAreas.Find(a => a.DockedPosition == DockedPosition.Top);
            foreach (UltraToolbar toolbar in toolbars)
            {
                if (!toolbar.Visible || top == null)
                    continue;
                ToolStrip strip = new ToolStrip();
                strip.Dock = DockStyle.Fill;
                strip.GripStyle = ToolStripGripStyle.Hidden;
                AddItems(strip.Items, toolbar.NonInheritedTools, true, toolbar.Settings.UseLargeImages == DefaultableBoolean.True);
                top.Controls.Add(strip);
            }
            // Shortcuts arrive only through the container's KeyDown event. A key pressed while a
            // child control has focus therefore reaches them only when the form's KeyPreview is
            // set.
            if (DockWithinContainer != null)
                DockWithinContainer.KeyDown += OnShortcut;
        }

        /// <summary>Shows the popup tool of that key as the control's context menu.</summary>
        public void SetContextMenuUltra(Control control, string key)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            AddItems(menu.Items, ((PopupMenuTool)tools[key]).Tools, false, false);
            control.ContextMenuStrip = menu;
        }

        private void AddItems(ToolStripItemCollection items, ToolsCollection instances, bool onToolbar, bool large)
        {
            foreach (ToolBase instance in instances)
            {
                if (instance.InstanceProps.IsFirstInGroup && items.Count > 0)
                    items.Add(new ToolStripSeparator());
                // The manager's tool of the same key replaces the toolbar's instance, so all
                // strips and menus share one SharedProps. Of the instance, only IsFirstInGroup is
                // used.
                items.Add(CreateItem(tools[instance.Key] ?? instance, onToolbar, large));
            }
        }

        private ToolStripItem CreateItem(ToolBase tool, bool onToolbar, bool large)
        {
            SharedProps props = tool.SharedProps;
            ToolStripItem item;
            PopupMenuTool popup = tool as PopupMenuTool;
            if (popup != null)
            {
                ToolStripDropDownItem menu = onToolbar ? (ToolStripDropDownItem)new ToolStripDropDownButton() : new ToolStripMenuItem();
                AddItems(menu.DropDownItems, popup.Tools, false, false);
                item = menu;
            }
            else
            {
                item = onToolbar ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
                item.Click += delegate { OnToolClick(tool); };
            }
            if (!onToolbar && props.Shortcut != Shortcut.None && popup == null)
                ((ToolStripMenuItem)item).ShortcutKeys = (Keys)props.Shortcut;
            // Only the appearance's Image is used, and colours and alignment are ignored. It comes
            // from the large appearance when the toolbar uses large images, otherwise from the
            // small one, otherwise from the large one.
            Appearance appearance = (large ? props.AppearancesLarge.Appearance : null) ?? props.AppearancesSmall.Appearance ?? props.AppearancesLarge.Appearance;
            if (appearance != null)
                item.Image = appearance.Image as Image;
            if (onToolbar)
                item.TextImageRelation = TextImageRelation.ImageAboveText;
            // Of the display styles, only TextOnlyAlways changes anything here.
            if (props.DisplayStyle == ToolDisplayStyle.TextOnlyAlways)
                item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            item.Text = props.Caption;
            item.Enabled = props.Enabled;
            item.Visible = props.Visible;
            props.Items.Add(item);
            return item;
        }

        private void OnShortcut(object sender, KeyEventArgs e)
        {
            ToolBase tool = tools.Find(t => t.SharedProps.Shortcut != Shortcut.None && (Keys)t.SharedProps.Shortcut == e.KeyData);
            if (tool != null && tool.SharedProps.Enabled)
            {
                e.Handled = true;
                OnToolClick(tool);
            }
        }

        private void OnToolClick(ToolBase tool)
        {
            if (ToolClick != null)
                ToolClick(this, new ToolClickEventArgs(tool));
        }
    }
}
