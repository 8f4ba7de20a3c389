using System.Collections.Generic;
using Brivelin.CyAEC.Model;
using Brivelin.CyCore;
using Brivelin.CyGUI;
using Brivelin.CyUtil;
using App.Tree;

namespace AcpImport
{
    /// <summary>
    /// The other half of the import data: the stories of the new document, the pass that creates
    /// the document's objects, and the texture and object search.
    /// </summary>
    partial class AcpImportData
    {
        /// <summary>
        /// The stories created in the document, by their index in the file; unchecked stories have none.
        /// </summary>
        readonly Dictionary<int, BStory> stories = new Dictionary<int, BStory>();

        internal BStory GetStory(int index)
        {
            BStory story;
            return stories.TryGetValue(index, out story) ? story : null;
        }

        /// <summary>
        /// One pass over the stories: each checked story is created, then its walls, the rooms and
        /// ceilings they bound, roofs, the dormers and roof windows on them, openings in the walls,
        /// holes in the ceilings, stairs, guides, texts and objects. The room labels, which find
        /// their rooms through the walls, come last. Sets the post-processing maximum.
        /// </summary>
        void CreateDocumentObjects(Brivelin.CyCore.Document document, CyProgressDialog progress)
        {
            ProjectImporter importer = context.Importer;
            importer.context = this;
            importer.ProgressDialog = progress;
            stories.Clear();

            string text = ResourceHelper.GetString("strDocLoadProgressCreatingObjects");
            if (progress != null)
            {
                progress.OverallValue = 0;
                progress.OverallMaximum = context.Children.Count;
            }

            importer.ValidateRecords(document);
            for (int index = 0; index < context.Children.Count; index++)
            {
                if (progress != null)
                {
                    progress.OverallValue += 1;
                    progress.OverallText = string.Format("{0} ({1}/{2})", text, progress.OverallValue, progress.OverallMaximum);
                }

                StoryNode node = (StoryNode)context.Children[index];
                if (!node.IsVisible)
                {
                    continue;
                }

                StoryProperties properties = new StoryProperties();
                properties.ObjectName = node.Name;
                properties.Level = node.Level;
                properties.Height = node.Height;
                properties.FloorHeightPreset = node.FloorHeight;
                stories[node.Index] = new BStory(document, properties);

                importer.ImportWalls(document, index);
                importer.ImportRooms(document, index);
                importer.ImportCeilings(document, index);
                importer.ImportRoofs(document, index);
                importer.ImportDormers(document, index);
                importer.ImportOpenings(document, index, ProjectImporter.OpeningChunkBase);
                importer.ImportOpeningGroups(document, index);
                importer.ImportCeilingHoles(document, index);
                importer.ImportStairs(document, index);
                importer.ImportGuides(document, index);
                importer.ImportTexts(document, index);
                importer.ImportObjects(document, index);
            }
            importer.ImportRoomLabels(document);

            progressMaximum = 0;
            foreach (IBaseObject item in document.DocumentGroup.BaseObjectList)
            {
                BFoil foil = item as BFoil;
                if (foil != null)
                {
                    foreach (IBaseObject child in foil.BaseObjectList)
                    {
                        BaseObject baseObject = child as BaseObject;
                        if (baseObject != null && baseObject.Tag is ab.ElementMapping)
                        {
                            progressMaximum++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The document takes the project's file name; the stories of the import are let go.
        /// </summary>
        void FinishDocument(Brivelin.CyCore.Document document)
        {
            document.FileName = fileName;
            stories.Clear();
        }

        /// <summary>
        /// Looks the textures up again in the texture search paths.
        /// </summary>
        public void UpdateTexturePaths()
        {
            foreach (ab.TextureEntry texture in textures)
            {
                texture.Resolve(Brivelin.CyCore.Application.Settings.Path.TexturePaths);
            }
        }

        /// <summary>
        /// Looks the objects up again in the object search paths.
        /// </summary>
        public void UpdateObjectPaths()
        {
            foreach (ab.ObjectEntry entry in objects)
            {
                entry.Resolve(Brivelin.CyCore.Application.Settings.Path.ObjectPaths);
            }
        }

        bool HasMissingTextures()
        {
            UpdateTexturePaths();
            return textures.Exists(t => t.IsMissing);
        }

        bool HasMissingObjects()
        {
            UpdateObjectPaths();
            return objects.Exists(o => o.IsMissing);
        }
    }
}
