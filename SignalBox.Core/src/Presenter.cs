/*
 * Sits between the view, the model and the interface service. Edits from the view are written to
 * the model and commands go to the interface. The interface's reports become view calls for every
 * tile whose TrackID or ControlID matches, using the model's tiles as they stand when the report
 * arrives. Loading reads into a separate model and replaces the shown layout only once that model
 * has been read and validated. Initialize must run before any report reaches the view.
 */
using System;
using System.Linq;
using SignalBox.IOService;

namespace SignalBox.Core
{
    /// <summary>
    /// Keeps the model in step with the view, and joins both to the layout's hardware.
    /// </summary>
    public class Presenter
    {
        private readonly IView _view;
        private readonly Model _model;
        private readonly InterfaceService _interface;

        /// <summary>
        /// Initialize is not called here, so reports from the interface reach nothing until it is.
        /// </summary>
        public Presenter(IView view, Model model, InterfaceService interfaceService)
        {
            _view = view;
            _model = model;
            _interface = interfaceService;
        }

        /// <summary>
        /// Joins the interface's reports to the view.
        /// </summary>
        public void Initialize()
        {
            _interface.TrackStateReported += TrackStateReported;
            _interface.ControlStateReported += ControlStateReported;
            _interface.TrainPositionReported += _view.TrainPositionChanged;
        }

        #region Layout file

        /// <summary>
        /// Shows the layout of the file the operator picks, unless it can't be read or is not valid.
        /// </summary>
        public void LoadLayout()
        {
            // An empty name means the dialog was cancelled, and everything is left as it is.
            string FileName = _view.SelectLayoutToOpenLocation();
            if (string.IsNullOrEmpty(FileName))
                return;

            // Reading into a fresh Model leaves the current model and view untouched when the file
            // fails to load or validate.
            Model layout = new Model();
            try
            {
                layout.Load(FileName);
            }
            catch (Exception e)
            {
                _view.ShowOpenErrorMessage(e.Message);
                return;
            }
            ErrorMessageCollection errors = layout.Validate();
            if (errors.Count > 0)
            {
                _view.ShowValidationErrors(errors);
                return;
            }

            // Tiles are shown in file order. A later tile with the same UniqueID replaces the
            // earlier one in the model.
            _model.Clear();
            _view.Clear();
            foreach (TileRecord t in layout.Tiles)
            {
                _model.SetTile(t);
                _view.TileLoaded(t.UniqueID, t.Identification, t.SourceType, t.LocationX, t.LocationY, t.ControlState, t.ControlID, t.TrackID, t.Orientation);
            }
        }

        public void SaveAsLayout()
        {
            string FileName = _view.SelectLayoutToSaveLocation();
            if (string.IsNullOrEmpty(FileName))
                return;
            _model.Save(FileName);
        }

        public void CloseLayout()
        {
            // Stopping first lets the report that frees the occupied section reach its tiles while
            // the model still holds them. After Clear, no tile would match that report.
            _interface.StopSimulation();
            _model.Clear();
            _view.Clear();
        }

        #endregion Layout file

        #region Changes from the view

        public void TileChanged(string UniqueID, string Identification, string SourceType, int LocationX, int LocationY, int ControlState, string ControlID, string TrackID, int Orientation)
        {
            // The new record replaces any tile with this UniqueID as a whole, ControlState
            // included.
            _model.SetTile(new TileRecord
            {
                UniqueID = UniqueID,
                Identification = Identification,
                SourceType = SourceType,
                LocationX = LocationX,
                LocationY = LocationY,
                ControlState = ControlState,
                ControlID = ControlID,
                TrackID = TrackID,
                Orientation = Orientation
            });
        }

        public void TileRemoved(string UniqueID)
        {
            _model.RemoveTile(UniqueID);
        }

        /// <summary>
        /// Records the state and sends it to the layout under the tile's ControlID, if it has one.
        /// </summary>
        public void TileControlStateChange(string UniqueID, int ControlState)
        {
            // The state is set on the stored record itself. SetControlState reports it straight
            // back, so ControlStateReported then sets it on every tile with that ControlID, this
            // one included, and shows each. For example, with tiles 1 and 2 both on W1, changing
            // tile 1 to 2 shows ControlChange for both tiles.
            TileRecord tile = _model.GetTile(UniqueID);
            tile.ControlState = ControlState;
            if (!string.IsNullOrEmpty(tile.ControlID))
                _interface.SetControlState(tile.ControlID, ControlState);
        }

        #endregion Changes from the view

        #region Simulation

        /// <summary>
        /// Runs the simulated train through the layout's track sections, in layout order.
        /// </summary>
        public void StartSimulation()
        {
            // TrackIDs are taken in tile order, with empty ones skipped and repeats kept at their
            // first place. Tracks A, A, B and empty give the sections A, B. An empty list only
            // stops a running simulation.
            _interface.StartSimulation(_model.Tiles.Select(t => t.TrackID).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToList());
        }

        public void StopSimulation()
        {
            _interface.StopSimulation();
        }

        /// <summary>
        /// Ends a track highlight: every tile is shown free again.
        /// </summary>
        public void HighLightEnd()
        {
            // Every tile gets 0, whether or not it has a TrackID.
            foreach (TileRecord t in _model.Tiles)
                _view.TrackChange(t.UniqueID, 0);
        }

        #endregion Simulation

        #region Reports from the layout

        private void TrackStateReported(string TrackID, int Value)
        {
            // Tiles that share a TrackID change together. A TrackID with no tile changes nothing.
            foreach (TileRecord t in _model.Tiles.Where(t => t.TrackID == TrackID))
                _view.TrackChange(t.UniqueID, Value);
        }

        private void ControlStateReported(string ControlID, int Value)
        {
            foreach (TileRecord t in _model.Tiles.Where(t => t.ControlID == ControlID))
            {
                // The model is updated before the view, so a later save keeps the reported state.
                t.ControlState = Value;
                _view.ControlChange(t.UniqueID, Value);
            }
        }

        #endregion Reports from the layout
    }
}
