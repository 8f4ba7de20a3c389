namespace AcpImport
{
    /// <summary>
    /// A library texture by its id and name, as the library chunk lists it.
    /// </summary>
    internal class NamedFile : ab.TextureEntry
    {
        public NamedFile(int id, string name)
            : base(id, name)
        {
        }
    }
}
