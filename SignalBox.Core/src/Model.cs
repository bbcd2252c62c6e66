using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SignalBox.Core
{
    /// <summary>
    /// The layout being edited: its tiles in the order they were added or read.
    /// </summary>
    public class Model
    {
        private readonly List<TileRecord> _tiles = new List<TileRecord>();

        public List<TileRecord> Tiles
        {
            get { return _tiles; }
        }

        /// <summary>
        /// Adds the tile, or replaces the one with the same UniqueID.
        /// </summary>
        public void SetTile(TileRecord Tile)
        {
            int index = _tiles.FindIndex(t => t.UniqueID == Tile.UniqueID);
            if (index < 0)
                _tiles.Add(Tile);
            else
                _tiles[index] = Tile;
        }

        /// <summary>
        /// The tile with this UniqueID, or null.
        /// </summary>
        public TileRecord GetTile(string UniqueID)
        {
            return _tiles.Find(t => t.UniqueID == UniqueID);
        }

        public void RemoveTile(string UniqueID)
        {
            _tiles.RemoveAll(t => t.UniqueID == UniqueID);
        }

        public void Clear()
        {
            _tiles.Clear();
        }

        #region Layout file

        /// <summary>
        /// Writes the layout as &lt;Layout&gt; with one &lt;Tile&gt; element a tile, its values as attributes.
        /// </summary>
        public void Save(string FileName)
        {
            XElement layout = new XElement("Layout");
            foreach (TileRecord t in _tiles)
            {
                layout.Add(new XElement("Tile",
                    new XAttribute("UniqueID", t.UniqueID),
                    new XAttribute("Identification", t.Identification),
                    new XAttribute("SourceType", t.SourceType),
                    new XAttribute("LocationX", t.LocationX),
                    new XAttribute("LocationY", t.LocationY),
                    new XAttribute("ControlState", t.ControlState),
                    new XAttribute("ControlID", t.ControlID),
                    new XAttribute("TrackID", t.TrackID),
                    new XAttribute("Orientation", t.Orientation)));
            }
            new XDocument(layout).Save(FileName);
        }

        /// <summary>
        /// Replaces the tiles with those of a layout file. A file that is not a layout throws, and
        /// the model is left as it was.
        /// </summary>
        public void Load(string FileName)
        {
            XElement layout = XDocument.Load(FileName).Root;
            if (layout.Name != "Layout")
                throw new InvalidDataException(FileName + " is not a layout.");

            List<TileRecord> tiles = new List<TileRecord>();
            foreach (XElement t in layout.Elements("Tile"))
            {
                tiles.Add(new TileRecord
                {
                    UniqueID = Read(t, "UniqueID"),
                    Identification = Read(t, "Identification"),
                    SourceType = Read(t, "SourceType"),
                    LocationX = int.Parse(Read(t, "LocationX")),
                    LocationY = int.Parse(Read(t, "LocationY")),
                    ControlState = int.Parse(Read(t, "ControlState")),
                    ControlID = Read(t, "ControlID"),
                    TrackID = Read(t, "TrackID"),
                    Orientation = int.Parse(Read(t, "Orientation"))
                });
            }
            _tiles.Clear();
            _tiles.AddRange(tiles);
        }

        private static string Read(XElement Tile, string Name)
        {
            XAttribute value = Tile.Attribute(Name);
            if (value == null)
                throw new InvalidDataException("A tile has no " + Name + ".");
            return value.Value;
        }

        #endregion Layout file

        /// <summary>
        /// One message for each tile whose UniqueID is not a whole number, and one for each tile
        /// whose SourceType is not "Category,TileName"; the panel reads both that way.
        /// </summary>
        public ErrorMessageCollection Validate()
        {
            ErrorMessageCollection errors = new ErrorMessageCollection();
            foreach (TileRecord t in _tiles)
            {
                int id;
                if (!int.TryParse(t.UniqueID, out id))
                    errors.Add("Tile " + t.UniqueID + ": the UniqueID is not a whole number.");
                string[] source = t.SourceType.Split(',');
                if (source.Length != 2 || source[0] == string.Empty || source[1] == string.Empty)
                    errors.Add("Tile " + t.UniqueID + ": the SourceType \"" + t.SourceType + "\" is not Category,TileName.");
            }
            return errors;
        }
    }
}
