/*
 * Edit panels for image display elements: a shared panel plus a still-image variant and a movie
 * variant. The shared panel copies a DisplayElementImage's position, width, pixel quality and
 * frame count into controls, and writes width and pixel quality back after the base class saves
 * its own fields. Control changes route to ValueChanged. The paint handler draws the element's
 * DisplayImage at the on-screen position and then releases it. Each variant keeps a constructed
 * instance in a static field read through Instance, and its DisposePanel clears its own display
 * before the base cleanup runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using renriren.Common;

namespace GraphicDisplay
{
	public class ucImageElementEdit : ucElementEdit
	{
		protected internal System.Windows.Forms.NumericUpDown udWidth;
		private System.Windows.Forms.Label lblWidth;
		private System.Windows.Forms.Label lblImageName;
		protected internal System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.Label lblFrameCnt;
		private System.Windows.Forms.TextBox tbFrameCnt;
		private System.Windows.Forms.Panel pnlColorQuality;
		private System.Windows.Forms.Label lblColourQuality;
		private System.Windows.Forms.RadioButton rbPixel8;
		private System.Windows.Forms.RadioButton rbPixel16;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblImageFile;
		private System.Windows.Forms.Button btnSelectImage;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ucImageElementEdit()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// The designer code in this class does not wire these three controls, so these
			// subscriptions are what report radio and width changes.
			rbPixel16.Click			+= new System.EventHandler(ValueChanged);
			rbPixel8.Click			+= new System.EventHandler(ValueChanged);
			udWidth.ValueChanged	+= new System.EventHandler(ValueChanged);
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.udWidth = new System.Windows.Forms.NumericUpDown();
			this.lblWidth = new System.Windows.Forms.Label();
			this.lblImageName = new System.Windows.Forms.Label();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.pnlColorQuality = new System.Windows.Forms.Panel();
			this.lblColourQuality = new System.Windows.Forms.Label();
			this.rbPixel8 = new System.Windows.Forms.RadioButton();
			this.rbPixel16 = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.lblImageFile = new System.Windows.Forms.Label();
			this.btnSelectImage = new System.Windows.Forms.Button();
			this.lblFrameCnt = new System.Windows.Forms.Label();
			this.tbFrameCnt = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
			this.pnlBottom.SuspendLayout();
			this.pnlColorQuality.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).BeginInit();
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
			this.pnlBottom.Controls.Add(this.lblFrameCnt);
			this.pnlBottom.Controls.Add(this.tbFrameCnt);
			this.pnlBottom.Controls.Add(this.lblImageName);
			this.pnlBottom.Controls.Add(this.pnlColorQuality);
			this.pnlBottom.Controls.Add(this.label3);
			this.pnlBottom.Controls.Add(this.lblImageFile);
			this.pnlBottom.Controls.Add(this.btnSelectImage);
			this.pnlBottom.Controls.Add(this.udWidth);
			this.pnlBottom.Controls.Add(this.lblWidth);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Controls.SetChildIndex(this.pnlFormattedImage, 0);
			this.pnlBottom.Controls.SetChildIndex(this.lblWidth, 0);
			this.pnlBottom.Controls.SetChildIndex(this.udWidth, 0);
			this.pnlBottom.Controls.SetChildIndex(this.btnSelectImage, 0);
			this.pnlBottom.Controls.SetChildIndex(this.lblImageFile, 0);
			this.pnlBottom.Controls.SetChildIndex(this.label3, 0);
			this.pnlBottom.Controls.SetChildIndex(this.pnlColorQuality, 0);
			this.pnlBottom.Controls.SetChildIndex(this.lblImageName, 0);
			this.pnlBottom.Controls.SetChildIndex(this.tbFrameCnt, 0);
			this.pnlBottom.Controls.SetChildIndex(this.lblFrameCnt, 0);
			// 
			// pnlFormattedImage
			// 
			this.pnlFormattedImage.Name = "pnlFormattedImage";
			this.pnlFormattedImage.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlFormattedImage_Paint);
			// 
			// udWidth
			// 
			this.udWidth.Location = new System.Drawing.Point(80, 16);
			this.udWidth.Name = "udWidth";
			this.udWidth.Size = new System.Drawing.Size(48, 20);
			this.udWidth.TabIndex = 39;
			// 
			// lblWidth
			// 
			this.lblWidth.AutoSize = true;
			this.lblWidth.Location = new System.Drawing.Point(24, 20);
			this.lblWidth.Name = "lblWidth";
			this.lblWidth.Size = new System.Drawing.Size(33, 16);
			this.lblWidth.TabIndex = 38;
			this.lblWidth.Text = "Width";
			this.lblWidth.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblImageName
			// 
			this.lblImageName.Location = new System.Drawing.Point(88, 48);
			this.lblImageName.Name = "lblImageName";
			this.lblImageName.Size = new System.Drawing.Size(400, 23);
			this.lblImageName.TabIndex = 45;
			this.lblImageName.Text = "label1";
			this.lblImageName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlColorQuality
			// 
			this.pnlColorQuality.Controls.Add(this.lblColourQuality);
			this.pnlColorQuality.Controls.Add(this.rbPixel8);
			this.pnlColorQuality.Controls.Add(this.rbPixel16);
			this.pnlColorQuality.Location = new System.Drawing.Point(160, 16);
			this.pnlColorQuality.Name = "pnlColorQuality";
			this.pnlColorQuality.Size = new System.Drawing.Size(256, 24);
			this.pnlColorQuality.TabIndex = 44;
			// 
			// lblColourQuality
			// 
			this.lblColourQuality.Location = new System.Drawing.Point(0, 0);
			this.lblColourQuality.Name = "lblColourQuality";
			this.lblColourQuality.TabIndex = 3;
			this.lblColourQuality.Text = "Colour Quality";
			this.lblColourQuality.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rbPixel8
			// 
			this.rbPixel8.Location = new System.Drawing.Point(200, 0);
			this.rbPixel8.Name = "rbPixel8";
			this.rbPixel8.Size = new System.Drawing.Size(56, 24);
			this.rbPixel8.TabIndex = 2;
			this.rbPixel8.Text = "Pixel 8";
			// 
			// rbPixel16
			// 
			this.rbPixel16.Location = new System.Drawing.Point(120, 0);
			this.rbPixel16.Name = "rbPixel16";
			this.rbPixel16.Size = new System.Drawing.Size(64, 24);
			this.rbPixel16.TabIndex = 1;
			this.rbPixel16.Text = "Pixel 16";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(120, 120);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(43, 16);
			this.label3.TabIndex = 42;
			this.label3.Text = "Original";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// lblImageFile
			// 
			this.lblImageFile.AutoSize = true;
			this.lblImageFile.Location = new System.Drawing.Point(24, 52);
			this.lblImageFile.Name = "lblImageFile";
			this.lblImageFile.Size = new System.Drawing.Size(57, 16);
			this.lblImageFile.TabIndex = 41;
			this.lblImageFile.Text = "Image File";
			this.lblImageFile.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// btnSelectImage
			// 
			this.btnSelectImage.Location = new System.Drawing.Point(272, 320);
			this.btnSelectImage.Name = "btnSelectImage";
			this.btnSelectImage.Size = new System.Drawing.Size(104, 23);
			this.btnSelectImage.TabIndex = 40;
			this.btnSelectImage.Text = "Select Image";
			this.btnSelectImage.Click += new System.EventHandler(this.btnSelectImage_Click);
			// 
			// lblFrameCnt
			// 
			this.lblFrameCnt.Location = new System.Drawing.Point(24, 80);
			this.lblFrameCnt.Name = "lblFrameCnt";
			this.lblFrameCnt.Size = new System.Drawing.Size(72, 23);
			this.lblFrameCnt.TabIndex = 50;
			this.lblFrameCnt.Text = "Frame Count";
			this.lblFrameCnt.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// tbFrameCnt
			// 
			this.tbFrameCnt.Location = new System.Drawing.Point(112, 80);
			this.tbFrameCnt.Name = "tbFrameCnt";
			this.tbFrameCnt.ReadOnly = true;
			this.tbFrameCnt.Size = new System.Drawing.Size(40, 20);
			this.tbFrameCnt.TabIndex = 49;
			this.tbFrameCnt.Text = "textBox1";
			// 
			// ucImageElementEdit
			// 
			this.Name = "ucImageElementEdit";
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			this.pnlColorQuality.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).EndInit();

		}
		#endregion

		/// <summary>Common data edit element </summary>
		protected override void LoadElementToScreen()
		{	
			// Any element that is not a DisplayElementImage leaves every control as it was.
			DisplayElementImage	elt		= fDisplayElement as DisplayElementImage;
			if (elt == null) return;

			//  Common part from base class
			base.LoadElementToScreen();
			// These run after the base load. Top is ranged from 0 to config.MaxHeight and left
			// from 0 to config.MaxWidth.
			UpdateUD(udTop , 0,config.MaxHeight	,elt.Location.Y);
			UpdateUD(udLeft, 0,config.MaxWidth	,elt.Location.X);

			//	image name
			lblImageName.Text		= elt.ImageFileName;

			//	pixel size
			rbPixel16.Checked		= elt.pixelQuality == 
				DisplayElementImage.PixelQuality.Pixel16;
			// If pixelQuality is neither value, both buttons stay unchecked, and a later save then
			// stores Pixel8.
			rbPixel8.Checked		= elt.pixelQuality == 
				DisplayElementImage.PixelQuality.Pixel8;

			//  image position
			Image originalImage		= elt.DisplayImage;
			// Each DisplayImage read is released by the code that reads it, here and in the paint
			// handler. This one is fetched only to be released.
			if (originalImage != null)
				originalImage.Dispose();

			tbMemory.Text			= fDisplayElement.ElementSize().ToString();

			// Width has a floor of 10, unlike the 0 floor on position.
			UpdateUD(udWidth , 10,config.MaxWidth	,elt.DisplayWidth);
			int frameCount			= elt.GetFrameCount();
			// The frame row shows only when there is more than one frame. For example, 1 frame
			// hides it and 3 frames shows "3". The call goes straight to the base version because
			// this class's own override does nothing.
			bool RepeatRequired		= (frameCount > 1);
			tbFrameCnt.Text			= frameCount.ToString();
			tbFrameCnt.Visible		= RepeatRequired;
			lblFrameCnt.Visible		= RepeatRequired;
			base.UpdateLoopFields(RepeatRequired);
		}
		/// <summary>
		/// Empty on purpose: virtual calls land here and do nothing, and only the explicit base
		/// call in LoadElementToScreen updates the loop fields.
		/// </summary>
		protected override void UpdateLoopFields(bool RepeatRequired)
		{
		}

		protected override void  SaveElementFromScreen()
		{
			//  Checks results if there are to be stored
			//  Most of the work is done by the parent class
			DisplayElementImage	elt		= fDisplayElement as DisplayElementImage;
			if (elt == null) return;

			base.SaveElementFromScreen();
			// decimal.ToInt16 truncates any fraction and throws OverflowException outside the
			// Int16 range.
			elt.DisplayWidth			= decimal.ToInt16(udWidth.Value);
			//	pixel size
			elt.pixelQuality			= rbPixel16.Checked ? 
				DisplayElementImage.PixelQuality.Pixel16 : 
				DisplayElementImage.PixelQuality.Pixel8;
		}
		private void pnlFormattedImage_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			DisplayElementImage	elt		= 
				fDisplayElement as DisplayElementImage;
			if (elt == null) return;
			// Get Graphics
			Image originalImage			= 
				elt.DisplayImage;
			if (originalImage!=null)
			{
				// The on-screen up-down values are used, so unsaved position edits show at once.
				// The image keeps its own size. For example, left 5, top 10 and a 64x32 image give
				// the rectangle (5,10,64,32).
				int			x			= (int)udLeft.Value;
				int			y			= (int)udTop.Value;
				Rectangle	iRectangle	= new Rectangle(x, y,
										originalImage.Width, 
										originalImage.Height);
				e.Graphics.DrawImage(originalImage, iRectangle);
				originalImage.Dispose();
			}
			else
				//	Can leave old image, image is disposed DisplayImage
				e.Graphics.Clear(Color.WhiteSmoke);
		}
		protected override void DisposePanel()
		{
			// The image is cleared before the base cleanup so the panel no longer points at it.
			pnlFormattedImage.Image	= null;
			base.DisposePanel();
		}

		private void btnSelectImage_Click(object sender, System.EventArgs e)
		{
			DisplayElementImage	elt		= fDisplayElement as DisplayElementImage;
			if (elt == null) return;
			// show the open file dialog. Allow user to select bitmap file
			openFileDialog.FilterIndex	= 0;
			DialogResult result			= openFileDialog.ShowDialog();
			if (result == DialogResult.OK)
			{	// new file name
				// A failure while setting the name or reloading stores is shown with the file name
				// and is not rethrown. ValueChanged is then skipped.
				try
				{
					//	change file name and delete old form display store
					elt.ImageFileName		= openFileDialog.FileName;
					elt.LoadDynamicStores(true);
					ValueChanged(null, null);
				}
				catch (System.Exception err)
				{
					ApplicationLogger.Show(this, openFileDialog.FileName,
						"Failed to Open", err);
				}
			}
		}
	}

	/// <summary>
	/// Adds a picture box that shows the element's OriginalImage stretched into a 136x136 frame.
	/// </summary>
	public class ucStillImageDE : ucImageElementEdit
	{
		protected internal System.Windows.Forms.PictureBox pnlOriginalImage;

		private System.ComponentModel.Container components = null;
		private static ucStillImageDE fStillInstance		= null;
		public ucStillImageDE()
		{
			InitializeComponent();
			// Subclasses also run this constructor. The exact-type check stops them from taking
			// the static instance and from getting the jpg filter.
			if (this.GetType()==typeof(ucStillImageDE))
			{
				fStillInstance		= this;
				this.openFileDialog.Filter = "jpg files (*.jpg)|*.jpg|All files (*.*)|*.*";
			}
		}
		public static ucStillImageDE Instance
		{
			get
			{
				// A missing instance is reported, but null is still returned.
				if (fStillInstance==null)
					ApplicationLogger.ErrorShow("ucStillImageDE",
						"","Instance not asigned");
				return fStillInstance;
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
		private void InitializeComponent()
		{
			this.pnlOriginalImage = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
			this.pnlBottom.SuspendLayout();
			// 
			// udWidth
			// 
			this.udWidth.Name = "udWidth";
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
			this.pnlBottom.Controls.Add(this.pnlOriginalImage);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Controls.SetChildIndex(this.udWidth, 0);
			this.pnlBottom.Controls.SetChildIndex(this.pnlOriginalImage, 0);
			this.pnlBottom.Controls.SetChildIndex(this.pnlFormattedImage, 0);
			// 
			// pnlFormattedImage
			// 
			this.pnlFormattedImage.Name = "pnlFormattedImage";
			// 
			// pnlOriginalImage
			// 
			this.pnlOriginalImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlOriginalImage.Location = new System.Drawing.Point(80, 144);
			this.pnlOriginalImage.Name = "pnlOriginalImage";
			this.pnlOriginalImage.Size = new System.Drawing.Size(136, 136);
			this.pnlOriginalImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pnlOriginalImage.TabIndex = 46;
			this.pnlOriginalImage.TabStop = false;
			// 
			// ucStillImageDE
			// 
			this.Name = "ucStillImageDE";
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
			this.pnlBottom.ResumeLayout(false);

		}
		#endregion

		/// <summary>Common data edit element </summary>
		protected override void LoadElementToScreen()
		{
			DisplayElementStillImage	elt		= fDisplayElement as DisplayElementStillImage;
			if (elt == null) return;
			//  Common part from base class
			base.LoadElementToScreen();

			//  Source image
			Image			originalImage		= elt.OriginalImage;
			// Without an original image, the width range and value are left as the base load set
			// them.
			if (originalImage != null)
			{
				UpdateUD(udWidth , 10,config.MaxWidth	,elt.DisplayWidth);
			}
			pnlOriginalImage.Image	= originalImage;
		}
		protected override void DisposePanel()
		{
			pnlOriginalImage.Image	= null;
			base.DisposePanel();
		}
	}
	/// <summary>
	/// Shows the element's file in a media player control beside the shared image fields.
	/// </summary>
	public class ucMovieDE : ucImageElementEdit
	{
		private AxWMPLib.AxWindowsMediaPlayer axMediaPlayer;
		protected static ucMovieDE fInstance		= null;
		public ucMovieDE()
		{
			InitializeComponent();
			// This runs for every construction, so the most recent panel replaces any earlier one.
			fInstance			= this;
			this.openFileDialog.Filter = "avi files (*.avi)|*.avi|All files (*.*)|*.*";
		}
		public static ucMovieDE Instance
		{
			get
			{
				if (fInstance==null)
					ApplicationLogger.ErrorShow("ucMovieDE",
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
		private System.ComponentModel.Container		components		= null;

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ucMovieDE));
			this.axMediaPlayer = new AxWMPLib.AxWindowsMediaPlayer();
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
			this.pnlBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axMediaPlayer)).BeginInit();
			// 
			// udWidth
			// 
			this.udWidth.Name = "udWidth";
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
			this.pnlBottom.Controls.Add(this.axMediaPlayer);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Controls.SetChildIndex(this.udWidth, 0);
			this.pnlBottom.Controls.SetChildIndex(this.axMediaPlayer, 0);
			this.pnlBottom.Controls.SetChildIndex(this.pnlFormattedImage, 0);
			// 
			// pnlFormattedImage
			// 
			this.pnlFormattedImage.Name = "pnlFormattedImage";
			// 
			// axMediaPlayer
			// 
			this.axMediaPlayer.ContainingControl = this;
			this.axMediaPlayer.Enabled = true;
			this.axMediaPlayer.Location = new System.Drawing.Point(40, 152);
			this.axMediaPlayer.Name = "axMediaPlayer";
			this.axMediaPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axMediaPlayer.OcxState")));
			this.axMediaPlayer.Size = new System.Drawing.Size(208, 184);
			this.axMediaPlayer.TabIndex = 47;
			// 
			// ucMovieDE
			// 
			this.Name = "ucMovieDE";
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.axMediaPlayer)).EndInit();

		}
		#endregion

		/// <summary>Common data edit element </summary>
		protected override void LoadElementToScreen()
		{	
			DisplayElementMovie		elt		= fDisplayElement as DisplayElementMovie;
			if (elt == null) return;
			// The URL is reassigned only when the file changes. Playback is then stopped, so
			// reloading the same element does not restart the player.
			if (axMediaPlayer.URL != elt.ImageFileName)
			{
				axMediaPlayer.URL					= elt.ImageFileName;
				axMediaPlayer.Ctlcontrols.stop();
			}
				
			// The player is disabled when the URL is empty.
			axMediaPlayer.Enabled	= axMediaPlayer.URL.Length > 0;
			//  Common part from base class
			base.LoadElementToScreen();
		}

		protected override void  SaveElementFromScreen()
		{
			//  Checks results if there are to be stored
			//  Most of the work is done by the parent class
			DisplayElementMovie		elt		= fDisplayElement as DisplayElementMovie;
			if (elt == null) return;
			base.SaveElementFromScreen();
		}
		/// <summary>Free file name when fField changed</summary>
		protected override void DisposePanel()
		{
			// The player is closed and its URL cleared before the base cleanup, releasing the
			// movie file.
			axMediaPlayer.close();
			axMediaPlayer.URL	= null;
			base.DisposePanel();
		}
	}
}
