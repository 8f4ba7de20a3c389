using System.Drawing;
using System.Windows.Forms;

namespace Brivelin.PlugIns.AcpLoader
{
    /// <summary>
    /// Lists library files by name; a missing one is marked and drawn in red.
    /// </summary>
    internal class ReplaceableItemsListBox : ListBox
    {
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                ab.LibraryFile file = Items[e.Index] as ab.LibraryFile;
                Color color = file != null && file.IsMissing ? Color.Red : e.ForeColor;
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), e.Font, e.Bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }
}
