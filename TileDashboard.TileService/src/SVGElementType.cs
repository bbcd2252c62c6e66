/*
 * Kinds of SVG shape an item is drawn as, plus Undefined.
 */
namespace TileDashboard.TileService
{
    public enum SVGElementType
    {
        Path,
        Circle,
        Rect,
        Undefined
    }
   
}
