/*
 * Shows a serial port configuration in five combo boxes and tracks whether the user edited them.
 * ControlLoad must run first: it stores the port name and CustomPortConfig, fills each list,
 * selects the current values and clears the change flag. Selection handlers set that flag, and the
 * port handler also records the chosen port number. ControlSave parses the selections back into
 * enum values on the config it is given, and IsChanged reports edits since the last load or save.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;

namespace SerialPorts
{
	/// <summary>
	/// Summary description for ucPortConfig.
	/// </summary>
	public class ucPortConfig : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel pnlPortConfig;
		private System.Windows.Forms.Label lblConfig;
		private System.Windows.Forms.ComboBox cbPortNr;
		private System.Windows.Forms.ComboBox cbBaud;
		private System.Windows.Forms.ComboBox cbBits;
		private System.Windows.Forms.ComboBox cbParity;
		private System.Windows.Forms.Label lblPortNo;
		private System.Windows.Forms.Label lblBaud;
		private System.Windows.Forms.Label lblDataBits;
		private System.Windows.Forms.Label lblParity;
		private System.Windows.Forms.ComboBox cbStopBits;
		private System.Windows.Forms.Label lblStopBits;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		public ucPortConfig()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pnlPortConfig = new System.Windows.Forms.Panel();
			this.lblStopBits = new System.Windows.Forms.Label();
			this.cbStopBits = new System.Windows.Forms.ComboBox();
			this.lblParity = new System.Windows.Forms.Label();
			this.lblDataBits = new System.Windows.Forms.Label();
			this.lblBaud = new System.Windows.Forms.Label();
			this.lblPortNo = new System.Windows.Forms.Label();
			this.cbParity = new System.Windows.Forms.ComboBox();
			this.cbBits = new System.Windows.Forms.ComboBox();
			this.cbBaud = new System.Windows.Forms.ComboBox();
			this.cbPortNr = new System.Windows.Forms.ComboBox();
			this.lblConfig = new System.Windows.Forms.Label();
			this.pnlPortConfig.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlPortConfig
			// 
			this.pnlPortConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
			this.pnlPortConfig.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlPortConfig.Controls.Add(this.lblStopBits);
			this.pnlPortConfig.Controls.Add(this.cbStopBits);
			this.pnlPortConfig.Controls.Add(this.lblParity);
			this.pnlPortConfig.Controls.Add(this.lblDataBits);
			this.pnlPortConfig.Controls.Add(this.lblBaud);
			this.pnlPortConfig.Controls.Add(this.lblPortNo);
			this.pnlPortConfig.Controls.Add(this.cbParity);
			this.pnlPortConfig.Controls.Add(this.cbBits);
			this.pnlPortConfig.Controls.Add(this.cbBaud);
			this.pnlPortConfig.Controls.Add(this.cbPortNr);
			this.pnlPortConfig.Controls.Add(this.lblConfig);
			this.pnlPortConfig.Location = new System.Drawing.Point(0, 8);
			this.pnlPortConfig.Name = "pnlPortConfig";
			this.pnlPortConfig.Size = new System.Drawing.Size(224, 184);
			this.pnlPortConfig.TabIndex = 0;
			// 
			// lblStopBits
			// 
			this.lblStopBits.Location = new System.Drawing.Point(16, 144);
			this.lblStopBits.Name = "lblStopBits";
			this.lblStopBits.Size = new System.Drawing.Size(56, 23);
			this.lblStopBits.TabIndex = 10;
			this.lblStopBits.Text = "Stop Bits";
			this.lblStopBits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbStopBits
			// 
			this.cbStopBits.Location = new System.Drawing.Point(88, 144);
			this.cbStopBits.Name = "cbStopBits";
			this.cbStopBits.Size = new System.Drawing.Size(121, 21);
			this.cbStopBits.TabIndex = 9;
			this.cbStopBits.Text = "comboBox1";
			this.cbStopBits.SelectedIndexChanged += new System.EventHandler(this.Combo_Changed);
			// 
			// lblParity
			// 
			this.lblParity.Location = new System.Drawing.Point(24, 112);
			this.lblParity.Name = "lblParity";
			this.lblParity.Size = new System.Drawing.Size(48, 23);
			this.lblParity.TabIndex = 8;
			this.lblParity.Text = "Parity";
			this.lblParity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblDataBits
			// 
			this.lblDataBits.Location = new System.Drawing.Point(16, 88);
			this.lblDataBits.Name = "lblDataBits";
			this.lblDataBits.Size = new System.Drawing.Size(56, 16);
			this.lblDataBits.TabIndex = 7;
			this.lblDataBits.Text = "DataBits";
			this.lblDataBits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblBaud
			// 
			this.lblBaud.Location = new System.Drawing.Point(8, 48);
			this.lblBaud.Name = "lblBaud";
			this.lblBaud.Size = new System.Drawing.Size(64, 23);
			this.lblBaud.TabIndex = 6;
			this.lblBaud.Text = "Baud Rate";
			this.lblBaud.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblPortNo
			// 
			this.lblPortNo.Location = new System.Drawing.Point(16, 16);
			this.lblPortNo.Name = "lblPortNo";
			this.lblPortNo.Size = new System.Drawing.Size(56, 23);
			this.lblPortNo.TabIndex = 5;
			this.lblPortNo.Text = "Port No";
			this.lblPortNo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbParity
			// 
			this.cbParity.Location = new System.Drawing.Point(88, 112);
			this.cbParity.Name = "cbParity";
			this.cbParity.Size = new System.Drawing.Size(121, 21);
			this.cbParity.TabIndex = 4;
			this.cbParity.Text = "comboBox4";
			this.cbParity.SelectedIndexChanged += new System.EventHandler(this.Combo_Changed);
			// 
			// cbBits
			// 
			this.cbBits.Location = new System.Drawing.Point(88, 80);
			this.cbBits.Name = "cbBits";
			this.cbBits.Size = new System.Drawing.Size(121, 21);
			this.cbBits.TabIndex = 3;
			this.cbBits.Text = "comboBox3";
			this.cbBits.SelectedIndexChanged += new System.EventHandler(this.Combo_Changed);
			// 
			// cbBaud
			// 
			this.cbBaud.Location = new System.Drawing.Point(88, 48);
			this.cbBaud.Name = "cbBaud";
			this.cbBaud.Size = new System.Drawing.Size(121, 21);
			this.cbBaud.TabIndex = 2;
			this.cbBaud.Text = "comboBox2";
			this.cbBaud.SelectedIndexChanged += new System.EventHandler(this.Combo_Changed);
			// 
			// cbPortNr
			// 
			this.cbPortNr.Location = new System.Drawing.Point(88, 16);
			this.cbPortNr.Name = "cbPortNr";
			this.cbPortNr.Size = new System.Drawing.Size(121, 21);
			this.cbPortNr.TabIndex = 1;
			this.cbPortNr.Text = "comboBox1";
			this.cbPortNr.SelectedIndexChanged += new System.EventHandler(this.cbPortNr_SelectedIndexChanged);
			// 
			// lblConfig
			// 
			this.lblConfig.Location = new System.Drawing.Point(0, 0);
			this.lblConfig.Name = "lblConfig";
			this.lblConfig.Size = new System.Drawing.Size(184, 23);
			this.lblConfig.TabIndex = 0;
			this.lblConfig.Text = "Port Configuration";
			// 
			// ucPortConfig
			// 
			this.Controls.Add(this.pnlPortConfig);
			this.Name = "ucPortConfig";
			this.Size = new System.Drawing.Size(232, 192);
			this.pnlPortConfig.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// While true, selecting a port in code does not overwrite ComPortNr or mark the control
		/// changed.
		/// </summary>
		protected bool DisablePortChange = false;
		protected bool changed;
		protected string fPortName;
		/// <summary>
		/// Port number last picked in cbPortNr; ControlSave copies this value rather than reading
		/// the combo text.
		/// </summary>
		protected int ComPortNr;
		protected CustomPortConfig fConfig;

		private void Combo_Changed(object sender, System.EventArgs e)
		{
			changed = true;
		}

		private void cbPortNr_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (DisablePortChange == false)
			{
				//store value
				string item = (string)cbPortNr.SelectedItem;
				ComPortNr = CustomPortConfig.ConvertToPortNr(item );
				changed = true;
			}
		}

		/// <summary>
		/// Reselects the configured port with the guard raised, so it is not counted as an edit;
		/// relies on fConfig set by ControlLoad.
		/// </summary>
		private void cbPortNr_DropDown(object sender, System.EventArgs e)
		{
			DisablePortChange = true;
			cbPortNr.SelectedItem = fConfig.ComPort;
			DisablePortChange = false;
		}

		/// <summary>
		/// Fill our controls with data from a user defined port configuration
		/// </summary>
		/// <param name="config"> what to fill the controls with </param>
		public void ControlLoad(string portName, CustomPortConfig config)
		{
			fPortName = portName;
			fConfig = config;
			lblConfig.Text = String.Format("Port Configuration ({0})", fPortName);
			ComPortNr = config.ComPortNr;
			// Raised while the port list is filled and selected so those changes leave ComPortNr
			// and the flag alone.
			DisablePortChange = true;
			fConfig.Port.FillWithAvailablePorts(cbPortNr, ComPortNr);
			cbPortNr.SelectedItem = CustomPortConfig.MakePortName(ComPortNr);
			DisablePortChange = false;
			// Each list holds enum member names, so SelectedItem is matched here by ToString and
			// read back in ControlSave with Enum.Parse.
			cbBaud.DataSource = Enum.GetNames(typeof(LineSpeed));
			cbBaud.SelectedItem = fConfig.BaudRate.ToString();
			cbBits.DataSource = Enum.GetNames(typeof(ByteSize));
			cbBits.SelectedItem = fConfig.Bits.ToString();
			cbParity.DataSource = Enum.GetNames(typeof(Parity));
			cbParity.SelectedItem = fConfig.Parity.ToString();
			cbStopBits.DataSource = Enum.GetNames(typeof(StopBits));
			cbStopBits.SelectedItem = fConfig.StopBits.ToString();
			// Binding DataSource and setting SelectedItem fire Combo_Changed, so the flag is
			// cleared only after every list is filled.
			changed = false;
		}

		/// <summary>
		/// Save the values in our controls to the user defined port configuration
		/// </summary>
		/// <param name="config"> what to update </param>
		public void ControlSave(CustomPortConfig config)
		{
			// If a parse throws, fields assigned before it keep their new values and the later
			// ones are left unchanged.
			try
			{
				config.ComPortNr = ComPortNr;
				config.BaudRate = (LineSpeed) Enum.Parse(typeof(LineSpeed), (string)cbBaud.SelectedItem);
				config.Bits	  = (ByteSize)  Enum.Parse(typeof(ByteSize), (string)cbBits.SelectedItem);
				config.Parity	  = (Parity)  Enum.Parse(typeof(Parity), (string)cbParity.SelectedItem);
				config.StopBits   = (StopBits)Enum.Parse(typeof(StopBits), (string)cbStopBits.SelectedItem);
			}
			catch(Exception ex)
			{
				renriren.Common.ApplicationLogger.Warning(this,fPortName, "Failed to save data", ex);
			}
			// Cleared even after a logged failure, so IsChanged then reports false.
			changed = false;
		}

		public bool IsChanged() {return changed;}
	}
}
