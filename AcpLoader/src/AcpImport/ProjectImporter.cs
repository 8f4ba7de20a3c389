using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Collections.Generic;

using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;
using Brivelin.CyMath;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyMath.Geo3D;
using Brivelin.CyMath.Geo1D;
using Brivelin.CyCore;
using Brivelin.CyCore.Collections;
using Brivelin.CyGUI;
using Brivelin.CyGUI.Base;
using Brivelin.CyGUI.Drawing;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Layer;
using Brivelin.CyAEC.Elements.Roof;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Elements.Stair;
using Brivelin.CyAEC.Elements.Stair.StairMath;
using Brivelin.CyAEC.Model;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.OpeningConstruction;
using Brivelin.CyCore.Guides;
using Brivelin.CyCore.Text;
using Brivelin.CyRoof;
using FenviVan.BatiAEC.Elements.Roof;

using Brivelin.PlugIns.AcpLoader;
using ab;
namespace AcpImport
{
    partial class ProjectImporter : AcpChunkFile
    {
        const string AcoExtension = ".aco";
        const string CygExtension = ".cyg";
        const string LibraryFolder = "*\\cadvilla\\";
        internal CyProgressDialog ProgressDialog;
        internal AcpImportData context;
        readonly int[] ObjectRecordSizes = new int[] { 0xD5, 0xD9 };
        readonly int[] ElementRecordSizes = new int[] { 0x60, 0x7C, 0x98, 0xA0 };
        readonly int[] StairRecordSizes = new int[] { 0xA1, 0xAD };
        const double MinWindowHeight = 0.25;
        const int MaxRecordSize = 0x10000;
        internal bool ImportRoofs(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(RoofChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.BaseStream.Position += 4;
                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory story = context.GetStory(reader.ReadInt32());
                    if (story == null || story.CurrentFoil == null)
                    {
                        reader.BaseStream.Position = start + size;
                        continue;
                    }

                    reader.ReadInt32();
                    reader.ReadInt32();
                    int pointCount = reader.ReadInt32();
                    int roofDataLength = reader.ReadInt32();
                    ReadBool(reader);
                    int preferredMaterialsFlag = reader.ReadInt32();
                    reader.ReadInt32();
                    int preferredMaterialsValue = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.BaseStream.Position = start + size;

                    List<int> materials = ReadIntList(reader);
                    List<int> preferredMaterials = null;
                    if (preferredMaterialsFlag > 0 && preferredMaterialsValue > 0)
                        preferredMaterials = ReadIntList(reader);

                    Poly2 outline = new Poly2();
                    outline.Closed = true;
                    int pointIndex;
                    for (pointIndex = 0; pointIndex < pointCount; pointIndex++)
                        outline.AddPoint(ReadVector2(reader));

                    RoofShapeProperties properties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseRoofShape), 0) as RoofShapeProperties;
                    if (properties == null)
                    {
                        properties = new RoofShapeProperties();
                        properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    }
                    properties.Materials.InstantiateVisuMaterials(true);

                    Poly3 contour = new Poly3(outline, story.CurrentFoil.WorkingPlane.PlanePoint.z);
                    contour.Translate(Offset);

                    BaseRoofShape roof = new BaseRoofShape(document, story, contour, properties, false);
                    long roofDataStart = reader.BaseStream.Position;
                    RoofData roofData = ReadRoofData(reader);
                    reader.BaseStream.Position = roofDataStart + roofDataLength;
                    ApplyRoofData(roof, contour, roofData);
                    AddRoofTags(roof, preferredMaterials ?? materials);
                    roof.RebuildSurfaces(true);
                    FenviVan.BatiAEC.AECEvents.FireOnInsertBaseObject(roof, new FenviVan.BatiAEC.AECEventArgs(null, FenviVan.BatiAEC.eAECEventArgsDescription.Dependent));
                    roof.ConstructSolidGeometryEx(true, true);
                    story.AddRoof(roof);
                    document.Insert(roof, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportDormers(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(DormerChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    int recordLength = reader.ReadInt32();
                    if (start + recordLength > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory story = context.GetStory(reader.ReadInt32());
                    if (story == null || story.CurrentFoil == null)
                    {
                        reader.BaseStream.Position = start + recordLength;
                        continue;
                    }

                    int typeCode = reader.ReadInt32();
                    reader.ReadInt32();
                    int pointCount = reader.ReadInt32();
                    List<Vector2> points = new List<Vector2>(Math.Max(0, Math.Min(pointCount, 12)));
                    int pointIndex;
                    for (pointIndex = 0; pointIndex < 12; pointIndex++)
                    {
                        if (pointIndex < pointCount)
                        {
                            Vector2 point = ReadVector2(reader);
                            point.Translate(new Vector2(Offset));
                            points.Add(point);
                        }
                        else
                            SkipEightBytes(reader);
                    }
                    reader.ReadSingle(); reader.ReadSingle();
                    SkipBytes(reader, 4);
                    int materialsLength = reader.ReadInt32();
                    int materialsFlag = reader.ReadInt32();
                    int materialsValue = reader.ReadInt32();
                    reader.ReadInt32(); reader.ReadInt32(); reader.ReadInt32();
                    if (size > 160)
                        reader.ReadInt32();

                    reader.BaseStream.Position = start + size;
                    SkipBytes(reader, materialsLength);
                    List<int> materials = null;
                    if (materialsFlag > 0 && materialsValue > 0)
                        materials = ReadIntList(reader);

                    reader.BaseStream.Position = start + recordLength;

                    eDormerTypes dormerType;
                    if (typeCode == 0) dormerType = eDormerTypes.Flat;
                    else if (typeCode == 1) dormerType = eDormerTypes.Shed;
                    else if (typeCode == 2) dormerType = eDormerTypes.Gable;
                    else if (typeCode == 3) dormerType = eDormerTypes.Pentagon;
                    else if (typeCode == 4) dormerType = eDormerTypes.Trapezoid;
                    else if (typeCode == 5) dormerType = eDormerTypes.Triangle;
                    else if (typeCode == 6) dormerType = eDormerTypes.Segmental;
                    else
                    {
                        context.AddWarningUnique(ResourceHelper.GetString("strDormerType7NotSupported"), true);
                        continue;
                    }

                    BasePropertiesCollList propertiesList = new BasePropertiesCollList();

                    DormerShapeProperties dormerProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)dormerType, typeof(DormerShapeProperties)) as DormerShapeProperties;
                    if (dormerProperties == null)
                    {
                        dormerProperties = new DormerShapeProperties(dormerType);
                        dormerProperties.ReadDefaults(new CyDialogDefaultsEventArgs(dormerProperties, false));
                    }
                    if (dormerProperties.Materials.Count == 0)
                        dormerProperties.CreateDefaultMaterials();
                    dormerProperties.Materials.InstantiateVisuMaterials(true);
                    propertiesList.Add(dormerProperties);

                    Array wallLocations = Enum.GetValues(typeof(WallLocation));
                    foreach (object wallLocation in wallLocations)
                    {
                        BaseWallProperties wallProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)wallLocation, typeof(BaseWallProperties)) as BaseWallProperties;
                        if (wallProperties == null)
                        {
                            wallProperties = new BaseWallProperties(typeof(BaseDormer), (int)wallLocation, false);
                            wallProperties.ReadDefaults(new CyDialogDefaultsEventArgs(wallProperties, false));
                        }
                        if (wallProperties.Materials.Count == 0)
                            wallProperties.CreateDefaultMaterials();
                        wallProperties.Materials.InstantiateVisuMaterials(true);
                        propertiesList.Add(wallProperties);

                        BaseLayoutProperties layoutProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)wallLocation, typeof(BaseLayoutProperties)) as BaseLayoutProperties;
                        if (layoutProperties == null)
                        {
                            layoutProperties = new BaseLayoutProperties(typeof(BaseDormer), (int)wallLocation, false);
                            layoutProperties.ReadDefaults(new CyDialogDefaultsEventArgs(layoutProperties, false));
                        }
                        if (layoutProperties.Materials.Count == 0)
                            layoutProperties.CreateDefaultMaterials();
                        layoutProperties.Materials.InstantiateVisuMaterials(true);
                        propertiesList.Add(layoutProperties);
                    }

                    List<AECRoofSurface> roofSurfaces = new List<AECRoofSurface>();

                    RoofSection roofSection = null;
                    Type dormerShapeType = typeof(BaseDormerShape);
                    foreach (IBaseObject item in story.CurrentFoil)
                    {
                        BaseObject baseObject = item as BaseObject;
                        BaseRoofSurface roofSurface = baseObject as BaseRoofSurface;
                        if (roofSurface != null)
                        {
                            object parent = roofSurface.FindParent(dormerShapeType);
                            if (parent == null && roofSurface.RoofSurface != null)
                                roofSurfaces.Add(roofSurface);
                        }
                    }

                    Ray ray = new Ray(new Vector3(points[0], 1000), Vector3.negativeUnitZ);
                    Vector3 pickedPoint = new Vector3();
                    AECRoofSurface pickedSurface = BaseRoofShape.PickRoofSurface(roofSurfaces, ray, ref pickedPoint);
                    if (pickedSurface != null)
                        roofSection = pickedSurface.ParentRoofSectionData;
                    if (roofSection != null)
                    {
                        Line3 referenceEdge = roofSection.ReferenceEdge;
                        Vector3 edgeDirection = referenceEdge.p2 - referenceEdge.p1;
                        Matrix34 edgeTransform = Matrix34.Translation(-referenceEdge.p1.x, -referenceEdge.p1.y, -referenceEdge.p1.z) *
                              Matrix34.RotationZ(Util.Atan2(edgeDirection.y, edgeDirection.x));
                        Vector2 localPosition = edgeTransform.MultPointUV(points[0].x, points[0].y, 0);

                        dormerProperties.IsCursoring = false;
                        dormerProperties.ParentSection = roofSection;
                        dormerProperties.LocalPosition = localPosition;
                        dormerProperties.Width = points[0].GetDistanceTo(points[1]);

                        BaseDormerShape dormer = new BaseDormerShape(document, roofSection, false, propertiesList);
                        dormer.CreateShapeStructure();
                        AECElement sectionElement = dormer.GetSectionElement(roofSection);
                        if (sectionElement != null)
                        {
                            dormer.InsertIntoRoof(sectionElement);
                            document.Insert(dormer, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                        }
                        AddDormerTags(dormer, materials);
                    }
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportStairs(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(StairChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;

                    int size = reader.ReadInt32();
                    if (!IsValidRecordSize(size, StairRecordSizes))
                        size = SeekValidRecordSize(reader, StairRecordSizes, SeekLimit);
                    if (size < 0 || size > MaxRecordSize)
                        break;

                    reader.ReadInt32();

                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BStory story = context.GetStory(reader.ReadInt32());
                    if (story == null || story.CurrentFoil == null)
                    {
                        reader.BaseStream.Position = start + size;
                        continue;
                    }

                    reader.ReadInt32();
                    int trailingLength = reader.ReadInt32();
                    ReadBool(reader);
                    int stairType = reader.ReadInt32();
                    Vector2 pointA = ReadVector2(reader);
                    Vector2 pointB = ReadVector2(reader);
                    Vector2 pointC = ReadVector2(reader);
                    reader.BaseStream.Position += 5;
                    int extraLength = reader.ReadInt32();
                    if (stairType < 0 || stairType == 12 || stairType == 13 || stairType > 15)
                    {
                        if (stairType == 12)
                            context.AddWarning(ResourceHelper.GetString("strStairType12NotSupported"));
                        else if (stairType == 13)
                            context.AddWarning(ResourceHelper.GetString("strStairType13NotSupported"));
                        else
                            context.AddWarning(ResourceHelper.GetString("strStairTypeUnknownNotSupported"));
                        reader.BaseStream.Position = start + size + trailingLength + extraLength;
                        continue;
                    }

                    double textAngle;
                    TextData textData = ReadTextDataWithAngle(reader, out textAngle);
                    Vector2 textPosition = ReadVector2(reader);
                    bool textAutoPlace = ReadBool(reader);
                    ReadBool(reader);
                    ReadBool(reader);
                    if (size >= 153)
                        reader.ReadInt32();
                    if (size >= 161)
                    {
                        ReadBool(reader);
                        reader.ReadInt32();
                    }
                    reader.BaseStream.Position = start + size;
                    List<int> materials = ReadIntList(reader);

                    BaseStairProperties defaultProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseStair), 0) as BaseStairProperties;
                    if (defaultProperties == null)
                    {
                        defaultProperties = new BaseStairProperties(typeof(BaseStair), 0);
                        defaultProperties.ReadDefaults(new CyDialogDefaultsEventArgs(defaultProperties, false));
                    }
                    defaultProperties.Materials.InstantiateVisuMaterials(true);

                    BaseStairProperties stairProperties = defaultProperties.Clone() as BaseStairProperties;
                    this.SetStairInput(stairProperties, stairType, pointA, pointB, pointC, story.CurrentFoil.WorkingPlane.PlanePoint.z);
                    ReadStairProperties(stairProperties, stairType, reader);

                    if (stairProperties.StairType == eStairType.ByRiserAndTreadCount || stairProperties.StairType == eStairType.ByHeightAndGoing)
                    {
                        StaircaseBase staircase = new StaircaseBase(stairProperties);
                        if (staircase.CreateCurves(true, false))
                        {
                            stairProperties.StairLength = staircase.CurveWalkingLine.Lenght;
                            int stepCount = 0;
                            double stepHeight = 0, going = 0;
                            if (StaircaseBase.ComputeOptimumRiseToRunRatio(stairProperties.StairHeight, stairProperties.StairLength, ref stepCount, ref stepHeight, ref going))
                            {
                                stairProperties.StairSteps = stepCount;
                                stairProperties.Going = going;
                                stairProperties.StepHeight = stepHeight;
                            }
                        }
                    }
                    else
                        stairProperties.StairSteps = 0;

                    BaseStair stair = new BaseStair(document, story, stairProperties);
                    stair.Tag = new ObjectTagList(5);
                    AddStairTags(stair, materials);

                    TextProperties textProperties = new TextProperties(typeof(BStairText), 0);
                    textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                    textProperties.Angle = textAngle;
                    textProperties.TextData.CopyValuesFrom(textData);
                    textProperties.CreateFontObject();
                    BStairText stairText = new BStairText(document, stair, null, textProperties);

                    document.Insert(stair, story.CurrentFoil, Document.UndoMode.WithoutUndo);

                    stair.CreateAndInsertAperture();

                    if (!textAutoPlace)
                    {
                        document.ViewManRemove(stairText, false);
                        stairText.ChildTextProps.AutoPlace = false;
                        stairText.TextProps.Angle = textAngle;
                        stairText.Transformation.Reset();
                        stairText.Transformation.MoveTo(new Vector2(Offset) + textPosition);
                        document.ViewManInsert(stairText, false);
                    }

                    reader.BaseStream.Position = start + size + trailingLength + extraLength;
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportCeilingHoles(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(CeilingHoleChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.ReadInt32();
                    if (!IsValidRecordSize(size, CeilingHoleChunkBase))
                    {
                        size = SearchValidRecordSize(reader, start, CeilingHoleChunkBase);
                        if (size < 0)
                            break;
                        reader.ReadInt32();
                    }

                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    int outlineLength = reader.ReadInt32();
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size + outlineLength;
                        continue;
                    }

                    reader.ReadInt32();
                    reader.BaseStream.Position = start + size;
                    Poly2 outline = ReadPoly(reader, null);
                    if (outline == null)
                        break;

                    outline.Translate(Offset.x, Offset.y);

                    BaseCeiling ceiling = null;
                    BEnvironment environment = AECManager.GetEnvironment(document);
                    if (environment != null)
                        ceiling = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, foil, typeof(BaseCeiling), outline.GetCentroid()) as BaseCeiling;
                    if (ceiling != null)
                    {
                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseHole), 1);
                        if (propertiesList.Count == 0)
                            propertiesList.Add(new BaseHoleProperties(HoleType.POLY_HOLE));

                        double centerZ = foil.WorkingPlane.PlanePoint.z + ceiling.CeilingProps.Level + 0.5 * ceiling.CeilingProps.Thickness;
                        Vector3 center = new Vector3(outline.GetCenter(), centerZ);
                        BBox2 bounds = outline.GetBBox();
                        outline.Translate(-bounds.min.x - 0.5 * bounds.Width, -bounds.min.y - 0.5 * bounds.Height);

                        BaseOpeningElementContour contour = new BaseOpeningElementContour();
                        contour.Origin.CopyValuesFrom(outline.Points[0]);
                        contour.AddPoly(outline);

                        Transform3D transform = new Transform3D();
                        transform.Move(center);

                        BaseHole hole = new BaseHole(document, ceiling, contour, transform, Vector3.unitZ, propertiesList, HoleType.POLY_HOLE, false);

                        document.ViewManRemove(ceiling, false);
                        ceiling.AddChildElement(hole, false);
                        document.Insert(hole, foil, Document.UndoMode.WithoutUndo);
                        document.ViewManInsert(ceiling, false);
                        hole.AddOpeningToFloorAbove();
                    }

                    reader.BaseStream.Position = start + size + outlineLength;
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportGuides(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(0x60000u + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    bool isRay = reader.ReadBoolean();
                    Vector2 planPointA = ReadVector2(reader);
                    Vector2 planPointB = ReadVector2(reader);
                    int penStyleCode = reader.ReadInt16();
                    Color lineColor = ReadColorArgb(reader);
                    int storyNumber = reader.ReadByte();
                    reader.BaseStream.Position += 4;

                    BFoil foil = context.GetStoryFoil(storyNumber);
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size;
                        continue;
                    }

                    GuideProperties properties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BGuide), 0) as GuideProperties;
                    if (properties == null)
                    {
                        properties = new GuideProperties();
                        properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    }
                    properties.GuideType = GuideType.ToPoint;
                    properties.LineType = GuideLineType.Dashed;
                    properties.LineProps.PenStyle = GetPenStyle(penStyleCode);
                    properties.LineProps.LineColor = lineColor;

                    Vector3 pointA = new Vector3(planPointA, foil.WorkingPlane.PlanePoint.z);
                    pointA.Translate(Offset);
                    Vector3 pointB = new Vector3(planPointB, foil.WorkingPlane.PlanePoint.z);
                    pointB.Translate(Offset);

                    GuideLineExtensionType extensionType = isRay ? GuideLineExtensionType.Ray : GuideLineExtensionType.Single;

                    BGuide guide = new BGuide(document, false, GuideType.ToPoint, extensionType, GuideLineType.Dashed, properties, pointA, pointB);
                    document.Insert(guide, foil, Document.UndoMode.WithoutUndo);

                    reader.BaseStream.Position = start + size;
                }
            }
            finally
            {
                block.Close();
            }

            return true;
        }
        internal bool ImportTexts(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(AcpChunkFile.TextChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    double angle;
                    TextData textData = ReadTextDataWithAngle(reader, out angle);
                    Vector2 position = ReadVector2(reader);
                    int storyNumber = reader.ReadByte();
                    reader.BaseStream.Position += 4;
                    int textLength = reader.ReadInt32();

                    BFoil foil = context.GetStoryFoil(storyNumber);
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size + textLength + 1;
                        continue;
                    }

                    reader.BaseStream.Position += 8;
                    string text = ReadFixedString(reader, textLength + 1);

                    TextProperties properties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BText), 0) as TextProperties;
                    if (properties == null)
                    {
                        properties = new TextProperties(typeof(BText), 0);
                        properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    }

                    properties.Text = text;
                    properties.Angle = angle;
                    properties.TextData.CopyValuesFrom(textData);
                    properties.CreateFontObject();

                    Vector3 point = new Vector3(position, foil.WorkingPlane.PlanePoint.z);
                    point.Translate(Offset);

                    BText textElement = new BText(document, null, false, point, properties);
                    document.Insert(textElement, foil, Document.UndoMode.WithoutUndo);

                    reader.BaseStream.Position = start + size + textLength + 1;
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        internal bool ImportOpenings(Document @as, int by, uint @do)
        {
            if (@as == null || context == null)
                return false;

            uint dx = @do + (uint)(by * 0x10);
            RecordBlock dy = GetBlock(dx);
            if (dy == null)
                return true;

            BinaryReader dz = dy.OpenReader();
            try
            {
                dz.BaseStream.Position = 0x8;
                int id = dz.ReadInt32();
                for (int @if = 0; @if < id; @if++)
                {
                    long @in = dz.BaseStream.Position;
                    int @is = dz.ReadInt32();
                    dz.ReadInt32();
                    if (!IsValidRecordSize(@is, @do))
                    {
                        @is = SearchValidRecordSize(dz, @in, @do);
                        if (@is < 0)
                            break;
                        dz.ReadInt32();
                    }

                    int on = dz.ReadInt32();
                    int or = on;
                    switch (or)
                    {
                        default: context.AddWarning(string.Format(ResourceHelper.GetString("strWarningUnknownOpening"), on)); continue;
                        case 2: ImportWindow(@as, null, dz); continue;
                        case 3: this.ImportDoor(@as, dz); continue;
                    }
                }
            }
            finally
            {
                dy.Close();
            }
            return true;
        }
        internal bool ImportLibraryNames()
        {
            if (context == null)
                return false;

            RecordBlock @as = GetBlock(LibraryChunk);
            if (@as == null)
                return false;

            context.Textures.Clear();
            BinaryReader by = @as.OpenReader();
            try
            {
                by.BaseStream.Position = 0x8;
                int @do = by.ReadInt32();
                for (int dx = 0; dx < @do; dx++)
                {
                    long dy = by.BaseStream.Position;
                    int dz = @by.ReadInt32();
                    long id = dy + dz;

                    short @if = @by.ReadInt16();
                    by.ReadInt16();
                    ReadBool(by);

                    by.ReadInt32();
                    int @in = (int)(id - by.BaseStream.Position);
                    string @is = ReadFixedString(by, @in);
                    if (!@is.Contains(".aco"))
                        context.Textures.Add(new NamedFile((int)@if, @is));
                }
            }
            finally
            {
                @as.Close();
            }
            return true;
        }
        internal bool SkipRecords()
        {
            if (context == null)
                return false;

            RecordBlock @as = GetBlock(RecordChunk);
            if (@as == null)
                return false;

            BinaryReader by = @as.OpenReader();
            try
            {
                by.ReadInt32();
                by.ReadInt32();

                int @do = by.ReadInt32();
                for (int dx = 0; dx < @do; dx++)
                {
                    long dy = by.BaseStream.Position;

                    int dz = @by.ReadInt32();
                    by.ReadInt32();
                    by.ReadInt32();
                    int id = @by.ReadInt32();
                    if (dy + dz + id > by.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    by.BaseStream.Position = dy + dz + id;
                }
            }
            finally
            {
                @as.Close();
            }

            return true;
        }
        internal bool ImportOpeningGroups(Document @as, int by)
        {
            if (@as == null)
                return false;

            RecordBlock @do = GetBlock(0x30000u + (uint)(by * 0x10));
            if (@do == null)
                return true;

            BinaryReader dx = @do.OpenReader();
            try
            {
                dx.ReadInt32();
                dx.ReadInt32();
                dx.ReadInt32(); SkipBlock28(dx);
                dx.BaseStream.Position += 13;
                dx.ReadInt32();
                int dy = dx.ReadInt32();
                int dz = dx.ReadInt32();
                dx.ReadSingle(); dx.ReadInt32(); dx.ReadInt32(); dx.BaseStream.Position += 4;
                dx.BaseStream.Position += dz;
                for (int id = 0; id < dy; id++)
                    this.ReadOpeningGroup(dx, by, null);
            }
            finally
            {
                @do.Close();
            }
            return true;
        }
        internal bool ValidateRecords(Document @as)
        {
            if (@as == null)
                return false;

            RecordBlock by = GetBlock(RecordChunk);
            if (by == null)
                return false;

            BinaryReader @do = by.OpenReader();
            try
            {
                @do.BaseStream.Position = 0x8;
                int dx = @do.ReadInt32();
                for (int dy = 0; dy < dx; dy++)
                {
                    @do.BaseStream.Position += 8;
                    @do.ReadInt32();
                    int dz = @do.ReadInt32();
                    @do.BaseStream.Position += dz;
                }
            }
            catch (Exception id)
            {
                Logging.Log(this, id);
                return false;
            }
            finally
            {
                by.Close();
            }

            return true;
        }
        internal bool ImportRoomLabels(Document @as)
        {
            if (@as == null)
                return false;

            RecordBlock by = GetBlock(RoomLabelChunk);
            if (by == null)
                return false;

            BEnvironment @do = AECManager.GetEnvironment(@as);
            if (@do == null)
                return false;

            BinaryReader dx = by.OpenReader();
            try
            {
                dx.BaseStream.Position = 0x8;
                int dy = dx.ReadInt32();
                for (int dz = 0; dz < dy; dz++)
                {
                    long id = dx.BaseStream.Position;
                    int @if = dx.ReadInt32();
                    dx.BaseStream.Position += 4;
                    BFoil @in = context.GetStoryFoil(dx.ReadInt32());
                    int @is = dx.ReadInt32();
                    int on = dx.ReadInt32();
                    if (@in == null)
                    {
                        dx.BaseStream.Position = id + @if + @is + on;
                        continue;
                    }

                    int or = dx.ReadInt32();
                    BRoom ss = FindRoom(@in, or);
                    RoomProperties st = ss != null ? ss.Props : null;
                    if (ss == null || st == null)
                    {
                        dx.BaseStream.Position = id + @if + @is + on;
                        continue;
                    }
                    BRoomText su = ss.FindChildText();
                    ChildTextProperties sv = su != null ? su.ChildTextProps : null;
                    TextProperties sw = su != null ? su.TextProps : null;
                    if (su == null || sv == null || sw == null)
                    {
                        dx.BaseStream.Position = id + @if + @is + on;
                        continue;
                    }

                    @as.ViewManRemove(su, false);

                    double sx;
                    TextData sy = ReadTextDataWithAngle(dx, out sx);
                    sw.Angle = sx;
                    sw.TextData.CopyValuesFrom(sy);
                    sw.CreateFontObject();

                    RoomLabelProperties sz = ss.LabelProps;
                    if (sz != null)
                        sz.RoomLabels = GetRoomLabelFlags(dx.ReadInt32());
                    else
                        dx.BaseStream.Position += 4;

                    Vector2 ta = ReadVector2(dx);
                    sv.AutoPlace = false;
                    su.Transformation.MoveTo(new Vector2(Offset) + ta);
                    dx.BaseStream.Position += 4;
                    dx.BaseStream.Position += 4;

                    dx.BaseStream.Position = id + @if;
                    st.ObjectName = ReadFixedString(dx, @is);

                    dx.BaseStream.Position = id + @if + @is + on;

                    su.FireAppliedData(null);
                    @as.ViewManInsert(su, false);
                }
            }
            finally
            {
                by.Close();
            }
            return true;
        }
        Vector3 Offset { get; }
        BaseOpening CreateWindow(Document @as, BinaryReader by, BStory @do, Vector3 dx)
        {
            if (@as == null || context == null || by == null || !by.BaseStream.CanRead)
                return null;

            BEnvironment dy = AECManager.GetEnvironment(@as);
            if (dy == null)
                return null;

            BaseOpening dz = null;
            int id = by.ReadInt32();
            by.ReadInt32();
            if (id == 0xFEBE)
            {
                bool @if = ReadBool(by);
                bool @in = ReadBool(by);
                by.ReadUInt32();
                if (@if)
                {
                    if (@in)
                    {
                        by.ReadInt32(); ReadBool(by); ReadBool(by); ReadBool(by); ReadBool(by);
                        by.ReadSingle(); by.ReadSingle(); by.ReadSingle(); by.ReadSingle();
                        float @is = by.ReadSingle(); float on = by.ReadSingle(); by.ReadSingle();
                        int or = by.ReadInt32();
                        string ss = ReadFixedString(by, or);

                        BasePropertiesCollList st = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseRoofWindow), 0);
                        if (st == null)
                            return null;

                        BaseRoofWindowProperties su = st.GetTypedObject(typeof(BaseRoofWindowProperties)) as BaseRoofWindowProperties;
                        if (su == null)
                            return null;

                        su.Width = Util.Round(@is);
                        su.Height = Util.Round(on);

                        string sv = Path.GetFileName(ss).ToLower();
                        string sw = Path.Combine(LibraryFolder, sv.Replace(".aco", CygExtension));
                        IFileTypeCategory sx = IOManager.IOCategories[AECCategoryType.BaseRoofWindow];
                        if (PathListItem.IsRelativePath(sw) && sx != null)
                            su.ObjectFile = sx.DefaultPaths.GetAbsolutePath(sw);
                        else
                            su.ObjectFile = sw;

                        Vector3 sy = null;
                        BaseRoofCrease sz = null;
                        BaseObjectCollList ta = dy.GetObjects(ObjectSearchScope.StoryAndViews, @do.Building, typeof(BaseRoofCrease), true);
                        foreach (IBaseObject xi in ta)
                        {
                            BaseRoofCrease tb = xi as BaseRoofCrease;
                            CyRoofCrease tc = tb.CreaseProperties.Data.CreaseReference as CyRoofCrease;
                            if (tc != null && tc.Surfaces.Count > 0)
                                foreach (Poly3 td in tc.Surfaces)
                                    if (td.IsPointInside(dx, true, true))
                                    {
                                        Plane te = td.GetPolygonPlane();
                                        sy = te.Normal.Inverted();
                                        sz = tb;
                                        break;
                                    }
                            if (sz != null)
                                break;
                        }
                        if (sz == null)
                            return null;

                        @as.ViewManRemove(sz.ParentRoofShape, false);
                        Transform3D tf = new Transform3D();
                        tf.RotateZ(BaseOpening.GetNormalRotationZ(sy));
                        tf.MoveTo(dx);
                        BaseRoofWindow tg = new BaseRoofWindow(@as, sz.ParentRoofShape, tf, sy, st, false);
                        sz.ParentRoofShape.AddChildElement(tg, false);
                        @as.Insert(tg, @do.CurrentFoil, Document.UndoMode.WithoutUndo);
                        @as.ViewManInsert(sz.ParentRoofShape, false);
                        dz = tg;
                    }
                    else
                    {
                        BasePropertiesCollList th = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindow), 0);
                        if (th == null)
                            return null;

                        BaseWindowProperties ti = th.GetTypedObject(typeof(BaseWindowProperties)) as BaseWindowProperties;
                        SillProperties tj = th.GetTypedObject(typeof(SillProperties)) as SillProperties;
                        if (ti == null || tj == null)
                            return null;

                        bool tk = ReadBool(by);
                        bool tl = ReadBool(by);
                        bool tm = ReadBool(by);
                        bool tn = ReadBool(by);
                        tj.Inside.Type = tm ? SillType.None : SillType.Custom1;
                        tj.Outside.Type = tn ? SillType.None : SillType.Custom1;

                        ti.Width = Util.Round(by.ReadSingle());
                        ti.Height = Util.Round(by.ReadSingle());
                        ti.ParapetHeight = AddFloorHeight(@do, Util.Round(by.ReadSingle()));
                        dx.z += ti.ParapetHeight + 0.5 * ti.Height;

                        int to = by.ReadInt32();
                        string tp = ReadFixedString(by, to);
                        string tq = Path.GetFileName(tp).ToLower();
                        string tr = Path.Combine(LibraryFolder, tq.Replace(".aco", CygExtension));
                        IFileTypeCategory ts = IOManager.IOCategories[AECCategoryType.BaseWindow];
                        if (PathListItem.IsRelativePath(tr) && ts != null)
                            ti.ObjectFile = ts.DefaultPaths.GetAbsolutePath(tr);
                        else
                            ti.ObjectFile = tr;

                        int tt = by.ReadInt32();
                        by.BaseStream.Position += tt;
                        int tu = by.ReadInt32();
                        by.BaseStream.Position += tu;

                        BaseWall tv = dy.GetObjectAtPos(ObjectSearchScope.StoryAndViews, @do.CurrentFoil, typeof(BaseWall), new Vector2(dx)) as BaseWall;
                        if (tv == null)
                            return null;

                        Vector3 tw = tv.WallSides[WallSideType.Side2].GetNormal();
                        Vector3 tx = tv.CenterLine.PerpendicularPoint(dx);
                        dx.x = tx.x;
                        dx.y = tx.y;

                        Transform3D ty = new Transform3D();
                        ty.RotateZ(BaseOpening.GetNormalRotationZ(tw));
                        ty.MoveTo(dx);

                        BaseWindow tz = new BaseWindow(@as, tv, ty, tw, th, false);
                        WindowTag ua = new WindowTag();
                        ua.PropertyIndex = 0;
                        ua.FlagB = tl;
                        ua.FlagA = tk;
                        tz.Tag = new ObjectTagList(ua);

                        tv.AddChildElement(tz, false);

                        TextProperties ub = new TextProperties(typeof(BSillText), 0);
                        ub.ReadDefaults(new CyDialogDefaultsEventArgs(ub, false));
                        WindowRepresentationProperties uc = tz.WindowRepresentationProps;
                        if (uc != null && uc.ShowSillText)
                            new BSillText(@as, tz, null, ub);

                        if (uc != null)
                            uc.RepresentationType = OpeningRepresentationType.Detail;

                        @as.Insert(tz, @do.CurrentFoil, Document.UndoMode.WithoutUndo);
                        dz = tz;
                    }
                }
                else
                {
                    BasePropertiesCollList ud = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindowConstruction), 0);
                    if (ud == null)
                        return null;

                    WindowConstructionProperties ue = ud.GetTypedObject(typeof(WindowConstructionProperties)) as WindowConstructionProperties;
                    SillProperties uf = ud.GetTypedObject(typeof(SillProperties)) as SillProperties;
                    if (ue == null || uf == null)
                        return null;

                    int ug = 0;
                    new string(by.ReadChars(15));
                    int uh = by.ReadInt32();
                    by.BaseStream.Position += 4;
                    switch (uh)
                    {
                        case 3:
                            {
                                ue.Height = Util.Round(0.01 * by.ReadDouble(), 5);
                                ue.Width = Util.Round(0.01 * by.ReadDouble(), 5);
                                double ui = Util.Round(0.01 * by.ReadDouble(), 5);
                                double uj = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 8;
                                by.BaseStream.Position += 280;

                                if (ue.Height < MinWindowHeight)
                                    ue.Height = MinWindowHeight;

                                this.SetupConstruction(ue.Construction, ue.Width, ue.Height, ui, uj);
                                break;
                            }
                        case 5:
                            {
                                double uk = Util.Round(0.01 * by.ReadDouble(), 5);
                                double ul = Util.Round(0.01 * by.ReadDouble(), 5);
                                ue.Height = Util.Max(uk, ul);
                                ue.Width = Util.Round(0.01 * by.ReadDouble(), 5);
                                double um = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 88;
                                by.BaseStream.Position += 200;

                                if (ue.Height < MinWindowHeight)
                                    ue.Height = MinWindowHeight;

                                this.SetupConstruction(ue.Construction, ue.Width, ue.Height, um, 0);
                                break;
                            }
                        case 6:
                            {
                                ue.Width = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 16;
                                double un = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 32;
                                int uo = by.ReadInt32();
                                by.BaseStream.Position += 28;
                                double up = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 16;
                                by.BaseStream.Position += 8;
                                double uq = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 24;
                                int ur = by.ReadInt32();
                                by.BaseStream.Position += 12;
                                by.BaseStream.Position += 144;

                                ue.Height = up;
                                if (uo != 0)
                                    ue.Height += un;
                                if (ur != 0)
                                    ue.Height += uq;
                                if (ue.Height < MinWindowHeight)
                                    ue.Height = MinWindowHeight;

                                this.SetupConstruction(ue.Construction, ue.Width, ue.Height, 0, 0);
                                break;
                            }
                        case 10:
                            {
                                by.BaseStream.Position += 4;
                                ug = by.ReadInt32();

                                ue.Height = Util.Round(0.01 * by.ReadDouble(), 5);
                                ue.Width = Util.Round(0.01 * by.ReadDouble(), 5);
                                by.BaseStream.Position += 16;
                                by.BaseStream.Position += 280;

                                if (ue.Height < MinWindowHeight)
                                    ue.Height = MinWindowHeight;

                                this.SetupConstruction(ue.Construction, ue.Width, ue.Height, 0, 0);
                                break;
                            }
                    }
                    by.BaseStream.Position += 8;

                    double us = Util.Round(0.01 * by.ReadDouble(), 5);
                    ue.ParapetHeight = AddFloorHeight(@do, us);
                    dx.z += ue.ParapetHeight + 0.5 * ue.Height;

                    by.BaseStream.Position += 80;

                    long ut = by.ReadInt32();
                    uf.Inside.Type = (ut == 0) ? SillType.None : SillType.Custom1;
                    uf.Outside.Type = (ut == 0) ? SillType.None : SillType.Custom1;

                    by.BaseStream.Position += 12;

                    int uu = by.ReadInt32();
                    BaseOpeningProperties uv = ud.GetTypedObject(typeof(BaseOpeningProperties)) as BaseOpeningProperties;
                    if (uv != null)
                    {
                        uv.RabbetType = RabbetType.None;
                        if (uu == 1)
                            uv.RabbetType = RabbetType.Left;
                        else if (uu == 2)
                            uv.RabbetType = RabbetType.Right;
                    }
                    by.BaseStream.Position += 12;
                    if (uv != null)
                    {
                        uv.RabbetDepth = Util.Round(0.01 * by.ReadDouble(), 5);
                        uv.RabbetLeft = Util.Round(0.01 * by.ReadDouble(), 5);
                        uv.RabbetRight = Util.Round(0.01 * by.ReadDouble(), 5);
                        uv.RabbetTop = Util.Round(0.01 * by.ReadDouble(), 5);
                        uv.RabbetBottom = Util.Round(0.01 * by.ReadDouble(), 5);
                    }
                    else
                        by.BaseStream.Position += 40;

                    by.BaseStream.Position += 96;
                    by.BaseStream.Position += 16;
                    by.BaseStream.Position += 8;
                    switch (uh)
                    {
                        case 3:
                        case 5:
                        case 6:
                            {
                                ue.Construction.Frame.Profile.Depth = Util.Round(0.01 * by.ReadDouble(), 5);
                                ue.Construction.Frame.Profile.Width = Util.Round(0.01 * by.ReadDouble(), 5);
                                break;
                            }
                        default:
                            {
                                by.BaseStream.Position += 16;
                                break;
                            }
                    }

                    double uw = Util.Round(0.01 * by.ReadDouble(), 5); // fDepthOffset
                    double ux = Util.Round(0.01 * by.ReadDouble(), 5); // fOverlap

                    foreach (Casement uy in ue.Construction.Casements)
                    {
                        if (uh == 3)
                        {
                            uy.Profile.Depth = 0.04;
                            uy.Profile.Width = 0.06;
                            uy.DepthOffset = uw;
                            uy.Overlap = ux;
                        }
                        else if (uh == 5 || uh == 6)
                            uy.CreateFrame = false;
                    }

                    by.BaseStream.Position += 8;
                    by.BaseStream.Position += 8;
                    by.BaseStream.Position += 112;

                    uf.Inside.Angle = Math.PI / 2;
                    uf.Inside.BottomUsesAngle = false;
                    uf.Inside.ExtendDepth = 0.05;
                    uf.Inside.ExtendLeft = 0;
                    uf.Inside.ExtendRight = 0;
                    uf.Inside.Thickness = 0.03;

                    uf.Outside.Angle = Math.PI / 2;
                    uf.Outside.BottomUsesAngle = false;
                    uf.Outside.ExtendDepth = 0.05;
                    uf.Outside.ExtendLeft = 0;
                    uf.Outside.ExtendRight = 0;
                    uf.Outside.Thickness = 0.03;

                    by.BaseStream.Position += 40;

                    if (uh == 10 && ug > 0)
                    {
                        by.BaseStream.Position += 136;

                        IConstructionLoader uz = IOManager.FindLoaderByExtension(".x.afm") as IConstructionLoader;
                        if (uz != null)
                        {
                            string va = ReadString(by, ug);
                            string[] vb = va.Split(new char[] { '#' });

                            string vc = Path.GetTempFileName();
                            File.WriteAllLines(vc, vb);

                            Construction vd = uz.Load(vc);
                            File.Delete(vc);
                            if (vd != null)
                                ue.Construction.CopyValuesFrom(vd);
                        }
                        else
                            context.AddWarningUnique(ResourceHelper.GetString("strWarningNoAfmImport"), true);
                    }

                    BaseWall ve = dy.GetObjectAtPos(ObjectSearchScope.StoryAndViews, @do.CurrentFoil, typeof(BaseWall), new Vector2(dx)) as BaseWall;
                    if (ve == null)
                        return null;

                    Vector3 vf = ve.WallSides[WallSideType.Side2].GetNormal();
                    Vector3 vg = ve.CenterLine.PerpendicularPoint(dx);
                    dx.x = vg.x;
                    dx.y = vg.y;

                    Transform3D vh = new Transform3D();
                    vh.RotateZ(BaseOpening.GetNormalRotationZ(vf));
                    vh.MoveTo(dx);

                    BaseWindowConstruction vi = new BaseWindowConstruction(@as, ve, vh, vf, ud, false);
                    WindowTag vj = new WindowTag();
                    vj.PropertyIndex = 0;
                    vi.Tag = new ObjectTagList(vj);
                    ve.AddChildElement(vi, false);

                    TextProperties vk = new TextProperties(typeof(BSillText), 0);
                    vk.ReadDefaults(new CyDialogDefaultsEventArgs(vk, false));
                    WindowRepresentationProperties vl = vi.WindowRepresentationProps;
                    if (vl != null && vl.ShowSillText)
                        new BSillText(@as, vi, null, vk);

                    if (vl != null)
                        vl.RepresentationType = OpeningRepresentationType.Detail;

                    @as.Insert(vi, @do.CurrentFoil, Document.UndoMode.WithoutUndo);
                    dz = vi;
                }
            }
            return dz;
        }
        void SetStairInput(BaseStairProperties @as, int by, Vector2 @do, Vector2 dx, Vector2 dy, double dz)
        {
            @as.InputPolygon = new Poly3();

            if (dy.OnLeftSide(@do, dx))
                @as.InputMode = eStairSide.Right;
            else
                @as.InputMode = eStairSide.Left;

            if (by == 0 || by == 1)
            {
                @as.StairType = (by == 0) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
            }
            else if (by == 2 || by == 3)
            {
                @as.StairType = (by == 2) ? eStairType.WithLanding : eStairType.MultipleLandings;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
            }
            else if (by == 4 || by == 5)
            {
                @as.StairType = (by == 4) ? eStairType.WithLanding : eStairType.MultipleLandings;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));

                Vector2 id = @do + (dy - dx);
                @as.InputPolygon.Points.Add(new Vector3(id, dz));

                @as.MinDistanceToNextLanding = dx.GetDistanceTo(dy);
            }
            else if (by == 6 || by == 7)
            {
                @as.StairType = (by == 6) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
            }
            else if (by == 8 || by == 9)
            {
                @as.StairType = (by == 8) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                Vector2 @if = @do + (dy - dx);
                double @in = (@do - @if).Angle;
                double @is = @if.GetDistanceTo(@do);
                double on = @if.GetDistanceTo(dy);
                double or = Util.Abs(Util.Cos(@in) * @is + Util.Sin(@in) * on);
                double ss = Util.Abs(Util.Cos(@in) * on + Util.Sin(@in) * @is);
                Arc2 st = new Arc2(@if, or, ss, @do, dy);
                Poly2 su = st.Discretize(false);
                foreach (Vector2 sv in su.Points)
                    @as.InputPolygon.Points.Add(new Vector3(sv, dz));
            }
            else if (by == 10 || by == 11)
            {
                @as.StairType = (by == 10) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
                @as.InputPolygon.Points.Add(new Vector3(dx, dz));
                @as.InputPolygon.Points.Add(new Vector3(dy, dz));
                Vector2 sw = @do + (dy - dx);
                @as.InputPolygon.Points.Add(new Vector3(sw, dz));
            }
            else if (by == 14 || by == 15)
            {
                @as.StairType = (by == 14) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                @as.InputPolygon.Points.Add(new Vector3(@do, dz));
            }

            @as.InputPolygon.Translate(Offset);
        }
        static List<int> ReadIntList(BinaryReader @as)
        {
            if (@as == null)
                return null;

            @as.ReadInt32();
            @as.ReadInt32();
            int by = @as.ReadInt32();
            long dy = (@as.BaseStream.Length - @as.BaseStream.Position) / sizeof(int);
            List<int> @do = new List<int>((int)Math.Max(0, Math.Min(by, dy)));
            for (int dx = 0; dx < by; dx++)
                @do.Add(@as.ReadInt32());

            return @do;
        }
        static void AddOpeningTags(BaseOpening @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(by.Count);
                @as.Tag = @do;
            }

            int dx = 1;
            int dy = 2;

            BaseOpeningObject dz = @as as BaseOpeningObject;
            if (dz != null)
            {
                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.MaterialId = by[0];
                @do.Add(id);
                dy = 3;
            }

            BaseOpeningConstruction @if = @as as BaseOpeningConstruction;
            if (@if != null)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 0;
                @in.MaterialId = by[0];
                @do.Add(@in);
            }

            SillProperties @is = @as.Properties.GetTypedObject(typeof(SillProperties)) as SillProperties;
            if (@is != null && dx < by.Count)
            {
                PropertyTag on = new PropertyTag();
                on.PropertyIndex = @as.Properties.IndexOf(@is);
                on.EdgeIndex = 0;
                on.MaterialId = by[dx];
                @do.Add(on);
            }

            if (@is != null && dy < by.Count)
            {
                PropertyTag or = new PropertyTag();
                or.PropertyIndex = @as.Properties.IndexOf(@is);
                or.EdgeIndex = 1;
                or.MaterialId = by[dy];
                @do.Add(or);
            }
        }
        static BRoom FindRoom(BFoil @as, int by)
        {
            if (@as == null)
                return null;

            foreach (IBaseObject @do in @as.BaseObjectList)
            {
                BaseWall dx = @do as BaseWall;
                if (dx == null)
                    continue;

                ObjectTagList dy = dx.Tag as ObjectTagList;
                if (dy == null)
                    continue;

                foreach (TagBase dz in dy)
                {
                    RoomWallLink id = dz as RoomWallLink;
                    if (id != null && id.RoomId == by && id.IsLinkedTo(dx))
                    {
                        WallSegment @if = id.GetSegment(dx);
                        if (@if != null && @if.IsInside)
                        {
                            BRoom @in = @if.Reference as BRoom;
                            if (@in != null)
                                return @in;
                        }
                    }
                }
            }

            return null;
        }
        static double AddFloorHeight(BStory @as, double by)
        {
            if (@as == null || @as.Props == null)
                return by;

            return by + @as.Props.FloorHeightPreset;
        }
        void SetupConstruction(Construction @as, double by, double @do, double dx, double dy)
        {
            if (@as == null)
                return;

            @as.Clear(false);
            @as.Raster.FieldsX.Clear();
            @as.Raster.FieldsX.Add(1);
            @as.Raster.FieldsY.Clear();
            @as.Raster.FieldsY.Add(1);

            Casement dz;
            if (Util.NearZero(dx) && Util.NearZero(dy))
                dz = new CasementRectangle(@as);
            else
            {
                CasementArch id = new CasementArch(@as, ArchType.Regular);
                id.ArchRiseTop = dx;
                id.ArchRiseBottom = dy;
                dz = id;
            }
            dz.DepthOffset = -0.02;
            dz.Overlap = 0.01;
            @as.Casements.Add(dz);

            @as.Width = by;
            @as.Height = @do;
            @as.ValidateElementNames();
        }
        static void AddStairTags(BaseStair @as, List<int> by)
        {
            if (@as == null)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(5);
                @as.Tag = @do;
            }

            if (by.Count == 3)
            {
                PropertyTag dx = new PropertyTag();
                dx.PropertyIndex = 0;
                dx.EdgeIndex = 0;
                dx.MaterialId = by[0];
                @do.Add(dx);

                PropertyTag dy = new PropertyTag();
                dy.PropertyIndex = 0;
                dy.EdgeIndex = 1;
                dy.MaterialId = by[0];
                @do.Add(dy);

                PropertyTag dz = new PropertyTag();
                dz.PropertyIndex = 0;
                dz.EdgeIndex = 2;
                dz.MaterialId = by[2];
                @do.Add(dz);

                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.EdgeIndex = 4;
                id.MaterialId = by[1];
                @do.Add(id);

                PropertyTag @if = new PropertyTag();
                @if.PropertyIndex = 0;
                @if.EdgeIndex = 5;
                @if.MaterialId = by[0];
                @do.Add(@if);
            }
            else if (by.Count == 4)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 0;
                @in.MaterialId = by[0];
                @do.Add(@in);

                PropertyTag @is = new PropertyTag();
                @is.PropertyIndex = 0;
                @is.EdgeIndex = 1;
                @is.MaterialId = by[2];
                @do.Add(@is);

                PropertyTag on = new PropertyTag();
                on.PropertyIndex = 0;
                on.EdgeIndex = 2;
                on.MaterialId = by[2];
                @do.Add(on);

                PropertyTag or = new PropertyTag();
                or.PropertyIndex = 0;
                or.EdgeIndex = 3;
                or.MaterialId = by[3];
                @do.Add(or);

                PropertyTag ss = new PropertyTag();
                ss.PropertyIndex = 0;
                ss.EdgeIndex = 6;
                ss.MaterialId = by[1];
                @do.Add(ss);
            }
        }
        static void ReadStairProperties(BaseStairProperties @as, int by, BinaryReader @do)
        {
            @do.ReadDouble(); @do.ReadDouble();
            double dx = @do.ReadDouble(); @do.ReadDouble(); @do.ReadDouble();
            double dy = @do.ReadDouble(); double dz = @do.ReadDouble(); double id = @do.ReadDouble();
            @do.ReadDouble();
            @do.ReadSingle(); @do.ReadSingle(); @do.ReadSingle(); @do.ReadSingle();
            @do.ReadInt32(); @do.ReadSingle(); @do.ReadSingle(); @do.ReadInt32();

            if (by == 0 || by == 1)
                @as.StairWidth = Util.Round(0.01f * dx);
            else
                @as.StairWidth = Util.Round(0.01f * dy);

            @as.LevelChangeable = false;
            @as.LevelStart = Util.Round(0.01f * dz);
            @as.LevelEnd = Util.Round(0.01f * id);

            SkipBytes(@do, 32);

            SkipDoubles(@do, 5);

            int @if = @do.ReadInt32();
            @do.ReadInt32(); @do.ReadInt32();
            if ((@if & 8) == 8)
                @as.ReplacementViewType = eReplacementViewType.Rectangular;
            else if ((@if & 16) == 16)
                @as.ReplacementViewType = eReplacementViewType.LeftDiagonal;
            else if ((@if & 32) == 32)
                @as.ReplacementViewType = eReplacementViewType.RightDiagonal;
            else
                @as.ReplacementViewType = eReplacementViewType.Crossing;

            @do.BaseStream.Position += 4;

            ReadStairPolygon(@do, by, @as);

            @as.HandrailLeft.CreateHandrail = (@do.ReadInt32() > 0);
            @do.BaseStream.Position += 0x114;
            @as.HandrailRight.CreateHandrail = (@do.ReadInt32() > 0);
            @do.BaseStream.Position += 0x114;
        }
        static void ReadStairPolygon(BinaryReader @as, int by, BaseStairProperties @do)
        {
            if (by == 14 || by == 15)
            {
                double dx = @do.InputPolygon.Points[0].x;
                double dy = @do.InputPolygon.Points[0].y;

                int dz = @as.ReadInt32();
                @do.InputPolygon.Points.Clear();

                int id;
                for (id = 0; id < dz && id < 30; id++)
                    @do.InputPolygon.Points.Add(new Vector3());

                int @if;
                for (@if = 0; @if < 30; @if++)
                {
                    if (@if < dz)
                        @do.InputPolygon.Points[@if].x = dx + Util.Round(0.01f * @as.ReadSingle());
                    else
                        SkipFloats(@as, 1);
                }
                int @in;
                for (@in = 0; @in < 30; @in++)
                {
                    if (@in < dz)
                        @do.InputPolygon.Points[@in].y = dy + Util.Round(0.01f * @as.ReadSingle());
                    else
                        SkipFloats(@as, 1);
                }
                SkipBytes(@as, 24);

                int @is = @as.ReadInt32();
                if (@is == 0)
                    @do.InputMode = eStairSide.Left;
                else if (@is == 1)
                    @do.InputMode = eStairSide.Straight;
                else if (@is == 2)
                    @do.InputMode = eStairSide.Right;

                SkipBytes(@as, 128);
            }
            else
                SkipDoubles(@as, 50);
        }
        static RoofData ReadRoofData(BinaryReader @as)
        {
            RoofData by = new RoofData();

            @as.ReadChars(12);

            ReadRoofBaseData(@as, by);

            @as.ReadInt32();
            @as.BaseStream.Position += 400;
            @as.BaseStream.Position += 4;
            int @do = @as.ReadInt32();
            @as.BaseStream.Position += 84;
            for (int dx = 0; dx < @do; dx++)
                ReadRoofEdge(@as, by, dx);

            by.Finish();
            return by;
        }
        static void ReadRoofBaseData(BinaryReader @as, RoofData by)
        {
            @as.ReadInt32();
            @as.BaseStream.Position += 4;
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            double @do = @as.ReadDouble();
            double dx = @as.ReadDouble();
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            @as.ReadDouble();
            SkipDoubles(@as, 7);
            @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble(); @as.ReadDouble();
            @as.ReadDouble();
            SkipBytes(@as, 464);

            by.Overhang = Util.Round(0.01 * dx);
            by.Height = Util.Round(0.01 * @do);
        }
        static void AddRoofTags(BaseRoof @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(8);
                @as.Tag = @do;
            }

            if (by.Count > 3)
            {
                PropertyTag dx = new PropertyTag();
                dx.PropertyIndex = 0;
                dx.EdgeIndex = 0;
                dx.MaterialId = by[3];
                @do.Add(dx);
            }

            PropertyTag dy = new PropertyTag();
            dy.PropertyIndex = 0;
            dy.EdgeIndex = 1;
            dy.MaterialId = by[0];
            @do.Add(dy);

            if (by.Count > 3)
            {
                PropertyTag dz = new PropertyTag();
                dz.PropertyIndex = 0;
                dz.EdgeIndex = 4;
                dz.MaterialId = by[3];
                @do.Add(dz);
            }

            if (by.Count > 2)
            {
                PropertyTag id = new PropertyTag();
                id.PropertyIndex = 0;
                id.EdgeIndex = 5;
                id.MaterialId = by[2];
                @do.Add(id);
            }

            if (by.Count > 3)
            {
                PropertyTag @if = new PropertyTag();
                @if.PropertyIndex = 0;
                @if.EdgeIndex = 7;
                @if.MaterialId = by[3];
                @do.Add(@if);
            }

            if (by.Count > 3)
            {
                PropertyTag @in = new PropertyTag();
                @in.PropertyIndex = 0;
                @in.EdgeIndex = 8;
                @in.MaterialId = by[3];
                @do.Add(@in);
            }

            PropertyTag @is = new PropertyTag();
            @is.PropertyIndex = 0;
            @is.EdgeIndex = 9;
            @is.MaterialId = by[0];
            @do.Add(@is);

            PropertyTag on = new PropertyTag();
            on.PropertyIndex = 0;
            on.EdgeIndex = 11;
            on.MaterialId = by[0];
            @do.Add(on);
        }
        static void AddDormerTags(BaseDormer @as, List<int> by)
        {
            if (@as == null || by == null || by.Count == 0)
                return;

            ObjectTagList @do = @as.Tag as ObjectTagList;
            if (@do == null)
            {
                @do = new ObjectTagList(3);
                @as.Tag = @do;
            }

            PropertyTag dx = new PropertyTag();
            dx.PropertyIndex = 0;
            dx.EdgeIndex = 1;
            dx.MaterialId = by[0];
            @do.Add(dx);

            PropertyTag dy = new PropertyTag();
            dy.PropertyIndex = 0;
            dy.EdgeIndex = 9;
            dy.MaterialId = by[0];
            @do.Add(dy);

            PropertyTag dz = new PropertyTag();
            dz.PropertyIndex = 0;
            dz.EdgeIndex = 11;
            dz.MaterialId = by[0];
            @do.Add(dz);
        }
    }
}
