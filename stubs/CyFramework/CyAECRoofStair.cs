// Stand-in for the CAD framework's roofs, dormers and stairs (Brivelin.CyAEC.Elements.Roof,
// Brivelin.CyAEC.Elements.Stair*, Brivelin.CyRoof, FenviVan.BatiAEC*). A roof over a contour is
// built plainly as a hip roof to one apex above the contour's centroid: one surface and one
// section for each edge, one crease for each corner. Only what the parts call.
using System;
using System.Collections.Generic;
using System.Linq;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Model;
using Brivelin.CyCore;
using Brivelin.CyCore.Text;
using Brivelin.CyMath;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyMath.Geo3D;
using Brivelin.CyRoof;
using FenviVan.BatiAEC.Elements.Roof;

namespace Brivelin.CyAEC.Elements.Roof
{
    [Serializable]
    public class RoofShapeProperties : AECProperties
    {
        public RoofShapeProperties() : base(typeof(BaseRoofShape), 0) { Height = 3; EdgeSlopes = new List<double>(); }
        public double Height { get; set; }
        public double Overhang { get; set; }
        /// <summary>The slope of each contour edge in degrees.</summary>
        public List<double> EdgeSlopes { get; private set; }

        public override object Clone()
        {
            RoofShapeProperties clone = (RoofShapeProperties)base.Clone();
            clone.EdgeSlopes = new List<double>(EdgeSlopes);
            return clone;
        }
    }

    /// <summary>The part of a roof rising from one contour edge, its reference edge.</summary>
    public class RoofSection
    {
        public RoofSection(BaseRoofShape roof, Line3 referenceEdge) { Roof = roof; ReferenceEdge = referenceEdge; }
        public BaseRoofShape Roof { get; private set; }
        public Line3 ReferenceEdge { get; private set; }
    }

    public class BaseRoof : AECElement
    {
        public BaseRoof(Document document, BasePropertiesCollList properties) : base(document, properties) { }
    }

    public class AECRoofSurface : AECElement
    {
        public AECRoofSurface(Document document, RoofSection section, Poly3 polygon) : base(document, null)
        {
            ParentRoofSectionData = section;
            Polygon = polygon;
        }
        public RoofSection ParentRoofSectionData { get; private set; }
        public Poly3 Polygon { get; private set; }
        public override string Name { get { return "roof surface"; } }
        public override Vector3 Position { get { return Polygon.Points[0]; } }
    }

    public class BaseRoofSurface : AECRoofSurface
    {
        public BaseRoofSurface(Document document, RoofSection section, Poly3 polygon) : base(document, section, polygon) { }
        public Poly3 RoofSurface { get { return Polygon; } }
    }

    public class RoofCreaseData
    {
        public object CreaseReference { get; set; }
    }

    public class RoofCreaseProperties
    {
        public RoofCreaseProperties() { Data = new RoofCreaseData(); }
        public RoofCreaseData Data { get; private set; }
    }

    public class BaseRoofCrease : AECElement
    {
        public BaseRoofCrease(Document document, BaseRoofShape roof, CyRoofCrease crease) : base(document, null)
        {
            ParentRoofShape = roof;
            CreaseProperties = new RoofCreaseProperties();
            CreaseProperties.Data.CreaseReference = crease;
        }
        public BaseRoofShape ParentRoofShape { get; private set; }
        public RoofCreaseProperties CreaseProperties { get; private set; }
        public override string Name { get { return "roof crease"; } }
        public override Vector3 Position { get { return ((CyRoofCrease)CreaseProperties.Data.CreaseReference).Line.p1; } }
    }

    /// <summary>A roof over a contour on a story, with its surfaces, sections and creases as children.</summary>
    public class BaseRoofShape : BaseRoof
    {
        public BaseRoofShape(Document document, BStory story, Poly3 contour, RoofShapeProperties properties, bool user) : base(document, ListOf(properties))
        {
            Story = story;
            Contour = contour;
            Sections = new List<RoofSection>();
        }

        public BStory Story { get; private set; }
        public Poly3 Contour { get; private set; }
        public List<RoofSection> Sections { get; private set; }
        public RoofShapeProperties RoofProps { get { return (RoofShapeProperties)Properties[0]; } }
        public override Vector3 Position { get { return Contour.Points[0]; } }
        public override string Name { get { return string.Format("roof, height {0:0.00}", RoofProps.Height); } }

        Vector3 Apex
        {
            get { return new Vector3(Contour.ToPoly2().GetCentroid(), Contour.Points[0].z + RoofProps.Height); }
        }

        /// <summary>Builds one section and surface for each contour edge and one crease for each corner.</summary>
        public void RebuildSurfaces(bool redraw)
        {
            Children.RemoveAll(c => c is AECRoofSurface || c is BaseRoofCrease);
            Sections.Clear();
            Vector3 apex = Apex;
            List<Vector3> p = Contour.Points;
            List<Poly3> polygons = new List<Poly3>();
            for (int i = 0; i < p.Count; i++)
            {
                RoofSection section = new RoofSection(this, new Line3(p[i], p[(i + 1) % p.Count]));
                Poly3 polygon = new Poly3();
                polygon.Points.AddRange(new[] { new Vector3(p[i]), new Vector3(p[(i + 1) % p.Count]), new Vector3(apex) });
                Sections.Add(section);
                polygons.Add(polygon);
                AddChild(new BaseRoofSurface(Document, section, polygon));
            }
            for (int i = 0; i < p.Count; i++)
            {
                CyRoofCrease crease = new CyRoofCrease(new Line3(p[i], apex));
                crease.Surfaces.Add(polygons[(i + p.Count - 1) % p.Count]);
                crease.Surfaces.Add(polygons[i]);
                AddChild(new BaseRoofCrease(Document, this, crease));
            }
        }

        /// <summary>Stand-in: the solid geometry is the renderer's.</summary>
        public void ConstructSolidGeometryEx(bool surfaces, bool redraw) { }

        /// <summary>The surface that the ray meets first, and where.</summary>
        public static AECRoofSurface PickRoofSurface(List<AECRoofSurface> surfaces, Ray ray, ref Vector3 hit)
        {
            AECRoofSurface best = null;
            double bestDistance = double.MaxValue;
            foreach (AECRoofSurface surface in surfaces)
            {
                Vector3 point = surface.Polygon.GetPolygonPlane().Intersect(ray);
                if (point == null || !surface.Polygon.IsPointInside(point, true, true))
                    continue;
                double distance = (point - ray.Origin).Length;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = surface;
                    hit = point;
                }
            }
            return best;
        }
    }
}

namespace Brivelin.CyRoof
{
    /// <summary>A crease of a roof: its line and the surfaces meeting there.</summary>
    public class CyRoofCrease
    {
        public CyRoofCrease(Line3 line) { Line = line; Surfaces = new List<Poly3>(); }
        public Line3 Line { get; private set; }
        public List<Poly3> Surfaces { get; private set; }
    }
}

namespace FenviVan.BatiAEC
{
    public enum eAECEventArgsDescription { Independent, Dependent }

    public class AECEventArgs : EventArgs
    {
        public AECEventArgs(object data, eAECEventArgsDescription description) { Data = data; Description = description; }
        public object Data { get; private set; }
        public eAECEventArgsDescription Description { get; private set; }
    }

    public static class AECEvents
    {
        public static event EventHandler<AECEventArgs> InsertBaseObject;
        public static void FireOnInsertBaseObject(object item, AECEventArgs args) { if (InsertBaseObject != null) InsertBaseObject(item, args); }
    }
}

namespace FenviVan.BatiAEC.Elements.Roof
{
    using Brivelin.CyAEC.Elements.Roof;

    public enum eDormerTypes { Flat, Shed, Gable, Pentagon, Trapezoid, Triangle, Segmental }

    [Serializable]
    public class DormerShapeProperties : AECProperties
    {
        public DormerShapeProperties(eDormerTypes type) : base(typeof(BaseDormerShape), (int)type) { DormerType = type; Width = 1.5; }
        public eDormerTypes DormerType { get; private set; }
        public bool IsCursoring { get; set; }
        [NonSerialized] RoofSection parentSection;
        public RoofSection ParentSection { get { return parentSection; } set { parentSection = value; } }
        /// <summary>The position on the section: along and across its reference edge from its start.</summary>
        public Vector2 LocalPosition { get; set; }
        public double Width { get; set; }
    }

    public class BaseDormer : AECElement
    {
        public BaseDormer(Document document, BasePropertiesCollList properties) : base(document, properties) { }
    }

    /// <summary>A dormer on a roof section; it stands at its local position on the section.</summary>
    public class BaseDormerShape : BaseDormer
    {
        Vector3 position = new Vector3();

        public BaseDormerShape(Document document, RoofSection section, bool user, BasePropertiesCollList properties) : base(document, properties) { Section = section; }

        public RoofSection Section { get; private set; }
        public DormerShapeProperties DormerProps { get { return (DormerShapeProperties)Properties.GetTypedObject(typeof(DormerShapeProperties)); } }
        public override Vector3 Position { get { return position; } }
        public override string Name { get { return string.Format("{0} dormer, width {1:0.00}", DormerProps.DormerType, DormerProps.Width); } }

        /// <summary>Places the dormer: the local position turned back from the section's reference edge.</summary>
        public void CreateShapeStructure()
        {
            Line3 edge = Section.ReferenceEdge;
            Vector3 d = edge.p2 - edge.p1;
            double angle = -Math.Atan2(d.y, d.x);
            Vector2 local = DormerProps.LocalPosition;
            position = new Vector3(edge.p1.x + local.x * Math.Cos(angle) - local.y * Math.Sin(angle), edge.p1.y + local.x * Math.Sin(angle) + local.y * Math.Cos(angle), edge.p1.z);
        }

        public AECElement GetSectionElement(RoofSection section)
        {
            return section.Roof.Children.OfType<AECRoofSurface>().FirstOrDefault(s => s.ParentRoofSectionData == section);
        }

        public void InsertIntoRoof(AECElement surface) { surface.AddChild(this); }
    }
}

namespace Brivelin.CyAEC.Elements.Stair
{
    public enum eStairType { ByRiserAndTreadCount, ByHeightAndGoing, WithLanding, MultipleLandings }
    public enum eStairSide { Left, Straight, Right }
    public enum eReplacementViewType { Crossing, Rectangular, LeftDiagonal, RightDiagonal }

    public class Handrail
    {
        public bool CreateHandrail { get; set; }
    }

    [Serializable]
    public class BaseStairProperties : AECProperties
    {
        public BaseStairProperties(Type elementType, int index) : base(elementType, index)
        {
            InputPolygon = new Poly3();
            HandrailLeft = new Handrail();
            HandrailRight = new Handrail();
            StairWidth = 1;
            LevelEnd = 2.75;
        }

        public eStairType StairType { get; set; }
        public eStairSide InputMode { get; set; }
        public Poly3 InputPolygon { get; set; }
        public double MinDistanceToNextLanding { get; set; }
        public double StairLength { get; set; }
        public int StairSteps { get; set; }
        public double Going { get; set; }
        public double StepHeight { get; set; }
        public double StairWidth { get; set; }
        public bool LevelChangeable { get; set; }
        public double LevelStart { get; set; }
        public double LevelEnd { get; set; }
        public double StairHeight { get { return LevelEnd - LevelStart; } }
        public eReplacementViewType ReplacementViewType { get; set; }
        public Handrail HandrailLeft { get; private set; }
        public Handrail HandrailRight { get; private set; }

        public override object Clone()
        {
            BaseStairProperties clone = (BaseStairProperties)base.Clone();
            clone.HandrailLeft = new Handrail { CreateHandrail = HandrailLeft.CreateHandrail };
            clone.HandrailRight = new Handrail { CreateHandrail = HandrailRight.CreateHandrail };
            return clone;
        }
    }

    /// <summary>A stair on a story, following its input polygon.</summary>
    public class BaseStair : AECElement
    {
        public BaseStair(Document document, BStory story, BaseStairProperties properties) : base(document, ListOf(properties)) { Story = story; }
        public BStory Story { get; private set; }
        public BaseStairProperties StairProps { get { return (BaseStairProperties)Properties[0]; } }
        public bool ApertureInserted { get; private set; }
        public override Vector3 Position { get { return StairProps.InputPolygon.Points.FirstOrDefault() ?? new Vector3(); } }
        public override string Name { get { return string.Format("{0}, width {1:0.00}", StairProps.StairType, StairProps.StairWidth); } }

        /// <summary>Marks the aperture that the stair cuts into the ceiling above it.</summary>
        public void CreateAndInsertAperture() { ApertureInserted = true; }
    }

    /// <summary>The text of a stair: its steps, rise and going.</summary>
    public class BStairText : BText
    {
        public BStairText(Document document, BaseStair stair, BaseObject unused, TextProperties properties) : base(document, stair, true, new Vector3(), properties) { }

        public override string Name
        {
            get
            {
                BaseStairProperties p = ((BaseStair)Parent).StairProps;
                return string.Format("{0} St. {1:0.000}/{2:0.000}", p.StairSteps, p.StepHeight, p.Going);
            }
        }
    }
}

namespace Brivelin.CyAEC.Elements.Stair.StairMath
{
    public class WalkingLine
    {
        public WalkingLine(double length) { Lenght = length; }
        public double Lenght { get; private set; }
    }

    /// <summary>The walking line of a stair and the rise-to-run rule (two rises and one going make 0.63 m).</summary>
    public class StaircaseBase
    {
        const double StepLength = 0.63, PreferredRise = 0.175;
        readonly BaseStairProperties properties;

        public StaircaseBase(BaseStairProperties properties) { this.properties = properties; }

        public WalkingLine CurveWalkingLine { get; private set; }

        /// <summary>The walking line along the input polygon; false without two points.</summary>
        public bool CreateCurves(bool walkingLine, bool outlines)
        {
            List<Vector3> p = properties.InputPolygon.Points;
            if (p.Count < 2)
                return false;
            double length = 0;
            for (int i = 1; i < p.Count; i++)
                length += (p[i] - p[i - 1]).Length;
            CurveWalkingLine = new WalkingLine(length);
            return true;
        }

        public static bool ComputeOptimumRiseToRunRatio(double height, double length, ref int steps, ref double rise, ref double going)
        {
            if (height <= 0 || length <= 0)
                return false;
            steps = Math.Max(1, (int)Math.Round(height / PreferredRise));
            rise = height / steps;
            going = Math.Min(StepLength - 2 * rise, steps > 1 ? length / (steps - 1) : length);
            return true;
        }
    }
}
