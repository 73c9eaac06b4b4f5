/*
 * Runs a desktop editor for a list of display elements (text, still image, animated image, movie)
 * and downloads them to a device over a port. The elements live in an element storage bound to a
 * data grid. The grid's currency manager raises position changes, and these pick which element's
 * editor is shown. File menu items are handed to a file command object, which calls back for open,
 * save, close and new. Download handlers mark the port busy and pause the memory timer while they
 * transmit. The status bar's progress panel switches between download and memory figures depending
 * on the transfer count.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using renriren.StatusBarModel;
using renriren.Common;
using renriren.Configuration;


namespace GraphicDisplay
{
	/// <summary>
	/// Main window; it is also the application entry point through the static Main below.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miFile;
		private System.Windows.Forms.MenuItem miNew;
		private System.Windows.Forms.MenuItem miOpen;
		private System.Windows.Forms.MenuItem miReopen;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem miSaveAs;
		private System.Windows.Forms.MenuItem miClose;
		private System.Windows.Forms.MenuItem miDisplay;
		private System.Windows.Forms.MenuItem miDownloadAll;
		private System.Windows.Forms.MenuItem miDownloadSelected;
		private System.Windows.Forms.Panel pnlBottom;
		private renriren.StatusBarModel.ProgressStatusBar statusBar;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button btnAddText;
		private System.Windows.Forms.Button btnDelete;
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Panel pnlImageTextPanel;
		private System.Windows.Forms.Button btnAddImage;
		public System.Windows.Forms.StatusBarPanel sbpDeviceStatus;
		public System.Windows.Forms.StatusBarPanel sbpDeviceError;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private renriren.StatusBarModel.ProgressPanel sbpDeviceProgress;
		private System.Windows.Forms.MenuItem miConfiguration;
		private System.Windows.Forms.MenuItem miRunInternal;
		private System.Windows.Forms.MenuItem miStopInternal;
		private System.Windows.Forms.Panel pnlTextEdit;
		private ucTextElementEdit ucTextElementEdit1;
		private System.Windows.Forms.Panel pnlStillEdit;
		private System.Windows.Forms.Button btnAnimatedGIF;
		private System.Windows.Forms.Button btnMovie;
		private ucStillImageDE ucStillImageDE1;
		private System.Windows.Forms.Panel pnlMovieEdit;
		private System.Windows.Forms.Panel pnlGIFEdit;
		private ucMovieDE ucMovieDE1;
		private ucAnimatedImage ucAnimatedImage1;
		private System.Windows.Forms.Timer UpdateMemoryStatusTimer;

		/// <summary>
		/// Set in Load from the configuration controller singleton and disposed when the form has
		/// closed.
		/// </summary>
		private renriren.Configuration.ConfigurationController Controller;
		private DataTable ImageTable = new DataTable("Image");
		/// <summary>
		/// Holds the element rows and their display elements; its currency manager is assigned in
		/// Load from the form's BindingContext.
		/// </summary>
		private ElementStorage elementStorage = new ElementStorage();
		private renriren.Command.FileCommands fileCommands = new renriren.Command.FileCommands();
		/// <summary>
		/// Null until Load runs, so every handler that touches the port depends on Load having
		/// completed.
		/// </summary>
		private DevicePort devicePort = null;
		/// <summary>
		/// Set from the command line in the constructor and passed to the port in Load before it is
		/// opened.
		/// </summary>
		private bool DisplayDiagform = false;
		private bool EnableSimulatedResponse = false;
		private Configuration config = null;
		/// <summary>
		/// Both stores are shown in the single owner-drawn progress panel; DisplayProgressBar
		/// chooses which one is loaded.
		/// </summary>
		private ProgressPanelStores DownloadStatus = new ProgressPanelStores();
		private ProgressPanelStores MemoryStatus = new ProgressPanelStores();
		/// <summary>
		/// Largest item count seen in the current transfer; greater than zero means a download is
		/// in progress and its progress is shown.
		/// </summary>
		private int TXCount = 0;
		/// <summary>
		/// Reused between full downloads; it is cleared at the start of each one.
		/// </summary>
		private IFrameBuffer Buff = new IFrameBuffer();

		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// runParameters is filled by Main before the form is built, so this is null only when
			// the form is created some other way.
			if(runParameters!=null)
			{
				foreach(string str in runParameters)
				{
					// Only exact KEY=VALUE pairs count: "DIAG=RESP" sets both flags, "DIAG=ON"
					// sets only the diagnostic one, and "DIAG" or "DIAG=A=B" split to a length
					// other than 2 and are ignored. Matching is case-sensitive.
					string [] keyValue = str.Split('=');
					if (keyValue.Length == 2)
					{
						if (keyValue[0].Equals("DIAG"))
						{
							try
							{
								DisplayDiagform = true;
								if (keyValue[1].Equals("RESP"))
									EnableSimulatedResponse = true;
							}
							catch{}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // The timer was created inside components, so it is disposed here with the other
            // designer components.
            if (disposing && components != null)
            {
                components.Dispose();
            }
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.statusBar = new renriren.StatusBarModel.ProgressStatusBar();
            this.sbpDeviceStatus = new System.Windows.Forms.StatusBarPanel();
            this.sbpDeviceError = new System.Windows.Forms.StatusBarPanel();
            this.sbpDeviceProgress = new renriren.StatusBarModel.ProgressPanel();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miFile = new System.Windows.Forms.MenuItem();
            this.miNew = new System.Windows.Forms.MenuItem();
            this.miOpen = new System.Windows.Forms.MenuItem();
            this.miReopen = new System.Windows.Forms.MenuItem();
            this.miSave = new System.Windows.Forms.MenuItem();
            this.miSaveAs = new System.Windows.Forms.MenuItem();
            this.miClose = new System.Windows.Forms.MenuItem();
            this.miDisplay = new System.Windows.Forms.MenuItem();
            this.miDownloadAll = new System.Windows.Forms.MenuItem();
            this.miDownloadSelected = new System.Windows.Forms.MenuItem();
            this.miRunInternal = new System.Windows.Forms.MenuItem();
            this.miStopInternal = new System.Windows.Forms.MenuItem();
            this.miConfiguration = new System.Windows.Forms.MenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.panel2 = new System.Windows.Forms.Panel();
            this.btnMovie = new System.Windows.Forms.Button();
            this.btnAnimatedGIF = new System.Windows.Forms.Button();
            this.btnAddImage = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnAddText = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.pnlImageTextPanel = new System.Windows.Forms.Panel();
            this.pnlGIFEdit = new System.Windows.Forms.Panel();
            this.ucAnimatedImage1 = new ucAnimatedImage();
            this.pnlMovieEdit = new System.Windows.Forms.Panel();
            this.ucMovieDE1 = new ucMovieDE();
            this.pnlStillEdit = new System.Windows.Forms.Panel();
            this.ucStillImageDE1 = new ucStillImageDE();
            this.pnlTextEdit = new System.Windows.Forms.Panel();
            this.ucTextElementEdit1 = new ucTextElementEdit();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.UpdateMemoryStatusTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceError)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceProgress)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).BeginInit();
            this.panel2.SuspendLayout();
            this.pnlImageTextPanel.SuspendLayout();
            this.pnlGIFEdit.SuspendLayout();
            this.pnlMovieEdit.SuspendLayout();
            this.pnlStillEdit.SuspendLayout();
            this.pnlTextEdit.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBottom.Location = new System.Drawing.Point(0, 0);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(866, 548);
            this.pnlBottom.TabIndex = 0;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 526);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sbpDeviceStatus,
            this.sbpDeviceError,
            this.sbpDeviceProgress});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(866, 22);
            this.statusBar.SizingGrip = false;
            this.statusBar.TabIndex = 1;
            this.statusBar.Text = "statusBar1";
            // 
            // sbpDeviceStatus
            // 
            this.sbpDeviceStatus.Text = "Device Status";
            this.sbpDeviceStatus.Width = 200;
            // 
            // sbpDeviceError
            // 
            this.sbpDeviceError.Text = " ";
            this.sbpDeviceError.Width = 300;
            // 
            // sbpDeviceProgress
            // 
            this.sbpDeviceProgress.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
            this.sbpDeviceProgress.Width = 250;
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miFile,
            this.miDisplay,
            this.miConfiguration});
            // 
            // miFile
            // 
            this.miFile.Index = 0;
            this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miNew,
            this.miOpen,
            this.miReopen,
            this.miSave,
            this.miSaveAs,
            this.miClose});
            this.miFile.Text = "File";
            // 
            // miNew
            // 
            this.miNew.Index = 0;
            this.miNew.Text = "New";
            // 
            // miOpen
            // 
            this.miOpen.Index = 1;
            this.miOpen.Text = "Open";
            // 
            // miReopen
            // 
            this.miReopen.Index = 2;
            this.miReopen.Text = "Reopen";
            // 
            // miSave
            // 
            this.miSave.Index = 3;
            this.miSave.Text = "Save";
            // 
            // miSaveAs
            // 
            this.miSaveAs.Index = 4;
            this.miSaveAs.Text = "SaveAs";
            // 
            // miClose
            // 
            this.miClose.Index = 5;
            this.miClose.Text = "Close";
            // 
            // miDisplay
            // 
            this.miDisplay.Index = 1;
            this.miDisplay.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miDownloadAll,
            this.miDownloadSelected,
            this.miRunInternal,
            this.miStopInternal});
            this.miDisplay.Text = "Display";
            // 
            // miDownloadAll
            // 
            this.miDownloadAll.Index = 0;
            this.miDownloadAll.Text = "Download All";
            this.miDownloadAll.Click += new System.EventHandler(this.miDownloadAll_Click);
            // 
            // miDownloadSelected
            // 
            this.miDownloadSelected.Index = 1;
            this.miDownloadSelected.Text = "Download Selected";
            this.miDownloadSelected.Click += new System.EventHandler(this.miDownloadSelected_Click);
            // 
            // miRunInternal
            // 
            this.miRunInternal.Index = 2;
            this.miRunInternal.Text = "Run Internal";
            this.miRunInternal.Click += new System.EventHandler(this.miRunInternal_Click);
            // 
            // miStopInternal
            // 
            this.miStopInternal.Index = 3;
            this.miStopInternal.Text = "Stop Internal";
            this.miStopInternal.Click += new System.EventHandler(this.miStopInternal_Click);
            // 
            // miConfiguration
            // 
            this.miConfiguration.Index = 2;
            this.miConfiguration.Text = "Configuration";
            this.miConfiguration.Click += new System.EventHandler(this.miConfiguration_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.dataGrid1);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(312, 526);
            this.panel1.TabIndex = 0;
            // 
            // dataGrid1
            // 
            this.dataGrid1.DataMember = "";
            this.dataGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGrid1.Location = new System.Drawing.Point(0, 0);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.Size = new System.Drawing.Size(312, 462);
            this.dataGrid1.TabIndex = 1;
            this.dataGrid1.Click += new System.EventHandler(this.dataGrid1_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.btnMovie);
            this.panel2.Controls.Add(this.btnAnimatedGIF);
            this.panel2.Controls.Add(this.btnAddImage);
            this.panel2.Controls.Add(this.btnDelete);
            this.panel2.Controls.Add(this.btnAddText);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 462);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(312, 64);
            this.panel2.TabIndex = 0;
            // 
            // btnMovie
            // 
            this.btnMovie.Location = new System.Drawing.Point(112, 40);
            this.btnMovie.Name = "btnMovie";
            this.btnMovie.Size = new System.Drawing.Size(80, 23);
            this.btnMovie.TabIndex = 4;
            this.btnMovie.Text = "Add Movie";
            this.btnMovie.Click += new System.EventHandler(this.btnMovie_Click);
            // 
            // btnAnimatedGIF
            // 
            this.btnAnimatedGIF.Location = new System.Drawing.Point(112, 8);
            this.btnAnimatedGIF.Name = "btnAnimatedGIF";
            this.btnAnimatedGIF.Size = new System.Drawing.Size(80, 23);
            this.btnAnimatedGIF.TabIndex = 3;
            this.btnAnimatedGIF.Text = "Add Animated";
            this.btnAnimatedGIF.Click += new System.EventHandler(this.btnAnimatedGIF_Click);
            // 
            // btnAddImage
            // 
            this.btnAddImage.Location = new System.Drawing.Point(16, 40);
            this.btnAddImage.Name = "btnAddImage";
            this.btnAddImage.TabIndex = 2;
            this.btnAddImage.Text = "Add Image";
            this.btnAddImage.Click += new System.EventHandler(this.btnAddImage_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(216, 24);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.TabIndex = 1;
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnAddText
            // 
            this.btnAddText.Location = new System.Drawing.Point(16, 8);
            this.btnAddText.Name = "btnAddText";
            this.btnAddText.TabIndex = 0;
            this.btnAddText.Text = "Add Text";
            this.btnAddText.Click += new System.EventHandler(this.btnAddText_Click);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(312, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 526);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // pnlImageTextPanel
            // 
            this.pnlImageTextPanel.Controls.Add(this.pnlGIFEdit);
            this.pnlImageTextPanel.Controls.Add(this.pnlMovieEdit);
            this.pnlImageTextPanel.Controls.Add(this.pnlStillEdit);
            this.pnlImageTextPanel.Controls.Add(this.pnlTextEdit);
            this.pnlImageTextPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlImageTextPanel.Location = new System.Drawing.Point(315, 0);
            this.pnlImageTextPanel.Name = "pnlImageTextPanel";
            this.pnlImageTextPanel.Size = new System.Drawing.Size(551, 526);
            this.pnlImageTextPanel.TabIndex = 2;
            // 
            // pnlGIFEdit
            // 
            this.pnlGIFEdit.Controls.Add(this.ucAnimatedImage1);
            this.pnlGIFEdit.Location = new System.Drawing.Point(200, 160);
            this.pnlGIFEdit.Name = "pnlGIFEdit";
            this.pnlGIFEdit.Size = new System.Drawing.Size(176, 136);
            this.pnlGIFEdit.TabIndex = 3;
            this.pnlGIFEdit.Visible = false;
            // 
            // ucAnimatedImage1
            // 
            this.ucAnimatedImage1.Location = new System.Drawing.Point(16, 24);
            this.ucAnimatedImage1.Name = "ucAnimatedImage1";
            this.ucAnimatedImage1.Size = new System.Drawing.Size(136, 88);
            this.ucAnimatedImage1.TabIndex = 0;
            // 
            // pnlMovieEdit
            // 
            this.pnlMovieEdit.Controls.Add(this.ucMovieDE1);
            this.pnlMovieEdit.Location = new System.Drawing.Point(16, 160);
            this.pnlMovieEdit.Name = "pnlMovieEdit";
            this.pnlMovieEdit.Size = new System.Drawing.Size(168, 136);
            this.pnlMovieEdit.TabIndex = 2;
            // 
            // ucMovieDE1
            // 
            this.ucMovieDE1.Location = new System.Drawing.Point(24, 24);
            this.ucMovieDE1.Name = "ucMovieDE1";
            this.ucMovieDE1.Size = new System.Drawing.Size(104, 72);
            this.ucMovieDE1.TabIndex = 0;
            // 
            // pnlStillEdit
            // 
            this.pnlStillEdit.Controls.Add(this.ucStillImageDE1);
            this.pnlStillEdit.Location = new System.Drawing.Point(200, 16);
            this.pnlStillEdit.Name = "pnlStillEdit";
            this.pnlStillEdit.Size = new System.Drawing.Size(176, 128);
            this.pnlStillEdit.TabIndex = 1;
            // 
            // ucStillImageDE1
            // 
            this.ucStillImageDE1.Location = new System.Drawing.Point(40, 24);
            this.ucStillImageDE1.Name = "ucStillImageDE1";
            this.ucStillImageDE1.Size = new System.Drawing.Size(104, 88);
            this.ucStillImageDE1.TabIndex = 0;
            // 
            // pnlTextEdit
            // 
            this.pnlTextEdit.Controls.Add(this.ucTextElementEdit1);
            this.pnlTextEdit.Location = new System.Drawing.Point(8, 16);
            this.pnlTextEdit.Name = "pnlTextEdit";
            this.pnlTextEdit.Size = new System.Drawing.Size(176, 128);
            this.pnlTextEdit.TabIndex = 0;
            // 
            // ucTextElementEdit1
            // 
            this.ucTextElementEdit1.Location = new System.Drawing.Point(24, 24);
            this.ucTextElementEdit1.Name = "ucTextElementEdit1";
            this.ucTextElementEdit1.Size = new System.Drawing.Size(120, 80);
            this.ucTextElementEdit1.TabIndex = 0;
            // 
            // UpdateMemoryStatusTimer
            // 
            this.UpdateMemoryStatusTimer.Enabled = true;
            this.UpdateMemoryStatusTimer.Interval = 5000;
            this.UpdateMemoryStatusTimer.Tick += new System.EventHandler(this.UpdateMemoryStatusTimer_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(866, 548);
            this.Controls.Add(this.pnlImageTextPanel);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.pnlBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Closed += new System.EventHandler(this.frmMain_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceError)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sbpDeviceProgress)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGrid1)).EndInit();
            this.panel2.ResumeLayout(false);
            this.pnlImageTextPanel.ResumeLayout(false);
            this.pnlGIFEdit.ResumeLayout(false);
            this.pnlMovieEdit.ResumeLayout(false);
            this.pnlStillEdit.ResumeLayout(false);
            this.pnlTextEdit.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        /// <summary>
        /// Bridge between Main's arguments and the instance constructor, which takes no parameters.
        /// </summary>
        static string[] runParameters = null;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
        static void Main(string[] arg)
        {
            runParameters = arg;
            Application.Run(new frmMain());
        }

		/// <summary>
		/// The order matters. The logger comes first so later failures are recorded. The port
		/// config is attached before the controller registers and loads the configuration. The grid
		/// is bound before the currency manager is read. Event handlers and flags are set before
		/// the port is opened.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
            ApplicationLogger.PersistanceLogger = new FileLogger();
            ApplicationLogger.DisplayError = true;

			config = Configuration.Instance;

			devicePort = new DevicePort(this);

			// Create and Register Portconfig
			SerialPorts.CustomPortConfig portconfig = new SerialPorts.CustomPortConfig("Link",devicePort);
			// The port object is wrapped in a config under the name "Link", and the port is later
			// opened with whatever config.PortConfig holds after loading.
			config.PortConfig = portconfig;

			Controller = ConfigurationController.Instance;
			Controller.RegisterConfiguration(this.config);
			Controller.Load();

			RefreshScreenConfigs();

			dataGrid1.ReadOnly = true;      

			// Define the download status panel
			DownloadStatus.Text = "Downloading";
			// Maximum 1 and Value 0 give an empty bar until DisplayProgress sets real figures.
			DownloadStatus.Minimum = 0;
			DownloadStatus.Maximum = 1;
			DownloadStatus.Value = 0;
			DownloadStatus.BarWidth = 120;
			sbpDeviceProgress.LoadProgressPanelStores(DownloadStatus);
			sbpDeviceProgress.SaveProgressPanelStores(MemoryStatus);

			// Define the memory Status panel
			MemoryStatus.Text = "MemoryUsage";
			this.statusBar.Invalidate();
			// The currency manager must exist before Position_Changed is hooked and before the
			// call below reads the current element.
			this.elementStorage.currencyManager = (CurrencyManager)this.BindingContext[this.elementStorage.dataView];
			this.elementStorage.currencyManager.PositionChanged += new System.EventHandler(Position_Changed);

			// Shows the current element once at start-up, since binding produces no position
			// change event here.
			Position_Changed(null,null);

			this.fileCommands.Open.AddControl(this.miOpen);
			this.fileCommands.Close.AddControl(this.miClose);
			this.fileCommands.New.AddControl(this.miNew);
			this.fileCommands.Save.AddControl(this.miSave);
			this.fileCommands.SaveAs.AddControl(this.miSaveAs);
			this.fileCommands.ReOpenAddMenu(this.miReopen);
			this.fileCommands.Update();
			this.fileCommands.Filter = "cfg files (*.cfg)|*.cfg|All files (*.*)|*.*";
			this.fileCommands.FilterIndex = 1;
			this.fileCommands.OnOpen += new renriren.Command.HandleWithFileCommand(CommandOpen_Click);
			this.fileCommands.OnSave += new renriren.Command.HandleWithFileCommand(CommandSave_Click);
			this.fileCommands.OnClose += new renriren.Command.HandleWithoutFileCommand(CommandClose_Click);
			this.fileCommands.OnNew += new renriren.Command.HandleWithoutFileCommand(CommandNew_Click);

            devicePort.OnLineStatus += new StringFunctionHandler(DisplayDeviceStatus);
            devicePort.OnPortProgress += new ProcessFunctionHandler(DisplayProgress);
            devicePort.ShowDiagnosticForm = DisplayDiagform;
            devicePort.EnableSimulationResponse = this.EnableSimulatedResponse;

            devicePort.Open(config.PortConfig);

			// Through the overriding Text property this becomes "Display Manager []".
			Text = "";
 			InitialiseEditPanel(pnlStillEdit);
			InitialiseEditPanel(pnlTextEdit);
			InitialiseEditPanel(pnlGIFEdit);
			InitialiseEditPanel(pnlMovieEdit);

			// The add and delete buttons stay disabled until a file is opened or a new one is
			// started.
			UpdateFormStatus(false);
		}

		/// <summary>
		/// Expects the panel's first child to be its editor control, which is docked to fill the
		/// panel.
		/// </summary>
		private void InitialiseEditPanel(Panel panel)
		{
			panel.Dock = System.Windows.Forms.DockStyle.Fill;
			panel.Visible = false;
			panel.Controls[0].Dock = System.Windows.Forms.DockStyle.Fill;
		}

        #region Update Controlls

        private void DisplayError(string errorStr)
		{
			sbpDeviceError.Text = errorStr;
		}

		/// <summary>
		/// A warning appears once usage is within one maximum element size of the limit. For
		/// example, with a 1,000,000-byte memory and 100,000-byte elements, 950,000 warns,
		/// 1,050,000 reports an error and 800,000 writes nothing. The error panel is not cleared
		/// here, so earlier text stays.
		/// </summary>
		private void UpdateMemoryUsage()
		{
			int MemoryUsage = elementStorage.MemorySize();

			if ( MemoryUsage > (config.MemorySizeInBytes - DisplayElement.MaxDisplayElementSize) )
			{
				if ( MemoryUsage > config.MemorySizeInBytes )
					DisplayError("Error - Exceeded maximum memory usage");
				else
					DisplayError("Warning - Close to maximum memory usage");
			}

			MemoryStatus.Maximum = config.MemorySizeInBytes;
			MemoryStatus.Value = MemoryUsage;
			MemoryStatus.Text = string.Format("Memory Usage ({0}Mb)", this.config.MemorySizeInMegs);
			DisplayProgressBar();
		}
		
		/// <summary>
		/// count is compared with the largest count seen so far. Tracing 10, 7, 0 from TXCount 0:
		/// the first call sets Value 0, Maximum 10 and TXCount 10. The second sets Value 10-7=3.
		/// The third sets Value 10, then Maximum 0 and TXCount 0, which returns the panel to memory
		/// usage. Value is computed before Maximum changes.
		/// </summary>
		private void DisplayProgress(string currentItem, int count)
		{
			DownloadStatus.Value = Math.Max(TXCount, count) - count;
			if ( (count == 0) || (count > TXCount) )
			{
				DownloadStatus.Maximum =count;
				TXCount = count;
			}
			DownloadStatus.Text = "DownLoading - " + currentItem;
			DisplayProgressBar();
		}

		/// <summary>
		/// A positive TXCount loads the download figures into the panel; otherwise the memory
		/// figures are loaded. The status bar is then repainted.
		/// </summary>
		private void DisplayProgressBar()
		{
 			// Display the Relevvant status panel
			if ( TXCount > 0 )
				sbpDeviceProgress.LoadProgressPanelStores(DownloadStatus);
			else
				sbpDeviceProgress.LoadProgressPanelStores(MemoryStatus);
			this.statusBar.Invalidate();
		}
		
		private void DisplayDeviceStatus(string status)
		{
			sbpDeviceStatus.Text = status;
		}
        #endregion

        /// <summary>
        /// Works through the static Instance of the still image editor, not the ucStillImageDE1
        /// field.
        /// </summary>
        private void ClearElementDisplay()
		{
			ucStillImageDE.Instance.ClearLastDisplay();
		}

		private void Position_Changed (object sender, System.EventArgs e)
		{
			DisplayCurrentElement();
		}

		/// <summary>
		/// Nothing happens when the storage has no current element, for example when the list is
		/// empty.
		/// </summary>
		private void DisplayCurrentElement()
		{
			DisplayElement displayElement = this.elementStorage.CurrentDisplayElement();

			if (displayElement != null)
				displayElement.EditDisplay();
		}

		/// <summary>
		/// Called with false when no file is open or a load failed, and with true after New or a
		/// successful open.
		/// </summary>
		private void UpdateFormStatus(bool isopen)
		{
			btnAddImage.Enabled = isopen;
			btnAddText.Enabled = isopen;
			btnDelete.Enabled = isopen;
			btnMovie.Enabled = isopen;
			btnAnimatedGIF.Enabled = isopen;
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			ClearElementDisplay();
			// Mono's DataGrid keeps its current cell past its rows when the last row goes while
			// bound, so the grid is detached while the element is deleted.
			dataGrid1.DataSource = null;
			elementStorage.DeleteRow();
			RefreshScreenConfigs();
			// Position is -1 when the last row was deleted, and then no grid row is selected.
			if (this.elementStorage.currencyManager.Position != -1)
				dataGrid1.CurrentRowIndex = this.elementStorage.currencyManager.Position;
			DisplayCurrentElement();
		}

		/// <summary>
		/// The position-changed handler is removed so that adding and rebinding do not redisplay
		/// elements midway. The new element is displayed once explicitly, and the handler is hooked
		/// again at the end. The removal works because delegates with the same target and method
		/// compare equal.
		/// </summary>
		private void CreateDisplayElement(string ElementType)
		{
			if (!fileCommands.IsOpen) return;

			this.elementStorage.currencyManager.PositionChanged -= new System.EventHandler(this.Position_Changed);
			try
			{			
				// Mono's DataGrid locks its current cell when its list goes from empty to one row
				// while bound, so the grid is detached while the element is added.
				dataGrid1.DataSource = null;
				elementStorage.CreateNewDisplayElement(ElementType);
				DisplayCurrentElement();
			}
			catch (Exception ex)
			{
                ApplicationLogger.ErrorShow(this, "", ex.Message);
			}
			// This runs after the try block, so the grid is rebound and the handler re-hooked even
			// when creation threw.
			RefreshScreenConfigs();
			// The grid bound again marks its first row; it is moved to the new element.
			dataGrid1.CurrentRowIndex = this.elementStorage.currencyManager.Position;
			this.elementStorage.currencyManager.PositionChanged += new System.EventHandler(this.Position_Changed);
		}

		#region FileSystemSupport
		/// <summary>
		/// Setting accept to false tells the file commands that the save failed. The title changes
		/// only on success.
		/// </summary>
		private void CommandSave_Click(renriren.Command.FileCommands sender, string filename, ref bool accept)
		{
			try
			{
				elementStorage.SaveXMLFile(filename);
				this.Text = filename;
			}
			catch (Exception ex)
			{
                ApplicationLogger.ErrorShow(this, filename, ex.Message);
				accept = false;
			}
		}

		/// <summary>
		/// Hides Form.Text so that every title is wrapped, for example "Display Manager [a.cfg]".
		/// The getter returns the wrapped string, and code holding a plain Form reference bypasses
		/// the wrapper.
		/// </summary>
		public new string Text
		{
			get { return base.Text; }
			set { base.Text = string.Format("Display Manager [{0}]", value); }
		}

		private void CommandOpen_Click(renriren.Command.FileCommands sender, string filename, ref bool accept)
		{
			try
			{
				// The title is blanked first so a failed load leaves "Display Manager []" rather
				// than the previous file name.
				this.Text = "";
				this.elementStorage.currencyManager.PositionChanged -= new System.EventHandler(this.Position_Changed);
				// Mono's DataGrid locks its current cell when its list goes from empty to one row
				// while bound, so the grid is detached while the file is loaded.
				dataGrid1.DataSource = null;
				elementStorage.LoadXMLFile(filename);
				this.Text = filename;
			}
			catch (Exception ex)
			{
                ApplicationLogger.ErrorShow(this, filename, ex.Message);
				UpdateFormStatus(false);
				accept = false;
			}
			RefreshScreenConfigs();
			// These run even after a failed load; the edit buttons stay disabled then.
			DisplayCurrentElement();
			UpdateFormStatus(accept);
			this.elementStorage.currencyManager.PositionChanged += new System.EventHandler(this.Position_Changed);
        }

		private void CommandClose_Click(renriren.Command.FileCommands sender, ref bool accept)
		{
			// The question is asked only when the storage reports changes; Cancel sets accept to
			// false so the file stays open.
			if (this.elementStorage.IsChanges() &&
				MessageBox.Show("Do you really want to close","Configuration Has been modified",
					MessageBoxButtons.OKCancel,MessageBoxIcon.Information)==DialogResult.Cancel)
			{
					accept = false;
			}
			else
			{
				ClearElementDisplay();
				elementStorage.Clear();
				UpdateFormStatus(false);
				Text = "";
			}
		}	
		
		/// <summary>
		/// A new file only re-enables the edit buttons; the element list is not cleared here.
		/// </summary>
		private void CommandNew_Click(renriren.Command.FileCommands sender, ref bool accept)
		{
			UpdateFormStatus(true);
		}

		#endregion

		/// <summary>
		/// Runs only after Closing did not cancel; it stops the element display, then closes the
		/// port and disposes the controller.
		/// </summary>
		private void frmMain_Closed(object sender, System.EventArgs e)
		{
			ClearElementDisplay();
			devicePort.Close();
			Controller.Dispose();
		}

        #region Handle Download of frames
        /// <summary>
        /// The pages are built from every element in Sequence order and must fit the device; then:
        /// stop the device's built-in program, bulk erase, send each page, start it again.
        /// </summary>
        private void miDownloadAll_Click(object sender, EventArgs e)
        {
            if (!fileCommands.IsOpen || !this.devicePort.IsReadyToDownload)
            {
                // File is not open or device is not ready to download.
                ApplicationLogger.ErrorShow(this, "", "Unable to execute- port not ready or file not open");
                return;
            }

            ClearElementDisplay();
            // Busy is cleared in the finally block, which also runs after the early return when
            // the pages do not fit.
            devicePort.Busy = true;

            try
            {
                UpdateMemoryStatusTimer.Enabled = false;
                IFrameCommand iFrameItem;

                // Get the element data views (sorted by sequence)
                DataView dataView = new DataView(elementStorage.dataTable);
                // A separate view sorted on the Sequence column, so the buffer order does not
                // depend on how the grid is sorted.
                dataView.Sort = "Sequence";

                Buff.ClearBuffer();

                foreach (DataRowView drv in dataView)
                {
                    DisplayElement displayElement = elementStorage.FindElementFromRow(drv.Row);
                    if (displayElement != null)
                    {
                        // Each element's dynamic stores are loaded only while it is written to the
                        // buffer and released right after.
                        displayElement.LoadDynamicStores(false);
                        Buff.LoadDisplayElement(displayElement);
                        displayElement.UnLoadDynamicStores();
                    }
                }
                Buff.CompleteBuffer();

                // The check comes before the device is stopped and erased, so a set that is too
                // large leaves the device as it was.
                if (!Buff.DoesPagesFitInDeviceMem(config.MemorySizeInMegs))
                {
                    ApplicationLogger.ErrorShow(this, "", "To many Images to download for Device");
                    return;
                }

                // Download all as binary
                iFrameItem = new RunExternalCodeItem();
                devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));

                iFrameItem = new BulkEraseCodeItem();
                devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));

                // Pages are sent by index from 0 to PageCount-1, between the erase and the restart
                // command.
                for (int j = 0; j < Buff.PageCount; j++)
                {
                    iFrameItem = Buff[j];
                    devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));
                }

                iFrameItem = new RunInternalCodeItem();
                devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));
            }
            finally
            {
                devicePort.Busy = false;
                UpdateMemoryStatusTimer.Enabled = true;
                DisplayCurrentElement();
            }
        }

		/// <summary>
		/// Download Inline
		/// </summary>
		private void miDownloadSelected_Click(object sender, EventArgs e)
		{
			// Sends only the current element. The device is stopped and cleared, and no
			// run-internal command follows. If no element is current, the device is left cleared.
			if (!fileCommands.IsOpen || !this.devicePort.IsReadyToDownload)
			{
                // File is not open or device is not ready to download.
                ApplicationLogger.ErrorShow(this, "", "Unable to execute- port not ready or file not open");
				return; 
			}
     
			devicePort.Busy = true;

			try
			{
				UpdateMemoryStatusTimer.Enabled = false;
				IFrameCommand iFrameItem;

                iFrameItem = new RunExternalCodeItem();
				devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));
                iFrameItem = new ClearCodeItem();
                devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));
        
                DisplayElement displayElement = elementStorage.CurrentDisplayElement();
				if(displayElement != null)
				{
					iFrameItem = displayElement.GetIFrameGraphicCommand();
                    devicePort.TransmitCmd(new IFrameTXItem(iFrameItem));
                }
			}
			finally
			{
				devicePort.Busy = false;
				UpdateMemoryStatusTimer.Enabled = true;
			}
        }
        #endregion

        /// <summary>
        /// Same change check as Close; setting Cancel keeps the form open, and Closed is then not
        /// raised.
        /// </summary>
        private void frmMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.elementStorage.IsChanges() &&
				MessageBox.Show("Do you really want to exit","Configuration Has been modified",
					MessageBoxButtons.OKCancel,MessageBoxIcon.Information)==DialogResult.Cancel)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Redisplays the element on every click, even when the row did not change and no position
		/// event fires.
		/// </summary>
		private void dataGrid1_Click(object sender, System.EventArgs e)
		{
			Position_Changed(null,null);
		}

		/// <summary>
		/// Reassigns the grid's data source, which delete, add and open null beforehand.
		/// </summary>
		private void RefreshScreenConfigs()
		{
			this.elementStorage.BindToGrid(this.dataGrid1,this.config);
		}

		/// <summary>
		/// The grid is rebound after the dialog so changed configuration values reach it.
		/// </summary>
		private void miConfiguration_Click(object sender, System.EventArgs e)
		{
			frmConfiguration.ShowConfiguration(config);
			RefreshScreenConfigs();
		}

		private void miRunInternal_Click(object sender, System.EventArgs e)
		{
			SendIFrameCommand(new RunInternalCodeItem());
		}

		/// <summary>
		/// Stopping the built-in program is done by sending the run-external command, as the
		/// download handlers also do first.
		/// </summary>
		private void miStopInternal_Click(object sender, System.EventArgs e)
		{
			SendIFrameCommand( new RunExternalCodeItem());
		}

		/// <summary>
		/// Only the port's readiness is checked here; unlike the downloads, no open file is
		/// required.
		/// </summary>
		private void SendIFrameCommand(IFrameCommand cmd)
		{
			if (this.devicePort.IsReadyToDownload)
			{
				devicePort.SendIFrameCommand( cmd);
			}
			else
			{
                ApplicationLogger.ErrorShow(this, "", "Unable to execute- port not ready or file not open");
			}
		}

		private void btnAddText_Click(object sender, System.EventArgs e)
		{
			CreateDisplayElement(DisplayElementText.ElementType);
		}

		private void btnAddImage_Click(object sender, System.EventArgs e)
		{
			CreateDisplayElement(DisplayElementStillImage.ElementType);
		}

		private void btnAnimatedGIF_Click(object sender, System.EventArgs e)
		{
			CreateDisplayElement(DisplayElementAnimatedGIF.ElementType);
		}

		/// <summary>
		/// Fires every 5000 ms and is switched off during downloads so memory figures do not
		/// replace the progress display.
		/// </summary>
		private void UpdateMemoryStatusTimer_Tick(object sender, System.EventArgs e)
		{
			UpdateMemoryUsage();
		}

		private void btnMovie_Click(object sender, System.EventArgs e)
		{
			CreateDisplayElement(DisplayElementMovie.ElementType);
		}
	}
}
