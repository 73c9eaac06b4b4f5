/*
 * These tests start the main form the way the program starts it and then drive it through menu
 * clicks, buttons and private fields and methods reached by reflection. Each test deletes the
 * profile and sets the static start arguments before it constructs the form, and it calls
 * CloseMain in a finally block. The third test also runs a FarEnd, so the program's COM1 is a line
 * whose bytes the test reads back and checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using renriren.Common;
using Xunit;
using static GraphicDisplay.Tests.TestSupport;

namespace GraphicDisplay.Tests
{
	/// <summary>
	/// The program as its users start it, with DIAG=RESP and COM1 a pseudo-terminal.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// DoEvents runs the messages the click posted, so the form's state has settled before the
		/// caller asserts on it.
		/// </summary>
		static void Click(frmMain main, string menuItem)
		{
			Field<MenuItem>(main, menuItem).PerformClick();
			Application.DoEvents();
		}

		/// <summary>
		/// The arguments Main hands to the form's constructor.
		/// </summary>
		static void StartArguments(string[] arguments)
		{
			// The private static field is set before frmMain is constructed. A null value means a
			// start with no arguments.
			typeof(frmMain).GetField("runParameters", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, arguments);
		}

		/// <summary>
		/// Answers the next message box with Cancel and returns its title.
		/// </summary>
		/// <summary>
		/// Closes the program without the question about changes, and stops the port's timer.
		/// </summary>
		static void CloseMain(frmMain main)
		{
			// Errors raised while closing are only logged, so no message box blocks the test.
			ApplicationLogger.DisplayError = false;
			Field<ElementStorage>(main, "elementStorage").AcceptChanges();
			main.Close();
			// The port's receive timer is stopped explicitly after Close, so it stops ticking in
			// the tests that later run in the same process.
			Field<Timer>(Field<DevicePort>(main, "devicePort"), "RXTimer").Stop();
		}

		/// <summary>
		/// The WinForms timer ticks on the UI thread every 50 ms, even inside a modal box's message
		/// loop, and it looks for an open form of the type named MessageBoxForm. Setting that
		/// form's DialogResult closes it with Cancel. The returned function gives null until a box
		/// has been seen.
		/// </summary>
		static Func<string> CancelNextMessageBox()
		{
			string title = null;
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
				if (box == null) return;
				timer.Stop();
				title = box.Text;
				box.DialogResult = DialogResult.Cancel;
			};
			timer.Start();
			return () => title;
		}

		[Fact]
		public void MemoryTimerShowsUsageAgainstDeviceMemoryWithAWarningAndAnError()
		{
			DeleteProfile();
			StartArguments(null);
			frmMain main = new frmMain();
			main.Show();
			ElementStorage storage = Field<ElementStorage>(main, "elementStorage");
			DisplayElementText text = null;
			try
			{
				Click(main, "miNew");
				text = (DisplayElementText)storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				text.Text = new string('x', 500000);
				// The tick handler is called directly with a null sender and null arguments
				// instead of waiting for the timer.
				Invoke(main, "UpdateMemoryStatusTimer_Tick", null, null);
				renriren.StatusBarModel.ProgressPanel progress = Field<renriren.StatusBarModel.ProgressPanel>(main, "sbpDeviceProgress");
				renriren.StatusBarModel.ProgressPanelStores bar = progress.panelStores;
				Assert.Equal("Memory Usage (1Mb)", bar.Text);
				// The value is 6 more than the text's 500000 characters, so the element adds 6
				// bytes of its own to the usage.
				Assert.Equal(500006, bar.Value);
				Assert.Equal(1000000, bar.Maximum);
				Assert.Equal(" ", main.sbpDeviceError.Text);

				// a bar whose range starts above zero is empty at its minimum
				bar.Minimum = bar.Value;
				// The panel draws into a 250 by 20 bitmap, and the pixel at x 140 stays clear of
				// the bar's red fill.
				using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(250, 20))
				{
					using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image))
						Invoke(progress, "DrawItem", Field<StatusBar>(main, "statusBar"),
							new StatusBarDrawItemEventArgs(g, main.Font, new System.Drawing.Rectangle(0, 0, 250, 20), 0, DrawItemState.None, null));
					Assert.NotEqual(System.Drawing.Color.Red.ToArgb(), image.GetPixel(140, 10).ToArgb());
				}
				bar.Minimum = 0;

				// closer to the end than one largest element (33000 bytes)
				text.Text = new string('x', 1000000 - 33000);
				Invoke(main, "UpdateMemoryStatusTimer_Tick", null, null);
				Assert.Equal("Warning - Close to maximum memory usage", main.sbpDeviceError.Text);

				// 1000000 characters plus the element's 6 bytes comes to 1000006, which is more
				// than the maximum. For the warning above, 967000 + 6 leaves 32994 bytes free.
				text.Text = new string('x', 1000000);
				Invoke(main, "UpdateMemoryStatusTimer_Tick", null, null);
				Assert.Equal("Error - Exceeded maximum memory usage", main.sbpDeviceError.Text);
			}
			finally
			{
				// the edit panel would show the long text
				if (text != null)
					text.Text = "";
				// The form closes even when an assertion fails.
				CloseMain(main);
			}
		}

		[Fact]
		public void AfterOpenAnyRowOfTheGridCanBeShownAndDeleted()
		{
			DeleteProfile();
			StartArguments(null);
			// The file goes in a fresh temporary folder, so no earlier run's file is opened.
			string file = Path.Combine(NewFolder(), "three.cfg");
			frmMain main = new frmMain();
			main.Show();
			ElementStorage storage = Field<ElementStorage>(main, "elementStorage");
			try
			{
				Click(main, "miNew");
				TextBox text = Field<TextBox>(Field<ucTextElementEdit>(main, "ucTextElementEdit1"), "tbText");
				foreach (string word in new[] { "one", "two", "three" })
				{
					// Each click adds an element and makes it current, and the typed word becomes
					// that element's text, so the third element ends on row 2.
					Field<Button>(main, "btnAddText").PerformClick();
					text.Text = word;
				}
				Assert.Equal(2, Field<DataGrid>(main, "dataGrid1").CurrentRowIndex);
				renriren.Command.FileCommands files = Field<renriren.Command.FileCommands>(main, "fileCommands");
				files.DoSave(file);
				Click(main, "miClose");
				// The saved set is reopened after Close, so the rows below come from the file.
				files.DoOpen(file);
				Application.DoEvents();

				Field<DataGrid>(main, "dataGrid1").CurrentRowIndex = 2;
				Application.DoEvents();
				Assert.Equal("three", ((DisplayElementText)storage.CurrentDisplayElement()).Text);
				Assert.Equal("three", text.Text);

				// Delete removes the current row, "three", and the view keeps the other rows in
				// order.
				Field<Button>(main, "btnDelete").PerformClick();
				Assert.Equal(new[] { "one", "two" }, storage.dataView.Cast<System.Data.DataRowView>().Select(row => (string)row["Desc"]));
				Field<DataGrid>(main, "dataGrid1").CurrentRowIndex = 0;
				Application.DoEvents();
				Assert.Equal("one", text.Text);
			}
			finally
			{
				CloseMain(main);
				DeleteProfile();
			}
		}

		[Fact]
		public void StartedWithDiagRespItConnectsEditsDownloadsAndAsksBeforeClosingAChange()
		{
			DeleteProfile();
			// Log files are read from the Logs folder beside the executable.
			string log = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Logs");
			// Disposing the FarEnd kills socat and restores the working folder after the form has
			// closed.
			using (FarEnd device = new FarEnd(1))
			{
				StartArguments(new[] { "DIAG=RESP" });
				frmMain main = new frmMain();
				main.Show();
				// errors are only logged from here on, so no message box waits for an answer
				ApplicationLogger.DisplayError = false;
				DevicePort port = Field<DevicePort>(main, "devicePort");
				try
				{
					Assert.True(Pump(() => main.sbpDeviceStatus.Text == "COM1 : Connection Established"));
					Assert.True(port.ShowDiagnosticForm);
					Assert.True(port.EnableSimulationResponse);

					// Bytes sent while the connection was being made are dropped before the
					// checks.
					device.Clear();
					// Without a new or opened configuration nothing reaches the device, and the
					// refusal is found only in a log file.
					Click(main, "miDownloadAll");
					Assert.Empty(device.Received);
					Assert.Contains(Directory.GetFiles(log).Select(File.ReadAllText),
						text => text.Contains("Unable to execute- port not ready or file not open"));

					Button addText = Field<Button>(main, "btnAddText");
					Assert.False(addText.Enabled);
					Click(main, "miNew");
					Assert.True(addText.Enabled);
					addText.PerformClick();
					Field<TextBox>(Field<ucTextElementEdit>(main, "ucTextElementEdit1"), "tbText").Text = "Hi";

					Click(main, "miDownloadAll");
					Assert.True(Pump(() => device.Received.Length >= 2 + 261 + 2));
					Assert.Equal(new byte[] { 0x07, 0x0A, 0x08, 0, 0, 0x73 }, device.Received.Take(6).ToArray());
					// Skip(263) must yield exactly two bytes, so the whole download is 265 bytes:
					// 2 + 261 + 2.
					Assert.Equal(new byte[] { 0x06, 0x0B }, device.Received.Skip(263).ToArray());

					device.Clear();
					Click(main, "miDownloadSelected");
					Assert.True(Pump(() => device.Received.Length >= 12));
					Assert.Equal(new byte[] { 0x07, 0x45, 0x73, 0, 0, 0, 0, 0, (byte)'H', (byte)'i', 0 }, device.Received.Take(11).ToArray());

					device.Clear();
					Click(main, "miRunInternal");
					Click(main, "miStopInternal");
					Assert.True(Pump(() => device.Received.Length >= 2));
					Assert.Equal(new byte[] { 0x06, 0x07 }, device.Received.Take(2).ToArray());

					// a set too large for the device memory leaves the device as it was
					DisplayElementText element = (DisplayElementText)Field<ElementStorage>(main, "elementStorage").CurrentDisplayElement();
					addText.PerformClick();
					element.Text = new string('x', 1100000);
					device.Clear();
					Click(main, "miDownloadAll");
					// A 1100000-character text exceeds the 1000000 maximum, and Pump must time out
					// after one second with nothing received.
					Assert.False(Pump(() => device.Received.Length > 0, 1000));
					element.Text = "Hi";

					// The canceller is armed before the click because the question is modal and
					// the click returns only after the box closes.
					Func<string> asked = CancelNextMessageBox();
					Click(main, "miClose");
					Assert.Equal("Configuration Has been modified", asked());
					// Cancelling the question leaves the configuration open.
					Assert.True(Field<renriren.Command.FileCommands>(main, "fileCommands").IsOpen);
				}
				finally
				{
					CloseMain(main);
					DeleteProfile();
				}
			}
		}
	}
}
