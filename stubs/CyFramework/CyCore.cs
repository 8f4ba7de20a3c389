// Stand-in for the CAD framework's core (Brivelin.CyCore*, Brivelin.CyPlugIn, Brivelin.CyDocMan,
// Brivelin.CyVisu*, Brivelin.CyCatalog): the application with its plug-ins and settings, documents
// of foils holding objects, the document manager opening files through IOManager's loaders, a
// plain document view (a list of the objects per story, standing in for the renderer), scene
// nodes, tools and the tool stack. Only what the parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Brivelin.CyAEC;
using Brivelin.CyCore;
using Application = Brivelin.CyCore.Application;
using Brivelin.CyCore.Tools;
using Brivelin.CyDocMan;
using Brivelin.CyGUI.App;
using Brivelin.CyGUI.Base;
using Brivelin.CyMath;
using Brivelin.CyPlugIn;
using Brivelin.CyUtil;
using Brivelin.CyVisu.Files;
using Brivelin.CyVisu.Public;

namespace Brivelin.CyCore
{
    /// <summary>The main window as the framework sees it.</summary>
    public interface IMDIParent : IWin32Window
    {
        string StatusText { get; set; }
        string StatusCoord { get; set; }
    }

    public static class Application
    {
        static readonly List<IPlugIn> plugIns = new List<IPlugIn>();
        static readonly List<string> plugInErrors = new List<string>();

        public static Guid AppGuid { get; private set; }
        public static Settings Settings { get; private set; }
        public static IDocumentManager DocManager { get; private set; }
        public static BasePropsRegistry BaseProps { get; private set; }
        public static Form MDIForm { get; private set; }
        public static IWin32Window MDIWindow { get { return MDIForm; } }
        public static IMDIParent MDIParent { get { return MDIForm as IMDIParent; } }
        public static List<IPlugIn> PlugIns { get { return plugIns; } }
        public static List<string> PlugInErrors { get { return plugInErrors; } }

        public static IView ActiveView
        {
            get { return MDIForm == null ? null : MDIForm.ActiveMdiChild as IView; }
        }

        public static void Initialize()
        {
            Settings = new Settings();
            DocManager = new DocumentManager();
            BaseProps = new BasePropsRegistry();
        }

        /// <summary>Creates every IPlugIn of the assemblies in the PlugIns folder beside the program.</summary>
        public static void CollectPlugIns()
        {
            plugIns.Clear();
            plugInErrors.Clear();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlugIns");
            if (!Directory.Exists(folder))
                return;
            foreach (string file in Directory.GetFiles(folder, "*.dll").OrderBy(f => f))
            {
                try
                {
                    foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                        if (typeof(IPlugIn).IsAssignableFrom(type) && !type.IsAbstract && type.IsPublic)
                            plugIns.Add((IPlugIn)Activator.CreateInstance(type));
                }
                catch (Exception exception)
                {
                    plugInErrors.Add(string.Format("{0}: {1}", Path.GetFileName(file), exception.Message));
                }
            }
        }

        /// <summary>
        /// Hands the main window to the framework and initialises the plug-ins with their host. The
        /// host program's id is the Guid of the host's assembly. A plug-in whose trial has expired
        /// or whose Initialize fails is dropped and its error kept.
        /// </summary>
        public static void InitializePlugIns(Form mdiForm, IPlugInHost host)
        {
            MDIForm = mdiForm;
            GuidAttribute guid = (GuidAttribute)Attribute.GetCustomAttribute(host.GetType().Assembly, typeof(GuidAttribute));
            AppGuid = guid == null ? Guid.Empty : new Guid(guid.Value);
            foreach (IPlugIn plugIn in plugIns.ToArray())
            {
                try
                {
                    Licensing.ILicenseComponent license = plugIn as Licensing.ILicenseComponent;
                    if (license != null && !license.IsLicensed && license.TrialExpired)
                        throw new Licensing.LicenseExpiredException(license.ApplicationID);
                    plugIn.Initialize(host);
                }
                catch (Exception exception)
                {
                    plugIns.Remove(plugIn);
                    plugInErrors.Add(string.Format("{0}: {1}", plugIn.GetType().Name, exception.Message));
                }
            }
        }

        public static void FinalizePlugIns()
        {
            foreach (IPlugIn plugIn in plugIns)
                plugIn.Dispose();
            plugIns.Clear();
        }

        public static void RegisterCoreBaseObjectTypes() { BaseProps.RegisterCoreTypes(); }
        public static void RegisterCoreBaseProperties() { BaseProps.RegisterCoreProperties(); }

        public static event EventHandler AppInitialized;
        public static void OnAppInitialized() { if (AppInitialized != null) AppInitialized(null, EventArgs.Empty); }
    }

    /// <summary>A list of search folders. Paths starting with "*\" are looked up in each folder.</summary>
    [Serializable]
    public class PathList
    {
        readonly List<string> paths = new List<string>();

        public List<string> Paths { get { return paths; } }

        public bool ContainsPath(string path)
        {
            return paths.Any(p => string.Equals(p.TrimEnd('/', '\\'), path.TrimEnd('/', '\\'), StringComparison.Ordinal));
        }

        public void AddPath(string path) { paths.Add(path); }

        /// <summary>The first existing file that the relative path names in one of the folders, else the path in the first folder.</summary>
        public string GetAbsolutePath(string relativePath)
        {
            string name = relativePath.TrimStart('*', '\\', '/');
            foreach (string folder in paths)
            {
                string candidate = Path.Combine(folder, name.Replace('\\', Path.DirectorySeparatorChar));
                if (File.Exists(candidate))
                    return candidate;
            }
            return paths.Count == 0 ? relativePath : Path.Combine(paths[0], name);
        }

        /// <summary>The file found under its own name in one of the folders, or null.</summary>
        public string FindFile(string fileName)
        {
            string name = Path.GetFileName(fileName.Replace('\\', Path.DirectorySeparatorChar));
            foreach (string folder in paths)
            {
                string candidate = Path.Combine(folder, name);
                if (File.Exists(candidate))
                    return candidate;
            }
            return null;
        }
    }

    public static class PathListItem
    {
        /// <summary>Whether the path is relative to the search paths: not rooted, or starting with "*".</summary>
        public static bool IsRelativePath(string path)
        {
            return path.StartsWith("*") || !Path.IsPathRooted(path.Replace('\\', '/'));
        }
    }

    public class PathSettings
    {
        public PathSettings() { TexturePaths = new PathList(); ObjectPaths = new PathList(); }
        public PathList TexturePaths { get; private set; }
        public PathList ObjectPaths { get; private set; }
    }

    /// <summary>The workspace settings; the search paths are kept in the registry (one value a list, folders separated by ';').</summary>
    public class Settings
    {
        const string Key = RegistryAccess.ApplicationKey + @"\Settings";
        readonly PathSettings path = new PathSettings();

        public Settings()
        {
            Load(path.TexturePaths, "TexturePaths");
            Load(path.ObjectPaths, "ObjectPaths");
        }

        public PathSettings Path { get { return path; } }

        public void AppendUpdateSettings() { }

        public DialogResult ShowDialog(IWin32Window owner, DialogCreateFlags flags, SettingsBranch branch) { return ShowDialog(owner, flags); }
        public DialogResult ShowDialog(IWin32Window owner, DialogCreateFlags flags, DialogShowFlags showFlags) { return ShowDialog(owner, flags); }

        /// <summary>A plain dialog with the texture and object search paths, one folder a line.</summary>
        DialogResult ShowDialog(IWin32Window owner, DialogCreateFlags flags)
        {
            using (CyDialog dialog = new CyDialog(flags | DialogCreateFlags.CancelButton) { Text = "Settings", ClientSize = new Size(420, 300) })
            {
                TextBox textures = PathBox(path.TexturePaths, "texturePaths"), objects = PathBox(path.ObjectPaths, "objectPaths");
                TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4 };
                table.Controls.Add(new Label { Text = "Texture search paths", AutoSize = true });
                table.Controls.Add(textures);
                table.Controls.Add(new Label { Text = "Object search paths", AutoSize = true });
                table.Controls.Add(objects);
                dialog.Controls.Add(table);
                table.BringToFront();
                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    Store(path.TexturePaths, textures, "TexturePaths");
                    Store(path.ObjectPaths, objects, "ObjectPaths");
                }
                return result;
            }
        }

        static TextBox PathBox(PathList list, string name)
        {
            return new TextBox { Multiline = true, Name = name, Width = 400, Height = 100, Text = string.Join(Environment.NewLine, list.Paths) };
        }

        void Store(PathList list, TextBox box, string name)
        {
            list.Paths.Clear();
            list.Paths.AddRange(box.Lines.Where(l => l.Trim().Length > 0));
            Save(list, name);
        }

        static void Load(PathList list, string name)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Key))
                if (key != null && key.GetValue(name) is string value)
                    list.Paths.AddRange(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }

        static void Save(PathList list, string name)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue(name, string.Join(";", list.Paths));
        }
    }

    public interface IBaseObject
    {
        string Name { get; }
    }

    /// <summary>An object of a document: a tag, a transformation and the parent it hangs under.</summary>
    public class BaseObject : IBaseObject
    {
        readonly List<BaseObject> children = new List<BaseObject>();

        public BaseObject(Document document)
        {
            Document = document;
            Transformation = new Transform3D();
        }

        public List<BaseObject> Children { get { return children; } }

        public void AddChild(BaseObject child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public Document Document { get; private set; }
        public BFoil Foil { get; internal set; }
        public BaseObject Parent { get; set; }
        public object Tag { get; set; }
        public Transform3D Transformation { get; private set; }
        public virtual string Name { get { return string.Empty; } }
        public virtual Vector3 Position { get { return Transformation.Position; } }

        /// <summary>Whether the object covers the point seen from above.</summary>
        public virtual bool Contains(Vector2 point) { return false; }

        public object FindParent(Type type)
        {
            for (BaseObject parent = Parent; parent != null; parent = parent.Parent)
                if (type.IsInstanceOfType(parent))
                    return parent;
            return null;
        }
    }

    public class BaseObjectCollList : List<IBaseObject> { }

    public class WorkingPlane
    {
        public WorkingPlane(Vector3 planePoint) { PlanePoint = planePoint; }
        public Vector3 PlanePoint { get; private set; }
    }

    /// <summary>A layer of a document holding objects; its working plane lies at the given height.</summary>
    public class BFoil : BaseObject, IEnumerable<IBaseObject>
    {
        readonly BaseObjectCollList objects = new BaseObjectCollList();
        readonly string name;

        public BFoil(Document document, string name, double level) : base(document)
        {
            this.name = name;
            WorkingPlane = new WorkingPlane(new Vector3(0, 0, level));
        }

        public override string Name { get { return name; } }
        public WorkingPlane WorkingPlane { get; private set; }
        public BaseObjectCollList BaseObjectList { get { return objects; } }

        /// <summary>Walks the objects of the foil and their children, each once.</summary>
        public IEnumerator<IBaseObject> GetEnumerator()
        {
            HashSet<IBaseObject> seen = new HashSet<IBaseObject>();
            Stack<IBaseObject> open = new Stack<IBaseObject>(objects.AsEnumerable().Reverse());
            while (open.Count > 0)
            {
                IBaseObject item = open.Pop();
                if (!seen.Add(item))
                    continue;
                yield return item;
                BaseObject baseObject = item as BaseObject;
                if (baseObject != null)
                    for (int i = baseObject.Children.Count - 1; i >= 0; i--)
                        open.Push(baseObject.Children[i]);
            }
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BGroup : BaseObject
    {
        readonly BaseObjectCollList objects = new BaseObjectCollList();
        public BGroup(Document document) : base(document) { }
        public BaseObjectCollList BaseObjectList { get { return objects; } }
    }

    /// <summary>A document: its top-level group holds the foils, the foils hold the objects.</summary>
    public class Document
    {
        public enum UndoMode { WithUndo, WithoutUndo }

        readonly HashSet<IBaseObject> hidden = new HashSet<IBaseObject>();

        public Document(string fileName)
        {
            FileName = fileName;
            DocumentGroup = new BGroup(this);
            ToolStack = new ToolStack();
        }

        public string FileName { get; set; }
        public string Title { get { return Path.GetFileNameWithoutExtension(FileName); } }
        public BGroup DocumentGroup { get; private set; }
        public ToolStack ToolStack { get; private set; }

        /// <summary>Raised when objects were inserted or shown again.</summary>
        public event EventHandler Changed;

        public void AddFoil(BFoil foil) { DocumentGroup.BaseObjectList.Add(foil); }

        public void Insert(IBaseObject item, BFoil foil, UndoMode mode)
        {
            BaseObject baseObject = item as BaseObject;
            if (baseObject != null)
                baseObject.Foil = foil;
            foil.BaseObjectList.Add(item);
            OnChanged();
        }

        /// <summary>Takes the object out of the views while it is changed.</summary>
        public void ViewManRemove(IBaseObject item, bool redraw) { hidden.Add(item); }

        public void ViewManInsert(IBaseObject item, bool redraw)
        {
            hidden.Remove(item);
            OnChanged();
        }

        public bool IsShown(IBaseObject item) { return !hidden.Contains(item); }

        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }

        /// <summary>Writes the document as text: one line an object, per foil.</summary>
        public void Save(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
                foreach (BFoil foil in DocumentGroup.BaseObjectList.OfType<BFoil>())
                    foreach (BaseObject item in foil.OfType<BaseObject>())
                        writer.WriteLine("{0}\t{1}\t{2}\t{3}", foil.Name, item.GetType().Name, item.Name, item.Position);
        }
    }

    /// <summary>A view of a document.</summary>
    public interface IView
    {
        Document Document { get; }
        BFoil ActiveFoil { get; }
    }

    /// <summary>The kinds of files that loaders are registered for.</summary>
    public enum CyFileType { AEDocument, SceneNode }

    public interface IFileLoader
    {
        /// <summary>The file extension with its dot, such as ".acp".</summary>
        string Extension { get; }
    }

    public interface IDocumentLoader : IFileLoader
    {
        /// <summary>Loads the file into a new document; null when it was not loaded.</summary>
        Document LoadDocument(string fileName);
    }

    public interface ISceneNodeLoader : IFileLoader
    {
        ISceneNode LoadSceneNode(string fileName);
    }

    public class FileTypeRegistration
    {
        readonly List<IFileLoader> loaders = new List<IFileLoader>();
        public List<IFileLoader> Loaders { get { return loaders; } }
    }

    public interface IFileTypeCategory
    {
        string Name { get; }
        PathList DefaultPaths { get; }
    }

    /// <summary>A category of library files; its default paths are the object search paths.</summary>
    public class FileTypeCategory : IFileTypeCategory
    {
        public static readonly IFileTypeCategory Unspecified = new FileTypeCategory("Unspecified");

        public FileTypeCategory(string name) { Name = name; }
        public string Name { get; private set; }
        public PathList DefaultPaths { get { return Application.Settings.Path.ObjectPaths; } }
    }

    public static class IOManager
    {
        public static Dictionary<CyFileType, FileTypeRegistration> IORegistry { get; private set; }
        public static Dictionary<AECCategoryType, IFileTypeCategory> IOCategories { get; private set; }

        public static void Initialize()
        {
            IORegistry = new Dictionary<CyFileType, FileTypeRegistration>();
            foreach (CyFileType type in Enum.GetValues(typeof(CyFileType)))
                IORegistry[type] = new FileTypeRegistration();
            IORegistry[CyFileType.SceneNode].Loaders.Add(new CygSceneNodeLoader());
            IOCategories = new Dictionary<AECCategoryType, IFileTypeCategory>();
            foreach (AECCategoryType type in Enum.GetValues(typeof(AECCategoryType)))
                IOCategories[type] = new FileTypeCategory(type.ToString());
            // The framework's own specialised placing tool: lights.
            ToolPlaceObject.SpecializedToolTypes[IOCategories[AECCategoryType.Light]] = typeof(ToolPlaceLight);
        }

        /// <summary>The first loader of any file type whose extension ends the given name (case ignored).</summary>
        public static IFileLoader FindLoaderByExtension(string fileName)
        {
            foreach (FileTypeRegistration registration in IORegistry.Values)
                foreach (IFileLoader loader in registration.Loaders)
                    if (fileName.EndsWith(loader.Extension, StringComparison.OrdinalIgnoreCase))
                        return loader;
            return null;
        }

        public static T FindLoader<T>(CyFileType type, string fileName) where T : class, IFileLoader
        {
            return IORegistry[type].Loaders.OfType<T>().FirstOrDefault(l => fileName.EndsWith(l.Extension, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class SystemConfig
    {
        public static void OnDisplayChanged(Form form) { }
        public static void OnDwmCompositionChanged() { }
    }

    /// <summary>Stand-in: the product's version resources; the training-videos address comes from the registry value TrainingVideosUrl.</summary>
    public static class VersionResources
    {
        public static string TrainingVideosUrl { get; private set; }
        public static void Initialize() { TrainingVideosUrl = RegistryAccess.GetStringRegistryValue("TrainingVideosUrl", null); }
    }

    /// <summary>Stand-in: the splash screen is not shown.</summary>
    public static class SplashScreen
    {
        public static void ShowSplashScreen() { }
    }
}

namespace Brivelin.CyCore.Collections
{
    public class StringObjectDictionary : Dictionary<string, object> { }
}

namespace Brivelin.CyCore.Printing
{
    public class PrintDocument : System.Drawing.Printing.PrintDocument { }
}

namespace Brivelin.CyCore.Graphics3D
{
    /// <summary>The 3D view points offered in the View3D toolbar.</summary>
    public enum ViewPoint { Top, Front, Side, Perspective }
}

namespace Brivelin.CyCore.Update
{
    /// <summary>Stand-in: there is no update server, so updates are never available.</summary>
    public static class UpdateManager
    {
        public class UpdateOptions { public bool ShouldCheckForUpdates { get { return false; } } }
        public static bool IsAvailable { get { return false; } }
        public static bool ShutDownApp { get { return false; } }
        public static UpdateOptions Options { get { return new UpdateOptions(); } }
        public static void Initialize() { }
        public static void CheckForUpdates(bool silent) { }
        public static void CheckLocally(bool silent) { }
    }
}

namespace Brivelin.CyUtil.Update
{
    public static class Updater
    {
        public static void ShowUpdatesOnStartup() { }
    }
}

namespace Brivelin.CyCore.Licensing
{
    public interface ILicenseComponent
    {
        string ApplicationID { get; }
        bool IsLicensed { get; }
        int TrialDaysLeft { get; }
        bool TrialExpired { get; }
        int ReadLicenseFile(string path);
    }

    public class LicenseExpiredException : Exception
    {
        public LicenseExpiredException(string application) : base("The trial of " + application + " has expired.") { }
    }

    /// <summary>Tells the user that the program runs as a trial and how many days are left.</summary>
    public class TrialLicenseDialog : Form
    {
        public TrialLicenseDialog()
        {
            Text = "Trial version";
            ClientSize = new Size(340, 110);
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label { Text = string.Format("This program runs as a trial version.\nThis is day {0} of the trial.", SevLockApi.DaysUsed() + 1), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}

namespace Brivelin.CyPlugIn
{
    public interface IPlugIn : IDisposable
    {
        void Initialize(IPlugInHost plugInHost);
        string Name { get; }
        string Description { get; }
        string Author { get; }
        string Version { get; }
    }

    public interface IPlugInHost
    {
        /// <summary>The full path of the named help file, or null when there is none.</summary>
        string GetHelpFilePath(string helpFile);
        void MenuAddEntry(CyCore.PlugIn.PlugInMenuEntry entry);
    }
}

namespace Brivelin.CyCore.PlugIn
{
    public delegate void MenuEntryEventHandler(IView view, string command);

    public enum MenuCategories { StandardTools }

    public enum SubMenuCategories { None, AcpTools }

    public class PlugInMenuEntry
    {
        public PlugInMenuEntry(IPlugIn plugIn, string text, MenuCategories category, SubMenuCategories subCategory, MenuEntryEventHandler handler)
        {
            PlugIn = plugIn; Text = text; Category = category; SubCategory = subCategory; Handler = handler;
        }
        public IPlugIn PlugIn { get; private set; }
        public string Text { get; private set; }
        public MenuCategories Category { get; private set; }
        public SubMenuCategories SubCategory { get; private set; }
        public MenuEntryEventHandler Handler { get; private set; }
    }

    public class InvalidHostAppException : Exception
    {
        public InvalidHostAppException() : base("The plug-in does not belong to this application.") { }
    }
}

namespace Brivelin.CyCore.Tools
{
    public class Tool
    {
        public enum ExclusiveMode { None, Hover }

        public Tool(Document document, BFoil foil, string name, ExclusiveMode mode)
        {
            Document = document; Foil = foil; Name = name;
        }

        public Document Document { get; private set; }
        public BFoil Foil { get; private set; }
        public string Name { get; protected set; }
    }

    public interface IFileBasedTool
    {
        void Initialize(string fileName);
    }

    /// <summary>Specialised placing tools by file category; ToolPlaceObject for any other category.</summary>
    public class ToolTypeRegistry
    {
        readonly Dictionary<IFileTypeCategory, Type> types = new Dictionary<IFileTypeCategory, Type>();

        public Type this[IFileTypeCategory category]
        {
            get { Type type; return category != null && types.TryGetValue(category, out type) ? type : typeof(ToolPlaceObject); }
            set { types[category] = value; }
        }
    }

    /// <summary>Places an object on the foil.</summary>
    public class ToolPlaceObject : Tool
    {
        public static readonly ToolTypeRegistry SpecializedToolTypes = new ToolTypeRegistry();

        public ToolPlaceObject(BaseObject item, Document document, BFoil foil, string name, ExclusiveMode mode)
            : base(document, foil, name, mode)
        {
            Object = item;
        }

        public BaseObject Object { get; protected set; }
    }

    /// <summary>Places a light read from a file.</summary>
    public class ToolPlaceLight : ToolPlaceObject, IFileBasedTool
    {
        public ToolPlaceLight(Document document, BFoil foil) : base(null, document, foil, "Light", ExclusiveMode.Hover) { }

        public void Initialize(string fileName)
        {
            Object = new BMeshObject(Document, fileName);
            Name = "Light " + Path.GetFileNameWithoutExtension(fileName);
        }
    }

    public class ToolStack
    {
        readonly List<Tool> tools = new List<Tool>();

        public List<Tool> Tools { get { return tools; } }
        public Tool Current { get { return tools.Count == 0 ? null : tools[tools.Count - 1]; } }

        public event EventHandler Changed;

        public void Push(Tool tool, bool activate)
        {
            tools.Add(tool);
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        public void AbortAllTools()
        {
            tools.Clear();
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    /// <summary>An object showing a mesh loaded from a file; Matrix places it.</summary>
    public class BMeshObject : BaseObject
    {
        public BMeshObject(Document document, string fileName) : this(document, fileName, SceneManager.LoadSceneNode(fileName)) { }

        public BMeshObject(Document document, string fileName, ISceneNode sceneNode) : base(document)
        {
            FileName = fileName;
            SceneNode = sceneNode;
            Matrix = new Matrix4();
        }

        public string FileName { get; private set; }
        public ISceneNode SceneNode { get; private set; }
        public Matrix4 Matrix { get; set; }
        public override string Name { get { return Path.GetFileName(FileName); } }
        public override Vector3 Position { get { return Matrix.Translation; } }
    }
}

namespace Brivelin.CyDocMan
{
    public interface IDocumentManager
    {
        List<Document> Documents { get; }
        event EventHandler ViewsChanged;
        Document OpenDocument(string fileName);
        void ShowDocument(Document document);
        List<string> EmergencySaveAllDocuments();
    }

    /// <summary>Opens files through the document loaders and shows each document in a view.</summary>
    public class DocumentManager : IDocumentManager
    {
        readonly List<Document> documents = new List<Document>();

        public List<Document> Documents { get { return documents; } }
        public event EventHandler ViewsChanged;

        /// <summary>Loads the file with the loader for its extension; null when there is none or it loaded nothing.</summary>
        public Document OpenDocument(string fileName)
        {
            IDocumentLoader loader = IOManager.FindLoader<IDocumentLoader>(CyFileType.AEDocument, fileName);
            if (loader == null)
            {
                MessageBox.Show(Application.MDIWindow, "No loader is registered for " + Path.GetFileName(fileName) + ".", "Open");
                return null;
            }
            Document document = loader.LoadDocument(fileName);
            if (document != null)
                ShowDocument(document);
            return document;
        }

        public void ShowDocument(Document document)
        {
            documents.Add(document);
            DocumentView view = new DocumentView(document) { MdiParent = Application.MDIForm };
            view.FormClosed += delegate { documents.Remove(document); OnViewsChanged(); };
            view.Show();
            OnViewsChanged();
        }

        void OnViewsChanged() { if (ViewsChanged != null) ViewsChanged(this, EventArgs.Empty); }

        /// <summary>Saves every open document beside its file (".saved.txt"); an empty entry for one that couldn't be saved.</summary>
        public List<string> EmergencySaveAllDocuments()
        {
            List<string> paths = new List<string>();
            foreach (Document document in documents)
            {
                try
                {
                    string path = document.FileName + ".saved.txt";
                    document.Save(path);
                    paths.Add(path);
                }
                catch (Exception exception)
                {
                    Logging.Log(document, exception);
                    paths.Add(string.Empty);
                }
            }
            return paths;
        }
    }

    /// <summary>
    /// Stand-in for the renderer: an MDI child listing the document's objects per story (type,
    /// name, position), the active story's tool below. The mouse over an object reports its name
    /// and position to the status bar.
    /// </summary>
    public class DocumentView : Form, IView
    {
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, Name = "listObjects" };
        readonly Label tool = new Label { Dock = DockStyle.Bottom, Height = 20, Name = "labelTool" };

        public DocumentView(Document document)
        {
            Document = document;
            Text = document.Title;
            list.Columns.Add("Story", 80);
            list.Columns.Add("Type", 150);
            list.Columns.Add("Name", 150);
            list.Columns.Add("Position", 200);
            Controls.Add(list);
            Controls.Add(tool);
            list.MouseMove += OnListMouseMove;
            document.Changed += delegate { Fill(); };
            document.ToolStack.Changed += delegate { ShowTool(); };
            Fill();
            ShowTool();
        }

        public Document Document { get; private set; }

        public BFoil ActiveFoil
        {
            get { return Document.DocumentGroup.BaseObjectList.OfType<BFoil>().FirstOrDefault(); }
        }

        public ListView Objects { get { return list; } }

        void Fill()
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (BFoil foil in Document.DocumentGroup.BaseObjectList.OfType<BFoil>())
            {
                foreach (BaseObject item in foil.OfType<BaseObject>().Where(Document.IsShown))
                    list.Items.Add(new ListViewItem(new[] { foil.Name, item.GetType().Name, item.Name, item.Position.ToString() }) { Tag = item });
            }
            list.EndUpdate();
        }

        void ShowTool()
        {
            Tool current = Document.ToolStack.Current;
            tool.Text = current == null ? string.Empty : "Tool: " + current.Name;
        }

        void OnListMouseMove(object sender, MouseEventArgs e)
        {
            ListViewItem item = list.GetItemAt(e.X, e.Y);
            IMDIParent parent = Application.MDIParent;
            if (item == null || parent == null)
                return;
            BaseObject baseObject = (BaseObject)item.Tag;
            Vector3 p = baseObject.Position;
            parent.StatusText = item.SubItems[1].Text + " " + item.SubItems[2].Text;
            parent.StatusCoord = string.Format("{0:0.00}\t{1:0.00}\t{2:0.00}", p.x, p.y, p.z);
        }
    }
}

namespace Brivelin.CyVisu.Public
{
    public interface ISceneNode
    {
        string Name { get; }
        List<FileChunk> NonVisualChunks { get; }
    }

    /// <summary>A mesh: vertices and triangles (three vertex indices each), and the file's other chunks.</summary>
    public class SceneNode : ISceneNode
    {
        public SceneNode(string name)
        {
            Name = name;
            Vertices = new List<Vector3>();
            Triangles = new List<int>();
            NonVisualChunks = new List<FileChunk>();
        }
        public string Name { get; private set; }
        public List<Vector3> Vertices { get; private set; }
        public List<int> Triangles { get; private set; }
        public List<FileChunk> NonVisualChunks { get; private set; }
    }

    public static class SceneManager
    {
        public static void StartupInitialize() { }

        /// <summary>Loads the file with the scene-node loader for its extension; null when there is none.</summary>
        public static ISceneNode LoadSceneNode(string fileName)
        {
            ISceneNodeLoader loader = IOManager.FindLoader<ISceneNodeLoader>(CyFileType.SceneNode, fileName);
            return loader == null ? null : loader.LoadSceneNode(fileName);
        }
    }

    public class DocumentViewer : Panel { }
}

namespace Brivelin.CyVisu.Files
{
    public class FileChunk
    {
        public FileChunk(uint chunkID, byte[] data) { ChunkID = chunkID; Data = data; }
        public uint ChunkID { get; private set; }
        public byte[] Data { get; private set; }
    }

    public static class BrivelinChunkIDs
    {
        public const uint CYG_CHUNK_ID_MESH = 0x100;
        public const uint CYG_CHUNK_ID_INFO = 0x200;
    }

    public enum CygObjectType { Mesh, Gaguered, Disk, MagTools, Spot }

    public class CygFileInfo
    {
        public CygObjectType ObjectType { get; set; }
    }

    /// <summary>
    /// The framework's own object file (.cyg): "CYG1", then chunks of (uint id, int length, data).
    /// The mesh chunk holds int vertex count, the vertices (3 floats), int triangle count and the
    /// triangles (3 ints); the info chunk holds the object type (int).
    /// </summary>
    public static class CygFile
    {
        public static CygFileInfo DecodeInfoChunk(FileChunk chunk)
        {
            if (chunk.ChunkID != BrivelinChunkIDs.CYG_CHUNK_ID_INFO || chunk.Data == null || chunk.Data.Length < 4)
                return null;
            int type = BitConverter.ToInt32(chunk.Data, 0);
            return Enum.IsDefined(typeof(CygObjectType), type) ? new CygFileInfo { ObjectType = (CygObjectType)type } : null;
        }

        public static SceneNode Read(string fileName)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                if (new string(reader.ReadChars(4)) != "CYG1")
                    throw new InvalidDataException(fileName + " is not an object file.");
                SceneNode node = new SceneNode(Path.GetFileNameWithoutExtension(fileName));
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    uint id = reader.ReadUInt32();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    if (id == BrivelinChunkIDs.CYG_CHUNK_ID_MESH)
                        ReadMesh(new BinaryReader(new MemoryStream(data)), node);
                    else
                        node.NonVisualChunks.Add(new FileChunk(id, data));
                }
                return node;
            }
        }

        public static void ReadMesh(BinaryReader reader, SceneNode node)
        {
            int vertices = reader.ReadInt32();
            for (int i = 0; i < vertices; i++)
                node.Vertices.Add(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
            int triangles = reader.ReadInt32();
            for (int i = 0; i < triangles * 3; i++)
                node.Triangles.Add(reader.ReadInt32());
        }
    }

    public class CygSceneNodeLoader : ISceneNodeLoader
    {
        public string Extension { get { return ".cyg"; } }
        public ISceneNode LoadSceneNode(string fileName) { return CygFile.Read(fileName); }
    }
}

namespace Brivelin.CyCatalog
{
    /// <summary>Lists the object files (.cyg, .aco) in the object search paths; ItemActivated names the chosen file.</summary>
    public class Catalog : ListBox
    {
        public event EventHandler<CatalogEventArgs> ItemActivated;

        public void Fill()
        {
            Items.Clear();
            foreach (string folder in Application.Settings.Path.ObjectPaths.Paths.Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder).Where(f => f.EndsWith(".cyg") || f.EndsWith(".aco")))
                    Items.Add(file);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            if (SelectedItem != null && ItemActivated != null)
                ItemActivated(this, new CatalogEventArgs((string)SelectedItem));
        }
    }

    public class CatalogEventArgs : EventArgs
    {
        public CatalogEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; private set; }
    }
}
