/*
 * Tests the SurfaceEditor plug-in's SurfaceElementsProperties and SurfaceProperties. A running
 * main window's defaults dialog edits both and writes defaults files that fresh instances read
 * back. Copy, clone and BinaryFormatter round trips keep the values and give texture transforms of
 * their own. Serialisation stamps version 10 and upgrades version-0 data that carries the old
 * plug-in contours, and ReadDefaults settles on one material. Each test points XDG_CONFIG_HOME at
 * its own temp folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements.Surfaces;
using Brivelin.CyAEC.Materials;
using Brivelin.CyApp;
using Brivelin.CyGUI.Base;
using Brivelin.CyMath;
using Brivelin.CyUtil;
using Brivelin.PlugIns.SurfaceEditor;
using Xunit;
using CyApplication = Brivelin.CyCore.Application;
using OldContour = Brivelin.PlugIns.SurfaceEditor.SurfaceContour;

namespace Brivelin.Tests
{
    /// <summary>The SurfaceEditor's surface properties, their page, defaults and serialisation.</summary>
    public class SurfaceEditorTests : IDisposable
    {
        /// <summary>
        /// Only the name is made here; the folder exists only once something writes defaults into
        /// it.
        /// </summary>
        readonly string config = Path.Combine(Path.GetTempPath(), "surface-defaults-" + Guid.NewGuid().ToString("N"));

        // The defaults files live under ApplicationData, which Mono takes from XDG_CONFIG_HOME.
        public SurfaceEditorTests() { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config); }

        public void Dispose()
        {
            // Setting null removes the variable from this process.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            // A test that wrote no defaults leaves no folder behind.
            if (Directory.Exists(config))
                Directory.Delete(config, true);
        }

        /// <summary>
        /// Yields descendants depth-first, each control before its children; the starting control
        /// itself is not included.
        /// </summary>
        static IEnumerable<Control> All(Control control) { return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))); }

        static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            // Descends into drop-down items as well, so a menu entry at any depth is found.
            return items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? Items(d.DropDownItems) : new ToolStripItem[0]));
        }

        /// <summary>
        /// First throws when no control of that type has the name.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control { return All(form).OfType<T>().First(c => c.Name == name); }

        static void DoubleClick(ListBox list, Type propertiesType)
        {
            // Picks the first entry whose runtime type is exactly propertiesType; a subclass does
            // not match.
            list.SelectedItem = list.Items.Cast<object>().First(item => item.GetType() == propertiesType);
            // OnDoubleClick is protected, so it is invoked by reflection to raise DoubleClick as a
            // user's double-click would.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
        }

        static T RoundTrip<T>(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // BinaryFormatter honours ISerializable and SetType, which Version0Data relies on
                // to pose as SurfaceProperties.
                new BinaryFormatter().Serialize(stream, value);
                stream.Position = 0;
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        [Fact]
        public void DefaultsDialogShowsThePagesOfThePlugInAndWritesTheDefaults()
        {
            using (MDIParent main = Program.Start())
            {
                string elementsTitle = null;
                // Steps of the script: 0 opens the elements properties, 1 fills and confirms them,
                // 2 opens the surface properties, 3 sets the material, 4 closes the list, 5 means
                // done; each idle moment acts once and advances.
                int phase = 0;
                // Acts on the top window when the modal loops run idle: the defaults list, then the
                // properties dialog of each entry.
                EventHandler idle = delegate
                {
                    // The last open form is taken as the one on top, the modal dialog now running.
                    Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().Last();
                    ListBox list = All(top).OfType<ListBox>().FirstOrDefault(l => l.Name == "listDefaults");
                    if (list != null && phase == 0) { phase = 1; DoubleClick(list, typeof(SurfaceElementsProperties)); }
                    else if (top is CyPropertiesDialog && phase == 1)
                    {
                        phase = 2;
                        // The page's Text is recorded as the dialog's title, expected to be
                        // "BaseSurface".
                        elementsTitle = Find<SurfacePropertiesPage>(top, "SurfacePropertiesPage").Text;
                        Find<NumericUpDown>(top, "numWidth").Value = 2.5m;
                        Find<NumericUpDown>(top, "numHeight").Value = 1.2m;
                        Find<NumericUpDown>(top, "numThickness").Value = 0.24m;
                        Find<CheckBox>(top, "chkCreateSubElements").Checked = true;
                        // After OK the list is on top again, and its next idle moment moves to
                        // step 2.
                        Find<Button>(top, "btnOK").PerformClick();
                    }
                    else if (list != null && phase == 2) { phase = 3; DoubleClick(list, typeof(SurfaceProperties)); }
                    else if (top is CyPropertiesDialog && phase == 3)
                    {
                        phase = 4;
                        Find<TextBox>(top, "txtMaterial").Text = "Concrete";
                        Find<Button>(top, "btnOK").PerformClick();
                    }
                    else if (list != null && phase == 4) { phase = 5; top.Close(); }
                };
                // The dialogs are modal, so PerformClick below does not return until the list
                // closes; the handler must be in place before it.
                System.Windows.Forms.Application.Idle += idle;
                try
                {
                    All(main).OfType<ToolStrip>().SelectMany(s => Items(s.Items)).First(i => i.Text == "&Defaults...").PerformClick();
                }
                finally
                {
                    // Unsubscribing in the finally keeps the script off the idle moments of later
                    // tests, even when a step throws.
                    System.Windows.Forms.Application.Idle -= idle;
                    main.Close();
                }

                // Step 5 shows that every step ran, not just that the dialog closed.
                Assert.Equal(5, phase);
                Assert.Equal("BaseSurface", elementsTitle);
                // Read back from the defaults files into fresh properties.
                SurfaceElementsProperties elements = new SurfaceElementsProperties();
                Assert.True(elements.ReadDefaults(null));
                // The decimals 2.5, 1.2 and 0.24 set in the dialog must come back as these
                // doubles.
                Assert.Equal(new[] { 2.5, 1.2, 0.24 }, new[] { elements.Width, elements.Height, elements.Thickness });
                Assert.True(elements.CreateSubElements);
                SurfaceProperties surface = new SurfaceProperties();
                Assert.True(surface.ReadDefaults(null));
                Assert.Equal("Concrete", surface.Materials.Single().Name);
            }
        }

        [Fact]
        public void CopyCloneAndSerialisationKeepDimensionsRabbetFlagAndTextureTransform()
        {
            SurfaceElementsProperties source = new SurfaceElementsProperties { Width = 3, Height = 2, Thickness = 0.3, Rabbet = 0.05, CreateSubElements = true };
            // Rotation and position are set on the first transform so that both show up in each
            // copy.
            source.TextureTransformList[0].RotateZ(0.5);
            source.TextureTransformList[0].MoveTo(new Vector3(1, 2, 0));

            SurfaceElementsProperties copied = new SurfaceElementsProperties();
            source.CopyValuesTo(copied);
            SurfaceElementsProperties loaded = RoundTrip<SurfaceElementsProperties>(source);
            // The same checks apply to a clone, to a CopyValuesTo target and to a serialised copy.
            foreach (SurfaceElementsProperties p in new[] { (SurfaceElementsProperties)source.Clone(), copied, loaded })
            {
                Assert.Equal(new[] { 3, 2, 0.3 }, new[] { p.Width, p.Height, p.Thickness });
                Assert.Equal(0.05, p.Rabbet);
                Assert.True(p.CreateSubElements);
                Transform3D transform = Assert.Single(p.TextureTransformList);
                // Each copy holds its own transform with equal values, not the source's instance.
                Assert.NotSame(source.TextureTransformList[0], transform);
                Assert.Equal(0.5, transform.RotationZ);
                Assert.Equal(2, transform.Position.y);
                // Writing to a copy must leave the source at 3.
                p.Width = 7;
                Assert.Equal(3, source.Width);
            }

            // The list entry is the transform that the properties copy on: a change to it travels.
            loaded.TextureTransformList[0].RotateZ(0.25);
            // Rotations add: 0.5 + 0.25 = 0.75 survives a clone of the loaded copy.
            Assert.Equal(0.75, ((SurfaceElementsProperties)loaded.Clone()).TextureTransformList[0].RotationZ);

            // Another properties class is refused.
            Assert.Throws<BaseArgumentException>(() => source.CopyValuesTo(new SurfaceProperties()));
            // The type check holds in both directions.
            Assert.Throws<BaseArgumentException>(() => new SurfaceProperties().CopyValuesTo(source));
        }

        [Fact]
        public void SurfacePropertiesStampVersion10AndUpgradeTheOldContoursOfVersion0()
        {
            SurfaceProperties current = new SurfaceProperties();
            // The current contour type, not the plug-in's old SurfaceContour aliased as
            // OldContour.
            current.Contours.Add(new Brivelin.CyAEC.Elements.Surfaces.SurfaceContour());
            SurfaceProperties loaded = RoundTrip<SurfaceProperties>(current);
            Assert.Equal(10, loaded.DataVersion);
            Assert.Single(loaded.Contours);
            // A new SurfaceProperties carries one material named "Surface".
            Assert.Equal("Surface", loaded.Materials.Single().Name);

            OldContour old = new OldContour();
            old.Polygon.AddPoint(new Vector2(1, 2));
            // Version0Data serialises itself as a SurfaceProperties without a version entry.
            SurfaceProperties upgraded = RoundTrip<SurfaceProperties>(new Version0Data(new List<OldContour> { old }));
            // Data without a version reads as version 0.
            Assert.Equal(0, upgraded.DataVersion);
            // The old contour's point (1, 2) is carried into the upgraded contour; its y of 2 is
            // checked.
            Assert.Equal(2, Assert.Single(upgraded.Contours).Polygon.Points.Single().y);

            // Old data may have no contours at all.
            Assert.Empty(RoundTrip<SurfaceProperties>(new Version0Data(null)).Contours);
        }

        [Fact]
        public void ReadDefaultsLeavesOneMaterialTheUsersForTheTypeElseTheDatabaseDefault()
        {
            SurfaceProperties saved = new SurfaceProperties();
            saved.Materials.Clear();
            // Saved with an empty material list, so the file offers no material.
            Assert.True(saved.WriteDefaults(null));

            SurfaceProperties read = new SurfaceProperties();
            read.ReadDefaults(null);
            // With nothing saved, reading falls back to the database default "Surface".
            Assert.Equal("Surface", read.Materials.Single().Name);

            // A user material at [type, 0, 0] for this type takes the place of the database
            // default.
            AECManager.UserMaterials[read.UniqueTypeDescription, 0, 0] = new AECMaterial("Brick", null);
            try
            {
                read = new SurfaceProperties();
                read.ReadDefaults(null);
                Assert.Equal("Brick", read.Materials.Single().Name);
            }
            finally
            {
                // Cleared in the finally so other tests see the database default.
                AECManager.UserMaterials[read.UniqueTypeDescription, 0, 0] = null;
            }
        }

        /// <summary>SurfaceProperties as saved before versioning: no version, the old plug-in contours.</summary>
        [Serializable]
        class Version0Data : ISerializable
        {
            /// <summary>
            /// A null list writes no Contours entry at all.
            /// </summary>
            readonly List<OldContour> contours;

            public Version0Data(List<OldContour> contours) { this.contours = contours; }

            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                // SetType makes the formatter build a SurfaceProperties from these entries, not a
                // Version0Data.
                info.SetType(typeof(SurfaceProperties));
                info.AddValue("ElementType", typeof(BaseSurface).AssemblyQualifiedName);
                info.AddValue("Index", 0);
                info.AddValue("ObjectName", "BaseSurface");
                info.AddValue("Materials", new AECMaterialList());
                if (contours != null)
                    info.AddValue("Contours", contours);
            }
        }
    }
}
