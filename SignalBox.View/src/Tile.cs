using SignalBox.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TileDashboard.TileService;

namespace SignalBox.View
{
    public class Tile : Button
    {
        #region enums

        private enum TileOrientation
        {
            cwO = 0,
            cw90 = 90,
            cw180 = 180,
            cw270 = 270
        }

        private enum TrackState
        {
            Free = 0,
            Occupied = 1
        }

        private enum UserEvent
        {
            LeftClick,
            RightClick,
            BothClick,
            MiddleClick
        }

        #endregion enums

        #region Identification fields

        public readonly string UniqueID = string.Empty;      // A UID used to precisely track Tile objects
        private string _Identification = string.Empty;      // This field is used to enable the operator to easily identify the object (e.g. SignalBox 003, S1)
        private string _TrackID = string.Empty;              // ID label for track tiles
        private string _ControlID = string.Empty;            // User permissions required for this object
        private string _SourceType = string.Empty;        // saved as a separate field as the BitmapSet could contain masks and overlays as well as the parent images

        #endregion Identification fields

        #region Base fields

        private TileOrientation _Orientation = TileOrientation.cwO;
        private ControlState controlstate = ControlState.State0;
        private TrackState trackstate = TrackState.Free;
        private int AllowedStates = 0; // The number of control states allowed by the object - for track fragments (diagonal and crossings) this is set to half the number of bitmap images, as the second half of the Value-Bitmap is for representing used / unused track state. For all other Tiles it's set to the number of Bitmaps per Tile.


        #endregion Base fields

        public int Orientation
        {
            get
            {
                return (int)_Orientation;
            }
            set
            {
                // Any int is accepted and cast without checking. Only 0, 90, 180 and 270 produce a
                // rotation.
                _Orientation = (TileOrientation)value;
                UpdateBitmap();
            }
        }

        private ToolTip identificationtext = new ToolTip();

        private Dictionary<int, Bitmap> BitmapSet;

        #region Mouse fields

        private int _MouseOffsetX = 0;
        private int _MouseOffsetY = 0;
        private bool left_down;
        private bool right_down;

        private bool both_click;
        private bool _Selected;

        #endregion Mouse fields

        #region Constructors

        public Tile(string Uniqueid, string sourcetype, Dictionary<int, Bitmap> TileImages)
        {
            UniqueID = Uniqueid;
            _SourceType = sourcetype;
            BitmapSet = TileImages;

            // determine number of allowed states and initialise the tile image
            if (sourcetype.Contains("Track") && TileImages.Count != 0)
                AllowedStates = TileImages.Count / 2;
            else
                AllowedStates = TileImages.Count;

            // The image is set before the flat style is applied, and the Size is taken from the
            // first bitmap.
            UpdateBitmap();
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.FlatAppearance.BorderColor = Color.FromArgb(0, 255, 255, 255); // fully transparent border

            this.TabStop = false;
            this.Name = "Tile";

        }
        #endregion Constructors

        public event PropertyChangedEventHandler PropertyChanged;



        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Mouse methods

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left)
            {
                left_down = true;
                // Pressing the second button while the first is held marks a two-button gesture.
                if (right_down) both_click = true;
            }
            if (mevent.Button == MouseButtons.Right)
            {
                right_down = true;
                if (left_down) both_click = true;
            }
            base.OnMouseDown(mevent);
        }
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left)
            {
                // The gesture is reported only when the last of the two buttons is released. The
                // first release fires nothing because the other button is still down.
                if (!right_down)
                {
                    if (!both_click)
                        ActOnUserEvent(UserEvent.LeftClick);
                    else
                    {
                        ActOnUserEvent(UserEvent.BothClick);
                        // Cleared here so that the next single click is not taken as a two-button
                        // click.
                        both_click = false;
                    }

                }

                left_down = false;
            }
            if (mevent.Button == MouseButtons.Right)
            {
                if (!left_down)
                {
                    if (!both_click)
                        ActOnUserEvent(UserEvent.RightClick);
                    else
                    {
                        ActOnUserEvent(UserEvent.BothClick);
                        both_click = false;
                    }

                }

                right_down = false;
            }
            // The middle button is handled without tracking whether it was pressed, so it fires on
            // any middle release.
            if (mevent.Button == MouseButtons.Middle)
            {
                ActOnUserEvent(UserEvent.MiddleClick);
            }
            base.OnMouseUp(mevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            // Everything the base Button painted is cleared, so only the tile image is visible.
            pevent.Graphics.Clear(this.BackColor);

            // The brightened image is drawn only for this paint and disposed after it, and
            // this.Image keeps the unmodified bitmap.
            if (!_Selected)
                pevent.Graphics.DrawImage(this.Image, this.ClientRectangle);
            else
                using (Bitmap bright = this.AdjustBrightness((Bitmap)this.Image, 30))
                    pevent.Graphics.DrawImage(bright, this.ClientRectangle);
        }

        /// <summary>
        /// Cycles the control state and tells listeners. With AllowedStates 4, a LeftClick from 3
        /// wraps to 0. Every other event steps backwards, so a RightClick, BothClick or MiddleClick
        /// from 0 wraps to 3. With exactly one state, the state is kept, but the image is still
        /// rebuilt and the event is still raised.
        /// </summary>
        private void ActOnUserEvent(UserEvent Event)
        {
            int state;

            if (AllowedStates != 1)
            {
                state = (int)controlstate;

                // assume clockwise rotation for control state cycling if LeftClick
                if (Event == UserEvent.LeftClick)
                {
                    state++;
                    if (state >= AllowedStates)
                        state = 0;
                }
                else
                {
                    state--;
                    if (state < 0)
                        state = AllowedStates - 1;
                }

                controlstate = (ControlState)state;
            }
            // reset the tile image to the required state
            this.UpdateBitmap();

            // Listeners match on this exact name string, not on a property of this class.
            this.OnPropertyChanged("ControlStateChanged");
        }

        /// <summary>
        /// Every tile may receive this broadcast, and only the tile whose UniqueID matches reacts.
        /// No PropertyChanged is raised here, so an external update is not reported back as a user
        /// change.
        /// </summary>
        public void ActOnControlStateChange(string Uniqueid, int Value)
        {
            if (UniqueID == Uniqueid)
            {
                controlstate = (ControlState)Value;
                this.UpdateBitmap();
            }
        }

        public void ActOnTrackStateChange(string Uniqueid, int Value)
        {
            if (UniqueID == Uniqueid)
            {
                trackstate = (TrackState)Value;
                this.UpdateBitmap();
            }
        }

        #endregion Mouse methods

        #region General methods

        /// <summary>
        /// Steps 90 degrees clockwise, wrapping from 270 back to 0. An orientation outside the four
        /// known values is left unchanged.
        /// </summary>
        public void Rotate()
        {
            switch (_Orientation)
            {
                case TileOrientation.cwO: _Orientation = TileOrientation.cw90; break;
                case TileOrientation.cw90: _Orientation = TileOrientation.cw180; break;
                case TileOrientation.cw180: _Orientation = TileOrientation.cw270; break;
                case TileOrientation.cw270: _Orientation = TileOrientation.cwO; break;
            }
            this.UpdateBitmap();
        }

        #region Move with mouse methods

        public int MouseOffsetX
        {
            get { return _MouseOffsetX; }
            set { _MouseOffsetX = value; }
        }

        public int MouseOffsetY
        {
            get { return _MouseOffsetY; }
            set { _MouseOffsetY = value; }
        }

        #endregion Move with mouse methods

        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
                // Refresh repaints at once, so the highlight appears or clears without waiting for
                // the next invalidation.
                this.Refresh();
            }
        }

        #endregion General methods

        #region Bitmap methods

        private void UpdateBitmap()
        {
            // One of the branches below gives map its value.
            Bitmap map;

            // Track fragments have separate images for occupied track, offset by 24 from the free track images
            if (SourceType.Contains("Track"))
            {
                // Free track uses the image keyed by the control state. Occupied track uses the
                // key control state + 24, so state 2 occupied reads key 26. If that key is absent,
                // the lookup throws.
                if (trackstate == TrackState.Free)
                    map = new Bitmap(BitmapSet[(int)controlstate]);
                else
                    map = new Bitmap(BitmapSet[(int)controlstate + (int)ControlState.MaxState]);
            }
            else
            {
                map = new Bitmap(BitmapSet[(int)controlstate]);
            }

            // The rotation is applied to a fresh copy on every update, so it never accumulates. A
            // value outside 0/90/180/270 matches no case and the image is shown unrotated.
            switch (_Orientation)
            {
                case TileOrientation.cwO: break;
                case TileOrientation.cw90: map.RotateFlip(RotateFlipType.Rotate90FlipNone); break;
                case TileOrientation.cw180: map.RotateFlip(RotateFlipType.Rotate180FlipNone); break;
                case TileOrientation.cw270: map.RotateFlip(RotateFlipType.Rotate270FlipNone); break;
            }

            // The image shown before is a copy made here, so it is freed once replaced.
            Image old = this.Image;
            this.Image = map;
            if (old != null)
                old.Dispose();
            // The button takes the size of the image. A rotation of 90 or 270 swaps width and
            // height on non-square images.
            this.Size = map.Size;

            this.Refresh();
        }

        #endregion Bitmap methods

        #region Getters / Setters

        public string Identification
        {
            get { return _Identification; }
            set
            {
                _Identification = value;
                // The tooltip text follows the identification, so the operator sees it on hover.
                identificationtext.SetToolTip(this, _Identification);
            }
        }

        public int Controlstate
        {
            get { return (int)controlstate; }
            set
            {
                controlstate = (ControlState)value;
                UpdateBitmap();
            }
        }

        public string TrackID
        {
            get
            {
                return _TrackID;
            }
            set
            {
                _TrackID = value;
            }
        }

        public string ControlID
        {
            get
            {
                return _ControlID;
            }
            set
            {
                _ControlID = value;
            }
        }

        public string SourceType
        {
            get { return _SourceType; }
        }

        #endregion Getters / Setters

        /// <summary>
        /// Adjusts the brightness of the passed Image.
        /// </summary>
        private Bitmap AdjustBrightness(Bitmap Image, int Value)
        {
            // Value is scaled to the 0..1 colour range: 30 / 255 ≈ 0.118 is added to each of red,
            // green and blue, and results above 1 are clamped.
            float FinalValue = Value / 255.0f;
            Bitmap NewBitmap = new Bitmap(Image.Width, Image.Height);
            Graphics NewGraphics = Graphics.FromImage(NewBitmap);

            // little tweak to bitmap - adjust brightness
            float[][] FloatColorMatrix ={
                new float[] {1, 0, 0, 0, 0},
                new float[] {0, 1, 0, 0, 0},
                new float[] {0, 0, 1, 0, 0},
                new float[] {0, 0, 0, 1, 0},
                new float[] {FinalValue, FinalValue, FinalValue, 0, 1}
            };

            // The last matrix row is the translation row, so each colour channel is shifted by
            // FinalValue while the identity diagonal keeps the original colours and alpha.
            ColorMatrix NewColorMatrix = new ColorMatrix(FloatColorMatrix);
            ImageAttributes Attributes = new ImageAttributes();

            Attributes.SetColorMatrix(NewColorMatrix);
            NewGraphics.DrawImage(Image, new Rectangle(0, 0, Image.Width, Image.Height), 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, Attributes);
            Attributes.Dispose();
            NewGraphics.Dispose();

            return NewBitmap;
        }
    }
}
