/*
 * Tests the dashboard Tile control through pictures whose red part equals their key. Reading the
 * red of the first pixel of the shown image therefore tells which state the tile shows. Clicks go
 * through the control's own handlers, and PropertyChanged is counted to check that each click is
 * reported.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TileDashboard.View;
using Xunit;

namespace SignalBox.Tests
{
    public class DashboardTileTests
    {
        /// <summary>
        /// One plain picture a key, its red part the key, so the picture shown tells the state.
        /// </summary>
        private static Dictionary<int, Bitmap> Pictures(int width, params int[] keys)
        {
            // Each key is used as the red value, so keys must lie between 0 and 255. The width is
            // a parameter so the rotation test can tell orientation from Size.
            Dictionary<int, Bitmap> pictures = new Dictionary<int, Bitmap>();
            foreach (int key in keys)
            {
                Bitmap picture = new Bitmap(width, 16);
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(Color.FromArgb(key, 0, 0));
                pictures.Add(key, picture);
            }
            return pictures;
        }

        private static int Shown(Tile tile)
        {
            // Reads the top-left pixel, which is enough because each picture is a single plain
            // colour.
            return ((Bitmap)tile.Image).GetPixel(0, 0).R;
        }

        [Fact]
        public void LeftClickStepsForwardAndOtherClicksBackWithWrap()
        {
            Tile tile = new Tile("1", "Signals,semaphoremain", Pictures(16, 0, 1, 2));
            int changes = 0;
            tile.PropertyChanged += (sender, e) => changes++;

            // With states 0, 1 and 2: a left click from 0 shows 1, two more left clicks wrap to 0,
            // a right click steps back to 2, and a middle click steps back to 1.
            Mouse.Click(tile, MouseButtons.Left);
            Assert.Equal(1, Shown(tile));
            Mouse.Click(tile, MouseButtons.Left);
            Mouse.Click(tile, MouseButtons.Left);
            Assert.Equal(0, Shown(tile));
            Mouse.Click(tile, MouseButtons.Right);
            Assert.Equal(2, Shown(tile));
            Mouse.Click(tile, MouseButtons.Middle);
            Assert.Equal(1, Shown(tile));

            // Both buttons down, then up: one step back, reported when the last one is released.
            Mouse.Press(tile, MouseButtons.Left);
            Mouse.Press(tile, MouseButtons.Right);
            Mouse.Release(tile, MouseButtons.Left);
            Assert.Equal(1, Shown(tile));
            Mouse.Release(tile, MouseButtons.Right);
            Assert.Equal(0, Shown(tile));
            // Five single clicks plus one for the two-button press give six reports.
            Assert.Equal(6, changes);
        }

        [Fact]
        public void OneStateTileKeepsItsStateButReportsTheClick()
        {
            // With only state 0 and the extra key 24, clicks leave the tile at 0, yet each click
            // is still counted.
            Tile tile = new Tile("1", "Track,straight", Pictures(16, 0, 24));
            int changes = 0;
            tile.PropertyChanged += (sender, e) => changes++;

            Mouse.Click(tile, MouseButtons.Left);
            Mouse.Click(tile, MouseButtons.Right);

            Assert.Equal(0, Shown(tile));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void TrackTileShowsTheOccupiedPictureOfItsState()
        {
            Tile tile = new Tile("7", "Track,turnoutleft", Pictures(16, 0, 1, 24, 25));
            // The tile was made with UniqueID "7", so it takes state 1 here.
            tile.HandleControlStateChange("7", 1);

            // A report for "8" leaves the picture as it is. Reports for "7" switch between keys 25
            // and 1 while the control state stays 1.
            tile.HandleTrackStateChange("8", 1);
            Assert.Equal(1, Shown(tile));
            tile.HandleTrackStateChange("7", 1);
            Assert.Equal(25, Shown(tile));
            tile.HandleTrackStateChange("7", 0);
            Assert.Equal(1, Shown(tile));
        }

        [Fact]
        public void SelectedTileIsPaintedBrighterWithItsClearPartsLeftClear()
        {
            // Grey on the left half, clear on the right.
            Bitmap picture = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(picture))
                g.FillRectangle(Brushes.Gray, 0, 0, 8, 16);
            Tile tile = new Tile("1", "Signals,semaphoremain", new Dictionary<int, Bitmap> { { 0, picture } });
            tile.BackColor = Color.Blue;
            tile.Selected = true;

            Bitmap painted = new Bitmap(16, 16);
            // OnPaint is protected, so reflection calls it to paint the tile into a bitmap.
            using (Graphics g = Graphics.FromImage(painted))
                typeof(Control).GetMethod("OnPaint", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tile, new object[] { new PaintEventArgs(g, tile.ClientRectangle) });

            // The grey half comes out brighter than grey, while the clear half shows the blue
            // BackColor unchanged.
            Assert.True(painted.GetPixel(4, 8).R > Color.Gray.R);
            Assert.Equal(Color.Blue.ToArgb(), painted.GetPixel(12, 8).ToArgb());
        }

        [Fact]
        public void RotateTurnsAQuarterAndWrapsAfterFour()
        {
            // The pictures are 32 by 16, so one quarter turn swaps the size to 16 by 32, and four
            // turns bring it back.
            Tile tile = new Tile("1", "Signals,semaphoremain", Pictures(32, 0, 1, 2));

            tile.Rotate();
            Assert.Equal(new Size(16, 32), tile.Size);
            tile.Rotate();
            tile.Rotate();
            tile.Rotate();
            Assert.Equal(new Size(32, 16), tile.Size);
        }
    }
}
