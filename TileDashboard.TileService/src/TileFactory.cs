using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TileDashboard.TileService
{
    /// <summary>
    /// A class for loading svg-files from the resource folder and creating a collection of tile-bitmaps
    /// that can be consumed as required. Each directory below Resource folder represents a category of tiles.
    /// The provided tile shapes must correspond to the drawing elements found in SVGElementType.
    /// Each tile is characterised by a unique file name for the control element instance and several files that
    /// represent control instance meaning, correlating with filename suffices _tl, _tr, and _t. 
    /// </summary>
    public class TileFactory : ITileFactory
    {
        /// <summary>
        /// Holds the resource groups available in the assembly
        /// </summary>
        readonly string[] AvailableCategories = { "Track", "Signals" };

        //Hold all available SvgItems after parsing in this collection
        private System.Collections.Generic.List<SVGItem> Items = new System.Collections.Generic.List<SVGItem>();

        /// <summary>
        /// Holds no state beyond the reusable Items list, so one instance must not render from two
        /// threads at once.
        /// </summary>
        public TileFactory()
        {
            
        }

        /// <summary>
        /// Query all the Resource Directories to return avaialble categories to the client
        /// </summary>
        public List<string> GetCategoryList()
        {
            List<String> CategoryList = new List<string>();

            var assembly = GetType().Assembly;
            // A resource naming several categories, or several resources naming one, adds that
            // category more than once; duplicates are not removed.
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                foreach (var category in AvailableCategories)
                {
                    if (resource.Contains(category))
                        CategoryList.Add(category);
                }
            }
            return CategoryList;
        }

        /// <summary>
        /// Search through the list of availabe resources for tiles matching the selected category and return
        /// the list of tiles as available
        /// </summary>
        public List<string> GetAvailableTiles(string Category)
        {
            string ResourceName = String.Empty;
            List<String> TileList = new List<string>();

            foreach (var resource in GetType().Assembly.GetManifestResourceNames())
            {
                // Substring match, and the last matching resource wins; with no match ResourceName
                // stays empty and GetResourceEntries fails on a null stream.
                if (resource.Contains(Category)) { ResourceName = resource; }
            }

            foreach (DictionaryEntry entry in GetResourceEntries(ResourceName))
            {
                // Only byte[] entries are treated as SVG files; string entries in the same
                // .resources file are ignored.
                if (entry.Value.GetType() == typeof(string))
                {
                    Debug.WriteLine(entry.Key + " is skipped due to string type");                    
                    continue;
                }
                try
                {
                    // Decoded as ASCII, so any non-ASCII characters turn into '?' before parsing.
                    XDocument Svgfile = XDocument.Parse(Encoding.ASCII.GetString((byte[])(entry.Value)));
                    XElement Root = Svgfile.Root;

                    // Files declaring an xmlns are left out because the renderer looks up
                    // unqualified names like "path"; a namespaced file would render empty.
                    if (Root.Attribute("xmlns") == null)
                    {
                        // The tile name is the part before the first underscore, so "switch_tl"
                        // and "switch_tr" both list as "switch" once.
                        string[] nameelements = ((string)(entry.Key)).Split('_');
                        if (!TileList.Contains(nameelements[0]))
                            TileList.Add(nameelements[0]);
                    }
                    else
                        Debug.WriteLine(entry.Key + " is skipped due to advanced (xmlns) SVG format");
                }
                catch (Exception e)
                {
                    Debug.WriteLine(entry.Key + " is skipped due to: " + e.Message);
                }
            }
            return TileList;
        }

        /// <summary>
        /// Search through the list of availabe resources for tiles matching the selected category and tilename and return
        /// a list of bitmaps for and enumerared list of possible control states
        /// </summary>
        /// <param name="Category"></param>
        /// <param name="TileName"></param>
        public Dictionary<int, Bitmap> GetBitmap(string Category, string TileName, Color BackgroundColor)
        {
            string ResourceName = String.Empty;
            SortedDictionary<string, Bitmap> IndividualTileBitmaps = new System.Collections.Generic.SortedDictionary<string, Bitmap>();
            Dictionary<int, Bitmap> ControlBitmaps = new Dictionary<int, Bitmap>();

            foreach (var resource in GetType().Assembly.GetManifestResourceNames())
            {
                // Same category lookup as GetAvailableTiles; both must pick the same resource or
                // listed tiles may fail to render.
                if (resource.Contains(Category)) { ResourceName = resource; }
            }

            foreach (DictionaryEntry entry in GetResourceEntries(ResourceName))
            {
                //Process filename
                string RegexStringToCompare = @"(^|\s)" + TileName + @"(\s|$)";
                // Matches on the key's prefix before '_' against TileName; TileName is inserted
                // unescaped, so regex characters in it change the match. String entries are
                // skipped, as in GetAvailableTiles.
                if (entry.Value is byte[] && Regex.IsMatch(((string)(entry.Key)).Split('_')[0], RegexStringToCompare))
                    IndividualTileBitmaps.Add((string)(entry.Key), LoadSvgOntoBitmap(Encoding.ASCII.GetString((byte[])(entry.Value)), BackgroundColor));
            }

            // The keys come from suffixes, so two files may map to one state; the later file in
            // sorted order gives its picture.
            foreach (KeyValuePair<string, Bitmap> kvp in IndividualTileBitmaps)
            {
                string[] suffix = kvp.Key.Split('_');

                // Part count gives the layer: none is the base state 0, one suffix a plain state,
                // two suffixes a second-layer state offset by 24.
                switch (suffix.Count())
                {
                    case 1:
                        ControlBitmaps[0] = kvp.Value;
                        break;

                    case 2:
                        switch (suffix[1])
                        {
                            case "occ":
                                // "occ" takes key 24, as does a three-part "_s_" or "_0_" file
                                // of the same tile; the later of the two is kept.
                                ControlBitmaps[24] = kvp.Value;
                                break;
                            case "s":
                            case "VR0":
                            case "SH0":
                            case "HP0":
                                ControlBitmaps[0] = kvp.Value;
                                break;
                            case "tl":
                            case "t":
                            case "VR1":
                            case "SH1":
                            case "HP1":
                                ControlBitmaps[1] = kvp.Value;
                                break;
                            case "tr":
                            case "VR2":
                            case "HP2":
                                ControlBitmaps[2] = kvp.Value;
                                break;
                            case "0":
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                            case "9":
                            case "10":
                            case "11":
                            case "12":
                            case "13":
                            case "14":
                            case "15":
                            case "16":
                            case "17":
                            case "18":
                            case "19":
                            case "20":
                            case "21":
                            case "22":
                            case "23":
                                // A numeric suffix is the state directly, so "name_7" becomes key
                                // 7.
                                ControlBitmaps[Int32.Parse(suffix[1])] = kvp.Value;
                                break;
                        }
                        break;

                    // Only the middle part is read; the third part is ignored apart from counting.
                    case 3:
                        switch (suffix[1])
                        {
                            case "s":
                                ControlBitmaps[24] = kvp.Value;
                                break;
                            case "tl":
                            case "t":
                                // Second-layer keys are 24 plus the first-layer number, so
                                // "name_tl_x" becomes 25.
                                ControlBitmaps[25] = kvp.Value;
                                break;
                            case "tr":
                                ControlBitmaps[26] = kvp.Value;
                                break;
                            case "0":
                            case "1":
                            case "2":
                            case "3":
                            case "4":
                            case "5":
                            case "6":
                            case "7":
                            case "8":
                            case "9":
                            case "10":
                            case "11":
                            case "12":
                            case "13":
                            case "14":
                            case "15":
                            case "16":
                            case "17":
                            case "18":
                            case "19":
                            case "20":
                            case "21":
                            case "22":
                            case "23":
                                // For "name_5_x" the key is 24 + 5 = 29; the highest possible is
                                // 47.
                                ControlBitmaps[24 + Int32.Parse(suffix[1])] = kvp.Value;
                                break;
                        }
                        break;
                }
            }
            return ControlBitmaps;
        }

        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Query the resource for its entries. Used for iterating through the resulting collection
        /// </summary>
        /// <param name="resName"> ResourceName in the Assembly</param>
        /// <returns>List of the resource's entries</returns>
        ///////////////////////////////////////////////////////////////////////
        private List<DictionaryEntry> GetResourceEntries(string resName)
        {

            // GetCallingAssembly is the caller of this private method, which is this assembly,
            // matching the GetType().Assembly names used to build resName.
            Assembly assembly = Assembly.GetCallingAssembly();

            // The entries are copied into a list before the stream is disposed, so callers can
            // iterate after the reader is closed.
            using (Stream s = assembly.GetManifestResourceStream(resName))
            using (ResourceReader r = new ResourceReader(s))
                return r.Cast<DictionaryEntry>().ToList();
        }

        //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Core load and draw routine. Parses SVG-files into the Items-collection and
        /// calls the core render routine to create a bitmap to be consumed by the
        /// GUI
        /// </summary>
        /// <param name="Svgfile">The SVG file to be loaded</param>
        /// <param name="BackgroundColor">Desired background color of the bitmap</param>
        /// <returns>Bitmap containing teh drawn SVG</returns>
        //////////////////////////////////////////////////////////////////////
        private Bitmap LoadSvgOntoBitmap(string Svgfile, Color BackgroundColor)
        {
            XDocument Doc = XDocument.Parse(Svgfile);
            XElement Root = Doc.Root;

            int ImageWidth = Int32.Parse(Regex.Match(Root.Attribute("width").ToString(), "\"([^\"]*)\"").Groups[1].Value);
            int ImageHeight = Int32.Parse(Regex.Match(Root.Attribute("height").ToString(), "\"([^\"]*)\"").Groups[1].Value);

            // Non-integer sizes such as "32.5" or "32px" make Int32.Parse throw, which GetBitmap
            // does not catch.
            Bitmap canvas = new Bitmap(ImageWidth, ImageHeight);

            List<XElement> elements = Root.Descendants("path").ToList();
            // Items is shared across calls, so it must be cleared before each file or earlier
            // tiles would be drawn again.
            Items.Clear();
            foreach (XElement element in elements)
            {
                Items.Add(new SVGPath(SVGElementType.Path, element.Attribute("d"), element.Attribute("fill"), element.Attribute("stroke"), element.Attribute("stroke-width"), element.Attribute("transform")));
            }
            elements.Clear();

            // Draw order is all paths, then circles, then rects, regardless of their order in the
            // file, so later kinds paint over earlier ones.
            elements = Root.Descendants("circle").ToList();
            foreach (XElement element in elements)
            {
                Items.Add(new SVGCircle(SVGElementType.Circle, element.Attribute("cx"), element.Attribute("cy"), element.Attribute("r"), element.Attribute("fill"), element.Attribute("stroke"), element.Attribute("stroke-width"), element.Attribute("transform")));
            }
            elements.Clear();

            elements = Root.Descendants("rect").ToList();
            foreach (XElement element in elements)
            {
                Items.Add(new SVGRect(SVGElementType.Rect, element.Attribute("height"), element.Attribute("width"), element.Attribute("x"), element.Attribute("y"), element.Attribute("fill"), element.Attribute("stroke"), element.Attribute("transform")));
            }

            DrawOnCanvas(canvas, Items, BackgroundColor);
            return canvas;
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Core rendering routine. Takes list of svg-items and draws them on the provided bitmap
        /// </summary>
        /// <param name="canvas">canvas to be drawn on (Bitmap)</param>
        /// <param name="Items">List of SVGItems prepared by factory</param>
        /// <param name="BackColor">Desired background clolor</param>
        ///////////////////////////////////////////////////////////////////////////////////
        private void DrawOnCanvas(Bitmap canvas, List<SVGItem> Items, Color BackColor)
        {
            using (Graphics g = Graphics.FromImage(canvas))
            {
                // Clears to the caller's background, since SVG areas without elements would
                // otherwise stay transparent.
                g.Clear(BackColor);

                foreach (var item in Items)
                {
                    int i = 0;
                    PointF Origin = new PointF(0, 0);
                    switch (item.Type)
                    {
                        case SVGElementType.Path:
                            {
                                bool Parsed = true;
                                List<PointF> FillPolygon = new List<PointF>();

                                while (i < item.DrawAttributes.Count)
                                {
                                    // Path attributes come in pairs of command and coordinate
                                    // string, so every known branch advances i by two.
                                    string[] Values = { };
                                    switch (item.DrawAttributes[i])
                                    {
                                        case "MAbs": //move to
                                            Values = item.DrawAttributes[i + 1].Split(',');
                                            // The numbers have a decimal point in any culture,
                                            // as in circles and rects.
                                            Origin = new PointF(Single.Parse(Values[0], CultureInfo.InvariantCulture), Single.Parse(Values[1], CultureInfo.InvariantCulture));
                                            FillPolygon.Add(Origin);
                                            i++; i++;
                                            continue;

                                        case "CAbs": // bezier curve
                                            // Curves are skipped entirely, so a path with curves
                                            // draws only its straight parts and fills a polygon
                                            // without the curved segments.
                                            i++; i++;
                                            continue;

                                        case "LAbs": // line to
                                            Values = item.DrawAttributes[i + 1].Split(',');
                                            PointF LineEnd = new PointF(Single.Parse(Values[0], CultureInfo.InvariantCulture), Single.Parse(Values[1], CultureInfo.InvariantCulture));
                                            g.DrawLine(new Pen(item.PenColor, item.PenWidth), Origin, LineEnd);
                                            Origin = LineEnd;
                                            FillPolygon.Add(Origin);
                                            i++; i++;
                                            continue;

                                        case "MRel":
                                            Values = item.DrawAttributes[i + 1].Split(',');
                                            // Relative moves and lines add to the current point:
                                            // from (10,10), "5,-2" gives (15,8).
                                            Origin = new PointF(Origin.X + Single.Parse(Values[0], CultureInfo.InvariantCulture), Origin.Y + Single.Parse(Values[1], CultureInfo.InvariantCulture));
                                            FillPolygon.Add(Origin);
                                            i++; i++;
                                            continue;

                                        case "LRel":
                                            Values = item.DrawAttributes[i + 1].Split(',');
                                            PointF LineEndRel = new PointF(Origin.X + Single.Parse(Values[0], CultureInfo.InvariantCulture), Origin.Y + Single.Parse(Values[1], CultureInfo.InvariantCulture));
                                            g.DrawLine(new Pen(item.PenColor, item.PenWidth), Origin, LineEndRel);
                                            Origin = LineEndRel;
                                            FillPolygon.Add(Origin);
                                            i++; i++;
                                            continue;

                                        default:
                                            Debug.WriteLine("Unknown path action: " + item.DrawAttributes[i].ToString());
                                            // Any unknown command turns off the fill for the whole
                                            // path, but lines already drawn stay.
                                            Parsed = false;
                                            i++; i++;
                                            break;
                                    }
                                }
                                if (Parsed)
                                {
                                    var brush = new SolidBrush(item.FillColor);
                                    // Tension 0 makes FillClosedCurve fill straight-edged, and
                                    // Alternate fill means overlapping loops leave holes.
                                    g.FillClosedCurve(brush, FillPolygon.ToArray(), FillMode.Alternate, 0);
                                }
                            }
                            break;

                        case SVGElementType.Circle:
                            {
                                string[] Values = item.DrawAttributes[0].Split(',');
                                // SVG circles are centre and radius, GDI+ wants a bounding box:
                                // cx=20, cy=20, r=5 gives a box at (15,15) sized 10 by 10.
                                float PosX = Single.Parse(Values[0], CultureInfo.InvariantCulture) - Single.Parse(Values[2], CultureInfo.InvariantCulture);
                                float PosY = Single.Parse(Values[1], CultureInfo.InvariantCulture) - Single.Parse(Values[2], CultureInfo.InvariantCulture);
                                float Width = 2 * Single.Parse(Values[2], CultureInfo.InvariantCulture);
                                float Height = 2 * Single.Parse(Values[2], CultureInfo.InvariantCulture);
                                g.DrawEllipse(new Pen(item.PenColor, item.PenWidth), PosX, PosY, Width, Height);
                                // The outline is drawn before the fill, so the fill covers the
                                // inner half of the stroke.
                                if (item.FillColor != Color.Transparent)
                                    g.FillEllipse(new SolidBrush(item.FillColor), PosX, PosY, Width, Height);
                            }
                            break;

                        case SVGElementType.Rect:
                            {
                                string[] Values = item.DrawAttributes[0].Split(',');
                                float PosX = Single.Parse(Values[0], CultureInfo.InvariantCulture);
                                float PosY = Single.Parse(Values[1], CultureInfo.InvariantCulture);
                                // Index 3 is width and 2 is height, following the order stored by
                                // SVGRect.
                                float Width = Single.Parse(Values[3], CultureInfo.InvariantCulture);
                                float Height = Single.Parse(Values[2], CultureInfo.InvariantCulture);

                                // Rotation is applied whenever the angle is non-zero, also about
                                // a centre on an axis, such as x = 0.
                                if (item.Transform.Angle != 0)
                                {
                                    using (System.Drawing.Drawing2D.GraphicsPath Path = new System.Drawing.Drawing2D.GraphicsPath())
                                    {
                                        RectangleF rect = new RectangleF(PosX, PosY, Width, Height);

                                        using (System.Drawing.Drawing2D.Matrix transformMatrix = new System.Drawing.Drawing2D.Matrix())
                                        {
                                            // Rotates about the given point in degrees clockwise,
                                            // matching SVG rotate(a x y) in the y-down space both
                                            // use.
                                            transformMatrix.RotateAt(item.Transform.Angle, new PointF(item.Transform.X, item.Transform.Y));
                                            Path.AddRectangle(rect);
                                            Path.Transform(transformMatrix);
                                            g.DrawPath(new Pen(item.PenColor, item.PenWidth), Path);
                                            if (item.FillColor != Color.Transparent)
                                                g.FillPath(new SolidBrush(item.FillColor), Path);
                                        }
                                    }
                                }
                                else
                                {
                                    g.DrawRectangle(new Pen(item.PenColor, item.PenWidth), PosX, PosY, Width, Height);
                                    if (item.FillColor != Color.Transparent)
                                        g.FillRectangle(new SolidBrush(item.FillColor), PosX, PosY, Width, Height);
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
