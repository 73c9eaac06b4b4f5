/*
 * Edit panel for text display elements. It loads colour, the large-font flag and the text into
 * controls, and writes the flag and text back after the base save. Colour is written to the
 * element directly from the colour dialog. The paint handler previews the text wrapped on a
 * character grid. The most recently constructed panel is kept in a static field returned by
 * Instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using renriren.Common;
using AMS.Profile;

namespace GraphicDisplay
{
	public class ucTextElementEdit : ucElementEdit
	{
		protected static ucTextElementEdit fInstance		= null;

		private System.Windows.Forms.Button btnColour;
		private System.Windows.Forms.TextBox tbText;
		private System.Windows.Forms.CheckBox cbLargeFont;
		private System.Windows.Forms.ColorDialog colorDialog;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ucTextElementEdit()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Set on every construction, so the newest panel replaces any earlier one.
			fInstance					= this;
		}
		public static ucTextElementEdit Instance
		{
			get
			{
				// A missing instance is reported, but null is still returned.
				if (fInstance==null)
					ApplicationLogger.ErrorShow("ucTextElementEdit",
						"","Instance not asigned");
				return fInstance;
			}
		}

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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnColour = new System.Windows.Forms.Button();
			this.tbText = new System.Windows.Forms.TextBox();
			this.cbLargeFont = new System.Windows.Forms.CheckBox();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
			this.pnlBottom.SuspendLayout();
			// 
			// udLeft
			// 
			this.udLeft.Name = "udLeft";
			// 
			// udTop
			// 
			this.udTop.Name = "udTop";
			// 
			// pnlBottom
			// 
			this.pnlBottom.Controls.Add(this.btnColour);
			this.pnlBottom.Controls.Add(this.tbText);
			this.pnlBottom.Controls.Add(this.cbLargeFont);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Click += new System.EventHandler(this.btnColour_Click);
			this.pnlBottom.Controls.SetChildIndex(this.pnlFormattedImage, 0);
			this.pnlBottom.Controls.SetChildIndex(this.cbLargeFont, 0);
			this.pnlBottom.Controls.SetChildIndex(this.tbText, 0);
			this.pnlBottom.Controls.SetChildIndex(this.btnColour, 0);
			// 
			// pnlFormattedImage
			// 
			this.pnlFormattedImage.Name = "pnlFormattedImage";
			this.pnlFormattedImage.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlFormattedImage_Paint);
			// 
			// btnColour
			// 
			this.btnColour.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.btnColour.Location = new System.Drawing.Point(192, 48);
			this.btnColour.Name = "btnColour";
			this.btnColour.TabIndex = 6;
			this.btnColour.Text = "Colour";
			this.btnColour.Click += new System.EventHandler(this.btnColour_Click);
			// 
			// tbText
			// 
			this.tbText.Location = new System.Drawing.Point(40, 120);
			this.tbText.Name = "tbText";
			this.tbText.Size = new System.Drawing.Size(248, 20);
			this.tbText.TabIndex = 5;
			this.tbText.Text = "";
			this.tbText.TextChanged += new System.EventHandler(this.ValueChanged);
			// 
			// cbLargeFont
			// 
			this.cbLargeFont.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.cbLargeFont.Location = new System.Drawing.Point(40, 48);
			this.cbLargeFont.Name = "cbLargeFont";
			this.cbLargeFont.Size = new System.Drawing.Size(112, 24);
			this.cbLargeFont.TabIndex = 4;
			this.cbLargeFont.Text = "Large Font";
			this.cbLargeFont.CheckedChanged += new System.EventHandler(this.ValueChanged);
			// 
			// ucTextElementEdit
			// 
			this.Name = "ucTextElementEdit";
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
			this.pnlBottom.ResumeLayout(false);

		}
		#endregion

		protected override void LoadElementToScreen()
		{
			DisplayElementText	elt		= fDisplayElement as DisplayElementText;
			if (elt == null) return;

			//  Common part from base class
			base.LoadElementToScreen();
			// Top and left are ranged in character cells (MaxCharHeight, MaxCharWide), not pixels.
			// The paint handler scales these cells by FontWidth and FontHeight.
			UpdateUD(udTop , 0,elt.MaxCharHeight	,elt.Location.Y);
			UpdateUD(udLeft, 0,elt.MaxCharWide	,elt.Location.X);
			btnColour.ForeColor		= elt.colour;
			cbLargeFont.Checked		= elt.LargeFont;
			tbText.Text				= elt.Text;
		}
		protected override void  SaveElementFromScreen()
		{
			//  Checks results if there are to be stored
			//  Most of the work is done by the parent class
			DisplayElementText	elt		= fDisplayElement as DisplayElementText;
			if (elt == null) return;

			base.SaveElementFromScreen();

			// Colour is not saved here because btnColour_Click already writes it to the element.
			elt.LargeFont		= cbLargeFont.Checked;
			elt.Text			= tbText.Text;
		}
		/// <summary>
		/// Text box, checkbox and colour changes all bind to this wrapper, which forwards to the
		/// base handler.
		/// </summary>
		private void ValueChanged(object sender, System.EventArgs e)
		{
			//	Notification from screen change 
			base.ValueChanged(sender, e);	// handles parent class stuff like tracing 
		}
		// click on colour button
		private void btnColour_Click(object sender, System.EventArgs e)
		{
			DisplayElementText	elt		= fDisplayElement as DisplayElementText;
			if (elt == null) return;
			colorDialog.Color	= elt.colour;
			// Cancelling leaves the colour unchanged. OK applies it to the element at once.
			if (colorDialog.ShowDialog() == DialogResult.OK )
			{
				elt.colour		= colorDialog.Color;
				ValueChanged(null, null);
			}
		}
		/// <summary>
		/// Drawing uses the element's saved Location, not the up-down values, so position edits
		/// appear only after a save.
		/// </summary>
		private void pnlFormattedImage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DisplayElementText	elt		= fDisplayElement as DisplayElementText;
			if (elt == null) return;
			// Get Graphics
			e.Graphics.Clear(Color.WhiteSmoke);
			//	Get font and color
			Brush			brush		= new SolidBrush(elt.colour);
			Font			f;
			// Large font is 11 pt Arial, and normal is 8 pt.
			if (elt.LargeFont)
				f			= new System.Drawing.Font("Arial", 11, 
					System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			else
				f			= new System.Drawing.Font("Arial", 8, 
					System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);

			// get text and position
			string		text		= elt.Text;
			int			x			= elt.Location.X;
			int			y			= elt.Location.Y;
			// draw lines of text
			while (text.Length > 0)
			{
				// Positions are character cells scaled by FontWidth and FontHeight. Each pass
				// draws one line of the remaining text from its start position.
				e.Graphics.DrawString(text.Substring(0, Math.Min(text.Length, elt.MaxCharsInLine)), f, brush, x * elt.FontWidth, y *elt.FontHeight);
				// For example, with MaxCharsInLine 10, 25 characters starting at cell (3,2) are
				// drawn as characters 0-9 at (3,2), 10-19 at (0,3) and 20-24 at (0,4). Empty text
				// draws nothing.
				if (text.Length <= elt.MaxCharsInLine) break;
				text		= 
					text.Substring(elt.MaxCharsInLine);
				// Continuation lines always start at column 0.
				x			= 0;
				y			+= 1;
			}

			// tidy up
			f.Dispose();
			// The brush and font are created on every paint, so both are released here.
			brush.Dispose();
		}
	}
}
