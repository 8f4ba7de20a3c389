/*
 * Import dialog with OK and Cancel buttons. It shows a checkable project information tree, two
 * preview picture boxes, and a group holding the file path, the name, a settings button and an
 * extended data button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Brivelin.CyUtil;
using Brivelin.CyUtil.Logic;
using Brivelin.CyUtil.Logic.Math;

using Brivelin.CyCore.App;
using Brivelin.CyCore.Data;
using Brivelin.CyCore.Data.Base;
using Brivelin.CyCore.Structures;

using Brivelin.CyGUI;
using Brivelin.CyGUI.Base;

using Brivelin.CyGUI.App;
using Brivelin.CyGUI.Controls;

namespace Brivelin.PlugIns.AcpLoader
{
public partial class AcpImportDialog : CyDialog
{
private System.Windows.Forms.GroupBox grpProjectInfo;
private System.Windows.Forms.GroupBox grpPreview;
private System.Windows.Forms.GroupBox grpCommon;
private System.Windows.Forms.Label lblNameValue;
private System.Windows.Forms.Label lblName;
private System.Windows.Forms.Label lblFile;
private Brivelin.CyGUI.Controls.PathLabel lblFilePath;
private System.Windows.Forms.PictureBox pic3DPreview;
private System.Windows.Forms.PictureBox pic2DPreview;
private System.Windows.Forms.Button btnSettings;
private global::App.Tree.ProjectInfoTree acpInfoTree;
private System.Windows.Forms.Button btnExtendedData;
private System.ComponentModel.IContainer components;

public AcpImportDialog() : base(DialogCreateFlags.DefaultOK | DialogCreateFlags.DefaultCancel)
{
    InitializeComponent();

    // The tree gets the initial focus, and its ProjectInfoChanged event is routed to
    // OnDialogChanged.
    this.initiallyFocusedControl = acpInfoTree;

    acpInfoTree.ProjectInfoChanged += this.OnDialogChanged;
}

protected override void Dispose(bool disposing)
{
    if (disposing && (components != null))
    {
        components.Dispose();
    }

    base.Dispose(disposing);
}

private void btnSettings_Click(object sender, EventArgs e)
{
    // Opens the application settings on the workspace branch, modal to this dialog.
    Brivelin.CyCore.Application.Settings.ShowDialog(this, DialogCreateFlags.DefaultOK | DialogCreateFlags.DefaultCancel, SettingsBranch.Workspace);
}

/// <summary>
/// Layout and texts come from the dialog's resources. Each SetChildIndex call at the end moves its
/// group to the front, so grpCommon ends up frontmost, followed by grpProjectInfo, then grpPreview.
/// </summary>
private void InitializeComponent()
{
    System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AcpImportDialog));
    this.grpProjectInfo = new System.Windows.Forms.GroupBox();
    this.grpPreview = new System.Windows.Forms.GroupBox();
    this.pic3DPreview = new System.Windows.Forms.PictureBox();
    this.pic2DPreview = new System.Windows.Forms.PictureBox();
    this.grpCommon = new System.Windows.Forms.GroupBox();
    this.btnSettings = new System.Windows.Forms.Button();
    this.lblNameValue = new System.Windows.Forms.Label();
    this.lblName = new System.Windows.Forms.Label();
    this.lblFile = new System.Windows.Forms.Label();
    this.lblFilePath = new Brivelin.CyGUI.Controls.PathLabel();
    this.btnExtendedData = new System.Windows.Forms.Button();
    this.acpInfoTree = new global::App.Tree.ProjectInfoTree();
    this.grpProjectInfo.SuspendLayout();
    this.grpPreview.SuspendLayout();
    ((System.ComponentModel.ISupportInitialize)(this.pic3DPreview)).BeginInit();
    ((System.ComponentModel.ISupportInitialize)(this.pic2DPreview)).BeginInit();
    this.grpCommon.SuspendLayout();
    this.SuspendLayout();
    // 
    // grpProjectInfo
    // 
    this.grpProjectInfo.Controls.Add(this.acpInfoTree);
    resources.ApplyResources(this.grpProjectInfo, "grpProjectInfo");
    this.grpProjectInfo.Name = "grpProjectInfo";
    this.grpProjectInfo.TabStop = false;
    // 
    // grpPreview
    // 
    this.grpPreview.Controls.Add(this.pic3DPreview);
    this.grpPreview.Controls.Add(this.pic2DPreview);
    resources.ApplyResources(this.grpPreview, "grpPreview");
    this.grpPreview.Name = "grpPreview";
    this.grpPreview.TabStop = false;
    // 
    // pic3DPreview
    // 
    this.pic3DPreview.BackColor = System.Drawing.Color.White;
    resources.ApplyResources(this.pic3DPreview, "pic3DPreview");
    this.pic3DPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
    this.pic3DPreview.Name = "pic3DPreview";
    this.pic3DPreview.TabStop = false;
    // 
    // pic2DPreview
    // 
    this.pic2DPreview.BackColor = System.Drawing.Color.White;
    resources.ApplyResources(this.pic2DPreview, "pic2DPreview");
    this.pic2DPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
    this.pic2DPreview.Name = "pic2DPreview";
    this.pic2DPreview.TabStop = false;
    // 
    // grpCommon
    // 
    this.grpCommon.Controls.Add(this.btnExtendedData);
    this.grpCommon.Controls.Add(this.btnSettings);
    this.grpCommon.Controls.Add(this.lblNameValue);
    this.grpCommon.Controls.Add(this.lblName);
    this.grpCommon.Controls.Add(this.lblFile);
    this.grpCommon.Controls.Add(this.lblFilePath);
    resources.ApplyResources(this.grpCommon, "grpCommon");
    this.grpCommon.Name = "grpCommon";
    this.grpCommon.TabStop = false;
    // 
    // btnSettings
    // 
    resources.ApplyResources(this.btnSettings, "btnSettings");
    this.btnSettings.Name = "btnSettings";
    this.btnSettings.UseVisualStyleBackColor = true;
    this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
    // 
    // lblNameValue
    // 
    resources.ApplyResources(this.lblNameValue, "lblNameValue");
    this.lblNameValue.Name = "lblNameValue";
    // 
    // lblName
    // 
    resources.ApplyResources(this.lblName, "lblName");
    this.lblName.Name = "lblName";
    // 
    // lblFile
    // 
    resources.ApplyResources(this.lblFile, "lblFile");
    this.lblFile.Name = "lblFile";
    // 
    // lblFilePath
    // 
    resources.ApplyResources(this.lblFilePath, "lblFilePath");
    this.lblFilePath.Name = "lblFilePath";
    // 
    // btnExtendedData
    // 
    resources.ApplyResources(this.btnExtendedData, "btnExtendedData");
    this.btnExtendedData.Name = "btnExtendedData";
    this.btnExtendedData.UseVisualStyleBackColor = true;
    this.btnExtendedData.Click += new System.EventHandler(this.btnExtendedData_Click);
    // 
    // acpInfoTree
    // 
    this.acpInfoTree.CheckBoxes = true;
    resources.ApplyResources(this.acpInfoTree, "acpInfoTree");
    this.acpInfoTree.Name = "acpInfoTree";
    // 
    // AcpImportDialog
    // 
    resources.ApplyResources(this, "$this");
    this.Controls.Add(this.grpCommon);
    this.Controls.Add(this.grpProjectInfo);
    this.Controls.Add(this.grpPreview);
    this.Name = "AcpImportDialog";
    this.Controls.SetChildIndex(this.grpPreview, 0);
    this.Controls.SetChildIndex(this.grpProjectInfo, 0);
    this.Controls.SetChildIndex(this.grpCommon, 0);
    this.grpProjectInfo.ResumeLayout(false);
    this.grpPreview.ResumeLayout(false);
    ((System.ComponentModel.ISupportInitialize)(this.pic3DPreview)).EndInit();
    ((System.ComponentModel.ISupportInitialize)(this.pic2DPreview)).EndInit();
    this.grpCommon.ResumeLayout(false);
    this.grpCommon.PerformLayout();
    this.ResumeLayout(false);
}
} // end of class AcpImportDialog
} // end of namespace Brivelin.PlugIns.AcpLoader
