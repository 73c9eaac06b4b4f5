/*
 * Edits the shared Configuration in a modal dialog. ShowConfiguration copies the current settings
 * into the controls through RefreshScreen and shows the form. Save copies them back in
 * UpdateConfiguration, reopens an open port when the port control reports user edits, and saves
 * everything through ConfigurationController, while Cancel just closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using renriren.Common;
using renriren.Configuration;
using SerialPorts;
using AMS.Profile;

namespace GraphicDisplay
{
	/// <summary> Summary description for frmConfiguration. </summary>
	public class frmConfiguration : System.Windows.Forms.Form
	{
		protected Configuration config;
		protected DevicePort deviceport;

		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lbDeviceMemory;
		private System.Windows.Forms.CheckBox cbAdvancedEditing;
		private System.Windows.Forms.NumericUpDown nupDeviceMemory;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rbMapAddrInHex;
		private System.Windows.Forms.RadioButton rbMapAddrInDec;
		private System.Windows.Forms.Label Mapping;
		private System.Windows.Forms.Label lblDisplayResolution;
		private System.Windows.Forms.ComboBox cbDisplayResolution;
		private SerialPorts.ucPortConfig ucPortConfig;

		public frmConfiguration()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> Clean up any resources being used. </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> Required method for Designer support - do not modify
		/// the contents of this method with the code editor. </summary>
		private void InitializeComponent()
		{
			this.btnSave = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lbDeviceMemory = new System.Windows.Forms.Label();
			this.cbAdvancedEditing = new System.Windows.Forms.CheckBox();
			this.nupDeviceMemory = new System.Windows.Forms.NumericUpDown();
			this.panel1 = new System.Windows.Forms.Panel();
			this.Mapping = new System.Windows.Forms.Label();
			this.rbMapAddrInDec = new System.Windows.Forms.RadioButton();
			this.rbMapAddrInHex = new System.Windows.Forms.RadioButton();
			this.lblDisplayResolution = new System.Windows.Forms.Label();
			this.cbDisplayResolution = new System.Windows.Forms.ComboBox();
			this.ucPortConfig = new SerialPorts.ucPortConfig();
			((System.ComponentModel.ISupportInitialize)(this.nupDeviceMemory)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnSave
			// 
			this.btnSave.Location = new System.Drawing.Point(80, 264);
			this.btnSave.Name = "btnSave";
			this.btnSave.TabIndex = 2;
			this.btnSave.Text = "Save";
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(224, 264);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lbDeviceMemory
			// 
			this.lbDeviceMemory.Location = new System.Drawing.Point(16, 128);
			this.lbDeviceMemory.Name = "lbDeviceMemory";
			this.lbDeviceMemory.Size = new System.Drawing.Size(112, 23);
			this.lbDeviceMemory.TabIndex = 4;
			this.lbDeviceMemory.Text = "Device Memory (Mb)";
			this.lbDeviceMemory.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cbAdvancedEditing
			// 
			this.cbAdvancedEditing.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cbAdvancedEditing.Location = new System.Drawing.Point(16, 168);
			this.cbAdvancedEditing.Name = "cbAdvancedEditing";
			this.cbAdvancedEditing.Size = new System.Drawing.Size(160, 24);
			this.cbAdvancedEditing.TabIndex = 5;
			this.cbAdvancedEditing.Text = "Enable Advanced Editing";
			// 
			// nupDeviceMemory
			// 
			this.nupDeviceMemory.Location = new System.Drawing.Point(160, 128);
			this.nupDeviceMemory.Maximum = new System.Decimal(new int[] {
																			10,
																			0,
																			0,
																			0});
			this.nupDeviceMemory.Minimum = new System.Decimal(new int[] {
																		   1,
																		   0,
																		   0,
																		   0});
			this.nupDeviceMemory.Name = "nupDeviceMemory";
			this.nupDeviceMemory.Size = new System.Drawing.Size(40, 20);
			this.nupDeviceMemory.TabIndex = 6;
			this.nupDeviceMemory.Value = new System.Decimal(new int[] {
																		  1,
																		  0,
																		  0,
																		  0});
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.Mapping,
																				 this.rbMapAddrInDec,
																				 this.rbMapAddrInHex});
			this.panel1.Location = new System.Drawing.Point(264, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(128, 104);
			this.panel1.TabIndex = 7;
			// 
			// Mapping
			// 
			this.Mapping.Location = new System.Drawing.Point(16, 8);
			this.Mapping.Name = "Mapping";
			this.Mapping.Size = new System.Drawing.Size(104, 32);
			this.Mapping.TabIndex = 2;
			this.Mapping.Text = "Mapping Address Format";
			this.Mapping.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// rbMapAddrInDec
			// 
			this.rbMapAddrInDec.Location = new System.Drawing.Point(16, 64);
			this.rbMapAddrInDec.Name = "rbMapAddrInDec";
			this.rbMapAddrInDec.TabIndex = 1;
			this.rbMapAddrInDec.Text = "Decimal";
			// 
			// rbMapAddrInHex
			// 
			this.rbMapAddrInHex.Location = new System.Drawing.Point(16, 40);
			this.rbMapAddrInHex.Name = "rbMapAddrInHex";
			this.rbMapAddrInHex.Size = new System.Drawing.Size(88, 24);
			this.rbMapAddrInHex.TabIndex = 0;
			this.rbMapAddrInHex.Text = "Hexidecimal";
			// 
			// lblDisplayResolution
			// 
			this.lblDisplayResolution.Location = new System.Drawing.Point(16, 216);
			this.lblDisplayResolution.Name = "lblDisplayResolution";
			this.lblDisplayResolution.Size = new System.Drawing.Size(112, 23);
			this.lblDisplayResolution.TabIndex = 8;
			this.lblDisplayResolution.Text = "Display Resolution";
			this.lblDisplayResolution.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbDisplayResolution
			// 
			this.cbDisplayResolution.Location = new System.Drawing.Point(144, 216);
			this.cbDisplayResolution.Name = "cbDisplayResolution";
			this.cbDisplayResolution.Size = new System.Drawing.Size(128, 21);
			this.cbDisplayResolution.TabIndex = 9;
			this.cbDisplayResolution.Text = "comboBox1";
			// 
			// ucPortConfig
			// 
			this.ucPortConfig.Location = new System.Drawing.Point(16, 16);
			this.ucPortConfig.Name = "ucPortConfig";
			this.ucPortConfig.Size = new System.Drawing.Size(232, 88);
			this.ucPortConfig.TabIndex = 10;
			// 
			// frmConfiguration
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 310);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ucPortConfig,
																		  this.cbDisplayResolution,
																		  this.lblDisplayResolution,
																		  this.panel1,
																		  this.nupDeviceMemory,
																		  this.cbAdvancedEditing,
																		  this.lbDeviceMemory,
																		  this.btnCancel,
																		  this.btnSave});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "frmConfiguration";
			this.Text = "Configuration";
			((System.ComponentModel.ISupportInitialize)(this.nupDeviceMemory)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public static void ShowConfiguration(Configuration _config)
		{
			frmConfiguration frmC = new frmConfiguration();
			frmC.config = _config;

			try
			{
				// An exception while filling or showing the form is swallowed, and the form is
				// disposed either way.
				frmC.RefreshScreen();
				frmC.ShowDialog();
			}
			catch{}
			frmC.Dispose();
		}

		private void RefreshScreen()
		{
			ucPortConfig.ControlLoad("", config.PortConfig);
			cbAdvancedEditing.Checked = config.AdvancedEditing;
			// A stored size outside the control's 1 to 10 range throws here, and
			// ShowConfiguration's catch then skips showing the dialog.
			nupDeviceMemory.Value = config.MemorySizeInMegs;
			rbMapAddrInHex.Checked = config.DisplayMapAddrInHex;
			rbMapAddrInDec.Checked = !config.DisplayMapAddrInHex;
			try
			{
				// GetNames lists names in value order, so index i is the member with value i,
				// which the selection below and UpdateConfiguration rely on.
				cbDisplayResolution.DataSource = System.Enum.GetNames(typeof(Configuration.DisplayResolution));
			}
			catch{}
			try
			{
				cbDisplayResolution.SelectedIndex = (int)config.DisResolution;
			}
			catch{}
		}
		private void UpdateConfiguration()
		{
			//Update Configuration
            bool change = ucPortConfig.IsChanged(); //Use Dirty flag from user Control from manual input changes so ComboBox's don'y generate event upon load
			try
			{
				ucPortConfig.ControlSave(config.PortConfig);

				config.AdvancedEditing = cbAdvancedEditing.Checked;
				// Int16 is wide enough because the control keeps the value between 1 and 10.
				config.MemorySizeInMegs = Decimal.ToInt16(nupDeviceMemory.Value);
				config.DisplayMapAddrInHex = rbMapAddrInHex.Checked;
				config.DisResolution = (Configuration.DisplayResolution)cbDisplayResolution.SelectedIndex;
				
				if(change & config.PortConfig.Port.IsOpen())
				{
					// Closing and reopening makes the already running port pick up the settings
					// just saved into PortConfig.
					config.PortConfig.Port.Close();
					config.PortConfig.Port.Open(config.PortConfig);
				}
			}
			catch(Exception e)
			{
                ApplicationLogger.ErrorShow(this, "", "Failed to Save Configuration", e);
            }
			// Runs even after a failure above, saving whatever values had already been copied into
			// config.
			ConfigurationController.Instance.Save();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			UpdateConfiguration();
			Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

	}
}
