/*
 * Drives the program's main window as a user would. Menu items are found by Name anywhere in the
 * main menu tree and clicked, the mouse is placed with Cursor.Position and its events are sent to
 * the panel, and keys reach the panel through its protected OnKeyDown. Layouts are written as XML
 * to a temporary file that both file dialogs answer with. Most tests end by saving, closing and
 * reopening that file, so their asserts check what was persisted. xUnit builds a new instance for
 * each test, so every test gets its own window, which is disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SignalBox.View;
using Xunit;

namespace SignalBox.Tests
{
    /// <summary>
    /// The program's window with its Layout, driven through its menus.
    /// </summary>
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// Answers the file dialogs with FileName.
        /// </summary>
        private class Window : Form1
        {
            /// <summary>
            /// Starts empty; the constructor points it at a fresh temporary file before any test
            /// reaches a dialog.
            /// </summary>
            public string FileName = string.Empty;
            public override string SelectLayoutToOpenLocation() { return FileName; }
            public override string SelectLayoutToSaveLocation() { return FileName; }
        }

        private readonly Window _window = new Window();
        private readonly Layout _layout;

        public WindowTests()
        {
            // The window is shown and its pending messages handled before the panel is looked up
            // and the cursor is mapped onto it. Single fails unless exactly one Layout sits
            // directly among the window's controls.
            _window.Show();
            Application.DoEvents();
            _layout = _window.Controls.OfType<Layout>().Single();
            // GetTempFileName creates an empty file, so Open and Save both work on a real path
            // from the start.
            _window.FileName = Path.GetTempFileName();
        }

        public void Dispose()
        {
            _window.Dispose();
        }

        private ToolStripItem Item(string name)
        {
            // Searches the whole menu tree. Single throws if no item, or more than one, carries
            // the name, such as "Track.straight.Add".
            return Items(_window.MainMenuStrip.Items).Single(i => i.Name == name);
        }

        /// <summary>
        /// Walks depth-first: each item comes before the items of its drop-down, recursing to any
        /// depth.
        /// </summary>
        private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                yield return item;
                if (item is ToolStripDropDownItem menu)
                    foreach (ToolStripItem inner in Items(menu.DropDownItems))
                        yield return inner;
            }
        }

        private void Menu(string name)
        {
            Item(name).PerformClick();
        }

        private Tile[] Tiles
        {
            // Tiles come in the panel's control order; a control that is not a Tile would throw on
            // the cast.
            get { return _layout.Controls.Cast<Tile>().ToArray(); }
        }

        /// <summary>
        /// Opens a layout of tiles given as "UniqueID SourceType X ControlID TrackID", in a row.
        /// </summary>
        private void Open(params string[] tiles)
        {
            // A SourceType such as "Track,straight" holds no space, so each string splits into
            // exactly five parts. For example, "2 Track,straight 96 _ _" gives UniqueID 2 at
            // LocationX 96, with ControlID and TrackID "_". Every tile gets LocationY 0, state 0,
            // orientation 0 and an empty Identification.
            File.WriteAllText(_window.FileName, "<Layout>" + string.Concat(tiles.Select(t => t.Split(' ')).Select(t => string.Format(
                "<Tile UniqueID=\"{0}\" Identification=\"\" SourceType=\"{1}\" LocationX=\"{2}\" LocationY=\"0\" ControlState=\"0\" ControlID=\"{3}\" TrackID=\"{4}\" Orientation=\"0\" />",
                t[0], t[1], t[2], t[3], t[4]))) + "</Layout>");
            Menu("Open");
        }

        private void SaveCloseAndOpen()
        {
            // Close must leave the panel empty, so the tiles seen after Open come only from the
            // saved file.
            Menu("Save");
            Menu("Close");
            Assert.Empty(Tiles);
            Menu("Open");
        }

        /// <summary>
        /// Puts the mouse at a point of the panel; the panel reads the mouse's place itself.
        /// </summary>
        private void MouseAt(int x, int y)
        {
            Cursor.Position = _layout.PointToScreen(new Point(x, y));
        }

        /// <summary>
        /// Drags a frame over the panel from one point to another.
        /// </summary>
        private void Frame(int fromX, int fromY, int toX, int toY)
        {
            // No Move is sent between press and release, so the frame's far corner is wherever the
            // cursor stands at release.
            MouseAt(fromX, fromY);
            Mouse.Press(_layout, MouseButtons.Left);
            MouseAt(toX, toY);
            Mouse.Release(_layout, MouseButtons.Left);
        }

        private void Press(Keys key)
        {
            // OnKeyDown is protected, so it is called by reflection; this raises the panel's
            // KeyDown handlers without focus or a real key press.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_layout, new object[] { new KeyEventArgs(key) });
        }

        private static Color Shown(Tile tile)
        {
            // Reads the centre pixel, where the tile's bar lies.
            return ((Bitmap)tile.Image).GetPixel(16, 16);
        }

        [Fact]
        public void AddedTilesAreNumberedAndKeepTheirIdentification()
        {
            Menu("Track.straight.Add");
            ((ToolStripTextBox)Item("Identification")).Text = "S2";
            Menu("Signals.semaphoremain.Add");
            Assert.Equal(new[] { "1", "2" }, Tiles.Select(t => t.UniqueID));
            // With no Identification typed, the first tile shows "1", its UniqueID; the second
            // takes the typed "S2".
            Assert.Equal(new[] { "1", "S2" }, Tiles.Select(t => t.Identification));

            SaveCloseAndOpen();

            Assert.Equal(new[] { "1", "S2" }, Tiles.Select(t => t.Identification));
            // SourceType is stored as the category and tile name joined by a comma.
            Assert.Equal(new[] { "Track,straight", "Signals,semaphoremain" }, Tiles.Select(t => t.SourceType));
        }

        [Fact]
        public void PlacedTileFollowsTheMouseAndSnapsToTheGridWhenMoved()
        {
            // Place switches on edit mode and hangs the new tile on the mouse.
            Menu("Track.straight.Place");
            Assert.True(_layout.EditMode);
            Tile tile = Tiles.Single();
            MouseAt(100, 70);
            Mouse.Move(_layout);
            // While following the mouse, the tile sits exactly at the cursor, unsnapped.
            Assert.Equal(new Point(100, 70), tile.Location);
            Mouse.Click(_layout, MouseButtons.Left);
            // The click drops the tile on the nearest multiple of 32: 100 is 4 from 96, and 70 is
            // 6 from 64.
            Assert.Equal(new Point(96, 64), tile.Location);

            // Grabbed 4 and 6 pixels into the tile, moved to 146,114, snapped to the nearest 32.
            Mouse.Press(_layout, MouseButtons.Left);
            MouseAt(150, 120);
            Mouse.Move(_layout);
            Assert.Equal(new Point(146, 114), tile.Location);
            Mouse.Release(_layout, MouseButtons.Left);
            SaveCloseAndOpen();

            // The snap shows only after reopening: 146 is nearer 160 than 128, and 114 is nearer
            // 128 than 96.
            Assert.Equal(new Point(160, 128), Tiles.Single().Location);
        }

        [Fact]
        public void AFrameDrawnInAnyDirectionPicksTheTilesUnderItForAGroupDrag()
        {
            // The tiles stand at x 0, 96 and 192 in one row, so the gaps between them let a frame
            // cover one tile alone.
            Open("1 Track,straight 0 _ _", "2 Track,straight 96 _ _", "3 Track,straight 192 _ _");
            Menu("EditMode");
            // Down-right over tile 2, then up-left over tile 3; each pick is dragged 5 right, 70 down.
            foreach (int[] frame in new[] { new[] { 90, 4, 140, 40 }, new[] { 230, 40, 180, 4 } })
            {
                // Pressing at the frame's end point and moving 5 right and 70 down drags the
                // picked tile: tile 2 goes to 101,70 and snaps to 96,64; tile 3 goes to 197,70 and
                // snaps to 192,64.
                Frame(frame[0], frame[1], frame[2], frame[3]);
                Mouse.Press(_layout, MouseButtons.Left);
                MouseAt(frame[2] + 5, frame[3] + 70);
                Mouse.Move(_layout);
                Mouse.Release(_layout, MouseButtons.Left);
            }
            SaveCloseAndOpen();

            // Tile 2 ends at y 64, not 128, so the second drag moved tile 3 alone and the first
            // frame's pick did not carry over.
            Assert.Equal(new[] { new Point(0, 0), new Point(96, 64), new Point(192, 64) }, Tiles.Select(t => t.Location));
        }

        [Fact]
        public void DeleteRemovesThePickedTileAndTheFramedTilesForGood()
        {
            Open("1 Track,straight 0 _ _", "2 Track,straight 96 _ _", "3 Track,straight 192 _ _");
            Menu("EditMode");
            MouseAt(16, 16);
            // A click in edit mode picks tile 1 at 16,16 for the first Delete.
            Mouse.Click(_layout, MouseButtons.Left);
            Press(Keys.Delete);
            Frame(90, 4, 140, 40);
            Press(Keys.Delete);
            // A later click on the panel drags and reports none of the deleted tiles.
            MouseAt(300, 300);
            Mouse.Click(_layout, MouseButtons.Left);

            SaveCloseAndOpen();

            // Tile 1 went by the click pick and tile 2 by the frame, and neither comes back from
            // the file.
            Assert.Equal(new[] { "3" }, Tiles.Select(t => t.UniqueID));
        }

        [Fact]
        public void OpenForgetsTheTilesFramedInTheLayoutBefore()
        {
            Open("1 Track,straight 0 _ _", "2 Track,straight 96 _ _");
            Menu("EditMode");
            // Picks tile 2 of the first layout, at x 96.
            Frame(90, 4, 140, 40);

            Open("1 Track,straight 0 _ _", "2 Track,straight 32 W1 _");
            Menu("EditMode");
            MouseAt(300, 300);
            // This click in the new layout must move none of its tiles, which keep their places 0
            // and 32.
            Mouse.Click(_layout, MouseButtons.Left);
            SaveCloseAndOpen();

            Assert.Equal(new[] { new Point(0, 0), new Point(32, 0) }, Tiles.Select(t => t.Location));
            // W1 on the second tile shows the second file was read afresh.
            Assert.Equal(new[] { "_", "W1" }, Tiles.Select(t => t.ControlID));
        }

        [Fact]
        public void EditModeDisablesTheTiles()
        {
            Menu("Track.straight.Add");
            Menu("Track.curve.Add");

            Menu("EditMode");
            Assert.True(((ToolStripMenuItem)Item("EditMode")).Checked);
            // EditMode is a checked toggle, and while it is on, every tile is disabled.
            Assert.All(Tiles, t => Assert.False(t.Enabled));

            Menu("EditMode");
            Assert.False(((ToolStripMenuItem)Item("EditMode")).Checked);
            Assert.All(Tiles, t => Assert.True(t.Enabled));
        }

        [Fact]
        public void SetupModeGivesThePickedTilesTheirIDs()
        {
            Open("1 Track,straight 0 _ _", "2 Track,straight 32 _ _", "3 Track,straight 64 _ _");
            Menu("SetupMode");
            foreach (int x in new[] { 16, 80, 48, 48 })      // tiles 1 and 3; 2 picked and put back
            {
                MouseAt(x, 16);
                Mouse.Click(_layout, MouseButtons.Left);
            }
            ((ToolStripTextBox)Item("ControlID")).Text = "W1";
            ((ToolStripTextBox)Item("TrackID")).Text = "T1";
            ((ToolStripTextBox)Item("Identification")).Text = "pair";
            // ApplySetup writes the three boxes to the picked tiles only.
            Menu("ApplySetup");

            SaveCloseAndOpen();

            Assert.Equal(new[] { "W1", "_", "W1" }, Tiles.Select(t => t.ControlID));
            Assert.Equal(new[] { "T1", "_", "T1" }, Tiles.Select(t => t.TrackID));
            // Tile 2, picked and put back, keeps its "_" IDs and empty Identification.
            Assert.Equal(new[] { "pair", "", "pair" }, Tiles.Select(t => t.Identification));
        }

        [Fact]
        public void ClickOnATileSwitchesEveryTileWithItsControlID()
        {
            Open("1 Track,turnoutleft 0 W1 _", "2 Track,turnoutleft 32 W1 _", "3 Track,turnoutleft 64 W2 _");

            // The click lands directly on the first tile outside edit mode, where the tile is
            // enabled to take it.
            Mouse.Click(Tiles[0], MouseButtons.Left);

            // Both W1 tiles switch to state 1 together, and the W2 tile stays at 0.
            Assert.Equal(new[] { 1, 1, 0 }, Tiles.Select(t => t.Controlstate));
        }

        [Fact]
        public void SimulationShowsATrackOccupiedAndHighlightFreesIt()
        {
            // As Application.Run does for the program, so the simulation reports on this thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // A single straight tile on track T1, drawn black while free.
            Open("1 Track,straight 0 _ T1");
            Tile tile = Tiles.Single();

            Menu("Simulate");
            // The simulation's report arrives later, so the test pumps messages until the tile
            // turns red.
            Wait.For(() => Shown(tile).ToArgb() == Color.Red.ToArgb());
            Menu("Highlight");
            // Highlight frees the track at once, with no wait.
            Assert.Equal(Color.Black.ToArgb(), Shown(tile).ToArgb());

            // The running simulation marks the track occupied again later.
            Wait.For(() => Shown(tile).ToArgb() == Color.Red.ToArgb());
            Menu("Simulate");
            // Switching Simulate off frees the tile and unchecks the menu item.
            Assert.Equal(Color.Black.ToArgb(), Shown(tile).ToArgb());
            Assert.False(((ToolStripMenuItem)Item("Simulate")).Checked);
        }
    }
}
