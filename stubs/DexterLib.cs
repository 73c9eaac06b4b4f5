// Stand-in for DexterLib.MediaDetClass, the Windows media detector that no package registry serves,
// with only the members the program calls. It hands the work on to ffprobe and ffmpeg (Debian's
// ffmpeg package): the movie's length from ffprobe, single frames as BMP files from ffmpeg.
using System;
using System.Diagnostics;
using System.Globalization;

namespace DexterLib
{
	public class MediaDetClass
	{
		private string fFilename = "";
		private double fStreamLength = 0;

		/// <summary>
		/// Setting the movie reads its length; a file ffprobe cannot read throws.
		/// </summary>
		public string Filename
		{
			get { return fFilename; }
			set
			{
				string output = Run("ffprobe", string.Format(
					"-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"{0}\"", value));
				double length;
				if (!double.TryParse(output.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out length))
					throw new Exception(string.Format("Not a movie: {0}", value));
				fFilename = value;
				fStreamLength = length;
			}
		}

		/// <summary>
		/// The movie's length in seconds.
		/// </summary>
		public double StreamLength
		{
			get { return fStreamLength; }
		}

		/// <summary>
		/// Writes the frame at streamTime seconds, scaled to width x height, as a BMP file.
		/// </summary>
		public void WriteBitmapBits(double streamTime, int width, int height, string fileName)
		{
			Run("ffmpeg", string.Format(CultureInfo.InvariantCulture,
				"-v error -y -ss {0} -i \"{1}\" -frames:v 1 -s {2}x{3} -pix_fmt bgr24 -f image2 -c:v bmp \"{4}\"",
				streamTime, fFilename, width, height, fileName));
		}

		/// <summary>
		/// Runs the tool and returns what it printed; a failure throws with its error text.
		/// </summary>
		private static string Run(string tool, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(tool, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new Exception(string.Format("{0} failed: {1}", tool, error.Result.Trim()));
				return output;
			}
		}
	}
}
