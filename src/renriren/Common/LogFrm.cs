/*
 * Shows incoming text lines in a Windows Forms list box that keeps only the latest 100. The window
 * can be paused, kept on top or cleared. ApplicationLogger.DisplayComms creates one such window
 * and feeds it through AddLog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace renriren.Common
{
	/// <summary>
	/// Summary description for LogFrm.
	/// </summary>
	public class LogFrm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox cbAlwaysonTop;
		private System.Windows.Forms.CheckBox cbStopLog;
		private System.Windows.Forms.Button btnClear;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LogFrm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnClear = new System.Windows.Forms.Button();
            this.cbStopLog = new System.Windows.Forms.CheckBox();
            this.cbAlwaysonTop = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.ScrollAlwaysVisible = true;
            this.listBox1.Size = new System.Drawing.Size(704, 264);
            this.listBox1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnClear);
            this.panel1.Controls.Add(this.cbStopLog);
            this.panel1.Controls.Add(this.cbAlwaysonTop);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 238);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(704, 32);
            this.panel1.TabIndex = 1;
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(248, 8);
            this.btnClear.Name = "btnClear";
            this.btnClear.TabIndex = 2;
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // cbStopLog
            // 
            this.cbStopLog.Location = new System.Drawing.Point(128, 8);
            this.cbStopLog.Name = "cbStopLog";
            this.cbStopLog.TabIndex = 1;
            this.cbStopLog.Text = "StopLog";
            // 
            // cbAlwaysonTop
            // 
            this.cbAlwaysonTop.Location = new System.Drawing.Point(8, 8);
            this.cbAlwaysonTop.Name = "cbAlwaysonTop";
            this.cbAlwaysonTop.TabIndex = 0;
            this.cbAlwaysonTop.Text = "Always on top";
            this.cbAlwaysonTop.CheckedChanged += new System.EventHandler(this.cbAlwaysonTop_CheckedChanged);
            // 
            // LogFrm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(704, 270);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.listBox1);
            this.Name = "LogFrm";
            this.Text = "Log";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		public void AddLog(string msg)
		{
			// While paused, incoming lines are dropped and are not added later.
			if (this.cbStopLog.Checked) return;
			// The oldest lines are removed after each addition, so the 101st line pushes out the
			// first.
			listBox1.Items.Add(msg);
			while (listBox1.Items.Count > 100) listBox1.Items.RemoveAt(0);
			
		}

		private void cbAlwaysonTop_CheckedChanged(object sender, System.EventArgs e)
		{
			// TopMost follows the checkbox each time it changes.
			this.TopMost = this.cbAlwaysonTop.Checked;
		}

		private void btnClear_Click(object sender, System.EventArgs e)
		{
			listBox1.Items.Clear();
		}
	}
}
