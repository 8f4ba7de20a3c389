using System;
using System.Windows.Forms;
using AcpImport;
using Brivelin.CyGUI.Base;
using Brivelin.CyGUI.Base.Defaults;
using Brivelin.CyGUI.Drawing;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// The other half of the import dialog: it is filled from the import data, and Extended data
    /// edits the import defaults.
    /// </summary>
    public partial class AcpImportDialog
    {
        /// <summary>
        /// Writing shows the project's name, file, previews and project info tree; the tree edits the
        /// data's stories directly, so reading has nothing left to take.
        /// </summary>
        protected override UpdateDialogDataResult UpdateDialogData(bool updateDialogData)
        {
            if (updatingDialogData)
            {
                return UpdateDialogDataResult.UpdatingDialogData;
            }

            AcpImportData importData = Data as AcpImportData;
            if (importData == null)
            {
                return UpdateDialogDataResult.UnknownDataFailure;
            }

            if (updateDialogData)
            {
                return UpdateDialogDataResult.SuccessReadDataFromInterface;
            }

            updatingDialogData = true;
            lblNameValue.Text = importData.Context.Name;
            lblFilePath.Text = importData.FileName;
            PreviewInfo preview = importData.Context.Preview;
            pic2DPreview.Image = preview == null ? null : preview.RasterImage;
            pic3DPreview.Image = preview == null ? null : preview.IconImage;
            acpInfoTree.ShowProjectInfo(importData.Context);
            updatingDialogData = false;
            return UpdateDialogDataResult.SuccessWriteDataToInterface;
        }

        /// <summary>
        /// Edits the import defaults in a property grid; OK keeps and stores them.
        /// </summary>
        private void btnExtendedData_Click(object sender, EventArgs e)
        {
            AcpImportData importData = Data as AcpImportData;
            if (importData == null)
            {
                return;
            }

            using (CyDialog dialog = new CyDialog(DialogCreateFlags.DefaultOK | DialogCreateFlags.DefaultCancel))
            {
                PropertyGrid grid = new PropertyGrid();
                grid.Dock = DockStyle.Fill;
                grid.Name = "gridDefaults";
                dialog.ClientSize = new System.Drawing.Size(360, 300);
                dialog.Controls.Add(grid);
                grid.BringToFront();
                dialog.Load += delegate { grid.SelectedObject = dialog.Data; };
                if (dialog.ShowDialog(this, importData.Defaults) == DialogResult.OK)
                {
                    importData.Defaults.WriteDefaults(new CyDialogDefaultsEventArgs(importData.Defaults, true));
                }
            }
        }
    }
}
