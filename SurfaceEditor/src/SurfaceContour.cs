using System;

namespace Brivelin.PlugIns.SurfaceEditor
{
    /// <summary>
    /// The contour of this plug-in's first version, kept so that version-0 data can be read; the
    /// upgrade in SurfaceProperties moves it into the framework's contours.
    /// </summary>
    [Serializable]
    [Obsolete("Use Brivelin.CyAEC.Elements.Surfaces.SurfaceContour.")]
    public class SurfaceContour : Brivelin.CyAEC.Elements.Surfaces.SurfaceContour
    {
    }
}
