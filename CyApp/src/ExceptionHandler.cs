using System;
using System.Threading;
using Brivelin.CyUtil;

namespace Brivelin.CyApp
{
  /// <summary>
  /// Handles exceptions of the UI thread: each is logged and passed on, so that it leaves the main
  /// loop and Main saves the open documents.
  /// </summary>
  internal class ExceptionHandler
  {
    public void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
    {
      Logging.Log(sender, "OnApplicationThreadException", e.Exception, LoggingType.Error);
      throw new ApplicationException(e.Exception.Message, e.Exception);
    }
  }
}
