/*
 * Drives a DevicePort opened on COM7 against a FarEnd that plays the display, and checks each byte
 * the far end receives against the ACK or NAK it writes back. Open and Connect give the link tests
 * one starting point: Lock Baud is sent and, for Connect, answered, and the bytes received so far
 * are cleared. Stop ends each link test. The last test checks page framing and the memory limit
 * without a port.
 */
using System.Linq;
using System.Windows.Forms;
using SerialPorts;
using Xunit;
using static GraphicDisplay.Tests.TestSupport;

namespace GraphicDisplay.Tests
{
	/// <summary>
	/// DevicePort as frmMain creates it, over the serial stand-in and a socat pseudo-terminal whose
	/// far end plays the display.
	/// </summary>
	public class DeviceLinkTests
	{
		const byte ACK = 0x06, NAK = 0x15;

		/// <summary>
		/// Opens the port on COM7 as frmMain does; the far end receives Lock Baud.
		/// </summary>
		static DevicePort Open(Form form, FarEnd device, bool simulate)
		{
			form.Show();
			DevicePort port = new DevicePort(form);
			port.EnableSimulationResponse = simulate;
			CustomPortConfig config = new CustomPortConfig("Link", port);
			config.ComPortNr = 7;
			port.Open(config);
			Assert.True(Pump(() => device.Received.Length > 0));
			Assert.Equal(new byte[] { 0x55 }, device.Received);
			return port;
		}

		/// <summary>
		/// Opens the port and answers Lock Baud from the far end.
		/// </summary>
		static DevicePort Connect(Form form, FarEnd device, bool simulate)
		{
			DevicePort port = Open(form, device, simulate);
			// When simulating, the far end stays silent, and the port is expected to become ready
			// from its own simulated answer.
			if (!simulate)
				device.Write(ACK);
			Assert.True(Pump(() => port.IsReadyToDownload));
			device.Clear();
			return port;
		}

		static void Stop(DevicePort port)
		{
			port.Close();
			// RXTimer is stopped by hand after Close, so it does not keep ticking once the test's
			// form is disposed.
			Field<Timer>(port, "RXTimer").Stop();
		}

		[Fact]
		public void LockBaudAnsweredConnectsAndAQueuedDownloadGoesOutOneAckAtATime()
		{
			using (FarEnd device = new FarEnd(7))
			using (Form form = new Form())
			{
				string status = "";
				DevicePort port = Open(form, device, false);
				port.OnLineStatus += delegate(string line) { status = line; };
				Assert.False(port.IsReadyToDownload);

				device.Write(ACK);
				Assert.True(Pump(() => port.IsReadyToDownload));
				Assert.Equal("COM7 : Connection Established", status);

				device.Clear();
				IFrameBuffer buffer = new IFrameBuffer();
				DisplayElementText text = new DisplayElementText();
				text.Text = "Hi";
				buffer.LoadDisplayElement(text);
				buffer.CompleteBuffer();
				IFrameCommand[] commands = { new RunExternalCodeItem(), buffer[0], new RunInternalCodeItem() };
				foreach (IFrameCommand command in commands)
					port.TransmitCmd(new IFrameTXItem(command));

				int expected = 0;
				// A command goes out only after the previous one's ACK. The count grows by 1, 261
				// and 1, to totals of 1, 262 and 263, and the equality check shows nothing more
				// was sent early.
				foreach (int length in new[] { 1, 261, 1 })
				{
					expected += length;
					Assert.True(Pump(() => device.Received.Length >= expected));
					Assert.Equal(expected, device.Received.Length);
					device.Write(ACK);
				}
				// with the queue empty the link goes back to idle and says Connected
				Assert.True(Pump(() => device.Received.Length == expected + 1));
				byte[] received = device.Received;
				Assert.Equal(0x07, received[0]);
				Assert.Equal(new byte[] { 0x08, 0, 0, 0x73, 0, 0, 0, 0, 0, (byte)'H', (byte)'i', 0, 0x05 },
					received.Skip(1).Take(13).ToArray());
				// Bytes 262 and 263 are the last run command and then the byte sent on going idle.
				Assert.Equal(new byte[] { 0x06, 0x0B }, received.Skip(262).ToArray());
				Stop(port);
			}
		}

		[Fact]
		public void NakResendsTheQueueHeadAndTheThirdResetsTheLink()
		{
			using (FarEnd device = new FarEnd(7))
			using (Form form = new Form())
			{
				DevicePort port = Connect(form, device, false);
				port.TransmitCmd(new IFrameTXItem(new ClearCodeItem()));
				for (int sent = 1; sent <= 3; sent++)
				{
					Assert.True(Pump(() => device.Received.Length >= sent));
					device.Write(NAK);
				}
				Assert.True(Pump(() => device.Received.Length >= 4));
				// The first two NAKs bring resends of the same 0x45, and the third brings Lock
				// Baud, 0x55, after which the port is no longer ready.
				Assert.Equal(new byte[] { 0x45, 0x45, 0x45, 0x55 }, device.Received);
				Assert.False(port.IsReadyToDownload);
				Stop(port);
			}
		}

		[Fact]
		public void DiagnosticFormShowsTheLinesAndItsRespondButtonSendsAGeneratedError()
		{
			using (FarEnd device = new FarEnd(7))
			using (Form form = new Form())
			{
				DevicePort port = Connect(form, device, true);
				FrmCommDiagnostic diagnostic = Field<FrmCommDiagnostic>(port, "DiagForm");
				TextBox lines = Field<TextBox>(diagnostic, "tbInterface");
				Assert.Equal(new[] { "RX:06 ", "TX(1)55 " }, lines.Lines.Take(2));

				port.EnableSimulationResponse = false;
				Field<CheckBox>(diagnostic, "cbGenError").Checked = true;
				port.TransmitCmd(new IFrameTXItem(new ClearCodeItem()));
				Assert.True(Pump(() => device.Received.Length == 1));
				Field<Button>(diagnostic, "btSingleResponse").PerformClick();
				Assert.True(Pump(() => device.Received.Length == 2));
				Assert.Equal(new byte[] { 0x45, 0x45 }, device.Received);
				// The lines read newest first: the button's generated answer logs as RX 15, a NAK,
				// and the command goes out again.
				Assert.Equal(new[] { "TX(1)45 ", "RX:15 ", "TX(1)45 " }, lines.Lines.Take(3));
				Stop(port);
			}
		}

		[Fact]
		public void PagesCarryAChecksumAndMustStayUnderTheDeviceMemory()
		{
			IFrameBuffer buffer = new IFrameBuffer();
			// A page holds 256 one-byte commands, so 4095 * 256 commands give 4095 pages, and one
			// more opens page 4096, which no longer fits a memory of 1.
			for (int i = 0; i < 4095 * 256; i++)
				buffer.LoadIFrameCommand(new ClearCodeItem());
			Assert.Equal(4095, buffer.PageCount);
			Assert.True(buffer.DoesPagesFitInDeviceMem(1));
			buffer.LoadIFrameCommand(new ClearCodeItem());
			Assert.Equal(4096, buffer.PageCount);
			Assert.False(buffer.DoesPagesFitInDeviceMem(1));
			Assert.True(buffer.DoesPagesFitInDeviceMem(2));

			byte[] frame = new byte[300];
			int len = 0;
			buffer[4095].GetByteStream(frame, 0, ref len);
			Assert.Equal(261, len);
			Assert.Equal(new byte[] { 0x08, 0xFF, 0x0F, 0x45 }, frame.Take(4).ToArray());
			// The frame is 0x08, the page number low byte first, 256 data bytes, then a 16-bit
			// checksum that brings frame[1] to frame[258] plus itself to zero.
			int sum = frame.Skip(1).Take(258).Sum(b => b) + frame[259] + (frame[260] << 8);
			Assert.Equal(0, sum & 0xFFFF);
			Assert.Throws<System.Exception>(() => buffer[4096]);
		}
	}
}
