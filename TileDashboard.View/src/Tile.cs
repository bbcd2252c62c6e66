/*
 * A WinForms button that shows one bitmap from a set, chosen by its control state, its track
 * occupancy and a quarter-turn rotation, and that steps its state on mouse clicks. Mouse down and
 * up record which buttons are held, so left, right, two-button and middle clicks can be told
 * apart. HandleUserEvent moves the state forward or back, redraws and raises PropertyChanged.
 * Outside changes arrive through the two Handle…Change methods, which act only when the given id
 * matches. UpdateBitmap builds the shown image and sizes the button to it, and OnPaint draws that
 * image, brightened while Selected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using TileDashboard.TileService;

namespace TileDashboard.View
{
    public class Tile : Button
    {
        #region Variables
        /// <summary>
        /// Each is true while its button is held down on this tile.
        /// </summary>
        bool left_down = false;
        bool right_down = false;

        /// <summary>
        /// Set when one button goes down while the other is still held. A chord then fires a single
        /// BothClick, on release of whichever button comes up last.
        /// </summary>
        bool both_click = false;

        /// <summary>
        /// Values are degrees clockwise, and Rotate steps through them in order.
        /// </summary>
        public enum TileOrientation
        {
            cwO = 0,
            cw90 = 90,
            cw180 = 180,
            cw270 = 270          
        }
        /// <summary>
        /// Picks which half of the bitmap set a track tile draws from.
        /// </summary>
        private enum TrackState
        {
            Free = 0,
            Occupied = 1
        }

        private bool _Selected = false;

        /// <summary>
        /// Keys are control-state numbers. For track tiles the occupied images sit at the state
        /// number plus ControlState.MaxState.
        /// </summary>
        private Dictionary<int, Bitmap> BitmapSet = new Dictionary<int,Bitmap>();
        private TileOrientation _Orientation = TileOrientation.cwO;
        private ControlState _Controlstate = ControlState.State0;
        private TrackState trackstate = TrackState.Free;
        /// <summary>
        /// Number of states that click cycling wraps over.
        /// </summary>
        private int AllowedStates = 0;

        private string _Identification = string.Empty;
        ToolTip identificationtext = new ToolTip();

        string _TrackID = string.Empty;
        string _ControlID = string.Empty;

        private string _UniqueID;
        string _SourceType = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int _MouseOffsetX = 0;
        private int _MouseOffsetY = 0;

        private enum UserEvent
        {
            LeftClick = 0,
            RightClick = 1,
            BothClick = 2,
            MiddleClick = 3
        }
        #endregion Variables

        public Tile(string Uniqueid, string sourcetype, Dictionary<int, Bitmap> TileImages, TileOrientation Orientation, ControlState State)
        {
            UniqueID = Uniqueid;
            _SourceType = sourcetype;

            BitmapSet = TileImages;

            // Track sets hold a free and an occupied image per state, so only half count as
            // states. For example, 8 images give 4 states. An empty set gives 0.
            if (sourcetype.Contains("Track") && TileImages.Count > 0)
                AllowedStates = TileImages.Count / 2;
            else
                AllowedStates = TileImages.Count;

            _Orientation = Orientation;
            _Controlstate = State;

            // Needs BitmapSet, orientation and state already assigned, since it reads all three.
            // It sets Image and Size, and it fails if the set has no key for the state.
            UpdateBitmap();

            // Flat style, no border and transparent hover and press colours leave only the bitmap
            // visible.
            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.TabStop = false;
            this.Name = "Tile";


        }

        /// <summary>
        /// Same setup as the constructor above, with no rotation and State0.
        /// </summary>
        public Tile(string Uniqueid, string sourcetype, Dictionary<int, Bitmap> TileImages)
        {
            UniqueID = Uniqueid;
            _SourceType = sourcetype;

            BitmapSet = TileImages;

            if (sourcetype.Contains("Track") && TileImages.Count > 0)
                AllowedStates = TileImages.Count / 2;
            else
                AllowedStates = TileImages.Count;

            _Orientation = TileOrientation.cwO;
            _Controlstate = ControlState.State0;

            UpdateBitmap();

            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.TabStop = false;
            this.Name = "Tile";

        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left)
            {
                left_down = true;
                if (right_down)
                    both_click = true;
            }

            if (mevent.Button == MouseButtons.Right)
            {
                right_down = true;
                if (left_down)
                    both_click = true;
            }

            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // Left release fires an event only if right is no longer held. Otherwise the later
            // right release reports the chord.
            if (mevent.Button == MouseButtons.Left)
            {
                if (!right_down)
                {
                    if (both_click)
                    {
                        HandleUserEvent(UserEvent.BothClick);
                    }
                    else
                    {
                        HandleUserEvent(UserEvent.LeftClick);
                    }
                    both_click = false;
                }
                left_down = false;
            }

            if (mevent.Button == MouseButtons.Right)
            {
                if (!left_down)
                {
                    if (both_click)
                    {
                        HandleUserEvent(UserEvent.BothClick);
                    }
                    else
                    {
                        HandleUserEvent(UserEvent.RightClick);
                    }

                    both_click = false;
                }
                right_down = false;
            }

            // Middle release always fires, with no chord tracking.
            if (mevent.Button == MouseButtons.Middle)
            {
                HandleUserEvent(UserEvent.MiddleClick);
            }

            base.OnMouseUp(mevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            base.OnPaint(pevent);
            // Clearing after the base paint hides the button's own drawing. The image is then
            // stretched to the client area, which matches its size because UpdateBitmap sizes the
            // button to the image.
            pevent.Graphics.Clear(this.BackColor);
            if (!_Selected)
                pevent.Graphics.DrawImage(this.Image, this.ClientRectangle);
            else
            {
                // A fresh brightened copy is made and disposed on every paint while selected.
                using (Bitmap bright = AdjustBrightness((Bitmap)this.Image, 30))
                    pevent.Graphics.DrawImage(bright, this.ClientRectangle);
            }
        }

        private void HandleUserEvent(UserEvent Event)
        {
            int controlnumber;
            // With exactly one state the state stays put, but the tile still redraws and notifies.
            if(AllowedStates != 1)
            {
                //Convert the Current Control state to number
                controlnumber = (int)_Controlstate;
                switch(Event)
                {
                    // Left steps forward and every other event steps back, both with wrap-around.
                    // With 3 states, left from 2 gives 3, which wraps to 0; right, both or middle
                    // from 0 gives -1, which wraps to 2.
                    case UserEvent.LeftClick:
                        {
                            controlnumber = controlnumber + 1;
                            if (controlnumber >= AllowedStates)
                                controlnumber = 0;
                        }
                        break;
                    default:
                        {
                            controlnumber = controlnumber - 1;
                            if(controlnumber < 0)
                                controlnumber = AllowedStates - 1;
                        }
                        break;
                }

                _Controlstate = (ControlState) controlnumber;
            }
            UpdateBitmap();
            // Listeners receive this fixed string, not a property name, and must match on it.
            OnPropertyChanged("ControlStateChanged");
        }

        /// <summary>
        /// Sets the state without raising PropertyChanged. Value is not checked, so it must be a
        /// state that has a bitmap key.
        /// </summary>
        public void HandleControlStateChange(string Uniqueid, int Value)
        {
            if (this.UniqueID == Uniqueid)
            {
                _Controlstate = (ControlState)Value;
                UpdateBitmap();
            }
        }

        public void HandleTrackStateChange(string Uniqueid, int Value)
        {
            if (this.UniqueID == Uniqueid)
            {
                // Only 0 counts as free. Any other value makes UpdateBitmap pick the occupied
                // image.
                trackstate = (TrackState)Value;
                UpdateBitmap();
            }
        }

        /// <summary>
        /// Each call turns the tile a further 90 degrees, and 270 wraps back to 0.
        /// </summary>
        public void Rotate()
        {
            switch (_Orientation)
            {
                case TileOrientation.cwO:
                    _Orientation = TileOrientation.cw90;
                    break;
                case TileOrientation.cw90:
                    _Orientation = TileOrientation.cw180;
                    break;
                case TileOrientation.cw180:
                    _Orientation = TileOrientation.cw270;
                    break;
                case TileOrientation.cw270:
                    _Orientation = TileOrientation.cwO;
                    break;
            }
            UpdateBitmap();
        }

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

        public bool Selected
        {
            get { return _Selected; }
            // Refreshing at once makes the highlight in OnPaint show without waiting for another
            // redraw.
            set
            {
                _Selected = value;
                this.Refresh();
            }
        }

        public string UniqueID
        {
            get { return _UniqueID; }
            // Assigned only by the constructors.
            private set { _UniqueID = value; }
        }

        public string Identification
        {
            get { return _Identification; }
            set
            {
                _Identification = value;
                // The same text becomes the hover tooltip for this tile.
                identificationtext.SetToolTip(this, _Identification);
            }
        }

        public string TrackID
        {
            get { return _TrackID; }
            set { _TrackID = value; }
        }

        public string ControlID
        {
            get { return _ControlID; }
            set { _ControlID = value; }
        }

        /// <summary>
        /// Builds the shown image from the unrotated set entry on every call, so rotations never
        /// add up.
        /// </summary>
        private void UpdateBitmap()
        {
            Bitmap temp;
            // Only sources whose type contains "Track" look at occupancy.
            if (_SourceType.Contains("Track"))
            {
                // Occupied images are offset by the number ControlState.MaxState converts to. If
                // that were 4, state 1 occupied would read key 5.
                if (trackstate == TrackState.Free)
                    temp = new Bitmap(BitmapSet[(int)_Controlstate]);
                else
                    temp = new Bitmap(BitmapSet[(int)_Controlstate + (int)ControlState.MaxState]);
            }
            else
            {
                // new Bitmap makes a copy, so the RotateFlip below leaves the shared set entry as
                // it was.
                temp = new Bitmap(BitmapSet[(int)_Controlstate]);
            }

            switch (_Orientation)
            {
                case TileOrientation.cwO:
                    break;
                case TileOrientation.cw90:
                    temp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
                case TileOrientation.cw180:
                    temp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case TileOrientation.cw270:
                    temp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
            }
            // The image shown before is a copy made here, so it is freed once replaced.
            Image old = this.Image;
            this.Image = temp;
            if (old != null)
                old.Dispose();
            // For 90 and 270 degrees the image's width and height swap, so the button reshapes
            // with it.
            this.Size = temp.Size;            
            this.Refresh();
        }

        /// <summary>
        /// The last matrix row adds Value/255 to red, green and blue and leaves alpha as it is. For
        /// example, 30 adds about 0.118, so a channel at 100 ends near 130, capped at 255.
        /// </summary>
        private Bitmap AdjustBrightness(Bitmap Image, int Value)
        {
            float brightness = Value / 255.0f; // values from 0 to 1
            // The result has the source's size. The caller owns it and must dispose it.
            Bitmap bmap = new Bitmap(Image.Width, Image.Height);
            Graphics g = Graphics.FromImage(bmap);
            float[][] matrix = {
        new float[] { 1, 0, 0, 0, 0 },
        new float[] { 0, 1, 0, 0, 0 },
        new float[] { 0, 0, 1, 0, 0 },
        new float[] { 0, 0, 0, 1, 0 },
        new float[] { brightness, brightness, brightness, 0, 1 }
    };

            System.Drawing.Imaging.ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix(matrix);
            System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
            ia.SetColorMatrix(cm);
            // Redraws the whole source through the matrix, changing only the colours and not the
            // geometry.
            g.DrawImage(Image, new Rectangle(0, 0, Image.Width, Image.Height),
                        0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, ia);
            // Attributes and graphics are released here. Only the new bitmap leaves the method.
            ia.Dispose();
            g.Dispose();
            return bmap;
        }
    }
}
