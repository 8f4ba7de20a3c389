/*
 * Lists the import data's textures and lets the user add texture search folders, either through
 * the application settings or by probing registry entries of installed programs for likely texture
 * folders. btnSearchPaths_Click collects candidates through AddPath, which accepts only existing
 * directories not yet gathered. It passes them to ConfirmPathsDialog in texture-path mode, then
 * has the import data update its texture paths and repaints the list. Data must be an
 * AcpImportData; otherwise the list stays empty and UpdateDialogData reports a data failure.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AcpImport;
using App.Tree;
using Brivelin.CyGUI.Base;
using Brivelin.CyCore;
using Brivelin.CyUtil;
using Microsoft.Win32;
using Application = Brivelin.CyCore.Application;

namespace Brivelin.PlugIns.AcpLoader
{
    public class ReplaceTexturesDialog : CyDialog
    {
        #region Fields (9)

        /// <summary>
        /// Segment name that the two segment-swapping sources replace with texPath.
        /// </summary>
        private static readonly string progPath = "Programm";
        /// <summary>
        /// progPath as a whole path segment: "Programm" in "D:\Programm", not in "C:\Programme".
        /// </summary>
        private static readonly Regex progSegment = new Regex(@"(?<=^|[\\/])" + progPath + @"(?=[\\/]|$)");
        /// <summary>
        /// Folder name appended to an install directory, or swapped in for a progPath segment, to
        /// form a candidate texture folder.
        /// </summary>
        private static readonly string texPath = "Texturen";

        private GroupBox grpItems;
        private GroupBox grpCommon;
        private Button btnSearchPaths;
        private Button btnSettings;

        private readonly IContainer _components;
        private ReplaceableItemsListBox lbTextures;

        #endregion Fields

        #region Constructors (1)

        public ReplaceTexturesDialog()
            : base(DialogCreateFlags.HelpButton | DialogCreateFlags.OKButton)
        {
            InitializeComponent();
        }

        #endregion

        #region Protected Methods (3)

        protected override void Dispose(bool disposing)
        {
            if (disposing && _components != null)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnInitDialog(object sender, CyInitDialogEventArgs e)
        {
            // Data of any other type, or null, leaves the list empty without an error.
            AcpImportData importData = Data as AcpImportData;
            if (importData != null)
            {
                foreach (NamedFile texture in importData.Textures)
                {
                    // Each texture goes into the list as-is; the owner-drawn
                    // ReplaceableItemsListBox decides how it appears.
                    lbTextures.Items.Add(texture);
                }
            }
            base.OnInitDialog(sender, e);
        }

        protected override UpdateDialogDataResult UpdateDialogData(bool updateDialogData)
        {
            // Guards against nesting: a call made during a running update returns at once.
            if (updatingDialogData)
            {
                return UpdateDialogDataResult.UpdatingDialogData;
            }

            AcpImportData importData = Data as AcpImportData;
            if (importData == null)
            {
                return UpdateDialogDataResult.UnknownDataFailure;
            }

            updatingDialogData = true;
            UpdateDialogDataResult result;
            // No field values are copied either way; the flag only selects which success result is
            // returned: true for reading from the interface, false for writing to it.
            if (updateDialogData)
            {
                result = UpdateDialogDataResult.SuccessReadDataFromInterface;
            }
            else
            {
                result = UpdateDialogDataResult.SuccessWriteDataToInterface;
            }
            // Reset before returning so that the next call is not treated as nested.
            updatingDialogData = false;

            return result;
        }

        #endregion

        /// <summary>
        /// Opens the application settings dialog on its first tab, owned by this dialog.
        /// </summary>
        private void btnSettings_Click(object sender, EventArgs e)
        {
            Application.Settings.ShowDialog(this, DialogCreateFlags.HelpButton | DialogCreateFlags.OKButton,
                                            DialogShowFlags.FirstTab);
        }

        /// <summary>
        /// Five registry sources are tried in a fixed order, each in its own block; a missing key
        /// at any level only skips that source. Since AddPath drops duplicates, a folder reported
        /// by several sources appears once, where it was first found.
        /// </summary>
        private void btnSearchPaths_Click(object sender, EventArgs e)
        {
            StringCollection paths = new StringCollection();

            try
            {
                RegistryKey hkeyVendor = Registry.ClassesRoot.OpenSubKey("mb_Software", false);
                if (hkeyVendor != null)
                {
                    RegistryKey hkeyArCon = hkeyVendor.OpenSubKey("ArCon", false);
                    if (hkeyArCon != null)
                    {
                        RegistryKey hkeyDestDir = hkeyArCon.OpenSubKey("DestDir", false);
                        if (hkeyDestDir != null)
                        {
                            // The DestDir key's default value is an install directory;
                            // Path.Combine appends texPath, e.g. D:\App becomes D:\App\Texturen.
                            object oPath = hkeyDestDir.GetValue("");
                            if (oPath != null)
                                AddPath(paths, Path.Combine(oPath.ToString(), texPath));
                        }
                    }
                }

                // Each CurrentUser source reopens the Software key, so no block depends on the
                // previous one having succeeded.
                RegistryKey hkeyCurrentUser = Registry.CurrentUser.OpenSubKey("Software", false);
                if (hkeyCurrentUser != null)
                {
                    hkeyVendor = hkeyCurrentUser.OpenSubKey("mb Software AG", false);
                    if (hkeyVendor != null)
                    {
                        RegistryKey hkeyProduct = hkeyVendor.OpenSubKey("DBEdit", false);
                        if (hkeyProduct != null)
                        {
                            object oPath = hkeyProduct.GetValue("Path");
                            // Each path segment named progPath is swapped, e.g. "D:\Programm"
                            // becomes "D:\Texturen" while "C:\Programme" stays. A path without
                            // progPath stays unchanged and is added as-is if that folder exists.
                            if (oPath != null)
                                AddPath(paths, progSegment.Replace(oPath.ToString(), texPath));
                        }
                    }
                }

                hkeyCurrentUser = Registry.CurrentUser.OpenSubKey("Software", false);
                if (hkeyCurrentUser != null)
                {
                    hkeyVendor = hkeyCurrentUser.OpenSubKey("mb Software AG", false);
                    if (hkeyVendor != null)
                    {
                        RegistryKey hkeyProduct = hkeyVendor.OpenSubKey("O2C Player", false);
                        if (hkeyProduct != null)
                        {
                            // This value is used as the texture folder directly, with no name
                            // appended or swapped.
                            object oPath = hkeyProduct.GetValue("TexturePath");
                            if (oPath != null)
                                AddPath(paths, oPath.ToString());
                        }
                    }
                }

                hkeyCurrentUser = Registry.CurrentUser.OpenSubKey("Software", false);
                if (hkeyCurrentUser != null)
                {
                    hkeyVendor = hkeyCurrentUser.OpenSubKey("planTEK", false);
                    if (hkeyVendor != null)
                    {
                        RegistryKey hkeyProduct = hkeyVendor.OpenSubKey("DBEdit", false);
                        if (hkeyProduct != null)
                        {
                            // Same segment swap as the second source, under a different vendor
                            // key.
                            object oPath = hkeyProduct.GetValue("Path");
                            if (oPath != null)
                                AddPath(paths, progSegment.Replace(oPath.ToString(), texPath));
                        }
                    }
                }

                // The one LocalMachine source; texPath is appended to its ArcDir value, as in the
                // first source.
                RegistryKey hkeyLocalMachine = Registry.LocalMachine.OpenSubKey("Software", false);
                if (hkeyLocalMachine != null)
                {
                    hkeyVendor = hkeyLocalMachine.OpenSubKey("planTEK", false);
                    if (hkeyVendor != null)
                    {
                        RegistryKey hkeyInstall = hkeyVendor.OpenSubKey("INSTALLATION", false);
                        if (hkeyInstall != null)
                        {
                            RegistryKey hkeyProduct = hkeyInstall.OpenSubKey("planTEKArcon", false);
                            if (hkeyProduct != null)
                            {
                                object oPath = hkeyProduct.GetValue("ArcDir");
                                if (oPath != null)
                                    AddPath(paths, Path.Combine(oPath.ToString(), texPath));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining lookups but is only logged; folders found
                // before it are still offered for confirmation.
                Logging.Log(null, "btnSearchPaths_Click", ex, LoggingType.Debug);
            }

            // When no existing folder was found, no confirmation is shown, yet the update below
            // still runs.
            if (paths.Count > 0)
            {
                ConfirmPathsDialog confirmPaths = new ConfirmPathsDialog();
                confirmPaths.PathListType = ConfirmPathsDialog.PathListTypeValue.TexturePath;
                confirmPaths.PathList = paths;
                confirmPaths.ShowDialog(Application.MDIWindow);
                // Disposed after the modal ShowDialog returns; checked folders were already added
                // to the settings when it finished.
                confirmPaths.Dispose();
            }
            AcpImportData importData = Data as AcpImportData;
            if (importData != null)
            {
                // Runs whether or not any folder was confirmed; Refresh then repaints the
                // owner-drawn entries from the updated data.
                importData.UpdateTexturePaths();
                lbTextures.Refresh();
            }
        }

        /// <summary>
        /// Rejects a folder that does not exist, including a null path, for which Directory.Exists
        /// returns false, and one already collected. StringCollection.Contains compares exactly, so
        /// D:\T and d:\t would both be kept.
        /// </summary>
        private static void AddPath(StringCollection paths, string path)
        {
            if (paths == null || Directory.Exists(path) == false)
                return;
            if (paths.Contains(path))
                return;
            paths.Add(path);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReplaceTexturesDialog));
            grpItems = new GroupBox();
            grpCommon = new GroupBox();
            btnSearchPaths = new Button();
            btnSettings = new Button();
            lbTextures = new ReplaceableItemsListBox();
            grpItems.SuspendLayout();
            grpCommon.SuspendLayout();
            SuspendLayout();
            // 
            // grpItems
            // 
            grpItems.Controls.Add(lbTextures);
            resources.ApplyResources(grpItems, "grpItems");
            grpItems.Name = "grpItems";
            grpItems.TabStop = false;
            // 
            // grpCommon
            // 
            grpCommon.Controls.Add(btnSearchPaths);
            grpCommon.Controls.Add(btnSettings);
            resources.ApplyResources(grpCommon, "grpCommon");
            grpCommon.Name = "grpCommon";
            grpCommon.TabStop = false;
            // 
            // btnSearchPaths
            // 
            resources.ApplyResources(btnSearchPaths, "btnSearchPaths");
            btnSearchPaths.Name = "btnSearchPaths";
            btnSearchPaths.UseVisualStyleBackColor = true;
            btnSearchPaths.Click += new EventHandler(btnSearchPaths_Click);
            // 
            // btnSettings
            // 
            resources.ApplyResources(btnSettings, "btnSettings");
            btnSettings.Name = "btnSettings";
            btnSettings.UseVisualStyleBackColor = true;
            btnSettings.Click += new EventHandler(btnSettings_Click);
            // 
            // lbTextures
            // 
            resources.ApplyResources(lbTextures, "lbTextures");
            lbTextures.DrawMode = DrawMode.OwnerDrawFixed;
            lbTextures.FormattingEnabled = true;
            lbTextures.Name = "lbTextures";
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(grpCommon);
            Controls.Add(grpItems);
            Name = "ReplaceTexturesDialog";
            Controls.SetChildIndex(grpItems, 0);
            Controls.SetChildIndex(grpCommon, 0);
            grpItems.ResumeLayout(false);
            grpCommon.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
