using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static GraphicDisplay.Tests.TestSupport;

namespace GraphicDisplay.Tests
{
	public class MovieTests
	{
		[Fact]
		public void MovieGivesOneFramePerDelayInItsPanelAndStreamsEachAndABadFileLeavesItUsable()
		{
			string folder = NewFolder();
			string movie = Path.Combine(folder, "test.avi");
			// A 3-second clip at a 500 ms delay gives 3000 / 500 = 6 frames.
			Run("ffmpeg", "-v error -f lavfi -i testsrc=duration=3:size=320x240:rate=10 \"" + movie + "\"");
			using (Form form = new Form())
			{
				Panel host = new Panel();
				ucMovieDE panel = new ucMovieDE();
				host.Controls.Add(panel);
				form.Controls.Add(host);
				DisplayElementMovie element = new DisplayElementMovie();
				element.Delay = 500;
				element.ImageFileName = movie;
				element.EditDisplay();

				Assert.Equal("6", Field<TextBox>(panel, "tbFrameCnt").Text);
				byte[] stream = new byte[400000];
				int len = 0;
				element.GetByteStream(stream, 0, ref len);
				// Each frame is a 6-byte header plus 128 * 96 * 2 pixel bytes plus 3 delay bytes,
				// 24,585 bytes in all.
				int frame = 6 + 128 * 96 * 2 + 3;
				Assert.Equal(6 * frame, len);
				for (int i = 0; i < 6; i++)
					Assert.Equal(new byte[] { 0x49, 0, 0, 128, 96, 16 }, stream.Skip(i * frame).Take(6).ToArray());
				// the frames are taken at different times of the movie
				Assert.NotEqual(stream.Skip(6).Take(frame - 9), stream.Skip(5 * frame + 6).Take(frame - 9));

				// a clip shorter than a second gives a frame for each delay in it
				string clip = Path.Combine(folder, "clip.avi");
				Run("ffmpeg", "-v error -f lavfi -i testsrc=duration=0.5:size=320x240:rate=10 \"" + clip + "\"");
				element.Delay = 250;
				element.ImageFileName = clip;
				element.LoadDynamicStores(true);
				Assert.Equal(2, element.GetFrameCount());

				element.ImageFileName = movie + ".txt";
				File.WriteAllText(element.ImageFileName, "no movie");
				element.LoadDynamicStores(true);
				Assert.Equal("", element.ImageFileName);
				Assert.Equal(0, element.GetFrameCount());
				panel.ClearLastDisplay();
			}
		}
	}
}
