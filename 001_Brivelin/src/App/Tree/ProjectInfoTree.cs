/*
 * Shows a project's node tree as a checkable WinForms tree and writes check changes back to each
 * node's IsVisible. ShowProjectInfo rebuilds the view from the model under the filling flag. A
 * user's check then passes down to the child view nodes, and OnAfterCheck raises
 * ProjectInfoChanged.
 */
using System;
using System.Windows.Forms;

namespace App.Tree
{
    /// <summary>
    /// Der Projektbaum: das Projekt und seine Geschosse mit Kontrollkaestchen. Ein Haken setzt
    /// IsVisible des Elements und meldet ProjectInfoChanged; der Haken des Projekts gilt fuer alle
    /// Geschosse.
    /// </summary>
    internal class ProjectInfoTree : TreeView
    {
        /// <summary>
        /// Set while ShowProjectInfo fills the view, so OnAfterCheck ignores the checks copied from
        /// IsVisible.
        /// </summary>
        private bool filling;

        public event EventHandler ProjectInfoChanged;

        public void ShowProjectInfo(TreeNode project)
        {
            filling = true;
            Nodes.Clear();
            Nodes.Add(CreateNode(project));
            ExpandAll();
            filling = false;
        }

        private static System.Windows.Forms.TreeNode CreateNode(TreeNode node)
        {
            // Each view node keeps its model node in Tag, which OnAfterCheck casts back to
            // App.Tree.TreeNode.
            System.Windows.Forms.TreeNode viewNode = new System.Windows.Forms.TreeNode(node.ToString());
            viewNode.Tag = node;
            viewNode.Checked = node.IsVisible;
            if (node.Children != null)
            {
                foreach (TreeNode child in node.Children)
                {
                    viewNode.Nodes.Add(CreateNode(child));
                }
            }
            return viewNode;
        }

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            base.OnAfterCheck(e);
            if (filling)
            {
                return;
            }

            ((TreeNode)e.Node.Tag).IsVisible = e.Node.Checked;
            // Setting a child's Checked raises its own AfterCheck, so the check spreads through
            // the whole subtree and sets each node's IsVisible.
            foreach (System.Windows.Forms.TreeNode child in e.Node.Nodes)
            {
                child.Checked = e.Node.Checked;
            }

            if (ProjectInfoChanged != null)
            {
                ProjectInfoChanged(this, EventArgs.Empty);
            }
        }
    }
}
