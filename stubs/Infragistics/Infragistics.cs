// Stand-in for the Infragistics controls (Infragistics.Win.*): toolbars and menus, the status bar,
// docking and tabbed MDI as plain WinForms controls (menu and tool strips, a status strip,
// panels). The real library is not available here; only what the parts call is kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum DefaultableBoolean { Default, True, False }

    public class ValueListItem
    {
        public ValueListItem(object dataValue, string displayText) { DataValue = dataValue; DisplayText = displayText; }
        public object DataValue { get; private set; }
        public string DisplayText { get; private set; }
        public override string ToString() { return DisplayText; }
    }

    public class ValueList
    {
        readonly List<ValueListItem> items = new List<ValueListItem>();
        public List<ValueListItem> ValueListItems { get { return items; } }
    }
}

namespace Infragistics.Win.Misc
{
    /// <summary>A group with a caption above its controls (a panel: Mono's GroupBox lays filled controls out too small).</summary>
    public class UltraGroupBox : Panel
    {
        readonly Label caption = new Label { Dock = DockStyle.Top, Height = 18, Font = new Font(Control.DefaultFont, FontStyle.Bold) };

        public UltraGroupBox()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(caption);
        }

        public override string Text { get { return caption.Text; } set { caption.Text = value; } }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            caption.SendToBack();
        }
    }
}

// Imported by the parts without a type of it in use.
namespace Infragistics.Win.UltraWinEditors { internal static class Namespace { } }

namespace Infragistics.Win.UltraWinStatusBar
{
    public enum PanelSizingMode { Fixed, Spring }

    /// <summary>A panel of the status bar: a label of the strip.</summary>
    public class UltraStatusPanel
    {
        internal readonly ToolStripStatusLabel Label = new ToolStripStatusLabel { AutoSize = false, Size = new Size(100, 18), TextAlign = ContentAlignment.MiddleLeft, BorderSides = ToolStripStatusLabelBorderSides.Left };

        public UltraStatusPanel(string key) { Key = key; Label.Name = key; }
        public string Key { get; private set; }
        public string Text { get { return Label.Text; } set { Label.Text = value; } }
        public int Width { get { return Label.Width; } set { Label.Width = value; } }
        /// <summary>A Spring panel takes the width that the other panels leave.</summary>
        public PanelSizingMode SizingMode { get; set; }
    }

    public class UltraStatusBar : StatusStrip
    {
        readonly List<UltraStatusPanel> panels = new List<UltraStatusPanel>();

        public UltraStatusBar() { LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow; }

        public UltraStatusPanel AddPanel(string key)
        {
            UltraStatusPanel panel = new UltraStatusPanel(key);
            panels.Add(panel);
            Items.Add(panel.Label);
            return panel;
        }

        public IList<UltraStatusPanel> Panels { get { return panels; } }

        protected override void OnLayout(LayoutEventArgs e)
        {
            List<UltraStatusPanel> springs = panels.Where(p => p.SizingMode == PanelSizingMode.Spring).ToList();
            int free = DisplayRectangle.Width - 20 - panels.Except(springs).Sum(p => p.Width + p.Label.Margin.Horizontal);
            foreach (UltraStatusPanel panel in springs)
                panel.Width = Math.Max(20, free / springs.Count - panel.Label.Margin.Horizontal);
            base.OnLayout(e);
        }
    }
}

namespace Infragistics.Win.UltraWinTabbedMdi
{
    /// <summary>Shows the active MDI child of its form filling the MDI area, as a tab would.</summary>
    public class UltraTabbedMdiManager : Component
    {
        Form mdiParent;

        public UltraTabbedMdiManager(IContainer container) { container.Add(this); }

        public Form MdiParent
        {
            get { return mdiParent; }
            set
            {
                mdiParent = value;
                mdiParent.IsMdiContainer = true;
                mdiParent.MdiChildActivate += delegate
                {
                    Form child = mdiParent.ActiveMdiChild;
                    if (child != null)
                    {
                        // Mono draws a maximised child's frame into the parent: the child fills the area instead.
                        child.Dock = DockStyle.Fill;
                        child.BringToFront();
                    }
                };
            }
        }
    }
}

namespace Infragistics.Win.UltraWinDock
{
    /// <summary>A docked pane with a caption holding one control.</summary>
    public class DockableWindow : Panel
    {
        readonly Label caption = new Label { Dock = DockStyle.Top, Height = 18, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };

        public DockableWindow() { Controls.Add(caption); }

        /// <summary>The caption stays above the controls added later.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            caption.SendToBack();
        }
        public override string Text { get { return caption.Text; } set { caption.Text = value; } }
    }

    /// <summary>The area at one side of the form where dockable windows are stacked.</summary>
    public class WindowDockingArea : Panel { }

    public class UnpinnedTabArea : Panel { }

    public class AutoHideControl : Panel { }

    public class UltraDockManager : Component
    {
        public UltraDockManager(IContainer container) { container.Add(this); }
        /// <summary>
        /// Setting HostControl creates no docking areas or panes in this stub, unlike the
        /// Infragistics dock manager, which docks its panes on that control.
        /// </summary>
        public Control HostControl { get; set; }
    }
}

// Imported by the parts without a type of it in use.
namespace Infragistics.Win.UltraWinDock.DockAreaPanes { internal static class Namespace { } }

namespace Infragistics.Win.UltraWinToolbars
{
    public class SharedProps
    {
        readonly ToolBase tool;
        bool enabled = true;
        string caption;

        internal SharedProps(ToolBase tool) { this.tool = tool; }

        public string Caption { get { return caption; } set { caption = value; tool.Update(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; tool.Update(); } }
    }

    public class InstanceProps
    {
        readonly ToolBase tool;
        DefaultableBoolean visible;

        internal InstanceProps(ToolBase tool) { this.tool = tool; }

        public DefaultableBoolean Visible { get { return visible; } set { visible = value; tool.Update(); } }
    }

    /// <summary>A tool: a menu item or a tool strip item for each toolbar or menu it stands in.</summary>
    public abstract class ToolBase
    {
        internal readonly List<ToolStripItem> Items = new List<ToolStripItem>();

        protected ToolBase(string key)
        {
            Key = key;
            SharedProps = new SharedProps(this);
            InstanceProps = new InstanceProps(this);
        }

        public string Key { get; private set; }
        public SharedProps SharedProps { get; private set; }
        public InstanceProps InstanceProps { get; private set; }
        public object Tag { get; set; }

        internal void Update()
        {
            foreach (ToolStripItem item in Items)
            {
                item.Text = SharedProps.Caption ?? Key;
                item.Enabled = SharedProps.Enabled;
                item.Visible = InstanceProps.Visible != DefaultableBoolean.False;
            }
        }

        internal abstract ToolStripItem CreateItem(bool inMenu, UltraToolbarsManager manager);
    }

    public class ButtonTool : ToolBase
    {
        public ButtonTool(string key) : base(key) { }

        internal override ToolStripItem CreateItem(bool inMenu, UltraToolbarsManager manager)
        {
            ToolStripItem item = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            item.Click += delegate { manager.OnToolClick(this); };
            return item;
        }
    }

    public class StateButtonTool : ButtonTool
    {
        public StateButtonTool(string key) : base(key) { }
        public bool Checked { get; set; }

        internal override ToolStripItem CreateItem(bool inMenu, UltraToolbarsManager manager)
        {
            ToolStripItem item = base.CreateItem(inMenu, manager);
            // This handler is added after the one from ButtonTool, so a ToolClick handler still
            // reads the old Checked value, and the strip item never shows a checked state; in
            // Infragistics a StateButtonTool is already toggled when ToolClick fires and is drawn
            // as checked.
            item.Click += delegate { Checked = !Checked; };
            return item;
        }
    }

    public class PopupMenuTool : ToolBase
    {
        readonly ToolsCollection tools = new ToolsCollection();

        public PopupMenuTool(string key) : base(key) { }
        public ToolsCollection Tools { get { return tools; } }

        internal override ToolStripItem CreateItem(bool inMenu, UltraToolbarsManager manager)
        {
            ToolStripDropDownItem item = inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton();
            foreach (ToolBase tool in tools)
                item.DropDownItems.Add(manager.CreateItem(tool, true));
            return item;
        }
    }

    public class ComboBoxTool : ToolBase
    {
        public ComboBoxTool(string key) : base(key) { }
        public ValueList ValueList { get; set; }

        internal override ToolStripItem CreateItem(bool inMenu, UltraToolbarsManager manager)
        {
            ToolStripComboBox item = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            if (ValueList != null)
                item.Items.AddRange(ValueList.ValueListItems.ToArray());
            return item;
        }
    }

    public class ToolsCollection : IEnumerable<ToolBase>
    {
        readonly List<ToolBase> tools = new List<ToolBase>();

        public ToolBase this[string key] { get { return tools.First(t => t.Key == key); } }
        public int Count { get { return tools.Count; } }
        public void Add(ToolBase tool) { tools.Add(tool); }
        public void AddRange(params ToolBase[] range) { tools.AddRange(range); }
        public int IndexOf(string key) { return tools.FindIndex(t => t.Key == key); }
        public bool Remove(ToolBase tool) { return tools.Remove(tool); }
        public void RemoveAt(int index) { tools.RemoveAt(index); }
        public IEnumerator<ToolBase> GetEnumerator() { return tools.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>The manager's tools: removing one takes it out of every toolbar and menu.</summary>
    public class RootToolsCollection : ToolsCollection
    {
        readonly UltraToolbarsManager manager;

        internal RootToolsCollection(UltraToolbarsManager manager) { this.manager = manager; }

        /// <summary>
        /// Only this method, called through a RootToolsCollection reference, takes the tool out of
        /// the toolbars and menus and rebuilds the strips. Remove, or RemoveAt called through a
        /// ToolsCollection reference, only drops the tool from this list, whereas Infragistics
        /// removes every instance of a root tool.
        /// </summary>
        public new void RemoveAt(int index)
        {
            ToolBase tool = this.ElementAt(index);
            base.RemoveAt(index);
            foreach (UltraToolbar toolbar in manager.Toolbars)
                toolbar.Tools.Remove(tool);
            foreach (PopupMenuTool menu in this.OfType<PopupMenuTool>())
                menu.Tools.Remove(tool);
            manager.Rebuild();
        }
    }

    public class UltraToolbar
    {
        readonly ToolsCollection tools = new ToolsCollection();

        public UltraToolbar(string key) { Key = key; Text = key; }
        public string Key { get; private set; }
        public string Text { get; set; }
        public bool IsMainMenuBar { get; set; }
        public ToolsCollection Tools { get { return tools; } }
        internal ToolStrip Strip { get; set; }
    }

    public class ToolClickEventArgs : EventArgs
    {
        public ToolClickEventArgs(ToolBase tool) { Tool = tool; }
        public ToolBase Tool { get; private set; }
    }

    /// <summary>An area at a side of the form holding menu and tool strips; empty, it takes no room.</summary>
    public class UltraToolbarsDockArea : Panel
    {
        public UltraToolbarsDockArea() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }
    }

    /// <summary>
    /// Builds a menu strip for each main menu bar and a tool strip for each other toolbar in its
    /// dock area when the form loads, and again when tools change later.
    /// </summary>
    public class UltraToolbarsManager : Component
    {
        readonly List<UltraToolbar> toolbars = new List<UltraToolbar>();
        Form form;
        bool built;

        public UltraToolbarsManager(IContainer container)
        {
            container.Add(this);
            Tools = new RootToolsCollection(this);
        }

        public RootToolsCollection Tools { get; private set; }
        public List<UltraToolbar> Toolbars { get { return toolbars; } }
        public UltraToolbarsDockArea DockArea { get; set; }

        public event EventHandler<ToolClickEventArgs> ToolClick;

        public Form DockWithinContainer
        {
            get { return form; }
            set
            {
                form = value;
                form.Load += delegate { built = true; Rebuild(); };
            }
        }

        internal void OnToolClick(ToolBase tool) { if (ToolClick != null) ToolClick(this, new ToolClickEventArgs(tool)); }

        internal ToolStripItem CreateItem(ToolBase tool, bool inMenu)
        {
            ToolStripItem item = tool.CreateItem(inMenu, this);
            item.Name = tool.Key;
            tool.Items.Add(item);
            tool.Update();
            return item;
        }

        /// <summary>Builds the strips anew: a row for each main menu bar, then one row of the toolbars.</summary>
        public void Rebuild()
        {
            // Nothing is built before the form's Load. Tools or toolbars added after that stay
            // hidden until Rebuild runs again, and in this stub only RootToolsCollection.RemoveAt
            // calls it; Infragistics shows such changes at once.
            if (!built)
                return;
            foreach (ToolBase tool in Tools)
                tool.Items.Clear();
            DockArea.SuspendLayout();
            DockArea.Controls.Clear();
            FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Name = "toolbarRow" };
            DockArea.Controls.Add(row);
            foreach (UltraToolbar toolbar in toolbars)
            {
                toolbar.Strip = toolbar.IsMainMenuBar ? new MenuStrip { Dock = DockStyle.Top } : new ToolStrip { Dock = DockStyle.None, GripStyle = ToolStripGripStyle.Hidden };
                toolbar.Strip.Name = toolbar.Key;
                foreach (ToolBase tool in toolbar.Tools)
                    toolbar.Strip.Items.Add(CreateItem(tool, toolbar.IsMainMenuBar));
                if (toolbar.IsMainMenuBar)
                {
                    DockArea.Controls.Add(toolbar.Strip);
                    toolbar.Strip.BringToFront();
                }
                else
                    row.Controls.Add(toolbar.Strip);
            }
            row.BringToFront();
            DockArea.ResumeLayout();
        }
    }
}
