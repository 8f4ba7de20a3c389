using System;
using System.IO;
using Brivelin.CyAEC.Materials;
using Brivelin.CyCore;
using Brivelin.CyMath;
using Brivelin.CyUtil;
using Brivelin.CyVisu.Public;

namespace ab
{
    /// <summary>
    /// A file of the project's library, looked up by its name in the folders of the search paths; it
    /// is missing while it is not found.
    /// </summary>
    internal abstract class LibraryFile : ICloneable
    {
        protected LibraryFile(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string FullPath { get; private set; }

        public bool IsMissing
        {
            get
            {
                return FullPath == null;
            }
        }

        public void Resolve(PathList paths)
        {
            FullPath = paths.FindFile(Name);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// The name as the lists show it, a missing file marked.
        /// </summary>
        public override string ToString()
        {
            return IsMissing ? string.Format(ResourceHelper.GetString("strMissingFile"), Name) : Name;
        }
    }

    /// <summary>
    /// A texture of the library by its id; loading it makes its material.
    /// </summary>
    internal class TextureEntry : LibraryFile
    {
        public TextureEntry(int id, string name)
            : base(name)
        {
            Id = id;
        }

        public int Id { get; private set; }

        public AECMaterial Material { get; private set; }

        public void Load()
        {
            Resolve(Brivelin.CyCore.Application.Settings.Path.TexturePaths);
            Material = new AECMaterial(Path.GetFileNameWithoutExtension(Name.Replace('\\', '/')), FullPath);
            Material.LoadVisuMaterial();
        }
    }

    /// <summary>
    /// An object file (.aco) that the project places; loading it loads its scene node.
    /// </summary>
    internal class ObjectEntry : LibraryFile
    {
        public ObjectEntry(string name)
            : base(name)
        {
        }

        public ISceneNode SceneNode { get; private set; }

        public void Load()
        {
            Resolve(Brivelin.CyCore.Application.Settings.Path.ObjectPaths);
            SceneNode = IsMissing ? null : SceneManager.LoadSceneNode(FullPath);
        }

        public void Unload()
        {
            SceneNode = null;
        }
    }

    /// <summary>
    /// A placement of an object: its story, its matrix and the object's file name.
    /// </summary>
    internal class SceneNodeEntry : ICloneable
    {
        public SceneNodeEntry(int story, Matrix4 matrix, string objectName)
        {
            Story = story;
            Matrix = matrix;
            ObjectName = objectName;
        }

        public int Story { get; private set; }

        public Matrix4 Matrix { get; private set; }

        public string ObjectName { get; private set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
