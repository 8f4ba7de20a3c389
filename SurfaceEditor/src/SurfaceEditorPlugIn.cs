/*
 * Initialize is the only member with an effect; the remaining members just describe the plug-in to
 * the host.
 */
using System.Reflection;
using Brivelin.CyAEC.Elements.Surfaces;
using Brivelin.CyPlugIn;

namespace Brivelin.PlugIns.SurfaceEditor
{
    /// <summary>
    /// Plug-in entry point: registers the surface properties and the surface element properties as
    /// default properties of surfaces.
    /// </summary>
    public class SurfaceEditorPlugIn : IPlugIn
    {
        public void Initialize(IPlugInHost plugInHost)
        {
            Brivelin.CyCore.Application.BaseProps.Register(typeof(BaseSurface), 0, new SurfaceProperties());
            Brivelin.CyCore.Application.BaseProps.Register(typeof(BaseSurface), 0, new SurfaceElementsProperties());
        }

        /// <summary>
        /// Nothing to release, since Initialize keeps no reference to the host or to the registered
        /// property objects.
        /// </summary>
        public void Dispose()
        {
        }

        public string Name { get { return "SurfaceEditor"; } }

        public string Description { get { return "Surface properties and their defaults."; } }

        public string Author { get { return "Brivelin"; } }

        /// <summary>
        /// Read from the assembly holding this class on each call, so it follows that assembly's
        /// version number.
        /// </summary>
        public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
    }
}
