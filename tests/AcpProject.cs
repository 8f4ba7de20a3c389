/*
 * Builds project and object files in memory for the loader tests. An instance collects top-level
 * chunks through Add and AddContainer. ToArray then writes the 100-byte file header, one 16-byte
 * header per top-level chunk, and the body. Place appends each chunk's data to the body and
 * returns its header, with offsets counted from the start of the file. The static helpers build
 * record bodies with Rec, a little-endian writer. Sample combines them into the two-story project
 * most tests open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace Brivelin.Tests
{
    /// <summary>
    /// Writes ArCon project (.acp) and object (.aco) files in the chunk format that the importer
    /// reads: the 100-byte header, the chunk headers (id, offset, size, crc) and their data; a
    /// container's data is its child count and child headers.
    /// </summary>
    public class AcpProject
    {
        /// <summary>
        /// Chunk ids for one story are these values plus 0x10 per story, e.g. Walls of the second
        /// story is 0x20010. Mesh is the chunk id used in object files.
        /// </summary>
        public const uint Story = 0x10000, Walls = 0x20000, Groups = 0x30000, Texts = 0x50000, Guides = 0x60000,
            Roofs = 0x70000, Dormers = 0x80000, Stairs = 0x90000, Holes = 0xA0000, Openings = 0xB0000, Rooms = 0xC0000,
            Ceilings = 0xD0000, Objects = 0xE0000, Library = 0xF0000, Records = 0x100000, RoomLabels = 0x110000,
            Preview = 0x120000, Container = 0x40000, Mesh = 16;

        /// <summary>
        /// Top-level chunks in the order their headers and data are written.
        /// </summary>
        readonly List<Chunk> chunks = new List<Chunk>();

        /// <summary>
        /// A chunk is either a leaf with Data or a container with Children; Place checks Children
        /// for null to tell them apart.
        /// </summary>
        class Chunk
        {
            public uint Id;
            public byte[] Data;
            public List<Chunk> Children;
        }

        public AcpProject Add(uint id, byte[] data)
        {
            chunks.Add(new Chunk { Id = id, Data = data });
            return this;
        }

        /// <summary>A container chunk (0x40000 + 0x10 n) holding the chunks given by id and data.</summary>
        public AcpProject AddContainer(uint id, params Tuple<uint, byte[]>[] children)
        {
            chunks.Add(new Chunk { Id = id, Children = children.Select(c => new Chunk { Id = c.Item1, Data = c.Item2 }).ToList() });
            return this;
        }

        public byte[] ToArray()
        {
            MemoryStream body = new MemoryStream();
            // Data offsets start after the file header and all top-level headers; with two chunks
            // the body starts at 100 + 32 = 132.
            long start = 100 + 16 * chunks.Count;
            // Every chunk is placed before the header is written, so each chunk header already
            // carries its final offset.
            List<byte[]> headers = chunks.Select(c => Place(c, body, start)).ToList();
            // 16-byte name, two shorts, two ints, the chunk count, one more int and 64 zeros: 100
            // bytes.
            Rec file = new Rec().Chars("ArCon - Projekt", 16).Short(0).Short(3).Int(0).Int(0).Int(chunks.Count).Int(0).Zeros(64);
            foreach (byte[] header in headers)
                file.Bytes(header);
            return file.Bytes(body.ToArray()).ToArray();
        }

        static byte[] Place(Chunk chunk, MemoryStream body, long start)
        {
            long offset = start + body.Length;
            if (chunk.Children == null)
            {
                body.Write(chunk.Data, 0, chunk.Data.Length);
                return Header(chunk.Id, offset, chunk.Data.Length);
            }
            // A container's data is its child count and one 16-byte header per child; two children
            // make 36 bytes. Zeros hold that space, because the child headers are only known after
            // the children are placed behind it.
            int size = 4 + 16 * chunk.Children.Count;
            body.Write(new byte[size], 0, size);
            Rec block = new Rec().Int(chunk.Children.Count);
            foreach (Chunk child in chunk.Children)
                block.Bytes(Place(child, body, start));
            long end = body.Position;
            // Goes back to fill the reserved space with the real child headers, then returns to
            // the end so later chunks are appended.
            body.Position = offset - start;
            body.Write(block.ToArray(), 0, size);
            body.Position = end;
            return Header(chunk.Id, offset, size);
        }

        public static byte[] Header(uint id, long offset, int size)
        {
            // Id, offset, size, and a checksum field that is always 0xFFFFFFFF here.
            return new Rec().UInt(id).UInt((uint)offset).Int(size).UInt(0xFFFFFFFF).ToArray();
        }

        /// <summary>The data of a chunk of records: two ints, the count, the records.</summary>
        public static byte[] RecordsOf(params Rec[] records)
        {
            // Two zero ints, then the record count, then the records back to back.
            Rec data = new Rec().Int(0).Int(0).Int(records.Length);
            foreach (Rec record in records)
                data.Bytes(record.ToArray());
            return data.ToArray();
        }

        public static Rec StoryRecord(string name, float level, float height, float floor)
        {
            // The leading int of a record here equals the length of its fixed part: 4 + 4 + 12 +
            // 32 = 52.
            return new Rec().Int(52).Int(0).Float(level).Float(height).Float(floor).Chars(name, 32);
        }

        public static Rec Wall(int story, int id, float x1, float y1, float x2, float y2, params int[] materials)
        {
            // 40 bytes of fields and 0x60 - 40 zeros make the 0x60 given first; the material list
            // follows the fixed part.
            return new Rec().Int(0x60).Int(0).Int(story).Int(id).Float(x1).Float(y1).Float(x2).Float(y2).Float(0.24f).Float(2.5f)
                .Zeros(0x60 - 40).IntList(materials);
        }

        public static Rec Poly(params float[] xy)
        {
            // A polygon's fixed part is five ints (20), followed by the point count and then x, y
            // pairs.
            Rec poly = new Rec().Int(20).Int(0).Int(0).Int(0).Int(xy.Length / 2);
            foreach (float v in xy)
                poly.Float(v);
            return poly;
        }

        public static Rec Room(int story, int id, string name, Rec outline, params int[] walls)
        {
            return new Rec().Int(48).Int(0).Int(story).Int(id).Chars(name, 32).Bytes(outline.ToArray()).IntList(walls);
        }

        public static Rec Ceiling(int story, float level, Rec outline, params int[] materials)
        {
            return new Rec().Int(20).Int(0).Int(story).Float(level).Float(0.2f).Bytes(outline.ToArray()).IntList(materials);
        }

        public static Rec Hole(int story, Rec outline)
        {
            byte[] poly = outline.ToArray();
            // The polygon's byte length comes before it; four points give 20 + 4 + 32 = 56.
            return new Rec().Int(20).Int(0).Int(story).Int(poly.Length).Int(0).Bytes(poly);
        }

        /// <summary>A roof over the points, height and overhang in cm, a slope for each edge.</summary>
        public static Rec Roof(int story, double height, float[] xy, int[] materials)
        {
            // The height is written as a double after 12 + 8 + 48 bytes, followed by an overhang
            // of 20; the slope block at the end holds 45 for every edge.
            Rec data = new Rec().Chars("", 12).Int(0).Int(0).Zeros(48).Double(height).Double(20).Zeros(712 - 64)
                .Int(0).Zeros(404).Int(xy.Length / 2).Zeros(84);
            for (int i = 0; i < xy.Length / 2; i++)
                data.Double(45);
            // Fifteen ints make the fixed part of 60; the length of the trailing data block is
            // stored in it, and the points are written before that block.
            Rec roof = new Rec().Int(60).Int(0).Int(story).Int(0).Int(0).Int(xy.Length / 2).Int(data.Length).Int(0).Int(0)
                .Int(0).Int(0).Int(0).Int(0).Int(0).Int(0).IntList(materials);
            foreach (float v in xy)
                roof.Float(v);
            return roof.Bytes(data.ToArray());
        }

        public static Rec Dormer(int story, int type, float x1, float y1, float x2, float y2)
        {
            // The first int is the fixed part (156); the second adds the 16 bytes of IntList(7).
            Rec dormer = new Rec().Int(156).Int(156 + 16).Int(story).Int(type).Int(0).Int(2).Float(x1).Float(y1).Float(x2).Float(y2).Zeros(80)
                .Float(0).Float(0).Int(0).Int(0).Int(1).Int(1).Int(0).Int(0).Int(0);
            return dormer.IntList(7);
        }

        static Rec Text(int height)
        {
            // 20 + 8 + 32 + 8 = 68 bytes, which the records that embed a text count in their fixed
            // part.
            return new Rec().Int(height).Int(0).Int(0).Int(0).Int(700).Zeros(8).Chars("Arial", 32).Int(0).Int(1);
        }

        /// <summary>A straight stair (type 0) from one point to the next, or a stair of another type.</summary>
        public static Rec Stair(int story, int type, float x1, float y1, float x2, float y2)
        {
            Rec tail = new Rec().IntList(1, 2, 3).Double(0).Double(0).Double(100).Double(0).Double(0).Double(100).Double(0).Double(275)
                .Zeros(8 + 32 + 32 + 40).Int(8).Zeros(12 + 400).Int(1).Zeros(276).Int(0).Zeros(276);
            // 28 + 24 + 5 + 4 + 68 + 8 + 24 = 161 bytes of fixed part; the length of the tail is
            // stored in the fifth int.
            return new Rec().Int(161).Int(0).Int(story).Int(0).Int(tail.Length).Int(0).Int(type).Float(x1).Float(y1).Float(x2).Float(y2)
                .Float(x2).Float(y2 + 1).Zeros(5).Int(0).Bytes(Text(-40).ToArray()).Float(0).Float(0).Int(1).Int(0).Int(0).Int(0).Int(0).Int(0)
                .Bytes(tail.ToArray());
        }

        public static Rec TextRecord(int story, float x, float y, string text)
        {
            // Fixed part 4 + 68 + 8 + 1 + 4 + 4 + 8 = 97; the text is written with one trailing
            // zero.
            return new Rec().Int(97).Bytes(Text(-40).ToArray()).Float(x).Float(y).Byte(story).Int(0).Int(text.Length).Zeros(8)
                .Chars(text, text.Length + 1);
        }

        public static Rec Guide(int story, float x1, float y1, float x2, float y2)
        {
            // Fixed part of 32 bytes; the story is a single byte.
            return new Rec().Int(32).Byte(1).Float(x1).Float(y1).Float(x2).Float(y2).Short(1).Int(0).Byte(story).Int(0);
        }

        /// <summary>An opening record of the type with the type's data.</summary>
        public static Rec Opening(int type, Rec data)
        {
            return new Rec().Int(12).Int(0).Int(type).Bytes(data.ToArray());
        }

        /// <summary>Window data: in a wall, or with roof set in a roof.</summary>
        public static Rec Window(int story, float x, float y, bool roof, params int[] materials)
        {
            // The roof flag chooses which of the two layouts follows.
            Rec window = new Rec().Int(story).Float(x).Float(y).Int(0xFEBE).Int(0).Int(1).Int(roof ? 1 : 0).Int(0);
            if (roof)
                window.Int(0).Int(0).Int(0).Int(0).Int(0).Zeros(16).Float(0.78f).Float(1.18f).Float(0).Int(13).Chars("dachfenst.aco", 13);
            else
                window.Int(1).Int(0).Int(0).Int(1).Float(1.01f).Float(1.26f).Float(0.9f).Int(11).Chars("fenster.aco", 11).Int(0).Int(0);
            return Sized(window.IntList(materials));
        }

        /// <summary>Window construction data of the type (3, or 10 with a construction text).</summary>
        public static Rec Construction(int story, float x, float y, int type)
        {
            Rec c = new Rec().Int(story).Float(x).Float(y).Int(0xFEBE).Int(0).Int(0).Int(0).Int(0).Chars("", 15).Int(type).Int(0);
            // Only type 10 gets the extra fields here and, further down, the construction text
            // "a#b#c".
            if (type == 10)
                c.Int(0).Int(5).Double(126).Double(101).Zeros(16 + 280);
            else
                c.Double(126).Double(101).Double(0).Double(0).Zeros(8 + 280);
            c.Zeros(8).Double(90).Zeros(80).Int(1).Zeros(12).Int(0).Zeros(12).Zeros(40).Zeros(120).Double(7).Double(7).Double(0).Double(0)
                .Zeros(128 + 40);
            if (type == 10)
                c.Zeros(136).Chars("a#b#c", 5);
            return Sized(c.IntList());
        }

        public static Rec Door(int story, float x, float y, params int[] materials)
        {
            // 8 is the length of "tuer.aco".
            return Sized(new Rec().Int(story).Float(x).Float(y).Float(0.885f).Float(2.01f).Int(8).Chars("tuer.aco", 8).IntList(materials));
        }

        static Rec Sized(Rec data)
        {
            // The size counts its own 4 bytes as well as the data.
            return new Rec().Int(data.Length + 4).Bytes(data.ToArray());
        }

        public static Rec ObjectRecord(int story, string file, float x, float y)
        {
            // 12 + 28 bytes of fields plus a 173-byte name field gives the 0xD5 first written.
            return new Rec().Int(0xD5).Int(0).Int(story).Float(1).Float(1).Float(1).Float(0).Float(x).Float(y).Float(0).Chars(file, 173);
        }

        public static Rec LibraryEntry(short id, string name)
        {
            // The 16 bytes of fields plus the name length, e.g. 26 for "ziegel.bmp".
            return new Rec().Int(16 + name.Length).Short(id).Short(0).Int(0).Int(0).Chars(name, name.Length);
        }

        public static Rec RoomLabel(int story, int room, string name, float x, float y)
        {
            // 24 + 68 + 4 + 8 + 8 = 112 bytes before the name.
            return new Rec().Int(112).Int(0).Int(story).Int(name.Length).Int(0).Int(room).Bytes(Text(-40).ToArray()).Int(5).Float(x).Float(y)
                .Int(0).Int(0).Chars(name, name.Length);
        }

        /// <summary>The preview chunk: a reserved block, the lengths, the name and two PNG images.</summary>
        public static byte[] PreviewOf(string name, Color raster, Color icon)
        {
            byte[] a = Png(raster), b = Png(icon);
            return new Rec().Int(1).Zeros(12).Int(name.Length).Int(a.Length).Int(b.Length).Chars(name, name.Length).Bytes(a).Bytes(b).ToArray();
        }

        static byte[] Png(Color color)
        {
            // A 16 x 16 bitmap filled with one colour, so any pixel the dialog test reads has that
            // colour.
            using (Bitmap bitmap = new Bitmap(16, 16))
            using (MemoryStream stream = new MemoryStream())
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>An object file: one triangle, and an info chunk with the object type when given.</summary>
        public static byte[] ObjectFile(int? infoType)
        {
            // Three vertices, then one triangle with indices 0, 1, 2, matching what
            // ObjectFileLoadsAsSceneNode expects.
            AcpProject file = new AcpProject().Add(Mesh, new Rec().Int(3).Float(0).Float(0).Float(0).Float(1).Float(0).Float(0).Float(0).Float(1).Float(0)
                .Int(1).Int(0).Int(1).Int(2).ToArray());
            if (infoType.HasValue)
                file.Add(0x200, new Rec().Int(infoType.Value).ToArray());
            return file.ToArray();
        }

        /// <summary>
        /// Two stories (EG, OG) with every element kind: walls around 10 x 8 m, a room with its
        /// label, ceilings with a hole, windows with sill text, a window construction, a door, a
        /// stair, guides, texts, objects, a roof with a dormer and a roof window on OG; and the
        /// records the import doesn't support: a stair of type 12, a dormer of type 7, an opening of
        /// type 9 and a window construction that needs a construction loader.
        /// </summary>
        public static byte[] Sample()
        {
            // The outline of the 10 x 8 m house; walls, ceilings, room and roof reuse it.
            float[] house = { 0, 0, 10, 0, 10, 8, 0, 8 };
            AcpProject p = new AcpProject()
                .Add(Preview, PreviewOf("Haus", Color.Blue, Color.Red))
                .Add(Story, RecordsOf(StoryRecord("EG", 0, 2.75f, 0.1f), StoryRecord("OG", 2.75f, 2.75f, 0.1f)))
                .Add(Library, RecordsOf(LibraryEntry(1, "Texturen\\putz.bmp"), LibraryEntry(2, "ziegel.bmp"), LibraryEntry(3, "stuhl.aco")))
                .Add(Records, new Rec().Int(0).Int(0).Int(1).Int(16).Int(0).Int(0).Int(0).ToArray())
                .Add(RoomLabels, RecordsOf(RoomLabel(0, 7, "Wohnen", 5, 4)));
            for (int s = 0; s < 2; s++)
            {
                // Each story's container and its child chunks get ids raised by 0x10 per story.
                uint k = (uint)(s * 0x10);
                p.AddContainer(Container + k,
                    Tuple.Create(Walls + k, RecordsOf(Wall(s, 1, 0, 0, 10, 0, 1, 1), Wall(s, 2, 10, 0, 10, 8), Wall(s, 3, 10, 8, 0, 8), Wall(s, 4, 0, 8, 0, 0))),
                    Tuple.Create(Ceilings + k, RecordsOf(Ceiling(s, 2.55f, Poly(house), 1))),
                    Tuple.Create(Holes + k, RecordsOf(Hole(s, Poly(6, 2, 8, 2, 8, 5, 6, 5)))),
                    Tuple.Create(Texts + k, RecordsOf(TextRecord(s, 1, 1, s == 0 ? "Erdgeschoss" : "Obergeschoss"))),
                    Tuple.Create(Guides + k, RecordsOf(Guide(s, 0, -1, 10, -1))),
                    Tuple.Create(Objects + k, RecordsOf(ObjectRecord(s, "stuhl", 3, 3))));
            }
            // Rooms, openings, groups and stairs are top-level chunks with no story offset and
            // belong to EG; roof, dormers and roof window use the + 0x10 ids of OG.
            return p.Add(Rooms, RecordsOf(Room(0, 7, "Wohnen", Poly(house), 1, 2, 3, 4)))
                .Add(Openings, RecordsOf(Opening(2, Window(0, 3, 0, false, 2, 1)), Opening(2, Construction(0, 10, 4, 3)), Opening(3, Door(0, 5, 8, 2)),
                    Opening(9, new Rec()), Opening(2, Construction(0, 0, 4, 10))))
                .Add(Groups, new Rec().Zeros(12 + 28 + 13 + 4).Int(1).Int(0).Zeros(16).Int(16).Int(2).Int(1).Int(2).ToArray())
                .Add(Stairs, RecordsOf(Stair(0, 0, 6.5f, 2.5f, 6.5f, 4.5f), Stair(0, 12, 1, 1, 2, 2)))
                .Add(Roofs + 0x10, RecordsOf(Roof(1, 300, house, new[] { 2, 2, 1 })))
                .Add(Dormers + 0x10, RecordsOf(Dormer(1, 2, 4, 1, 6, 1), Dormer(1, 7, 4, 7, 6, 7)))
                .Add(Openings + 0x10, RecordsOf(Opening(2, Window(1, 2, 4, true))))
                .ToArray();
        }
    }

    /// <summary>Little-endian record bytes.</summary>
    public class Rec
    {
        /// <summary>
        /// Records are built in memory and copied out by ToArray.
        /// </summary>
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public Rec() { writer = new BinaryWriter(stream); }

        /// <summary>
        /// Only the fixed part of a record's own bytes; callers use it for length fields.
        /// </summary>
        public int Length { get { return (int)stream.Length; } }
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
        public Rec Int(int v) { writer.Write(v); return this; }
        public Rec UInt(uint v) { writer.Write(v); return this; }
        public Rec Short(short v) { writer.Write(v); return this; }
        public Rec Byte(int v) { writer.Write((byte)v); return this; }
        public Rec Float(float v) { writer.Write(v); return this; }
        public Rec Double(double v) { writer.Write(v); return this; }
        public Rec Zeros(int n) { writer.Write(new byte[n]); return this; }
        public Rec Bytes(byte[] v) { writer.Write(v); return this; }

        /// <summary>The text in a field of the length, padded with zeros.</summary>
        public Rec Chars(string text, int length)
        {
            byte[] bytes = new byte[length];
            // Text longer than the field is cut, shorter text is padded with zeros; the
            // 15-character header name in 16 bytes keeps one zero.
            Encoding.ASCII.GetBytes(text, 0, Math.Min(text.Length, length), bytes, 0);
            return Bytes(bytes);
        }

        /// <summary>An int list as ReadIntList reads it: two ints, the count, the values.</summary>
        public Rec IntList(params int[] values)
        {
            // Two zero ints and the count come first, the same layout RecordsOf uses for records.
            Int(0).Int(0).Int(values.Length);
            foreach (int v in values)
                Int(v);
            return this;
        }
    }
}
