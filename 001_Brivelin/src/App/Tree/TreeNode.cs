using System;
using System.Collections.Generic;

namespace App.Tree
{
    /// <summary>
    /// Base for all tree elements. A node whose Children is null is a leaf; an inner node always
    /// holds a list, which may be empty.
    /// </summary>
    internal abstract class TreeNode : IDisposable, ICloneable
    {
        /// <summary>
        /// das uebergeordnete Element oder null.
        /// </summary>
        private TreeNode parent = null;

        /// <summary>
        /// die untergeordneten Elemente oder null.
        /// </summary>
        private List<TreeNode> children = null;

        /// <summary>
        /// true wenn das Element sichtbar ist.
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// der Name des Elements
        /// </summary>
        private string name = "";

        /// <summary>
        /// ist true wenn das Element invalid ist.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// CopyFrom casts each child's Clone result to TreeNode, so an override must return a
        /// TreeNode or the copy throws InvalidCastException.
        /// </summary>
        public abstract object Clone();

        /// <summary>
        /// Erzeugt ein Element und fügt es in die Baumstruktur ein.
        /// </summary>
        /// <param name="parent">das Vater-Element oder null.</param>
        /// <param name="name">der Name</param>
        /// <param name="isLeaf">true wenn das Element ein Blatt ist.</param>
        public TreeNode(TreeNode parent, string name, bool isLeaf)
        {
            // Only the back reference is set; this node is not added to the parent's Children
            // here.
            this.parent = parent;
            // Leaves get null rather than an empty list, so callers must check Children for null.
            children = isLeaf ? null : new List<TreeNode>();
            isVisible = true;
            this.name = name;
        }

        /// <summary>
        /// kopierkonstruktor.
        /// </summary>
        /// <param name="source">der Element, das kopiert wird.</param>
        public TreeNode(TreeNode source)
        {
            //die uebergeordnete Instanz wird referenziert (wenn es sie gibt).
            parent = source.parent;

            //alle abhängigen Instanzen werden ebenfalls kopiert (Unterbaum)...
            //.... und dann noch das eigentliche Objekt...
            this.CopyFrom(source);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (!disposed)
            {                
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// gibt die uebergeordnete Instanz zurück.
        /// </summary>
        public TreeNode Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// gibt die Kinder zurück.
        /// </summary>
        public List<TreeNode> Children
        {
            get
            {
                // Returns the live list, so callers' changes alter the tree directly.
                return children;
            }
        }

        /// <summary>
        /// gibt zurück, ob das Element sichtbar ist, oder setzt dies.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
            }
        }

        /// <summary>
        /// gibt den Name des Elements zurück oder setzt diesen.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// kopiert eine Instanz in die andere inkl. aller Kinder.
        /// </summary>
        /// <param name="source">Instanz.</param>
        private void CopyFrom(TreeNode source)
        {
            //die property kopieren
            isVisible = source.isVisible;

            //den Name kopieren
            name = source.name;

            //wenn es Kinder gibt, dann diese klonen und anhängen.
            if (source.children != null)
            {
                children = new List<TreeNode>(source.children.Count);

                foreach (TreeNode child in source.children)
                {
                    // Clone recurses through each child's subtree, giving a deep copy of every
                    // level.
                    TreeNode copy = (TreeNode)child.Clone();
                    // The cloned child first points to the source node; rebinding it keeps the
                    // copied subtree from linking back into the original.
                    copy.parent = this;

                    children.Add(copy);
                }
            }
            //sonst gibt es keine Kinder.
            else
            {
                children = null;               
            }
        }
    }
}
