using System.Collections.Generic;
using System.Drawing;
using System.Resources;

namespace TileDashboard.TileService
{
    /// <summary>
    /// Abstract interface for an arbitrary tile generating factory
    /// </summary>
    public interface ITileFactory
    {
        List<string>                GetCategoryList();
        List<string>                GetAvailableTiles(string Category);
        /// <summary>
        /// Keys are control-state numbers; a state with no matching file is absent from the
        /// dictionary rather than null.
        /// </summary>
        Dictionary<int, Bitmap>     GetBitmap(string Category, string TileName, Color BackgroundColor);
    }
}
