using System.Collections.Generic;
using AcpImport;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Openings;
using Brivelin.CyAEC.Elements.Wall;
using Brivelin.CyAEC.Materials;

namespace ab
{
    /// <summary>
    /// What the import puts on an element's properties after the elements exist: the mappings of one
    /// element, applied in list order.
    /// </summary>
    internal class ElementMapping : List<PropertyMapping>
    {
        public ElementMapping(int capacity)
            : base(capacity)
        {
        }
    }

    /// <summary>
    /// A mapping onto the properties entry at PropertyIndex of its element.
    /// </summary>
    internal abstract class PropertyMapping
    {
        public int PropertyIndex { get; set; }

        public virtual void Apply(AcpImportData data, AECProperties properties)
        {
        }
    }

    internal class ObjectTagList : ElementMapping
    {
        public ObjectTagList(int capacity)
            : base(capacity)
        {
        }

        public ObjectTagList(TagBase tag)
            : base(1)
        {
            Add(tag);
        }
    }

    internal abstract class TagBase : PropertyMapping
    {
    }

    /// <summary>
    /// Puts the library material MaterialId on the edge EdgeIndex of the properties.
    /// </summary>
    internal class PropertyTag : TagBase
    {
        public int EdgeIndex { get; set; }

        public int MaterialId { get; set; }

        public override void Apply(AcpImportData data, AECProperties properties)
        {
            TextureEntry texture = data.Textures.Find(t => t.Id == MaterialId);
            if (texture != null && texture.Material != null)
            {
                properties.SetMaterial(EdgeIndex, texture.Material);
            }
        }
    }

    /// <summary>
    /// Puts the frame material of the import defaults on a window or door; FlagA and FlagB keep the
    /// window record's first two flags.
    /// </summary>
    internal class WindowTag : TagBase
    {
        public bool FlagA { get; set; }

        public bool FlagB { get; set; }

        public override void Apply(AcpImportData data, AECProperties properties)
        {
            AECMaterial frame = properties is BaseDoorProperties ? data.Defaults.DoorDefaults.FrameMaterial : data.Defaults.WindowDefaults.FrameMaterial;
            if (frame != null)
            {
                properties.SetMaterial(0, frame);
            }
        }
    }

    /// <summary>
    /// Links a wall to a room of the file by the room's id and the wall's segment bounding it; it maps
    /// onto no properties.
    /// </summary>
    internal class RoomWallLink : TagBase
    {
        private readonly BaseWall wall;
        private readonly WallSegment segment;

        public RoomWallLink(int roomId, BaseWall wall, WallSegment segment)
        {
            RoomId = roomId;
            PropertyIndex = -1;
            this.wall = wall;
            this.segment = segment;
        }

        public int RoomId { get; private set; }

        public bool IsLinkedTo(BaseWall other)
        {
            return ReferenceEquals(wall, other);
        }

        public WallSegment GetSegment(BaseWall other)
        {
            return IsLinkedTo(other) ? segment : null;
        }
    }
}
