using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TileDashboard.TileService
{
    /// <summary>
    /// Base for parsed SVG elements. The colours default to Transparent and the pen width to 1, so
    /// an element with no stroke or fill attributes draws nothing visible.
    /// </summary>
    public abstract class SVGItem
    {
        /// <summary>
        /// A list of strings containing the drawing instructions
        /// </summary>
        public List<string> DrawAttributes = new List<string>();

        /// <summary>
        /// Stores the type of the Path object
        /// </summary>
        SVGElementType type;

        /// <summary>
        /// Set only from within the assembly, by the element constructors.
        /// </summary>
        public SVGElementType Type { get => type; internal set => type = value; }

        /// <summary>
        /// The width the outline should be drawn with
        /// </summary>
        public float PenWidth = 1;

        /// <summary>
        /// Stores the outline colour of the object
        /// </summary>
        public Color PenColor = Color.Transparent;

        /// <summary>
        /// The filling colour of the object
        /// </summary>
        public Color FillColor = Color.Transparent;

        /// <summary>
        /// Both constructors receive a transform attribute but never read it, so this always stays
        /// at angle 0 about the point (0,0).
        /// </summary>
        public Rotation Transform = new Rotation();

        /// <summary>
        /// The six hex digits of a "#rrggbb" colour, or of a "#rgb" one with each digit doubled.
        /// A paint referenced as "url(#id)" is no such colour: it is taken as a colour name, which
        /// draws nothing.
        /// </summary>
        protected static string HexDigits(System.Xml.Linq.XAttribute Colour)
        {
            string digits = Colour.Value.Substring(1);
            if (digits.Length == 3)
                digits = new string(new char[] { digits[0], digits[0], digits[1], digits[1], digits[2], digits[2] });
            return digits;
        }
    }

    /// <summary>
    /// The attribute values are taken from XAttribute.ToString(), which gives name="value". The
    /// regex pulls out the quoted part.
    /// </summary>
    public class SVGCircle : SVGItem
    {
        /// <summary>
        /// Constructor for the Circle class
        /// </summary>
        /// <param name="EType">The type of the element</param>
        /// <param name="Cx">The x coordinate of the centre</param>
        /// <param name="Cy">The y coordinate of the centre</param>
        /// <param name="Radius">The radius of the circle</param>
        /// <param name="Fill">The Fill colour for the circle</param>
        /// <param name="Stroke">The outline colour for the circle</param>
        /// <param name="StrokeWidth">The width of the outline</param>
        /// <param name="Transform">The tranformation that should be applied to the outline</param>
        public SVGCircle(SVGElementType EType, System.Xml.Linq.XAttribute Cx, System.Xml.Linq.XAttribute Cy, System.Xml.Linq.XAttribute Radius, System.Xml.Linq.XAttribute Fill, System.Xml.Linq.XAttribute Stroke, System.Xml.Linq.XAttribute StrokeWidth, System.Xml.Linq.XAttribute Transform)
        {
            //Set the object type
            Type = EType;

            //Check we have all the attributes required to build a circle
            if (Cx != null && Cy != null && Radius != null)
            {
                //Get the format of the parameter passed to us so we can extract the drawing information
                string cx = System.Text.RegularExpressions.Regex.Match(Cx.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                // A coordinate written with a comma decimal separator would add extra commas to
                // the joined entry and shift its fields.
                string cy = System.Text.RegularExpressions.Regex.Match(Cy.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                string radius = System.Text.RegularExpressions.Regex.Match(Radius.ToString(), "\"([^\"]*)\"").Groups[1].Value;

                // A circle stores a single entry "cx,cy,r", e.g. "5,5,2.5". It does not use the
                // tag/value pairs that paths use. If any of the three attributes is absent,
                // nothing is added.
                DrawAttributes.Add(cx + "," + cy + "," + radius);
            }

            //Set up the pen width
            if (StrokeWidth != null)
            {
                //Get the string between the "" from the passed parameter
                string strokeWidthString = System.Text.RegularExpressions.Regex.Match(StrokeWidth.ToString(), "\"([^\"]*)\"").Groups[1].Value.Replace(',', '.');
                //Parse the string and convert it into a float for the pen thickness
                PenWidth = float.Parse(strokeWidthString, System.Globalization.CultureInfo.InvariantCulture);
            }

            //First check to see if a stroke is being used
            if (Stroke != null)
            {
                #region Process the pen colour

                //Check to see if the string is a RGB hex triplet
                if (Stroke.Value.StartsWith("#"))
                {
                    // Six hex digits, or the three-digit short form. Alpha is always opaque here.
                    int red = int.Parse(HexDigits(Stroke).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int green = int.Parse(HexDigits(Stroke).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int blue = int.Parse(HexDigits(Stroke).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    PenColor = Color.FromArgb(red, green, blue);
                }
                else if (Stroke.ToString().Contains("rgb"))
                {
                    // The lookarounds capture the text inside the first parentheses, e.g.
                    // rgb(10,20,30) yields "10,20,30". Percentages or fewer than three parts throw
                    // when parsed.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    string[] colours = rg.Match(Stroke.ToString()).ToString().Split(',');

                    // The values parse with the current culture and are passed to Color.FromArgb,
                    // which throws for values outside 0 to 255.
                    int red = int.Parse(colours[0]);
                    int green = int.Parse(colours[1]);
                    int blue = int.Parse(colours[2]);
                    PenColor = Color.FromArgb(red, green, blue);
                }
                else
                {
                    //Otherwise it must be a Colour Name
                    //To load the colour we need the string between quotation marks, e.g stroke="red";
                    //Here we access the string between the "" as above
                    string strokeColour = System.Text.RegularExpressions.Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    //Set the colour
                    PenColor = Color.FromName(strokeColour);
                }

                #endregion
            }

            //Now process the filling (similar to above)
            if (Fill != null)
            {
                #region Process the filling colour
                // The checks run in order: '#' first, then "rgb", then a named colour.
                if (Fill.Value.StartsWith("#"))
                {
                    // As for the stroke, six or three hex digits, and the colour is always opaque.
                    int red = int.Parse(HexDigits(Fill).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int green = int.Parse(HexDigits(Fill).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int blue = int.Parse(HexDigits(Fill).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    FillColor = Color.FromArgb(red, green, blue);
                }
                else if (Fill.ToString().Contains("rgb"))
                {
                    // Same extraction as for the stroke: the text between the first pair of
                    // parentheses, split on commas.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    string[] colours = rg.Match(Fill.ToString()).ToString().Split(',');

                    // Each part must be an integer from 0 to 255, or parsing or Color.FromArgb
                    // throws.
                    int red = int.Parse(colours[0]);
                    int green = int.Parse(colours[1]);
                    int blue = int.Parse(colours[2]);
                    FillColor = Color.FromArgb(red, green, blue);
                }
                else
                {
                    // "none" leaves FillColor as Transparent. An unknown name passed to
                    // Color.FromName yields a colour with zero ARGB, so it also draws as
                    // transparent.
                    string fillColour = System.Text.RegularExpressions.Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    if (fillColour != "none")
                        FillColor = Color.FromName(fillColour);
                }

                #endregion
            }
        }
    }

    /// <summary>
    /// Holds an angle and a pivot point. All three start at zero.
    /// </summary>
    public class Rotation
    {
        float angle;
        float x;
        float y;

        public float Angle { get => angle; set => angle = value; }
        public float X { get => x; set => x = value; }
        public float Y { get => y; set => y = value; }

        public Rotation()
        {
            Angle = 0;
            X = 0;
            Y = 0;
        }
    }

    /// <summary>
    /// The d attribute is split into tag/value pairs. Only the M, C and L commands, in either case,
    /// are recognised. Other SVG commands such as H, V, Q or A are absorbed into the preceding
    /// segment's text.
    /// </summary>
    public class SVGPath : SVGItem
    {
        /// <summary>
        /// Constructor for the Path class
        /// </summary>
        /// <param name="EType">The type of the element</param>
        /// <param name="Path">The string within the "" which contains the drawing instructions for this</param>
        /// <param name="Fill">The Fill colour for the path</param>
        /// <param name="Stroke">The outline colour for the path</param>
        /// <param name="StrokeWidth">The width of the outline</param>
        /// <param name="Transform">The tranformation that should be applied to the outline</param>
        public SVGPath(SVGElementType EType, System.Xml.Linq.XAttribute Path, System.Xml.Linq.XAttribute Fill, System.Xml.Linq.XAttribute Stroke, System.Xml.Linq.XAttribute StrokeWidth, System.Xml.Linq.XAttribute Transform)
        {
            //Set the object type
            Type = EType;

            //Check to see if a path is being used
            if (Path != null)
                ProcessPath(Path.ToString());

            //Set up the pen width
            if (StrokeWidth != null)
            {
                //Get the string between the "" from the passed parameter
                string strokeWidthString = System.Text.RegularExpressions.Regex.Match(StrokeWidth.ToString(), "\"([^\"]*)\"").Groups[1].Value.Replace(',', '.');
                //Parse the string and convert it into a float for the pen thickness
                PenWidth = float.Parse(strokeWidthString, System.Globalization.CultureInfo.InvariantCulture);
            }

            //First check to see if a stroke is being used
            if (Stroke != null)
            {
                #region Process the pen colour

                //Check to see if the string is a RGB hex triplet
                if (Stroke.Value.StartsWith("#"))
                {
                    // Same rules as the circle: six or three hex digits after '#', and the colour
                    // is opaque.
                    int red = int.Parse(HexDigits(Stroke).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int green = int.Parse(HexDigits(Stroke).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int blue = int.Parse(HexDigits(Stroke).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    PenColor = Color.FromArgb(red, green, blue);
                }
                else if (Stroke.ToString().Contains("rgb"))
                {
                    // The text inside the first parentheses becomes the red, green and blue parts.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    string[] colours = rg.Match(Stroke.ToString()).ToString().Split(',');

                    int red = int.Parse(colours[0]);
                    int green = int.Parse(colours[1]);
                    int blue = int.Parse(colours[2]);
                    PenColor = Color.FromArgb(red, green, blue);
                }
                else
                {
                    //Otherwise it must be a Colour Name
                    //To load the colour we need the string between quotation marks, e.g stroke="red";
                    //Here we access the string between the "" as above
                    string strokeColour = System.Text.RegularExpressions.Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    //Set the colour
                    PenColor = Color.FromName(strokeColour);
                }

                #endregion
            }

            //Now process the filling (similar to above)
            if (Fill != null)
            {
                #region Process the filling colour
                // The checks run in order: '#' first, then "rgb", then a named colour.
                if (Fill.Value.StartsWith("#"))
                {
                    // Six or three hex digits after '#'.
                    int red = int.Parse(HexDigits(Fill).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int green = int.Parse(HexDigits(Fill).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int blue = int.Parse(HexDigits(Fill).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    FillColor = Color.FromArgb(red, green, blue);
                }
                else if (Fill.ToString().Contains("rgb"))
                {
                    // The text inside the first parentheses is split on commas into three integer
                    // parts.
                    System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"(?<=\()[^)]*(?=\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    string[] colours = rg.Match(Fill.ToString()).ToString().Split(',');

                    int red = int.Parse(colours[0]);
                    int green = int.Parse(colours[1]);
                    int blue = int.Parse(colours[2]);
                    FillColor = Color.FromArgb(red, green, blue);
                }
                else
                {
                    // "none" keeps the Transparent default, so the shape is not filled.
                    string fillColour = System.Text.RegularExpressions.Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    if (fillColour != "none")
                        FillColor = Color.FromName(fillColour);
                }

                #endregion
            }
        }

        /// <summary>
        /// Processes a path by breaking down the string into components we can use to draw the path
        /// </summary>
        /// <param name="Path">The string from the "" of the d parameter</param>
        private void ProcessPath(string Path)
        {
            //Regexp string to get the C, c, m, M, z, Z, L, l and " characters (marks where a new step occurs)
            string Pattern = @"(c|C|m|M|z|Z|\""|L|l)";

            //Split the string up at the points we have these characters
            string[] splitData = System.Text.RegularExpressions.Regex.Split(Path, Pattern);

            // The loop advances by hand: a command letter consumes itself and the following
            // segment (two steps), anything else one step. Regex.Split keeps the captured letters,
            // so "M10,20L30,40" becomes "", "M", "10,20", "L", "30,40". A command letter as the
            // last element would read past the end of the array.
            for (int i = 0; i < splitData.Length; )
            {
                // z, Z and the quote character are split on but fall to the default case, so they
                // add nothing to DrawAttributes. Their only effect is to end the preceding
                // segment's numbers.
                switch (splitData[i])
                {
                    case "M":
                        // DrawAttributes pairs each command tag with its raw coordinate text, e.g.
                        // "MAbs", "10,20". Consumers must read the list two entries at a time.
                        DrawAttributes.Add("MAbs");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    case "m":
                        DrawAttributes.Add("MRel");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    case "C":
                        DrawAttributes.Add("CAbs");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    case "c":
                        DrawAttributes.Add("CRel");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    case "L":
                        DrawAttributes.Add("LAbs");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    case "l":
                        DrawAttributes.Add("LRel");
                        DrawAttributes.Add(splitData[i + 1]);
                        i++;
                        i++;
                        break;
                    default:
                        i++;
                        break;
                }
            }
        }
    }
}
