namespace Brivelin.CyApp
{
  /// <summary>
  /// Requests of the viewer, carried in WParam of the registered viewer message.
  /// </summary>
  public enum CYViewerMessages
  {
    /// <summary>
    /// Place the file named by the viewer pipe.
    /// </summary>
    NewFile = 1
  }
}
