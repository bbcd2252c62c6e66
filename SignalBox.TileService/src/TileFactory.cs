/*
 * Loads SVG pictures from the assembly's embedded .resources streams and turns them into bitmaps
 * for the tiles of a category. GetCategoryList and GetAvailableTiles look at manifest resource
 * names and entry keys to report what can be asked for. GetBitmap reads the matching entries,
 * draws each one through LoadSvgOntoBitmap, and files the bitmaps under integer state numbers
 * taken from the key suffixes. Drawing has two stages: SVGItem constructors turn path, circle and
 * rect attributes into colours and a flat list of action strings, and DrawOnCanvas replays those
 * strings with GDI+. The Items field carries each picture from the first stage to the second and
 * is rebuilt for every picture.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Resources;

using System.Linq;
using System.Text;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace SignalBox.TileService
{
    /// <summary>
    /// The only per-instance state is the Items list, which each call to LoadSvgOntoBitmap clears
    /// and refills before drawing.
    /// </summary>
    public class TileFactory
    {
        #region Class Fields

        

        //For SVG item draw - list of the parced SVG items (to draw);
        private List<SVGItem> Items = new List<SVGItem>();

        /// <summary>
        /// A resource belongs to a category when the category text appears anywhere in its manifest
        /// name.
        /// </summary>
        private readonly string[] AvailableCategories = { "Track", "Signals" };

        /// <summary>
        /// Undefined is only the default of SVGItem.Type. Every constructor call in this class
        /// passes one of the other three, and DrawOnCanvas draws nothing for any other value.
        /// </summary>
        private enum SVGElementType { Path, Circle, Rect, Undefined };

        #endregion

        #region Class Properties


        #endregion

        #region Class Initialization and Stop Logic

        /// <summary>
        /// Nothing is set up here; the resources are read again on each public call.
        /// </summary>
        public TileFactory()
        {

        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Returns each category whose text occurs in a manifest resource name. The outer loop runs
        /// over resource names, so a category is added once for every name that contains it, and
        /// the order follows the resource names. With resources named "A.Track.resources" and
        /// "A.Signals.resources" the result is Track, Signals. An assembly with neither gives an
        /// empty list.
        /// </summary>
        public List<string> GetCategoryList()
        {
            List<string> AvailableCategory = new List<string>();
            string[] ResourceNames = GetType().Assembly.GetManifestResourceNames();

            foreach(string resname in ResourceNames)
            {
                foreach(string Category in AvailableCategories)
                {
                    // string.Contains is ordinal and case-sensitive, so "track" in a name does not
                    // count as Track.
                    if (resname.Contains(Category))
                        AvailableCategory.Add(Category);
                }
            }
            return AvailableCategory;
        }
        /// <summary>
        /// Lists the distinct tile names in one category's resource stream. A name is the key text
        /// before the first underscore, taken from each byte-array entry that parses as XML and has
        /// no xmlns attribute on its root. Keys "Point_0", "Point_1" and "Lamp" give Point and
        /// Lamp, in the order first seen. Skipped entries are only reported through
        /// Debug.WriteLine.
        /// </summary>
        public List<string> GetAvailableTiles(string Category)
        {
            string resourceName = string.Empty;
            List<string> AvailableItems = new List<string>();

            // When several resource names contain the category, the last one listed wins and only
            // that stream is read. A category that matches no name leaves resourceName empty, and
            // the resource lookup then throws instead of returning an empty list.
            foreach (string resname in GetType().Assembly.GetManifestResourceNames())
            {
                if (resname.Contains(Category))
                    resourceName = resname;
            }

            foreach (DictionaryEntry Elem in GetResourceEntries(resourceName))
            {
                // Only string values are skipped here. Any other value that is not a byte array
                // fails the cast inside the try and is logged there.
                if (Elem.Value.GetType() == typeof(string))
                   Debug.WriteLine(Elem.Key + " is skipped due to string type");
                else
                {


                    // Parse errors and cast failures are caught per entry, so one bad picture does
                    // not stop the listing.
                    try
                    {

                        // The bytes are decoded as ASCII, so every byte above 127 becomes '?'
                        // before parsing.
                        XDocument svgDoc = XDocument.Parse(Encoding.ASCII.GetString((byte[])Elem.Value));
                        XElement rootSvgDoc = svgDoc.Root;


                        // Only an unprefixed default-namespace declaration is found here.
                        // LoadSvgOntoBitmap looks for unqualified element names, which would not
                        // match elements in such a namespace, so these pictures are left out.
                        XAttribute isXmlns = rootSvgDoc.Attribute("xmlns");

                        if (isXmlns == null)
                        {
                            // Split always returns at least one piece, so a key with no underscore
                            // is used whole.
                            string[] Name = ((string)Elem.Key).Split('_');
                            // Only the first occurrence is kept, so the list order follows the key
                            // order of the stream.
                            if (!AvailableItems.Contains(Name[0]))
                                AvailableItems.Add(Name[0]);
                        }
                        else
                            Debug.WriteLine(Elem.Key + " is skipped due to advanced (xmlns) SVG format");

                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(Elem.Key + " is skipped due to: " + e.Message);
                    }
                }
            }




            return AvailableItems;
        }
        /// <summary>
        /// Builds the table from state number to bitmap for one tile. Matching entries are first
        /// drawn into a SortedDictionary keyed by resource key, so the second pass sees them in
        /// sorted key order. In that pass, a key's underscore segments pick the slot: a bare name
        /// gives 0, a two-segment key gives 0 to 23 or a special slot, and a three-segment key
        /// gives the same number plus 24. Keys with four or more segments, and unknown suffixes,
        /// are drawn but not stored.
        /// </summary>
        public Dictionary<int, Bitmap> GetBitmap(string Category, string TileName, Color BackgroundColor)
        {
            string resourceName = string.Empty;
            SortedDictionary<string, Bitmap> SortedTable = new SortedDictionary<string, Bitmap>();
            Dictionary<int, Bitmap> Resulttable = new Dictionary<int, Bitmap>();

            foreach (string resname in GetType().Assembly.GetManifestResourceNames())
            {
                if (resname.Contains(Category))
                    resourceName = resname;
            }

            foreach (DictionaryEntry Elem in GetResourceEntries(resourceName))
            {
                // The pattern is built from TileName as given, so the name is read as regex text.
                // Against a first segment with no spaces it matches only when the segment equals
                // the name: with TileName "Sig", "Sig" matches and "Signal" does not.
                string rgx = @"(^|\s)" + TileName + @"(\s|$)";


                // Only the key text before the first underscore is compared with the tile name.
                // Entries stored as strings are skipped, as in GetAvailableTiles.
                if (Elem.Value is byte[] && Regex.IsMatch(((string)Elem.Key).Split('_')[0], rgx))
                {
                    // Each match is parsed and drawn here, before any slot is chosen, so a picture
                    // that cannot be parsed or sized throws out of GetBitmap instead of being
                    // skipped.
                    SortedTable.Add((string)Elem.Key, LoadSvgOntoBitmap(Encoding.ASCII.GetString((byte[])Elem.Value), BackgroundColor));
                }
            }

            // Two keys may map to the same number, for example "X_s" and "X_0" both give 0, and
            // "X_occ" and "X_s_y" both give 24. They stand for the same state, and the later key
            // in sorted order gives its picture.
            foreach (KeyValuePair<string, Bitmap> Elem in SortedTable)
            {
                // Desc[0] is the tile name. Only Desc[1] chooses the slot, and Desc[2] of a
                // three-segment key is never read, so "Sig_3_a" and "Sig_3_b" both go to 27.
                string[] Desc = Elem.Key.Split('_');
                switch (Desc.Count())
                {
                    case 1:
                        Resulttable[0] = Elem.Value;
                        break;
                    case 2:
                        // Several spellings share slots 1 and 2: "t" and "tl" both give 1, "tr"
                        // gives 2, and the VR, SH and HP suffixes give their digit. SH2 is not
                        // listed, so it goes to default and is not stored.
                        switch (Desc[1])
                        {
                            //specials
                            case "occ":
                                // "occ" takes 24, which is the same slot as a three-segment "_s_"
                                // key; the later of the two is kept.
                                Resulttable[24] = Elem.Value;
                                break;
                            case "s":
                                Resulttable[0] = Elem.Value;
                                break;
                            case "tl":
                            case "t":
                                Resulttable[1] = Elem.Value;
                                break;
                            case "tr":
                                Resulttable[2] = Elem.Value;
                                break;
                            //sems and hp0, hp1, hp2 etc
                            case "VR0":
                            case "SH0":
                            case "HP0":
                                Resulttable[0] = Elem.Value;
                                break;
                            case "VR1":
                            case "SH1":
                            case "HP1":
                                Resulttable[1] = Elem.Value;
                                break;
                            case "VR2":
                            case "HP2":
                                Resulttable[2] = Elem.Value;
                                break;
                            //numbered elements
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
                                Resulttable[int.Parse(Desc[1])] = Elem.Value;
                                break;
                            default:
                                break;
                        }
                        break;
                    // Three-segment keys use the upper band, with slot = the two-segment number +
                    // 24. So "_s_" gives 24, "_t_" 25, "_tr_" 26 and "_23_" 47. The VR, SH and HP
                    // suffixes have no entry in this band.
                    case 3:
                        switch (Desc[1])
                        {
                            case "s":
                                Resulttable[24] = Elem.Value;
                                break;
                            case "tl":
                            case "t":
                                Resulttable[25] = Elem.Value;
                                break;
                            case "tr":
                                Resulttable[26] = Elem.Value;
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
                                Resulttable[int.Parse(Desc[1]) + 24] = Elem.Value;
                                break;
                            default:
                                break;

                        }
                        break;
                }
            }

            // Only filled slots are present, so the table is empty when no key matches the tile
            // name.
            return Resulttable;
        }
        #endregion

        #region Class Event Hadlers


        #endregion

        #region Helper methods

        /// <summary>
        /// Reads every entry of one embedded .resources stream into a list. The stream is looked up
        /// in the assembly returned by GetCallingAssembly, while the callers take the names from
        /// GetType().Assembly.
        /// </summary>
        private List<DictionaryEntry> GetResourceEntries(string resName)
        {
            Assembly myAssembly = Assembly.GetCallingAssembly();
            using (Stream stream = myAssembly.GetManifestResourceStream(resName))
            using (ResourceReader resourceReader = new ResourceReader(stream))
            {
                // ToList reads all entries inside the using blocks. A lazy sequence returned here
                // would be read after the reader and stream are disposed.
                return resourceReader.Cast<DictionaryEntry>().ToList();
            }
        }
        /// <summary>
        /// Parses one SVG text, sizes a bitmap from the root width and height, collects the path,
        /// circle and rect elements into Items, and has DrawOnCanvas paint them. Elements are
        /// gathered by kind, not in document order: all paths, then all circles, then all rects. So
        /// a rect always paints over a path it overlaps, whatever their order in the file.
        /// </summary>
        private Bitmap LoadSvgOntoBitmap(string Svgfile,  Color BackgroundColor)
        {

            XDocument svgDoc = XDocument.Parse(Svgfile);
            XElement rootSvgDoc = svgDoc.Root;

            // extract the width and hieight from the SVG
            int Width = Int32.Parse(Regex.Match(rootSvgDoc.Attribute("width").ToString(), "\"([^\"]*)\"").Groups[1].Value);
            int Height = Int32.Parse(Regex.Match(rootSvgDoc.Attribute("height").ToString(), "\"([^\"]*)\"").Groups[1].Value);

            // Attribute.ToString() gives name="value", and the regex takes the text between the
            // quotes. Int32.Parse then needs a plain integer, so width="100" works while "100px"
            // or "10.5" throws, as does a missing width or height attribute.
            var bmp = new Bitmap(Width, Height);

            //parce path levels
            List<XElement> elements = rootSvgDoc.Descendants("path").ToList();

          
            // Without this clear, the shapes of earlier pictures would be drawn again on this
            // bitmap.
            Items.Clear();

            foreach (XElement svgElem in elements)
            {
                // Missing attributes arrive as null and keep the SVGItem defaults. A path without
                // stroke gets a transparent 1-pixel pen, and one without d gets no actions.
                Items.Add(new SVGItem(SVGElementType.Path,
                    svgElem.Attribute("d"),  //path
                    svgElem.Attribute("fill"), //fill
                    svgElem.Attribute("stroke"), //stroke
                    svgElem.Attribute("stroke-width"))); //stroke-width
            }


            //now we need to draw circles
            elements.Clear();
            elements = rootSvgDoc.Descendants("circle").ToList();

            foreach (XElement svgElem in elements)
            {
                // cx, cy and r are stored together only when all three are present, and
                // DrawOnCanvas reads that stored entry as Actions[0].
                Items.Add(new SVGItem(SVGElementType.Circle,
                    svgElem.Attribute("cx"),  //cx
                    svgElem.Attribute("cy"),    //cy
                    svgElem.Attribute("r"),  //ra
                    svgElem.Attribute("fill"), //fill
                    svgElem.Attribute("stroke"), //stroke
                    svgElem.Attribute("stroke-width"))); //stroke-width

            }

            elements.Clear();
            elements = rootSvgDoc.Descendants("rect").ToList();

            foreach (XElement svgElem in elements)
            {
                // Height is passed before width here, and the constructor stores the values as
                // x,y,height,width, the order in which DrawOnCanvas reads them back.
                Items.Add(new SVGItem(SVGElementType.Rect,
                    svgElem.Attribute("height"),  //height
                    svgElem.Attribute("width"),  //width
                    svgElem.Attribute("x"), // x
                    svgElem.Attribute("y"), // y
                    svgElem.Attribute("fill"), //fill
                    svgElem.Attribute("stroke"), //stroke
                    svgElem.Attribute("transform"))); //transform
            }

            // Items is passed in while it still holds this picture's shapes, before the next call
            // clears it.
            DrawOnCanvas(bmp, Items, BackgroundColor);
            return bmp;
        }
        /// <summary>
        /// Paints each item in list order with one Graphics object, which is disposed at the end.
        /// Paths are replayed as (command, argument) pairs: M and L commands move or draw straight
        /// segments while recording every point, and the recorded points are then filled as one
        /// polygon. Circles and rects are stroked first and filled afterwards, so the fill lies
        /// over the inner half of a wide outline.
        /// </summary>
        private void DrawOnCanvas(Bitmap canvas, List<SVGItem> Items, Color BackColor)
        {
            using (var gr = Graphics.FromImage(canvas))
            {
                // A new Bitmap starts fully transparent; clearing gives every pixel BackColor
                // before any shape is drawn.
                gr.Clear(BackColor);

                int CurrentOffset;
                PointF Start;

                foreach (SVGItem Elem in Items)
                {
                    // Each item starts at offset 0 and at point 0,0, so a path that begins with a
                    // relative move is measured from the origin.
                    CurrentOffset = 0;
                    Start = new PointF(0, 0);
                    string[] PolyLineCoords;

                    switch (Elem.Type)
                    {
                        case SVGElementType.Path:
                            bool Parsed = true;
                            List<PointF> FormPolygone = new List<PointF>();

                            // Every branch advances by two, which matches the pairs that
                            // ProcessPath writes; a command's argument is at CurrentOffset + 1.
                            while (CurrentOffset < Elem.Actions.Count)
                            {
                                switch (Elem.Actions[CurrentOffset])
                                {
                                    // A move sets a new point without drawing. The points of all
                                    // moves and lines in the path go into one polygon for the
                                    // fill.
                                    case "MAbs":
                                        PolyLineCoords = Elem.Actions[CurrentOffset + 1].Split(',');
                                        Start = new PointF(float.Parse(PolyLineCoords[0], CultureInfo.InvariantCulture), float.Parse(PolyLineCoords[1], CultureInfo.InvariantCulture));
                                        FormPolygone.Add(Start);
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                    // A C command is consumed without drawing or adding a point,
                                    // so Start stays where it was before the curve and the fill
                                    // leaves the curve out. CRel has no case here and goes to
                                    // default.
                                    case "CAbs":
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                    case "LAbs":
                                        PolyLineCoords = Elem.Actions[CurrentOffset + 1].Split(',');
                                        var ToPoint = new PointF(float.Parse(PolyLineCoords[0], CultureInfo.InvariantCulture), float.Parse(PolyLineCoords[1], CultureInfo.InvariantCulture));
                                        // A new Pen is made for each segment from the item's
                                        // colour and width. With the default transparent colour
                                        // the segment leaves no mark.
                                        gr.DrawLine(new Pen(Elem.PenColor, Elem.PenWidth), Start, ToPoint);
                                        Start = ToPoint;
                                        FormPolygone.Add(Start);
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                    // Relative moves and lines add their offsets to Start. From
                                    // 10,20, "m5,-5" moves to 15,15, and a following "l0,10" draws
                                    // to 15,25.
                                    case "MRel":
                                        PolyLineCoords = Elem.Actions[CurrentOffset + 1].Split(',');
                                        Start = new PointF(Start.X + float.Parse(PolyLineCoords[0], CultureInfo.InvariantCulture), Start.Y + float.Parse(PolyLineCoords[1], CultureInfo.InvariantCulture));
                                        FormPolygone.Add(Start);
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                    case "LRel":
                                        PolyLineCoords = Elem.Actions[CurrentOffset + 1].Split(',');
                                        PointF next = new PointF(Start.X + float.Parse(PolyLineCoords[0], CultureInfo.InvariantCulture), Start.Y + float.Parse(PolyLineCoords[1], CultureInfo.InvariantCulture));
                                        gr.DrawLine(new Pen(Elem.PenColor, Elem.PenWidth), Start, next);
                                        Start = next;
                                        FormPolygone.Add(Start);
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                    // Any other command, such as CRel, marks the path as unparsed.
                                    // Segments already drawn stay, but no fill is painted.
                                    default:
                                        Debug.WriteLine("Unknown path action: " + Elem.Actions[CurrentOffset].ToString());
                                        Parsed = false;
                                        CurrentOffset++;
                                        CurrentOffset++;
                                        break;
                                }
                            }

                            if (Parsed == true)
                            {
                                SolidBrush drawBrush = new System.Drawing.SolidBrush(Elem.FillColor);
                                // Tension 0 makes FillClosedCurve join the points with straight
                                // lines, closing back to the first point. Alternate fill leaves
                                // holes where the outline crosses itself. With M10,10 L30,10
                                // L30,30 the triangle with those three corners is filled.
                                gr.FillClosedCurve(drawBrush, FormPolygone.ToArray(), FillMode.Alternate, 0);
                            }
                            break;
                        case SVGElementType.Circle:
                            // Actions[0] holds "cx,cy,r". The bounding box starts at the centre
                            // minus r and has sides of 2r, so cx=10, cy=20, r=5 gives a 10 by 10
                            // box at 5,15.
                            string[] CircleCenter = Elem.Actions[0].Split(',');
                            var X = float.Parse(CircleCenter[0], CultureInfo.InvariantCulture) - float.Parse(CircleCenter[2], CultureInfo.InvariantCulture);
                            var Y = float.Parse(CircleCenter[1], CultureInfo.InvariantCulture) - float.Parse(CircleCenter[2], CultureInfo.InvariantCulture);
                            var Width = 2 * float.Parse(CircleCenter[2], CultureInfo.InvariantCulture);
                            var Height = 2 * float.Parse(CircleCenter[2], CultureInfo.InvariantCulture);

                            gr.DrawEllipse(new Pen(Elem.PenColor, Elem.PenWidth), X, Y, Width, Height);
                            // Fills left at the default, including fill="none", skip FillEllipse.
                            if (Elem.FillColor != Color.Transparent)
                                gr.FillEllipse(new SolidBrush(Elem.FillColor), X, Y, Width, Height);
                            break;
                        case SVGElementType.Rect:
                            string[] RectPos = Elem.Actions[0].Split(',');

                            var RectX = float.Parse(RectPos[0], CultureInfo.InvariantCulture);
                            var RectY = float.Parse(RectPos[1], CultureInfo.InvariantCulture);

                            var RectHeight = float.Parse(RectPos[2], CultureInfo.InvariantCulture);
                            var RectWidth = float.Parse(RectPos[3], CultureInfo.InvariantCulture);

                            // Rotation is applied whenever the angle is nonzero, also about a
                            // centre on an axis or at the origin.
                            if (Elem.Transform.Angle != 0)
                            {

                                // The rectangle is turned into a path and rotated about the
                                // transform centre, so outline and fill share the same rotated
                                // shape. With rotate(90 0 0), a rect at 10,0 sized 20 by 5 ends up
                                // covering x from -5 to 0 and y from 10 to 30.
                                using (GraphicsPath gp = new GraphicsPath())
                                {
                                    RectangleF rect = new RectangleF(RectX, RectY, RectWidth, RectHeight);

                                    Matrix rotation = new Matrix();
                                    rotation.RotateAt(Elem.Transform.Angle, new PointF(Elem.Transform.X,Elem.Transform.Y));
                                    gp.AddRectangle(rect);
                                    gp.Transform(rotation);

                                    gr.DrawPath(new Pen(Elem.PenColor, Elem.PenWidth), gp);
                                    if (Elem.FillColor != Color.Transparent)
                                        gr.FillPath(new SolidBrush(Elem.FillColor), gp);
                                }
                            }
                            else
                            {

                                gr.DrawRectangle(new Pen(Elem.PenColor, Elem.PenWidth), RectX, RectY, RectWidth, RectHeight);
                                if (Elem.FillColor != Color.Transparent)
                                    gr.FillRectangle(new SolidBrush(Elem.FillColor), RectX, RectY, RectWidth, RectHeight);
                            }
                            break;
                        default:
                            break;
                    }
 
                }
            }

        }

        #endregion

        #region SVG format parcer description
        /// <summary>
        /// One drawable shape: its kind, its geometry as action strings, its pen and fill colours,
        /// and a rotation. The three constructors share the same colour parsing and differ in the
        /// geometry they read. Attribute text is read with XAttribute.ToString() and a regex that
        /// takes what lies between the quotes.
        /// </summary>
        private class SVGItem
        {
            /// <summary>
            /// For paths this holds command/argument pairs such as "LAbs", "30,40". For circles and
            /// rects it holds one comma-joined geometry string, or nothing when an attribute was
            /// missing.
            /// </summary>
            public List<string> Actions= new List<string>();
            public SVGElementType Type = SVGElementType.Undefined;

            /// <summary>
            /// These defaults apply when an attribute is absent: a 1-pixel transparent pen and a
            /// transparent fill, so an element with neither stroke nor fill draws nothing visible.
            /// </summary>
            public float PenWidth = 1;
            public Color PenColor = Color.Transparent;
            public Color FillColor = Color.Transparent;

            /// <summary>
            /// Only rects read this. It stays at angle 0 about the origin unless a transform
            /// attribute is given.
            /// </summary>
            public Rotation Transform = new Rotation();

            /// <summary>
            /// Path constructor: fills Actions from the d attribute through ProcessPath, then reads
            /// the stroke width and the colours.
            /// </summary>
            public SVGItem(SVGElementType EType, XAttribute Path, XAttribute Fill, XAttribute Stroke, XAttribute StrokeWidth)
            {
                Type = EType;

                if (Path != null)
                    ProcessPath(Path.ToString());
                if (StrokeWidth != null)
                {
                    // A comma in the width becomes a dot before the invariant parse, so "1,5"
                    // gives 1.5.
                    string PenThickness = Regex.Match(StrokeWidth.ToString(), "\"([^\"]*)\"").Groups[1].Value.Replace(',', '.');
                    PenWidth = float.Parse(PenThickness, CultureInfo.InvariantCulture);
                }

                if (Stroke != null)
                {
                    if (Stroke.Value.StartsWith("#"))
                    {
                        // Reads the six hex digits after '#', so "#ff0000" gives 255,0,0, and the
                        // three-digit form "#f00" the same. A paint referenced as "url(#id)" is
                        // not a colour and is taken as a name, which draws nothing.
                        var R = int.Parse(HexDigits(Stroke).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Stroke).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Stroke).Substring(4, 2), NumberStyles.HexNumber);
                        PenColor = Color.FromArgb(R, G, B);

                    }
                    else if (Stroke.ToString().Contains("rgb"))
                    {
                        // The regex takes the text inside the first parentheses of
                        // name="rgb(...)". So stroke="rgb(10, 20, 30)" gives "10, 20, 30", and R,
                        // G, B become 10, 20, 30, because int.Parse accepts the surrounding
                        // spaces.
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Stroke.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        PenColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        // Any other text is looked up as a colour name, such as "red". An unknown
                        // name, including "none", gives a colour with zero alpha, so the stroke
                        // draws nothing.
                        var PenColorStr = Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        PenColor = Color.FromName(PenColorStr);
                    }

                }
                if (Fill != null)
                {
                    if (Fill.Value.StartsWith("#"))
                    {
                        var R = int.Parse(HexDigits(Fill).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Fill).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Fill).Substring(4, 2), NumberStyles.HexNumber);
                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else if (Fill.ToString().Contains("rgb"))
                    {
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Fill.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        var FillColorStr = Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        // fill="none" is caught here and leaves FillColor at its transparent
                        // default, so DrawOnCanvas skips the fill for circles and rects.
                        if(FillColorStr != "none")
                            FillColor = Color.FromName(FillColorStr);
                    }

                }
            }
            /// <summary>
            /// The six hex digits of a "#rrggbb" colour, or of a "#rgb" one with each digit doubled.
            /// </summary>
            private static string HexDigits(XAttribute Colour)
            {
                // Substring(1) drops the '#'. Any length other than 3 is returned unchanged, and
                // the callers read only its first six characters.
                string Digits = Colour.Value.Substring(1);
                if (Digits.Length == 3)
                    Digits = new string(new char[] { Digits[0], Digits[0], Digits[1], Digits[1], Digits[2], Digits[2] });
                return Digits;
            }

            /// <summary>
            /// Circle constructor: records the centre and radius as the only action when all three
            /// are present, then reads the stroke width and the colours in the same way as the path
            /// constructor.
            /// </summary>
            public SVGItem(SVGElementType EType, XAttribute Cx, XAttribute Cy, XAttribute Radius, XAttribute Fill, XAttribute Stroke, XAttribute StrokeWidth)
            {
                Type = EType;

                string CenterX = null;
                string CenterY = null;
                string RadiusStr = null;

                if (Cx != null && Cy != null && Radius != null)
                {
                    CenterX = Regex.Match(Cx.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    CenterY = Regex.Match(Cy.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    RadiusStr = Regex.Match(Radius.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    // With cx="10" cy="20" r="5" the action is "10,20,5".
                    Actions.Add(CenterX + "," + CenterY + "," + RadiusStr);
                }

                if (StrokeWidth != null)
                {
                    string PenThickness = Regex.Match(StrokeWidth.ToString(), "\"([^\"]*)\"").Groups[1].Value.Replace(',', '.');
                    PenWidth = float.Parse(PenThickness, CultureInfo.InvariantCulture);
                }

                if (Stroke != null)
                {
                    if (Stroke.Value.StartsWith("#"))
                    {
                        var R = int.Parse(HexDigits(Stroke).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Stroke).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Stroke).Substring(4, 2), NumberStyles.HexNumber);
                        PenColor = Color.FromArgb(R, G, B);

                    }
                    else if (Stroke.ToString().Contains("rgb"))
                    {
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Stroke.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        PenColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        var PenColorStr = Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        PenColor = Color.FromName(PenColorStr);
                    }

                }
                if (Fill != null)
                {
                    if (Fill.Value.StartsWith("#"))
                    {
                        var R = int.Parse(HexDigits(Fill).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Fill).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Fill).Substring(4, 2), NumberStyles.HexNumber);
                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else if (Fill.ToString().Contains("rgb"))
                    {
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Fill.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        var FillColorStr = Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        if (FillColorStr != "none")
                            FillColor = Color.FromName(FillColorStr);
                    }

                }
            }
            /// <summary>
            /// Rect constructor: records "x,y,height,width" when all four are present, reads a
            /// rotate transform into Transform, and takes the stroke and fill colours. It has no
            /// stroke-width parameter, so PenWidth stays 1.
            /// </summary>
            public SVGItem(SVGElementType EType, XAttribute Height, XAttribute Width, XAttribute X, XAttribute Y, XAttribute Fill, XAttribute Stroke, XAttribute Transform)
            {
                Type = EType;
                string RectHeight = null;
                string RectWidth = null;
                string RectX = null;
                string RectY = null;
                string[] TransformValues;

                if (Height != null && Width != null && X != null && Y != null)
                {
                    RectHeight = Regex.Match(Height.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    RectWidth = Regex.Match(Width.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    RectX = Regex.Match(X.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    RectY = Regex.Match(Y.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    Actions.Add(RectX + "," + RectY + "," + RectHeight + "," + RectWidth);
                }
                if (Transform != null)
                {
                    // The regex takes the text inside the first parentheses of the transform
                    // attribute.
                    System.Text.RegularExpressions.Regex cordsRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // The rotate arguments are separated by spaces or commas: "rotate(45 10 20)"
                    // gives angle 45 about 10,20, and "rotate(45)" angle 45 about the origin.
                    TransformValues = cordsRegex.Match(Transform.ToString()).ToString().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    this.Transform.Angle = float.Parse(TransformValues[0], CultureInfo.InvariantCulture);
                    // A centre is set only when at least three numbers are present, so "rotate(45
                    // 10)" keeps the centre at 0,0.
                    if (TransformValues.Length > 2)
                    {
                        this.Transform.X = float.Parse(TransformValues[1], CultureInfo.InvariantCulture);
                        this.Transform.Y = float.Parse(TransformValues[2], CultureInfo.InvariantCulture);
                    }

                }
                if (Stroke != null)
                {
                    if (Stroke.Value.StartsWith("#"))
                    {
                        var R = int.Parse(HexDigits(Stroke).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Stroke).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Stroke).Substring(4, 2), NumberStyles.HexNumber);
                        PenColor = Color.FromArgb(R, G, B);

                    }
                    else if (Stroke.ToString().Contains("rgb"))
                    {
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Stroke.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        PenColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        var PenColorStr = Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        PenColor = Color.FromName(PenColorStr);
                    }
                }
                if (Fill != null)
                {
                    if (Fill.Value.StartsWith("#"))
                    {
                        var R = int.Parse(HexDigits(Fill).Substring(0, 2), NumberStyles.HexNumber);
                        var G = int.Parse(HexDigits(Fill).Substring(2, 2), NumberStyles.HexNumber);
                        var B = int.Parse(HexDigits(Fill).Substring(4, 2), NumberStyles.HexNumber);
                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else if (Fill.ToString().Contains("rgb"))
                    {
                        System.Text.RegularExpressions.Regex rRegex = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        string[] rgbarray = rRegex.Match(Fill.ToString()).ToString().Split(',');
                        var R = int.Parse(rgbarray[0]);
                        var G = int.Parse(rgbarray[1]);
                        var B = int.Parse(rgbarray[2]);

                        FillColor = Color.FromArgb(R, G, B);
                    }
                    else
                    {
                        var FillColorStr = Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                        if (FillColorStr != "none")
                            FillColor = Color.FromName(FillColorStr);
                    }

                }
            }

            /// <summary>
            /// Splits the d text on command letters and the quote character; the letters are kept
            /// because the pattern is a capturing group. Each M, m, C, c, L or l then becomes a tag
            /// followed by the text after it. For d="M10,20L30,40z" the pieces are d=, ", empty, M,
            /// 10,20, L, 30,40, z, empty, ", empty, and the actions become MAbs, 10,20, LAbs,
            /// 30,40. Splitting on the quote keeps the closing quote out of the last argument. z
            /// and Z only separate and add no action.
            /// </summary>
            private void ProcessPath(string Path)
            {
                string Pattern = @"(c|C|m|M|z|Z|""|L|l)";

                string[] PathActions = Regex.Split(Path, Pattern);

                for (int i = 0; i < PathActions.Length; i++)
                {

                    switch (PathActions[i])
                    {
                        case "M":
                            Actions.Add("MAbs");
                            // Regex.Split puts a piece, possibly empty, after every captured
                            // letter, so i + 1 is in range. i++ skips that argument so it is not
                            // read as a command.
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        case "m":
                            Actions.Add("MRel");
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        case "C":
                            Actions.Add("CAbs");
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        case "c":
                            Actions.Add("CRel");
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        case "L":
                            Actions.Add("LAbs");
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        case "l":
                            Actions.Add("LRel");
                            Actions.Add(PathActions[i + 1]);
                            i++;
                            break;
                        default:
                            break;
                    }


                }
            }

        }

        /// <summary>
        /// Angle is in degrees, and X and Y give the centre passed to Matrix.RotateAt. DrawOnCanvas
        /// checks only Angle to decide whether to rotate.
        /// </summary>
        private class Rotation
        {
            public float Angle { get; set; }
            public float X { get; set; }
            public float Y { get; set; }

            public Rotation()
            {
                Angle = 0;
                X = 0;
                Y = 0;
            }
        }
        #endregion
    }
}
