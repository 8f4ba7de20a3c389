/*
 * Runs the project import end to end through the main window. Each test writes a sample file built
 * by AcpProject into a fresh temp folder and opens it with window.OpenFile. Ui.Answer answers
 * every dialog the import shows, recording what the dialog displays and returning OK or Cancel.
 * The constructor creates the folder, one object file and two textures, then starts the program.
 * Dispose closes the window, deletes the folder and runs the registry cleanups queued by
 * SetProductKey. The last tests check plug-in registration and licence results, object-file
 * loading, and ProjectImporter's chunk reader called directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AcpImport;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.Roof;
using Brivelin.CyAEC.Elements.Stair;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Model;
using Brivelin.CyApp;
using Brivelin.CyCore;
using Brivelin.CyCore.Guides;
using Brivelin.CyCore.PlugIn;
using Brivelin.CyCore.Text;
using Brivelin.CyCore.Tools;
using Brivelin.CyMath;
using Brivelin.CyVisu.Public;
using Brivelin.PlugIns.AcpLoader;
using FenviVan.BatiAEC.Elements.Roof;
using Microsoft.Win32;
using Xunit;
using Application = Brivelin.CyCore.Application;

namespace Brivelin.Tests
{
    public class AcpLoaderTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each test instance, so test runs never share files; Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "acp-" + Guid.NewGuid().ToString("N"));
        readonly MDIParent window;
        /// <summary>
        /// Filled by SetProductKey and run by Dispose after the folder is deleted.
        /// </summary>
        readonly List<Action> cleanups = new List<Action>();

        public AcpLoaderTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "objects"));
            Directory.CreateDirectory(Path.Combine(folder, "textures"));
            // stuhl.aco is the object named by the sample's library and object records; it is
            // written with no info chunk.
            File.WriteAllBytes(Path.Combine(folder, "objects", "stuhl.aco"), AcpProject.ObjectFile(null));
            // The texture files hold one byte each; the tests depend only on their names and
            // folders.
            File.WriteAllBytes(Path.Combine(folder, "textures", "putz.bmp"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(folder, "textures", "ziegel.bmp"), new byte[] { 1 });
            // Started after the files exist, so every test gets a running main window to open
            // files in.
            window = Program.Start();
        }

        public void Dispose()
        {
            // The window is closed and disposed before the folder is removed.
            window.Close();
            window.Dispose();
            Directory.Delete(folder, true);
            foreach (Action cleanup in cleanups)
                cleanup();
        }

        string Write(string name, byte[] data)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Single throws when no foil, or more than one, has the story name, which fails the test.
        /// </summary>
        static IEnumerable<BaseObject> ObjectsOf(Document document, string story)
        {
            return document.DocumentGroup.BaseObjectList.OfType<BFoil>().Single(f => f.Name == story).OfType<BaseObject>();
        }

        [Fact]
        public void OpenImportsProjectIntoNewDocument()
        {
            // Both search paths point into the temp folder, so the library's textures and
            // stuhl.aco can be found there.
            Application.Settings.Path.TexturePaths.AddPath(Path.Combine(folder, "textures"));
            Application.Settings.Path.ObjectPaths.AddPath(Path.Combine(folder, "objects"));
            string file = Write("haus.acp", AcpProject.Sample());
            List<string> warnings = new List<string>();

            // Every dialog is answered OK; only the warnings dialog's list is copied.
            Document document = Ui.Answer(() => window.OpenFile(file), dialog =>
            {
                if (dialog is WarningsDialog)
                    warnings.AddRange(Ui.Find<ListBox>(dialog, "lbWarnings").Items.Cast<string>());
                return DialogResult.OK;
            });

            Assert.Equal(new[] { "EG", "OG" }, document.DocumentGroup.BaseObjectList.OfType<BFoil>().Select(f => f.Name));
            List<BaseObject> eg = ObjectsOf(document, "EG").ToList(), og = ObjectsOf(document, "OG").ToList();
            Assert.Equal(4, eg.OfType<BaseWall>().Count());
            Assert.Equal("Wohnen", eg.OfType<BRoom>().Single().FindChildText().Name);
            Assert.Single(eg.OfType<BaseCeiling>());
            // The hole record becomes a hole that also cuts through the floor above.
            Assert.True(eg.OfType<BaseHole>().Single().ThroughFloorAbove);
            BaseWindow opening = eg.OfType<BaseWindow>().Single();
            // The window record in the sample places it at x 3, y 0 on EG; the height is whatever
            // the import computes.
            Assert.Equal(new Vector3(3, 0, 1.63).ToString(), opening.Position.ToString());
            Assert.Equal("BRH 1.00", opening.Children.OfType<BSillText>().Single().Name);
            Assert.Equal(2, eg.OfType<BaseWindowConstruction>().Count());
            Assert.Single(eg.OfType<BaseDoor>());
            Assert.Equal("16 St. 0.172/0.133", eg.OfType<BaseStair>().Single().Children.OfType<BStairText>().Single().Name);
            // Parent == null picks the free text record, not the text children that rooms, stairs
            // and openings carry.
            Assert.Equal("Erdgeschoss", eg.OfType<BText>().First(t => t.Parent == null).Name);
            Assert.Single(eg.OfType<BGuide>());
            // The object record at (3, 3) on EG keeps height 0; on OG it is raised to 2.75, OG's
            // level in the story record.
            Assert.Equal(new Vector3(3, 3, 0).ToString(), eg.OfType<BMeshObject>().Single().Position.ToString());
            Assert.Equal(3.0, og.OfType<BaseRoofShape>().Single().RoofProps.Height);
            Assert.Equal(eDormerTypes.Gable, og.OfType<BaseDormerShape>().Single().DormerProps.DormerType);
            Assert.Single(og.OfType<BaseRoofWindow>());
            Assert.Equal(new Vector3(3, 3, 2.75).ToString(), og.OfType<BMeshObject>().Single().Position.ToString());

            // Post-processing put the library materials on the elements: wall 1 has putz on both sides.
            BaseWall wall = eg.OfType<BaseWall>().First();
            // Wall 1's material list (1, 1) refers twice to library entry 1, "Texturen\putz.bmp",
            // which shows up as "putz".
            Assert.Equal(new[] { "putz", "putz" }, ((AECProperties)wall.Properties[0]).Materials.Select(m => m.Name));
            // One warning for each unsupported record in the sample: stair type 12, dormer type 7,
            // opening type 9 and the type 10 window construction.
            Assert.Equal(4, warnings.Count);
            // A successful import adds exactly one document.
            Assert.Equal(document, Application.DocManager.Documents.Single());
        }

        [Fact]
        public void ImportDialogShowsProjectAndLeavesUncheckedStoryOut()
        {
            string file = Write("haus.acp", AcpProject.Sample());
            string name = null;
            int[] preview = null;
            string[] stories = null;

            Document document = Ui.Answer(() => window.OpenFile(file), dialog =>
            {
                if (dialog is AcpImportDialog)
                {
                    // The project name label and the file path label are joined, giving "haus"
                    // plus the path.
                    name = Ui.Find<Label>(dialog, "lblNameValue").Text + " " + Ui.Find<Label>(dialog, "lblFilePath").Text;
                    // Pixel (1, 1) of each preview; PreviewOf fills the first 16 x 16 PNG blue and
                    // the second red.
                    preview = new[] { ((System.Drawing.Bitmap)Ui.Find<PictureBox>(dialog, "pic2DPreview").Image).GetPixel(1, 1).ToArgb(),
                        ((System.Drawing.Bitmap)Ui.Find<PictureBox>(dialog, "pic3DPreview").Image).GetPixel(1, 1).ToArgb() };
                    // The first node is the project; its children are the stories.
                    TreeNodeCollection tree = Ui.Find<App.Tree.ProjectInfoTree>(dialog, "acpInfoTree").Nodes[0].Nodes;
                    stories = tree.Cast<TreeNode>().Select(n => n.Text).ToArray();
                    // Unchecking EG before OK leaves that story out of the import.
                    tree[0].Checked = false;
                }
                return DialogResult.OK;
            });

            Assert.Equal("haus " + file, name);
            Assert.Equal(new[] { System.Drawing.Color.Blue.ToArgb(), System.Drawing.Color.Red.ToArgb() }, preview);
            // Each story node shows its name and level in metres with two decimals, e.g. OG at
            // 2.75.
            Assert.Equal(new[] { "EG (0.00 m)", "OG (2.75 m)" }, stories);
            Assert.Equal(new[] { "OG" }, document.DocumentGroup.BaseObjectList.OfType<BFoil>().Select(f => f.Name));
            // The wall window was on EG, so it is dropped with that story rather than moved to OG.
            Assert.Empty(ObjectsOf(document, "OG").OfType<BaseWindow>());
        }

        [Fact]
        public void CancelOrAFileThatIsNoProjectImportsNothing()
        {
            string file = Write("haus.acp", AcpProject.Sample());
            string message = null;

            // Cancel on the first dialog makes OpenFile return no document.
            Assert.Null(Ui.Answer(() => window.OpenFile(file), dialog => DialogResult.Cancel));
            // 200 'x' bytes fail the header check, so OpenFile shows one message dialog and
            // returns null; its caption is recorded.
            Assert.Null(Ui.Answer(() => window.OpenFile(Write("text.acp", Encoding.ASCII.GetBytes(new string('x', 200)))), dialog =>
            {
                message = dialog.Text;
                return DialogResult.OK;
            }));

            Assert.Equal("Import ArCon project", message);
            // Neither attempt left a document open.
            Assert.Empty(Application.DocManager.Documents);
        }

        /// <summary>Sets a value of another product's key for the search; the key is removed by Dispose.</summary>
        void SetProductKey(string product, string name, string value)
        {
            // The product subkeys are created under one shared parent key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\mb Software AG\" + product))
                key.SetValue(name, value);
            // The cleanup deletes that whole parent tree; passing false means a second queued
            // cleanup doesn't throw once the tree is gone.
            cleanups.Add(() => Registry.CurrentUser.DeleteSubKeyTree(@"Software\mb Software AG", false));
        }

        [Fact]
        public void SearchPathsAddTheTextureFoldersFoundAndRedrawTheList()
        {
            Application.Settings.Path.ObjectPaths.AddPath(Path.Combine(folder, "objects"));
            // putz.bmp moves to mb\Texturen, beside the mb\Programm folder that the first key
            // names; Programm itself is never created.
            Directory.CreateDirectory(Path.Combine(folder, "mb", "Texturen"));
            File.Move(Path.Combine(folder, "textures", "putz.bmp"), Path.Combine(folder, "mb", "Texturen", "putz.bmp"));
            SetProductKey("DBEdit", "Path", Path.Combine(folder, "mb", "Programm"));
            // The second key names the textures folder directly; ziegel.bmp is still there.
            SetProductKey("O2C Player", "TexturePath", Path.Combine(folder, "textures"));
            string file = Write("haus.acp", AcpProject.Sample());
            string[] before = null, confirmed = null, after = null;

            Document document = Ui.Answer(() => window.OpenFile(file), dialog =>
            {
                if (dialog is ReplaceTexturesDialog)
                {
                    ListBox list = Ui.Find<ListBox>(dialog, "lbTextures");
                    before = list.Items.Cast<object>().Select(list.GetItemText).ToArray();
                    // After the search button's click, the list is read again and the dialog
                    // closes with OK.
                    return Ui.ClickThen(dialog, "btnSearchPaths", () => after = list.Items.Cast<object>().Select(list.GetItemText).ToArray(), DialogResult.OK);
                }
                if (dialog is ConfirmPathsDialog)
                    confirmed = Ui.Find<CheckedListBox>(dialog, "pathListBox").CheckedItems.Cast<string>().ToArray();
                return DialogResult.OK;
            });

            // Before the search, both library textures are listed under their library names with
            // the "  (missing)" suffix.
            Assert.Equal(new[] { "Texturen\\putz.bmp  (missing)", "ziegel.bmp  (missing)" }, before);
            // The folder derived from the program path comes first, then the one named directly;
            // both are checked.
            Assert.Equal(new[] { Path.Combine(folder, "mb", "Texturen"), Path.Combine(folder, "textures") }, confirmed);
            // The confirmed folders become the texture search paths, in the same order.
            Assert.Equal(confirmed, Application.Settings.Path.TexturePaths.Paths);
            // The redrawn list drops the suffix because both files are now found.
            Assert.Equal(new[] { "Texturen\\putz.bmp", "ziegel.bmp" }, after);
            Assert.NotNull(document);
        }

        [Fact]
        public void MissingObjectsAreSearchedAndAnythingButOkAbortsTheImport()
        {
            Application.Settings.Path.TexturePaths.AddPath(Path.Combine(folder, "textures"));
            // This test names the objects folder directly through the key, and no object search
            // path is set.
            SetProductKey("O2C Player", "ObjectPath", Path.Combine(folder, "objects"));
            // Only the program folder's own segment is swapped, not the "Programme" above it.
            Directory.CreateDirectory(Path.Combine(folder, "Programme", "Objekte"));
            // The search must replace only Programm, the last segment, giving Programme\Objekte,
            // which exists.
            SetProductKey("DBEdit", "Path", Path.Combine(folder, "Programme", "Programm"));
            string file = Write("haus.acp", AcpProject.Sample());
            string[] before = null, after = null;
            int dialogs = 0;

            Document document = Ui.Answer(() => window.OpenFile(file), dialog =>
            {
                dialogs++;
                if (!(dialog is ReplaceObjectsDialog))
                    return DialogResult.OK;
                ListBox list = Ui.Find<ListBox>(dialog, "lbObjects");
                before = list.Items.Cast<object>().Select(list.GetItemText).ToArray();
                // The search runs, then Cancel is returned, which aborts the import.
                return Ui.ClickThen(dialog, "btnSearchPaths", () => after = list.Items.Cast<object>().Select(list.GetItemText).ToArray(), DialogResult.Cancel);
            });

            Assert.Equal(new[] { "stuhl.aco  (missing)" }, before);
            Assert.Equal(new[] { "stuhl.aco" }, after);
            // The paths found by the search stay in the settings even though the import was
            // aborted.
            Assert.Equal(new[] { Path.Combine(folder, "Programme", "Objekte"), Path.Combine(folder, "objects") }, Application.Settings.Path.ObjectPaths.Paths);
            // Counts every dialog shown before the abort, not only the object dialog.
            Assert.Equal(3, dialogs);
            Assert.Null(document);
            Assert.Empty(Application.DocManager.Documents);
        }

        [Fact]
        public void PlugInRegistersLoadersHelpEntryAndTrialFacts()
        {
            AcpLoader plugIn = Application.PlugIns.OfType<AcpLoader>().Single();
            Assert.IsType<AcpDocumentLoader>(IOManager.FindLoaderByExtension("haus.acp"));
            Assert.IsType<AcoSceneNodeLoader>(IOManager.FindLoaderByExtension("stuhl.ACO"));
            // The plug-in's menu entry is the only toolbar tool whose Tag is a PlugInMenuEntry.
            PlugInMenuEntry help = (PlugInMenuEntry)ToolWithTag(window).Tag;
            Assert.Equal(plugIn.Name, help.Text);
            Assert.True(File.Exists(window.GetHelpFilePath("AcpLoader.html")));
            // Calls the entry's handler with no sender; it must run without throwing.
            help.Handler(null, help.Text);

            Assert.Equal("ACP import", plugIn.Name);
            Assert.Contains(".acp", plugIn.Description);
            Assert.Equal(typeof(AcpLoader).Assembly.GetName().Version.ToString(), plugIn.Version);
            // Compared with DaysUsed instead of a fixed number, so the check holds on any day of
            // the trial.
            Assert.Equal(5 - SevLockApi.DaysUsed(), plugIn.TrialDaysLeft);
            Assert.False(plugIn.TrialExpired);
            // A licence file that doesn't exist gives 9, not InvalidKey.
            Assert.Equal(9, plugIn.ReadLicenseFile(Path.Combine(folder, "none.lic")));
            // An existing file with a key that can't be read gives InvalidKey.
            Assert.Equal(SevLockApi.InvalidKey, plugIn.ReadLicenseFile(Write("key.lic", new byte[] { 1 })));

            Application.PlugIns.Clear();
            Application.PlugIns.Add(new AcpLoader());
            // Initialised against a host other than the main window, the plug-in is rejected,
            // removed from the list and an error is logged.
            Application.InitializePlugIns(window, new OtherHost());
            Assert.Empty(Application.PlugIns);
            Assert.Contains("does not belong", Application.PlugInErrors.Last());
        }

        static Infragistics.Win.UltraWinToolbars.ToolBase ToolWithTag(MDIParent mdiParent)
        {
            // Reads the private field MainToolbarsManager by reflection; renaming that field
            // breaks this helper.
            Infragistics.Win.UltraWinToolbars.UltraToolbarsManager manager = (Infragistics.Win.UltraWinToolbars.UltraToolbarsManager)typeof(MDIParent)
                .GetField("MainToolbarsManager", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(mdiParent);
            return manager.Tools.Single(t => t.Tag is PlugInMenuEntry);
        }

        /// <summary>
        /// A host that offers no help path and ignores menu entries.
        /// </summary>
        class OtherHost : Brivelin.CyPlugIn.IPlugInHost
        {
            public string GetHelpFilePath(string helpFile) { return null; }
            public void MenuAddEntry(PlugInMenuEntry entry) { }
        }

        [Fact]
        public void ObjectFileLoadsAsSceneNode()
        {
            // ObjectFile(4) holds the one-triangle mesh and an info chunk with object type 4.
            SceneNode node = (SceneNode)SceneManager.LoadSceneNode(Write("lampe.aco", AcpProject.ObjectFile(4)));

            Assert.Equal(3, node.Vertices.Count);
            Assert.Equal(new[] { 0, 1, 2 }, node.Triangles);
            // The only non-visual chunk is the info chunk, and type 4 decodes as Spot.
            Assert.Equal(Brivelin.CyVisu.Files.CygObjectType.Spot, Brivelin.CyVisu.Files.CygFile.DecodeInfoChunk(node.NonVisualChunks.Single()).ObjectType);
            // 300 zero bytes are not an object file, so no node is loaded.
            Assert.Null(SceneManager.LoadSceneNode(Write("kein.aco", new byte[300])));
        }
    }

    public class ChunkReaderTests
    {
        /// <summary>
        /// Asserts the result of ReadChunks and returns the importer for further checks.
        /// </summary>
        static ProjectImporter Read(byte[] data, bool expected)
        {
            ProjectImporter importer = new ProjectImporter(new Vector3());
            Assert.Equal(expected, importer.ReadChunks(new MemoryStream(data)));
            return importer;
        }

        [Fact]
        public void HeaderContainersTruncationAndCyclesDecideWhatIsRead()
        {
            // A data chunk 0x10 and a container that holds the Walls chunk and chunk 0x20.
            byte[] file = new AcpProject().Add(0x10, new byte[] { 1, 2 })
                .AddContainer(AcpProject.Container, Tuple.Create(AcpProject.Walls, new byte[] { 3 }), Tuple.Create(0x20u, new byte[] { 4 })).ToArray();

            ProjectImporter importer = Read(file, true);
            // A chunk inside a container can be found by its id like a top-level one.
            Assert.Equal(new byte[] { 4 }, importer.GetBlock(0x20).ChunkData);
            Assert.Null(importer.GetBlock(0x30));
            // A container holds no data of its own, and neither does its copy.
            RecordBlock copy = (RecordBlock)importer.GetBlock(AcpProject.Container).Clone();
            Assert.Equal(AcpProject.Container, copy.ChunkId);
            Assert.Null(copy.ChunkData);

            byte[] other = (byte[])file.Clone();
            // Changing one byte of the header name makes the file unreadable.
            other[3] = (byte)'X';
            Read(other, false);
            // The 100-byte header is followed by two 16-byte chunk headers. 116 bytes cut off the
            // second header, and 128 bytes cut it in the middle.
            Read(file.Take(116).ToArray(), false);
            Read(file.Take(128).ToArray(), false);

            // The container's child points back at the container's own data.
            byte[] cycle = new Rec().Chars("ArCon - Projekt", 16).Zeros(12).Int(1).Zeros(68)
                .Bytes(AcpProject.Header(AcpProject.Container, 116, 20)).Int(1).Bytes(AcpProject.Header(AcpProject.Container, 116, 20)).ToArray();
            Read(cycle, false);
        }

        [Fact]
        public void RecordWithABadSizeIsFoundByTheSearch()
        {
            AcpImportData data = new AcpImportData("p.acp");
            Document document = new Document("p.acp");
            byte[] window = AcpProject.Opening(3, AcpProject.Door(0, 5, 0)).ToArray();
            // Count 2 followed by two stray bytes, so the door records begin 2 bytes later than
            // the record sizes suggest; both must still be found.
            byte[] records = new Rec().Int(0).Int(0).Int(2).Bytes(new byte[] { 7, 7 }).Bytes(window).Bytes(window).ToArray();
            ProjectImporter importer = Read(new AcpProject().Add(AcpProject.Story, AcpProject.RecordsOf(AcpProject.StoryRecord("EG", 0, 2.5f, 0)))
                .Add(AcpProject.Walls, AcpProject.RecordsOf(AcpProject.Wall(0, 1, 0, 0, 10, 0))).Add(AcpProject.Openings, records).ToArray(), true);
            // The import context is set by hand and loading begins before the application is
            // initialised, the setup CreateDocumentObjects needs here.
            importer.context = data;
            data.BeginLoad(importer);
            Application.Initialize();
            Application.RegisterCoreBaseProperties();

            Assert.True(typeof(AcpImportData).GetMethod("CreateDocumentObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null);
            // The private CreateDocumentObjects is called with the new document and null as its
            // second argument.
            typeof(AcpImportData).GetMethod("CreateDocumentObjects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(data, new object[] { document, null });

            Assert.Equal(2, document.DocumentGroup.BaseObjectList.OfType<BFoil>().Single().OfType<BaseDoor>().Count());
        }
    }
}
