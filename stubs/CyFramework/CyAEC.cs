// Stand-in for the CAD framework's building elements (Brivelin.CyAEC*, Brivelin.CyRoof,
// FenviVan.BatiAEC*): properties with materials and defaults, the registry of default properties,
// stories, walls, rooms, ceilings, roofs with their surfaces and creases, dormers, openings, holes,
// stairs, texts and guides as plain objects holding what they are given, with plain geometry.
// Only what the parts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Windows.Forms;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.OpeningConstruction;
using Brivelin.CyAEC.Elements.Roof;
using Brivelin.CyAEC.Elements.Stair;
using Brivelin.CyAEC.Elements.Surfaces;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Materials;
using Brivelin.CyAEC.Model;
using Brivelin.CyCore;
using Brivelin.CyCore.Guides;
using Brivelin.CyCore.Text;
using Brivelin.CyGUI.Base;
using Brivelin.CyGUI.Base.Defaults;
using Brivelin.CyGUI.Drawing;
using Brivelin.CyMath;
using Brivelin.CyMath.Collections;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyMath.Geo3D;
using Brivelin.CyRoof;
using Brivelin.CyVisu.Materials;

namespace Brivelin.CyCore
{
    /// <summary>
    /// Properties of an element type and index. Defaults are kept per type, index and properties
    /// class in a file under the user's application data (Brivelin/Defaults).
    /// </summary>
    [Serializable]
    public class BaseProperties : CyDialogData, ISerializable
    {
        public BaseProperties(Type elementType, int index)
        {
            ElementType = elementType;
            Index = index;
            ObjectName = elementType.Name;
        }

        protected BaseProperties(BaseProperties source) : base(source)
        {
            ElementType = source.ElementType;
            Index = source.Index;
            ObjectName = source.ObjectName;
            DataVersion = source.DataVersion;
        }

        protected BaseProperties(SerializationInfo info, StreamingContext context)
        {
            ElementType = Type.GetType(info.GetString("ElementType"));
            Index = info.GetInt32("Index");
            ObjectName = info.GetString("ObjectName");
            foreach (SerializationEntry entry in info)
                if (entry.Name == "DataVersion")
                    DataVersion = (int)entry.Value;
        }

        public Type ElementType { get; private set; }
        public int Index { get; private set; }
        public string ObjectName { get; set; }
        public int DataVersion { get; set; }
        public string UniqueTypeDescription { get { return ElementType.FullName + "#" + Index; } }
        public override string DialogTitle { get { return ObjectName; } }

        public override void CopyValuesTo(CyDialogData destination)
        {
            ((BaseProperties)destination).ObjectName = ObjectName;
        }

        public override object Clone() { return MemberwiseClone(); }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ElementType", ElementType.AssemblyQualifiedName);
            info.AddValue("Index", Index);
            info.AddValue("ObjectName", ObjectName);
            info.AddValue("DataVersion", DataVersion);
        }

        string DefaultsFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brivelin", "Defaults", UniqueTypeDescription + "." + GetType().Name + ".bin"); }
        }

        /// <summary>Takes the stored defaults of the type, when there are any.</summary>
        public virtual bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            if (!File.Exists(DefaultsFile))
                return false;
            try
            {
                using (FileStream stream = File.OpenRead(DefaultsFile))
                    ((BaseProperties)new BinaryFormatter().Deserialize(stream)).CopyValuesTo(this);
                return true;
            }
            catch (Exception exception)
            {
                CyUtil.Logging.Log(this, exception);
                return false;
            }
        }

        public virtual bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DefaultsFile));
            using (FileStream stream = File.Create(DefaultsFile))
                new BinaryFormatter().Serialize(stream, this);
            return true;
        }
    }

    [Serializable]
    public class BasePropertiesCollList : List<BaseProperties>
    {
        public BaseProperties GetTypedObject(Type type) { return this.FirstOrDefault(p => p.GetType() == type); }

        public BasePropertiesCollList CloneList()
        {
            BasePropertiesCollList list = new BasePropertiesCollList();
            foreach (BaseProperties properties in this)
                list.Add((BaseProperties)properties.Clone());
            return list;
        }
    }

    /// <summary>The registry of default properties by element type and index.</summary>
    public class BasePropsRegistry
    {
        readonly Dictionary<string, BasePropertiesCollList> lists = new Dictionary<string, BasePropertiesCollList>();

        static string Key(Type type, int index) { return type.FullName + "#" + index; }

        public void Register(Type elementType, int index, BaseProperties properties) { FindBasePropertiesList(elementType, index).Add(properties); }

        /// <summary>The registered list of the type and index; an empty list is kept for one not registered.</summary>
        public BasePropertiesCollList FindBasePropertiesList(Type elementType, int index)
        {
            BasePropertiesCollList list;
            if (!lists.TryGetValue(Key(elementType, index), out list))
                lists[Key(elementType, index)] = list = new BasePropertiesCollList();
            return list;
        }

        public BaseProperties FindBaseProperties(Type elementType, int index) { return FindBasePropertiesList(elementType, index).FirstOrDefault(); }
        public BaseProperties FindBaseProperties(Type elementType, int index, Type propertiesType) { return FindBasePropertiesList(elementType, index).GetTypedObject(propertiesType); }

        public IEnumerable<BaseProperties> AllProperties { get { return lists.Values.SelectMany(l => l); } }

        public void RegisterCoreTypes() { }

        /// <summary>The default properties of the core openings, which have no fallback of their own.</summary>
        public void RegisterCoreProperties()
        {
            Register(typeof(BaseWindow), 0, new BaseWindowProperties());
            Register(typeof(BaseWindow), 0, new SillProperties(typeof(BaseWindow)));
            Register(typeof(BaseWindowConstruction), 0, new WindowConstructionProperties());
            Register(typeof(BaseWindowConstruction), 0, new SillProperties(typeof(BaseWindowConstruction)));
            Register(typeof(BaseWindowConstruction), 0, new BaseOpeningProperties(typeof(BaseWindowConstruction)));
            Register(typeof(BaseRoofWindow), 0, new BaseRoofWindowProperties());
            Register(typeof(BaseDoor), 0, new BaseDoorProperties());
        }

        /// <summary>
        /// The defaults dialog: a list of the registered default properties that have dialog pages;
        /// the chosen one opens in the properties dialog, whose OK writes its defaults.
        /// </summary>
        public void ShowDefaultsDialog(IWin32Window owner)
        {
            using (Form chooser = new Form { Text = "Defaults", ClientSize = new Size(320, 240), StartPosition = FormStartPosition.CenterParent })
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill, Name = "listDefaults", FormattingEnabled = true };
                list.Format += (sender, e) => e.Value = ((BaseProperties)e.ListItem).ObjectName + " (" + e.ListItem.GetType().Name + ")";
                foreach (BaseProperties properties in AllProperties.Where(p => p is ICyDialogPageProvider))
                    list.Items.Add(properties);
                list.DoubleClick += delegate
                {
                    BaseProperties properties = list.SelectedItem as BaseProperties;
                    if (properties == null)
                        return;
                    ICyDialogDefaultsProvider provider = properties as ICyDialogDefaultsProvider;
                    if (provider != null)
                        provider.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    else
                        properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    using (CyPropertiesDialog dialog = new CyPropertiesDialog(true))
                        dialog.ShowDialog(chooser, properties);
                };
                chooser.Controls.Add(list);
                chooser.ShowDialog(owner);
            }
        }
    }
}

namespace Brivelin.CyCore.Text
{
    [Serializable]
    public class TextProperties : BaseProperties
    {
        public TextProperties(Type elementType, int index) : base(elementType, index) { TextData = new TextData(); Text = string.Empty; }
        public string Text { get; set; }
        public double Angle { get; set; }
        public TextData TextData { get; private set; }
        [NonSerialized] Font font;
        public Font Font { get { return font; } }
        public void CreateFontObject() { font = new Font(TextData.FamilyName, Math.Max(1f, TextData.Height), TextData.Style); }
    }

    public class ChildTextProperties
    {
        public ChildTextProperties() { AutoPlace = true; }
        public bool AutoPlace { get; set; }
    }

    /// <summary>A text on a foil.</summary>
    public class BText : BaseObject
    {
        public BText(Document document, BaseObject owner, bool autoPlace, Vector3 position, TextProperties properties) : base(document)
        {
            TextProps = properties;
            ChildTextProps = new ChildTextProperties { AutoPlace = autoPlace };
            if (owner != null)
                owner.AddChild(this);
            Transformation.MoveTo(position);
        }

        public TextProperties TextProps { get; private set; }
        public ChildTextProperties ChildTextProps { get; private set; }
        public override string Name { get { return TextProps.Text; } }

        /// <summary>An automatically placed text stands at its owner.</summary>
        public override Vector3 Position { get { return ChildTextProps.AutoPlace && Parent != null ? Parent.Position : Transformation.Position; } }

        public event EventHandler AppliedData;
        public void FireAppliedData(object sender) { if (AppliedData != null) AppliedData(sender ?? this, EventArgs.Empty); }
    }
}

namespace Brivelin.CyCore.Guides
{
    public enum GuideType { ToPoint, Parallel }
    public enum GuideLineType { Solid, Dashed }
    public enum GuideLineExtensionType { Single, Ray }

    [Serializable]
    public class GuideProperties : BaseProperties
    {
        public GuideProperties() : base(typeof(BGuide), 0) { LineProps = new LineProperties(); }
        public GuideType GuideType { get; set; }
        public GuideLineType LineType { get; set; }
        public LineProperties LineProps { get; private set; }
    }

    public class BGuide : BaseObject
    {
        public BGuide(Document document, bool locked, GuideType type, GuideLineExtensionType extension, GuideLineType lineType, GuideProperties properties, Vector3 start, Vector3 end)
            : base(document)
        {
            Props = (GuideProperties)properties.Clone();
            Extension = extension;
            Start = start;
            End = end;
        }
        public GuideProperties Props { get; private set; }
        public GuideLineExtensionType Extension { get; private set; }
        public Vector3 Start { get; private set; }
        public Vector3 End { get; private set; }
        public override string Name { get { return Extension + " to " + End; } }
        public override Vector3 Position { get { return Start; } }
    }
}

namespace Brivelin.CyAEC
{
    public enum AECCategoryType { BaseWindow, BaseRoofWindow, Gaguered, Gag, Magnetic, Light }

    public enum ObjectSearchScope { Story, StoryAndViews }

    /// <summary>The building of a document: its stories and the objects on their foils.</summary>
    public class BEnvironment
    {
        public BEnvironment() { Building = new BBuilding(); }

        public BBuilding Building { get; private set; }

        /// <summary>Objects of the type on the stories of the building; with recursive, child elements too.</summary>
        public BaseObjectCollList GetObjects(ObjectSearchScope scope, BBuilding building, Type type, bool recursive)
        {
            BaseObjectCollList result = new BaseObjectCollList();
            foreach (BStory story in building.Stories)
                foreach (IBaseObject item in recursive ? (IEnumerable<IBaseObject>)story.CurrentFoil : story.CurrentFoil.BaseObjectList)
                    if (type.IsInstanceOfType(item))
                        result.Add(item);
            return result;
        }

        /// <summary>The first object of the type on the foil that covers the point seen from above.</summary>
        public IBaseObject GetObjectAtPos(ObjectSearchScope scope, BFoil foil, Type type, Vector2 position)
        {
            return foil.FirstOrDefault(item => type.IsInstanceOfType(item) && ((BaseObject)item).Contains(position));
        }
    }

    public static class AECManager
    {
        static readonly ConditionalWeakTable<Document, BEnvironment> environments = new ConditionalWeakTable<Document, BEnvironment>();
        static readonly MaterialDatabase materialDatabase = new MaterialDatabase();
        static readonly UserMaterialList userMaterials = new UserMaterialList();

        public static BEnvironment GetEnvironment(Document document) { return environments.GetValue(document, d => new BEnvironment()); }
        public static MaterialDatabase MaterialDatabase { get { return materialDatabase; } }
        public static UserMaterialList UserMaterials { get { return userMaterials; } }
    }
}

namespace Brivelin.CyAEC.Materials
{
    public interface IAECMaterial
    {
        string Name { get; }
        string TextureFile { get; }
    }

    /// <summary>A material by name, with an optional texture file; the visual material is made on demand.</summary>
    [Serializable]
    public class AECMaterial : IAECMaterial
    {
        [NonSerialized] VisuMaterial visuMaterial;

        public AECMaterial(string name, string textureFile) { Name = name; TextureFile = textureFile; }

        public string Name { get; set; }
        public string TextureFile { get; set; }
        public VisuMaterial VisuMaterial { get { return visuMaterial; } }

        public void LoadVisuMaterial() { visuMaterial = new VisuMaterial(TextureFile); }
        public void DisposeVisuMaterial() { visuMaterial = null; }
        public override string ToString() { return Name; }
    }

    [Serializable]
    public class AECMaterialList : List<AECMaterial>
    {
        public AECMaterialList() { }
        public AECMaterialList(IEnumerable<AECMaterial> materials) : base(materials) { }

        public void InstantiateVisuMaterials(bool onlyMissing)
        {
            foreach (AECMaterial material in this)
                if (material != null && (!onlyMissing || material.VisuMaterial == null))
                    material.LoadVisuMaterial();
        }

        public void DisposeVisuMaterials()
        {
            foreach (AECMaterial material in this)
                if (material != null)
                    material.DisposeVisuMaterial();
        }
    }

    /// <summary>The material database: each default material key ("aecMatSurface") names a material ("Surface").</summary>
    public class MaterialDatabase
    {
        public string GetDefaultMaterialName(string key) { return key.StartsWith("aecMat") ? key.Substring(6) : key; }

        public AECMaterial CreateMaterial(string name, bool withTexture, bool instantiate)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            AECMaterial material = new AECMaterial(name, null);
            if (instantiate)
                material.LoadVisuMaterial();
            return material;
        }
    }

    /// <summary>The materials the user chose for an element type, by type, index and material slot.</summary>
    public class UserMaterialList
    {
        readonly Dictionary<string, AECMaterial> materials = new Dictionary<string, AECMaterial>();

        public AECMaterial this[string typeDescription, int index, int slot]
        {
            get { AECMaterial m; return materials.TryGetValue(typeDescription + "/" + index + "/" + slot, out m) ? m : null; }
            set { materials[typeDescription + "/" + index + "/" + slot] = value; }
        }
    }
}

namespace Brivelin.CyVisu.Materials
{
    /// <summary>The visual side of a material, standing in for the renderer's: it names the texture file.</summary>
    public class VisuMaterial
    {
        public VisuMaterial(string textureFile) { TextureFile = textureFile; }
        public string TextureFile { get; private set; }
    }
}

// Imported by the parts without a type of it in use.
namespace Brivelin.CyVisu { internal static class Namespace { } }

namespace Brivelin.CyAEC.Elements
{
    /// <summary>Properties of a building element with its materials (one for each edge or part).</summary>
    [Serializable]
    public class AECProperties : BaseProperties
    {
        protected AECMaterialList materials = new AECMaterialList();
        [NonSerialized] Transform3DList textureTransforms = new Transform3DList();

        public AECProperties(Type elementType, int index) : base(elementType, index) { }

        protected AECProperties(AECProperties source) : base(source) { materials = new AECMaterialList(source.materials); }

        protected AECProperties(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            materials = (AECMaterialList)info.GetValue("Materials", typeof(AECMaterialList));
        }

        public AECMaterialList Materials { get { return materials; } }
        public virtual Transform3DList TextureTransformList { get { return textureTransforms; } }

        public virtual void CreateDefaultMaterials()
        {
            materials.Clear();
            materials.Add(AECManager.MaterialDatabase.CreateMaterial(ElementType.Name, false, false));
        }

        /// <summary>Puts the material on the given edge, filling the list up to it.</summary>
        public void SetMaterial(int edge, AECMaterial material)
        {
            while (materials.Count <= edge)
                materials.Add(null);
            materials[edge] = material;
        }

        public override void CopyValuesTo(CyDialogData destination)
        {
            base.CopyValuesTo(destination);
            AECProperties target = (AECProperties)destination;
            target.materials = new AECMaterialList(materials);
        }

        public override object Clone()
        {
            AECProperties clone = (AECProperties)MemberwiseClone();
            clone.materials = new AECMaterialList(materials);
            return clone;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Materials", materials);
        }
    }

    /// <summary>A building element: its own copy of the properties it is given, and its child elements.</summary>
    public class AECElement : BaseObject
    {
        public AECElement(Document document, BasePropertiesCollList properties) : base(document)
        {
            Properties = properties == null ? new BasePropertiesCollList() : properties.CloneList();
        }

        public BasePropertiesCollList Properties { get; private set; }

        public override string Name { get { return Properties.Count == 0 ? string.Empty : Properties[0].ObjectName; } }

        public void AddChildElement(BaseObject child, bool redraw) { AddChild(child); }

        protected static BasePropertiesCollList ListOf(BaseProperties properties)
        {
            BasePropertiesCollList list = new BasePropertiesCollList();
            list.Add(properties);
            return list;
        }
    }
}

namespace Brivelin.CyAEC.Elements.Layer
{
    [Serializable]
    public class BaseLayoutProperties : AECProperties
    {
        public BaseLayoutProperties(Type elementType, int index, bool user) : base(elementType, index) { }
    }
}

namespace Brivelin.CyAEC.Elements.Surfaces
{
    /// <summary>A contour of a surface: a closed polygon.</summary>
    [Serializable]
    public class SurfaceContour
    {
        public SurfaceContour() { Polygon = new Poly2 { Closed = true }; }
        public Poly2 Polygon { get; set; }
    }

    /// <summary>A free surface element.</summary>
    public class BaseSurface : AECElement
    {
        public BaseSurface(Document document, BasePropertiesCollList properties) : base(document, properties) { }
    }

    /// <summary>Properties of surfaces: the contours and one material, the given one at first.</summary>
    [Serializable]
    public class BaseSurfaceProperties : AECProperties
    {
        public BaseSurfaceProperties(Type elementType, int index, string materialName) : base(elementType, index)
        {
            Contours = new List<SurfaceContour>();
            AECMaterial material = AECManager.MaterialDatabase.CreateMaterial(materialName, false, false);
            if (material != null)
                materials.Add(material);
        }

        protected BaseSurfaceProperties(BaseSurfaceProperties source) : base(source) { Contours = new List<SurfaceContour>(source.Contours); }

        /// <summary>Contours of another type or none, such as data from before versioning, are left to the caller.</summary>
        protected BaseSurfaceProperties(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            foreach (SerializationEntry entry in info)
                if (entry.Name == "Contours")
                    Contours = entry.Value as List<SurfaceContour>;
            Contours = Contours ?? new List<SurfaceContour>();
        }

        public List<SurfaceContour> Contours { get; set; }

        public override void CopyValuesTo(CyDialogData destination)
        {
            base.CopyValuesTo(destination);
            ((BaseSurfaceProperties)destination).Contours = new List<SurfaceContour>(Contours);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Contours", Contours);
        }
    }
}

namespace Brivelin.CyAEC.Model
{
    public class BBuilding
    {
        public BBuilding() { Stories = new List<BStory>(); }
        public List<BStory> Stories { get; private set; }
    }

    [Serializable]
    public class StoryProperties : BaseProperties
    {
        public StoryProperties() : base(typeof(BStory), 0) { }
        public double Level { get; set; }
        public double Height { get; set; }
        public double FloorHeightPreset { get; set; }
    }

    /// <summary>A story of the building: its foil lies at the story's level.</summary>
    public class BStory : BaseObject
    {
        public BStory(Document document, StoryProperties properties) : base(document)
        {
            Props = properties;
            Building = AECManager.GetEnvironment(document).Building;
            Building.Stories.Add(this);
            CurrentFoil = new BFoil(document, properties.ObjectName, properties.Level);
            document.AddFoil(CurrentFoil);
            Roofs = new List<BaseRoofShape>();
        }

        public StoryProperties Props { get; private set; }
        public BBuilding Building { get; private set; }
        public BFoil CurrentFoil { get; private set; }
        public List<BaseRoofShape> Roofs { get; private set; }
        public override string Name { get { return Props.ObjectName; } }

        public void AddRoof(BaseRoofShape roof) { Roofs.Add(roof); }
    }

    [Serializable]
    public class RoomProperties : AECProperties
    {
        public RoomProperties() : base(typeof(BRoom), 0) { }
    }

    [Serializable]
    public class RoomLabelProperties : BaseProperties
    {
        [Flags]
        public enum RoomLabelFlags { Nummer = 1, Name = 2, Funktion = 4, LurmpelWeite = 8, BelegungOben = 16, UmgebungsMedium = 32, LuftAusgang = 64, LuftFeuchte = 128, Temperatur = 256 }

        public RoomLabelProperties() : base(typeof(BRoom), 0) { RoomLabels = RoomLabelFlags.Name; }
        public RoomLabelFlags RoomLabels { get; set; }
    }

    /// <summary>A room: its floor polygon, its label text as child.</summary>
    public class BRoom : AECElement
    {
        public BRoom(Document document, Poly2 polygon, RoomProperties properties) : base(document, ListOf(properties))
        {
            Polygon = polygon;
            LabelProps = new RoomLabelProperties();
            TextProperties text = new TextProperties(typeof(BRoomText), 0);
            new BRoomText(document, this, text);
        }

        public Poly2 Polygon { get; private set; }
        public RoomProperties Props { get { return (RoomProperties)Properties[0]; } }
        public RoomLabelProperties LabelProps { get; private set; }
        public override Vector3 Position { get { return new Vector3(Polygon.GetCentroid(), Foil == null ? 0 : Foil.WorkingPlane.PlanePoint.z); } }
        public override bool Contains(Vector2 point) { return Polygon.IsPointInside(point); }
        public BRoomText FindChildText() { return Children.OfType<BRoomText>().FirstOrDefault(); }
    }

    /// <summary>The label of a room: its name.</summary>
    public class BRoomText : BText
    {
        public BRoomText(Document document, BRoom room, TextProperties properties) : base(document, room, true, new Vector3(), properties) { }
        public override string Name { get { return ((BRoom)Parent).Props.ObjectName; } }
    }
}

namespace Brivelin.CyAEC.Elements.Wall
{
    public enum WallSideType { Side1, Side2 }
    public enum WallLocation { Front, Left, Right, Back }

    [Serializable]
    public class BaseWallProperties : AECProperties
    {
        public BaseWallProperties(Type elementType, int index, bool user) : base(elementType, index) { Thickness = 0.24; Height = 2.5; }
        public double Thickness { get; set; }
        public double Height { get; set; }
    }

    /// <summary>A side of a wall, facing along its normal.</summary>
    public class WallSide
    {
        readonly Vector3 normal;
        public WallSide(Vector3 normal) { this.normal = normal; }
        public Vector3 GetNormal() { return new Vector3(normal); }
    }

    /// <summary>A part of a wall side bounding something: a room when it is inside.</summary>
    public class WallSegment
    {
        public WallSegment(object reference, bool isInside) { Reference = reference; IsInside = isInside; }
        public object Reference { get; private set; }
        public bool IsInside { get; private set; }
    }

    /// <summary>A straight wall from start to end on a story; side 2 lies left of its direction.</summary>
    public class BaseWall : AECElement
    {
        public BaseWall(Document document, Vector3 start, Vector3 end, BaseWallProperties properties) : base(document, ListOf(properties))
        {
            CenterLine = new Line3(start, end);
            Vector3 d = (end - start).Normalized();
            WallSides = new Dictionary<WallSideType, WallSide>();
            WallSides[WallSideType.Side1] = new WallSide(new Vector3(d.y, -d.x, 0));
            WallSides[WallSideType.Side2] = new WallSide(new Vector3(-d.y, d.x, 0));
            Segments = new List<WallSegment>();
        }

        public Line3 CenterLine { get; private set; }
        public Dictionary<WallSideType, WallSide> WallSides { get; private set; }
        public List<WallSegment> Segments { get; private set; }
        public BaseWallProperties WallProps { get { return (BaseWallProperties)Properties[0]; } }
        public override Vector3 Position { get { return CenterLine.p1; } }

        /// <summary>Whether the point lies on the wall: within half the thickness of the centre line, between its ends.</summary>
        public override bool Contains(Vector2 point)
        {
            Vector3 p = new Vector3(point, CenterLine.p1.z), foot = CenterLine.PerpendicularPoint(p);
            Vector3 d = CenterLine.p2 - CenterLine.p1;
            double t = (foot - CenterLine.p1).Dot(d) / Math.Max(d.Dot(d), Util.Epsilon);
            return t >= 0 && t <= 1 && (p - foot).Length <= WallProps.Thickness / 2 + 1e-6;
        }
    }
}

namespace Brivelin.CyAEC.Elements
{
    [Serializable]
    public class CeilingProperties : AECProperties
    {
        public CeilingProperties() : base(typeof(BaseCeiling), 0) { Thickness = 0.2; }
        /// <summary>Height of the ceiling's underside above the story's level.</summary>
        public double Level { get; set; }
        public double Thickness { get; set; }
    }

    public class BaseCeiling : AECElement
    {
        public BaseCeiling(Document document, Poly2 polygon, CeilingProperties properties) : base(document, ListOf(properties)) { Polygon = polygon; }
        public Poly2 Polygon { get; private set; }
        public CeilingProperties CeilingProps { get { return (CeilingProperties)Properties[0]; } }
        public override Vector3 Position { get { return new Vector3(Polygon.GetCentroid(), CeilingProps.Level); } }
        public override bool Contains(Vector2 point) { return Polygon.IsPointInside(point); }
    }
}

namespace Brivelin.CyAEC.Elements.Openings
{
    public enum SillType { None, Custom1 }
    public enum RabbetType { None, Left, Right }
    public enum HoleType { RECT_HOLE, POLY_HOLE }
    public enum OpeningRepresentationType { Simple, Detail }

    public class Sill
    {
        public SillType Type { get; set; }
        public double Angle { get; set; }
        public bool BottomUsesAngle { get; set; }
        public double ExtendDepth { get; set; }
        public double ExtendLeft { get; set; }
        public double ExtendRight { get; set; }
        public double Thickness { get; set; }
        public Sill Clone() { return (Sill)MemberwiseClone(); }
    }

    [Serializable]
    public class SillProperties : AECProperties
    {
        public SillProperties(Type elementType) : base(elementType, 0) { Inside = new Sill(); Outside = new Sill(); }
        public Sill Inside { get; private set; }
        public Sill Outside { get; private set; }

        public override object Clone()
        {
            SillProperties clone = (SillProperties)base.Clone();
            clone.Inside = Inside.Clone();
            clone.Outside = Outside.Clone();
            return clone;
        }
    }

    [Serializable]
    public class BaseOpeningProperties : AECProperties
    {
        public BaseOpeningProperties(Type elementType) : base(elementType, 0) { }
        public RabbetType RabbetType { get; set; }
        public double RabbetDepth { get; set; }
        public double RabbetLeft { get; set; }
        public double RabbetRight { get; set; }
        public double RabbetTop { get; set; }
        public double RabbetBottom { get; set; }
    }

    [Serializable]
    public class BaseWindowProperties : AECProperties
    {
        public BaseWindowProperties() : base(typeof(BaseWindow), 0) { Width = 1; Height = 1.25; ParapetHeight = 0.9; }
        protected BaseWindowProperties(Type elementType) : base(elementType, 0) { }
        public double Width { get; set; }
        public double Height { get; set; }
        public double ParapetHeight { get; set; }
        public string ObjectFile { get; set; }
    }

    [Serializable]
    public class BaseRoofWindowProperties : BaseWindowProperties
    {
        public BaseRoofWindowProperties() : base(typeof(BaseRoofWindow)) { Width = 0.78; Height = 1.18; }
    }

    [Serializable]
    public class BaseDoorProperties : BaseWindowProperties
    {
        public BaseDoorProperties() : base(typeof(BaseDoor)) { Width = 0.885; Height = 2.01; }
    }

    public class WindowRepresentationProperties
    {
        public WindowRepresentationProperties() { ShowSillText = true; }
        public bool ShowSillText { get; set; }
        public OpeningRepresentationType RepresentationType { get; set; }
    }

    /// <summary>An opening in a host element, placed by its transformation and facing along its normal.</summary>
    public class BaseOpening : AECElement
    {
        public BaseOpening(Document document, BaseObject host, Transform3D transform, Vector3 normal, BasePropertiesCollList properties) : base(document, properties)
        {
            Normal = normal;
            Transformation.RotateZ(transform.RotationZ);
            Transformation.MoveTo(transform.Position);
            WindowRepresentationProps = new WindowRepresentationProperties();
        }

        public Vector3 Normal { get; private set; }
        public WindowRepresentationProperties WindowRepresentationProps { get; private set; }

        /// <summary>The rotation about Z that turns the Y axis into the normal.</summary>
        public static double GetNormalRotationZ(Vector3 normal) { return Math.Atan2(normal.y, normal.x) - Math.PI / 2; }
    }

    /// <summary>An opening whose look comes from an object file.</summary>
    public class BaseOpeningObject : BaseOpening
    {
        public BaseOpeningObject(Document document, BaseObject host, Transform3D transform, Vector3 normal, BasePropertiesCollList properties) : base(document, host, transform, normal, properties) { }
        public BaseWindowProperties WindowProps { get { return (BaseWindowProperties)Properties.FirstOrDefault(p => p is BaseWindowProperties); } }
        public override string Name { get { return string.Format("{0} {1:0.00}x{2:0.00}", Path.GetFileNameWithoutExtension(WindowProps.ObjectFile ?? string.Empty), WindowProps.Width, WindowProps.Height); } }
    }

    public class BaseWindow : BaseOpeningObject
    {
        public BaseWindow(Document document, BaseWall wall, Transform3D transform, Vector3 normal, BasePropertiesCollList properties, bool user) : base(document, wall, transform, normal, properties) { }
    }

    public class BaseDoor : BaseOpeningObject
    {
        public BaseDoor(Document document, BaseWall wall, Transform3D transform, Vector3 normal, BasePropertiesCollList properties, bool user) : base(document, wall, transform, normal, properties) { }
    }

    public class BaseRoofWindow : BaseOpeningObject
    {
        public BaseRoofWindow(Document document, BaseRoofShape roof, Transform3D transform, Vector3 normal, BasePropertiesCollList properties, bool user) : base(document, roof, transform, normal, properties) { }
    }

    /// <summary>An opening built from a window construction.</summary>
    public class BaseOpeningConstruction : BaseOpening
    {
        public BaseOpeningConstruction(Document document, BaseObject host, Transform3D transform, Vector3 normal, BasePropertiesCollList properties) : base(document, host, transform, normal, properties) { }
    }

    public class BaseWindowConstruction : BaseOpeningConstruction
    {
        public BaseWindowConstruction(Document document, BaseWall wall, Transform3D transform, Vector3 normal, BasePropertiesCollList properties, bool user) : base(document, wall, transform, normal, properties) { }
        WindowConstructionProperties Props { get { return (WindowConstructionProperties)Properties.GetTypedObject(typeof(WindowConstructionProperties)); } }
        public override string Name { get { return string.Format("{0} casement(s) {1:0.00}x{2:0.00}", Props.Construction.Casements.Count, Props.Width, Props.Height); } }
    }

    /// <summary>The contour of a hole: polygons around an origin.</summary>
    public class BaseOpeningElementContour
    {
        public BaseOpeningElementContour() { Origin = new Vector2(); Polygons = new List<Poly2>(); }
        public Vector2 Origin { get; private set; }
        public List<Poly2> Polygons { get; private set; }
        public void AddPoly(Poly2 polygon) { Polygons.Add(polygon); }
    }

    [Serializable]
    public class BaseHoleProperties : AECProperties
    {
        public BaseHoleProperties(HoleType type) : base(typeof(BaseHole), 1) { HoleType = type; }
        public HoleType HoleType { get; private set; }
    }

    /// <summary>A hole through a ceiling; ThroughFloorAbove once it is also cut into the floor of the story above.</summary>
    public class BaseHole : BaseOpening
    {
        public BaseHole(Document document, BaseCeiling ceiling, BaseOpeningElementContour contour, Transform3D transform, Vector3 normal, BasePropertiesCollList properties, HoleType type, bool user)
            : base(document, ceiling, transform, normal, properties)
        {
            Contour = contour;
        }
        public BaseOpeningElementContour Contour { get; private set; }
        public bool ThroughFloorAbove { get; private set; }
        public override string Name { get { return string.Format("hole of {0} points", Contour.Polygons.Sum(p => p.Points.Count)); } }
        public void AddOpeningToFloorAbove() { ThroughFloorAbove = true; }
    }

    /// <summary>The text under a window giving its sill height.</summary>
    public class BSillText : BText
    {
        public BSillText(Document document, BaseOpening opening, BaseObject unused, TextProperties properties) : base(document, opening, true, new Vector3(), properties) { }

        public override string Name
        {
            get
            {
                BaseWindowProperties window = ((BaseOpening)Parent).Properties.OfType<BaseWindowProperties>().FirstOrDefault();
                WindowConstructionProperties construction = ((BaseOpening)Parent).Properties.OfType<WindowConstructionProperties>().FirstOrDefault();
                return string.Format("BRH {0:0.00}", window != null ? window.ParapetHeight : construction.ParapetHeight);
            }
        }
    }
}

namespace Brivelin.CyAEC.Elements.OpeningConstruction
{
    public enum ArchType { Regular }

    public class Profile
    {
        public double Depth { get; set; }
        public double Width { get; set; }
    }

    public class Frame
    {
        public Frame() { Profile = new Profile { Depth = 0.07, Width = 0.07 }; }
        public Profile Profile { get; private set; }
    }

    public class Raster
    {
        public Raster() { FieldsX = new List<double>(); FieldsY = new List<double>(); }
        public List<double> FieldsX { get; private set; }
        public List<double> FieldsY { get; private set; }
    }

    public class Casement
    {
        public Casement(Construction construction) { Construction = construction; Profile = new Profile(); CreateFrame = true; }
        public Construction Construction { get; private set; }
        public Profile Profile { get; private set; }
        public double DepthOffset { get; set; }
        public double Overlap { get; set; }
        public bool CreateFrame { get; set; }
    }

    public class CasementRectangle : Casement
    {
        public CasementRectangle(Construction construction) : base(construction) { }
    }

    public class CasementArch : Casement
    {
        public CasementArch(Construction construction, ArchType type) : base(construction) { }
        public double ArchRiseTop { get; set; }
        public double ArchRiseBottom { get; set; }
    }

    /// <summary>A window construction: a frame, a raster of fields and the casements in them.</summary>
    public class Construction
    {
        public Construction() { Frame = new Frame(); Raster = new Raster(); Casements = new List<Casement>(); }
        public Frame Frame { get; private set; }
        public Raster Raster { get; private set; }
        public List<Casement> Casements { get; private set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public List<string> ElementNames { get; private set; }

        public void Clear(bool keepFrame)
        {
            Casements.Clear();
            Raster.FieldsX.Clear();
            Raster.FieldsY.Clear();
        }

        /// <summary>Names the casements in order: "Casement 1", "Casement 2" ...</summary>
        public void ValidateElementNames() { ElementNames = Casements.Select((c, i) => "Casement " + (i + 1)).ToList(); }

        public void CopyValuesFrom(Construction source)
        {
            Width = source.Width; Height = source.Height;
            Casements.Clear(); Casements.AddRange(source.Casements);
            Raster.FieldsX.Clear(); Raster.FieldsX.AddRange(source.Raster.FieldsX);
            Raster.FieldsY.Clear(); Raster.FieldsY.AddRange(source.Raster.FieldsY);
        }
    }

    /// <summary>Loads a window construction from a file.</summary>
    public interface IConstructionLoader
    {
        Construction Load(string fileName);
    }

    [Serializable]
    public class WindowConstructionProperties : AECProperties
    {
        public WindowConstructionProperties() : base(typeof(BaseWindowConstruction), 0) { Construction = new Construction(); }
        public double Width { get; set; }
        public double Height { get; set; }
        public double ParapetHeight { get; set; }
        public Construction Construction { get; private set; }

        public override object Clone()
        {
            WindowConstructionProperties clone = (WindowConstructionProperties)base.Clone();
            clone.Construction = new Construction();
            clone.Construction.CopyValuesFrom(Construction);
            return clone;
        }
    }
}
