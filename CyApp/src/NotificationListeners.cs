using System;
using System.Linq;
using Brivelin.CyCatalog;
using Brivelin.CyCore;

namespace Brivelin.CyApp
{
  /// <summary>
  /// Listens to the document manager: the View3D tools are enabled while a view is open.
  /// </summary>
  internal class DocManNotificationListener
  {
    private MDIParent m_mdiParent;

    public void Attach(MDIParent mdiParent)
    {
      m_mdiParent = mdiParent;
      CyCore.Application.DocManager.ViewsChanged += OnViewsChanged;
    }

    private void OnViewsChanged(object sender, EventArgs e)
    {
      m_mdiParent.EnableView3DTools(CyCore.Application.DocManager.Documents.Count > 0);
    }
  }

  /// <summary>
  /// Listens to the tabbed documents: the caption names the active document.
  /// </summary>
  internal class DockingManagerNotificationListener
  {
    private MDIParent m_mdiParent;

    public void Attach(MDIParent mdiParent)
    {
      m_mdiParent = mdiParent;
      mdiParent.MdiChildActivate += OnMdiChildActivate;
    }

    private void OnMdiChildActivate(object sender, EventArgs e)
    {
      IView view = m_mdiParent.ActiveMdiChild as IView;
      m_mdiParent.SetDocumentCaption(view == null ? null : view.Document.Title);
    }
  }

  /// <summary>
  /// Listens to the catalog: it lists the object search paths' files, and a chosen one is placed
  /// like a file from the viewer.
  /// </summary>
  internal class CatalogNotificationListener
  {
    private MDIParent m_mdiParent;

    public void Attach(MDIParent mdiParent, Catalog catalog)
    {
      m_mdiParent = mdiParent;
      catalog.Fill();
      catalog.ItemActivated += OnItemActivated;
    }

    private void OnItemActivated(object sender, CatalogEventArgs e)
    {
      m_mdiParent.PostViewerMessage(e.FileName);
    }
  }
}
