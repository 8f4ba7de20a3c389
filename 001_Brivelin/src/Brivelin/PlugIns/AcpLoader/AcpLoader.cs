/*
 * Serves as the plug-in entry point. Initialize accepts only one host application, identified by
 * its GUID. It then registers a document loader and a scene-node loader in the IO registry, and
 * adds a help menu entry when a help file path is found. The plug-in name, description and author
 * come from resources, and the version comes from the executing assembly. The licence members pass
 * trial queries to SevLockApi, which is initialized before each call.
 */
using System.Reflection;
using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;
using Brivelin.CyUtil.Win32;
using Brivelin.CyCore;
using Brivelin.CyCore.Licensing;
using Brivelin.CyCore.PlugIn;
using Brivelin.CyPlugIn;
using System.IO;

namespace Brivelin.PlugIns.AcpLoader
{
    public class AcpLoader : ILicenseComponent, IPlugIn
    {
        #region Fields
        const string PlugInName = "AcpLoader";
        /// <summary>
        /// This value is passed to every SevLockApi call and is also the number TrialDaysLeft
        /// subtracts from.
        /// </summary>
        const int plugInTrialPeriod = 5;

        /// <summary>
        /// Set in Initialize and read by OnHelpMenuClicked; the menu entry exists only when this
        /// value is non-null.
        /// </summary>
        string helpFilePath;
        #endregion

        #region 'IPlugIn' Members
        public void Initialize(IPlugInHost plugInHost)
        {
            // Any other host GUID throws InvalidHostAppException before anything is registered.
            if (!Brivelin.CyCore.Application.AppGuid.Equals(new System.Guid("{E0F331B8-49D4-40a5-9260-C1D813E82CE9}")))
            {
                throw new InvalidHostAppException();
            }

            // register importer at document manager
            IOManager.IORegistry[CyFileType.AEDocument].Loaders.Add(new AcpDocumentLoader());

            // Adds a second loader, for scene nodes, next to the document loader registered above.
            IOManager.IORegistry[CyFileType.SceneNode].Loaders.Add(new AcoSceneNodeLoader());

            helpFilePath = plugInHost.GetHelpFilePath(ResourceHelper.GetString("strHelpFile"));

            // With no help file path, the plug-in still registers its loaders but adds no menu
            // entry.
            if (helpFilePath != null)
            {
                // register menu entry
                PlugInMenuEntry menuEntry = new PlugInMenuEntry(this, ResourceHelper.GetString("strPlugInName"), MenuCategories.StandardTools, SubMenuCategories.AcpTools, new MenuEntryEventHandler(OnHelpMenuClicked));
                plugInHost.MenuAddEntry(menuEntry);
            }
        }

        public void Dispose()
        {
            // nothing to do
        }

        #region 'IPlugIn' Properties

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public string Author
        {
            get
            {
                return author;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
        }
        #endregion

        #region Menu Routine
        void OnHelpMenuClicked(IView view, string command)
        {
            System.Windows.Forms.Help.ShowHelp(CyCore.Application.MDIForm, helpFilePath, System.Windows.Forms.HelpNavigator.TableOfContents);
        }
        #endregion
        #endregion

        #region Fields
        readonly string name = ResourceHelper.GetString("strPlugInName");
        readonly string description = ResourceHelper.GetString("strPlugInDescription");
        readonly string author = ResourceHelper.GetString("strPlugInAuthor");
        readonly string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();        
        #endregion

        #region 'ILicenseComponent' Members
        public string ApplicationID
        {
            get
            {
                return PlugInName;
            }
        }

        public bool IsLicensed
        {
            get
            {
                return true;
            }
        }

        public int TrialDaysLeft
        {
            get
            {
                // InitializeAccess is called before each query, so the trial members can be called
                // in any order.
                SevLockApi.InitializeAccess(PlugInName, plugInTrialPeriod);
                // With 2 days used the result is 5 - 2 = 3; there is no clamp, so usage past the
                // period gives a negative number.
                return plugInTrialPeriod - SevLockApi.DaysUsed();
            }
        }

        public bool TrialExpired
        {
            get
            {
                SevLockApi.InitializeAccess(PlugInName, plugInTrialPeriod);
                return SevLockApi.TrialExpired(plugInTrialPeriod);
            }
        }

        public int ReadLicenseFile(string path)
        {
            if (!File.Exists(path))
            {
                // Returns 9 without calling SevLockApi when the file does not exist; otherwise the
                // ReadKeyFile result is returned unchanged.
                return 9;
            }

            SevLockApi.InitializeAccess(PlugInName, plugInTrialPeriod);
            return SevLockApi.ReadKeyFile(path, 0);
        }
        #endregion
    }
}
