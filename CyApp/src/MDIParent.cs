/*
 * Starts the application and hosts its main window. Main clears plug-in files listed in the
 * registry, installs the UI-thread exception handler, initializes configuration, licensing, I/O,
 * updates and plug-ins, then creates the MDIParent form and runs its message loop. Any failure
 * during startup shows a message and exits before a form exists. An exception escaping the message
 * loop triggers an emergency save of open documents. The form's constructor builds the toolbars
 * and caches them by key, and WndProc tracks whether a close is in progress. WndProc also answers
 * a registered window message by placing the file at m_CADPath into the active view, and the
 * properties expose the status bar panels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Brivelin.CyAEC;
using Brivelin.CyCatalog;
using Brivelin.CyCore;
using Brivelin.CyCore.Collections;
using Brivelin.CyCore.Graphics3D;
using Brivelin.CyCore.Licensing;
using Brivelin.CyCore.Printing;
using Brivelin.CyCore.Tools;
using Brivelin.CyCore.Update;
using Brivelin.CyDocMan;
using Brivelin.CyGUI;
using Brivelin.CyGUI.Base;
using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;
using Brivelin.CyUtil.Update;
using Brivelin.CyUtil.Win32;
using Brivelin.CyVisu.Files;
using Brivelin.CyVisu.Public;

using Infragistics.Win;
using Infragistics.Win.UltraWinDock;
using Infragistics.Win.UltraWinDock.DockAreaPanes;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinTabbedMdi;
using Infragistics.Win.UltraWinToolbars;
using Infragistics.Win.Misc;

namespace Brivelin.CyApp
{
	/// <summary>
	/// Main MDIParent
	/// </summary>
	public partial class MDIParent : System.Windows.Forms.Form, IMDIParent
	{
    /// <summary>
    /// The readonly lists and tables below are assigned only in the constructor, since readonly
    /// fields cannot be set afterwards.
    /// </summary>
    private readonly ArrayList m_aViewsHistory;
    private readonly ArrayList m_aTabGroups;
    private readonly ArrayList m_arControlBars;
    private readonly Hashtable m_listActionDescriptions;
    private readonly Hashtable m_listActionDisplayNames;
    private readonly ArrayList m_oShortcutKeyRegistry;
    private              ICyPersistFormProps                   m_persistFormProps;
    private              StringObjectDictionary            m_categoriesMainMenu;
    private              StringObjectDictionary            m_categoriesPopupMenu;
    private              StringObjectDictionary            m_categoriesDockableWindow;
    private              StringObjectDictionary            m_categoriesActions;
    private              StringObjectDictionary            m_categoriesToolBar;
    private System.Windows.Forms.ImageList m_imageListCategories;
    private readonly CatalogNotificationListener           m_catalogNotificationListener;
    /// <summary>
    /// Holds the id that RegisterWindowMessage returns in Main before the form is created; WndProc
    /// compares incoming messages against it.
    /// </summary>
    private static       int                           sm_CyViewerInteropMessage;
    private       ManagedPipe m_pCADPipe;
    private       Thread      m_threadReadPipe;
    /// <summary>
    /// Path of the file that WndProc loads and places when the viewer message arrives; WndProc
    /// checks that it exists before use.
    /// </summary>
    private       string      m_CADPath;
    private readonly DocManNotificationListener        m_rDocManNotificationListener;
    private readonly DockingManagerNotificationListener        m_rDockingManagerNotificationListener;
    private bool    m_bAppendIndex;
    private bool    m_bProcessingIdle = false;
    /// <summary>
    /// Set only while WndProc dispatches a WM_CLOSE message, including messages handled during it;
    /// read through IsApplicationClosing.
    /// </summary>
    private bool    m_bQuitting       = false;

    /// <summary>
    /// Indicates if tool tips are enabled.
    /// </summary>
    private bool m_bToolTipsEnabled = true;

    private string        m_sMDIParentCaption = string.Empty;
    private string        m_applicationCaption;
    /// <summary>
    /// Created once with the form, and the PrintDocument property always returns this same
    /// instance.
    /// </summary>
    private readonly PrintDocument m_rPrintDocument = new PrintDocument();

    public readonly string MDIParentPath = "MDIParent";

    private System.ComponentModel.IContainer components;
    protected UltraToolbarsManager MainToolbarsManager;
		internal UltraStatusBar statusBar;
		private UltraToolbarsDockArea mainMenubarDockArea;
		private UltraToolbarsDockArea bottomDockArea;
		private UltraToolbarsDockArea rightDockArea;
		private UltraToolbarsDockArea leftDockArea;
		private UltraToolbar mainMenubar;
		private UltraToolbar     m_ToolbarStandard;
    private UltraToolbar     m_ToolbarWindow;
    private UltraToolbar m_ToolbarWhat;
    private UltraToolbar m_ToolbarHow;
    private UltraToolbar m_ToolbarView3D;
    private UltraToolbar     m_ToolBarPlugIn;
    private UltraToolbar m_ToolbarModification;
    private UltraToolbar     m_ToolBarPlugInMenu;
    private StateButtonTool     m_sBToolSelection;
    private PopupMenuTool m_pMToolTools;
		private PopupMenuTool     m_pMToolModifications;
		private UltraStatusPanel m_UStatusPanelMessage;
    private UltraStatusPanel m_UStatusPanelCoordinateX;
    private UltraStatusPanel m_UStatusPanelCoordinateY;
    private UltraStatusPanel m_UStatusPanelCoordinateZ;
    private ComboBoxTool m_comboBoxView3D;
    private System.Windows.Forms.ImageList imageListMDIParent;
    private UltraTabbedMdiManager m_tabbedMdiManager;
    private UltraDockManager m_dockManager;
    private UnpinnedTabArea unpinnedTabAreaLeft;
    private UnpinnedTabArea unpinnedTabAreaRight;
    private UnpinnedTabArea unpinnedTabAreaTop;
    private UnpinnedTabArea unpinnedTabAreaBottom;
    private AutoHideControl autoHideControl;
    private WindowDockingArea windowDockingArea1;
    private DockableWindow dockPlugIns;
    private DockableWindow dockCatalog;
    private System.Windows.Forms.ListView listView1;
    private Catalog catalog;
    private DocumentViewer documentViewer;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.ListBox listBoxPlugIns;
    private System.Windows.Forms.TextBox textBoxPlugInDesc;
    private UltraGroupBox ugbPlugIn;
    private UltraGroupBox ugbInfo;
    private System.Windows.Forms.ListBox listBoxPlugInsErrors;
    private System.Windows.Forms.TextBox textBoxPlugInErrorDesc;
    [STAThread]
    public static void Main(string[] args)
    {
      // Covers every initialization step before the form exists; an exception here is logged,
      // shown to the user and ends Main, so the form is never created.
      try
      {
        // remove expired plug-in files
        string removeExpiredPlugIns = RegistryAccess.GetStringRegistryValue(
          "RemoveExpiredPlugIns", string.Empty);

        // The value is a semicolon-separated list of paths: "a.dll;b.dll" deletes both files, then
        // removes the key. If a delete throws, the loop stops and the key is not removed, so the
        // remaining paths are tried again on the next start.
        if (!string.IsNullOrEmpty(removeExpiredPlugIns))
        {
          try
          {
            string[] expiredPlugInsPaths = removeExpiredPlugIns.Split(';');

            foreach (string expiredPlugInPath in expiredPlugInsPaths)
            {
              File.Delete(expiredPlugInPath);
            }
            RegistryAccess.RemoveRegistryKey("RemoveExpiredPlugIns");
          }
          catch(Exception exception)
          {
            Logging.Log(null,exception);
          }
        }

        // The STAThread attribute normally makes it STA already; Mono refuses the call on the
        // running thread, so it is made only when the apartment is not STA.
        if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
          Thread.CurrentThread.TrySetApartmentState(ApartmentState.STA);

        // Registered before any form runs, so unhandled exceptions on the UI thread during the
        // message loop reach this handler.
        ExceptionHandler exceptionHandler = new ExceptionHandler();
        System.Windows.Forms.Application.ThreadException += new ThreadExceptionEventHandler(
          exceptionHandler.OnApplicationThreadException);

        GlobalConfig.Initialize();
        VersionResources.Initialize();
        // When access cannot be initialized, a fatal entry is logged and startup ends. When access
        // works but no serial is registered, the trial dialog is shown modally and startup ends if
        // the trial has expired. A registered copy skips both checks.
        if (SevLockApi.InitializeAccess(
          "cadvillaProfessionalV3",
          5))
        {
          //File licensed...
          if (!SevLockApi.IsRegisteredWithSerial())
          {
            //Evaluation mode.
            TrialLicenseDialog dlg = new TrialLicenseDialog();

            // Show the dialog
            dlg.ShowDialog();

            bool bExpired =
              SevLockApi.TrialExpired(
              5);
            if (bExpired)
            {
              // No message loop runs yet, so the return is what keeps the rest of Main from
              // executing.
              System.Windows.Forms.Application.Exit();
              return;
            }
          }
        }
        else
        {
          Logging.Log(null, "Main", "Protection intialization failed!", LoggingType.Fatal);
          System.Windows.Forms.Application.Exit();
          return;
        }

        IOManager.Initialize();
        GlobalConfig.ReadExeConfigFile();

        CyCore.Application.Initialize();

        UpdateManager.Initialize();

        // Update settings are merged only when the update manager is available. Depending on the
        // option, updates are checked online and listed, or checked locally. If the update step
        // asks for a shutdown, startup stops before the splash screen appears.
        if (UpdateManager.IsAvailable)
        {
          //Merge update plug-ins
          CyCore.Application.Settings.AppendUpdateSettings();

          if (UpdateManager.Options.ShouldCheckForUpdates)
          {
            UpdateManager.CheckForUpdates(true);
            Updater.ShowUpdatesOnStartup();
          }
          else
          {
            UpdateManager.CheckLocally(true);
          }

          if (UpdateManager.ShutDownApp)
          {
            System.Windows.Forms.Application.Exit();
            return;
          }
        }

        SplashScreen.ShowSplashScreen();
        // Register message
        sm_CyViewerInteropMessage = User32Api.RegisterWindowMessage("BriveLinCyViewerInterop");

        // Plug-ins are collected before the core object types and properties are registered. The
        // scene manager and the initialized notification follow, so plug-ins are loaded when
        // OnAppInitialized runs.
        CyCore.Application.CollectPlugIns();
        CyCore.Application.RegisterCoreBaseObjectTypes();
        CyCore.Application.RegisterCoreBaseProperties();

        SceneManager.StartupInitialize();

        CyCore.Application.OnAppInitialized();
      }
      catch (Exception exc)
      {
        Logging.Log(null, "Main", exc, LoggingType.Error);
        // A BaseUserException supplies its own localized text; any other exception gets the
        // generic fatal-error text.
        BaseUserException bue = exc as BaseUserException;
        
        string userErrorMessage;
        if (bue != null)
        {
          userErrorMessage = bue.LocalizedUserMessage;
        }
        else
        {
          userErrorMessage = ResourceHelper.GetString("strFatalErrorApplicationExit");
        }

        MessageBox.Show(userErrorMessage, ResourceHelper.GetString("strFatalErrorTitle"),
             MessageBoxButtons.OK, MessageBoxIcon.Error);

        System.Windows.Forms.Application.Exit();
        return;
        }

			// Only reached when startup succeeded, because every failure above returns first. The
			// finally block therefore finalizes plug-ins only after they were collected, whether
			// Run returns normally or throws.
			try
			{
        MDIParent mdiParent = new MDIParent();
        // Initialize runs after the constructor and before Run, so the form is set up before it is
        // first shown.
        mdiParent.Initialize();

        System.Windows.Forms.Application.Run(mdiParent);
			}
			catch (Exception exs)
			{
				// Display message box if the exception not handled...
        Logging.Log(null, exs.Message + exs.StackTrace, LoggingType.Error);
        Logging.Log(null, "MDIParent.Main", "Fatal Error - Closing Application", LoggingType.Fatal);
				
        // A crash in the message loop ends here: documents are saved on an emergency basis and the
        // user is told, then the finally block finalizes plug-ins.
        TakeSnapshotAndSaveAllDocuments(exs);
			}
      finally
      {
        CyCore.Application.FinalizePlugIns();
      }
		}

    private static void TakeSnapshotAndSaveAllDocuments(Exception exception)
    {
      // With no document manager, nothing is saved and no message is shown.
      IDocumentManager docMgr = CyCore.Application.DocManager;

      if (docMgr != null)
      {
        // Empty or null entries are skipped and each path gets a trailing newline. For example,
        // ["a", "", "b"] yields "a\nb\n". The accumulator starts as null, and concatenation treats
        // null as empty.
        List<string> saveFilePaths = docMgr.EmergencySaveAllDocuments();
        string savedSpecificFilePaths = null;

        foreach (string filePath in saveFilePaths)
        {
          if (!string.IsNullOrEmpty(filePath))
          {
            savedSpecificFilePaths += filePath + "\n";
          }
        }


        string caption = ResourceHelper.GetString("strPostMortemMessage");
        {
          string message = ResourceHelper.GetString("strPostMortemMessage");
          message += "\n\n";
          // The list of saved paths is added only when at least one document was written.
          if (!string.IsNullOrEmpty(savedSpecificFilePaths))
          {
            message += ResourceHelper.GetString("strPostMortemSaveMessage");
            message += savedSpecificFilePaths;
          }
          message += "\n";
          message += ResourceHelper.GetString("strPostMortemExceptionMessage");

          MessageBox.Show(message, caption,
               MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
    }

		public MDIParent() 
		{
			// Required for Win Form Designer support
			InitializeComponent();
      {
        // Each of the three tools is removed by key only if present; IndexOf returns -1 when the
        // key is absent.
        int index = MainToolbarsManager.Tools.IndexOf("MeasuringDistancePolygon");
        if (index >= 0)
        {
          MainToolbarsManager.Tools.RemoveAt(index);       
        }
        index = MainToolbarsManager.Tools.IndexOf("MeasuringAngle");
         if (index >= 0)
        {
          MainToolbarsManager.Tools.RemoveAt(index);       
        }
        index = MainToolbarsManager.Tools.IndexOf("AngleMeasurement");
         if (index >= 0)
        {
          MainToolbarsManager.Tools.RemoveAt(index);       
        }
      }

      
      // Status panels and toolbars are set up before the key lookup below, which reads
      // MainToolbarsManager.Toolbars.
      AddStatusPanels();
      InitToolbars();
      
			// Set up the perist form control
      m_persistFormProps = new CyPersistFormProps(this, CyPersistFormProps.PersistType.Registry, null,
        SystemInformation.VirtualScreen, true, "MainMDIParent");

			// Initialize lists
			m_aTabGroups = new ArrayList();
			m_aViewsHistory = new ArrayList();
			m_arControlBars = new ArrayList();

      m_oShortcutKeyRegistry = new ArrayList();
      m_listActionDescriptions = new Hashtable();
      m_listActionDisplayNames = new Hashtable();

      m_catalogNotificationListener = new CatalogNotificationListener();
      m_rDocManNotificationListener = new DocManNotificationListener();
      m_rDockingManagerNotificationListener = new DockingManagerNotificationListener();

      // Maps toolbar keys to fields; a key not found leaves its field null. In the View3D branch,
      // each tool up to and including the viewpoint combo is disabled, the combo gets an empty
      // ValueList, and the loop stops there.
      foreach (UltraToolbar tb in MainToolbarsManager.Toolbars)
			{
        if (tb.Key == "MainMenubar")
				{
          mainMenubar = tb;
				}
        else if (tb.Key == "Standard")
				{
          m_ToolbarStandard = tb;
				}
        else if (tb.Key == "Window")
				{
          m_ToolbarWindow = tb;
				}
        else if (tb.Key == "What")
				{

          m_ToolbarWhat = tb;
          // The as casts give null when the keyed tool has a different type.
          m_sBToolSelection = m_ToolbarWhat.Tools["Select"] as StateButtonTool;
          m_pMToolTools = m_ToolbarWhat.Tools["Tools"] as PopupMenuTool;
        }
        else if (tb.Key == "How")
        {
          m_ToolbarHow = tb;
        }
        else if (tb.Key == "View3D")
				{
          m_ToolbarView3D = tb;
          foreach (ToolBase toolBase in m_ToolbarView3D.Tools)
					{
            toolBase.SharedProps.Enabled = false;
            if (toolBase.Key == "ViewPointCombo")
						{
              m_comboBoxView3D = (ComboBoxTool)toolBase;
              if (null == m_comboBoxView3D) 
							{
                break;
              }
							m_comboBoxView3D.ValueList = new ValueList();
              break;
              }
          }
        }
        else if (tb.Key == "PlugIn")
				{
          m_ToolBarPlugIn = tb;
        }
        else if (tb.Key == "Modification")
				{
          m_ToolbarModification = tb;
          m_pMToolModifications = m_ToolbarModification.Tools["ModificationCategories"] as PopupMenuTool;
				}
        else if (tb.Key == "PlugInMenubar")
				{
          m_ToolBarPlugInMenu = tb;
				}
      }

      // Runs only when MeasuringAngle is still in the Tools collection at this point.
      if (MainToolbarsManager.Tools.IndexOf("MeasuringAngle")>=0)
      {
        m_ToolbarHow.Tools["MeasuringDistancePolygon"].InstanceProps.Visible = DefaultableBoolean.False;
        m_ToolbarHow.Tools["MeasuringAngle"].InstanceProps.Visible = DefaultableBoolean.False;
        m_ToolbarHow.Tools["AngleMeasurementHow1"].InstanceProps.Visible = DefaultableBoolean.False;
      }

    	InitCategories();
      
      // The training videos tool is removed when no URL is configured, so the button never appears
      // without a target.
      if (VersionResources.TrainingVideosUrl == null)
      {
        //Do not show Training Videos button...
        int index = MainToolbarsManager.Tools.IndexOf("TrainingVideos");
        if (index >= 0)
        {
          MainToolbarsManager.Tools.RemoveAt(index);
        }

      }
    }
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
    protected override void Dispose(bool disposing)
		{
			// components holds the designer-created components; they are disposed only on an
			// explicit Dispose, not during finalization.
			if (disposing)
			{
				if (null != components)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

    /// <summary>
    /// Windows Procedure
    /// </summary>
    /// <param name="m"></param>
    protected override void WndProc(ref Message m)
    {
      // Messages handled while the close message runs (a save dialog's, say) keep the flag set.
      bool wasQuitting = m_bQuitting;
      try
      {
        // Indicate whether application is closing on Close message.
        m_bQuitting = wasQuitting || (m.Msg == Win32Constants.WM_CLOSE);

        // The base handler runs first, so WM_CLOSE processing sees m_bQuitting set. The display
        // and composition notifications below are then forwarded to SystemConfig.
        base.WndProc(ref m);

        switch (m.Msg)
        {
          case Win32Constants.WM_DISPLAYCHANGE:
            SystemConfig.OnDisplayChanged(this);
            break;
          case Win32Constants.WM_DWMCOMPOSITIONCHANGED:
            SystemConfig.OnDwmCompositionChanged();
            break;
        }
        // sm_CyViewerInteropMessage holds the id returned by RegisterWindowMessage in Main; it is
        // compared after the switch because the registered id is only known at run time and cannot
        // be a case label.
        if (m.Msg == sm_CyViewerInteropMessage)
        {
          // Handles only the NewFile request. It requires an active view with a document and an
          // active foil, and an existing file at m_CADPath; otherwise it returns silently, and the
          // finally block still restores the flag.
          if (m.WParam.ToInt32() == (int)CYViewerMessages.NewFile)
			    {
            IView activeView = CyCore.Application.ActiveView;
            if (activeView == null || activeView.Document == null || activeView.ActiveFoil == null) return;

            // Check if the file exists
            if (File.Exists(m_CADPath) == false)
            return;

            try
            {
              // Running tools are aborted so the placement tool pushed below is the only active
              // one.
              activeView.Document.ToolStack.AbortAllTools();

              // Stays the generic placement tool unless an info chunk maps the file to a
              // specialized tool type.
              Type toolType = typeof (ToolPlaceObject);
              
              ISceneNode sceneNode = SceneManager.LoadSceneNode(m_CADPath);
              if (sceneNode == null)
              {
                throw new BaseInvalidOperationException(string.Format("Failed to load {0}!", m_CADPath));
              }

              // search for inserted objects...
              foreach (FileChunk chunk in sceneNode.NonVisualChunks)
              {
                // Each info chunk maps its object type to an IO category; types not listed in the
                // switch stay Unspecified. When several info chunks are present, the last one
                // decides the tool type.
                if (chunk.ChunkID == BrivelinChunkIDs.CYG_CHUNK_ID_INFO)
                {
                  CygFileInfo info = CygFile.DecodeInfoChunk(chunk);
                  if (info != null)
                  {
                    IFileTypeCategory categories = FileTypeCategory.Unspecified;
                    switch (info.ObjectType)
                    {
                      case CygObjectType.Gaguered: categories = IOManager.IOCategories[AECCategoryType.Gaguered]; break;
                      case CygObjectType.Disk: categories = IOManager.IOCategories[AECCategoryType.Gag]; break;
                      case CygObjectType.MagTools: categories = IOManager.IOCategories[AECCategoryType.Magnetic]; break;
                      case CygObjectType.Spot: categories = IOManager.IOCategories[AECCategoryType.Light]; break;
                    }

                    toolType = ToolPlaceObject.SpecializedToolTypes[categories];
                  }
                }
              }

              // The generic mesh placement is used when no specialized type was found, or when
              // Control is held. For example, a file whose info chunk says Spot gets the tool
              // registered for the Light category unless Control is pressed, in which case it is
              // placed as a plain mesh.
              if (toolType == typeof(ToolPlaceObject) || (Control.ModifierKeys & Keys.Control) != 0)
              {
                BMeshObject meshObject = new BMeshObject(activeView.Document, m_CADPath);
                Tool tool = new ToolPlaceObject(meshObject, activeView.Document, activeView.ActiveFoil,
                  ResourceHelper.GetString("strMeshObjectSingular"), Tool.ExclusiveMode.Hover);

                // add the tool to the tool stack
                activeView.Document.ToolStack.Push(tool, true);
              }
              else
              {

                // The specialized type must have a constructor taking the document and the foil;
                // otherwise CreateInstance throws, and the catch below logs it. Tools implementing
                // IFileBasedTool receive the file path before being pushed.
                Tool tool = Activator.CreateInstance(toolType, new object[] { activeView.Document, activeView.ActiveFoil }) as Tool;
                IFileBasedTool fileBasedTool = tool as IFileBasedTool;
                if (fileBasedTool != null)
                {
                  fileBasedTool.Initialize(m_CADPath);
                }

                if (tool != null)
                {
                  activeView.Document.ToolStack.Push(tool, true);
                }
              }

              // get focus
              this.TopMost = true;
              this.BringToFront();
              this.TopMost = false;
            }
            catch (Exception exc)
            {
              // Load or tool-creation failures are only logged; the user sees no message.
              Logging.Log(this, "WndProc - cyViewerInteropMessage", exc.Message, LoggingType.Error);
            }
          }
        }
      }
      finally
      {
        // Runs even when base.WndProc or the viewer handling throws, so the closing flag never
        // stays set past the close message.
        m_bQuitting = wasQuitting;
      }
    }

		public string StatusText
		{
			get { return m_UStatusPanelMessage.Text; }
			set { m_UStatusPanelMessage.Text = value; }
		}

		public string StatusCoord
		{
			// Joins the three panel texts with tabs, matching the format the setter splits.
			get { return string.Format("{0}\t{1}\t{2}", m_UStatusPanelCoordinateX.Text, m_UStatusPanelCoordinateY.Text, m_UStatusPanelCoordinateZ.Text); }
			set
			{
        // Null or empty clears all three coordinate panels.
        if (string.IsNullOrEmpty(value))
				{
          m_UStatusPanelCoordinateX.Text = string.Empty;
          m_UStatusPanelCoordinateY.Text = string.Empty;
          m_UStatusPanelCoordinateZ.Text = string.Empty;
					return;
				}
				
				string[]   statusArray = value.Split('\t');
				// "1.5\t2\t0" fills X, Y and Z. Any other field count puts the whole string in X
				// and leaves Y and Z with their previous text.
				if (3 == statusArray.Length)
				{
          m_UStatusPanelCoordinateX.Text = statusArray[0];
          m_UStatusPanelCoordinateY.Text = statusArray[1];
          m_UStatusPanelCoordinateZ.Text = statusArray[2];
				}
				else
				{
          m_UStatusPanelCoordinateX.Text = value;
				}
			}
		}

		/// <summary>
		/// Get the PrintDocument for the MDI parent form
		/// </summary>
    public PrintDocument PrintDocument
		{
      get { return m_rPrintDocument; }
		}

    /// <summary>
    /// Indicates if the application is currently closing.
    /// </summary>
    public bool IsApplicationClosing
    {
      // True only while WndProc is dispatching WM_CLOSE or a message handled during it, such as a
      // dialog shown while closing.
      get { return m_bQuitting; }
    }

    /// <summary>
    /// Indicates if tool tips are enabled.
    /// </summary>
    internal bool ToolTipsEnabled
    {
      get { return m_bToolTipsEnabled; }
    }
	}
}
