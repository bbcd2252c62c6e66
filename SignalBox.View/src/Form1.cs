using System;
using System.Windows.Forms;
using SignalBox.TileService;

namespace SignalBox.View
{
    /// <summary>
    /// The main window: one Layout panel and the menus that reach its jobs.
    /// </summary>
    public class Form1 : Form
    {
        private Layout layout;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem editMenu;
        private ToolStripMenuItem editModeMenuItem;
        private ToolStripMenuItem setupModeMenuItem;
        private ToolStripTextBox controlIDTextBox;
        private ToolStripTextBox trackIDTextBox;
        private ToolStripTextBox identificationTextBox;
        private ToolStripMenuItem tilesMenu;
        private ToolStripMenuItem runMenu;
        private ToolStripMenuItem simulateMenuItem;

        private const string LayoutFilter = "Layout files (*.xml)|*.xml|All files (*.*)|*.*";

        public Form1()
        {
            InitializeComponent();
            FillTilesMenu();
        }

        /// <summary>
        /// The file the operator picks to open, or an empty string when the dialog is cancelled.
        /// </summary>
        public virtual string SelectLayoutToOpenLocation()
        {
            return SelectLayoutLocation(new OpenFileDialog());
        }

        public virtual string SelectLayoutToSaveLocation()
        {
            return SelectLayoutLocation(new SaveFileDialog());
        }

        private string SelectLayoutLocation(FileDialog dialog)
        {
            using (dialog)
            {
                dialog.Filter = LayoutFilter;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : string.Empty;
            }
        }

        public virtual void ShowOpenErrorMessage(string message)
        {
            MessageBox.Show(this, message, "The layout can't be opened", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Under Mono an Edit menu that has been shown leaves its text boxes to the finalizer,
        /// which fails at exit once GDI+ has shut down, so the menu is disposed with the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                editMenu.DropDown.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.layout = new Layout(this);
            this.mainMenu = new MenuStrip();
            this.SuspendLayout();

            this.fileMenu = new ToolStripMenuItem("&File");
            this.fileMenu.DropDownItems.Add(MenuItem("&Open...", "Open", (s, e) => { StopSimulation(); layout.Load(); }));
            this.fileMenu.DropDownItems.Add(MenuItem("&Save...", "Save", (s, e) => layout.Save()));
            this.fileMenu.DropDownItems.Add(MenuItem("&Close", "Close", (s, e) => { StopSimulation(); layout.Close(); }));
            this.fileMenu.DropDownItems.Add(new ToolStripSeparator());
            this.fileMenu.DropDownItems.Add(MenuItem("E&xit", "Exit", (s, e) => this.Close()));

            // The panel leaves both modes when a layout is opened or closed, so the checks are read
            // from it each time the menu opens. The items of this menu have no mnemonics: under
            // Mono a letter typed into one of its text boxes would also click the item it marks.
            this.editModeMenuItem = MenuItem("Edit mode", "EditMode", (s, e) => editModeMenuItem.Checked = layout.EditMode = !layout.EditMode);
            this.setupModeMenuItem = MenuItem("Setup mode", "SetupMode", (s, e) => setupModeMenuItem.Checked = layout.SetupMode = !layout.SetupMode);
            this.controlIDTextBox = new ToolStripTextBox("ControlID");
            this.trackIDTextBox = new ToolStripTextBox("TrackID");
            this.identificationTextBox = new ToolStripTextBox("Identification");
            this.editMenu = new ToolStripMenuItem("&Edit");
            this.editMenu.DropDownOpening += (s, e) =>
            {
                editModeMenuItem.Checked = layout.EditMode;
                setupModeMenuItem.Checked = layout.SetupMode;
            };
            this.editMenu.DropDownItems.AddRange(new ToolStripItem[] {
                this.editModeMenuItem,
                this.setupModeMenuItem,
                new ToolStripSeparator(),
                new ToolStripLabel("ControlID:"),
                this.controlIDTextBox,
                new ToolStripLabel("TrackID:"),
                this.trackIDTextBox,
                new ToolStripLabel("Identification:"),
                this.identificationTextBox,
                MenuItem("Apply to the picked tiles", "ApplySetup", (s, e) => layout.SetSetupSelectedTiles(controlIDTextBox.Text, trackIDTextBox.Text, identificationTextBox.Text))});

            this.tilesMenu = new ToolStripMenuItem("&Tiles");

            this.simulateMenuItem = MenuItem("&Simulate", "Simulate", (s, e) =>
            {
                layout.Simulate();
                simulateMenuItem.Checked = !simulateMenuItem.Checked;
            });
            this.runMenu = new ToolStripMenuItem("&Run");
            this.runMenu.DropDownItems.Add(this.simulateMenuItem);
            this.runMenu.DropDownItems.Add(MenuItem("&Highlight", "Highlight", (s, e) => layout.HighLight()));

            this.mainMenu.Items.AddRange(new ToolStripItem[] { this.fileMenu, this.editMenu, this.tilesMenu, this.runMenu });

            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.layout);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.Text = "SignalBox";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// One submenu a category of the TileFactory, one a tile in it: Add puts the tile on the
        /// panel, Place turns Edit mode on, so that the panel gets the clicks over the tile, and
        /// sticks it to the mouse until the next click.
        /// </summary>
        private void FillTilesMenu()
        {
            TileFactory factory = new TileFactory();
            foreach (string category in factory.GetCategoryList())
            {
                ToolStripMenuItem categoryMenu = new ToolStripMenuItem(category);
                foreach (string tileName in factory.GetAvailableTiles(category))
                {
                    ToolStripMenuItem tileMenu = new ToolStripMenuItem(tileName);
                    tileMenu.DropDownItems.Add(MenuItem("&Add", category + "." + tileName + ".Add", (s, e) => layout.AddTile(identificationTextBox.Text, category, tileName)));
                    tileMenu.DropDownItems.Add(MenuItem("&Place with the mouse", category + "." + tileName + ".Place", (s, e) => { layout.EditMode = true; layout.AddAndDragTile(identificationTextBox.Text, category, tileName); }));
                    categoryMenu.DropDownItems.Add(tileMenu);
                }
                tilesMenu.DropDownItems.Add(categoryMenu);
            }
        }

        private static ToolStripMenuItem MenuItem(string text, string name, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
            item.Name = name;
            return item;
        }

        /// <summary>
        /// Stops a running simulation before the layout it runs on is closed or replaced.
        /// </summary>
        private void StopSimulation()
        {
            if (simulateMenuItem.Checked)
            {
                layout.Simulate();
                simulateMenuItem.Checked = false;
            }
        }
    }
}
