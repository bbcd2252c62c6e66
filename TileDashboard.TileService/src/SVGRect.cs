/*
 * Builds a drawable rectangle item from one SVG rect element's attributes. Position and size go
 * into DrawAttributes as one comma-separated string, an optional rotation goes into Transform, and
 * stroke and fill go into PenColor and FillColor. TileFactory.LoadSvgOntoBitmap creates one per
 * rect element. DrawOnCanvas later splits the stored string by commas, so the field order written
 * here must match what it reads. Colours may be hex, rgb(...) or a colour name.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace TileDashboard.TileService
{
    ///////////////////////////////////////////////////////////////////////////////////
    /// \brief Specialized class for SVGRect
    ///
    ///////////////////////////////////////////////////////////////////////////////////

    public class SVGRect : SVGItem
    {
        /// <summary>
        /// Any attribute argument may be null; each null skips only the step that reads it.
        /// </summary>
        public SVGRect(SVGElementType EType, XAttribute Height, XAttribute Width, XAttribute X, XAttribute Y, XAttribute Fill, XAttribute Stroke, XAttribute Transform)
        {
            Type = EType;

            // All four geometry attributes must be present, or no draw entry is added at all.
            if (Height != null && Width != null && X != null && Y != null)
            {
                // XAttribute.ToString() yields name="value", so the regex takes the text between
                // the quotes; for height="40" RectHeight is "40".
                string RectHeight = Regex.Match(Height.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                string RectWidth = Regex.Match(Width.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                string RectX = Regex.Match(X.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                string RectY = Regex.Match(Y.ToString(), "\"([^\"]*)\"").Groups[1].Value;

                // Values are kept as raw text in x, y, height, width order; x=5 y=10 height=40
                // width=20 gives "5,10,40,20", and DrawOnCanvas reads index 2 as height and 3 as
                // width.
                DrawAttributes.Add(RectX + "," + RectY + "," + RectHeight + "," + RectWidth);
            }

            // Expects rotate(angle x y) or rotate(angle), the values separated by spaces or commas
            // and read with a decimal point in any culture; non-numbers throw FormatException.
            if (Transform != null)
            {
                // Lookbehind and lookahead take the text after the first '(' up to the next ')',
                // brackets excluded.
                Regex BracketFilter = new Regex("(?<=\\()[^)]*(?=\\))", RegexOptions.IgnoreCase);

                // For rotate(45, 10 20) Values is 45, 10, 20; a transform with no brackets gives
                // an empty array, and Values[0] then throws.
                string[] Values = BracketFilter.Match(Transform.ToString()).ToString().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);

                this.Transform.Angle = float.Parse(Values[0], System.Globalization.CultureInfo.InvariantCulture);
                // With one or two numbers the centre is not read, and X and Y are left unchanged.
                if (Values.Length > 2)
                {
                    this.Transform.X = float.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture);
                    this.Transform.Y = float.Parse(Values[2], System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (Stroke != null)
            {
                // Six-digit hex or the three-digit form like #fff is read. Alpha is always opaque.
                if (Stroke.Value.StartsWith("#"))
                {
                    // For stroke="#1a2b3c" the digits are 1a2b3c, and the first two characters
                    // "1a" give r = 26.
                    int r = int.Parse(HexDigits(Stroke).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int g = int.Parse(HexDigits(Stroke).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int b = int.Parse(HexDigits(Stroke).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                    PenColor = Color.FromArgb(r, g, b);
                }
                else if (Stroke.ToString().Contains("rgb"))
                {
                    Regex rx = new Regex("(?<=\\()[^)]*(?=\\))", RegexOptions.IgnoreCase);
                    // For rgb(10, 20, 30) the pieces are "10", " 20" and " 30"; int.Parse accepts
                    // the spaces, but decimals or percentages throw FormatException.
                    string[] ParamStrings = rx.Match(Stroke.ToString()).ToString().Split(',');

                    int r = int.Parse(ParamStrings[0]);
                    int g = int.Parse(ParamStrings[1]);
                    int b = int.Parse(ParamStrings[2]);

                    PenColor = Color.FromArgb(r, g, b);
                }
                else
                {
                    // Any other value is taken as a colour name, such as red; "none" also reaches
                    // Color.FromName here, unlike in the fill branch.
                    string ColorString = Regex.Match(Stroke.ToString(), "\"([^\"]*)\"").Groups[1].Value;

                    PenColor = Color.FromName(ColorString);
                }
            }

            if (Fill != null)
            {
                if (Fill.Value.StartsWith("#"))
                {
                    // For fill="#00ff80" this gives r = 0, g = 255 and b = 128.
                    int r = int.Parse(HexDigits(Fill).Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    int g = int.Parse(HexDigits(Fill).Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    int b = int.Parse(HexDigits(Fill).Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                    FillColor = Color.FromArgb(r, g, b);
                }
                else if (Fill.ToString().Contains("rgb"))
                {
                    Regex rx = new Regex("(?<=\\()[^)]*(?=\\))", RegexOptions.IgnoreCase);
                    string[] ParamStrings = rx.Match(Fill.ToString()).ToString().Split(',');

                    int r = int.Parse(ParamStrings[0]);
                    int g = int.Parse(ParamStrings[1]);
                    int b = int.Parse(ParamStrings[2]);

                    FillColor = Color.FromArgb(r, g, b);
                }
                else
                {
                    string ColorString = Regex.Match(Fill.ToString(), "\"([^\"]*)\"").Groups[1].Value;
                    // For "none" FillColor keeps its prior value; DrawOnCanvas fills only when
                    // FillColor is not Color.Transparent.
                    if (ColorString != "none")
                        FillColor = Color.FromName(ColorString);
                }
            }
        }
    }
}
