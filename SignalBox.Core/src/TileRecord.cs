namespace SignalBox.Core
{
    /// <summary>
    /// One tile of the layout, with the values that the panel reports for it.
    /// </summary>
    public class TileRecord
    {
        public string UniqueID { get; set; }
        public string Identification { get; set; }
        public string SourceType { get; set; }     // "Category,TileName"
        public int LocationX { get; set; }
        public int LocationY { get; set; }
        public int ControlState { get; set; }
        public string ControlID { get; set; }
        public string TrackID { get; set; }
        public int Orientation { get; set; }
    }
}
