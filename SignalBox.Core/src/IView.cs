using System.Collections.Generic;

namespace SignalBox.Core
{
    /// <summary>
    /// The panel that the presenter shows the layout on.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// The file to open or save the layout at, or an empty string when the operator cancels.
        /// </summary>
        string SelectLayoutToOpenLocation();
        string SelectLayoutToSaveLocation();
        void ShowOpenErrorMessage(string message);
        void ShowValidationErrors(ErrorMessageCollection errorMessages);
        void Clear();
        void TileLoaded(string UniqueID, string Identification, string SourceType, int LocationX, int LocationY, int ControlState, string ControlID, string TrackID, int Orientation);
        /// <summary>
        /// Shows the tile free (0) or occupied (1).
        /// </summary>
        void TrackChange(string UniqueID, int Value);
        void ControlChange(string UniqueID, int Value);
        void TrainPositionChanged(string TrainID, string TrainName, List<string> Positions);
    }
}
