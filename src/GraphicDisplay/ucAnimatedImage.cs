/*
 * A user control built on the still-image control that keeps a static reference to its most
 * recently constructed instance. It also points the inherited file dialog at GIF files first. Each
 * constructor call overwrites the shared field, and Instance reads it back.
 */
using System.ComponentModel;
using System.Windows.Forms;

using ImageSizing;
using renriren.Common;

namespace GraphicDisplay
{
	public class ucAnimatedImage : GraphicDisplay.ucStillImageDE
	{
		private System.ComponentModel.Container components = null;

		public ucAnimatedImage()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();
			// Set after InitializeComponent, so a second control replaces the first as Instance.
			fInstance = this;
			openFileDialog.Filter = "gif files (*.gif)|*.gif|All files (*.*)|*.*";
		}

		public static ucAnimatedImage Instance
		{
			get
			{
				// If no control has been constructed, the error is reported and null is still
				// returned.
				if (fInstance == null)
					ApplicationLogger.ErrorShow("ucAnimatedImage","","Instance not asigned");
				return fInstance;
			}
		}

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
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).BeginInit();
			// 
			// pnlOriginalImage
			// 
			this.pnlOriginalImage.Name = "pnlOriginalImage";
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
			this.pnlBottom.Name = "pnlBottom";
			// 
			// pnlFormattedImage
			// 
			this.pnlFormattedImage.Name = "pnlFormattedImage";
			// 
			// ucAnimatedImage
			// 
			this.Name = "ucAnimatedImage";
			((System.ComponentModel.ISupportInitialize)(this.udWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udLeft)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.udTop)).EndInit();
		}
		#endregion
		private static ucAnimatedImage fInstance = null;

	}
}
