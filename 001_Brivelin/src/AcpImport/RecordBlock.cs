/*
 * Holds one chunk of a binary record file: an ID, a payload byte array, a CRC and, for container
 * IDs, a list of child chunks. Read parses a 16-byte header at the current stream position, jumps
 * to the payload offset that the header names, and loads either raw bytes or a counted list of
 * child chunks. It then returns the stream to just past the header, so that sibling headers can be
 * read one after another. OpenRead wraps the payload in a read-only stream and locks the chunk
 * until Close or Dispose. The CRC is cached and is recomputed from the payload whenever it holds
 * the not-computed sentinel.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using Brivelin.CyUtil;
using Brivelin.CyUtil.IO;

namespace AcpImport
{
internal class RecordBlock : ICloneable, IDisposable
{
// Constants

internal const uint    CrcNotComputed = 0xffffffff;

// Member variables

private uint           cChunkID;
private uint           cChunkCRC;

/// <summary>
/// Payload bytes. This is null for an empty chunk and for containers, whose content is held in
/// cChunkList.
/// </summary>
private byte[]         cChunkData;

/// <summary>
/// Absolute stream position of the payload, as read from the header. It stays 0 for chunks built in
/// code.
/// </summary>
private uint           cChunkOffs;

/// <summary>
/// Non-null while a reader from OpenRead is open. It acts as the lock that blocks ChunkData
/// assignment, Read and a second open.
/// </summary>
private BinaryReader   cReadStream;

//  - for deserialized chunks only!

private List<RecordBlock>    cChunkList;

private bool           cDisposed;

// Constructor and destructor

public RecordBlock()
{
    this.cChunkID = 0;

    this.cChunkData = null;
    this.cChunkCRC = CrcNotComputed;

    this.cReadStream = null;

    this.cChunkOffs = 0;

    this.cChunkList = null;
}

public RecordBlock(uint chunkID)
{
    this.cChunkData = null;
    this.cChunkCRC = CrcNotComputed;

    this.cReadStream = null;

    this.cChunkOffs = 0;

    this.cChunkList = null;

    this.cChunkID = chunkID;
}

public RecordBlock(uint chunkID, uint chunkLength)
{
    this.cChunkData = null;
    this.cChunkCRC = CrcNotComputed;

    this.cReadStream = null;

    this.cChunkOffs = 0;

    this.cChunkList = null;

    this.cChunkID = chunkID;

    // A zero length leaves the payload null rather than an empty array. Any other length gets a
    // zero-filled buffer.
    if (chunkLength > 0)
    {
        this.cChunkData = new byte[chunkLength];
    }
}

public RecordBlock(uint chunkID, byte[] chunkData)
{
    if (chunkData == null)
    {
        throw new BaseArgumentNullException("AcpChunk(): chunkData must not be null!");
    }

    this.cChunkCRC = CrcNotComputed;

    this.cReadStream = null;

    this.cChunkOffs = 0;

    this.cChunkList = null;

    this.cChunkID = chunkID;

    // The caller's array is copied, so later changes to it do not reach this chunk.
    this.cChunkData = new byte[chunkData.Length];
    chunkData.CopyTo(this.cChunkData, 0);
}

// Destructor

public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

/// <summary>
/// Closes any open reader and disposes the children recursively, clearing each list slot before
/// disposing that child.
/// </summary>
protected virtual void Dispose(bool disposing)
{
    if (!this.cDisposed)
    {
        if (disposing)
        {
            if (this.cReadStream != null)
            {
                this.cReadStream.Close();
            }
            this.cReadStream = null;

            if (this.cChunkList != null)
            {
                for (int i = 0; i < this.cChunkList.Count; i++)
                {
                    RecordBlock chunk = this.cChunkList[i];

                    this.cChunkList[i] = null;

                    chunk.Dispose();
                }

                this.cChunkList.Clear();
                this.cChunkList = null;
            }

            this.cChunkData = null;
            this.cChunkID = 0;
            this.cChunkCRC = CrcNotComputed;
        }
    }
    this.cDisposed = true;
}

public virtual Object Clone()
{
    // Copies only the ID and data. CRC, offset and children are not carried over; a chunk
    // without data gives a copy without data.
    if (this.cChunkData == null)
    {
        return new RecordBlock(this.cChunkID);
    }
    return new RecordBlock(this.cChunkID, this.cChunkData);
}

public uint ChunkId
{
    get
    {
        return this.cChunkID;
    }
    set
    {
        this.cChunkID = value;
    }
}

public byte[] ChunkData
{
    get
    {
        // If this chunk is accessed externally, assume it's going to be modified!

        this.cChunkCRC = CrcNotComputed; // Invalidate CRC!

        return this.cChunkData;
    }
    set
    {
        // Assigning the current array back does nothing and, unlike the other paths, keeps the
        // cached CRC.
        if (Object.ReferenceEquals(this.cChunkData, value))
        {
            return;
        }

        if (this.cReadStream != null)
        {
            throw new BaseInvalidOperationException("AcpChunk.ChunkData: This chunk is currently locked!");
        }

        if (value == null)
        {
            this.cChunkData = null;
        }
        else if ((this.cChunkData != null) && (this.cChunkData.Length == value.Length))
        {
            // When the lengths match, the bytes are copied into the existing array, so a reference
            // obtained earlier from the getter sees the new content.
            value.CopyTo(this.cChunkData, 0);
        }
        else
        {
            this.cChunkData = new byte[value.Length];
            value.CopyTo(this.cChunkData, 0);
        }

        this.cChunkCRC = CrcNotComputed; // Invalidate CRC!
    }
}

public uint Offset
{
    get
    {
        return this.cChunkOffs;
    }
}

public List<RecordBlock> Children
{
    get
    {
        return this.cChunkList;
    }
}

/// <summary>
/// Computed lazily. For chunks loaded by Read this returns the CRC stored in the header; otherwise
/// it is Crc32 over the payload, with length 0 when the payload is null.
/// </summary>
public uint Crc
{
    get
    {
        if (this.cChunkCRC == CrcNotComputed)
        {
            Encode();
        }

        return this.cChunkCRC;
    }
}

public bool Read(BinaryReader br)
{
    // Each top-level read starts with an empty set of container offsets currently being expanded.
    return Read(br, new HashSet<long>());
}

private bool Read(BinaryReader br, HashSet<long> openContainers)
{
    if (br == null || br.BaseStream == null)
    {
        throw new BaseArgumentNullException("AcpChunk.Read(): br must not be null!");
    }

    if (this.cReadStream != null)
    {
        throw new BaseInvalidOperationException("AcpChunk.Read(): This chunk is currently locked!");
    }

    long savepos = br.BaseStream.Position;

    // If there are not enough bytes left for a header, the read fails without moving the stream.
    if ((savepos + 12) > br.BaseStream.Length)
    {
        return false;
    }

    try
    {
        // Read chunk header

        uint chunkid = br.ReadUInt32();
        uint chunkoffs = br.ReadUInt32();
        uint chunksize = br.ReadUInt32();
        uint chunkcrc = br.ReadUInt32();

        long curpos = br.BaseStream.Position;

        // The offset in the header is absolute from the start of the stream, not relative to the
        // header.
        br.BaseStream.Position = chunkoffs;

        // Read chunk data

        List<RecordBlock> chunklist = null;
        byte[]   chunkdata = null;

        if (IsChunkContainer(chunkid))
        {
            // A container whose offset is already being expanded higher up would recurse forever,
            // so such a cycle fails the read. The offset is removed again in finally, so the same
            // container may still appear in separate branches.
            if (!openContainers.Add(chunkoffs))
            {
                br.BaseStream.Position = savepos;
                return false;
            }

            try
            {
                int count = br.ReadInt32();

                // Each child needs at least a 16-byte header, so the count cannot exceed the
                // remaining bytes divided by 16. For example, 100 bytes left allows at most 6
                // children.
                if (count < 0 || count > (br.BaseStream.Length - br.BaseStream.Position) / 16)
                {
                    br.BaseStream.Position = savepos;
                    return false;
                }

                chunklist = new List<RecordBlock>(count);

                for (int i = 0; i < count; i++)
                {
                    RecordBlock chunk = new RecordBlock();

                    if (!chunk.Read(br, openContainers))
                    {
                        br.BaseStream.Position = savepos;
                        return false;
                    }

                    chunklist.Add(chunk);
                }
            }
            finally
            {
                openContainers.Remove(chunkoffs);
            }
        }
        else
        {
            // ReadBytes can return fewer than chunksize bytes near the end of the stream. A size
            // of 0 leaves the payload null.
            chunkdata = chunksize > 0 ? br.ReadBytes((int)chunksize) : null;
        }

        // assign as result

        this.cChunkID = chunkid;
        // Fields are assigned only after the whole subtree has been read, so a failed Read leaves
        // this chunk unchanged.
        this.cChunkData = chunkdata;
        this.cChunkCRC = chunkcrc;
        this.cChunkOffs = chunkoffs;
        this.cChunkList = chunklist;

        // Returns the stream to just past the header so the caller can read the next sibling
        // header.
        br.BaseStream.Position = curpos;

        return true;
    }
    catch (Exception e)
    {
        Logging.Log(this, "Read(BinaryReader)", e, LoggingType.Error);

        // Any exception is logged and becomes a false result, with the stream rewound to where
        // this header began.
        br.BaseStream.Position = savepos;
        return false;
    }
}

public BinaryReader OpenRead(Encoding encoding)
{
    if (this.cReadStream != null)
    {
        throw new BaseInvalidOperationException("AcpChunk.OpenRead(): This chunk is already open!");
    }

    Stream stream = Open(false);

    this.cReadStream = new BinaryReader(stream, encoding);
    
    return this.cReadStream;
}

public BinaryReader OpenReader()
{
    return OpenRead(System.Text.Encoding.Default);
}

public void Close()
{
    if (this.cReadStream != null)
    {
        this.cReadStream.Close();
        this.cReadStream = null;

        return;
    }
}

private Stream Open(bool writeable)
{
    if (this.cReadStream != null)
    {
        throw new BaseInvalidOperationException("AcpChunk.Open(): This chunk is already open!");
    }

    Stream stream;

    if (this.cChunkData == null)
    {
        stream = new MemoryStream();
    }
    else
    {
        // Wraps the payload array itself without copying it. With writeable false, the stream
        // rejects writes and GetBuffer is refused.
        stream = new MemoryStream(this.cChunkData, 0, this.cChunkData.Length, writeable, writeable);
    }

    return stream;
}

private void Encode()
{
    this.cChunkCRC = Crc32.Encode(this.cChunkData, this.cChunkData == null ? 0 : (uint)this.cChunkData.Length);
}

private static bool IsChunkContainer(uint id)
{
    // Only these IDs are treated as containers; every other ID is read as a raw payload.
    switch (id)
    {
        case 0x40000:
        case 0x40010:
        case 0x40020:
        case 0x40030:
        case 0x40040:
        case 0x40050:
        case 0x40060:
        case 0x40070:
        case 0x40080:
        case 0x40090:
            return true;
    }

    return false;
}

} // end of class RecordBlock
} // end of namespace AcpImport
