/*
 * Builds SVG element objects directly from XAttribute values and checks what they parse: colours,
 * pen widths, path commands, shape geometry and a rotate transform. Each constructor takes its
 * attributes by position, with null for an absent one. The tests read the results back through
 * FillColor, PenColor, PenWidth, DrawAttributes and Transform.
 */
using System.Drawing;
using System.Xml.Linq;
using TileDashboard.TileService;
using Xunit;

namespace SignalBox.Tests
{
    public class SVGItemTests
    {
        /// <summary>
        /// Shorthand that keeps the positional constructor calls below on one line.
        /// </summary>
        private static XAttribute A(string name, string value)
        {
            return new XAttribute(name, value);
        }

        [Fact]
        public void ColoursAreReadAsHexRgbOrName()
        {
            // The hex pairs give 1a=26, 2b=43 and 3c=60. The stroke-width "1,5" must come out as
            // 1.5, with the comma as the decimal separator and no culture set.
            SVGPath hex = new SVGPath(SVGElementType.Path, null, A("fill", "#1a2b3c"), A("stroke", "rgb(10, 20, 30)"), A("stroke-width", "1,5"), null);
            Assert.Equal(Color.FromArgb(26, 43, 60), hex.FillColor);
            Assert.Equal(Color.FromArgb(10, 20, 30), hex.PenColor);
            Assert.Equal(1.5f, hex.PenWidth);

            SVGCircle named = new SVGCircle(SVGElementType.Circle, null, null, null, A("fill", "none"), A("stroke", "Red"), null, null);
            Assert.Equal(Color.Transparent, named.FillColor);
            // Compared through ToArgb because Color equality also weighs whether a colour is a
            // named known colour, which a parsed value may not share with Color.Red.
            Assert.Equal(Color.Red.ToArgb(), named.PenColor.ToArgb());
            // With no cx, cy or r given, the circle yields no geometry entry at all.
            Assert.Empty(named.DrawAttributes);
        }

        [Fact]
        public void ShortHexColoursAreReadAndReferencedPaintDrawsNothing()
        {
            // Each digit of a three-digit hex is doubled, so #f00 reads as ff0000. A url() paint
            // reference gives a colour with alpha 0, which draws nothing.
            SVGCircle circle = new SVGCircle(SVGElementType.Circle, A("cx", "5"), A("cy", "6"), A("r", "2"), A("fill", "url(#shade)"), A("stroke", "#f00"), null, null);
            Assert.Equal(Color.FromArgb(255, 0, 0), circle.PenColor);
            Assert.Equal(0, circle.FillColor.A);
            // The single geometry entry is cx, cy and r joined with commas.
            Assert.Equal(new[] { "5,6,2" }, circle.DrawAttributes);

            SVGRect rect = new SVGRect(SVGElementType.Rect, null, null, null, null, A("fill", "url(#shade)"), A("stroke", "#00f"), null);
            Assert.Equal(0, rect.FillColor.A);
            Assert.Equal(Color.FromArgb(0, 0, 255), rect.PenColor);

            SVGPath path = new SVGPath(SVGElementType.Path, A("d", "M1,2L3,4"), A("fill", "#0f0"), A("stroke", "url(#shade)"), null, null);
            Assert.Equal(Color.FromArgb(0, 255, 0), path.FillColor);
            Assert.Equal(0, path.PenColor.A);
        }

        [Fact]
        public void PathIsSplitIntoCommandAndCoordinatePairs()
        {
            // Upper-case letters map to Abs and lower-case to Rel. Each command is followed by its
            // coordinates as one string, with the cubic C keeping its three space-separated pairs
            // in one entry, and the closing z adds no entry.
            SVGPath path = new SVGPath(SVGElementType.Path, A("d", "M10,20L30,40l5,5m1,1C1,2 3,4 5,6z"), null, null, null, null);

            Assert.Equal(new[] { "MAbs", "10,20", "LAbs", "30,40", "LRel", "5,5", "MRel", "1,1", "CAbs", "1,2 3,4 5,6" }, path.DrawAttributes);
        }

        [Fact]
        public void CircleAndRectKeepTheirGeometry()
        {
            SVGCircle circle = new SVGCircle(SVGElementType.Circle, A("cx", "5"), A("cy", "6"), A("r", "2.5"), null, null, null, null);
            Assert.Equal(new[] { "5,6,2.5" }, circle.DrawAttributes);

            SVGRect rect = new SVGRect(SVGElementType.Rect, A("height", "8"), A("width", "32"), A("x", "0"), A("y", "12"), A("fill", "#ff0000"), null, A("transform", "rotate(45 10 20)"));
            // Entries come out as x, y, height, width, so 0,12 then 8,32, not in the order the
            // attributes were passed.
            Assert.Equal(new[] { "0,12,8,32" }, rect.DrawAttributes);
            // rotate(45 10 20) yields the angle and the point the rect is turned about.
            Assert.Equal(45f, rect.Transform.Angle);
            Assert.Equal(10f, rect.Transform.X);
            Assert.Equal(20f, rect.Transform.Y);
            Assert.Equal(Color.FromArgb(255, 0, 0), rect.FillColor);

            Culture.In("de-DE", () =>
            {
                // Under de-DE the comma is the decimal separator, yet the transform's 22.5 and
                // 10.5 must still be read with their points.
                SVGRect turned = new SVGRect(SVGElementType.Rect, null, null, null, null, null, null, A("transform", "rotate(22.5 10.5 20)"));
                Assert.Equal(22.5f, turned.Transform.Angle);
                Assert.Equal(10.5f, turned.Transform.X);
            });
        }
    }
}
