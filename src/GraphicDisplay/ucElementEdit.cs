/*
 * A user control that edits one DisplayElement. Display loads the element's dynamic stores, copies
 * its fields into the numeric, check and combo controls, and shows the parent container. Every
 * edit event goes through ValueChanged, which writes all controls back to the element, refreshes
 * its row and reloads the controls. While that reload runs, the LoadingValues flag makes the
 * events it raises return early. A static reference to the last editor shown lets the next Display
 * hide that editor's parent and unload its element's stores first. Subclasses extend the load and
 * save steps by overriding the virtual methods.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GraphicDisplay
{
    public partial class ucElementEdit : System.Windows.Forms.UserControl
    {
        private Panel pnlBase;
        private Panel pnlTop;
        private TextBox tbMemoryLoc;
        private Label lblMemoryLoc;
        private NumericUpDown nupLoopCnt;
        protected internal ComboBox cbLoop;
        private Label lblLoop;
        private CheckBox cbClearDisplay;
        private NumericUpDown udDelay;
        private NumericUpDown udSeq;
        protected NumericUpDown udLeft;
        protected NumericUpDown udTop;
        private Label lblDelay;
        private Label lblSequence;
        private Label lblLeft;
        private Label lblTop;
        private Label lblLocation;
        private Label lblMemory;
        protected internal TextBox tbMemory;
        public Panel pnlBottom;
        public PictureBox pnlFormattedImage;
        private Label lblFormated;
        /// <summary>
        /// Element being edited; it is null before the first Display and again after DisposePanel
        /// clears it.
        /// </summary>
        protected DisplayElement fDisplayElement;
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Flag to stop events in cascading
        /// </summary>
        private bool LoadingValues = false;

        /// <summary>
        /// Configuratiion Instance
        /// </summary> 
        protected Configuration config = null;

        /// <summary>
        /// Store the Last element edit for Clear Last Display
        /// </summary>
        protected static ucElementEdit fLastElementEdit = null;

        public ucElementEdit()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // A disposed panel has left its parent, so it must not be the one cleared next.
                if (fLastElementEdit == this)
                    fLastElementEdit = null;
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBase = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.lblFormated = new System.Windows.Forms.Label();
            this.pnlFormattedImage = new System.Windows.Forms.PictureBox();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.tbMemory = new System.Windows.Forms.TextBox();
            this.lblMemory = new System.Windows.Forms.Label();
            this.tbMemoryLoc = new System.Windows.Forms.TextBox();
            this.lblMemoryLoc = new System.Windows.Forms.Label();
            this.nupLoopCnt = new System.Windows.Forms.NumericUpDown();
            this.cbLoop = new System.Windows.Forms.ComboBox();
            this.lblLoop = new System.Windows.Forms.Label();
            this.cbClearDisplay = new System.Windows.Forms.CheckBox();
            this.udDelay = new System.Windows.Forms.NumericUpDown();
            this.udSeq = new System.Windows.Forms.NumericUpDown();
            this.udLeft = new System.Windows.Forms.NumericUpDown();
            this.udTop = new System.Windows.Forms.NumericUpDown();
            this.lblDelay = new System.Windows.Forms.Label();
            this.lblSequence = new System.Windows.Forms.Label();
            this.lblLeft = new System.Windows.Forms.Label();
            this.lblTop = new System.Windows.Forms.Label();
            this.lblLocation = new System.Windows.Forms.Label();
            this.pnlBase.SuspendLayout();
            this.pnlBottom.SuspendLayout();
            this.pnlTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nupLoopCnt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udDelay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSeq)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlBase
            // 
            this.pnlBase.Controls.Add(this.pnlBottom);
            this.pnlBase.Controls.Add(this.pnlTop);
            this.pnlBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBase.Location = new System.Drawing.Point(0, 0);
            this.pnlBase.Name = "pnlBase";
            this.pnlBase.Size = new System.Drawing.Size(552, 504);
            this.pnlBase.TabIndex = 0;
            // 
            // pnlBottom
            // 
            this.pnlBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlBottom.Controls.Add(this.lblFormated);
            this.pnlBottom.Controls.Add(this.pnlFormattedImage);
            this.pnlBottom.Location = new System.Drawing.Point(8, 136);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(528, 360);
            this.pnlBottom.TabIndex = 1;
            // 
            // lblFormated
            // 
            this.lblFormated.Location = new System.Drawing.Point(360, 120);
            this.lblFormated.Name = "lblFormated";
            this.lblFormated.TabIndex = 1;
            this.lblFormated.Text = "Format";
            this.lblFormated.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // pnlFormattedImage
            // 
            this.pnlFormattedImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlFormattedImage.Location = new System.Drawing.Point(344, 144);
            this.pnlFormattedImage.Name = "pnlFormattedImage";
            this.pnlFormattedImage.Size = new System.Drawing.Size(144, 160);
            this.pnlFormattedImage.TabIndex = 0;
            this.pnlFormattedImage.TabStop = false;
            // 
            // pnlTop
            // 
            this.pnlTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTop.Controls.Add(this.tbMemory);
            this.pnlTop.Controls.Add(this.lblMemory);
            this.pnlTop.Controls.Add(this.tbMemoryLoc);
            this.pnlTop.Controls.Add(this.lblMemoryLoc);
            this.pnlTop.Controls.Add(this.nupLoopCnt);
            this.pnlTop.Controls.Add(this.cbLoop);
            this.pnlTop.Controls.Add(this.lblLoop);
            this.pnlTop.Controls.Add(this.cbClearDisplay);
            this.pnlTop.Controls.Add(this.udDelay);
            this.pnlTop.Controls.Add(this.udSeq);
            this.pnlTop.Controls.Add(this.udLeft);
            this.pnlTop.Controls.Add(this.udTop);
            this.pnlTop.Controls.Add(this.lblDelay);
            this.pnlTop.Controls.Add(this.lblSequence);
            this.pnlTop.Controls.Add(this.lblLeft);
            this.pnlTop.Controls.Add(this.lblTop);
            this.pnlTop.Controls.Add(this.lblLocation);
            this.pnlTop.Location = new System.Drawing.Point(8, 8);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(528, 112);
            this.pnlTop.TabIndex = 0;
            // 
            // tbMemory
            // 
            this.tbMemory.Location = new System.Drawing.Point(448, 56);
            this.tbMemory.Name = "tbMemory";
            this.tbMemory.ReadOnly = true;
            this.tbMemory.Size = new System.Drawing.Size(64, 20);
            this.tbMemory.TabIndex = 31;
            this.tbMemory.Text = "textBox1";
            this.tbMemory.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMemory
            // 
            this.lblMemory.Location = new System.Drawing.Point(352, 56);
            this.lblMemory.Name = "lblMemory";
            this.lblMemory.Size = new System.Drawing.Size(88, 23);
            this.lblMemory.TabIndex = 30;
            this.lblMemory.Text = "Memory Usage";
            this.lblMemory.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbMemoryLoc
            // 
            this.tbMemoryLoc.Location = new System.Drawing.Point(448, 80);
            this.tbMemoryLoc.Name = "tbMemoryLoc";
            this.tbMemoryLoc.ReadOnly = true;
            this.tbMemoryLoc.Size = new System.Drawing.Size(64, 20);
            this.tbMemoryLoc.TabIndex = 29;
            this.tbMemoryLoc.Text = "";
            // 
            // lblMemoryLoc
            // 
            this.lblMemoryLoc.Location = new System.Drawing.Point(360, 80);
            this.lblMemoryLoc.Name = "lblMemoryLoc";
            this.lblMemoryLoc.Size = new System.Drawing.Size(80, 16);
            this.lblMemoryLoc.TabIndex = 28;
            this.lblMemoryLoc.Text = "Location (Hex)";
            this.lblMemoryLoc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nupLoopCnt
            // 
            this.nupLoopCnt.Location = new System.Drawing.Point(416, 16);
            this.nupLoopCnt.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nupLoopCnt.Name = "nupLoopCnt";
            this.nupLoopCnt.Size = new System.Drawing.Size(40, 20);
            this.nupLoopCnt.TabIndex = 27;
            this.nupLoopCnt.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nupLoopCnt.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // cbLoop
            // 
            this.cbLoop.Location = new System.Drawing.Point(336, 16);
            this.cbLoop.Name = "cbLoop";
            this.cbLoop.Size = new System.Drawing.Size(72, 21);
            this.cbLoop.TabIndex = 26;
            this.cbLoop.Text = "comboBox1";
            this.cbLoop.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // lblLoop
            // 
            this.lblLoop.Location = new System.Drawing.Point(304, 16);
            this.lblLoop.Name = "lblLoop";
            this.lblLoop.Size = new System.Drawing.Size(32, 16);
            this.lblLoop.TabIndex = 25;
            this.lblLoop.Text = "Loop ";
            this.lblLoop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cbClearDisplay
            // 
            this.cbClearDisplay.CheckAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbClearDisplay.Location = new System.Drawing.Point(216, 48);
            this.cbClearDisplay.Name = "cbClearDisplay";
            this.cbClearDisplay.TabIndex = 24;
            this.cbClearDisplay.Text = "Clear Display";
            this.cbClearDisplay.CheckedChanged += new System.EventHandler(this.ValueChanged);
            // 
            // udDelay
            // 
            this.udDelay.Increment = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.udDelay.Location = new System.Drawing.Point(112, 80);
            this.udDelay.Maximum = new decimal(new int[] {
            5000,
            0,
            0,
            0});
            this.udDelay.Name = "udDelay";
            this.udDelay.Size = new System.Drawing.Size(80, 20);
            this.udDelay.TabIndex = 23;
            this.udDelay.ThousandsSeparator = true;
            this.udDelay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.udDelay.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // udSeq
            // 
            this.udSeq.Location = new System.Drawing.Point(112, 48);
            this.udSeq.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.udSeq.Name = "udSeq";
            this.udSeq.Size = new System.Drawing.Size(56, 20);
            this.udSeq.TabIndex = 22;
            this.udSeq.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // udLeft
            // 
            this.udLeft.Location = new System.Drawing.Point(208, 16);
            this.udLeft.Name = "udLeft";
            this.udLeft.Size = new System.Drawing.Size(48, 20);
            this.udLeft.TabIndex = 21;
            this.udLeft.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // udTop
            // 
            this.udTop.Location = new System.Drawing.Point(112, 16);
            this.udTop.Name = "udTop";
            this.udTop.Size = new System.Drawing.Size(48, 20);
            this.udTop.TabIndex = 20;
            this.udTop.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // lblDelay
            // 
            this.lblDelay.AutoSize = true;
            this.lblDelay.Location = new System.Drawing.Point(16, 80);
            this.lblDelay.Name = "lblDelay";
            this.lblDelay.Size = new System.Drawing.Size(83, 16);
            this.lblDelay.TabIndex = 19;
            this.lblDelay.Text = "Delay(Milli Sec)";
            this.lblDelay.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblSequence
            // 
            this.lblSequence.AutoSize = true;
            this.lblSequence.Location = new System.Drawing.Point(16, 48);
            this.lblSequence.Name = "lblSequence";
            this.lblSequence.Size = new System.Drawing.Size(55, 16);
            this.lblSequence.TabIndex = 18;
            this.lblSequence.Text = "Sequence";
            this.lblSequence.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLeft
            // 
            this.lblLeft.AutoSize = true;
            this.lblLeft.Location = new System.Drawing.Point(176, 16);
            this.lblLeft.Name = "lblLeft";
            this.lblLeft.Size = new System.Drawing.Size(23, 16);
            this.lblLeft.TabIndex = 17;
            this.lblLeft.Text = "Left";
            this.lblLeft.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTop
            // 
            this.lblTop.AutoSize = true;
            this.lblTop.Location = new System.Drawing.Point(72, 16);
            this.lblTop.Name = "lblTop";
            this.lblTop.Size = new System.Drawing.Size(24, 16);
            this.lblTop.TabIndex = 16;
            this.lblTop.Text = "Top";
            this.lblTop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblLocation
            // 
            this.lblLocation.AutoSize = true;
            this.lblLocation.Location = new System.Drawing.Point(16, 16);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(47, 16);
            this.lblLocation.TabIndex = 15;
            this.lblLocation.Text = "Location";
            this.lblLocation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ucElementEdit
            // 
            this.Controls.Add(this.pnlBase);
            this.Name = "ucElementEdit";
            this.Size = new System.Drawing.Size(552, 504);
            this.pnlBase.ResumeLayout(false);
            this.pnlBottom.ResumeLayout(false);
            this.pnlTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nupLoopCnt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udDelay)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udSeq)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Control Logic
        /// <summary>
        /// Load the Values in the Dispaly Element to the controls in this property sheet
        /// </summary>
        private void Protected_LoadElementToScreen()
        {
            // The flag is raised before loading, so the events fired by setting control values
            // return early in ValueChanged instead of saving a half-loaded screen back to the
            // element.
            LoadingValues = true;
            try
            {
                LoadElementToScreen();
            }
            catch (Exception E)
            {
                // Load errors are shown rather than rethrown, so the flag reset below is always
                // reached.
                renriren.Common.ApplicationLogger.ErrorShow(this, "", "", E);
            }
            LoadingValues = false;
        }

        /// <summary>
        /// Generic routine to load a value into a numeric up down control
        /// </summary>
        protected void UpdateUD(NumericUpDown ud, int min, int max, int value)
        {
            ud.Maximum = max; // Set up the maximum first, so that it does not block
            ud.Minimum = min;
            try
            {
                // A value outside min..max makes the setter throw, and the catch puts max in
                // instead. With min 0, max 1000 and value 1200 the box shows 1000, and a value of
                // -5 also lands on 1000.
                ud.Value = value;
            }
            catch 
            {
                ud.Value = max;
            }

        }

        /// <summary>
        /// Load the element to the sceen
        /// </summary>
        virtual protected void LoadElementToScreen()
        {
            if (fDisplayElement == null)
                return;

            // Configuration.Instance is read on every load, so changed settings such as
            // AdvancedEditing or MaxWidth apply the next time the controls reload.
            config = Configuration.Instance;

            UpdateUD(udSeq, 0, 1000, fDisplayElement.Sequence);
            UpdateUD(udDelay, 0, 5000, fDisplayElement.Delay);
            cbClearDisplay.Checked = fDisplayElement.ClearDisplay;

            // Passing false leaves the repeat option out of the loop list here; overrides may pass
            // true.
            UpdateLoopFields(false);

            // ToString("X") gives uppercase hex without a prefix, so 255 shows as "FF", and in
            // decimal mode it shows as "255".
            tbMemoryLoc.Text = (config.DisplayMapAddrInHex) ? fDisplayElement.MemoryMapLocation.ToString("X") : fDisplayElement.MemoryMapLocation.ToString();

            UpdateUD(nupLoopCnt, 1, 50, fDisplayElement.LoopCount);
            // Top is bounded by the display height and Left by its width. A location past the
            // display edge therefore comes back as the maximum through UpdateUD.
            UpdateUD(udTop, 0, config.MaxHeight, fDisplayElement.Location.Y);
            UpdateUD(udLeft, 0, config.MaxWidth, fDisplayElement.Location.X);

            tbMemory.Text = fDisplayElement.ElementSize().ToString();

            // Format and size the high resolution image
            pnlFormattedImage.Visible = false;
            // The image box is sized to the full display resolution and hidden while it is
            // resized. A size it cannot take is reported with the message only, and the box is
            // shown again.
            try
            {
                pnlFormattedImage.Size = new System.Drawing.Size(config.MaxWidth, config.MaxHeight);
            }
            catch (Exception E)
            {
                renriren.Common.ApplicationLogger.ErrorShow(this, "", E.Message);
            }
            pnlFormattedImage.Visible = true;

            // The sequence and memory-location fields appear only in advanced editing mode.
            udSeq.Visible = config.AdvancedEditing;
            lblSequence.Visible = config.AdvancedEditing;

            lblMemoryLoc.Visible = config.AdvancedEditing;
            lblMemoryLoc.Text = (config.DisplayMapAddrInHex) ? "Location (Hex)" : "Location (Dec)";
            tbMemoryLoc.Visible = config.AdvancedEditing;
        }

        /// <summary>
        /// Save the values in the controls to the Display Element
        /// </summary>
        protected virtual void SaveElementFromScreen()
        {
            // Decimal values are cast to int, and Location is built as (Left, Top), which is (X,
            // Y).
            fDisplayElement.Sequence = (int)udSeq.Value;
            fDisplayElement.Delay = (int)udDelay.Value;
            fDisplayElement.ClearDisplay = cbClearDisplay.Checked;
            fDisplayElement.LoopControl = cbLoop.Text;
            fDisplayElement.LoopCount = (int)nupLoopCnt.Value;
            fDisplayElement.Location = new Point((int)udLeft.Value, (int)udTop.Value);
        }

        /// <summary>
        /// Update the loop Fields
        /// </summary>
        protected virtual void UpdateLoopFields(bool RepeatRequired)
        {
            cbLoop.Items.Clear();
            cbLoop.Items.AddRange(new object[] { DisplayElement.LoopNone, DisplayElement.LoopStart, DisplayElement.LoopEnd });
            if (RepeatRequired)
                cbLoop.Items.Add(DisplayElement.LoopRepeat);
            // FindString does a case-insensitive prefix match and returns -1 when no item matches.
            // Index 1 is LoopStart and index 3 is LoopRepeat, which exists only when
            // RepeatRequired is true, so the count box shows only for those two choices.
            int i = cbLoop.FindString(fDisplayElement.LoopControl);
            cbLoop.SelectedIndex = i;
            // Mono keeps the box's old text when the selection is cleared; Windows empties it.
            if (i < 0)
                cbLoop.Text = "";
            nupLoopCnt.Visible = (i == 1) || (i == 3);

        }

        /// <summary>
        /// Called when ever a value changes in a control
        /// </summary>
        protected void ValueChanged(object sender, EventArgs e)
        {
            // This returns during a reload, which stops save and load from calling each other
            // without end.
            if (LoadingValues) return;
            SaveElementFromScreen();
            fDisplayElement.FillRowFromDisplayElement();
            // Reloading after the save refreshes derived fields, such as the memory size and the
            // loop list, from the element's updated state.
            Protected_LoadElementToScreen();
        }

        /// <summary>
        /// Dispose this panel from the screen
        /// </summary>
        protected virtual void DisposePanel()
        {
            // The parent container is hidden, not this control, so the control must have a parent.
            this.Parent.Visible = false;
            if (fDisplayElement != null)
                fDisplayElement.UnLoadDynamicStores();
            fDisplayElement = null;
        }

        /// <summary>
        /// Display this element in this panel
        /// </summary>
        public void Display(DisplayElement de)
        {
            // This must run before fDisplayElement is replaced. When the last editor is this same
            // instance, DisposePanel would otherwise unload and null the new element instead of
            // the old one.
            ClearLastDisplay();
            fDisplayElement = de;
            fDisplayElement.LoadDynamicStores(true);  // We are going to edit so we need the dynamic store
            Protected_LoadElementToScreen();
            // The editor is recorded only after a successful setup, so the next Display knows
            // which panel to clear.
            fLastElementEdit = this;
            this.Parent.Visible = true;
        }

        /// <summary>
        /// Clear the last displayed element
        /// </summary>
        public void ClearLastDisplay()
        {
            // The last editor may be a different instance of this control. Its parent is hidden
            // and its element's stores are unloaded.
            if (fLastElementEdit != null)
                fLastElementEdit.DisposePanel();
            fLastElementEdit = null;
        }
        #endregion
    }
}
