using System;
using System.Drawing;
using System.Windows.Forms;
using TileDashboard.TileService;
using TileDashboard.View;

namespace TileDashboardExample
{
    /// <summary>
    /// Shows one TileDashboard Tile for each Track tile of the TileFactory. A click steps a tile's
    /// control state as Tile does it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ITileFactory factory = new TileFactory();
            Form window = new Form();
            window.Text = "TileDashboard example";
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Fill;
            window.Controls.Add(panel);

            foreach (string name in factory.GetAvailableTiles("Track"))
            {
                Tile tile = new Tile(name, "Track," + name, factory.GetBitmap("Track", name, SystemColors.Control));
                tile.Identification = name;
                panel.Controls.Add(tile);
            }

            Application.Run(window);
        }
    }
}
