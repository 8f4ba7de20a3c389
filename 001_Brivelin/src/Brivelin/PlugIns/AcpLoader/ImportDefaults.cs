/*
 * Keeps the frame materials for imported windows and doors, and loads and stores them by material
 * name under a registry key of the current user. ReadDefaults fills both, from the registry or
 * from the material database's defaults. WriteDefaults saves the names back, which the import
 * dialog's extended-data button calls after OK. Clone and CopyValuesTo both go through
 * CopyValuesFrom, so a copy holds its own material objects built from name and texture file.
 */
using System.ComponentModel;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Materials;
using Brivelin.CyGUI.Base;
using Brivelin.CyGUI.Base.Defaults;
using Brivelin.CyUtil;
using Microsoft.Win32;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// The import's extended data: the frame materials of windows and doors, kept in the registry
    /// (HKCU\Software\Brivelin\CyApp\AcpImport) by material name.
    /// </summary>
    public class ImportDefaults : CyDialogData, ICyDialogDefaultsProvider
    {
        /// <summary>
        /// A relative subkey path, opened under HKEY_CURRENT_USER by both ReadDefaults and
        /// WriteDefaults.
        /// </summary>
        private const string Key = RegistryAccess.ApplicationKey + @"\AcpImport";

        private readonly OpeningDefaults windowDefaults = new OpeningDefaults();
        private readonly OpeningDefaults doorDefaults = new OpeningDefaults();

        public OpeningDefaults WindowDefaults
        {
            get
            {
                return windowDefaults;
            }
        }

        public OpeningDefaults DoorDefaults
        {
            get
            {
                return doorDefaults;
            }
        }

        public override string DialogTitle
        {
            get
            {
                return ResourceHelper.GetString("strImportDefaults");
            }
        }

        /// <summary>
        /// Stored names are taken; otherwise the database's default window and door frames.
        /// </summary>
        public bool ReadDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            // OpenSubKey returns null when the subkey does not exist yet, and ReadMaterial handles
            // that null.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
            {
                windowDefaults.FrameMaterial = ReadMaterial(key, "WindowFrameMaterial", "aecMatWindowFrame");
                doorDefaults.FrameMaterial = ReadMaterial(key, "DoorFrameMaterial", "aecMatDoorFrame");
            }
            return true;
        }

        public bool WriteDefaults(CyDialogDefaultsEventArgs eventArgs)
        {
            // CreateSubKey opens the key or creates it when absent, so the first save also works.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("WindowFrameMaterial", windowDefaults.FrameMaterial.Name);
                key.SetValue("DoorFrameMaterial", doorDefaults.FrameMaterial.Name);
            }
            return true;
        }

        private static AECMaterial ReadMaterial(RegistryKey key, string name, string defaultKey)
        {
            // With no key, or with no string value under the name, the database's default name for
            // defaultKey is used. For example, a stored value "Oak" gives CreateMaterial("Oak",
            // false, false), while an empty registry gives the default frame material.
            string material = key == null ? null : key.GetValue(name) as string;
            return AECManager.MaterialDatabase.CreateMaterial(material ?? AECManager.MaterialDatabase.GetDefaultMaterialName(defaultKey), false, false);
        }

        public void CopyValuesFrom(ImportDefaults source)
        {
            // Both opening kinds are copied the same way, each into a fresh material.
            windowDefaults.CopyValuesFrom(source.windowDefaults);
            doorDefaults.CopyValuesFrom(source.doorDefaults);
        }

        /// <summary>
        /// The cast needs the destination to be an ImportDefaults; any other CyDialogData throws
        /// InvalidCastException.
        /// </summary>
        public override void CopyValuesTo(CyDialogData destination)
        {
            ((ImportDefaults)destination).CopyValuesFrom(this);
        }

        public override object Clone()
        {
            ImportDefaults clone = new ImportDefaults();
            clone.CopyValuesFrom(this);
            return clone;
        }
    }

    /// <summary>
    /// Defaults of one kind of opening.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OpeningDefaults
    {
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public AECMaterial FrameMaterial { get; set; }

        /// <summary>
        /// A copy of the material, so that editing one leaves the other.
        /// </summary>
        public void CopyValuesFrom(OpeningDefaults source)
        {
            // A null source material stays null; otherwise only Name and TextureFile carry over
            // into the new material.
            FrameMaterial = source.FrameMaterial == null ? null : new AECMaterial(source.FrameMaterial.Name, source.FrameMaterial.TextureFile);
        }

        public override string ToString()
        {
            return FrameMaterial == null ? string.Empty : FrameMaterial.Name;
        }
    }
}
