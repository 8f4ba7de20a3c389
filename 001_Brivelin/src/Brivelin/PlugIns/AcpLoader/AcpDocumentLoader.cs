using System.Windows.Forms;
using AcpImport;
using Brivelin.CyCore;
using Brivelin.CyGUI;
using Brivelin.CyMath;
using Brivelin.CyUtil;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// Loads an ArCon project (.acp) into a new document: reads the chunks, shows the import dialog,
    /// asks for missing textures and objects, imports with a progress dialog and shows the warnings.
    /// A file that is not a project file is refused with a message.
    /// </summary>
    public class AcpDocumentLoader : IDocumentLoader
    {
        public string Extension
        {
            get
            {
                return ".acp";
            }
        }

        public Document LoadDocument(string fileName)
        {
            // The project is placed at the new document's origin.
            ProjectImporter importer = new ProjectImporter(new Vector3());
            AcpImportData data = new AcpImportData(fileName);
            try
            {
                if (!importer.ReadChunks(fileName))
                {
                    MessageBox.Show(Brivelin.CyCore.Application.MDIWindow, string.Format(ResourceHelper.GetString("strNotAProjectFile"), fileName),
                        ResourceHelper.GetString("strAcpImportData"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return null;
                }

                data.BeginLoad(importer);
                importer.context = data;
                importer.ImportLibraryNames();
                importer.ImportObjectNames();

                AcpImportDialog dialog = new AcpImportDialog();
                if (dialog.ShowDialog(Brivelin.CyCore.Application.MDIWindow, data) != DialogResult.OK)
                {
                    return null;
                }

                data.ReplaceMissingTextures();
                data.ReplaceMissingObjects();

                Document document = new Document(fileName);
                using (CyProgressDialog progress = new CyProgressDialog())
                {
                    progress.Show(Brivelin.CyCore.Application.MDIWindow);
                    data.ImportDocument(document, progress);
                }
                data.ShowWarnings();
                return document;
            }
            catch (ProgressAbortException)
            {
                return null;
            }
            finally
            {
                data.Dispose();
                importer.Dispose();
            }
        }
    }
}
