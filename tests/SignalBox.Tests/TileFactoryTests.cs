/*
 * Checks the two tile factories, one per namespace, side by side: the categories and tile names
 * they list, the keys of the bitmap sets they draw for a tile, and whether an SVG with half-pixel
 * coordinates is drawn the same under a decimal point and a decimal comma. The private SVG loader
 * is reached by reflection. All tests in the assembly run one after another, as the attribute
 * below sets.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Xunit;

// The Windows Forms controls of all tests share one X display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignalBox.Tests
{
    public class TileFactoryTests
    {
        /// <summary>
        /// Track tile names that both factories must list; each comparison sorts both sides, so
        /// order does not matter.
        /// </summary>
        private static readonly string[] TrackTiles = { "buffer", "ccrossing", "connectorcurveleft", "connectorcurveright", "connectorstraight", "crossingleft", "crossingright", "curve", "doubleslipturnoutleft", "doubleslipturnoutright", "straight", "threeway", "turnoutleft", "turnoutright", "Turntable24" };

        /// <summary>
        /// The straight tile yields exactly keys 0 and 24. Key 0 draws its bar black and key 24
        /// draws it red, both over the background colour passed to GetBitmap.
        /// </summary>
        private static void AssertFreeAndOccupied(Dictionary<int, Bitmap> straight)
        {
            Assert.Equal(new[] { 0, 24 }, straight.Keys.OrderBy(k => k));
            // The placeholders draw a bar across the middle on the given background.
            Assert.Equal(Color.Blue.ToArgb(), straight[0].GetPixel(16, 2).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), straight[0].GetPixel(16, 16).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), straight[24].GetPixel(16, 16).ToArgb());
        }

        [Fact]
        public void SignalBoxFactoryListsAndDrawsTrackAndSignalTiles()
        {
            SignalBox.TileService.TileFactory factory = new SignalBox.TileService.TileFactory();

            Assert.Equal(new[] { "Signals", "Track" }, factory.GetCategoryList().OrderBy(c => c));
            Assert.Equal(TrackTiles.OrderBy(t => t), factory.GetAvailableTiles("Track").OrderBy(t => t));
            Assert.Equal(new[] { "semaphoredistant", "semaphoredistant2", "semaphoremain", "semaphoremain2", "semaphoreshunting" }, factory.GetAvailableTiles("Signals").OrderBy(t => t));

            // Keys come in two runs: the tile's states from 0, then the same states again from 24.
            // turnoutleft has two states (0,1 and 24,25), and Turntable24 has twenty-four (0..23
            // and 24..47).
            Assert.Equal(new[] { 0, 1, 24, 25 }, factory.GetBitmap("Track", "turnoutleft", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(Enumerable.Range(0, 48), factory.GetBitmap("Track", "Turntable24", Color.Blue).Keys.OrderBy(k => k));
            // Signal tiles get only their states, with no second run from 24.
            Assert.Equal(new[] { 0, 1, 2 }, factory.GetBitmap("Signals", "semaphoremain", Color.Blue).Keys.OrderBy(k => k));
            AssertFreeAndOccupied(factory.GetBitmap("Track", "straight", Color.Blue));
        }

        [Fact]
        public void TileDashboardFactoryListsAndDrawsTrackTiles()
        {
            TileDashboard.TileService.ITileFactory factory = new TileDashboard.TileService.TileFactory();

            // This factory lists the Track category alone, and Signals is absent.
            Assert.Equal(new[] { "Track" }, factory.GetCategoryList());
            Assert.Equal(TrackTiles.OrderBy(t => t), factory.GetAvailableTiles("Track").OrderBy(t => t));

            Assert.Equal(new[] { 0, 1, 24, 25 }, factory.GetBitmap("Track", "turnoutleft", Color.Blue).Keys.OrderBy(k => k));
            // threeway has three states, so its keys are 0..2 and 24..26.
            Assert.Equal(new[] { 0, 1, 2, 24, 25, 26 }, factory.GetBitmap("Track", "threeway", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(Enumerable.Range(0, 48), factory.GetBitmap("Track", "Turntable24", Color.Blue).Keys.OrderBy(k => k));
            AssertFreeAndOccupied(factory.GetBitmap("Track", "straight", Color.Blue));
        }

        /// <summary>
        /// A path, a circle and a rect at half-pixel places, drawn by each factory in a culture with a
        /// decimal point and in one with a decimal comma.
        /// </summary>
        [Fact]
        public void DecimalCoordinatesAreDrawnInAnyCulture()
        {
            const string svg = "<svg width=\"32\" height=\"32\">" +
                "<path d=\"M0.5,0.5L8.5,0.5L8.5,8.5L0.5,8.5z\" fill=\"#ff0000\" />" +
                "<circle cx=\"24.5\" cy=\"4.5\" r=\"3.5\" fill=\"#00ff00\" />" +
                "<rect x=\"0.5\" y=\"24.5\" width=\"8.5\" height=\"7.5\" fill=\"#0000ff\" /></svg>";
            // Typed as object because the two factories are used here through no shared type; the
            // method is looked up by name on each one's own type.
            foreach (object factory in new object[] { new SignalBox.TileService.TileFactory(), new TileDashboard.TileService.TileFactory() })
                foreach (string culture in new[] { "", "de-DE" })
                    Culture.In(culture, () =>
                    {
                        // Invoke passes the markup and the background colour. If GetMethod found
                        // nothing, its null would surface here as a NullReferenceException.
                        Bitmap drawn = (Bitmap)factory.GetType().GetMethod("LoadSvgOntoBitmap", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(factory, new object[] { svg, Color.White });
                        // Each probe sits well inside one shape: (4,4) in the 0.5..8.5 square,
                        // (24,4) at the circle's centre 24.5,4.5 with radius 3.5, and (4,28) in
                        // the rect spanning 0.5..9 across and 24.5..32 down.
                        Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(4, 4).ToArgb());
                        // #00ff00 is Color.Lime, not Color.Green, which is 0,128,0.
                        Assert.Equal(Color.Lime.ToArgb(), drawn.GetPixel(24, 4).ToArgb());
                        Assert.Equal(Color.Blue.ToArgb(), drawn.GetPixel(4, 28).ToArgb());
                        // (16,16) lies in no shape, so it keeps the background colour passed in.
                        Assert.Equal(Color.White.ToArgb(), drawn.GetPixel(16, 16).ToArgb());
                    });
        }
    }
}
