namespace Brivelin.PlugIns.Properties
{
    /// <summary>
    /// The plug-in's resources (Resources.resx), read through ResourceHelper: imgSurface32, the list
    /// image of the surface page, a blank placeholder.
    /// </summary>
    internal static class Resources
    {
    }
}
