// Stand-in for the CAD framework's dialog layer (Brivelin.CyGUI*): CyDialog, a form with the
// buttons its flags name that edits a clone of its data; dialog pages and the properties/defaults
// dialog that shows them; the progress dialog; text and line data. Only what the parts call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brivelin.CyGUI.Base.Defaults;

namespace Brivelin.CyGUI.Base
{
    [Flags]
    public enum DialogCreateFlags { None = 0, OKButton = 1, CancelButton = 2, HelpButton = 4, DefaultOK = 8, DefaultCancel = 16 }

    public enum DialogShowFlags { None, FirstTab }

    public enum UpdateDialogDataResult { SuccessReadDataFromInterface, SuccessWriteDataToInterface, UpdatingDialogData, UnknownDataFailure }

    public class CyInitDialogEventArgs : EventArgs { }

    public class CyDialogDefaultsEventArgs : EventArgs
    {
        public CyDialogDefaultsEventArgs(object data, bool writing) { Data = data; Writing = writing; }
        public object Data { get; private set; }
        public bool Writing { get; private set; }
    }

    public class CyFinishDialogEventArgs : EventArgs
    {
        public CyFinishDialogEventArgs(DialogResult result) { Result = result; }
        public DialogResult Result { get; private set; }
    }

    /// <summary>Data a dialog edits: the dialog works on a clone and copies it back on OK.</summary>
    public abstract class CyDialogData : ICloneable, IDisposable
    {
        protected CyDialogData() { }
        protected CyDialogData(CyDialogData source) { }

        [System.ComponentModel.Browsable(false)]
        public virtual string DialogTitle { get { return GetType().Name; } }
        [System.ComponentModel.Browsable(false)]
        public virtual Type DialogType { get { return null; } }
        public abstract void CopyValuesTo(CyDialogData destination);
        public abstract object Clone();

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>
    /// A dialog form with OK, Cancel and Help buttons as its flags name. On load it calls
    /// OnInitDialog and UpdateDialogData(false); when it closes with OK it calls
    /// UpdateDialogData(true) and copies its data back; OnFinishingDialog gets every result.
    /// </summary>
    public class CyDialog : Form
    {
        protected Control initiallyFocusedControl;
        protected bool updatingDialogData;
        CyDialogData data, original;

        public CyDialog() : this(DialogCreateFlags.DefaultOK | DialogCreateFlags.DefaultCancel) { }

        public CyDialog(DialogCreateFlags flags)
        {
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft, Name = "panelButtons" };
            if ((flags & DialogCreateFlags.HelpButton) != 0)
                buttons.Controls.Add(new Button { Text = "Help", Name = "btnHelp" });
            if ((flags & (DialogCreateFlags.CancelButton | DialogCreateFlags.DefaultCancel)) != 0)
            {
                Button cancel = new Button { Text = "Cancel", Name = "btnCancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.Add(cancel);
                CancelButton = cancel;
            }
            if ((flags & (DialogCreateFlags.OKButton | DialogCreateFlags.DefaultOK)) != 0)
            {
                Button ok = new Button { Text = "OK", Name = "btnOK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(ok);
                AcceptButton = ok;
            }
            Controls.Add(buttons);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
        }

        /// <summary>The clone of the data that the dialog edits.</summary>
        public CyDialogData Data { get { return data; } }

        public DialogResult ShowDialog(IWin32Window owner, CyDialogData data)
        {
            original = data;
            this.data = (CyDialogData)data.Clone();
            Text = this.data.DialogTitle;
            return ShowDialog(owner);
        }

        protected override void OnLoad(EventArgs e)
        {
            OnInitDialog(this, new CyInitDialogEventArgs());
            UpdateDialogData(false);
            base.OnLoad(e);
            ActiveControl = initiallyFocusedControl ?? AcceptButton as Control;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK && data != null)
            {
                UpdateDialogData(true);
                data.CopyValuesTo(original);
            }
            OnFinishingDialog(this, new CyFinishDialogEventArgs(DialogResult));
            base.OnFormClosed(e);
        }

        protected virtual void OnInitDialog(object sender, CyInitDialogEventArgs e) { }
        protected virtual void OnFinishingDialog(object sender, CyFinishDialogEventArgs e) { }
        protected virtual UpdateDialogDataResult UpdateDialogData(bool updateDialogData) { return UpdateDialogDataResult.UnknownDataFailure; }

        /// <summary>Handler for controls whose change alters the data.</summary>
        protected void OnDialogChanged(object sender, EventArgs e) { UpdateDialogData(true); }
    }

    /// <summary>A page of the properties dialog, editing the data handed to SetDataReference.</summary>
    public class CyDialogPage : UserControl, ICyDialogPageContainer
    {
        readonly List<CyDialogPage> pageNodes = new List<CyDialogPage>();

        public CyDialogData Data { get; private set; }
        public Image ListImage { get; set; }
        public List<CyDialogPage> PageNodes { get { return pageNodes; } }

        public void SetDataReference(CyDialogData data) { Data = data; }
        public virtual UpdateDialogDataResult UpdateDialogData(bool updateDialogData) { return UpdateDialogDataResult.UnknownDataFailure; }
    }

    public interface ICyDialogPageContainer
    {
        List<CyDialogPage> PageNodes { get; }
    }

    public class CyDialogPageArgs
    {
        public CyDialogPageArgs(CyDialogPage parentPageNode, ICyDialogPageContainer pageContainer)
        {
            ParentPageNode = parentPageNode;
            PageContainer = pageContainer;
        }
        public CyDialogPage ParentPageNode { get; private set; }
        public ICyDialogPageContainer PageContainer { get; private set; }
    }

    public interface ICyDialogPageProvider
    {
        bool AddDialogPages(CyDialogPageArgs args);
    }

    /// <summary>
    /// The properties/defaults dialog: one tab for each page that the data's AddDialogPages adds.
    /// OK reads the pages back into the data; in defaults mode it then writes the defaults.
    /// </summary>
    public class CyPropertiesDialog : CyDialog, ICyDialogPageContainer
    {
        readonly List<CyDialogPage> pageNodes = new List<CyDialogPage>();
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill, Name = "tabPages" };
        readonly bool defaults;

        public CyPropertiesDialog(bool defaults)
        {
            this.defaults = defaults;
            ClientSize = new Size(420, 360);
            Controls.Add(tabs);
            tabs.BringToFront();
        }

        public List<CyDialogPage> PageNodes { get { return pageNodes; } }

        protected override void OnInitDialog(object sender, CyInitDialogEventArgs e)
        {
            ICyDialogPageProvider provider = Data as ICyDialogPageProvider;
            if (provider != null)
                provider.AddDialogPages(new CyDialogPageArgs(null, this));
            AddTabs(pageNodes);
        }

        void AddTabs(List<CyDialogPage> pages)
        {
            foreach (CyDialogPage page in pages)
            {
                TabPage tab = new TabPage(string.IsNullOrEmpty(page.Text) ? Data.DialogTitle : page.Text);
                page.Dock = DockStyle.Fill;
                tab.Controls.Add(page);
                tabs.TabPages.Add(tab);
                AddTabs(page.PageNodes);
            }
        }

        protected override UpdateDialogDataResult UpdateDialogData(bool updateDialogData)
        {
            UpdateDialogDataResult result = updateDialogData ? UpdateDialogDataResult.SuccessReadDataFromInterface : UpdateDialogDataResult.SuccessWriteDataToInterface;
            foreach (TabPage tab in tabs.TabPages)
                ((CyDialogPage)tab.Controls[0]).UpdateDialogData(updateDialogData);
            return result;
        }

        protected override void OnFinishingDialog(object sender, CyFinishDialogEventArgs e)
        {
            if (e.Result != DialogResult.OK || !defaults)
                return;
            ICyDialogDefaultsProvider provider = Data as ICyDialogDefaultsProvider;
            if (provider != null)
                provider.WriteDefaults(new CyDialogDefaultsEventArgs(Data, true));
            else if (Data is CyCore.BaseProperties properties)
                properties.WriteDefaults(new CyDialogDefaultsEventArgs(Data, true));
        }
    }
}

namespace Brivelin.CyGUI.Base.Defaults
{
    public interface ICyDialogDefaultsProvider
    {
        bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs);
        bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs);
    }
}

namespace Brivelin.CyGUI
{
    /// <summary>Thrown to abort a running job, such as a document import.</summary>
    public class ProgressAbortException : Exception
    {
        public ProgressAbortException() : base("Aborted.") { }
    }

    /// <summary>A small window with the overall progress of a job: text and a bar.</summary>
    public class CyProgressDialog : Form
    {
        readonly Label label = new Label { Dock = DockStyle.Top, Height = 24 };
        readonly ProgressBar bar = new ProgressBar { Dock = DockStyle.Top };

        public CyProgressDialog()
        {
            Text = "Progress";
            ClientSize = new Size(360, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(bar);
            Controls.Add(label);
        }

        public int OverallMaximum
        {
            get { return bar.Maximum; }
            set { bar.Maximum = Math.Max(0, value); }
        }

        public int OverallValue
        {
            get { return bar.Value; }
            set { bar.Value = Math.Min(Math.Max(0, value), bar.Maximum); }
        }

        public string OverallText
        {
            get { return label.Text; }
            set { label.Text = value; System.Windows.Forms.Application.DoEvents(); }
        }
    }
}

namespace Brivelin.CyGUI.App
{
    /// <summary>The branches of the settings dialog.</summary>
    public enum SettingsBranch { General, Workspace }
}

namespace Brivelin.CyGUI.Controls
{
    /// <summary>A label showing a file path, shortened with an ellipsis where it doesn't fit.</summary>
    public class PathLabel : Label
    {
        public PathLabel() { AutoEllipsis = true; }
    }
}

namespace Brivelin.CyGUI.Drawing
{
    public enum PenStyle { None, Solid, Dash, DashDot, DashDotDot, Dot }

    public enum FillStyle { Solid, Hatch, Bitmap }

    [Serializable]
    public class LineProperties
    {
        public Color LineColor { get; set; }
        public PenStyle PenStyle { get; set; }
    }

    [Serializable]
    public class TextData
    {
        public TextData() { FamilyName = "Arial"; Height = 3; Color = Color.Black; }
        public float Height { get; set; }
        public FontStyle Style { get; set; }
        public string FamilyName { get; set; }
        public Color Color { get; set; }

        public void CopyValuesFrom(TextData source)
        {
            Height = source.Height; Style = source.Style; FamilyName = source.FamilyName; Color = source.Color;
        }
    }

    /// <summary>The preview images stored in a project file: a 2D raster image and a 3D icon image.</summary>
    public class PreviewInfo
    {
        public PreviewInfo(string fileName, Bitmap rasterImage, Bitmap iconImage)
        {
            FileName = fileName; RasterImage = rasterImage; IconImage = iconImage;
        }
        public string FileName { get; private set; }
        public Bitmap RasterImage { get; private set; }
        public Bitmap IconImage { get; private set; }
    }
}

namespace Brivelin.CyGUI
{
    public interface ICyPersistFormProps
    {
        string Name { get; }
    }

    /// <summary>
    /// Keeps a form's bounds and window state in the registry (HKCU\Software\Brivelin\CyApp\Forms\name):
    /// restored when the form loads, if they lie on the screen, and stored when it closes.
    /// </summary>
    public class CyPersistFormProps : ICyPersistFormProps
    {
        public enum PersistType { Registry }

        readonly Form form;
        readonly Rectangle screen;

        public CyPersistFormProps(Form form, PersistType type, object store, Rectangle screen, bool persistState, string name)
        {
            this.form = form;
            this.screen = screen;
            Name = name;
            form.Load += delegate { Restore(); };
            form.FormClosing += delegate { Save(); };
        }

        public string Name { get; private set; }

        string Key { get { return CyUtil.RegistryAccess.ApplicationKey + @"\Forms\" + Name; } }

        void Restore()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
            {
                if (key == null || !(key.GetValue("Bounds") is string value))
                    return;
                int[] v = Array.ConvertAll(value.Split(','), int.Parse);
                Rectangle bounds = new Rectangle(v[0], v[1], v[2], v[3]);
                if (screen.IntersectsWith(bounds))
                    form.Bounds = bounds;
                if ((FormWindowState)(int)key.GetValue("State", 0) == FormWindowState.Maximized)
                    form.WindowState = FormWindowState.Maximized;
            }
        }

        void Save()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
            {
                Rectangle b = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                key.SetValue("Bounds", string.Format("{0},{1},{2},{3}", b.X, b.Y, b.Width, b.Height));
                key.SetValue("State", (int)form.WindowState);
            }
        }
    }
}
