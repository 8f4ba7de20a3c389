/*
 * Builds the main window's toolbars, dock areas, plug-ins window and catalog, and acts as the
 * plug-in host that puts plug-in menu entries into the toolbars manager. Initialize records the
 * caption, initialises the plug-ins with this window, fills the plug-ins window and the view-point
 * combo, attaches the listeners and starts a background thread reading the viewer pipe. That
 * thread hands each path to the UI thread, where it is stored in m_CADPath and passed to WndProc
 * as the registered viewer message. Tool clicks go to a plug-in entry's handler when the tool
 * carries one, and otherwise are dispatched by tool key.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Brivelin.CyCore;
using Brivelin.CyCore.Graphics3D;
using Brivelin.CyCore.Licensing;
using Brivelin.CyCore.PlugIn;
using Brivelin.CyCore.Collections;
using Brivelin.CyCatalog;
using Brivelin.CyPlugIn;
using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;
using Brivelin.CyVisu.Public;

using Infragistics.Win;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinTabbedMdi;
using Infragistics.Win.UltraWinToolbars;

namespace Brivelin.CyApp
{
  /// <summary>
  /// The other half of the main window: its controls, the plug-in host, the plug-ins window and the
  /// viewer pipe.
  /// </summary>
  public partial class MDIParent : IPlugInHost
  {
    /// <summary>
    /// Name of the pipe that the viewer writes the path of a file to place into, one path a line.
    /// </summary>
    public const string ViewerPipeName = "BrivelinCyViewer";

    /// <summary>
    /// Counts the plug-in menu entries added so far; each new entry's tool key takes the next
    /// number, so keys stay distinct in the toolbars manager.
    /// </summary>
    private int m_iPlugInEntries;

    #region Windows Form Designer generated code
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.MainToolbarsManager = new UltraToolbarsManager(this.components);
      this.statusBar = new UltraStatusBar();
      this.mainMenubarDockArea = new UltraToolbarsDockArea();
      this.bottomDockArea = new UltraToolbarsDockArea();
      this.rightDockArea = new UltraToolbarsDockArea();
      this.leftDockArea = new UltraToolbarsDockArea();
      this.imageListMDIParent = new System.Windows.Forms.ImageList(this.components);
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.m_tabbedMdiManager = new UltraTabbedMdiManager(this.components);
      this.m_dockManager = new UltraDockManager(this.components);
      this.unpinnedTabAreaLeft = new UnpinnedTabArea();
      this.unpinnedTabAreaRight = new UnpinnedTabArea();
      this.unpinnedTabAreaTop = new UnpinnedTabArea();
      this.unpinnedTabAreaBottom = new UnpinnedTabArea();
      this.autoHideControl = new AutoHideControl();
      this.windowDockingArea1 = new WindowDockingArea();
      this.dockPlugIns = new DockableWindow();
      this.dockCatalog = new DockableWindow();
      this.ugbPlugIn = new UltraGroupBox();
      this.ugbInfo = new UltraGroupBox();
      this.listBoxPlugIns = new System.Windows.Forms.ListBox();
      this.textBoxPlugInDesc = new System.Windows.Forms.TextBox();
      this.listBoxPlugInsErrors = new System.Windows.Forms.ListBox();
      this.textBoxPlugInErrorDesc = new System.Windows.Forms.TextBox();
      this.catalog = new Catalog();
      this.documentViewer = new DocumentViewer();
      this.listView1 = new System.Windows.Forms.ListView();
      this.SuspendLayout();
      // 
      // MainToolbarsManager
      // 
      ButtonTool fileOpen = new ButtonTool("FileOpen");
      fileOpen.SharedProps.Caption = "&Open...";
      ButtonTool defaults = new ButtonTool("Defaults");
      defaults.SharedProps.Caption = "&Defaults...";
      PopupMenuTool file = new PopupMenuTool("File");
      file.SharedProps.Caption = "&File";
      file.Tools.Add(fileOpen);
      PopupMenuTool extras = new PopupMenuTool("Extras");
      extras.SharedProps.Caption = "&Extras";
      extras.Tools.Add(defaults);
      ButtonTool trainingVideos = new ButtonTool("TrainingVideos");
      trainingVideos.SharedProps.Caption = "Training videos";
      ButtonTool windowCascade = new ButtonTool("WindowCascade");
      windowCascade.SharedProps.Caption = "Cascade";
      StateButtonTool select = new StateButtonTool("Select");
      select.SharedProps.Caption = "Select";
      PopupMenuTool tools = new PopupMenuTool("Tools");
      tools.SharedProps.Caption = "Tools";
      ButtonTool measuringDistancePolygon = new ButtonTool("MeasuringDistancePolygon");
      ButtonTool measuringAngle = new ButtonTool("MeasuringAngle");
      ButtonTool angleMeasurement = new ButtonTool("AngleMeasurement");
      ComboBoxTool viewPointCombo = new ComboBoxTool("ViewPointCombo");
      PopupMenuTool modificationCategories = new PopupMenuTool("ModificationCategories");
      modificationCategories.SharedProps.Caption = "Modifications";
      PopupMenuTool plugInStandardTools = new PopupMenuTool(MenuCategories.StandardTools.ToString());
      plugInStandardTools.SharedProps.Caption = "Plug-ins";
      this.MainToolbarsManager.Tools.AddRange(fileOpen, defaults, file, extras, trainingVideos, windowCascade, select, tools,
        measuringDistancePolygon, measuringAngle, angleMeasurement, viewPointCombo, modificationCategories, plugInStandardTools);
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("MainMenubar", true, file, extras));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("PlugInMenubar", true, plugInStandardTools));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("Standard", false, fileOpen, trainingVideos));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("Window", false, windowCascade));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("What", false, select, tools));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("How", false, measuringDistancePolygon, measuringAngle, angleMeasurement));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("View3D", false, viewPointCombo));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("PlugIn", false));
      this.MainToolbarsManager.Toolbars.Add(CreateToolbar("Modification", false, modificationCategories));
      this.MainToolbarsManager.DockWithinContainer = this;
      this.MainToolbarsManager.DockArea = this.mainMenubarDockArea;
      // 
      // dock areas
      // 
      this.mainMenubarDockArea.Dock = DockStyle.Top;
      this.mainMenubarDockArea.Name = "mainMenubarDockArea";
      this.bottomDockArea.Dock = DockStyle.Bottom;
      this.bottomDockArea.Name = "bottomDockArea";
      this.rightDockArea.Dock = DockStyle.Right;
      this.rightDockArea.Name = "rightDockArea";
      this.leftDockArea.Dock = DockStyle.Left;
      this.leftDockArea.Name = "leftDockArea";
      // 
      // statusBar
      // 
      this.statusBar.Name = "statusBar";
      // 
      // m_tabbedMdiManager, m_dockManager
      // 
      this.m_tabbedMdiManager.MdiParent = this;
      this.m_dockManager.HostControl = this;
      this.unpinnedTabAreaLeft.Visible = false;
      this.unpinnedTabAreaRight.Visible = false;
      this.unpinnedTabAreaTop.Visible = false;
      this.unpinnedTabAreaBottom.Visible = false;
      this.autoHideControl.Visible = false;
      // 
      // windowDockingArea1
      // 
      this.windowDockingArea1.Dock = DockStyle.Right;
      this.windowDockingArea1.Name = "windowDockingArea1";
      this.windowDockingArea1.Width = 260;
      this.windowDockingArea1.Controls.Add(this.dockCatalog);
      this.windowDockingArea1.Controls.Add(this.dockPlugIns);
      // 
      // dockPlugIns
      // 
      this.dockPlugIns.Dock = DockStyle.Fill;
      this.dockPlugIns.Name = "dockPlugIns";
      this.dockPlugIns.Text = "Plug-ins";
      this.dockPlugIns.Controls.Add(this.ugbInfo);
      this.dockPlugIns.Controls.Add(this.ugbPlugIn);
      this.ugbInfo.BringToFront();
      // 
      // ugbPlugIn
      // 
      this.ugbPlugIn.Dock = DockStyle.Top;
      this.ugbPlugIn.Height = 230;
      this.ugbPlugIn.Name = "ugbPlugIn";
      this.ugbPlugIn.Text = "Loaded plug-ins";
      this.ugbPlugIn.Controls.Add(this.textBoxPlugInDesc);
      this.ugbPlugIn.Controls.Add(this.listBoxPlugIns);
      this.listBoxPlugIns.Dock = DockStyle.Top;
      this.listBoxPlugIns.Height = 80;
      this.listBoxPlugIns.Name = "listBoxPlugIns";
      this.listBoxPlugIns.SelectedIndexChanged += new EventHandler(this.OnPlugInSelected);
      this.textBoxPlugInDesc.Multiline = true;
      this.textBoxPlugInDesc.Dock = DockStyle.Fill;
      this.textBoxPlugInDesc.ReadOnly = true;
      this.textBoxPlugInDesc.Name = "textBoxPlugInDesc";
      this.textBoxPlugInDesc.BringToFront();
      // 
      // ugbInfo
      // 
      this.ugbInfo.Dock = DockStyle.Fill;
      this.ugbInfo.Name = "ugbInfo";
      this.ugbInfo.Text = "Load errors";
      this.ugbInfo.Controls.Add(this.textBoxPlugInErrorDesc);
      this.ugbInfo.Controls.Add(this.listBoxPlugInsErrors);
      this.listBoxPlugInsErrors.Dock = DockStyle.Top;
      this.listBoxPlugInsErrors.Height = 60;
      this.listBoxPlugInsErrors.Name = "listBoxPlugInsErrors";
      this.listBoxPlugInsErrors.SelectedIndexChanged += new EventHandler(this.OnPlugInErrorSelected);
      this.textBoxPlugInErrorDesc.Multiline = true;
      this.textBoxPlugInErrorDesc.Dock = DockStyle.Fill;
      this.textBoxPlugInErrorDesc.ReadOnly = true;
      this.textBoxPlugInErrorDesc.Name = "textBoxPlugInErrorDesc";
      this.textBoxPlugInErrorDesc.BringToFront();
      // 
      // dockCatalog
      // 
      this.dockCatalog.Dock = DockStyle.Bottom;
      this.dockCatalog.Height = 180;
      this.dockCatalog.Name = "dockCatalog";
      this.dockCatalog.Text = "Catalog";
      this.dockCatalog.Controls.Add(this.catalog);
      this.catalog.Dock = DockStyle.Fill;
      this.catalog.Name = "catalog";
      this.catalog.BringToFront();
      // 
      // MDIParent
      // 
      this.ClientSize = new System.Drawing.Size(1000, 700);
      this.Controls.Add(this.windowDockingArea1);
      this.Controls.Add(this.leftDockArea);
      this.Controls.Add(this.rightDockArea);
      this.Controls.Add(this.bottomDockArea);
      this.Controls.Add(this.statusBar);
      this.Controls.Add(this.mainMenubarDockArea);
      this.Controls.Add(this.unpinnedTabAreaLeft);
      this.Controls.Add(this.unpinnedTabAreaRight);
      this.Controls.Add(this.unpinnedTabAreaTop);
      this.Controls.Add(this.unpinnedTabAreaBottom);
      this.Controls.Add(this.autoHideControl);
      this.Name = "MDIParent";
      this.Text = "CyApp";
      this.ResumeLayout(false);
    }
    #endregion

    /// <summary>
    /// The tools are the same instances held in the manager's Tools collection; a toolbar given no
    /// tools, such as PlugIn, starts empty.
    /// </summary>
    private static UltraToolbar CreateToolbar(string key, bool isMainMenuBar, params ToolBase[] tools)
    {
      UltraToolbar toolbar = new UltraToolbar(key);
      toolbar.IsMainMenuBar = isMainMenuBar;
      toolbar.Tools.AddRange(tools);
      return toolbar;
    }

    /// <summary>
    /// The status bar: the message panel, which takes the free width, and the X, Y, Z panels.
    /// </summary>
    private void AddStatusPanels()
    {
      m_UStatusPanelMessage = statusBar.AddPanel("Message");
      m_UStatusPanelMessage.SizingMode = PanelSizingMode.Spring;
      m_UStatusPanelCoordinateX = statusBar.AddPanel("X");
      m_UStatusPanelCoordinateX.Width = 90;
      m_UStatusPanelCoordinateY = statusBar.AddPanel("Y");
      m_UStatusPanelCoordinateY.Width = 90;
      m_UStatusPanelCoordinateZ = statusBar.AddPanel("Z");
      m_UStatusPanelCoordinateZ.Width = 90;
    }

    private void InitToolbars()
    {
      MainToolbarsManager.ToolClick += new EventHandler<ToolClickEventArgs>(OnToolClick);
    }

    /// <summary>
    /// The categories by name: the main menus, the plug-in menus (by menu category), the toolbars and
    /// the dockable windows.
    /// </summary>
    private void InitCategories()
    {
      m_categoriesMainMenu = new StringObjectDictionary();
      m_categoriesPopupMenu = new StringObjectDictionary();
      m_categoriesDockableWindow = new StringObjectDictionary();
      m_categoriesActions = new StringObjectDictionary();
      m_categoriesToolBar = new StringObjectDictionary();
      m_imageListCategories = imageListMDIParent;

      // Needs mainMenubar, m_ToolBarPlugInMenu and m_pMToolModifications to be set before it runs.
      foreach (ToolBase tool in mainMenubar.Tools)
      {
        m_categoriesMainMenu[tool.Key] = tool;
      }
      // MenuAddEntry later looks up a category popup here by entry.Category.ToString(), so each
      // category a plug-in uses needs a popup keyed that way, like the StandardTools popup.
      foreach (ToolBase tool in m_ToolBarPlugInMenu.Tools)
      {
        m_categoriesPopupMenu[tool.Key] = tool;
      }
      foreach (UltraToolbar toolbar in MainToolbarsManager.Toolbars)
      {
        m_categoriesToolBar[toolbar.Key] = toolbar;
      }
      m_categoriesDockableWindow[dockPlugIns.Name] = dockPlugIns;
      m_categoriesDockableWindow[dockCatalog.Name] = dockCatalog;
      m_categoriesActions[m_pMToolModifications.Key] = m_pMToolModifications;
    }

    /// <summary>
    /// Hands the window to the framework, initialises the plug-ins with it as their host, fills the
    /// plug-ins window and starts the reader of the viewer pipe.
    /// </summary>
    public void Initialize()
    {
      // Taken before any document changes the caption; SetDocumentCaption builds every later
      // caption from it.
      m_applicationCaption = Text;
      // Plug-ins are initialised before FillPlugInsWindow so that the list can show them and their
      // load errors.
      CyCore.Application.InitializePlugIns(this, this);
      FillPlugInsWindow();

      foreach (ViewPoint viewPoint in Enum.GetValues(typeof(ViewPoint)))
      {
        m_comboBoxView3D.ValueList.ValueListItems.Add(new ValueListItem(viewPoint, viewPoint.ToString()));
      }

      m_rDocManNotificationListener.Attach(this);
      m_rDockingManagerNotificationListener.Attach(this);
      m_catalogNotificationListener.Attach(this, catalog);

      // The pipe is only read on the background thread. IsBackground keeps that thread from
      // holding the process open while it is blocked in a read.
      m_pCADPipe = new ManagedPipe(ViewerPipeName);
      m_threadReadPipe = new Thread(ReadViewerPipe);
      m_threadReadPipe.IsBackground = true;
      m_threadReadPipe.Name = "ViewerPipe";
      m_threadReadPipe.Start();
    }

    /// <summary>
    /// Reads file paths from the viewer pipe until the window closes the pipe; each one is handed
    /// to WndProc as the viewer's NewFile message.
    /// </summary>
    private void ReadViewerPipe()
    {
      while (true)
      {
        string path;
        try
        {
          // ReadLine blocks until a line arrives; any exception is logged and ends the thread.
          path = m_pCADPipe.ReadLine();
        }
        catch (Exception exception)
        {
          Logging.Log(this, "ReadViewerPipe", exception, LoggingType.Error);
          return;
        }
        // A null line ends the loop, as at the end of the stream.
        if (path == null)
        {
          return;
        }
        // Empty lines are skipped, and paths are dropped while the window has no handle or is
        // disposed, since BeginInvoke needs a handle. The length is checked before trimming, so a
        // line of only spaces is posted as an empty path.
        if (path.Length > 0 && IsHandleCreated && !IsDisposed)
        {
          PostViewerMessage(path.Trim());
        }
      }
    }

    /// <summary>
    /// Sets the file to place and sends the registered viewer message with NewFile to this window.
    /// </summary>
    internal void PostViewerMessage(string path)
    {
      // BeginInvoke runs the delegate on the UI thread, so m_CADPath is written and WndProc called
      // there, in the order the lines were read.
      BeginInvoke((MethodInvoker)delegate
      {
        m_CADPath = path;
        // WParam carries NewFile (1) and LParam is zero. Calling WndProc directly handles the
        // message at once instead of queueing it in the message loop.
        Message message = Message.Create(Handle, sm_CyViewerInteropMessage, new IntPtr((int)CYViewerMessages.NewFile), IntPtr.Zero);
        WndProc(ref message);
      });
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
      base.OnFormClosed(e);
      if (m_pCADPipe != null)
      {
        // The reader wakes on the closed pipe and ends before the program does.
        m_pCADPipe.Dispose();
        // Waits at most one second, so closing is not held up by a reader that does not end.
        m_threadReadPipe.Join(1000);
      }
    }

    /// <summary>
    /// Opens the file through the document loaders registered for its extension.
    /// </summary>
    internal Document OpenFile(string fileName)
    {
      // Set before opening, so the status bar shows the file name while it loads.
      StatusText = fileName;
      return CyCore.Application.DocManager.OpenDocument(fileName);
    }

    private void OnToolClick(object sender, ToolClickEventArgs e)
    {
      // Plug-in entries are recognised by the PlugInMenuEntry that MenuAddEntry puts in the tool's
      // Tag. They receive the active view and their caption text, and the key switch is skipped
      // for them.
      PlugInMenuEntry entry = e.Tool.Tag as PlugInMenuEntry;
      if (entry != null)
      {
        entry.Handler(CyCore.Application.ActiveView, entry.Text);
        return;
      }

      // Keys with no case here, such as Select or the measuring tools, do nothing in this handler.
      switch (e.Tool.Key)
      {
        case "FileOpen":
          using (OpenFileDialog dialog = new OpenFileDialog())
          {
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
              OpenFile(dialog.FileName);
            }
          }
          break;
        case "Defaults":
          CyCore.Application.BaseProps.ShowDefaultsDialog(this);
          break;
        case "WindowCascade":
          LayoutMdi(MdiLayout.Cascade);
          break;
        case "TrainingVideos":
          // Process.Start with a URL hands it to the shell, which normally opens the default
          // browser.
          Process.Start(VersionResources.TrainingVideosUrl);
          break;
      }
    }

    #region Plug-ins window
    /// <summary>
    /// Lists the loaded plug-ins and the load errors.
    /// </summary>
    private void FillPlugInsWindow()
    {
      listBoxPlugIns.Items.Clear();
      foreach (IPlugIn plugIn in CyCore.Application.PlugIns)
      {
        listBoxPlugIns.Items.Add(plugIn.Name);
      }
      listBoxPlugInsErrors.Items.Clear();
      foreach (string error in CyCore.Application.PlugInErrors)
      {
        listBoxPlugInsErrors.Items.Add(error);
      }
      // Selecting the first plug-in raises SelectedIndexChanged, so its description shows at once.
      if (listBoxPlugIns.Items.Count > 0)
      {
        listBoxPlugIns.SelectedIndex = 0;
      }
    }

    /// <summary>
    /// Shows name, description, author and version of the selected plug-in, and its trial facts.
    /// </summary>
    private void OnPlugInSelected(object sender, EventArgs e)
    {
      int index = listBoxPlugIns.SelectedIndex;
      if (index < 0)
      {
        textBoxPlugInDesc.Text = string.Empty;
        return;
      }

      // The list index is used as the index into Application.PlugIns. This holds because
      // FillPlugInsWindow adds the plug-ins in that collection's order.
      IPlugIn plugIn = CyCore.Application.PlugIns[index];
      string text = string.Format("{0}\r\n{1}\r\nAuthor: {2}\r\nVersion: {3}", plugIn.Name, plugIn.Description, plugIn.Author, plugIn.Version);
      ILicenseComponent license = plugIn as ILicenseComponent;
      if (license != null)
      {
        // Example: a licensed plug-in with 5 trial days left gets the line "Trial: 5 day(s) left";
        // an expired one gets "Trial expired" instead.
        text += license.TrialExpired ? "\r\nTrial expired" : string.Format("\r\nTrial: {0} day(s) left", license.TrialDaysLeft);
      }
      textBoxPlugInDesc.Text = text;
    }

    private void OnPlugInErrorSelected(object sender, EventArgs e)
    {
      // With no selection SelectedItem is null, so the text box is cleared.
      textBoxPlugInErrorDesc.Text = listBoxPlugInsErrors.SelectedItem as string ?? string.Empty;
    }
    #endregion

    #region 'IPlugInHost' Members
    /// <summary>
    /// Help files are looked for in the Help folder beside the program.
    /// </summary>
    public string GetHelpFilePath(string helpFile)
    {
      // Example: for helpFile "x.chm" and the program in folder P, the path is P\Help\x.chm. The
      // result is null when that file does not exist.
      string path = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help"), helpFile);
      return File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Puts the entry into the plug-in menu of its category, under the sub-menu of its
    /// sub-category.
    /// </summary>
    public void MenuAddEntry(PlugInMenuEntry entry)
    {
      PopupMenuTool category = (PopupMenuTool)m_categoriesPopupMenu[entry.Category.ToString()];
      string subKey = entry.Category + "." + entry.SubCategory;
      PopupMenuTool subCategory;
      // The sub-menu key joins category and sub-category: category StandardTools with sub-category
      // S gives "StandardTools.S". Sub-menus of the same name under different categories therefore
      // stay separate. The first entry creates the popup, and later entries reuse it.
      int index = MainToolbarsManager.Tools.IndexOf(subKey);
      if (index >= 0)
      {
        subCategory = (PopupMenuTool)MainToolbarsManager.Tools[subKey];
      }
      else
      {
        subCategory = new PopupMenuTool(subKey);
        subCategory.SharedProps.Caption = entry.SubCategory.ToString();
        MainToolbarsManager.Tools.Add(subCategory);
        category.Tools.Add(subCategory);
      }

      // Keys run PlugInEntry1, PlugInEntry2 and so on; the pre-increment makes the first key end
      // in 1.
      ButtonTool tool = new ButtonTool("PlugInEntry" + (++m_iPlugInEntries));
      tool.SharedProps.Caption = entry.Text;
      tool.Tag = entry;
      // As with the sub-menu, the tool goes into the manager's Tools before the popup's, the same
      // order the designer code uses for every tool.
      MainToolbarsManager.Tools.Add(tool);
      subCategory.Tools.Add(tool);
      MainToolbarsManager.Rebuild();
    }
    #endregion

    #region Listeners' access
    /// <summary>
    /// Enables the View3D tools while a view is open.
    /// </summary>
    internal void EnableView3DTools(bool enable)
    {
      foreach (ToolBase toolBase in m_ToolbarView3D.Tools)
      {
        toolBase.SharedProps.Enabled = enable;
      }
    }

    /// <summary>
    /// Shows the active document's title in the caption.
    /// </summary>
    internal void SetDocumentCaption(string documentTitle)
    {
      // Example: with application caption CyApp and title Plan, the caption reads "CyApp -
      // [Plan]". A null or empty title restores the plain caption.
      m_sMDIParentCaption = string.IsNullOrEmpty(documentTitle) ? m_applicationCaption : m_applicationCaption + " - [" + documentTitle + "]";
      Text = m_sMDIParentCaption;
    }
    #endregion
  }
}
