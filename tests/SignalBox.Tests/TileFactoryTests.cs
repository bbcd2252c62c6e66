using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

// The Windows Forms controls of all tests share one X display, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SignalBox.Tests
{
    public class TileFactoryTests
    {
        private static readonly string[] TrackTiles = { "buffer", "ccrossing", "connectorcurveleft", "connectorcurveright", "connectorstraight", "crossingleft", "crossingright", "curve", "doubleslipturnoutleft", "doubleslipturnoutright", "straight", "threeway", "turnoutleft", "turnoutright", "Turntable24" };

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

            Assert.Equal(new[] { 0, 1, 24, 25 }, factory.GetBitmap("Track", "turnoutleft", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(Enumerable.Range(0, 48), factory.GetBitmap("Track", "Turntable24", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 1, 2 }, factory.GetBitmap("Signals", "semaphoremain", Color.Blue).Keys.OrderBy(k => k));
            AssertFreeAndOccupied(factory.GetBitmap("Track", "straight", Color.Blue));
        }

        [Fact]
        public void TileDashboardFactoryListsAndDrawsTrackTiles()
        {
            TileDashboard.TileService.ITileFactory factory = new TileDashboard.TileService.TileFactory();

            Assert.Equal(new[] { "Track" }, factory.GetCategoryList());
            Assert.Equal(TrackTiles.OrderBy(t => t), factory.GetAvailableTiles("Track").OrderBy(t => t));

            Assert.Equal(new[] { 0, 1, 24, 25 }, factory.GetBitmap("Track", "turnoutleft", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(new[] { 0, 1, 2, 24, 25, 26 }, factory.GetBitmap("Track", "threeway", Color.Blue).Keys.OrderBy(k => k));
            Assert.Equal(Enumerable.Range(0, 48), factory.GetBitmap("Track", "Turntable24", Color.Blue).Keys.OrderBy(k => k));
            AssertFreeAndOccupied(factory.GetBitmap("Track", "straight", Color.Blue));
        }
    }
}
