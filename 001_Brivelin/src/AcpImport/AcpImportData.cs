/*
 * Holds the state of one import of a file into a document and drives that import in stages.
 * BeginLoad resets the state and opens a fresh import context for the file. Callers then fill the
 * exposed lists. ReplaceMissingTextures, ReplaceMissingObjects and ShowWarnings each show a dialog
 * with this instance as its data, and each sets a flag that DialogTitle reads. ImportDocument
 * loads textures and objects, builds the document objects, and then applies the stored property
 * mappings to the created elements. CopyTo makes per-entry copies, and CopyValuesTo and Clone both
 * build on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Brivelin.CyGUI;
using Brivelin.CyGUI.Base;
using Brivelin.CyMath;
using Brivelin.CyUtil;
using Brivelin.PlugIns.AcpLoader;

namespace AcpImport
{
    partial class AcpImportData : CyDialogData, ICloneable
    {
        #region Fields
        string fileName;
        /// <summary>
        /// Owned by this instance; it is replaced in BeginLoad and in CopyTo, and it is disposed in
        /// Dispose.
        /// </summary>
        ab.ImportContext context;
        /// <summary>
        /// Set by callers and used only as the progress total during the post-processing pass of
        /// ImportDocument.
        /// </summary>
        int progressMaximum;
        /// <summary>
        /// These readonly lists are returned directly by their properties, so callers fill and edit
        /// them in place and never replace them.
        /// </summary>
        readonly List<ab.ObjectEntry> objects = new List<ab.ObjectEntry>();
        readonly List<ab.TextureEntry> textures = new List<ab.TextureEntry>();
        readonly List<ab.SceneNodeEntry> sceneNodes = new List<ab.SceneNodeEntry>();
        readonly StringCollection warnings = new StringCollection();
        readonly ImportDefaults defaults = new ImportDefaults();
        /// <summary>
        /// Together with replacingTextures and replacingObjects, this flag selects DialogTitle;
        /// showingWarnings is checked first.
        /// </summary>
        bool showingWarnings;
        bool replacingTextures;
        bool replacingObjects;
        /// <summary>
        /// Guards the cleanup so that a repeated Dispose call does not dispose the context or
        /// unload objects again.
        /// </summary>
        bool disposed;
        #endregion

        #region Construction
        public AcpImportData(string fileName)
        {
            this.fileName = fileName;
        }

        public AcpImportData(AcpImportData source)
            : base(source)
        {
            if (source == null)
            {
                throw new BaseArgumentNullException("source");
            }

            // CopyTo fills every field of the new instance from source except the disposed flag,
            // so a copy starts out undisposed.
            source.CopyTo(this);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        // The context is set to null after disposal so that later code finds no
                        // context, rather than a disposed one.
                        if (context != null)
                        {
                            context.Dispose();
                            context = null;
                        }

                        // Objects are unloaded here but not removed from the list.
                        foreach (ab.ObjectEntry entry in objects)
                        {
                            entry.Unload();
                        }
                    }
                }
                disposed = true;
            }
            finally
            {
                // Runs in finally so that the base cleanup happens even if disposing the context
                // or unloading an object throws.
                base.Dispose(disposing);
            }
        }

        #region Interface
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public ab.ImportContext Context
        {
            get
            {
                return context;
            }
        }

        public List<ab.ObjectEntry> Objects
        {
            get
            {
                return objects;
            }
        }

        public List<ab.TextureEntry> Textures
        {
            get
            {
                return textures;
            }
        }

        public List<ab.SceneNodeEntry> SceneNodes
        {
            get
            {
                return sceneNodes;
            }
        }

        public StringCollection Warnings
        {
            get
            {
                return warnings;
            }
        }

        public int ProgressMaximum
        {
            get
            {
                return progressMaximum;
            }
            set
            {
                progressMaximum = value;
            }
        }

        public ImportDefaults Defaults
        {
            get
            {
                return defaults;
            }
        }
        #endregion

        public void BeginLoad(ProjectImporter importer)
        {
            // Clears the dialog-title flags so that a new load starts with the plain title.
            showingWarnings = false;
            replacingTextures = false;
            replacingObjects = false;
            textures.Clear();
            sceneNodes.Clear();
            warnings.Clear();

            // The context is named after the bare file name; for example, "house.acp" gives
            // "house".
            string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // Disposes the context left from an earlier load before replacing it, so only one
            // context is held at a time.
            if (context != null)
            {
                context.Dispose();
            }
            context = new ab.ImportContext(name);
            context.Initialize(importer, fileName, name);
            
            // The frame materials below are loaded only when they have no VisuMaterial yet after
            // the defaults are read, so a loaded material is not loaded again.
            defaults.ReadDefaults(new CyDialogDefaultsEventArgs(defaults, false));

            if (defaults.WindowDefaults.FrameMaterial.VisuMaterial == null)
            {
                defaults.WindowDefaults.FrameMaterial.LoadVisuMaterial();
            }

            if (defaults.DoorDefaults.FrameMaterial.VisuMaterial == null)
            {
                defaults.DoorDefaults.FrameMaterial.LoadVisuMaterial();
            }
        }

        public void AddWarning(string warning)
        {
            AddWarningUnique(warning, false);
        }

        /// <summary>
        /// When unique is true, the method scans the collection linearly with case-sensitive string
        /// equality, so "Wall" and "wall" are both kept; AddWarning passes false and always
        /// appends.
        /// </summary>
        public void AddWarningUnique(string warning, bool unique)
        {
            if (unique)
            {
                foreach (string existing in warnings)
                {
                    if (existing == warning)
                    {
                        return;
                    }
                }
            }

            warnings.Add(warning);
        }

        public void ReplaceMissingTextures()
        {
            // The flag stays set while the dialog is shown, so DialogTitle gives the
            // missing-textures title for that dialog.
            replacingTextures = HasMissingTextures();

            if (replacingTextures)
            {
                try
                {
                    ReplaceTexturesDialog dialog = new ReplaceTexturesDialog();
                    if (dialog.ShowDialog(Brivelin.CyCore.Application.MDIWindow, this) != System.Windows.Forms.DialogResult.OK)
                    {
                        // Any result other than OK aborts the import by throwing
                        // ProgressAbortException to the caller.
                        throw new ProgressAbortException();
                    }
                }
                finally
                {
                    // Reset in finally so the title reverts even when the user cancels and the
                    // exception propagates.
                    replacingTextures = false;
                }
            }
        }

        public void ReplaceMissingObjects()
        {
            // Works like ReplaceMissingTextures, but for objects and their title.
            replacingObjects = HasMissingObjects();

            if (replacingObjects)
            {
                try
                {
                    ReplaceObjectsDialog dialog = new ReplaceObjectsDialog();
                    if (dialog.ShowDialog(Brivelin.CyCore.Application.MDIWindow, this) != System.Windows.Forms.DialogResult.OK)
                    {
                        throw new ProgressAbortException();
                    }
                }
                finally
                {
                    replacingObjects = false;
                }
            }
        }

        #region Methods
        public void ShowWarnings()
        {
            // No dialog is shown when there are no warnings.
            if (warnings.Count > 0)
            {
                WarningsDialog dialog = new WarningsDialog();
                dialog.ShowDialog(Brivelin.CyCore.Application.MDIWindow, this);
            }
        }

        public void ImportDocument(Brivelin.CyCore.Document document, CyProgressDialog progress)
        {
            try
            {
                // Textures are loaded before objects, and both are loaded before document objects
                // are created; each step resets the progress bar to its own count.
                LoadTextures(progress);
                LoadObjects(progress);
                CreateDocumentObjects(document, progress);

                string postProcessText = ResourceHelper.GetString("strDocLoadProgressPostProcessObjects");

                if (progress != null)
                {
                    // The post-processing total comes from progressMaximum, which callers set, not
                    // from a count taken here.
                    progress.OverallValue = 0;
                    progress.OverallMaximum = progressMaximum;
                }

                // Walks each foil in the document group. A child gets its properties updated only
                // if its Tag is an ElementMapping and it is an AECElement; other children are
                // skipped and do not advance the progress.
                foreach (Brivelin.CyCore.IBaseObject item in document.DocumentGroup.BaseObjectList)
                {
                    Brivelin.CyCore.BFoil foil = item as Brivelin.CyCore.BFoil;
                    if (foil != null)
                    {
                        foreach (Brivelin.CyCore.IBaseObject child in foil.BaseObjectList)
                        {
                            Brivelin.CyCore.BaseObject baseObject = child as Brivelin.CyCore.BaseObject;
                            if (baseObject != null)
                            {
                                ab.ElementMapping mapping = baseObject.Tag as ab.ElementMapping;
                                if (mapping != null)
                                {
                                    Brivelin.CyAEC.Elements.AECElement element = baseObject as Brivelin.CyAEC.Elements.AECElement;
                                    if (element != null)
                                    {
                                        if (progress != null)
                                        {
                                            progress.OverallValue += 1;
                                            // With five mapped elements and progressMaximum 5, the
                                            // third step shows the resource text followed by
                                            // "(3/5)".
                                            progress.OverallText = string.Format("{0} ({1}/{2})", postProcessText, progress.OverallValue, progress.OverallMaximum);
                                        }

                                        for (int index = 0; index < element.Properties.Count; index++)
                                        {
                                            Brivelin.CyAEC.Elements.AECProperties properties = element.Properties[index] as Brivelin.CyAEC.Elements.AECProperties;
                                            if (properties != null)
                                            {
                                                // Each property mapping whose PropertyIndex equals
                                                // the current index applies to that property set;
                                                // one index can receive several mappings, and
                                                // mappings with no matching index are never applied.
                                                foreach (ab.PropertyMapping propertyMapping in mapping)
                                                {
                                                    if (propertyMapping.PropertyIndex == index)
                                                    {
                                                        propertyMapping.Apply(this, properties);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                FinishDocument(document);
            }
            finally
            {
                // Set in finally so that a later ShowWarnings gets the warnings title even when
                // the import throws.
                showingWarnings = true;
            }
        }
        #endregion

        #region 'CyDialogData' Members
        public override string DialogTitle
        {
            get
            {
                // Checked in priority order: warnings, then missing textures, then missing
                // objects, then the default title.
                if (showingWarnings)
                {
                    return ResourceHelper.GetString("strAcpImportDataWarnings");
                }

                if (replacingTextures)
                {
                    return ResourceHelper.GetString("strAcpImportDataMissingTextures");
                }

                if (replacingObjects)
                {
                    return ResourceHelper.GetString("strAcpImportDataMissingObjects");
                }

                return ResourceHelper.GetString("strAcpImportData");
            }
        }

        public override Type DialogType
        {
            get
            {
                return typeof(AcpImportDialog);
            }
        }

        public override void CopyValuesTo(CyDialogData destination)
        {
            if (object.ReferenceEquals(destination, null))
            {
                throw new BaseArgumentNullException("destination");
            }

            // Copying onto itself returns early, because otherwise CopyTo would dispose this
            // instance's own context and then build a new one from it.
            if (object.ReferenceEquals(destination, this))
            {
                return;
            }

            AcpImportData target = destination as AcpImportData;
            if (target == null)
            {
                throw new BaseArgumentException("Parameter has not type 'AcpImportData'.", "destination");
            }

            CopyTo(target);
        }
        #endregion

        #region 'ICloneable' Members
        public override object Clone()
        {
            return new AcpImportData(this);
        }
        #endregion

        #region Other
        /// <summary>
        /// Returns null when GetStory finds no story for the index; otherwise returns that story's
        /// current foil.
        /// </summary>
        internal Brivelin.CyCore.BFoil GetStoryFoil(int index)
        {
            Brivelin.CyAEC.Model.BStory story = GetStory(index);
            if (story == null)
            {
                return null;
            }

            return story.CurrentFoil;
        }
        #endregion

        void LoadTextures(CyProgressDialog progress)
        {
            string text = ResourceHelper.GetString("strDocLoadProgressLoadingTextures");

            if (progress != null)
            {
                progress.OverallValue = 0;
                // The bar counts from 0 up to the texture count; with four textures the second
                // step reads "(2/4)". A null progress skips all progress updates.
                progress.OverallMaximum = textures.Count;
            }

            foreach (ab.TextureEntry texture in textures)
            {
                if (progress != null)
                {
                    progress.OverallValue += 1;
                    progress.OverallText = string.Format("{0} ({1}/{2})", text, progress.OverallValue, progress.OverallMaximum);
                }

                texture.Load();
            }
        }

        void LoadObjects(CyProgressDialog progress)
        {
            string text = ResourceHelper.GetString("strDocLoadProgressLoadingObjects");

            if (progress != null)
            {
                progress.OverallValue = 0;
                progress.OverallMaximum = objects.Count;
            }

            foreach (ab.ObjectEntry entry in objects)
            {
                if (progress != null)
                {
                    progress.OverallValue += 1;
                    progress.OverallText = string.Format("{0} ({1}/{2})", text, progress.OverallValue, progress.OverallMaximum);
                }

                entry.Load();
            }
        }

        void CopyTo(AcpImportData target)
        {
            // Overwrites every field of target; the context and each list entry are replaced with
            // new instances built from this instance.
            target.fileName = fileName;

            // The target's previous context is disposed before it is replaced, so the target does
            // not keep the old one alive.
            if (target.context != null)
            {
                target.context.Dispose();
            }
            target.context = new ab.ImportContext(context);

            target.showingWarnings = showingWarnings;
            target.progressMaximum = progressMaximum;
            target.replacingTextures = replacingTextures;
            target.replacingObjects = replacingObjects;

            target.objects.Clear();
            foreach (ab.ObjectEntry entry in objects)
            {
                // Each entry is added as the result of its Clone, not as the same entry object.
                target.objects.Add((ab.ObjectEntry) entry.Clone());
            }

            target.textures.Clear();
            foreach (ab.TextureEntry texture in textures)
            {
                target.textures.Add((ab.TextureEntry) texture.Clone());
            }

            target.sceneNodes.Clear();
            foreach (ab.SceneNodeEntry sceneNode in sceneNodes)
            {
                target.sceneNodes.Add((ab.SceneNodeEntry) sceneNode.Clone());
            }

            target.warnings.Clear();
            foreach (string warning in warnings)
            {
                target.warnings.Add(warning);
            }

            // Defaults are copied into the target's existing readonly instance through
            // CopyValuesFrom.
            target.defaults.CopyValuesFrom(defaults);
        }
    }
}
