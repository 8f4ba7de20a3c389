using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using Brivelin.CyCore.Text;
using Brivelin.CyCore.Tools;
using Brivelin.CyMath;
using Brivelin.CyVisu.Public;
using Brivelin.PlugIns.AcpLoader;
using FenviVan.BatiAEC.Elements.Roof;
using Xunit;
using Application = Brivelin.CyCore.Application;

namespace Brivelin.Tests
{
    public class AcpLoaderTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "acp-" + Guid.NewGuid().ToString("N"));
        readonly MDIParent window;

        public AcpLoaderTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "objects"));
            Directory.CreateDirectory(Path.Combine(folder, "textures"));
            File.WriteAllBytes(Path.Combine(folder, "objects", "stuhl.aco"), AcpProject.ObjectFile(null));
            File.WriteAllBytes(Path.Combine(folder, "textures", "putz.bmp"), new byte[] { 1 });
            File.WriteAllBytes(Path.Combine(folder, "textures", "ziegel.bmp"), new byte[] { 1 });
            window = Program.Start();
        }

        public void Dispose()
        {
            window.Close();
            window.Dispose();
            Directory.Delete(folder, true);
        }

        string Write(string name, byte[] data)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        static IEnumerable<BaseObject> ObjectsOf(Document document, string story)
        {
            return document.DocumentGroup.BaseObjectList.OfType<BFoil>().Single(f => f.Name == story).OfType<BaseObject>();
        }

        [Fact]
        public void OpenImportsProjectIntoNewDocument()
        {
            Application.Settings.Path.TexturePaths.AddPath(Path.Combine(folder, "textures"));
            Application.Settings.Path.ObjectPaths.AddPath(Path.Combine(folder, "objects"));
            string file = Write("haus.acp", AcpProject.Sample());
            List<string> warnings = new List<string>();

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
            Assert.True(eg.OfType<BaseHole>().Single().ThroughFloorAbove);
            BaseWindow opening = eg.OfType<BaseWindow>().Single();
            Assert.Equal(new Vector3(3, 0, 1.63).ToString(), opening.Position.ToString());
            Assert.Equal("BRH 1.00", opening.Children.OfType<BSillText>().Single().Name);
            Assert.Equal(2, eg.OfType<BaseWindowConstruction>().Count());
            Assert.Single(eg.OfType<BaseDoor>());
            Assert.Equal("16 St. 0.172/0.133", eg.OfType<BaseStair>().Single().Children.OfType<BStairText>().Single().Name);
            Assert.Equal("Erdgeschoss", eg.OfType<BText>().First(t => t.Parent == null).Name);
            Assert.Single(eg.OfType<BGuide>());
            Assert.Equal(new Vector3(3, 3, 0).ToString(), eg.OfType<BMeshObject>().Single().Position.ToString());
            Assert.Equal(3.0, og.OfType<BaseRoofShape>().Single().RoofProps.Height);
            Assert.Equal(eDormerTypes.Gable, og.OfType<BaseDormerShape>().Single().DormerProps.DormerType);
            Assert.Single(og.OfType<BaseRoofWindow>());
            Assert.Equal(new Vector3(3, 3, 2.75).ToString(), og.OfType<BMeshObject>().Single().Position.ToString());

            // Post-processing put the library materials on the elements: wall 1 has putz on both sides.
            BaseWall wall = eg.OfType<BaseWall>().First();
            Assert.Equal(new[] { "putz", "putz" }, ((AECProperties)wall.Properties[0]).Materials.Select(m => m.Name));
            Assert.Equal(4, warnings.Count);
            Assert.Equal(document, Application.DocManager.Documents.Single());
        }
    }
}
