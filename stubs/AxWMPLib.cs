// Stand-in for AxWMPLib.AxWindowsMediaPlayer, the Windows Media Player ActiveX control, a renderer
// not at hand here (Mono has no ActiveX). It is a plain control that keeps the members the movie
// panel uses and plays nothing.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxWMPLib
{
	public class AxWindowsMediaPlayer : Control, ISupportInitialize
	{
		/// <summary>
		/// The player's transport controls; the stand-in has nothing to stop.
		/// </summary>
		public class PlayerControls
		{
			public void stop() {}
		}

		private string fURL = "";

		public ContainerControl ContainingControl;
		public AxHost.State OcxState;
		public readonly PlayerControls Ctlcontrols = new PlayerControls();

		/// <summary>
		/// Reads "" when unset.
		/// </summary>
		public string URL
		{
			get { return fURL; }
			set { fURL = value == null ? "" : value; }
		}

		public void close() {}

		public void BeginInit() {}

		public void EndInit() {}
	}
}
