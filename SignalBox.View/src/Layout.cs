/*
 * A WinForms panel that displays a signal-box layout as tile controls and acts as the view for a
 * presenter, forwarding tile additions, moves, removals, setup ids and control-state changes to
 * it. Tiles are either created fresh from a category and tile name with the next free numeric id,
 * or rebuilt from stored data, and each one subscribes to the panel's track and control
 * broadcasts. The mouse handlers share selectedTile, multiselectedTiles, StickedToMouse and
 * multiselectStart. A left press picks a tile or grabs a lasso group, mouse moves drag whatever is
 * stuck to the pointer, and a release snaps to a 32-pixel grid and reports the result, or turns an
 * empty drag into a lasso selection. Setup mode replaces dragging with click-to-toggle picking,
 * and SetSetupSelectedTiles then writes ids into the picked tiles.
 */
using System;
using System.Windows.Forms;
using SignalBox.TileService;
using System.Drawing;
using System.ComponentModel;
using SignalBox.Core;
using SignalBox.IOService;
using System.Diagnostics;

namespace SignalBox.View
{
    public class Layout : Panel, SignalBox.Core.IView
    { 
        /// <summary>
        /// Every subscribed tile receives every broadcast, carrying a UniqueID and a value; tiles
        /// are added by AddTile, AddAndDragTile and TileLoaded and removed by ReleaseTile.
        /// </summary>
        public event TrackStatusChangeArrivedHandler TrackChangeArrived;
        public event ControlStatusChangeArrivedHandler ControlChangeArrived;

        public void ShowValidationErrors(ErrorMessageCollection errorMessages)
        {
            // The whole collection is shown as one message box built from its ToString.
            MessageBox.Show(errorMessages.ToString());
        }
        public bool IsDirty
        {
            get { return _isDirty; }
        }
        /// <summary>
        /// Supplies each tile's bitmap, looked up by category and tile name.
        /// </summary>
        private TileFactory Library = new TileFactory();

        private Boolean _EditMode = false;
        private Boolean _SetupMode = false;
        private Tile selectedTile = null;
        /// <summary>
        /// The lasso group; while it has entries, the next left press drags the group instead of
        /// picking a single tile.
        /// </summary>
        private System.Collections.Generic.List<Tile> multiselectedTiles = new System.Collections.Generic.List<Tile>();
        /// <summary>
        /// Tiles toggled by clicks in setup mode, waiting for SetSetupSelectedTiles to give them
        /// ids.
        /// </summary>
        private System.Collections.Generic.List<Tile> setupselectedTiles = new System.Collections.Generic.List<Tile>();
        /// <summary>
        /// Pointer position at the last left press outside setup mode, used as one corner of the
        /// lasso.
        /// </summary>
        private Point multiselectStart;
        /// <summary>
        /// While true, OnMouseMove moves selectedTile and the lasso group so they follow the
        /// pointer.
        /// </summary>
        private bool StickedToMouse = false;
        /// <summary>
        /// The single tile that the Delete key removes; it is set when a tile is added or dropped.
        /// </summary>
        private Tile LastselectedTile = null;
        /// <summary>
        /// Starts true so that tile state changes raised while the presenter initializes are not
        /// sent back to it.
        /// </summary>
        private bool _suppressEvents = true;
        private bool _simulate = false;

        private Presenter _presenter;
        private bool _isDirty;
        private Form1 MainApp;

        public Layout(Form1 mainapp)
        {
            MainApp = mainapp;
            InitializeComponent();

            _presenter = new Presenter(this, new Model(), new InterfaceService());

            // The finally block clears the flag even if Initialize throws, and the exception still
            // propagates to the caller.
            try
            {
                _suppressEvents = true;
                _presenter.Initialize();
                _isDirty = false;
            }
            finally
            {
                _suppressEvents = false;
            }

        }

        public void Load()
        {
            _presenter.LoadLayout();
        }

        public void HighLight()
        { 
            _presenter.HighLightEnd();
        }
 
        public void Close()
        {
            _presenter.CloseLayout();
        }

        public void Simulate()
        {
            // The flag records which presenter call was made last, so the first call starts
            // simulation and the next one stops it.
            if (_simulate)
            {
                _simulate = false;
                _presenter.StopSimulation();
            }
            else
            {
                _simulate = true;
                _presenter.StartSimulation();
            }

        }


        public void Save()
        {
            _presenter.SaveAsLayout();
        }



        public string SelectLayoutToOpenLocation()
        {
            return MainApp.SelectLayoutToOpenLocation();
        }

        public string SelectLayoutToSaveLocation()
        {
            return MainApp.SelectLayoutToSaveLocation();
        }

        public void ShowOpenErrorMessage(string message)
        {
            MainApp.ShowOpenErrorMessage(message);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScroll = true;
            this.BackColor = SystemColors.Window;
            this.BorderStyle = BorderStyle.Fixed3D;
            this.Dock = DockStyle.Fill;
            this.ResumeLayout(false);
        }

        public void AddTile(string Identification, string Category, string TileName)
        {
            this.Focus();
            // Next id is the highest parsed UniqueID plus one: tiles "3" and "7" give "8", and an
            // empty panel gives "1". Every child control must be a Tile with a numeric UniqueID
            // for this loop and int.Parse to succeed.
            int Highest = 0;
            foreach (Tile t in Controls)
            {
                if (int.Parse(t.UniqueID) > Highest) Highest = int.Parse(t.UniqueID);
            }
            Highest++;
            Tile tmp = new Tile(Highest.ToString(), Category + "," + TileName, Library.GetBitmap(Category, TileName, SystemColors.Control));
            // An empty identification falls back to the tile's own UniqueID.
            if (Identification == String.Empty)
                tmp.Identification = tmp.UniqueID;
            else
                tmp.Identification = Identification;
            // Matches the EditMode setter, which disables every tile while editing.
            if (EditMode)
                tmp.Enabled = false;
            else
                tmp.Enabled = true;
            tmp.PropertyChanged += Tile_PropertyChanged;
            // These subscriptions are undone by ReleaseTile when the tile leaves the panel.
            ControlChangeArrived += tmp.ActOnControlStateChange;
            TrackChangeArrived += tmp.ActOnTrackStateChange;
            // The new tile becomes the highlighted one and replaces the previous Delete target.
            tmp.Selected = true;
            if (LastselectedTile != null)
                LastselectedTile.Selected = false;
            LastselectedTile = tmp;

            Controls.Add(tmp);
            // Reported with whatever location the tile has at creation, since nothing here
            // positions it.
            _presenter.TileChanged(tmp.UniqueID, tmp.Identification, Category + "," + TileName, tmp.Location.X, tmp.Location.Y, tmp.Controlstate, tmp.ControlID, tmp.TrackID, tmp.Orientation);
        }

        /// <summary>
        /// Same as AddTile, except the new tile is stuck to the pointer so it is dragged and then
        /// dropped by OnMouseUp. The drop snaps and reports the tile again and makes it the Delete
        /// target, which is why LastselectedTile is not set here.
        /// </summary>
        public void AddAndDragTile(string Identification, string Category, string TileName)
         {
            this.Focus();
            int Highest = 0;
            foreach (Tile t in Controls)
            {
                if (int.Parse(t.UniqueID) > Highest) Highest = int.Parse(t.UniqueID);
            }
            Highest++;
            Tile tmp = new Tile(Highest.ToString(), Category + "," + TileName, Library.GetBitmap(Category, TileName, SystemColors.Control));
            if (Identification == String.Empty)
                tmp.Identification = tmp.UniqueID;
            else
                tmp.Identification = Identification;
            if (EditMode)
                tmp.Enabled = false;
            else
                tmp.Enabled = true;
            tmp.PropertyChanged += Tile_PropertyChanged;
            ControlChangeArrived += tmp.ActOnControlStateChange;
            TrackChangeArrived += tmp.ActOnTrackStateChange;
            tmp.Selected = true;
            if (LastselectedTile != null)
                LastselectedTile.Selected = false;

            Controls.Add(tmp);
            selectedTile = tmp;
            StickedToMouse = true;
            _presenter.TileChanged(tmp.UniqueID, tmp.Identification, Category + "," + TileName, tmp.Location.X, tmp.Location.Y, tmp.Controlstate, tmp.ControlID, tmp.TrackID, tmp.Orientation);

        }


        /// <summary>
        /// Empties the panel: its tiles leave the broadcasts and are freed, and no tile stays held,
        /// framed or picked.
        /// </summary>
        public void Clear()
        {
            // The children are copied out before Controls is emptied, so releasing them never
            // touches the collection being cleared.
            Tile[] tiles = new Tile[Controls.Count];
            Controls.CopyTo(tiles, 0);
            Controls.Clear();
            foreach (Tile t in tiles)
                ReleaseTile(t);
            selectedTile = null;
            StickedToMouse = false;
            multiselectedTiles.Clear();
            setupselectedTiles.Clear();
            // The panel is already empty, so these setters only reset the flags and repaint.
            this.EditMode = false;
            this.SetupMode = false;
            this.LastselectedTile = null;
        }

        /// <summary>
        /// Unsubscribes a tile that has left the panel from the broadcasts and frees it.
        /// </summary>
        private void ReleaseTile(Tile t)
        {
            ControlChangeArrived -= t.ActOnControlStateChange;
            TrackChangeArrived -= t.ActOnTrackStateChange;
            t.Dispose();
        }


       public Boolean EditMode
        {
            get { return _EditMode; }
            // Disables tiles while editing and re-enables them afterwards, and leaving edit mode
            // drops every highlight. Refresh makes OnPaint draw or erase the grid.
            set
            {
                _EditMode = value;
                foreach (Tile t in this.Controls)
                {
                    t.Enabled = !_EditMode;
                    if (!_EditMode)
                        t.Selected = false;
                }
                this.Refresh();
            }
        }

        public Boolean SetupMode
        {
            get { return _SetupMode; }
            // Both entering and leaving setup mode clear every highlight. LastselectedTile is
            // reset inside the loop, so it is cleared only if at least one tile exists.
            set
            {
                _SetupMode = value;
                foreach (Tile t in Controls)
                {
                    t.Enabled = !_SetupMode;
                    t.Selected = false;
                    LastselectedTile = null;
                }
                this.Refresh();
            }
        }

        public void SetSetupSelectedTiles(string ControlID, string TrackID, string Identification)
        {
            // Each toggled tile gets the same three ids, is unhighlighted and is reported to the
            // presenter.
            if ((SetupMode) && setupselectedTiles.Count > 0)
            {
                foreach (Tile t in setupselectedTiles)
                {
                    t.ControlID = ControlID;
                    t.TrackID = TrackID;
                    t.Identification = Identification;
                    t.Selected = false;
                    _presenter.TileChanged(t.UniqueID, t.Identification, t.SourceType, t.Location.X, t.Location.Y, t.Controlstate, t.ControlID, t.TrackID, t.Orientation);
                }
            }
            // The picks are cleared even when setup mode is off or nothing was picked.
            setupselectedTiles.Clear();
        }



        /// <summary>
        /// Only writes to debug output; for example, id "T1", name "Express" and positions A, B
        /// print "T1Express Reports: A B ".
        /// </summary>
        public void TrainPositionChanged(string TrainID, string TrainName, System.Collections.Generic.List<string> Positions)
        {
            System.Diagnostics.Debug.Write(TrainID + TrainName +" Reports: ");
            foreach (string s in Positions)
                System.Diagnostics.Debug.Write(s + " ");
            System.Diagnostics.Debug.WriteLine("");
        }



        /// <summary>
        /// Builds a tile from stored data. SourceType must be "Category,TileName", because the part
        /// after the comma is read by index. The tile is not reported back to the presenter.
        /// </summary>
        public void TileLoaded(string UniqueID, string Identification, string SourceType, int LocationX, int LocationY, int ControlState, string ControlID, string TrackID, int Orientation)
        {
            // Category and tile name come from splitting SourceType: "Points,Left" gives "Points"
            // and "Left". Without a comma, index 1 throws.
            Tile tmp = new Tile(UniqueID, SourceType, Library.GetBitmap(SourceType.Split(',')[0], SourceType.Split(',')[1], SystemColors.Control));
            tmp.Identification = Identification;
            tmp.Orientation = Orientation;
            tmp.Location = new Point(LocationX, LocationY);
            tmp.ControlID = ControlID;
            tmp.TrackID = TrackID;
            tmp.Controlstate = ControlState;
            // Loaded tiles are enabled whatever the current EditMode is.
            tmp.Enabled = true;
            // The handler is attached only after Controlstate is assigned above, so loading a
            // state does not raise TileControlStateChange.
            tmp.PropertyChanged += Tile_PropertyChanged;
            ControlChangeArrived += tmp.ActOnControlStateChange;
            TrackChangeArrived += tmp.ActOnTrackStateChange;
            tmp.Selected = false;

            Controls.Add(tmp);
        }

        private void Tile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender's type name is checked before the cast. Only "ControlStateChanged" is
            // forwarded, and only once the constructor has cleared _suppressEvents.
            if (sender.GetType().ToString().Contains("Tile"))
            {
                switch (e.PropertyName)
                {
                    case "ControlStateChanged":
                        if (!_suppressEvents)
                            _presenter.TileControlStateChange(((Tile)sender).UniqueID, ((Tile)sender).Controlstate);
                        break;
                }
            }
        }

        public delegate void TrackStatusChangeArrivedHandler(string UniqueID, int Value);

        public void TrackChange(string UniqueID, int Value)
        {
            // The null check covers a panel with no tiles, where no handler is subscribed.
            if (TrackChangeArrived != null) TrackChangeArrived(UniqueID, Value);
        }

        public delegate void ControlStatusChangeArrivedHandler(string UniqueID, int Value);

        public void ControlChange(string UniqueID, int Value)
        {
            if (ControlChangeArrived != null) ControlChangeArrived(UniqueID, Value);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The position is read from Cursor.Position rather than e. Subtracting each tile's
            // grab offset keeps the grabbed point under the pointer: grabbed 10,5 inside the tile
            // with the pointer at 200,100 puts the tile at 190,95.
            Point LayoutMouseLocation = this.PointToClient(Cursor.Position);

            if (StickedToMouse)
            {
                if (selectedTile != null)
                {
                    Point p = new Point(LayoutMouseLocation.X - selectedTile.MouseOffsetX, LayoutMouseLocation.Y - selectedTile.MouseOffsetY);
                    selectedTile.Location = p;
                }

                if (multiselectedTiles.Count > 0)
                {
                    foreach (Tile t in multiselectedTiles)
                    {

                        Point p = new Point(LayoutMouseLocation.X - t.MouseOffsetX, LayoutMouseLocation.Y - t.MouseOffsetY);
                        t.Location = p;
                    }
                }
            }


            base.OnMouseMove(e);

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.EditMode)
            {
                // Grid lines every 32 pixels match SnapToGrid. A width of 100 gives i from 0 to 3,
                // so lines are drawn at x 0, 32, 64 and 96.
                using (Graphics g = this.CreateGraphics())
                using (Pen p = new Pen(System.Drawing.Color.LightGray))
                {
                    int GridSize = 32;
                    for (int i = 0; i <= this.Size.Width / GridSize; i++)
                    {
                        g.DrawLine(p, i * GridSize, 0, i * GridSize, this.Size.Height);
                    }
                    for (int i = 0; i <= this.Size.Height / GridSize; i++)
                    {
                        g.DrawLine(p, 0, i * GridSize, this.Size.Width, i * GridSize);
                    }
                }
            }
            else
            {
                // Outside edit mode the surface is wiped to the Control colour, which erases any
                // earlier grid.
                using (Graphics g = this.CreateGraphics())
                    g.Clear(System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control));
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Delete removes the last selected tile and every lasso-selected tile, telling the
        /// presenter about each one, and forgets them.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The tile leaves Controls and is reported by UniqueID before ReleaseTile disposes
                // it.
                if (LastselectedTile != null)
                {
                    Controls.Remove(LastselectedTile);
                    _presenter.TileRemoved(LastselectedTile.UniqueID);
                    ReleaseTile(LastselectedTile);
                    LastselectedTile = null;
                }
                if (multiselectedTiles.Count > 0)
                {
                    // Each lasso tile is removed and reported, and then the list is emptied so no
                    // disposed tile stays referenced.
                    foreach (Tile t in multiselectedTiles)
                    {
                        Controls.Remove(t);
                        _presenter.TileRemoved(t.UniqueID);
                        ReleaseTile(t);
                    }
                    multiselectedTiles.Clear();
                }
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {

            switch (e.Button)
            {
                case MouseButtons.Left:
                    Point MouseLocation = this.PointToClient(Cursor.Position);
                    // Presses do nothing in setup mode; picking happens on release in OnMouseUp.
                    if (SetupMode)
                    {
                    }
                    else
                    {
                        multiselectStart = MouseLocation;

                        this.Focus();
                        // Every tile is unhighlighted, and only the first tile under the pointer
                        // in Controls order is picked, because selectedTile is then no longer
                        // null. Its grab offset is stored for OnMouseMove.
                        if (multiselectedTiles.Count == 0) //are we not multiselecting tiles?
                        {
                            foreach (Tile t in Controls)
                            {
                                t.Selected = false;
                                Rectangle r = new Rectangle(t.Location.X, t.Location.Y, t.Size.Width, t.Size.Height);
                                if (r.Contains(MouseLocation) && (selectedTile == null))
                                {
                                    selectedTile = t;
                                    t.Selected = true;
                                    t.MouseOffsetX = MouseLocation.X - selectedTile.Location.X;
                                    t.MouseOffsetY = MouseLocation.Y - selectedTile.Location.Y;
                                    multiselectedTiles.Clear();
                                    StickedToMouse = true;
                                }
                            }
                        }
                        // are we multiselecting?
                        if ((selectedTile == null) && (multiselectedTiles.Count > 0))
                        {
                            // Grabbing a lasso group clears the single Delete target. Each tile
                            // stores its own offset so the group keeps its shape while dragged.
                            LastselectedTile = null;
                            foreach (Tile t in multiselectedTiles)
                            {
                                t.MouseOffsetX = MouseLocation.X - t.Location.X;
                                t.MouseOffsetY = MouseLocation.Y - t.Location.Y;
                            }
                            StickedToMouse = true;
                        }
                    }
                    break;
                case MouseButtons.Right:
                    // selectedTile is non-null only while a tile is held, so a right click rotates
                    // the tile being dragged.
                    if (selectedTile != null)
                    {
                        selectedTile.Rotate();
                    }
                    break;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    Point MouseLocation = this.PointToClient(Cursor.Position);
                    if (SetupMode)
                    {
                        // Every tile under the pointer toggles, so overlapping tiles are picked or
                        // unpicked together.
                        foreach (Tile t in Controls)
                        {
                            Rectangle r = new Rectangle(t.Location.X, t.Location.Y, t.Size.Width, t.Size.Height);
                            if (r.Contains(MouseLocation))
                            {
                                if (setupselectedTiles.Contains(t))
                                {
                                    t.Selected = false;
                                    setupselectedTiles.Remove(t);
                                }
                                else
                                {
                                    t.Selected = true;
                                    setupselectedTiles.Add(t);
                                }
                            }
                        }

                    }
                    else
                    {
                        // Single-tile drop: snap, make it the Delete target, report its new
                        // position, then release the pointer.
                        if (selectedTile != null)
                        {
                            selectedTile.Location = SnapToGrid(selectedTile.Location);
                            LastselectedTile = selectedTile;
                            _presenter.TileChanged(selectedTile.UniqueID, selectedTile.Identification, selectedTile.SourceType, selectedTile.Location.X, selectedTile.Location.Y, selectedTile.Controlstate, selectedTile.ControlID, selectedTile.TrackID, selectedTile.Orientation);
                            selectedTile = null;
                            StickedToMouse = false;
                        }
                        else if (multiselectedTiles.Count > 0)
                        {
                            //ok we stopped multidragging....
                            foreach (Tile t in multiselectedTiles)
                            {
                                // Group drop: each tile is snapped, reported and unhighlighted.
                                // The group is then emptied so the next press picks afresh.
                                t.Location = SnapToGrid(t.Location);
                                _presenter.TileChanged(t.UniqueID, t.Identification, t.SourceType, t.Location.X, t.Location.Y, t.Controlstate, t.ControlID, t.TrackID, t.Orientation);
                                t.Selected = false;
                            }
                            multiselectedTiles.Clear();
                            LastselectedTile = null;
                            StickedToMouse = false;
                            
                        }
                        else
                        {
                            //ok we stopped multiselecting....
                            Rectangle LassoRectangle = new Rectangle();
                            // The four cases build the lasso from its two corners. Start 100,100
                            // and release 40,150 match the last case, giving x 40, y 100, width
                            // 60, height 50. A release on the same row as the start matches no
                            // case, so the lasso stays the default empty rectangle.
                            if ((MouseLocation.X >= multiselectStart.X) && (MouseLocation.Y < multiselectStart.Y))
                                LassoRectangle = new Rectangle(multiselectStart.X, MouseLocation.Y, Math.Abs(MouseLocation.X - multiselectStart.X), Math.Abs(MouseLocation.Y - multiselectStart.Y));
                            if ((MouseLocation.X >= multiselectStart.X) && (MouseLocation.Y > multiselectStart.Y))
                                LassoRectangle = new Rectangle(multiselectStart.X, multiselectStart.Y, Math.Abs(MouseLocation.X - multiselectStart.X), Math.Abs(multiselectStart.Y - MouseLocation.Y));
                            if ((MouseLocation.X <= multiselectStart.X) && (MouseLocation.Y < multiselectStart.Y))
                                LassoRectangle = new Rectangle(MouseLocation.X, MouseLocation.Y, Math.Abs(multiselectStart.X - MouseLocation.X), Math.Abs(multiselectStart.Y - MouseLocation.Y));
                            if ((MouseLocation.X <= multiselectStart.X) && (MouseLocation.Y > multiselectStart.Y))
                                LassoRectangle = new Rectangle(MouseLocation.X, multiselectStart.Y, Math.Abs(multiselectStart.X - MouseLocation.X), Math.Abs(multiselectStart.Y - MouseLocation.Y));

                            // The group is empty in this branch, so it ends up holding exactly the
                            // tiles that intersect the lasso.
                            foreach (Tile t in Controls)
                            {
                                t.Selected = false;
                                Rectangle r = new Rectangle(t.Location.X, t.Location.Y, t.Size.Width, t.Size.Height);
                                if (r.IntersectsWith(LassoRectangle))
                                {
                                    multiselectedTiles.Add(t);
                                    t.Selected = true;
                                }
                            }
                        }
                    }
                    break;
            }
            base.OnMouseUp(e);
        }

        private Point SnapToGrid(Point p)
        {
            // Each coordinate rounds to the nearest multiple of 32, with remainders of 16 or more
            // rounding up. For example, 47,80 has remainders 15 and 16, so it becomes 32,96. A
            // negative coordinate has a negative remainder and takes the round-down branch, so -10
            // becomes 0. The four branches cover every combination, so x and y are always
            // assigned.
            int SnapX = p.X % 32;
            int SnapY = p.Y % 32;
            int x = 0;
            int y = 0;

            if ((SnapX >= 16) && (SnapY >= 16))
            {
                x = p.X + (32 - SnapX);
                y = p.Y + (32 - SnapY);
            }
            if ((SnapX >= 16) && (SnapY < 16))
            {
                x = p.X + (32 - SnapX);
                y = p.Y - SnapY;
            }
            if ((SnapX < 16) && (SnapY >= 16))
            {
                x = p.X - SnapX;
                y = p.Y + (32 - SnapY);
            }
            if ((SnapX < 16) && (SnapY < 16))
            {
                x = p.X - SnapX;
                y = p.Y - SnapY;
            }
            return new Point(x, y);
        }

    }
}
