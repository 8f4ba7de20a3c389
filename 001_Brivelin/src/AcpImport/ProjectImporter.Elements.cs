using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Brivelin.CyUtil;
using Brivelin.CyMath;
using Brivelin.CyMath.Geo2D;
using Brivelin.CyMath.Geo3D;
using Brivelin.CyCore;
using Brivelin.CyCore.Tools;
using Brivelin.CyGUI.Base;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.Roof;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Model;
using Brivelin.PlugIns.AcpLoader;

using ab;
using App.Tree;

namespace AcpImport
{
    /// <summary>
    /// The other half of the importer: the chunk ids, the chunk lookup, and the readers of stories,
    /// walls, rooms, ceilings, openings, roof data and objects.
    /// <para>
    /// Chunks of a story have the id of their kind plus 0x10 times the story's index; any chunk may
    /// stand in a container. The chunks of records start with two ints and the record count at 0x8,
    /// like the given readers. Lengths are in meters as floats unless a record says otherwise.
    /// </para>
    /// </summary>
    partial class ProjectImporter
    {
        internal const uint
            StoryChunk = 0x10000,
            WallChunkBase = 0x20000,
            RoofChunkBase = 0x70000,
            DormerChunkBase = 0x80000,
            StairChunkBase = 0x90000,
            CeilingHoleChunkBase = 0xA0000,
            OpeningChunkBase = 0xB0000,
            RoomChunkBase = 0xC0000,
            CeilingChunkBase = 0xD0000,
            ObjectChunkBase = 0xE0000,
            LibraryChunk = 0xF0000,
            RecordChunk = 0x100000,
            RoomLabelChunk = 0x110000,
            PreviewChunk = 0x120000;

        /// <summary>
        /// Probes for a valid record size after a bad one, as SearchValidRecordSize does.
        /// </summary>
        const int SeekLimit = 64;

        /// <summary>
        /// Story records: int size, int reserved, float level, float height, float floor build-up,
        /// 32 chars name.
        /// </summary>
        const int StoryRecordSize = 52;

        /// <summary>
        /// Walls by their id in the file, for the rooms bounded by them.
        /// </summary>
        readonly Dictionary<int, BaseWall> walls = new Dictionary<int, BaseWall>();

        static ProjectImporter()
        {
            // Ceiling holes: int size, int reserved, int story, int outline length, int reserved.
            ChunkRecordSizes.Add(CeilingHoleChunkBase, new List<int> { 20 });
            // Openings: int size, int reserved, int opening type; the type's own data follows.
            ChunkRecordSizes.Add(OpeningChunkBase, new List<int> { 12 });
        }

        internal ProjectImporter(Vector3 offset)
        {
            Offset = offset;
        }

        /// <summary>
        /// The chunk with the id; containers are searched, the first found in file order is taken.
        /// </summary>
        internal RecordBlock GetBlock(uint id)
        {
            return FindBlock(Chunks, id);
        }

        static RecordBlock FindBlock(List<RecordBlock> chunks, uint id)
        {
            foreach (RecordBlock chunk in chunks)
            {
                if (chunk.ChunkId == id)
                    return chunk;
                if (chunk.Children != null)
                {
                    RecordBlock child = FindBlock(chunk.Children, id);
                    if (child != null)
                        return child;
                }
            }
            return null;
        }

        /// <summary>
        /// The stories of the project in file order; their index is their number in the other records.
        /// </summary>
        internal List<StoryNode> ReadStories(TreeNode project)
        {
            List<StoryNode> stories = new List<StoryNode>();
            RecordBlock block = GetBlock(StoryChunk);
            if (block == null)
                return stories;

            BinaryReader reader = block.OpenReader();
            try
            {
                reader.BaseStream.Position = 0x8;
                int count = reader.ReadInt32();
                for (int index = 0; index < count; index++)
                {
                    long start = reader.BaseStream.Position;
                    if (reader.ReadInt32() != StoryRecordSize || start + StoryRecordSize > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("Invalid record! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    reader.ReadInt32();
                    double level = Util.Round(reader.ReadSingle());
                    double height = Util.Round(reader.ReadSingle());
                    double floorHeight = Util.Round(reader.ReadSingle());
                    stories.Add(new StoryNode(project, ReadFixedString(reader, 32), index, level, height, floorHeight));
                }
            }
            finally
            {
                block.Close();
            }
            return stories;
        }

        /// <summary>
        /// Wall records: int size (one of ElementRecordSizes), int reserved, int story, int wall id,
        /// Vector2 start, Vector2 end, float thickness, float height, zeros up to the size; then the
        /// materials of side 1 and side 2 as an int list.
        /// </summary>
        internal bool ImportWalls(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(WallChunkBase + (uint)(storyIndex * 0x10));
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
                    if (!IsValidRecordSize(size, ElementRecordSizes))
                    {
                        size = SeekValidRecordSize(reader, ElementRecordSizes, SeekLimit);
                        start = reader.BaseStream.Position - 4;
                    }
                    if (!IsValidRecordSize(size, ElementRecordSizes) || start + size > reader.BaseStream.Length)
                    {
                        Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                        break;
                    }

                    reader.ReadInt32();
                    BStory story = context.GetStory(reader.ReadInt32());
                    int id = reader.ReadInt32();
                    Vector2 a = ReadVector2(reader);
                    Vector2 b = ReadVector2(reader);
                    double thickness = Util.Round(reader.ReadSingle());
                    double height = Util.Round(reader.ReadSingle());
                    reader.BaseStream.Position = start + size;
                    List<int> materials = ReadIntList(reader);
                    if (story == null)
                        continue;

                    BaseWallProperties properties = new BaseWallProperties(typeof(BaseWall), 0, false);
                    properties.ReadDefaults(new CyDialogDefaultsEventArgs(properties, false));
                    properties.Thickness = thickness;
                    properties.Height = height;

                    double z = story.CurrentFoil.WorkingPlane.PlanePoint.z;
                    BaseWall wall = new BaseWall(document, new Vector3(a, z) + Offset, new Vector3(b, z) + Offset, properties);
                    AddMaterialTags(wall, materials);
                    walls[id] = wall;
                    document.Insert(wall, story.CurrentFoil, Document.UndoMode.WithoutUndo);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }

        /// <summary>
        /// Room records: int size (48), int reserved, int story, int room id, 32 chars name; then the
        /// floor outline (ReadPoly) and the ids of the walls around the room as an int list.
        /// </summary>
        internal bool ImportRooms(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(RoomChunkBase + (uint)(storyIndex * 0x10));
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

                    reader.ReadInt32();
                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    int roomId = reader.ReadInt32();
                    string name = ReadFixedString(reader, 32);
                    reader.BaseStream.Position = start + size;
                    Poly2 outline = ReadPoly(reader, null);
                    if (outline == null)
                        break;
                    List<int> wallIds = ReadIntList(reader);
                    if (foil == null)
                        continue;

                    outline.Translate(Offset);
                    RoomProperties properties = new RoomProperties();
                    properties.ObjectName = name;
                    BRoom room = new BRoom(document, outline, properties);
                    document.Insert(room, foil, Document.UndoMode.WithoutUndo);

                    foreach (int wallId in wallIds)
                    {
                        BaseWall wall;
                        if (!walls.TryGetValue(wallId, out wall))
                            continue;

                        WallSegment segment = new WallSegment(room, true);
                        wall.Segments.Add(segment);
                        ObjectTagList tags = wall.Tag as ObjectTagList;
                        if (tags == null)
                        {
                            tags = new ObjectTagList(1);
                            wall.Tag = tags;
                        }
                        tags.Add(new RoomWallLink(roomId, wall, segment));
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
        /// Ceiling records: int size (20), int reserved, int story, float level of the underside above
        /// the story, float thickness; then the outline (ReadPoly) and the materials as an int list.
        /// </summary>
        internal bool ImportCeilings(Document document, int storyIndex)
        {
            if (document == null || context == null)
                return false;

            RecordBlock block = GetBlock(CeilingChunkBase + (uint)(storyIndex * 0x10));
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

                    reader.ReadInt32();
                    BFoil foil = context.GetStoryFoil(reader.ReadInt32());
                    double level = Util.Round(reader.ReadSingle());
                    double thickness = Util.Round(reader.ReadSingle());
                    reader.BaseStream.Position = start + size;
                    Poly2 outline = ReadPoly(reader, null);
                    if (outline == null)
                        break;
                    List<int> materials = ReadIntList(reader);
                    if (foil == null)
                        continue;

                    outline.Translate(Offset);
                    CeilingProperties properties = new CeilingProperties();
                    properties.Level = level;
                    properties.Thickness = thickness;
                    BaseCeiling ceiling = new BaseCeiling(document, outline, properties);
                    AddMaterialTags(ceiling, materials);
                    document.Insert(ceiling, foil, Document.UndoMode.WithoutUndo);
                }
            }
            finally
            {
                block.Close();
            }
            return true;
        }

        /// <summary>
        /// Window data after the opening header: int length (from this int to the end of the window's
        /// materials), int story, Vector2 position; then the window as CreateWindow reads it and its
        /// materials as an int list. Without a story given, the record's story is taken.
        /// </summary>
        void ImportWindow(Document document, BStory givenStory, BinaryReader reader)
        {
            long start = reader.BaseStream.Position;
            int length = reader.ReadInt32();
            int storyIndex = reader.ReadInt32();
            Vector2 position = ReadVector2(reader);
            BStory story = givenStory ?? context.GetStory(storyIndex);
            if (story != null)
            {
                BaseOpening opening = CreateWindow(document, reader, story, new Vector3(position, story.CurrentFoil.WorkingPlane.PlanePoint.z) + Offset);
                if (opening != null)
                    AddOpeningTags(opening, ReadIntList(reader));
            }
            reader.BaseStream.Position = start + length;
        }

        /// <summary>
        /// Door data after the opening header: int length (from this int to the end of the door's
        /// materials), int story, Vector2 position, float width, float height, int name length and
        /// the door's object file; then its materials as an int list. A door stands in the wall at
        /// its position, on the story's floor.
        /// </summary>
        void ImportDoor(Document document, BinaryReader reader)
        {
            long start = reader.BaseStream.Position;
            int length = reader.ReadInt32();
            BStory story = context.GetStory(reader.ReadInt32());
            Vector2 position = ReadVector2(reader);
            double width = Util.Round(reader.ReadSingle());
            double height = Util.Round(reader.ReadSingle());
            string objectFile = ReadFixedString(reader, reader.ReadInt32());
            List<int> materials = ReadIntList(reader);
            reader.BaseStream.Position = start + length;

            BasePropertiesCollList properties = Brivelin.CyCore.Application.BaseProps.FindBasePropertiesList(typeof(BaseDoor), 0);
            BaseDoorProperties door = properties.GetTypedObject(typeof(BaseDoorProperties)) as BaseDoorProperties;
            BEnvironment environment = AECManager.GetEnvironment(document);
            if (story == null || door == null)
                return;

            Vector3 point = new Vector3(position, story.CurrentFoil.WorkingPlane.PlanePoint.z) + Offset;
            BaseWall wall = environment.GetObjectAtPos(ObjectSearchScope.StoryAndViews, story.CurrentFoil, typeof(BaseWall), new Vector2(point)) as BaseWall;
            if (wall == null)
                return;

            door.Width = width;
            door.Height = height;
            door.ObjectFile = objectFile;
            Vector3 normal = wall.WallSides[WallSideType.Side2].GetNormal();
            Vector3 foot = wall.CenterLine.PerpendicularPoint(point);
            Transform3D transform = new Transform3D();
            transform.RotateZ(BaseOpening.GetNormalRotationZ(normal));
            transform.MoveTo(new Vector3(foot.x, foot.y, point.z + 0.5 * height));

            BaseDoor element = new BaseDoor(document, wall, transform, normal, properties, false);
            WindowTag tag = new WindowTag();
            tag.PropertyIndex = 0;
            element.Tag = new ObjectTagList(tag);
            wall.AddChildElement(element, false);
            AddOpeningTags(element, materials);
            document.Insert(element, story.CurrentFoil, Document.UndoMode.WithoutUndo);
        }

        /// <summary>
        /// Opening group records: int size (from this int to the record's end), int count, then the
        /// ids of the group's openings, which are added to the list when one is given.
        /// </summary>
        void ReadOpeningGroup(BinaryReader reader, int storyIndex, List<int> openings)
        {
            long start = reader.BaseStream.Position;
            int size = reader.ReadInt32();
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                int id = reader.ReadInt32();
                if (openings != null)
                    openings.Add(id);
            }
            reader.BaseStream.Position = start + size;
        }

        /// <summary>
        /// Roof data: the height (cm) and overhang (cm) of the base data, and the slope of each
        /// contour edge.
        /// </summary>
        class RoofData
        {
            readonly List<double> edgeSlopes = new List<double>();

            public double Height { get; set; }

            public double Overhang { get; set; }

            public IList<double> EdgeSlopes { get; private set; }

            public void AddEdgeSlope(double slope)
            {
                edgeSlopes.Add(slope);
            }

            /// <summary>
            /// Ends the reading: the edge slopes can't be changed afterwards.
            /// </summary>
            public void Finish()
            {
                EdgeSlopes = edgeSlopes.AsReadOnly();
            }
        }

        /// <summary>
        /// Roof edges: one double each, the edge's slope in degrees.
        /// </summary>
        static void ReadRoofEdge(BinaryReader reader, RoofData data, int index)
        {
            data.AddEdgeSlope(Util.Round(reader.ReadDouble()));
        }

        /// <summary>
        /// Gives the roof the height and overhang read; edges without a slope of their own keep the
        /// roof's default.
        /// </summary>
        static void ApplyRoofData(BaseRoofShape roof, Poly3 contour, RoofData data)
        {
            RoofShapeProperties properties = roof.RoofProps;
            properties.Height = data.Height;
            properties.Overhang = data.Overhang;
            properties.EdgeSlopes.Clear();
            for (int index = 0; index < contour.Points.Count && index < data.EdgeSlopes.Count; index++)
                properties.EdgeSlopes.Add(data.EdgeSlopes[index]);
        }

        /// <summary>
        /// Object records: int size (one of ObjectRecordSizes), int reserved, int story, the
        /// placement as ReadMatrix reads it, then the object's file name up to the size (".aco" is
        /// added where it is missing). Each file becomes one object entry, each record a placement.
        /// </summary>
        internal bool ImportObjectNames()
        {
            if (context == null)
                return false;

            for (int story = 0; story < context.Context.Children.Count; story++)
            {
                RecordBlock block = GetBlock(ObjectChunkBase + (uint)(story * 0x10));
                if (block == null)
                    continue;

                BinaryReader reader = block.OpenReader();
                try
                {
                    reader.BaseStream.Position = 0x8;
                    int count = reader.ReadInt32();
                    for (int index = 0; index < count; index++)
                    {
                        long start = reader.BaseStream.Position;
                        int size = reader.ReadInt32();
                        if (!IsValidRecordSize(size, ObjectRecordSizes))
                        {
                            size = SeekValidRecordSize(reader, ObjectRecordSizes, SeekLimit);
                            start = reader.BaseStream.Position - 4;
                        }
                        if (!IsValidRecordSize(size, ObjectRecordSizes) || start + size > reader.BaseStream.Length)
                        {
                            Logging.Log(this, string.Format("BaseStream exceeded! (-> {0})", MethodBase.GetCurrentMethod().Name), LoggingType.Error);
                            break;
                        }

                        reader.ReadInt32();
                        int storyIndex = reader.ReadInt32();
                        Matrix4 matrix = ReadMatrix(reader);
                        string name = ReadFixedString(reader, (int)(start + size - reader.BaseStream.Position));
                        if (!name.EndsWith(AcoExtension, StringComparison.OrdinalIgnoreCase))
                            name += AcoExtension;

                        if (context.Objects.Find(o => string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase)) == null)
                            context.Objects.Add(new ObjectEntry(name));
                        context.SceneNodes.Add(new SceneNodeEntry(storyIndex, matrix, name));
                    }
                }
                finally
                {
                    block.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Places the story's objects as mesh objects by their matrices, above the story's level; an
        /// object whose file wasn't loaded becomes a warning.
        /// </summary>
        internal bool ImportObjects(Document document, int storyIndex)
        {
            BStory story = context.GetStory(storyIndex);
            if (story == null)
                return true;

            foreach (SceneNodeEntry placement in context.SceneNodes)
            {
                if (placement.Story != storyIndex)
                    continue;

                ObjectEntry entry = context.Objects.Find(o => string.Equals(o.Name, placement.ObjectName, StringComparison.OrdinalIgnoreCase));
                if (entry == null || entry.SceneNode == null)
                {
                    context.AddWarningUnique(string.Format(ResourceHelper.GetString("strWarningObjectNotLoaded"), placement.ObjectName), true);
                    continue;
                }

                Matrix4 matrix = new Matrix4();
                matrix.PostConcat(placement.Matrix);
                matrix.PostTranslate(new Vector3(0, 0, story.CurrentFoil.WorkingPlane.PlanePoint.z) + Offset);
                BMeshObject mesh = new BMeshObject(document, entry.FullPath, entry.SceneNode);
                mesh.Matrix = matrix;
                document.Insert(mesh, story.CurrentFoil, Document.UndoMode.WithoutUndo);
            }
            return true;
        }

        /// <summary>
        /// Maps the materials in list order onto the edges of the element's first properties.
        /// </summary>
        static void AddMaterialTags(AECElement element, List<int> materials)
        {
            if (element == null || materials == null || materials.Count == 0)
                return;

            ObjectTagList tags = element.Tag as ObjectTagList;
            if (tags == null)
            {
                tags = new ObjectTagList(materials.Count);
                element.Tag = tags;
            }

            for (int index = 0; index < materials.Count; index++)
            {
                PropertyTag tag = new PropertyTag();
                tag.PropertyIndex = 0;
                tag.EdgeIndex = index;
                tag.MaterialId = materials[index];
                tags.Add(tag);
            }
        }
    }
}
