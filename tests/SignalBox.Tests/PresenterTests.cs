/*
 * Tests Presenter against a view double that records each view call as a line of text, together
 * with a real InterfaceService. Each test compares the recorded lines with what should have been
 * shown. Tiles enter through TileChanged as the window would send them, and layouts are written to
 * temporary files and read through LoadLayout. The simulation tests wait for the service's timer
 * and check the order of its reports.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SignalBox.Core;
using SignalBox.IOService;
using Xunit;

namespace SignalBox.Tests
{
    public class PresenterTests
    {
        /// <summary>
        /// Stands for the window: answers the file questions with FileName and writes down every
        /// other call, one line a call.
        /// </summary>
        private class ViewDouble : IView
        {
            /// <summary>
            /// An empty string stands for a cancelled dialog.
            /// </summary>
            public string FileName = string.Empty;
            private readonly List<string> _calls = new List<string>();

            public string[] Calls
            {
                // Calls is read by the test while the simulation's callbacks may still be adding
                // lines, so reads and writes both take the lock.
                get { lock (_calls) return _calls.ToArray(); }
            }

            private void Call(string call)
            {
                lock (_calls) _calls.Add(call);
            }

            public string SelectLayoutToOpenLocation() { return FileName; }
            public string SelectLayoutToSaveLocation() { return FileName; }
            public void ShowOpenErrorMessage(string message) { Call("ShowOpenErrorMessage"); }
            /// <summary>
            /// Records the message count and the number of lines in the joined text, so "3 3" means
            /// one message per line. Splitting on '\n' works because Environment.NewLine ends with
            /// it.
            /// </summary>
            public void ShowValidationErrors(ErrorMessageCollection errorMessages) { Call("ShowValidationErrors " + errorMessages.Count + " " + errorMessages.ToString().Split('\n').Length); }
            public void Clear() { Call("Clear"); }
            public void TileLoaded(string UniqueID, string Identification, string SourceType, int LocationX, int LocationY, int ControlState, string ControlID, string TrackID, int Orientation)
            {
                Call(string.Join(" ", "TileLoaded", UniqueID, Identification, SourceType, LocationX, LocationY, ControlState, ControlID, TrackID, Orientation));
            }
            public void TrackChange(string UniqueID, int Value) { Call("TrackChange " + UniqueID + " " + Value); }
            public void ControlChange(string UniqueID, int Value) { Call("ControlChange " + UniqueID + " " + Value); }
            public void TrainPositionChanged(string TrainID, string TrainName, List<string> Positions) { Call("Train " + TrainID + " " + string.Join(",", Positions)); }
        }

        private readonly ViewDouble _view = new ViewDouble();
        private readonly Model _model = new Model();
        private readonly Presenter _presenter;

        public PresenterTests()
        {
            // Each test gets its own InterfaceService, and Initialize wires its reports to the
            // double.
            _presenter = new Presenter(_view, _model, new InterfaceService());
            _presenter.Initialize();
        }

        private void AddTiles(params string[] tiles)
        {
            // Each tile as "UniqueID ControlID TrackID".
            foreach (string tile in tiles)
            {
                // "4  _" splits into "4", "" and "_", which gives an empty ControlID. An
                // underscore is an ordinary non-empty ID.
                string[] values = tile.Split(' ');
                _presenter.TileChanged(values[0], "S" + values[0], "Track,straight", 32, 64, 0, values[1], values[2], 90);
            }
        }

        private string[] LoadFile(string content)
        {
            // GetTempFileName creates the file, which WriteAllText then fills.
            _view.FileName = Path.GetTempFileName();
            File.WriteAllText(_view.FileName, content);
            _presenter.LoadLayout();
            return _view.Calls;
        }

        [Fact]
        public void SavedLayoutLoadsAgainWithTheSameTiles()
        {
            AddTiles("1 W1 T1", "2 _ T2");
            // Tile 1 is replaced as a whole, tile 2 is removed, and tile 3 is added, so the saved
            // file holds tiles 1 and 3 in that order.
            _presenter.TileChanged("1", "S1", "Track,turnoutleft", 96, 0, 1, "W1", "T1", 180);
            _presenter.TileRemoved("2");
            AddTiles("3 _ _");
            _presenter.SaveAsLayout();            // no file picked: nothing written
            _view.FileName = Path.GetTempFileName();
            _presenter.SaveAsLayout();

            ViewDouble view = new ViewDouble();
            Presenter presenter = new Presenter(view, new Model(), new InterfaceService());
            presenter.LoadLayout();               // no file picked: nothing shown
            Assert.Empty(view.Calls);
            view.FileName = _view.FileName;
            // A second presenter with an empty model shows the saved tiles after a single Clear.
            presenter.LoadLayout();

            Assert.Equal(new[] { "Clear", "TileLoaded 1 S1 Track,turnoutleft 96 0 1 W1 T1 180", "TileLoaded 3 S3 Track,straight 32 64 0 _ _ 90" }, view.Calls);
        }

        [Fact]
        public void FileThatIsNotALayoutIsReportedAndNotShown()
        {
            // The four files fail in different ways: not XML, a wrong root, a missing attribute,
            // and a LocationX that is not a number. Each failure throws during loading, so
            // validation is never reached.
            LoadFile("not a layout");
            LoadFile("<Plan><Tile /></Plan>");
            LoadFile("<Layout><Tile UniqueID=\"1\" /></Layout>");
            LoadFile("<Layout><Tile UniqueID=\"1\" Identification=\"\" SourceType=\"Track,straight\" LocationX=\"left\" LocationY=\"0\" ControlState=\"0\" ControlID=\"\" TrackID=\"\" Orientation=\"0\" /></Layout>");

            Assert.Equal(Enumerable.Repeat("ShowOpenErrorMessage", 4), _view.Calls);
        }

        [Fact]
        public void LayoutWithABadUniqueIDOrSourceTypeIsNotShown()
        {
            // Each tile breaks one rule: "A" is not a number, "straight" has one part, and
            // "Track," has an empty second part.
            string[] calls = LoadFile("<Layout>"
                + "<Tile UniqueID=\"A\" Identification=\"\" SourceType=\"Track,straight\" LocationX=\"0\" LocationY=\"0\" ControlState=\"0\" ControlID=\"\" TrackID=\"\" Orientation=\"0\" />"
                + "<Tile UniqueID=\"2\" Identification=\"\" SourceType=\"straight\" LocationX=\"0\" LocationY=\"0\" ControlState=\"0\" ControlID=\"\" TrackID=\"\" Orientation=\"0\" />"
                + "<Tile UniqueID=\"3\" Identification=\"\" SourceType=\"Track,\" LocationX=\"0\" LocationY=\"0\" ControlState=\"0\" ControlID=\"\" TrackID=\"\" Orientation=\"0\" />"
                + "</Layout>");

            Assert.Equal(new[] { "ShowValidationErrors 3 3" }, calls);
        }

        [Fact]
        public void ControlStateReachesEveryTileWithTheControlID()
        {
            AddTiles("1 W1 _", "2 W1 _", "3 W2 _", "4  _");

            _presenter.TileControlStateChange("1", 2);
            _presenter.TileControlStateChange("4", 1);   // no ControlID: nothing is sent

            // Tile 4 has no ControlID, so the view sees nothing for it, but its record still holds
            // the 1 that was set on it.
            Assert.Equal(new[] { "ControlChange 1 2", "ControlChange 2 2" }, _view.Calls);
            Assert.Equal(new[] { 2, 2, 0, 1 }, _model.Tiles.Select(t => t.ControlState));
        }

        [Fact]
        public void SimulationOccupiesAndFreesTheSectionsInOrder()
        {
            // Tracks A, A, B and empty give the sections A, B. Each step frees the previous
            // section's tiles, occupies the next, and then reports the train.
            AddTiles("1 _ A", "2 _ A", "3 _ B", "4 _ ");

            _presenter.StartSimulation();
            // Eleven lines are three steps: 3, then 4, then 4. Stopping adds the two lines that
            // free A, making 13.
            Wait.For(() => _view.Calls.Length >= 11);
            _presenter.StopSimulation();

            Assert.Equal(new[] {
                "TrackChange 1 1", "TrackChange 2 1", "Train 1 A",
                "TrackChange 1 0", "TrackChange 2 0", "TrackChange 3 1", "Train 1 B",
                "TrackChange 3 0", "TrackChange 1 1", "TrackChange 2 1", "Train 1 A",
                "TrackChange 1 0", "TrackChange 2 0" }, _view.Calls);
        }

        [Fact]
        public void CloseStopsTheSimulationAndEmptiesTheLayout()
        {
            AddTiles("1 _ A");
            _presenter.StartSimulation();
            // The first step has been recorded as TrackChange 1 1 and Train 1 A.
            Wait.For(() => _view.Calls.Length >= 2);

            _presenter.CloseLayout();
            // Sleeping longer than one 1000 ms step shows that no step follows the close.
            System.Threading.Thread.Sleep(1500);

            Assert.Equal(new[] { "TrackChange 1 1", "Train 1 A", "TrackChange 1 0", "Clear" }, _view.Calls);
            Assert.Empty(_model.Tiles);
        }

        [Fact]
        public void HighLightEndShowsEveryTileFree()
        {
            AddTiles("1 _ A", "2 _ _");

            // Tile 2's TrackID "_" plays no part, because every tile is sent 0.
            _presenter.HighLightEnd();

            Assert.Equal(new[] { "TrackChange 1 0", "TrackChange 2 0" }, _view.Calls);
        }
    }
}
