/*
 * Moves the values of a properties object between its own controls and that data, in the direction
 * that UpdateDialogData is told. The constructor builds and places the controls, so they exist
 * before the framework calls UpdateDialogData. The material is edited by name in the first
 * material slot. The dimension and sub-element controls are shown and read only when the data is
 * also SurfaceElementsProperties, and they are hidden otherwise.
 */
using System;
using System.Windows.Forms;
using Brivelin.CyAEC;
using Brivelin.CyAEC.Elements;
using Brivelin.CyAEC.Materials;
using Brivelin.CyGUI.Base;

namespace Brivelin.PlugIns.SurfaceEditor
{
    /// <summary>
    /// The dialog page of the surface properties: the material, and for surface elements their
    /// width, height, thickness, rabbet and whether sub-elements are created.
    /// </summary>
    public class SurfacePropertiesPage : CyDialogPage
    {
        private Label lblMaterial;
        private TextBox txtMaterial;
        private Label lblWidth;
        private NumericUpDown numWidth;
        private Label lblHeight;
        private NumericUpDown numHeight;
        private Label lblThickness;
        private NumericUpDown numThickness;
        private Label lblRabbet;
        private NumericUpDown numRabbet;
        private CheckBox chkCreateSubElements;

        public SurfacePropertiesPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With true the values are read from the controls into the data, with false written to the
        /// controls. The dimension controls are shown for surface elements only.
        /// </summary>
        public override UpdateDialogDataResult UpdateDialogData(bool updateDialogData)
        {
            AECProperties properties = Data as AECProperties;
            if (properties == null)
            {
                return UpdateDialogDataResult.UnknownDataFailure;
            }

            SurfaceElementsProperties elements = properties as SurfaceElementsProperties;
            // This is the name of the first material, or empty when the list is empty or its first
            // entry is null. It is both what the text box shows and what an edit is compared
            // against.
            string current = properties.Materials.Count > 0 && properties.Materials[0] != null ? properties.Materials[0].Name : string.Empty;
            if (updateDialogData)
            {
                // An unchanged name leaves the existing material object in place instead of
                // creating a new one.
                if (txtMaterial.Text != current)
                {
                    // An empty name gives no material: the list is left empty, and ReadDefaults of the
                    // surface properties puts the user's or the database's material back.
                    AECMaterial material = AECManager.MaterialDatabase.CreateMaterial(txtMaterial.Text, false, true);
                    if (material != null)
                        properties.SetMaterial(0, material);
                    else
                        properties.Materials.Clear();
                }
                if (elements != null)
                {
                    elements.Width = (double)numWidth.Value;
                    elements.Height = (double)numHeight.Value;
                    elements.Thickness = (double)numThickness.Value;
                    elements.Rabbet = (double)numRabbet.Value;
                    elements.CreateSubElements = chkCreateSubElements.Checked;
                }
                return UpdateDialogDataResult.SuccessReadDataFromInterface;
            }

            txtMaterial.Text = current;
            // Visibility is set only on the write path. The read path reaches these controls only
            // through the same elements check, so hidden values are never read back.
            foreach (Control control in new Control[] { lblWidth, numWidth, lblHeight, numHeight, lblThickness, numThickness, lblRabbet, numRabbet, chkCreateSubElements })
            {
                control.Visible = elements != null;
            }
            if (elements != null)
            {
                // Each value must lie between 0 and 1000, since setting NumericUpDown.Value
                // outside that range throws. The minimum is left at its default of 0 and the
                // maximum is set by CreateNumber.
                numWidth.Value = (decimal)elements.Width;
                numHeight.Value = (decimal)elements.Height;
                numThickness.Value = (decimal)elements.Thickness;
                numRabbet.Value = (decimal)elements.Rabbet;
                chkCreateSubElements.Checked = elements.CreateSubElements;
            }
            return UpdateDialogDataResult.SuccessWriteDataToInterface;
        }

        private static NumericUpDown CreateNumber(string name, int top)
        {
            return new NumericUpDown { Name = name, Left = 120, Top = top, Width = 100, DecimalPlaces = 3, Increment = 0.01m, Maximum = 1000 };
        }

        private void InitializeComponent()
        {
            lblMaterial = new Label { Name = "lblMaterial", Text = "Material", Left = 8, Top = 12, AutoSize = true };
            txtMaterial = new TextBox { Name = "txtMaterial", Left = 120, Top = 8, Width = 200 };
            lblWidth = new Label { Name = "lblWidth", Text = "Width", Left = 8, Top = 42, AutoSize = true };
            numWidth = CreateNumber("numWidth", 38);
            lblHeight = new Label { Name = "lblHeight", Text = "Height", Left = 8, Top = 72, AutoSize = true };
            numHeight = CreateNumber("numHeight", 68);
            lblThickness = new Label { Name = "lblThickness", Text = "Thickness", Left = 8, Top = 102, AutoSize = true };
            numThickness = CreateNumber("numThickness", 98);
            lblRabbet = new Label { Name = "lblRabbet", Text = "Rabbet", Left = 8, Top = 132, AutoSize = true };
            numRabbet = CreateNumber("numRabbet", 128);
            chkCreateSubElements = new CheckBox { Name = "chkCreateSubElements", Text = "Create sub-elements", Left = 8, Top = 160, AutoSize = true };
            Controls.AddRange(new Control[] { lblMaterial, txtMaterial, lblWidth, numWidth, lblHeight, numHeight, lblThickness, numThickness, lblRabbet, numRabbet, chkCreateSubElements });
            Name = "SurfacePropertiesPage";
        }
    }
}
