// Stand-in for the serial-port library behind SerialPorts.CustomPort (classes SerialPort, WithEvents,
// LineSpeed and the settings object behind SerialPort.Cnfg); the display is a device not at hand.
// Its line is a file: port "COMn:" is the file COMn in the working folder, for example a
// pseudo-terminal made by socat. Bytes sent are written to it, bytes read from it are handed to
// RxChar one at a time from a reader thread. Line settings are kept, not applied.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace SerialPorts
{
	public enum LineSpeed
	{
		Baud_110 = 110,
		Baud_300 = 300,
		Baud_600 = 600,
		Baud_1200 = 1200,
		Baud_2400 = 2400,
		Baud_4800 = 4800,
		Baud_9600 = 9600,
		Baud_14400 = 14400,
		Baud_19200 = 19200,
		Baud_38400 = 38400,
		Baud_57600 = 57600,
		Baud_115200 = 115200,
	}

	/// <summary>
	/// The callbacks a port reports through.
	/// </summary>
	public class WithEvents
	{
		public StrnFunc Error;
		public ByteFunc RxChar;
	}

	public class SerialCnfg
	{
		public string PortName = "";
		public LineSpeed BaudRate = LineSpeed.Baud_9600;
		public ByteSize DataBits = ByteSize.Eight;
		public Parity Parity = Parity.None;
		public StopBits StopBits = StopBits.One;
		public bool ReceiveMode = false;

		public void Initialize(int portNr)
		{
			PortName = string.Format("COM{0}:", portNr);
		}
	}

	public class SerialPort
	{
		/// <summary>
		/// One opening of the line; its reader closes the file when the line is closed.
		/// </summary>
		private class Line
		{
			public int fd;
			public volatile bool open = true;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		private const int O_RDWR = 2, O_NOCTTY = 0x100, O_CLOEXEC = 0x80000, POLLIN = 1, EINTR = 4, TCIFLUSH = 0;

		[DllImport("libc", SetLastError = true)]
		private static extern int open(string path, int flags);
		[DllImport("libc")]
		private static extern int close(int fd);
		[DllImport("libc", SetLastError = true)]
		private static extern unsafe IntPtr read(int fd, byte* buf, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		private static extern unsafe IntPtr write(int fd, byte* buf, IntPtr count);
		[DllImport("libc")]
		private static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
		[DllImport("libc")]
		private static extern int tcflush(int fd, int queue);

		public readonly SerialCnfg Cnfg = new SerialCnfg();
		private readonly WithEvents events;
		private Line line = null;

		public SerialPort(WithEvents _events)
		{
			events = _events;
		}

		private static string FileName(string portName)
		{
			return portName.TrimEnd(':');
		}

		public bool Available(string portName)
		{
			return File.Exists(FileName(portName));
		}

		public bool IsOpen
		{
			get { return line != null; }
		}

		public bool Open(SerialCnfg cnfg)
		{
			Close();
			int fd = open(FileName(cnfg.PortName), O_RDWR | O_NOCTTY | O_CLOEXEC);
			if (fd < 0)
			{
				ReportError(string.Format("Unable to open {0} (error {1})", cnfg.PortName, Marshal.GetLastWin32Error()));
				return false;
			}
			Line opened = new Line();
			opened.fd = fd;
			line = opened;
			Thread reader = new Thread(delegate() { Read(opened); });
			reader.IsBackground = true;
			reader.Start();
			return true;
		}

		/// <summary>
		/// Returns at once; the reader sees the line closed within a tenth of a second and closes
		/// the file.
		/// </summary>
		public void Close()
		{
			if (line != null)
				line.open = false;
			line = null;
		}

		/// <summary>
		/// Drops bytes received and not yet read.
		/// </summary>
		public void Flush()
		{
			Line current = line;
			if (current != null)
				tcflush(current.fd, TCIFLUSH);
		}

		public uint Send(byte[] buf)
		{
			return Send(buf, buf.Length);
		}

		public uint Send(byte buf)
		{
			return Send(new byte[] { buf }, 1);
		}

		public uint Send(string str)
		{
			return Send(System.Text.Encoding.ASCII.GetBytes(str));
		}

		public unsafe uint Send(byte[] buf, int len)
		{
			Line current = line;
			if (current == null || len <= 0)
				return 0;
			int sent = 0;
			fixed (byte* pbuf = &buf[0])
			{
				while (sent < len)
				{
					int n = (int)write(current.fd, pbuf + sent, (IntPtr)(len - sent));
					if (n < 0 && Marshal.GetLastWin32Error() == EINTR)
						continue;
					if (n <= 0)
					{
						ReportError(string.Format("Write to {0} failed", Cnfg.PortName));
						break;
					}
					sent += n;
				}
			}
			return (uint)sent;
		}

		private unsafe void Read(Line current)
		{
			byte[] buf = new byte[256];
			PollFd[] fds = new PollFd[1];
			fds[0].fd = current.fd;
			fds[0].events = POLLIN;
			try
			{
				while (current.open)
				{
					if (poll(fds, 1, 100) <= 0 || !current.open)
						continue;
					int n;
					fixed (byte* pbuf = &buf[0])
						n = (int)read(current.fd, pbuf, (IntPtr)buf.Length);
					if (n <= 0)
					{
						// The far end is gone or the call was interrupted: wait and look again.
						Thread.Sleep(100);
						continue;
					}
					for (int i = 0; i < n && current.open; i++)
						if (events.RxChar != null)
							events.RxChar(new byte[] { buf[i] });
				}
			}
			catch (Exception e)
			{
				ReportError(e.Message);
			}
			finally
			{
				close(current.fd);
			}
		}

		private void ReportError(string message)
		{
			if (events.Error != null)
				events.Error(message);
		}
	}
}
