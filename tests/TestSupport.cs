using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The forms, the profile file and the working folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicDisplay.Tests
{
	static class TestSupport
	{
		/// <summary>
		/// Runs the message loop until the condition holds or the time is up.
		/// </summary>
		public static bool Pump(Func<bool> until, int milliseconds = 5000)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!until() && watch.ElapsedMilliseconds < milliseconds)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
			return until();
		}

		public static T Field<T>(object owner, string name)
		{
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (field != null)
					return (T)field.GetValue(owner);
			}
			throw new MissingFieldException(owner.GetType().Name, name);
		}

		public static void Invoke(object owner, string method, params object[] arguments)
		{
			owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "gd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static void Run(string tool, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(tool, arguments);
			info.UseShellExecute = false;
			using (Process process = Process.Start(info))
			{
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
			}
		}

		/// <summary>
		/// A picture with a stated resolution, as cameras and editors write them.
		/// </summary>
		public static string MakeJpeg(string folder, int width, int height)
		{
			string path = Path.Combine(folder, "picture.jpg");
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
			{
				bitmap.SetResolution(72, 72);
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
					g.Clear(System.Drawing.Color.Red);
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			return path;
		}

		/// <summary>
		/// FileCommands writes the recent files when it is finalized, so earlier tests' ones are
		/// finalized first.
		/// </summary>
		public static void DeleteProfile()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			File.Delete(new AMS.Profile.Xml().Name);
		}
	}

	/// <summary>
	/// A serial line made by socat in a new working folder: the program's end is the file COMn, the
	/// far end is read and written by the test.
	/// </summary>
	sealed class FarEnd : IDisposable
	{
		readonly Process socat;
		readonly string oldFolder = Environment.CurrentDirectory;
		readonly FileStream reader;
		readonly FileStream writer;
		readonly List<byte> received = new List<byte>();

		public FarEnd(int portNr)
		{
			Environment.CurrentDirectory = TestSupport.NewFolder();
			ProcessStartInfo info = new ProcessStartInfo("socat",
				string.Format("pty,link=COM{0},raw,echo=0 pty,link=device,raw,echo=0", portNr));
			info.UseShellExecute = false;
			socat = Process.Start(info);
			Assert.True(TestSupport.Pump(() => File.Exists("device") && File.Exists("COM" + portNr)));
			reader = new FileStream("device", FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			writer = new FileStream("device", FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
			Thread thread = new Thread(Read);
			thread.IsBackground = true;
			thread.Start();
		}

		void Read()
		{
			byte[] buf = new byte[4096];
			try
			{
				int n;
				while ((n = reader.Read(buf, 0, buf.Length)) > 0)
					lock (received)
						for (int i = 0; i < n; i++)
							received.Add(buf[i]);
			}
			catch (Exception) {}
		}

		public byte[] Received
		{
			get { lock (received) return received.ToArray(); }
		}

		public void Clear()
		{
			lock (received) received.Clear();
		}

		public void Write(byte b)
		{
			writer.WriteByte(b);
			writer.Flush();
		}

		public void Dispose()
		{
			socat.Kill();
			socat.WaitForExit();
			Environment.CurrentDirectory = oldFolder;
		}
	}
}
