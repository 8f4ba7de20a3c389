/*
 * Two serializable property sets for surface elements, which the plug-in's dialog shows and
 * copies. SurfaceElementsProperties keeps dimensions (x width, y height, z thickness), a rabbet, a
 * sub-element flag and one texture transform. That transform is held both in a field and as the
 * sole entry of a list, and the copy constructor, CopyValuesTo and deserialization all rebuild the
 * list from it. SurfaceProperties adds no fields of its own: it stamps version 10 on write and,
 * when reading version 0 data, moves an old "Contours" entry into the base contour list. When
 * asked for dialog pages, each registers a SurfacePropertiesPage bound to itself, under the parent
 * node if one is given, otherwise at the container's top level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Elements.Surfaces;
using Brivelin.CyAEC.Materials;
using Brivelin.CyCore;
using Brivelin.CyGUI.Base;
using Brivelin.CyMath;
using Brivelin.CyMath.Collections;
using Brivelin.CyUtil;
using Brivelin.CyUtil.Attributes;
using Brivelin.CyVisu;
using Brivelin.CyVisu.Materials;
using Brivelin.PlugIns.Properties;
using System.Runtime.Serialization;
using Brivelin.CyGUI.Base.Defaults;


namespace Brivelin.PlugIns.SurfaceEditor
{
    [Serializable]
    public class SurfaceElementsProperties : AECProperties, ICyDialogPageProvider
    {
        #region Private Fields

		/// <summary>
		/// The same object as the single entry of _textureTransforms, so code that replaces one
		/// must keep the other in step, as CopyFrom does.
		/// </summary>
		private Transform3D _texTransform = null;
		
		private Transform3DList _textureTransforms = new Transform3DList (1); 
		
		/// <summary>
		/// Null until a constructor, CopyFrom or deserialization assigns it; Width, Height and
		/// Thickness read and write its components.
		/// </summary>
		private Vector3 _dimensions = null;
		
		private bool _createSubElements = false;
		
		private double _rabbet = 0.0;
		
		#endregion
		
		/// <summary>
		/// The base copies its own state first, then CopyFrom gives the clone its own Vector3 and a
		/// new Transform3D built from the source's.
		/// </summary>
		internal SurfaceElementsProperties(SurfaceElementsProperties source)
			: base (source)
		{
			CopyFrom (source, this); 
		}


		public SurfaceElementsProperties()
			: base(typeof (BaseSurface), 0)
		{
			_texTransform = new Transform3D();
			// The field initializer leaves the list empty, so this transform becomes its only
			// entry.
			_textureTransforms.Add(_texTransform);
			
			CreateDefaultMaterials ();

			// New elements start with zero width and height and a thickness of 0.1.
			_dimensions = new Vector3(0.0, 0.0, 0.1); 
		}
		
		
		#region SerializationObject Members

        /// <summary>
        /// Dimensions, CreateSubElements and TexTransform are fetched with GetValue, which throws
        /// if an entry is absent; Rabbet alone is optional.
        /// </summary>
        protected SurfaceElementsProperties(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _dimensions = (Vector3) info.GetValue("Dimensions", typeof (Vector3));
            _createSubElements = (bool) info.GetValue("CreateSubElements", typeof (bool));
            _texTransform = (Transform3D) info.GetValue("TexTransform", typeof (Transform3D));
            // Data saved before the rabbet was written has no "Rabbet" entry and keeps 0.
            foreach (SerializationEntry entry in info)
                if (entry.Name == "Rabbet")
                    _rabbet = (double) entry.Value;
            // The field initializer also runs for this constructor, so the list is empty here and
            // ends up holding just the deserialized transform.
            _textureTransforms.Add(_texTransform);
        }

        #endregion
        
        
		#region IDialogData Implementation
		/// <summary>
		/// Null throws, copying onto itself is a no-op, and any other type throws; base values are
		/// copied before the surface fields.
		/// </summary>
		public override void CopyValuesTo(CyDialogData destination)
		{
			if (ReferenceEquals(destination, null))
				throw new BaseArgumentNullException("destination");

			if (ReferenceEquals(destination, this))
				return;

			SurfaceElementsProperties targetProperties = destination as SurfaceElementsProperties;

			if (null == targetProperties)
				throw new BaseArgumentException("Parameter has not type 'SurfaceElementsProperties'.", "destination");
			
			base.CopyValuesTo(targetProperties);
			CopyFrom(this, targetProperties);
		}
		
		public override object Clone()
		{
			return new SurfaceElementsProperties(this);
		}
		#endregion
		
		/// <summary>
		/// Existing entries have their visual materials disposed before removal, then up to two
		/// defaults are added. A name the database cannot create is skipped, so the list may end
		/// with zero, one or two entries; when both exist, the "aecMatStairSteps" material is at
		/// index 0 and is what Material returns.
		/// </summary>
		public override void CreateDefaultMaterials()
		{
			if (materials.Count > 0)
			{
				materials.DisposeVisuMaterials();
				materials.Clear();
			}
			
			AECMaterial materialStepNose = AECManager.MaterialDatabase.CreateMaterial(
												AECManager.MaterialDatabase.GetDefaultMaterialName("aecMatStairSteps"), false, true); 
			AECMaterial materialFlightPanel = AECManager.MaterialDatabase.CreateMaterial(
												AECManager.MaterialDatabase.GetDefaultMaterialName("aecMatStairFlightpanel"), false, true);
			
			if (materialStepNose != null)
				materials.Add(materialStepNose);
			
			if (materialFlightPanel != null)
				materials.Add(materialFlightPanel);
		}
		
		public override Transform3DList TextureTransformList
		{
			get
			{
				return _textureTransforms;
			}
		}
		
		public double Thickness
		{
			get
			{
				// Width, Height and Thickness change the shared Vector3 in place, so a caller
				// holding the object returned by Dimensions sees the change.
				return _dimensions.z;
			}
			set
			{
				_dimensions.z = value;
			}
		}

		public double Width
		{
			get
			{
				return _dimensions.x;
			}
			set
			{
				_dimensions.x = value;
			}
		}

		public double Height
		{
			get
			{
				return _dimensions.y;
			}
			set
			{
				_dimensions.y = value;
			}
		}
		
		public IAECMaterial Material
		{
			get
			{
				// Returns null both for an empty list and when the first entry is not an
				// IAECMaterial.
				if (materials.Count > 0)
					return materials[0] as IAECMaterial;
				
				return null;
			}
		}
		
		public double Rabbet
		{
			get
			{
				return _rabbet;
			}
			set
			{
				_rabbet = value;
			}
		}		
		
		public bool CreateSubElements
		{
			get
			{
				return _createSubElements;
			}
			set
			{
				_createSubElements = value;
			}
		}
		
		public Vector3 Dimensions
		{
			get
			{
				// Returns the stored vector itself; the setter replaces the reference without
				// copying.
				return _dimensions;
			}
			set
			{
				_dimensions = value;
			}
		}

		public bool AddDialogPages(CyDialogPageArgs args)
		{
			// Null args yields false and adds no page; otherwise the page is captioned with
			// ObjectName.
			if (args == null)
				return false;

            var page = new SurfacePropertiesPage
                                                     {
                                                         Text = ObjectName
                                                     };
            page.SetDataReference(this);
            page.ListImage = ResourceHelper.LoadBitmap("imgSurface32") as Image;
            if (args.ParentPageNode != null)
                args.ParentPageNode.PageNodes.Add(page);
            else
                args.PageContainer.PageNodes.Add(page);			
			return true;
		}

		#region Copy
		private void CopyFrom(SurfaceElementsProperties source, SurfaceElementsProperties target)
		{
			// A fresh Vector3 keeps target and source from sharing dimensions.
			target._dimensions = new Vector3 (source._dimensions.x, source._dimensions.y, source._dimensions.z);
			target._createSubElements = source._createSubElements;
			target._rabbet = source._rabbet;
			if (target._textureTransforms == null)
			{
				target._textureTransforms = new Transform3DList ();
			}
			else
			{
				// Clearing first keeps the list to a single entry; the added transform is the same
				// object stored in target._texTransform.
				target._textureTransforms.Clear ();
			}

			target._texTransform = new Transform3D (source._texTransform);
			target.TextureTransformList.Add (target._texTransform);
		}
		#endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // These names must match the ones the deserialization constructor reads.
            info.AddValue("Dimensions", _dimensions);
            info.AddValue("TexTransform", _texTransform);
            info.AddValue("CreateSubElements", _createSubElements);
            info.AddValue("Rabbet", _rabbet);
        }
    }


    [Serializable]
	[ClassVersion(10)]
	public class SurfaceProperties : BaseSurfaceProperties, ICyDialogPageProvider, ICyDialogDefaultsProvider
	{
		/// <summary>
		/// Written into DataVersion by GetObjectData before the base writes its data.
		/// </summary>
		private const int CurrentSerializationVersion = 10;

		#region Copy-Konstruktor
		internal SurfaceProperties (SurfaceProperties source)
			: base (source)
		{
			CopyFrom (source, this); 
		}
		#endregion

		#region Konstruktoren
		/// <summary>
		/// The base receives the default "aecMatSurface" material name.
		/// </summary>
		public SurfaceProperties()
			: base(typeof (BaseSurface), 0, AECManager.MaterialDatabase.GetDefaultMaterialName("aecMatSurface"))
		{
		}
		#endregion

		#region SerializationObject Members
		protected SurfaceProperties(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
			// Runs only when the base read a DataVersion of 0. Every entry is scanned for
			// "Contours", and Contours is replaced with a new list holding the same contour
			// objects. Any exception is logged by message and swallowed, leaving Contours as the
			// base set it.
			if (DataVersion == 0)
			{
				// Try to upgrade old plugin:
				try
				{
					SerializationInfoEnumerator enumerator = info.GetEnumerator();
					while (enumerator.MoveNext())
					{
						if (enumerator.Name == "Contours")
						{
							#pragma warning disable 612,618
							List<SurfaceContour> oldContours = (List<SurfaceContour>)enumerator.Value;
							#pragma warning restore 612,618
							Contours = new List<Brivelin.CyAEC.Elements.Surfaces.SurfaceContour>();
							foreach (SurfaceContour contour in oldContours)
							{
								Contours.Add(contour);
							}
						}
					}
				} 
				catch (Exception ex)
				{
					Logging.Log(this, ex.Message);
				}
			}
		}
		#endregion SerializationObject Members

		#region IDialogData Implementation
		/// <summary>
		/// Same checks as in SurfaceElementsProperties; there are no surface-specific fields, so
		/// the base does the copying.
		/// </summary>
		public override void CopyValuesTo(CyDialogData destination)
		{
			if (ReferenceEquals(destination, null))
				throw new BaseArgumentNullException("destination");

			if (ReferenceEquals(destination, this))
				return;

			SurfaceProperties targetProperties = destination as SurfaceProperties;

			if (null == targetProperties)
				throw new BaseArgumentException("Parameter has not type 'SurfaceProperties'.", "destination");
			
			base.CopyValuesTo(targetProperties);
			CopyFrom(this, targetProperties);
		}
		
		public override object Clone()
		{
			return new SurfaceProperties(this);
		}
		#endregion IDialogData Implementation
		#region ICyDialogPageProvider Implementation
		public bool AddDialogPages(CyDialogPageArgs args)
		{
			if (args == null)
				return false;

            // Unlike the SurfaceElementsProperties page, this one gets no Text.
            var page = new SurfacePropertiesPage();
            page.SetDataReference(this);
            page.ListImage = ResourceHelper.LoadBitmap("imgSurface32") as Image;
            if (args.ParentPageNode != null)
                args.ParentPageNode.PageNodes.Add(page);
            else
                args.PageContainer.PageNodes.Add(page);
                			
			return true;
		}
		#endregion ICyDialogPageProvider Implementation
		
		#region Copy
		/// <summary>
		/// Left empty because this class holds no state of its own.
		/// </summary>
		private void CopyFrom(SurfaceProperties source, SurfaceProperties target)
		{
		}
		#endregion Copy
		#region SerializationObject
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Also changes this object's DataVersion, not only the written value.
			DataVersion = CurrentSerializationVersion;

			base.GetObjectData (info, context);
		}
		#endregion

		/// <summary>
		/// After the base reads defaults, an empty material list gets the user material stored for
		/// this type at indexes 0, 0, or else the database's "aecMatSurface" material. The method
		/// returns true whatever the base returned.
		/// </summary>
		public bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs)
		{
			base.ReadDefaults(eventArgs);
			if (materials.Count == 0)
			{
				AECMaterial aecMaterial =  AECManager.UserMaterials[UniqueTypeDescription, 0, 0]
														?? AECManager.MaterialDatabase.CreateMaterial(AECManager.MaterialDatabase.GetDefaultMaterialName("aecMatSurface"), false, true);

				materials.Add(aecMaterial);
			}
			return true;
		}
		public bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs)
		{
			// Passes the base result through unchanged.
			return base.WriteDefaults(eventArgs);
		}
	}
}
