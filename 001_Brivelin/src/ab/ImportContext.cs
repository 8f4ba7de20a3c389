/*
 * Serves as the root of the project info: it has no parent, its children are the stories the
 * importer reads, and it holds the file name, the preview and the importer. The properties hold
 * nothing until Initialize runs. Initialize reads the stories, then skips records, then looks up
 * the preview chunk, calling the importer in that order.
 */
using System.IO;
using AcpImport;
using App.Tree;
using Brivelin.CyGUI.Drawing;

namespace ab
{
    /// <summary>
    /// The project info read from the file: the project node, its stories as children, the preview
    /// and the importer that read them.
    /// </summary>
    internal class ImportContext : TreeNode
    {
        private string fileName;
        private PreviewInfo preview;
        private ProjectImporter importer;

        public ImportContext(string name)
            : base(null, name, false)
        {
        }

        /// <summary>
        /// The copy shares the preview and importer objects with the source instead of duplicating
        /// them.
        /// </summary>
        public ImportContext(ImportContext source)
            : base(source)
        {
            fileName = source.fileName;
            preview = source.preview;
            importer = source.importer;
        }

        public override object Clone()
        {
            return new ImportContext(this);
        }

        public override string ToString()
        {
            return Name;
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public PreviewInfo Preview
        {
            get
            {
                return preview;
            }
        }

        public ProjectImporter Importer
        {
            get
            {
                return importer;
            }
        }

        /// <summary>
        /// Reads the stories and the preview of the project from the importer's chunks.
        /// </summary>
        public void Initialize(ProjectImporter importer, string fileName, string name)
        {
            this.importer = importer;
            this.fileName = fileName;
            Name = name;

            // Clearing first lets Initialize run again on the same context without doubling the
            // stories.
            Children.Clear();
            foreach (StoryNode story in importer.ReadStories(this))
            {
                Children.Add(story);
            }

            importer.SkipRecords();

            RecordBlock block = importer.GetBlock(ProjectImporter.PreviewChunk);
            if (block != null)
            {
                // The block is closed in finally even when reading the preview throws. With no
                // preview chunk, preview keeps its earlier value, which is null on a new context.
                BinaryReader reader = block.OpenReader();
                try
                {
                    preview = AcpChunkFile.ReadPreviewInfo(reader, fileName);
                }
                finally
                {
                    block.Close();
                }
            }
        }
    }
}
