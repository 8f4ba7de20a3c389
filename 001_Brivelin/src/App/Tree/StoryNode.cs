/*
 * Holds one story of the project as a tree node with its index, level, height and floor height.
 * The copy constructor and Clone carry all four values over along with what the base copy takes.
 */
using System.Globalization;

namespace App.Tree
{
    /// <summary>
    /// Ein Geschoss des Projekts: Index in der Datei, Hoehe ueber Null, Geschosshoehe und
    /// Fussbodenaufbau (in Metern).
    /// </summary>
    internal class StoryNode : TreeNode
    {
        /// <summary>
        /// Passes true as the base's third argument, where ImportContext passes false for the
        /// project node.
        /// </summary>
        public StoryNode(TreeNode parent, string name, int index, double level, double height, double floorHeight)
            : base(parent, name, true)
        {
            Index = index;
            Level = level;
            Height = height;
            FloorHeight = floorHeight;
        }

        public StoryNode(StoryNode source)
            : base(source)
        {
            Index = source.Index;
            Level = source.Level;
            Height = source.Height;
            FloorHeight = source.FloorHeight;
        }

        public int Index { get; private set; }

        public double Level { get; private set; }

        public double Height { get; private set; }

        public double FloorHeight { get; private set; }

        public override object Clone()
        {
            return new StoryNode(this);
        }

        public override string ToString()
        {
            // A story named EG at level 2.5 reads "EG (2.50 m)", with a point as the decimal
            // separator whatever the user's culture.
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.00} m)", Name, Level);
        }
    }
}
