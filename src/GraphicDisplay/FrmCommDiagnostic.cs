/*
 * Shows recent transmitted and received bytes and error messages as scrolling logs, and requests
 * simulated responses. Each new entry goes on the top line of its text box and the bottom line
 * drops off, so the line counts set on load fix how many entries stay visible. Transmit logging
 * turns itself off once its count passes MaxTransmitCnt, and toggling Enable Update or changing
 * the limit restarts the count. Responses reach subscribers through OnSimResponse, either
 * automatically when Auto Respond is checked or from the Respond button.
 */
using System;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using renriren.Common;
using renriren.Configuration;
using SerialPorts;
using AMS.Profile;

namespace GraphicDisplay
{
	/// <summary>
	/// Summary description for FrmCommDiagnostic.
	/// </summary>
	public class FrmCommDiagnostic : System.Windows.Forms.Form
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private const int MaxDataMsgs = 10;
		private const int MaxErrors   = 10;
		private System.Windows.Forms.TextBox tbInterface;
		private System.Windows.Forms.TextBox tbError;
		private System.Windows.Forms.Label lblErrors;
		private System.Windows.Forms.CheckBox cbEnableUpdate;
		private System.Windows.Forms.CheckBox cbGenError;
		private System.Windows.Forms.Button btSingleResponse;
		public System.Windows.Forms.CheckBox cbAutoRespond;
		private System.Windows.Forms.NumericUpDown nUPMaxRes;
		int MaxTransmitCnt = 1000;

		public event SimulateResponseHandler OnSimResponse;
		int TransCnt = 0;


		public FrmCommDiagnostic()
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tbInterface = new System.Windows.Forms.TextBox();
			this.tbError = new System.Windows.Forms.TextBox();
			this.lblErrors = new System.Windows.Forms.Label();
			this.cbEnableUpdate = new System.Windows.Forms.CheckBox();
			this.cbGenError = new System.Windows.Forms.CheckBox();
			this.btSingleResponse = new System.Windows.Forms.Button();
			this.cbAutoRespond = new System.Windows.Forms.CheckBox();
			this.nUPMaxRes = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.nUPMaxRes)).BeginInit();
			this.SuspendLayout();
			// 
			// tbInterface
			// 
			this.tbInterface.Location = new System.Drawing.Point(32, 24);
			this.tbInterface.MaxLength = 200;
			this.tbInterface.Multiline = true;
			this.tbInterface.Name = "tbInterface";
			this.tbInterface.ReadOnly = true;
			this.tbInterface.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.tbInterface.Size = new System.Drawing.Size(376, 208);
			this.tbInterface.TabIndex = 0;
			this.tbInterface.Text = "";
			this.tbInterface.TextChanged += new System.EventHandler(this.tbInterface_TextChanged);
			// 
			// tbError
			// 
			this.tbError.Location = new System.Drawing.Point(32, 240);
			this.tbError.Multiline = true;
			this.tbError.Name = "tbError";
			this.tbError.ReadOnly = true;
			this.tbError.ScrollBars = System.Windows.Forms.ScrollBars.Horizontal;
			this.tbError.Size = new System.Drawing.Size(376, 88);
			this.tbError.TabIndex = 2;
			this.tbError.Text = "";
			// 
			// lblErrors
			// 
			this.lblErrors.Location = new System.Drawing.Point(160, 336);
			this.lblErrors.Name = "lblErrors";
			this.lblErrors.TabIndex = 5;
			this.lblErrors.Text = "Error Messages";
			// 
			// cbEnableUpdate
			// 
			this.cbEnableUpdate.Checked = true;
			this.cbEnableUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbEnableUpdate.Location = new System.Drawing.Point(432, 32);
			this.cbEnableUpdate.Name = "cbEnableUpdate";
			this.cbEnableUpdate.TabIndex = 6;
			this.cbEnableUpdate.Text = "Enable Update";
			this.cbEnableUpdate.CheckedChanged += new System.EventHandler(this.cbEnableUpdate_CheckedChanged);
			// 
			// cbGenError
			// 
			this.cbGenError.Location = new System.Drawing.Point(424, 96);
			this.cbGenError.Name = "cbGenError";
			this.cbGenError.TabIndex = 7;
			this.cbGenError.Text = "Generate Error";
			// 
			// btSingleResponse
			// 
			this.btSingleResponse.Location = new System.Drawing.Point(440, 168);
			this.btSingleResponse.Name = "btSingleResponse";
			this.btSingleResponse.TabIndex = 8;
			this.btSingleResponse.Text = "Respond";
			this.btSingleResponse.Click += new System.EventHandler(this.btSingleResponse_Click);
			this.btSingleResponse.Enabled = false;
			// 
			// cbAutoRespond
			// 
			this.cbAutoRespond.Checked = true;
			this.cbAutoRespond.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbAutoRespond.Location = new System.Drawing.Point(424, 128);
			this.cbAutoRespond.Name = "cbAutoRespond";
			this.cbAutoRespond.TabIndex = 9;
			this.cbAutoRespond.Text = "Auto Respond";
			this.cbAutoRespond.CheckedChanged += new System.EventHandler(this.cbAutoRespond_CheckedChanged);
			// 
			// nUPMaxRes
			// 
			this.nUPMaxRes.Increment = new System.Decimal(new int[] {
																		100,
																		0,
																		0,
																		0});
			this.nUPMaxRes.Location = new System.Drawing.Point(440, 216);
			this.nUPMaxRes.Maximum = new System.Decimal(new int[] {
																	  100000,
																	  0,
																	  0,
																	  0});
			this.nUPMaxRes.Name = "nUPMaxRes";
			this.nUPMaxRes.Size = new System.Drawing.Size(88, 20);
			this.nUPMaxRes.TabIndex = 10;
			this.nUPMaxRes.ValueChanged += new System.EventHandler(this.nUPMaxRes_ValueChanged);
			// 
			// FrmCommDiagnostic
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 358);
			this.ControlBox = false;
			this.Controls.Add(this.nUPMaxRes);
			this.Controls.Add(this.cbAutoRespond);
			this.Controls.Add(this.btSingleResponse);
			this.Controls.Add(this.cbGenError);
			this.Controls.Add(this.cbEnableUpdate);
			this.Controls.Add(this.lblErrors);
			this.Controls.Add(this.tbError);
			this.Controls.Add(this.tbInterface);
			this.Name = "FrmCommDiagnostic";
			this.Text = "Diagnostic Form";
			this.Load += new System.EventHandler(this.FrmCommDiagnostic_Load);
			((System.ComponentModel.ISupportInitialize)(this.nUPMaxRes)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion


		public void DisplayTXData(byte[] buf, int len)
		{
			if(cbEnableUpdate.Checked)
			{
				// Shows the full len but dumps at most 20 bytes: len 64 gives "TX(64)" followed by
				// 20 hex pairs.
				string str = "TX" + "(" + len + ")" + makeString(buf, Math.Min(len, 20));
				DisplayOnTextBox(tbInterface, str);
				// Compares the count before incrementing, so with the default 1000 the 1002nd
				// logged transmit unchecks the box; that raises cbEnableUpdate_CheckedChanged,
				// which zeroes TransCnt.
				if(TransCnt++ > MaxTransmitCnt)cbEnableUpdate.Checked = false;
			}
		}

		public void DisplayRXData(byte[] buf, int len)
		{
			if(cbEnableUpdate.Checked)
			{
				string str = "RX" + ":" + makeString(buf, Math.Min(len, 20));
				DisplayOnTextBox(tbInterface, str);
			}
		}

		public void DisplayError(string Error)
		{
			DisplayOnTextBox(tbError, Error);
		}

		private void DisplayString(string str)
		{
			int Cnt = 150;
			string sub = str.Substring(0, Math.Min(Cnt, str.Length));
			str = str.Substring(sub.Length, str.Length - sub.Length);
			DisplayOnTextBox(tbInterface, sub);
			
			while(str.Length > 0)
			{
				sub = str.Substring(0, Math.Min(Cnt, str.Length));
				str = str.Substring(sub.Length, str.Length - sub.Length);
				DisplayOnTextBox(tbInterface, sub);
			}				
		}

		/// <summary>
		/// Writes buf[0] to buf[len-1] as two lowercase hex digits and a space each, so len must
		/// not exceed buf.Length.
		/// </summary>
		private string makeString(byte[] buf, int len)
		{
			string str = "";

			for(int i = 0; i < len; i++)
			{
				str = str + buf[i].ToString("x2") + " ";
			}

			return str;		
		}

		private void DisplayOnTextBox(System.Windows.Forms.TextBox tb, string str)
		{
			string[] lines = tb.Lines;
			for(int idx = lines.Length -1; idx > 0; idx--)
			{
				lines[idx] = lines[idx - 1];
			}
			lines[0] = str;
			tb.Lines = lines;
		}

		private void FrmCommDiagnostic_Load(object sender, System.EventArgs e)
		{
			// These counts, 15 and 20, stay fixed because DisplayOnTextBox rotates lines without
			// adding any.
			tbError.Lines = Enumerable.Repeat("", 15).ToArray();
			tbInterface.Lines = Enumerable.Repeat("", 20).ToArray();
			// This differs from the control's starting value of 0, so nUPMaxRes_ValueChanged runs
			// and zeroes TransCnt.
			nUPMaxRes.Value = MaxTransmitCnt;
		}

		private void btSingleResponse_Click(object sender, System.EventArgs e)
		{
			DoSimResponse(cbGenError.Checked);
		}

		/// <summary>
		/// Does nothing unless Auto Respond is checked, and never asks for an error.
		/// </summary>
		public void DoSimResponse()
		{
			if(cbAutoRespond.Checked)
				DoSimResponse(false);
		}

		private void DoSimResponse(bool GenError)
		{
			if(OnSimResponse != null)
			{
				OnSimResponse(GenError);
			}
		}

		private void cbAutoRespond_CheckedChanged(object sender, System.EventArgs e)
		{
			// The manual button works only while automatic responses are off.
			btSingleResponse.Enabled = !cbAutoRespond.Checked;
		}

		private void tbInterface_TextChanged(object sender, System.EventArgs e)
		{
		}

		private void nUPMaxRes_ValueChanged(object sender, System.EventArgs e)
		{
			MaxTransmitCnt = Decimal.ToInt32(nUPMaxRes.Value);
			TransCnt = 0;
		}

		private void cbEnableUpdate_CheckedChanged(object sender, System.EventArgs e)
		{
			MaxTransmitCnt = Decimal.ToInt32(nUPMaxRes.Value);
			TransCnt = 0;
		}

	}
}
