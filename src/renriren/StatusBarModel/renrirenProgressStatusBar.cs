/*
 * Status bar whose ProgressPanel entries are drawn as a labelled progress bar, while other panels
 * use the normal drawing. ProgressPanelStores holds a panel's range, value, label, colour and bar
 * width, and a panel can copy these fields to or from a separate stores object. DrawItem draws a
 * black outline at the right of the panel, fills the completed fraction in red, writes the label
 * at the panel's left edge and centres a whole-number percentage inside the bar.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace renriren.StatusBarModel {
	public class ProgressStatusBar : StatusBar {
		public ProgressStatusBar() {
			SizingGrip = false;
			ShowPanels = true;
		}

		/// <summary>
		/// The status bar raises this only for owner-draw panels, a style ProgressPanel sets in its
		/// constructor.
		/// </summary>
		protected override void OnDrawItem(StatusBarDrawItemEventArgs sbdevent) {
			ProgressPanel tempPanel;
			tempPanel = sbdevent.Panel as ProgressPanel;
			if (tempPanel != null)
				tempPanel.DrawItem(this, sbdevent);
			else
				base.OnDrawItem (sbdevent);
		}
	}
	
	public class ProgressPanelStores {
		/// <summary>
		/// Defaults give a range of 1 to 100, a Value of 0 and a 200-pixel bar.
		/// </summary>
		internal int m_Minimum = 1;
		internal int m_Maximum = 100;
		internal int m_Value = 0;
		
		internal string fText = "";
		internal System.Drawing.Color m_Color;
		internal int fBarWidth = 200;
		
		public int BarWidth {
			set {
				fBarWidth = value;
			}
			get {
				return fBarWidth;
			}
		}

		public string Text {
			set {
				fText = value;
			}
			get {
				return fText;
			}
		}

		public int Minimum {
			set {
				m_Minimum = value;
			}
			get {
				return m_Minimum;
			}
		}
		public int Maximum {
			set {
				m_Maximum = value;
			}
			get {
				return m_Maximum;
			}
		}
		public int Value {
			set {
				if (m_Value != value) {
					m_Value = value;
				}
			}
			get {
				return m_Value;
			}
		}

		public Color ForeColor {
			set {
				m_Color = value;
			}
			get {
				return m_Color;
			}
		}
	}

	public class ProgressPanel : StatusBarPanel {
		public ProgressPanelStores panelStores = new ProgressPanelStores();

		public ProgressPanel() {
			Style = StatusBarPanelStyle.OwnerDraw;
			panelStores.ForeColor = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Copies field by field, so the panel keeps its own stores object and later changes on
		/// either side are not shared.
		/// </summary>
		public void LoadProgressPanelStores(ProgressPanelStores stores) {
			panelStores.m_Minimum = stores.m_Minimum;
			panelStores.m_Maximum = stores.m_Maximum;
			panelStores.m_Value = stores.m_Value;
			panelStores.m_Color = stores.m_Color;
			panelStores.fText = stores.fText;
			panelStores.fBarWidth = stores.fBarWidth;
		}

		public void SaveProgressPanelStores(ProgressPanelStores stores) {
			stores.m_Minimum = panelStores.m_Minimum;
			stores.m_Maximum = panelStores.m_Maximum;
			stores.m_Value = panelStores.m_Value;
			stores.m_Color = panelStores.m_Color;
			stores.fText = panelStores.fText;
			stores.fBarWidth = panelStores.fBarWidth;
		}

		internal void DrawItem(object sender, StatusBarDrawItemEventArgs sbdevent) {
			int tempBarWidth, tempX;
			int tempY, tempWidth, tempHeight, tempValue;
			StatusBar tempStatusBar = (StatusBar)sender;

			// The bar takes the right-hand part of the panel, capped at BarWidth; with bounds X
			// 100, width 300 and BarWidth 200, tempX is 200 and the outline starts at 202 with
			// width 196, leaving 2 pixels on each side.
			tempBarWidth = Math.Min(sbdevent.Bounds.Width, panelStores.BarWidth);
			tempX = sbdevent.Bounds.X + sbdevent.Bounds.Width - tempBarWidth;
			tempWidth = tempBarWidth - 4;
			tempY = sbdevent.Bounds.Y + 2;
			tempHeight = sbdevent.Bounds.Height - 4;
			Pen penTemp = new Pen(Color.Black);
			sbdevent.Graphics.DrawRectangle(penTemp, tempX + 2, tempY, tempWidth, tempHeight);
			penTemp.Dispose();
			// A Value above Maximum is shown as full. With Minimum 0, Value 50 and Maximum 200 the
			// fraction is 0.25, which fills a quarter of the outline.
			tempValue = Math.Min(panelStores.m_Value, panelStores.m_Maximum);
			float tempPercent = (float)(tempValue - panelStores.m_Minimum) / (float)(panelStores.m_Maximum - panelStores.m_Minimum);

			// The fill starts at the outline's left edge, and its width is cut down to whole
			// pixels.
			int tempdw = (int)(tempPercent * (float)tempWidth);
			Rectangle rectTemp = new Rectangle(tempX + 2, tempY, tempdw, tempHeight);
			SolidBrush brushTemp = new SolidBrush(Color.Red);
			Region regionTemp = new Region(rectTemp);
			sbdevent.Graphics.FillRegion (brushTemp, regionTemp);
			regionTemp.Dispose();
			brushTemp.Dispose();

			Brush bs = new SolidBrush(tempStatusBar.ForeColor);
			int tempPosX, tempPosY;
			Font font = new Font("Arial",8, GraphicsUnit.Point);
			SizeF sizef;
			sizef = sbdevent.Graphics.MeasureString(panelStores.fText, font);

			tempPosY = (int)((sbdevent.Bounds.Height - sizef.Height)/2) + sbdevent.Bounds.Y;
			sbdevent.Graphics.DrawString(panelStores.fText, font, bs, sbdevent.Bounds.X - 2, tempPosY);

			// The percentage is truncated, so a fraction of 0.999 shows as 99%.
			string tempStr = ((int)(tempPercent * 100)).ToString() + "%";
			sizef = sbdevent.Graphics.MeasureString(tempStr, font);
			// Centred inside the outline, measured with the same 8-point font used for the label.
			tempPosX = (int)((tempWidth - sizef.Width)/2) + tempX + 2;
			tempPosY = (int)((tempHeight - sizef.Height)/2) + tempY;
			sbdevent.Graphics.DrawString(tempStr, font, bs, tempPosX, tempPosY);
			font.Dispose();
			bs.Dispose();
		}
}
}
