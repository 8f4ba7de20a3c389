/*
 * Reads a binary project file organised as numbered chunks and turns its records into document
 * elements: roofs, dormers, stairs, ceiling holes, guides, texts, wall and roof windows, room
 * labels and a list of library names. Most importers build a chunk id from a base plus storyIndex
 * * 0x10 and open that block. They seek past an 8-byte header, read a record count, and walk each
 * record from its start offset and declared sizes. Each record is resolved to a story or foil
 * through the shared context, given properties from BaseProps or defaults, shifted by Offset and
 * inserted without undo. Dormers, ceiling holes, windows and room labels search the document for
 * roofs, ceilings, walls, creases or rooms, so the importers that create those must run first.
 */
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
        /// <summary>
        /// Library entries whose name contains this extension are left out of the texture list, and
        /// window object paths have it swapped for CygExtension.
        /// </summary>
        const string AcoExtension = ".aco";
        const string CygExtension = ".cyg";
        /// <summary>
        /// Prefix joined with the lowercased object file name; when the joined path counts as
        /// relative, it is resolved through the file category's default paths.
        /// </summary>
        const string LibraryFolder = "*\\cadvilla\\";
        internal CyProgressDialog ProgressDialog;
        /// <summary>
        /// Shared import state. Every importer that reads it returns false when it is null; it maps
        /// story numbers to stories and foils, collects warnings and holds the texture list.
        /// </summary>
        internal AcpImportData context;
        readonly int[] ObjectRecordSizes = new int[] { 0xD5, 0xD9 };
        readonly int[] ElementRecordSizes = new int[] { 0x60, 0x7C, 0x98, 0xA0 };
        /// <summary>
        /// Fixed record sizes accepted for stair records; a size that is not in this list makes
        /// ImportStairs search forward for one that is.
        /// </summary>
        readonly int[] StairRecordSizes = new int[] { 0xA1, 0xAD };
        /// <summary>
        /// Lower bound for constructed window heights; a computed height of 0.2 is raised to 0.25
        /// before the casement is built.
        /// </summary>
        const double MinWindowHeight = 0.25;
        /// <summary>
        /// Upper bound on a stair record size found by searching; a larger or negative result ends
        /// the stair loop.
        /// </summary>
        const int MaxRecordSize = 0x10000;
        /// <summary>
        /// Returns false only when document, context or environment is null. A missing chunk
        /// returns true, so a story without roofs does not stop the import. Each record is a fixed
        /// header of size bytes, then a material list, an optional preferred material list,
        /// pointCount outline points and a roof data block of roofDataLength bytes.
        /// </summary>
        internal bool ImportRoofs(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            // Each story has its own chunk: story 3 reads RoofChunkBase + 0x30.
            RecordBlock block = GetBlock(RoofChunkBase + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                // The count follows an 8-byte block header.
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    // The record start is kept so that both the skip path and the end of the
                    // header can jump to start + size, whatever number of fields was parsed.
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    reader.BaseStream.Position += 4;
                    // A record that claims to reach past the stream end stops the loop, so this
                    // record and all later ones are dropped and only an error is logged.
                    if (start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    // The story number is mapped by the context; when there is no story or it has
                    // no current foil, the stream is set to start + size and the loop moves on.
                    BStory story = context.GetStory(reader.ReadInt32());
                    if (story == null || story.CurrentFoil == null)
                    {
                        reader.BaseStream.Position = start + size;
                        continue;
                    }

                    reader.ReadInt32();
                    reader.ReadInt32();
                    // pointCount and roofDataLength size the variable parts that follow the fixed
                    // header.
                    int pointCount = reader.ReadInt32();
                    int roofDataLength = reader.ReadInt32();
                    ReadBool(reader);
                    // The preferred material list is present only when both this flag and
                    // preferredMaterialsValue are positive.
                    int preferredMaterialsFlag = reader.ReadInt32();
                    reader.ReadInt32();
                    int preferredMaterialsValue = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    // The fixed header ends here, and the variable parts begin exactly at start +
                    // size.
                    reader.BaseStream.Position = start + size;

                    List<int> materials = ReadIntList(reader);
                    // When the preferred list is read it replaces the plain list for tagging,
                    // through the ?? below.
                    List<int> preferredMaterials = null;
                    if (preferredMaterialsFlag > 0 && preferredMaterialsValue > 0)
                        preferredMaterials = ReadIntList(reader);

                    Poly2 outline = new Poly2();
                    outline.Closed = true;
                    int pointIndex;
                    // The outline is closed, so the last point joins back to the first.
                    for (pointIndex = 0; pointIndex < pointCount; pointIndex++)
                        outline.AddPoint(ReadVector2(reader));

                    // Uses the registered roof shape properties for variant 0, or fresh properties
                    // filled from the dialog defaults when none are registered.
                    RoofShapeProperties properties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseRoofShape), 0) as RoofShapeProperties;
                    if (properties == null)
                    {
                        properties = new RoofShapeProperties();
                        properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    }
                    properties.Materials.InstantiateVisuMaterials(true);

                    // The 2D outline is lifted to the height of the story foil's working plane and
                    // then moved by Offset: plane z 2.8 with an Offset z of 0 gives a contour at z
                    // 2.8.
                    Poly3 contour = new Poly3(outline, story.CurrentFoil.WorkingPlane.PlanePoint.z);
                    contour.Translate(Offset);

                    BaseRoofShape roof = new BaseRoofShape(document, story, contour, properties, false);
                    // After ReadRoofData the stream is placed by the declared length, not by the
                    // bytes ReadRoofData consumed, so the next record starts correctly even if the
                    // two differ.
                    long roofDataStart = reader.BaseStream.Position;
                    RoofData roofData = ReadRoofData(reader);
                    reader.BaseStream.Position = roofDataStart + roofDataLength;
                    ApplyRoofData(roof, contour, roofData);
                    // Material ids come from the preferred list when it was read, else from the
                    // plain list.
                    AddRoofTags(roof, preferredMaterials ?? materials);
                    // Surfaces are rebuilt after the roof data and tags are applied, then the
                    // insert event fires and the solid geometry is built, before the roof is added
                    // to the story and the document.
                    roof.RebuildSurfaces(true);
                    FenviVan.BatiAEC.AECEvents.FireOnInsertBaseObject(roof, new FenviVan.BatiAEC.AECEventArgs(null, FenviVan.BatiAEC.eAECEventArgsDescription.Dependent));
                    roof.ConstructSolidGeometryEx(true, true);
                    story.AddRoof(roof);
                    // Inserted without an undo entry, like every element this importer creates.
                    document.Insert(roof, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        /// <summary>
        /// Returns false only when document, context or environment is null, and true when the
        /// chunk is missing. Each record carries two lengths: size for the fixed part and
        /// recordLength for the whole record. The dormer is placed on the roof surface hit by a
        /// vertical ray through its first point, so roofs must already be on the story foil.
        /// </summary>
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
                    // recordLength is used for the bounds check and for every jump to the next
                    // record; size only marks where the material region starts.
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

                    // Codes 0 to 6 map to dormer types below; any other code gives a warning and
                    // the record is skipped.
                    int typeCode = reader.ReadInt32();
                    reader.ReadInt32();
                    int pointCount = reader.ReadInt32();
                    // The capacity is clamped to 0..12, so a negative or large count never
                    // pre-sizes the list past the 12 point slots.
                    List<Vector2> points = new List<Vector2>(Math.Max(0, Math.Min(pointCount, 12)));
                    int pointIndex;
                    // All 12 slots are always consumed, so the stream advances the same way
                    // whatever pointCount is: with pointCount 4, four points are read and eight
                    // 8-byte slots (64 bytes) are skipped.
                    for (pointIndex = 0; pointIndex < 12; pointIndex++)
                    {
                        if (pointIndex < pointCount)
                        {
                            Vector2 point = ReadVector2(reader);
                            // Offset is applied in plan, as a 2D vector.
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
                    // Records whose fixed part is larger than 160 bytes hold one more int here.
                    if (size > 160)
                        reader.ReadInt32();

                    // At start + size the material region begins; its first materialsLength bytes
                    // are skipped before the optional id list.
                    reader.BaseStream.Position = start + size;
                    SkipBytes(reader, materialsLength);
                    List<int> materials = null;
                    if (materialsFlag > 0 && materialsValue > 0)
                        materials = ReadIntList(reader);

                    // The stream is placed at the end of the whole record before the type is
                    // checked, so the unsupported-type continue below leaves it at the next
                    // record.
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
                        // The warning is added once, however many records use unsupported codes,
                        // including negative ones.
                        context.AddWarningUnique(ResourceHelper.GetString("strDormerType7NotSupported"), true);
                        continue;
                    }

                    // The list holds the dormer properties first, then a wall and a layout
                    // properties object for each WallLocation value in enum order, so it has 1 + 2
                    // × (number of locations) entries.
                    BasePropertiesCollList propertiesList = new BasePropertiesCollList();

                    DormerShapeProperties dormerProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseDormerShape), (int)dormerType, typeof(DormerShapeProperties)) as DormerShapeProperties;
                    if (dormerProperties == null)
                    {
                        dormerProperties = new DormerShapeProperties(dormerType);
                        dormerProperties.ReadDefaults(new CyDialogDefaultsEventArgs(dormerProperties, false));
                    }
                    // Properties with no materials get default ones before their visual materials
                    // are created.
                    if (dormerProperties.Materials.Count == 0)
                        dormerProperties.CreateDefaultMaterials();
                    dormerProperties.Materials.InstantiateVisuMaterials(true);
                    propertiesList.Add(dormerProperties);

                    // For each wall location, the registered wall and layout properties are used,
                    // or new defaults when none are registered.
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

                    // Only roof surfaces with a roof surface object and no BaseDormerShape parent
                    // are candidates, so surfaces that belong to dormers are never picked as the
                    // host.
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

                    // The ray starts 1000 units above the first dormer point and points straight
                    // down; PickRoofSurface returns the surface it hits.
                    Ray ray = new Ray(new Vector3(points[0], 1000), Vector3.negativeUnitZ);
                    Vector3 pickedPoint = new Vector3();
                    AECRoofSurface pickedSurface = BaseRoofShape.PickRoofSurface(roofSurfaces, ray, ref pickedPoint);
                    if (pickedSurface != null)
                        roofSection = pickedSurface.ParentRoofSectionData;
                    // When no surface is hit there is no roof section, and the dormer is dropped
                    // without a warning.
                    if (roofSection != null)
                    {
                        Line3 referenceEdge = roofSection.ReferenceEdge;
                        Vector3 edgeDirection = referenceEdge.p2 - referenceEdge.p1;
                        // The first point is expressed relative to the roof section's reference
                        // edge, using a translation by minus the edge start and a rotation by the
                        // edge angle; an edge pointing along +y gives Atan2(5, 0) = π/2 for
                        // direction (0, 5).
                        Matrix34 edgeTransform = Matrix34.Translation(-referenceEdge.p1.x, -referenceEdge.p1.y, -referenceEdge.p1.z) *
                              Matrix34.RotationZ(Util.Atan2(edgeDirection.y, edgeDirection.x));
                        Vector2 localPosition = edgeTransform.MultPointUV(points[0].x, points[0].y, 0);

                        dormerProperties.IsCursoring = false;
                        dormerProperties.ParentSection = roofSection;
                        dormerProperties.LocalPosition = localPosition;
                        // The dormer width is the distance between the first two points: (0,0) and
                        // (1.5,0) give 1.5.
                        dormerProperties.Width = points[0].GetDistanceTo(points[1]);

                        BaseDormerShape dormer = new BaseDormerShape(document, roofSection, false, propertiesList);
                        // The shape structure must exist before its section element can be looked
                        // up; the dormer is inserted into the roof and the document only when that
                        // element exists, but tags are added either way.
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
        /// <summary>
        /// Returns false when document or context is null, and true when the chunk is missing. Each
        /// record ends at start + size + trailingLength + extraLength; this end is used both for
        /// unsupported types and after a stair is built. Points are set by SetStairInput, then
        /// ReadStairProperties reads the rest of the fixed part in stream order.
        /// </summary>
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
                    // A size outside StairRecordSizes makes SeekValidRecordSize search, within
                    // SeekLimit, for one that is; a result below zero or above MaxRecordSize ends
                    // the loop.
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
                    // trailingLength and extraLength are the bytes after the fixed part; the
                    // material list sits at the start of that region.
                    int trailingLength = reader.ReadInt32();
                    ReadBool(reader);
                    int stairType = reader.ReadInt32();
                    Vector2 firstPoint = ReadVector2(reader);
                    Vector2 secondPoint = ReadVector2(reader);
                    Vector2 thirdPoint = ReadVector2(reader);
                    reader.BaseStream.Position += 5;
                    int extraLength = reader.ReadInt32();
                    // Types 0 to 11, 14 and 15 are imported; 12 and 13 get their own warnings and
                    // any other value a general one. AddWarning is not the unique form, so each
                    // skipped record adds a warning.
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
                    // Fields depend on the record size: a size of 153 reads one more int, and a
                    // size of 161 or more also reads a bool and an int.
                    if (size >= 153)
                        reader.ReadInt32();
                    if (size >= 161)
                    {
                        ReadBool(reader);
                        reader.ReadInt32();
                    }
                    // The material ids start right after the fixed part.
                    reader.BaseStream.Position = start + size;
                    List<int> materials = ReadIntList(reader);

                    BaseStairProperties defaultProperties = Brivelin.CyCore.Application.BaseProps.FindBaseProperties(typeof(BaseStair), 0) as BaseStairProperties;
                    if (defaultProperties == null)
                    {
                        defaultProperties = new BaseStairProperties(typeof(BaseStair), 0);
                        defaultProperties.ReadDefaults(new CyDialogDefaultsEventArgs(defaultProperties, false));
                    }
                    defaultProperties.Materials.InstantiateVisuMaterials(true);

                    // Edits go to the object returned by Clone, not to the registered defaults
                    // found above.
                    BaseStairProperties stairProperties = defaultProperties.Clone() as BaseStairProperties;
                    // SetStairInput must run before ReadStairProperties: for types 14 and 15,
                    // ReadStairPolygon uses the first input point, already moved by Offset, as the
                    // origin of the polygon it reads.
                    this.SetStairInput(stairProperties, stairType, firstPoint, secondPoint, thirdPoint, story.CurrentFoil.WorkingPlane.PlanePoint.z);
                    ReadStairProperties(stairProperties, stairType, reader);

                    // For the two count-based stair types, the walking line is built to get its
                    // length, and the step count, step height and going are recomputed from the
                    // height and that length; if the curves or the ratio cannot be computed, the
                    // values read stay as they are. Landing types get zero steps.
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
                    // The tag list is made here with room for 5 tags, and AddStairTags then adds
                    // to this same list.
                    stair.Tag = new ObjectTagList(5);
                    AddStairTags(stair, materials);

                    TextProperties textProperties = new TextProperties(typeof(BStairText), 0);
                    textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                    textProperties.Angle = textAngle;
                    textProperties.TextData.CopyValuesFrom(textData);
                    textProperties.CreateFontObject();
                    // The stair text is created with the stair as its parent before the stair is
                    // inserted.
                    BStairText stairText = new BStairText(document, stair, null, textProperties);

                    document.Insert(stair, story.CurrentFoil, Document.UndoMode.WithoutUndo);

                    // The aperture is created after the stair is in the document.
                    stair.CreateAndInsertAperture();

                    // A text that is not auto-placed is taken out of the view manager, given a
                    // fixed angle and a position of Offset plus the stored position, and put back,
                    // so the view sees only the final state.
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
        /// <summary>
        /// Cuts polygon holes into existing ceilings. Returns false when document or context is
        /// null, and true when the chunk is missing. Each record is a fixed part of size bytes
        /// followed by an outline of outlineLength bytes, and start + size + outlineLength is the
        /// next record.
        /// </summary>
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
                    // This IsValidRecordSize overload checks against the chunk base. On failure
                    // SearchValidRecordSize looks for a valid size from the record start; a
                    // negative result ends the loop, and otherwise one more int is read, as in the
                    // normal path after size.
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

                    // A foil that cannot be resolved skips the whole record, outline included.
                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    int outlineLength = reader.ReadInt32();
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size + outlineLength;
                        continue;
                    }

                    reader.ReadInt32();
                    reader.BaseStream.Position = start + size;
                    // An outline that cannot be read ends the loop, so no later holes in this
                    // chunk are imported.
                    Poly2 outline = ReadPoly(reader, null);
                    if (outline == null)
                        break;

                    // The outline is moved by Offset before the search, so the ceiling lookup at
                    // its centroid uses document coordinates.
                    outline.Translate(Offset.x, Offset.y);

                    BaseCeiling ceiling = null;
                    BEnvironment environment = AECManager.GetEnvironment(document);
                    if (environment != null)
                        ceiling = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, foil, typeof(BaseCeiling), outline.GetCentroid()) as BaseCeiling;
                    if (ceiling != null)
                    {
                        // Properties for hole variant 1 are used; when none are registered a
                        // single polygon-hole properties object is used.
                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseHole), 1);
                        if (propertiesList.Count == 0)
                            propertiesList.Add(new BaseHoleProperties(HoleType.POLY_HOLE));

                        // The hole centre lies halfway through the ceiling slab: plane z 2.8,
                        // level 0 and thickness 0.2 give 2.8 + 0 + 0.1 = 2.9.
                        double centerZ = foil.WorkingPlane.PlanePoint.z + ceiling.CeilingProps.Level + 0.5 * ceiling.CeilingProps.Thickness;
                        Vector3 center = new Vector3(outline.GetCenter(), centerZ);
                        BBox2 bounds = outline.GetBBox();
                        // The outline is recentred so its bounding box centre is at the origin: a
                        // box with min (3,4) and size 2 × 1 is moved by (-4, -4.5). The plan
                        // centre was taken before this move and goes into the transform instead.
                        outline.Translate(-bounds.min.x - 0.5 * bounds.Width, -bounds.min.y - 0.5 * bounds.Height);

                        BaseOpeningElementContour contour = new BaseOpeningElementContour();
                        contour.Origin.CopyValuesFrom(outline.Points[0]);
                        contour.AddPoly(outline);

                        Transform3D transform = new Transform3D();
                        transform.Move(center);

                        BaseHole hole = new BaseHole(document, ceiling, contour, transform, Vector3.unitZ, propertiesList, HoleType.POLY_HOLE, false);

                        // The ceiling leaves the view manager while the hole becomes its child and
                        // is inserted, then goes back; afterwards the hole adds its opening to the
                        // floor above.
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
        /// <summary>
        /// Creates dashed point-to-point guide lines. Returns false when document or context is
        /// null, and true when the chunk is missing. Records hold a ray flag, two plan points, a
        /// pen style code, a colour and a one-byte story number, and each ends at start + size.
        /// </summary>
        internal bool ImportGuides(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(id_REC_60000 + (uint)(storyIndex * 0x10));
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
                    // Here the story number is a single byte, while the roof, stair and
                    // ceiling-hole chunks store it as an int.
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
                    // The found properties object is changed directly: the type and line type are
                    // fixed, while the pen style mapped by GetPenStyle and the colour come from
                    // the record.
                    properties.GuideType = GuideType.ToPoint;
                    properties.LineType = GuideLineType.Dashed;
                    properties.LineProps.PenStyle = GetPenStyle(penStyleCode);
                    properties.LineProps.LineColor = lineColor;

                    // Both points are lifted to the foil's plane height and moved by the 3D
                    // Offset.
                    Vector3 pointA = new Vector3(planPointA, foil.WorkingPlane.PlanePoint.z);
                    pointA.Translate(Offset);
                    Vector3 pointB = new Vector3(planPointB, foil.WorkingPlane.PlanePoint.z);
                    pointB.Translate(Offset);

                    // With the ray flag set, the guide extends as a ray; otherwise it is a single
                    // segment.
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
        /// <summary>
        /// Creates free text elements. Returns false when document or context is null, and true
        /// when the chunk is missing. Each record is a fixed part of size bytes followed by
        /// textLength + 1 bytes of text, and the next record starts at start + size + textLength +
        /// 1.
        /// </summary>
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
                    // The text formatting and angle come first, then the plan position, the story
                    // byte and the text length.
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

                    // The text begins 8 bytes after the length field, and textLength + 1 bytes are
                    // read for it.
                    reader.BaseStream.Position += 8;
                    string text = ReadFixedString(reader, textLength + 1);

                    // The registered text properties for BText are used, or fresh defaults; text,
                    // angle and formatting are then set on them before the font object is created.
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
        /// <summary>
        /// Shared by chunk families that hold openings: chunkBase picks the family, and the story
        /// offset is added to it. After the size checks, each record's opening type decides the
        /// reader: 2 goes to ImportWindow, 3 to ImportDoor, and any other type only adds a warning.
        /// The called reader consumes the rest of the record.
        /// </summary>
        internal bool ImportOpenings(Document document, int storyIndex, uint chunkBase)
        {
            if (document == null || context == null)
                return false;

            uint chunkId = chunkBase + (uint)(storyIndex * 0x10);
            RecordBlock block = GetBlock(chunkId);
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
                    // Size validation and the recovery search use the chunk base, as in
                    // ImportCeilingHoles.
                    if (!IsValidRecordSize(size, chunkBase))
                    {
                        size = SearchValidRecordSize(reader, start, chunkBase);
                        if (size < 0)
                            break;
                        reader.ReadInt32();
                    }

                    int openingType = reader.ReadInt32();
                    switch (openingType)
                    {
                        default: context.AddWarning(string.Format(ResourceHelper.GetString("strWarningUnknownOpening"), openingType)); continue;
                        case 2: ImportWindow(document, null, reader); continue;
                        case 3: this.ImportDoor(document, reader); continue;
                    }
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        /// <summary>
        /// Refills the context's texture list from the library chunk. Unlike the per-story
        /// importers, a missing chunk returns false.
        /// </summary>
        internal bool ImportLibraryNames()
        {
            if (context == null)
                return false;

            RecordBlock block = GetBlock(LibraryChunk);
            if (block == null)
                return false;

            // The list is cleared first, so calling this again does not add duplicates.
            context.Textures.Clear();
            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    int size = reader.ReadInt32();
                    long end = start + size;

                    short id = reader.ReadInt16();
                    reader.ReadInt16();
                    ReadBool(reader);

                    reader.ReadInt32();
                    // The name takes up all bytes left in the record: if 12 bytes remain before
                    // end, a 12-byte string is read. This also leaves the stream at the next
                    // record.
                    int nameLength = (int)(end - reader.BaseStream.Position);
                    string name = ReadFixedString(reader, nameLength);
                    if (!name.Contains(AcoExtension))
                        context.Textures.Add(new NamedFile(id, name));
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        /// <summary>
        /// Walks the record chunk only to check that every record fits in the stream; nothing is
        /// created. Returns false when context is null or the chunk is missing.
        /// </summary>
        internal bool SkipRecords()
        {
            if (context == null)
                return false;

            RecordBlock block = GetBlock(RecordChunk);
            if (block == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                // Two header ints are read here, in place of the seek to offset 8 used elsewhere.
                reader.ReadInt32();
                reader.ReadInt32();

                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;

                    int size = reader.ReadInt32();
                    reader.ReadInt32();
                    reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    // Each record takes size plus a trailing tailLength bytes, and the sum must
                    // stay inside the stream or the walk stops with an error log.
                    if (start + size + tailLength > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    reader.BaseStream.Position = start + size + tailLength;
                }
            }
            finally
            {
                block.Close();
            }

            return true;
        }
        /// <summary>
        /// Reads opening groups for one story. Returns false only when document is null, and true
        /// when the chunk is missing. There is no per-group start or size here, so each
        /// ReadOpeningGroup call must leave the stream exactly at the next group.
        /// </summary>
        internal bool ImportOpeningGroups(Document document, int storyIndex)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(id_REC_30000 + (uint)(storyIndex * 0x10));
            if (block == null)
                return true;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.ReadInt32();
                reader.ReadInt32();
                // A fixed header comes before the group count, and skipLength bytes of extra
                // header are passed over after it.
                reader.ReadInt32(); SkipBlock28(reader);
                reader.BaseStream.Position += 13;
                reader.ReadInt32();
                int count = reader.ReadInt32();
                int skipLength = reader.ReadInt32();
                reader.ReadSingle(); reader.ReadInt32(); reader.ReadInt32(); reader.BaseStream.Position += 4;
                reader.BaseStream.Position += skipLength;
                for (int index = 0; index < count; index++)
                    this.ReadOpeningGroup(reader, storyIndex, null);
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        /// <summary>
        /// Walks the record chunk the same way SkipRecords does, but without the bounds check. A
        /// read past the stream end throws, which is logged, and the method returns false. Returns
        /// false also when document is null or the chunk is missing.
        /// </summary>
        internal bool ValidateRecords(Document document)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(RecordChunk);
            if (block == null)
                return false;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    // Each record is 8 bytes, an int, a tailLength int and tailLength further
                    // bytes; the size field is not used to step.
                    reader.BaseStream.Position += 8;
                    reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    reader.BaseStream.Position += tailLength;
                }
            }
            catch (Exception ex)
            {
                Logging.Log(this, ex);
                return false;
            }
            finally
            {
                block.Close();
            }

            return true;
        }
        /// <summary>
        /// Applies stored room label settings to rooms already in the document: text formatting,
        /// label flags, a fixed text position and the room name. Returns false when document, chunk
        /// or environment is missing. Each record ends at start + size + nameLength + tailLength,
        /// and that offset is used by every skip path.
        /// </summary>
        internal bool ImportRoomLabels(Document document)
        {
            if (document == null)
                return false;

            RecordBlock block = GetBlock(RoomLabelChunk);
            if (block == null)
                return false;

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
                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    int nameLength = reader.ReadInt32();
                    int tailLength = reader.ReadInt32();
                    if (foil == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }

                    int roomId = reader.ReadInt32();
                    // The room is found through the room-wall links stored in wall tags, so walls
                    // and rooms must already be imported and linked.
                    BRoom room = FindRoom(foil, roomId);
                    RoomProperties roomProperties = room != null ? room.Props : null;
                    if (room == null || roomProperties == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }
                    BRoomText roomText = room.FindChildText();
                    ChildTextProperties childTextProperties = roomText != null ? roomText.ChildTextProps : null;
                    TextProperties textProperties = roomText != null ? roomText.TextProps : null;
                    // Records whose room has no child text or text properties are skipped; these
                    // checks all happen before the text leaves the view manager, so no reinsertion
                    // is needed on these paths.
                    if (roomText == null || childTextProperties == null || textProperties == null)
                    {
                        reader.BaseStream.Position = start + size + nameLength + tailLength;
                        continue;
                    }

                    // The room text stays out of the view manager until all changes are made, and
                    // goes back in after FireAppliedData.
                    document.ViewManRemove(roomText, false);

                    double angle;
                    TextData textData = ReadTextDataWithAngle(reader, out angle);
                    textProperties.Angle = angle;
                    textProperties.TextData.CopyValuesFrom(textData);
                    textProperties.CreateFontObject();

                    RoomLabelProperties labelProperties = room.LabelProps;
                    if (labelProperties != null)
                        labelProperties.RoomLabels = GetRoomLabelFlags(reader.ReadInt32());
                    else
                        reader.BaseStream.Position += 4;

                    Vector2 position = ReadVector2(reader);
                    // Auto-placement is turned off so the stored position, moved by Offset, stays
                    // where it is put.
                    childTextProperties.AutoPlace = false;
                    roomText.Transformation.MoveTo(new Vector2(Offset) + position);
                    reader.BaseStream.Position += 4;
                    reader.BaseStream.Position += 4;

                    reader.BaseStream.Position = start + size;
                    // The room name lies after the fixed part, at start + size.
                    roomProperties.ObjectName = ReadFixedString(reader, nameLength);

                    reader.BaseStream.Position = start + size + nameLength + tailLength;

                    roomText.FireAppliedData(null);
                    document.ViewManInsert(roomText, false);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }
        /// <summary>
        /// Translation added to every imported coordinate: as a 3D vector for contours and points,
        /// and as new Vector2(Offset) for plan positions.
        /// </summary>
        Vector3 Offset { get; }
        /// <summary>
        /// Builds one window from the stream and returns it, or null when a prerequisite or host is
        /// missing. When the first int is 0xFEBE, a flag chooses an object-file window (a roof
        /// window placed on a roof crease, or a wall window) or a constructed window. Any other
        /// value gives null after two ints. position is changed in place: z is raised by the
        /// parapet and half the height, and x and y are moved onto the wall centre line.
        /// </summary>
        BaseOpening CreateWindow(Document document, BinaryReader reader, BStory story, Vector3 position)
        {
            if (document == null || context == null || reader == null || !reader.BaseStream.CanRead)
                return null;

            BEnvironment environment = AECManager.GetEnvironment(document);
            if (environment == null)
                return null;

            BaseOpening opening = null;
            int magic = reader.ReadInt32();
            reader.ReadInt32();
            if (magic == 0xFEBE)
            {
                bool hasObjectFile = ReadBool(reader);
                bool isRoofWindow = ReadBool(reader);
                reader.ReadUInt32();
                if (hasObjectFile)
                {
                    if (isRoofWindow)
                    {
                        reader.ReadInt32(); ReadBool(reader); ReadBool(reader); ReadBool(reader); ReadBool(reader);
                        reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle();
                        float width = reader.ReadSingle(); float height = reader.ReadSingle(); reader.ReadSingle();
                        int filePathLength = reader.ReadInt32();
                        string filePath = ReadFixedString(reader, filePathLength);

                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseRoofWindow), 0);
                        if (propertiesList == null)
                            return null;

                        BaseRoofWindowProperties roofWindowProperties = propertiesList.GetTypedObject(typeof(BaseRoofWindowProperties)) as BaseRoofWindowProperties;
                        if (roofWindowProperties == null)
                            return null;

                        roofWindowProperties.Width = Util.Round(width);
                        roofWindowProperties.Height = Util.Round(height);

                        // The library name is lowercased before the extension swap, so an
                        // upper-case extension also matches: "C:\\lib\\Dach.ACO" becomes
                        // "dach.aco" and then "dach.cyg".
                        string fileName = Path.GetFileName(filePath).ToLower();
                        string objectFile = Path.Combine(LibraryFolder, fileName.Replace(AcoExtension, CygExtension));
                        IFileTypeCategory category = IOManager.IOCategories[AECCategoryType.BaseRoofWindow];
                        // A relative object path is resolved through the roof window category's
                        // default paths; otherwise it is used as it stands.
                        if (PathListItem.IsRelativePath(objectFile) && category != null)
                            roofWindowProperties.ObjectFile = category.DefaultPaths.GetAbsolutePath(objectFile);
                        else
                            roofWindowProperties.ObjectFile = objectFile;

                        Vector3 normal = null;
                        BaseRoofCrease crease = null;
                        // The first crease surface in the story's building that contains the
                        // position gives the host crease and the window normal, which is the
                        // surface plane normal inverted; both loops stop at that match.
                        BaseObjectCollList creases = environment.GetObjects(ObjectSearchScope.StoryAndViews, story.Building, typeof(BaseRoofCrease), true);
                        foreach (IBaseObject item in creases)
                        {
                            BaseRoofCrease candidate = item as BaseRoofCrease;
                            CyRoofCrease creaseReference = candidate.CreaseProperties.Data.CreaseReference as CyRoofCrease;
                            if (creaseReference != null && creaseReference.Surfaces.Count > 0)
                                foreach (Poly3 surface in creaseReference.Surfaces)
                                    if (surface.IsPointInside(position, true, true))
                                    {
                                        Plane plane = surface.GetPolygonPlane();
                                        normal = plane.Normal.Inverted();
                                        crease = candidate;
                                        break;
                                    }
                            if (crease != null)
                                break;
                        }
                        // With no crease surface under the position there is no host, and no roof
                        // window is made.
                        if (crease == null)
                            return null;

                        // The host roof shape leaves the view manager while the roof window is
                        // added as its child and inserted, then goes back.
                        document.ViewManRemove(crease.ParentRoofShape, false);
                        Transform3D transform = new Transform3D();
                        // The window is rotated about Z to face its normal and then moved to the
                        // position.
                        transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                        transform.MoveTo(position);
                        BaseRoofWindow roofWindow = new BaseRoofWindow(document, crease.ParentRoofShape, transform, normal, propertiesList, false);
                        crease.ParentRoofShape.AddChildElement(roofWindow, false);
                        document.Insert(roofWindow, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                        document.ViewManInsert(crease.ParentRoofShape, false);
                        opening = roofWindow;
                    }
                    else
                    {
                        BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindow), 0);
                        if (propertiesList == null)
                            return null;

                        BaseWindowProperties windowProperties = propertiesList.GetTypedObject(typeof(BaseWindowProperties)) as BaseWindowProperties;
                        SillProperties sillProperties = propertiesList.GetTypedObject(typeof(SillProperties)) as SillProperties;
                        if (windowProperties == null || sillProperties == null)
                            return null;

                        bool flagA = ReadBool(reader);
                        bool flagB = ReadBool(reader);
                        bool noInsideSill = ReadBool(reader);
                        bool noOutsideSill = ReadBool(reader);
                        // A set flag means that sill is left out; otherwise a custom sill is used.
                        sillProperties.Inside.Type = noInsideSill ? SillType.None : SillType.Custom1;
                        sillProperties.Outside.Type = noOutsideSill ? SillType.None : SillType.Custom1;

                        windowProperties.Width = Util.Round(reader.ReadSingle());
                        windowProperties.Height = Util.Round(reader.ReadSingle());
                        // The parapet height includes the story's floor height preset, and the
                        // window centre sits half its height above that: parapet 0.9 with preset
                        // 0.1 gives 1.0, and with height 1.2 z rises by 1.0 + 0.6 = 1.6.
                        windowProperties.ParapetHeight = AddFloorHeight(story, Util.Round(reader.ReadSingle()));
                        position.z += windowProperties.ParapetHeight + 0.5 * windowProperties.Height;

                        int filePathLength = reader.ReadInt32();
                        string filePath = ReadFixedString(reader, filePathLength);
                        string fileName = Path.GetFileName(filePath).ToLower();
                        string objectFile = Path.Combine(LibraryFolder, fileName.Replace(AcoExtension, CygExtension));
                        IFileTypeCategory category = IOManager.IOCategories[AECCategoryType.BaseWindow];
                        if (PathListItem.IsRelativePath(objectFile) && category != null)
                            windowProperties.ObjectFile = category.DefaultPaths.GetAbsolutePath(objectFile);
                        else
                            windowProperties.ObjectFile = objectFile;

                        // Two length-prefixed blocks are skipped so the stream reaches the end of
                        // this layout.
                        int firstSkipLength = reader.ReadInt32();
                        reader.BaseStream.Position += firstSkipLength;
                        int secondSkipLength = reader.ReadInt32();
                        reader.BaseStream.Position += secondSkipLength;

                        // The host wall is the one at the window's plan position; without a wall
                        // no window is made.
                        BaseWall wall = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, story.CurrentFoil, typeof(BaseWall), new Vector2(position)) as BaseWall;
                        if (wall == null)
                            return null;

                        // The normal comes from wall side 2, and the position is moved onto the
                        // wall centre line, keeping its raised z.
                        Vector3 normal = wall.WallSides[WallSideType.Side2].GetNormal();
                        Vector3 foot = wall.CenterLine.PerpendicularPoint(position);
                        position.x = foot.x;
                        position.y = foot.y;

                        Transform3D transform = new Transform3D();
                        transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                        transform.MoveTo(position);

                        BaseWindow window = new BaseWindow(document, wall, transform, normal, propertiesList, false);
                        // The tag keeps the two leading flags of this layout for later use, with
                        // property index 0.
                        WindowTag tag = new WindowTag();
                        tag.PropertyIndex = 0;
                        tag.FlagB = flagB;
                        tag.FlagA = flagA;
                        window.Tag = new ObjectTagList(tag);

                        wall.AddChildElement(window, false);

                        TextProperties textProperties = new TextProperties(typeof(BSillText), 0);
                        textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                        WindowRepresentationProperties representationProperties = window.WindowRepresentationProps;
                        // A sill text is created only when the representation shows sill texts;
                        // the representation is then set to detail.
                        if (representationProperties != null && representationProperties.ShowSillText)
                            new BSillText(document, window, null, textProperties);

                        if (representationProperties != null)
                            representationProperties.RepresentationType = OpeningRepresentationType.Detail;

                        document.Insert(window, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                        opening = window;
                    }
                }
                else
                {
                    BasePropertiesCollList propertiesList = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseWindowConstruction), 0);
                    if (propertiesList == null)
                        return null;

                    WindowConstructionProperties constructionProperties = propertiesList.GetTypedObject(typeof(WindowConstructionProperties)) as WindowConstructionProperties;
                    SillProperties sillProperties = propertiesList.GetTypedObject(typeof(SillProperties)) as SillProperties;
                    if (constructionProperties == null || sillProperties == null)
                        return null;

                    // Stays 0 unless the window type is 10; together with it, it decides whether
                    // an embedded construction text is read.
                    int afmLength = 0;
                    new string(reader.ReadChars(15));
                    int windowType = reader.ReadInt32();
                    reader.BaseStream.Position += 4;
                    // Types 3, 5, 6 and 10 each have their own layout; for any other type no
                    // type-specific bytes are read and the construction is left as registered.
                    switch (windowType)
                    {
                        case 3:
                            {
                                // Values are scaled by 0.01 and rounded to 5 digits: 125.0 becomes
                                // 1.25.
                                constructionProperties.Height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseBottom = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 8;
                                reader.BaseStream.Position += 280;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, archRiseTop, archRiseBottom);
                                break;
                            }
                        case 5:
                            {
                                double firstHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double secondHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                // The larger of the two heights is used: 1.10 and 1.35 give 1.35.
                                constructionProperties.Height = Util.Max(firstHeight, secondHeight);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                double archRiseTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 88;
                                reader.BaseStream.Position += 200;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, archRiseTop, 0);
                                break;
                            }
                        case 6:
                            {
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                double firstExtraHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 32;
                                int useFirstExtraHeight = reader.ReadInt32();
                                reader.BaseStream.Position += 28;
                                double height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                reader.BaseStream.Position += 8;
                                double secondExtraHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 24;
                                int useSecondExtraHeight = reader.ReadInt32();
                                reader.BaseStream.Position += 12;
                                reader.BaseStream.Position += 144;

                                // The height is the base height plus each extra height whose flag
                                // is non-zero: 1.0 plus 0.3 with a set flag plus 0.2 with a zero
                                // flag gives 1.3.
                                constructionProperties.Height = height;
                                if (useFirstExtraHeight != 0)
                                    constructionProperties.Height += firstExtraHeight;
                                if (useSecondExtraHeight != 0)
                                    constructionProperties.Height += secondExtraHeight;
                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, 0, 0);
                                break;
                            }
                        case 10:
                            {
                                reader.BaseStream.Position += 4;
                                // Length of the embedded construction text read near the end of
                                // the record.
                                afmLength = reader.ReadInt32();

                                constructionProperties.Height = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                reader.BaseStream.Position += 16;
                                reader.BaseStream.Position += 280;

                                if (constructionProperties.Height < MinWindowHeight)
                                    constructionProperties.Height = MinWindowHeight;

                                this.SetupConstruction(constructionProperties.Construction, constructionProperties.Width, constructionProperties.Height, 0, 0);
                                break;
                            }
                    }
                    reader.BaseStream.Position += 8;

                    double parapetHeight = Util.Round(0.01 * reader.ReadDouble(), 5);
                    // As in the object-file layout, the parapet includes the floor height preset,
                    // and the centre is raised by the parapet plus half the height.
                    constructionProperties.ParapetHeight = AddFloorHeight(story, parapetHeight);
                    position.z += constructionProperties.ParapetHeight + 0.5 * constructionProperties.Height;

                    reader.BaseStream.Position += 80;

                    // One flag sets both sills: zero leaves them out, and any other value gives
                    // custom sills.
                    long sillFlag = reader.ReadInt32();
                    sillProperties.Inside.Type = (sillFlag == 0) ? SillType.None : SillType.Custom1;
                    sillProperties.Outside.Type = (sillFlag == 0) ? SillType.None : SillType.Custom1;

                    reader.BaseStream.Position += 12;

                    // 1 sets a left rabbet, 2 a right one, and any other value none; without
                    // opening properties the type is read but not used.
                    int rabbetType = reader.ReadInt32();
                    BaseOpeningProperties openingProperties = propertiesList.GetTypedObject(typeof(BaseOpeningProperties)) as BaseOpeningProperties;
                    if (openingProperties != null)
                    {
                        openingProperties.RabbetType = RabbetType.None;
                        if (rabbetType == 1)
                            openingProperties.RabbetType = RabbetType.Left;
                        else if (rabbetType == 2)
                            openingProperties.RabbetType = RabbetType.Right;
                    }
                    reader.BaseStream.Position += 12;
                    if (openingProperties != null)
                    {
                        openingProperties.RabbetDepth = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetLeft = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetRight = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetTop = Util.Round(0.01 * reader.ReadDouble(), 5);
                        openingProperties.RabbetBottom = Util.Round(0.01 * reader.ReadDouble(), 5);
                    }
                    else
                        reader.BaseStream.Position += 40;

                    reader.BaseStream.Position += 96;
                    reader.BaseStream.Position += 16;
                    reader.BaseStream.Position += 8;
                    // Types 3, 5 and 6 store the frame profile depth and width; other types skip
                    // those two doubles.
                    switch (windowType)
                    {
                        case 3:
                        case 5:
                        case 6:
                            {
                                constructionProperties.Construction.Frame.Profile.Depth = Util.Round(0.01 * reader.ReadDouble(), 5);
                                constructionProperties.Construction.Frame.Profile.Width = Util.Round(0.01 * reader.ReadDouble(), 5);
                                break;
                            }
                        default:
                            {
                                reader.BaseStream.Position += 16;
                                break;
                            }
                    }

                    double depthOffset = Util.Round(0.01 * reader.ReadDouble(), 5); // fDepthOffset
                    double overlap = Util.Round(0.01 * reader.ReadDouble(), 5); // fOverlap

                    // SetupConstruction added one casement. Type 3 gives it a fixed profile and
                    // the offset and overlap read above, replacing the defaults; types 5 and 6
                    // build no casement frame.
                    foreach (Casement casement in constructionProperties.Construction.Casements)
                    {
                        if (windowType == 3)
                        {
                            casement.Profile.Depth = 0.04;
                            casement.Profile.Width = 0.06;
                            casement.DepthOffset = depthOffset;
                            casement.Overlap = overlap;
                        }
                        else if (windowType == 5 || windowType == 6)
                            casement.CreateFrame = false;
                    }

                    reader.BaseStream.Position += 8;
                    reader.BaseStream.Position += 8;
                    reader.BaseStream.Position += 112;

                    // Both sills get the same fixed geometry: a right angle, 0.05 depth extension,
                    // no side extension and 0.03 thickness.
                    sillProperties.Inside.Angle = Math.PI / 2;
                    sillProperties.Inside.BottomUsesAngle = false;
                    sillProperties.Inside.ExtendDepth = 0.05;
                    sillProperties.Inside.ExtendLeft = 0;
                    sillProperties.Inside.ExtendRight = 0;
                    sillProperties.Inside.Thickness = 0.03;

                    sillProperties.Outside.Angle = Math.PI / 2;
                    sillProperties.Outside.BottomUsesAngle = false;
                    sillProperties.Outside.ExtendDepth = 0.05;
                    sillProperties.Outside.ExtendLeft = 0;
                    sillProperties.Outside.ExtendRight = 0;
                    sillProperties.Outside.Thickness = 0.03;

                    reader.BaseStream.Position += 40;

                    // For type 10 with embedded text, the text is split at '#' into lines, written
                    // to a temporary file, loaded with the construction loader for ".x.afm", and
                    // copied into the properties; the file is deleted after loading. Without that
                    // loader a single warning is added.
                    if (windowType == 10 && afmLength > 0)
                    {
                        reader.BaseStream.Position += 136;

                        IConstructionLoader loader = IOManager.FindLoaderByExtension(".x.afm") as IConstructionLoader;
                        if (loader != null)
                        {
                            string afmText = ReadString(reader, afmLength);
                            string[] afmLines = afmText.Split(new char[] { '#' });

                            string tempFile = Path.GetTempFileName();
                            File.WriteAllLines(tempFile, afmLines);

                            Construction construction = loader.Load(tempFile);
                            File.Delete(tempFile);
                            if (construction != null)
                                constructionProperties.Construction.CopyValuesFrom(construction);
                        }
                        else
                            context.AddWarningUnique(ResourceHelper.GetString("strWarningNoAfmImport"), true);
                    }

                    // As for object-file windows, a wall at the plan position is required, and the
                    // window is moved onto its centre line facing side 2.
                    BaseWall wall = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, story.CurrentFoil, typeof(BaseWall), new Vector2(position)) as BaseWall;
                    if (wall == null)
                        return null;

                    Vector3 normal = wall.WallSides[WallSideType.Side2].GetNormal();
                    Vector3 foot = wall.CenterLine.PerpendicularPoint(position);
                    position.x = foot.x;
                    position.y = foot.y;

                    Transform3D transform = new Transform3D();
                    transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
                    transform.MoveTo(position);

                    BaseWindowConstruction window = new BaseWindowConstruction(document, wall, transform, normal, propertiesList, false);
                    WindowTag tag = new WindowTag();
                    tag.PropertyIndex = 0;
                    window.Tag = new ObjectTagList(tag);
                    wall.AddChildElement(window, false);

                    TextProperties textProperties = new TextProperties(typeof(BSillText), 0);
                    textProperties.ReadDefaults(new CyDialogDefaultsEventArgs(textProperties, false));
                    WindowRepresentationProperties representationProperties = window.WindowRepresentationProps;
                    if (representationProperties != null && representationProperties.ShowSillText)
                        new BSillText(document, window, null, textProperties);

                    if (representationProperties != null)
                        representationProperties.RepresentationType = OpeningRepresentationType.Detail;

                    document.Insert(window, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                    opening = window;
                }
            }
            return opening;
        }
        /// <summary>
        /// Fills the stair input polygon from the three stored points at floor level and sets the
        /// stair type and the side. Types come in pairs: the even code of a pair gives
        /// ByRiserAndTreadCount (or WithLanding), the odd code ByHeightAndGoing (or
        /// MultipleLandings). For types 12, 13 or others the polygon stays empty and the type is
        /// unchanged. The polygon is moved by Offset at the end.
        /// </summary>
        void SetStairInput(BaseStairProperties properties, int stairType, Vector2 firstPoint, Vector2 secondPoint, Vector2 thirdPoint, double floorLevel)
        {
            properties.InputPolygon = new Poly3();

            // When the third point lies left of the line from the first to the second point, the
            // input mode is Right; otherwise it is Left.
            if (thirdPoint.OnLeftSide(firstPoint, secondPoint))
                properties.InputMode = eStairSide.Right;
            else
                properties.InputMode = eStairSide.Left;

            if (stairType == 0 || stairType == 1)
            {
                properties.StairType = (stairType == 0) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(secondPoint, floorLevel));
            }
            else if (stairType == 2 || stairType == 3)
            {
                properties.StairType = (stairType == 2) ? eStairType.WithLanding : eStairType.MultipleLandings;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(secondPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(thirdPoint, floorLevel));
            }
            else if (stairType == 4 || stairType == 5)
            {
                properties.StairType = (stairType == 4) ? eStairType.WithLanding : eStairType.MultipleLandings;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(secondPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(thirdPoint, floorLevel));

                // The fourth corner completes a parallelogram: first (0,0), second (3,0) and third
                // (3,1) give (0,1), and the landing distance is |second − third| = 1.
                Vector2 fourthPoint = firstPoint + (thirdPoint - secondPoint);
                properties.InputPolygon.Points.Add(new Vector3(fourthPoint, floorLevel));

                properties.MinDistanceToNextLanding = secondPoint.GetDistanceTo(thirdPoint);
            }
            else if (stairType == 6 || stairType == 7)
            {
                properties.StairType = (stairType == 6) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(secondPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(thirdPoint, floorLevel));
            }
            else if (stairType == 8 || stairType == 9)
            {
                properties.StairType = (stairType == 8) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                // The arc centre uses the same parallelogram rule. With first (2,0), second (2,2)
                // and third (0,2) the centre is (0,0); the angle of (2,0) is 0, both distances are
                // 2, and so both radii are |2·1 + 0| = 2, giving a quarter circle of radius 2 from
                // (2,0) to (0,2).
                Vector2 center = firstPoint + (thirdPoint - secondPoint);
                double angle = (firstPoint - center).Angle;
                double firstDistance = center.GetDistanceTo(firstPoint);
                double thirdDistance = center.GetDistanceTo(thirdPoint);
                double radiusX = Util.Abs(Util.Cos(angle) * firstDistance + Util.Sin(angle) * thirdDistance);
                double radiusY = Util.Abs(Util.Cos(angle) * thirdDistance + Util.Sin(angle) * firstDistance);
                Arc2 arc = new Arc2(center, radiusX, radiusY, firstPoint, thirdPoint);
                Poly2 polygon = arc.Discretize(false);
                foreach (Vector2 point in polygon.Points)
                    properties.InputPolygon.Points.Add(new Vector3(point, floorLevel));
            }
            else if (stairType == 10 || stairType == 11)
            {
                properties.StairType = (stairType == 10) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(secondPoint, floorLevel));
                properties.InputPolygon.Points.Add(new Vector3(thirdPoint, floorLevel));
                Vector2 fourthPoint = firstPoint + (thirdPoint - secondPoint);
                properties.InputPolygon.Points.Add(new Vector3(fourthPoint, floorLevel));
            }
            else if (stairType == 14 || stairType == 15)
            {
                properties.StairType = (stairType == 14) ? eStairType.ByRiserAndTreadCount : eStairType.ByHeightAndGoing;
                properties.InputPolygon.Points.Add(new Vector3(firstPoint, floorLevel));
            }

            // Moved by Offset after all points are added, so the first point, used as origin by
            // ReadStairPolygon, is already in document coordinates.
            properties.InputPolygon.Translate(Offset);
        }
        /// <summary>
        /// Skips two header ints, then reads count ints. The capacity is limited to the ints left
        /// in the stream: with 20 bytes left and a count of 1000 it is 5. The loop still reads
        /// count values, so a count larger than the remaining data makes BinaryReader throw at the
        /// stream end. A null reader gives null.
        /// </summary>
        static List<int> ReadIntList(BinaryReader reader)
        {
            if (reader == null)
                return null;

            reader.ReadInt32();
            reader.ReadInt32();
            int count = reader.ReadInt32();
            long remaining = (reader.BaseStream.Length - reader.BaseStream.Position) / sizeof(int);
            List<int> values = new List<int>((int)Math.Max(0, Math.Min(count, remaining)));
            for (int index = 0; index < count; index++)
                values.Add(reader.ReadInt32());

            return values;
        }
        /// <summary>
        /// Adds material tags to an opening, using materials[0] for the body and the following ids
        /// for the sill edges; it returns with no tags for a null opening or an empty list. An
        /// object opening tags property 0 and moves the second sill edge to materials[3]; a
        /// construction opening tags edge 0. With an object opening and 3 materials, sill edge 1
        /// needs index 3 and is skipped.
        /// </summary>
        static void AddOpeningTags(BaseOpening opening, List<int> materials)
        {
            if (opening == null || materials == null || materials.Count == 0)
                return;

            ObjectTagList tags = opening.Tag as ObjectTagList;
            if (tags == null)
            {
                tags = new ObjectTagList(materials.Count);
                opening.Tag = tags;
            }

            int sillEdge0MaterialIndex = 1;
            int sillEdge1MaterialIndex = 2;

            BaseOpeningObject openingObject = opening as BaseOpeningObject;
            if (openingObject != null)
            {
                PropertyTag objectTag = new PropertyTag();
                objectTag.PropertyIndex = 0;
                objectTag.MaterialId = materials[0];
                tags.Add(objectTag);
                sillEdge1MaterialIndex = 3;
            }

            BaseOpeningConstruction openingConstruction = opening as BaseOpeningConstruction;
            if (openingConstruction != null)
            {
                PropertyTag constructionEdge0Tag = new PropertyTag();
                constructionEdge0Tag.PropertyIndex = 0;
                constructionEdge0Tag.EdgeIndex = 0;
                constructionEdge0Tag.MaterialId = materials[0];
                tags.Add(constructionEdge0Tag);
            }

            SillProperties sillProperties = opening.Properties.GetTypedObject(typeof(SillProperties)) as SillProperties;
            if (sillProperties != null && sillEdge0MaterialIndex < materials.Count)
            {
                PropertyTag sillEdge0Tag = new PropertyTag();
                sillEdge0Tag.PropertyIndex = opening.Properties.IndexOf(sillProperties);
                sillEdge0Tag.EdgeIndex = 0;
                sillEdge0Tag.MaterialId = materials[sillEdge0MaterialIndex];
                tags.Add(sillEdge0Tag);
            }

            if (sillProperties != null && sillEdge1MaterialIndex < materials.Count)
            {
                PropertyTag sillEdge1Tag = new PropertyTag();
                sillEdge1Tag.PropertyIndex = opening.Properties.IndexOf(sillProperties);
                sillEdge1Tag.EdgeIndex = 1;
                sillEdge1Tag.MaterialId = materials[sillEdge1MaterialIndex];
                tags.Add(sillEdge1Tag);
            }
        }
        /// <summary>
        /// Returns the first room linked, through a RoomWallLink tag on a wall of this foil, to
        /// roomId on an inside wall segment; null when there is no foil or no match.
        /// </summary>
        static BRoom FindRoom(BFoil foil, int roomId)
        {
            if (foil == null)
                return null;

            foreach (IBaseObject baseObject in foil.BaseObjectList)
            {
                BaseWall wall = baseObject as BaseWall;
                if (wall == null)
                    continue;

                ObjectTagList tags = wall.Tag as ObjectTagList;
                if (tags == null)
                    continue;

                foreach (TagBase tag in tags)
                {
                    RoomWallLink link = tag as RoomWallLink;
                    if (link != null && link.RoomId == roomId && link.IsLinkedTo(wall))
                    {
                        WallSegment segment = link.GetSegment(wall);
                        if (segment != null && segment.IsInside)
                        {
                            BRoom room = segment.Reference as BRoom;
                            if (room != null)
                                return room;
                        }
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Adds the story's floor height preset: 0.9 with a preset of 0.15 gives 1.05; with no
        /// story or properties the height is returned unchanged.
        /// </summary>
        static double AddFloorHeight(BStory story, double height)
        {
            if (story == null || story.Props == null)
                return height;

            return height + story.Props.FloorHeightPreset;
        }
        /// <summary>
        /// Resets a construction to a 1 × 1 field raster with one casement: rectangular when both
        /// arch rises are near zero, else a regular arch with those rises. The casement gets a
        /// depth offset of -0.02 and an overlap of 0.01, and the overall size is set before element
        /// names are validated.
        /// </summary>
        void SetupConstruction(Construction construction, double width, double height, double archRiseTop, double archRiseBottom)
        {
            if (construction == null)
                return;

            construction.Clear(false);
            construction.Raster.FieldsX.Clear();
            construction.Raster.FieldsX.Add(1);
            construction.Raster.FieldsY.Clear();
            construction.Raster.FieldsY.Add(1);

            Casement casement;
            if (Util.NearZero(archRiseTop) && Util.NearZero(archRiseBottom))
                casement = new CasementRectangle(construction);
            else
            {
                CasementArch arch = new CasementArch(construction, ArchType.Regular);
                arch.ArchRiseTop = archRiseTop;
                arch.ArchRiseBottom = archRiseBottom;
                casement = arch;
            }
            casement.DepthOffset = -0.02;
            casement.Overlap = 0.01;
            construction.Casements.Add(casement);

            construction.Width = width;
            construction.Height = height;
            construction.ValidateElementNames();
        }
        /// <summary>
        /// Tags stair edges only for lists of exactly 3 or 4 material ids; any other count leaves
        /// the tag list as it is. With 3 ids, edges 0, 1 and 5 take id 0, edge 2 id 2 and edge 4 id
        /// 1. With 4 ids, edge 0 takes id 0, edges 1 and 2 id 2, edge 3 id 3 and edge 6 id 1.
        /// </summary>
        static void AddStairTags(BaseStair stair, List<int> materials)
        {
            if (stair == null)
                return;

            ObjectTagList tags = stair.Tag as ObjectTagList;
            if (tags == null)
            {
                tags = new ObjectTagList(5);
                stair.Tag = tags;
            }

            if (materials.Count == 3)
            {
                PropertyTag edge0Tag = new PropertyTag();
                edge0Tag.PropertyIndex = 0;
                edge0Tag.EdgeIndex = 0;
                edge0Tag.MaterialId = materials[0];
                tags.Add(edge0Tag);

                PropertyTag edge1Tag = new PropertyTag();
                edge1Tag.PropertyIndex = 0;
                edge1Tag.EdgeIndex = 1;
                edge1Tag.MaterialId = materials[0];
                tags.Add(edge1Tag);

                PropertyTag edge2Tag = new PropertyTag();
                edge2Tag.PropertyIndex = 0;
                edge2Tag.EdgeIndex = 2;
                edge2Tag.MaterialId = materials[2];
                tags.Add(edge2Tag);

                PropertyTag edge4Tag = new PropertyTag();
                edge4Tag.PropertyIndex = 0;
                edge4Tag.EdgeIndex = 4;
                edge4Tag.MaterialId = materials[1];
                tags.Add(edge4Tag);

                PropertyTag edge5Tag = new PropertyTag();
                edge5Tag.PropertyIndex = 0;
                edge5Tag.EdgeIndex = 5;
                edge5Tag.MaterialId = materials[0];
                tags.Add(edge5Tag);
            }
            else if (materials.Count == 4)
            {
                PropertyTag edge0Tag = new PropertyTag();
                edge0Tag.PropertyIndex = 0;
                edge0Tag.EdgeIndex = 0;
                edge0Tag.MaterialId = materials[0];
                tags.Add(edge0Tag);

                PropertyTag edge1Tag = new PropertyTag();
                edge1Tag.PropertyIndex = 0;
                edge1Tag.EdgeIndex = 1;
                edge1Tag.MaterialId = materials[2];
                tags.Add(edge1Tag);

                PropertyTag edge2Tag = new PropertyTag();
                edge2Tag.PropertyIndex = 0;
                edge2Tag.EdgeIndex = 2;
                edge2Tag.MaterialId = materials[2];
                tags.Add(edge2Tag);

                PropertyTag edge3Tag = new PropertyTag();
                edge3Tag.PropertyIndex = 0;
                edge3Tag.EdgeIndex = 3;
                edge3Tag.MaterialId = materials[3];
                tags.Add(edge3Tag);

                PropertyTag edge6Tag = new PropertyTag();
                edge6Tag.PropertyIndex = 0;
                edge6Tag.EdgeIndex = 6;
                edge6Tag.MaterialId = materials[1];
                tags.Add(edge6Tag);
            }
        }
        /// <summary>
        /// Reads the rest of the stair's fixed part in stream order: width, levels, replacement
        /// view flags, the stair polygon block and two handrail blocks. Each handrail block is a
        /// flag int followed by 0x114 skipped bytes.
        /// </summary>
        static void ReadStairProperties(BaseStairProperties properties, int stairType, BinaryReader reader)
        {
            reader.ReadDouble(); reader.ReadDouble();
            double straightStairWidth = reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble();
            double stairWidth = reader.ReadDouble(); double levelStart = reader.ReadDouble(); double levelEnd = reader.ReadDouble();
            reader.ReadDouble();
            reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle(); reader.ReadSingle();
            reader.ReadInt32(); reader.ReadSingle(); reader.ReadSingle(); reader.ReadInt32();

            // Types 0 and 1 take their width from a separate field; all other types use the
            // general width.
            if (stairType == 0 || stairType == 1)
                properties.StairWidth = Util.Round(0.01f * straightStairWidth);
            else
                properties.StairWidth = Util.Round(0.01f * stairWidth);

            properties.LevelChangeable = false;
            // Levels are scaled by 0.01 and rounded: 280 becomes 2.8.
            properties.LevelStart = Util.Round(0.01f * levelStart);
            properties.LevelEnd = Util.Round(0.01f * levelEnd);

            SkipBytes(reader, 32);

            SkipDoubles(reader, 5);

            int flags = reader.ReadInt32();
            reader.ReadInt32(); reader.ReadInt32();
            // Flag bits are checked in order 8, 16, 32, so the first set bit wins: flags 24 (bits
            // 8 and 16) give Rectangular; with none of them set the view is Crossing.
            if ((flags & 8) == 8)
                properties.ReplacementViewType = eReplacementViewType.Rectangular;
            else if ((flags & 16) == 16)
                properties.ReplacementViewType = eReplacementViewType.LeftDiagonal;
            else if ((flags & 32) == 32)
                properties.ReplacementViewType = eReplacementViewType.RightDiagonal;
            else
                properties.ReplacementViewType = eReplacementViewType.Crossing;

            reader.BaseStream.Position += 4;

            ReadStairPolygon(reader, stairType, properties);

            properties.HandrailLeft.CreateHandrail = (reader.ReadInt32() > 0);
            reader.BaseStream.Position += 0x114;
            properties.HandrailRight.CreateHandrail = (reader.ReadInt32() > 0);
            reader.BaseStream.Position += 0x114;
        }
        /// <summary>
        /// Both branches consume the same 400 bytes. For types 14 and 15 that is 4 (count) + 30 x
        /// floats + 30 y floats + 24 + 4 (mode) + 128; all other types skip 50 doubles.
        /// </summary>
        static void ReadStairPolygon(BinaryReader reader, int stairType, BaseStairProperties properties)
        {
            if (stairType == 14 || stairType == 15)
            {
                // Stored coordinates are relative to the first input point set by SetStairInput,
                // so that point must exist before this runs.
                double originX = properties.InputPolygon.Points[0].x;
                double originY = properties.InputPolygon.Points[0].y;

                int pointCount = reader.ReadInt32();
                properties.InputPolygon.Points.Clear();

                int pointIndex;
                // At most 30 points are used; the x and y loops still step over all 30 slots each,
                // so pointCount 4 reads 4 values and skips 26.
                for (pointIndex = 0; pointIndex < pointCount && pointIndex < 30; pointIndex++)
                    properties.InputPolygon.Points.Add(new Vector3());

                int xIndex;
                for (xIndex = 0; xIndex < 30; xIndex++)
                {
                    if (xIndex < pointCount)
                        properties.InputPolygon.Points[xIndex].x = originX + Util.Round(0.01f * reader.ReadSingle());
                    else
                        SkipFloats(reader, 1);
                }
                int yIndex;
                for (yIndex = 0; yIndex < 30; yIndex++)
                {
                    if (yIndex < pointCount)
                        properties.InputPolygon.Points[yIndex].y = originY + Util.Round(0.01f * reader.ReadSingle());
                    else
                        SkipFloats(reader, 1);
                }
                SkipBytes(reader, 24);

                int inputMode = reader.ReadInt32();
                // Modes 0, 1 and 2 map to Left, Straight and Right; any other value keeps the side
                // chosen in SetStairInput.
                if (inputMode == 0)
                    properties.InputMode = eStairSide.Left;
                else if (inputMode == 1)
                    properties.InputMode = eStairSide.Straight;
                else if (inputMode == 2)
                    properties.InputMode = eStairSide.Right;

                SkipBytes(reader, 128);
            }
            else
                SkipDoubles(reader, 50);
        }
        /// <summary>
        /// Reads a roof data block: 12 characters, the base data, a fixed stretch of header, then
        /// edgeCount edge records through ReadRoofEdge, and finally calls Finish on the result.
        /// ImportRoofs places the stream by the declared block length afterwards.
        /// </summary>
        static RoofData ReadRoofData(BinaryReader reader)
        {
            RoofData data = new RoofData();

            reader.ReadChars(12);

            ReadRoofBaseData(reader, data);

            reader.ReadInt32();
            reader.BaseStream.Position += 400;
            reader.BaseStream.Position += 4;
            int edgeCount = reader.ReadInt32();
            reader.BaseStream.Position += 84;
            for (int index = 0; index < edgeCount; index++)
                ReadRoofEdge(reader, data, index);

            data.Finish();
            return data;
        }
        /// <summary>
        /// Of this fixed block only two values are kept: the seventh double as height and the
        /// eighth as overhang, both scaled by 0.01 and rounded, so 50 becomes 0.5.
        /// </summary>
        static void ReadRoofBaseData(BinaryReader reader, RoofData data)
        {
            reader.ReadInt32();
            reader.BaseStream.Position += 4;
            reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble();
            double height = reader.ReadDouble();
            double overhang = reader.ReadDouble();
            reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble();
            reader.ReadDouble();
            SkipDoubles(reader, 7);
            reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble(); reader.ReadDouble();
            reader.ReadDouble();
            SkipBytes(reader, 464);

            data.Overhang = Util.Round(0.01 * overhang);
            data.Height = Util.Round(0.01 * height);
        }
        /// <summary>
        /// Tags roof edges from the material list. Edges 1, 9 and 11 always take id 0; edge 5 takes
        /// id 2 when there are at least 3 ids; edges 0, 4, 7 and 8 take id 3 when there are at
        /// least 4. Id 1 is never used: a list of 2 ids gives just the three tags for id 0. A null
        /// or empty list adds nothing.
        /// </summary>
        static void AddRoofTags(BaseRoof roof, List<int> materials)
        {
            if (roof == null || materials == null || materials.Count == 0)
                return;

            ObjectTagList tags = roof.Tag as ObjectTagList;
            if (tags == null)
            {
                tags = new ObjectTagList(8);
                roof.Tag = tags;
            }

            if (materials.Count > 3)
            {
                PropertyTag edge0Tag = new PropertyTag();
                edge0Tag.PropertyIndex = 0;
                edge0Tag.EdgeIndex = 0;
                edge0Tag.MaterialId = materials[3];
                tags.Add(edge0Tag);
            }

            PropertyTag edge1Tag = new PropertyTag();
            edge1Tag.PropertyIndex = 0;
            edge1Tag.EdgeIndex = 1;
            edge1Tag.MaterialId = materials[0];
            tags.Add(edge1Tag);

            if (materials.Count > 3)
            {
                PropertyTag edge4Tag = new PropertyTag();
                edge4Tag.PropertyIndex = 0;
                edge4Tag.EdgeIndex = 4;
                edge4Tag.MaterialId = materials[3];
                tags.Add(edge4Tag);
            }

            if (materials.Count > 2)
            {
                PropertyTag edge5Tag = new PropertyTag();
                edge5Tag.PropertyIndex = 0;
                edge5Tag.EdgeIndex = 5;
                edge5Tag.MaterialId = materials[2];
                tags.Add(edge5Tag);
            }

            if (materials.Count > 3)
            {
                PropertyTag edge7Tag = new PropertyTag();
                edge7Tag.PropertyIndex = 0;
                edge7Tag.EdgeIndex = 7;
                edge7Tag.MaterialId = materials[3];
                tags.Add(edge7Tag);
            }

            if (materials.Count > 3)
            {
                PropertyTag edge8Tag = new PropertyTag();
                edge8Tag.PropertyIndex = 0;
                edge8Tag.EdgeIndex = 8;
                edge8Tag.MaterialId = materials[3];
                tags.Add(edge8Tag);
            }

            PropertyTag edge9Tag = new PropertyTag();
            edge9Tag.PropertyIndex = 0;
            edge9Tag.EdgeIndex = 9;
            edge9Tag.MaterialId = materials[0];
            tags.Add(edge9Tag);

            PropertyTag edge11Tag = new PropertyTag();
            edge11Tag.PropertyIndex = 0;
            edge11Tag.EdgeIndex = 11;
            edge11Tag.MaterialId = materials[0];
            tags.Add(edge11Tag);
        }
        /// <summary>
        /// Tags dormer edges 1, 9 and 11 with the first material id; a null dormer or a null or
        /// empty list adds nothing.
        /// </summary>
        static void AddDormerTags(BaseDormer dormer, List<int> materials)
        {
            if (dormer == null || materials == null || materials.Count == 0)
                return;

            ObjectTagList tags = dormer.Tag as ObjectTagList;
            if (tags == null)
            {
                tags = new ObjectTagList(3);
                dormer.Tag = tags;
            }

            PropertyTag edge1Tag = new PropertyTag();
            edge1Tag.PropertyIndex = 0;
            edge1Tag.EdgeIndex = 1;
            edge1Tag.MaterialId = materials[0];
            tags.Add(edge1Tag);

            PropertyTag edge9Tag = new PropertyTag();
            edge9Tag.PropertyIndex = 0;
            edge9Tag.EdgeIndex = 9;
            edge9Tag.MaterialId = materials[0];
            tags.Add(edge9Tag);

            PropertyTag edge11Tag = new PropertyTag();
            edge11Tag.PropertyIndex = 0;
            edge11Tag.EdgeIndex = 11;
            edge11Tag.MaterialId = materials[0];
            tags.Add(edge11Tag);
        }
    }
}
