using System.Drawing;
using System.Windows.Forms;

namespace SyvaVel
{
    /// <summary>
    /// Paints the tray menu in the window's theme: the brushes UiBuilder.ApplyTheme sets, read
    /// again on every paint so a theme change reaches the next opening.
    /// </summary>
    internal sealed class TrayAppearance : ToolStripProfessionalRenderer
    {
        internal static Color ColorOf(string brushKey)
        {
            System.Windows.Media.Color c = UiBuilder.ColorOf(brushKey);
            return Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            using (var fill = new SolidBrush(ColorOf("Surface"))) e.Graphics.FillRectangle(fill, e.AffectedBounds);
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (var line = new Pen(ColorOf("Line")))
                e.Graphics.DrawRectangle(line, 0, 0, e.ToolStrip.Width - 1, e.ToolStrip.Height - 1);
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            // Only an enabled item under the pointer is marked; the others keep the menu's surface.
            if (!e.Item.Selected || !e.Item.Enabled) return;
            using (var fill = new SolidBrush(ColorOf("Selection")))
                e.Graphics.FillRectangle(fill, new Rectangle(2, 0, e.Item.Width - 4, e.Item.Height));
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            e.TextColor = ColorOf(e.Item.Enabled ? "Ink" : "Off");
            base.OnRenderItemText(e);
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
            int middle = e.Item.Height / 2;
            using (var line = new Pen(ColorOf("Line"))) e.Graphics.DrawLine(line, 8, middle, e.Item.Width - 8, middle);
        }
    }
}
