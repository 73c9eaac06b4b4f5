/*
 * Saves settings and recent files into the XML profile beside the program and reads them back
 * through fresh objects, as a restart would. Both tests start and end by deleting the profile.
 * Configuration.Instance and ConfigurationController.Instance are shared, so the first test puts
 * the values back and disposes the controller in finally.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using renriren.Command;
using renriren.Configuration;
using SerialPorts;
using Xunit;
using static GraphicDisplay.Tests.TestSupport;

namespace GraphicDisplay.Tests
{
	/// <summary>
	/// Settings and recent files kept in the profile beside the program, through the program's own
	/// ConfigurationController, configuration dialog and FileCommands.
	/// </summary>
	public class ProfileTests
	{
		[Fact]
		public void ConfigurationSavedFromTheDialogComesBackAfterARestartAndABadValueFallsBack()
		{
			DeleteProfile();
			Configuration config = Configuration.Instance;
			try
			{
				using (Form form = new Form())
				{
					config.PortConfig = new CustomPortConfig("Link", new CustomPort(form));
					ConfigurationController.Instance.RegisterConfiguration(config);

					using (frmConfiguration dialog = Dialog(config))
					{
						Field<NumericUpDown>(dialog, "nupDeviceMemory").Value = 3;
						Field<CheckBox>(dialog, "cbAdvancedEditing").Checked = true;
						Field<RadioButton>(dialog, "rbMapAddrInHex").Checked = true;
						Field<ComboBox>(dialog, "cbDisplayResolution").SelectedItem = "Res96x64";
						Field<ComboBox>(Field<ucPortConfig>(dialog, "ucPortConfig"), "cbBaud").SelectedItem = "Baud_19200";
						Invoke(dialog, "btnSave_Click", null, null);
					}
					string saved = File.ReadAllText(new AMS.Profile.Xml().Name);
					Assert.Contains("Res96x64", saved);
					Assert.Contains("Baud_19200", saved);

					// a restart starts from the defaults and loads the profile
					config.MemorySizeInMegs = 1;
					config.AdvancedEditing = false;
					config.DisplayMapAddrInHex = false;
					config.DisResolution = Configuration.DisplayResolution.Res128x128;
					config.PortConfig = new CustomPortConfig("Link", new CustomPort(form));
					// Every value was reset to its default first, so the asserts below can only
					// pass if Load reads the values from the profile.
					ConfigurationController.Instance.Load();

					// Three in the memory box comes back as 3,000,000 bytes, and Res96x64 comes
					// back as a MaxWidth of 96.
					Assert.Equal(3000000, config.MemorySizeInBytes);
					Assert.True(config.AdvancedEditing);
					Assert.True(config.DisplayMapAddrInHex);
					Assert.Equal(96, config.MaxWidth);
					Assert.Equal(LineSpeed.Baud_19200, config.PortConfig.BaudRate);
					using (frmConfiguration dialog = Dialog(config))
						Assert.Equal(3, Field<NumericUpDown>(dialog, "nupDeviceMemory").Value);

					// A value that names no resolution makes Load fall back to Res128x128; it does
					// not keep the Res96x64 loaded before it.
					new AMS.Profile.Xml().SetValue("ApplConfig", "DisplayResolution", "nonsense");
					ConfigurationController.Instance.Load();
					Assert.Equal(Configuration.DisplayResolution.Res128x128, config.DisResolution);
					Assert.Equal(128, config.MaxWidth);
				}
			}
			finally
			{
				config.MemorySizeInMegs = 1;
				config.AdvancedEditing = false;
				config.DisplayMapAddrInHex = false;
				config.DisResolution = Configuration.DisplayResolution.Res128x128;
				ConfigurationController.Instance.Dispose();
				DeleteProfile();
			}
		}

		static frmConfiguration Dialog(Configuration config)
		{
			frmConfiguration dialog = new frmConfiguration();
			// The dialog's private config field is set by reflection, and RefreshScreen then fills
			// the controls from it.
			typeof(frmConfiguration).GetField("config", System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.Instance).SetValue(dialog, config);
			Invoke(dialog, "RefreshScreen");
			return dialog;
		}

		[Fact]
		public void ReopenListsTheFiveNewestFilesAfterARestartAndOpensTheOneChosen()
		{
			DeleteProfile();
			try
			{
				FileCommands commands = new FileCommands();
				for (int i = 1; i <= 6; i++)
					commands.DoOpen("file" + i + ".cfg");
				commands.DoSave("saved.cfg");
				commands.DoOpen("file5.cfg");
				commands.SaveConfig();

				FileCommands restarted = new FileCommands();
				MenuItem reopen = new MenuItem();
				restarted.ReOpenAddMenu(reopen);
				// The list shows the newest first and at most five files. Reopening file5 moves it
				// to the top without a second copy, and file1 and file2 drop off the end.
				Assert.Equal(new[] { "file5.cfg", "saved.cfg", "file6.cfg", "file4.cfg", "file3.cfg" },
					reopen.MenuItems.Cast<MenuItem>().Select(item => item.Text));

				string opened = null;
				restarted.OnOpen += delegate(FileCommands sender, string filename, ref bool accept) { opened = filename; };
				// The handler leaves accept as it is, so the open goes through and the restarted
				// commands count as open.
				reopen.MenuItems[3].PerformClick();
				Assert.Equal("file4.cfg", opened);
				Assert.True(restarted.IsOpen);
			}
			finally
			{
				DeleteProfile();
			}
		}
	}
}
