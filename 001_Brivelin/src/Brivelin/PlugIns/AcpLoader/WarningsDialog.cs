/*
 * A dialog with only an OK button and a list box that fills its client area. The list shows the
 * warnings of the AcpImportData it is given; any other data leaves the list empty.
 */
using System.Windows.Forms;
using AcpImport;
using Brivelin.CyGUI.Base;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// Lists what the import could not bring into the document.
    /// </summary>
    public class WarningsDialog : CyDialog
    {
        private ListBox lbWarnings;

        public WarningsDialog()
            : base(DialogCreateFlags.DefaultOK)
        {
            InitializeComponent();
        }

        protected override void OnInitDialog(object sender, CyInitDialogEventArgs e)
        {
            AcpImportData importData = Data as AcpImportData;
            if (importData != null)
            {
                foreach (string warning in importData.Warnings)
                {
                    lbWarnings.Items.Add(warning);
                }
            }
            base.OnInitDialog(sender, e);
        }

        private void InitializeComponent()
        {
            lbWarnings = new ListBox();
            SuspendLayout();
            lbWarnings.Dock = DockStyle.Fill;
            lbWarnings.HorizontalScrollbar = true;
            lbWarnings.Name = "lbWarnings";
            ClientSize = new System.Drawing.Size(460, 260);
            Controls.Add(lbWarnings);
            Name = "WarningsDialog";
            Controls.SetChildIndex(lbWarnings, 0);
            ResumeLayout(false);
        }
    }
}
