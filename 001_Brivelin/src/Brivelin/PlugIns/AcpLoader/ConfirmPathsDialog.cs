/*
 * Shows a list of candidate folders, all pre-checked, and on OK adds the checked ones to the
 * application's texture or object search paths. The caller sets PathListType, then PathList,
 * before showing the dialog. OnInitDialog reads the type to pick the visible label, and
 * OnFinishingDialog reads it again to choose which settings list receives the folders. Folders
 * already in that list are skipped, so confirming one twice adds it once.
 */
#region

using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using Brivelin.CyGUI.Base;
using Brivelin.CyCore;
using Application = Brivelin.CyCore.Application;

#endregion

namespace Brivelin.PlugIns.AcpLoader
{
    public class ConfirmPathsDialog : CyDialog
    {
        #region Fields (5)

        /// <summary>
        /// Stays TexturePath, the enum's first member, when the caller never sets PathListType.
        /// </summary>
        private PathListTypeValue _pathListType;
        private CheckedListBox pathListBox;
        private Label lblAddTexPath;
        private Label lblAddObjPath;
        private readonly IContainer _components;

        #endregion Fields

        #region Enumerations (1)

        /// <summary>
        /// Selects both the label shown and the settings path list that receives the confirmed
        /// folders.
        /// </summary>
        public enum PathListTypeValue
        {
            TexturePath,
            ObjectPath
        }

        #endregion Enumerations

        #region Constructors (1)

        public ConfirmPathsDialog()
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

        /// <summary>
        /// Reads the type only here, so PathListType must be set before the dialog is shown; for
        /// either value exactly one label is visible.
        /// </summary>
        protected override void OnInitDialog(object sender, CyInitDialogEventArgs e)
        {
            switch (_pathListType)
            {
                case PathListTypeValue.TexturePath:
                    lblAddObjPath.Visible = false;
                    lblAddTexPath.Visible = true;
                    break;
                case PathListTypeValue.ObjectPath:
                    lblAddObjPath.Visible = true;
                    lblAddTexPath.Visible = false;
                    break;
            }

            base.OnInitDialog(sender, e);
        }

        protected override void OnFinishingDialog(object sender, CyFinishDialogEventArgs e)
        {
            // Cancel or any other result leaves the settings untouched; only OK commits.
            if (e.Result != DialogResult.OK)
            {
                return;
            }
            string path;
            // Only checked items are committed, so folders the user unticked are dropped.
            foreach (object item in pathListBox.CheckedItems)
            {
                // Items that are not strings are skipped; PathList only adds strings.
                path = item as string;
                if (path != null)
                {
                    switch (_pathListType)
                    {
                        case PathListTypeValue.TexturePath:
                            // ContainsPath keeps an already configured folder from being added a
                            // second time.
                            if (!Application.Settings.Path.TexturePaths.ContainsPath(path))
                            {
                                Application.Settings.Path.TexturePaths.AddPath(path);
                            }
                            break;
                        case PathListTypeValue.ObjectPath:
                            if (!Application.Settings.Path.ObjectPaths.ContainsPath(path))
                            {
                                Application.Settings.Path.ObjectPaths.AddPath(path);
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region Properties (2)

        public PathListTypeValue PathListType
        {
            get { return _pathListType; }
            set { _pathListType = value; }
        }

        /// <summary>
        /// Write-only: replaces the whole list, and every path starts checked so that OK accepts
        /// all of them unless the user unticks some.
        /// </summary>
        public StringCollection PathList
        {
            set
            {
                pathListBox.Items.Clear();
                foreach (string s in value)
                {
                    pathListBox.Items.Add(s, true);
                }
            }
        }

        #endregion

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfirmPathsDialog));
            pathListBox = new CheckedListBox();
            lblAddTexPath = new Label();
            lblAddObjPath = new Label();
            SuspendLayout();
            // 
            // pathListBox
            // 
            pathListBox.CheckOnClick = true;
            pathListBox.FormattingEnabled = true;
            resources.ApplyResources(pathListBox, "pathListBox");
            pathListBox.Name = "pathListBox";
            // 
            // lblAddTexPath
            // 
            resources.ApplyResources(lblAddTexPath, "lblAddTexPath");
            lblAddTexPath.Name = "lblAddTexPath";
            // 
            // lblAddObjPath
            // 
            resources.ApplyResources(lblAddObjPath, "lblAddObjPath");
            lblAddObjPath.Name = "lblAddObjPath";
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            Controls.Add(lblAddObjPath);
            Controls.Add(lblAddTexPath);
            Controls.Add(pathListBox);
            Name = "ConfirmPathsDialog";
            Controls.SetChildIndex(pathListBox, 0);
            Controls.SetChildIndex(lblAddTexPath, 0);
            Controls.SetChildIndex(lblAddObjPath, 0);
            ResumeLayout(false);
        }
    }
}
