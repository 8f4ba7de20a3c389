using System.IO;
using AcpImport;
using Brivelin.CyCore;
using Brivelin.CyVisu.Files;
using Brivelin.CyVisu.Public;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// Loads an ArCon object (.aco) as a scene node. The object file is a chunk file like a project;
    /// its mesh chunk (id_CHUNK) holds int vertex count, the vertices (Vector3), int triangle count
    /// and three vertex indices for each triangle. Other chunks stay with the node as they are.
    /// </summary>
    public class AcoSceneNodeLoader : ISceneNodeLoader
    {
        public string Extension
        {
            get
            {
                return ".aco";
            }
        }

        public ISceneNode LoadSceneNode(string fileName)
        {
            using (AcpChunkFile file = new AcpChunkFile())
            {
                if (!file.ReadChunks(fileName))
                {
                    return null;
                }

                SceneNode node = new SceneNode(Path.GetFileNameWithoutExtension(fileName));
                foreach (RecordBlock chunk in file.Chunks)
                {
                    if (chunk.ChunkId != AcpChunkFile.id_CHUNK)
                    {
                        node.NonVisualChunks.Add(new FileChunk(chunk.ChunkId, chunk.ChunkData));
                        continue;
                    }

                    BinaryReader reader = chunk.OpenReader();
                    try
                    {
                        int vertices = reader.ReadInt32();
                        for (int index = 0; index < vertices; index++)
                        {
                            node.Vertices.Add(AcpChunkFile.ReadVector3(reader));
                        }
                        int triangles = reader.ReadInt32();
                        for (int index = 0; index < triangles * 3; index++)
                        {
                            node.Triangles.Add(reader.ReadInt32());
                        }
                    }
                    finally
                    {
                        chunk.Close();
                    }
                }
                return node;
            }
        }
    }
}
