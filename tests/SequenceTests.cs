/*
 * Builds display elements in an ElementStorage bound to a grid and to a form's currency manager.
 * It edits them through their panels or properties and checks the grid row, the memory figure and
 * the byte stream each one gives. NewStorage, Host and Stream are the shared setup: a storage
 * joined to the form, an edit panel placed as frmMain places it, and an element's stream cut to
 * its length. The later tests cover inserting, deleting, and saving and reopening a sequence file.
 */
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static GraphicDisplay.Tests.TestSupport;

namespace GraphicDisplay.Tests
{
	/// <summary>
	/// The sequence as frmMain joins it: ElementStorage bound through a form's BindingContext, and
	/// the edit panels writing the elements back into the grid rows.
	/// </summary>
	public class SequenceTests
	{
		static ElementStorage NewStorage(Form form)
		{
			ElementStorage storage = new ElementStorage();
			storage.BindToGrid(new DataGrid(), Configuration.Instance);
			// The currency manager is taken from the form's BindingContext for the storage's data
			// view, so the current row and element follow that form.
			storage.currencyManager = (CurrencyManager)form.BindingContext[storage.dataView];
			return storage;
		}

		/// <summary>
		/// Puts the panel on the form the way frmMain hosts it, inside a panel of its own.
		/// </summary>
		static T Host<T>(Form form, T editPanel) where T : Control
		{
			Panel host = new Panel();
			host.Controls.Add(editPanel);
			form.Controls.Add(host);
			return editPanel;
		}

		static byte[] Stream(DisplayElement element)
		{
			// 200,000 bytes holds the largest stream here, four animated frames of 24,585 bytes
			// each; only the first len bytes are returned.
			byte[] buffer = new byte[200000];
			int len = 0;
			element.GetByteStream(buffer, 0, ref len);
			return buffer.Take(len).ToArray();
		}

		[Fact]
		public void TextTypedColouredMovedAndLoopedShowsInTheRowAndTheByteStream()
		{
			// the panel of a form that has closed no longer takes part
			using (Form earlier = new Form())
			{
				// Creating and editing an element after this form is disposed must not reach the
				// disposed panel; the test fails if anything throws.
				Host(earlier, new ucTextElementEdit());
				NewStorage(earlier).CreateNewDisplayElement(DisplayElementText.ElementType).EditDisplay();
			}
			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				ucTextElementEdit panel = Host(form, new ucTextElementEdit());
				DisplayElementText text = (DisplayElementText)storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				text.colour = Color.Red;
				text.EditDisplay();

				Field<TextBox>(panel, "tbText").Text = "Hi";
				Field<NumericUpDown>(panel, "udLeft").Value = 2;
				Field<NumericUpDown>(panel, "udTop").Value = 1;
				Field<NumericUpDown>(panel, "udDelay").Value = 100;
				Field<CheckBox>(panel, "cbClearDisplay").Checked = true;
				Field<ComboBox>(panel, "cbLoop").Text = DisplayElement.LoopStart;
				Field<NumericUpDown>(panel, "nupLoopCnt").Value = 3;

				// The panel's controls write straight into the current grid row: Desc holds the
				// text, LoopDisplay holds the loop start with its count of 3, and the location
				// columns hold shorts.
				DataRow row = storage.CurrentDataRow();
				Assert.Equal("Hi", row["Desc"]);
				Assert.Equal("Start(3)", row["LoopDisplay"]);
				Assert.Equal((short)2, row["LocationX"]);
				Assert.Equal((short)1, row["LocationY"]);
				// 2 characters + text header 6, delay 2, clear 1, loop start 2
				Assert.Equal("13", Field<TextBox>(panel, "tbMemory").Text);
				Assert.Equal(new byte[] { 0x45, 0x0D, 3, 0x73, 2, 1, 0, 0x00, 0xF8, (byte)'H', (byte)'i', 0, 0x04, 100, 0 },
					Stream(text));

				// 22 characters a line: the second line's text is not drawn on the first
				Field<TextBox>(panel, "tbText").Text = new string('i', 22) + new string('W', 20);
				// With 22 characters a line, the 22 narrow i's fill the first line and the 20 W's
				// wrap. On the row at y = 10, each pixel from x = 120 to x = 399 must match the
				// background colour taken at (399, 0).
				using (Bitmap preview = new Bitmap(400, 40))
				{
					using (Graphics g = Graphics.FromImage(preview))
						Invoke(panel, "pnlFormattedImage_Paint", null, new PaintEventArgs(g, new Rectangle(0, 0, 400, 40)));
					Color background = preview.GetPixel(399, 0);
					Assert.All(Enumerable.Range(120, 280), x => Assert.Equal(background, preview.GetPixel(x, 10)));
				}
			}
		}

		[Fact]
		public void StillImageLoadsWithPreviewsRoundedWidthAndEightBitPixels()
		{
			using (Form form = new Form())
			{
				string picture = MakeJpeg(NewFolder(), 200, 150);
				ElementStorage storage = NewStorage(form);
				ucStillImageDE panel = Host(form, new ucStillImageDE());
				DisplayElementStillImage image = (DisplayElementStillImage)storage.CreateNewDisplayElement(DisplayElementStillImage.ElementType);
				image.ImageFileName = picture;
				image.EditDisplay();

				Field<NumericUpDown>(panel, "udWidth").Value = 66;
				Field<RadioButton>(panel, "rbPixel8").PerformClick();

				Assert.NotNull(Field<PictureBox>(panel, "pnlOriginalImage").Image);
				Assert.Equal(DisplayElementImage.PixelQuality.Pixel8, image.pixelQuality);
				Assert.Equal(picture, storage.CurrentDataRow()["ImageName"]);
				byte[] stream = Stream(image);
				// 66 is cut to 64 pixels, 150 * 64 / 200 = 48 rows, one byte a pixel after the header
				Assert.Equal(new byte[] { 0x49, 0, 0, 64, 48, 8 }, stream.Take(6).ToArray());
				Assert.Equal(6 + 64 * 48, stream.Length);
				Assert.Equal(0xE0, stream[6]);
				// The memory figure is the stream length plus 2: 3,078 + 2 = 3,080.
				Assert.Equal((6 + 64 * 48 + 2).ToString(), Field<TextBox>(panel, "tbMemory").Text);
				// Streaming the same element a second time gives the same bytes.
				Assert.Equal(stream, Stream(image));

				// a file that does not load leaves no name, and another can be chosen after it
				image.ImageFileName = picture + ".missing";
				// LoadDynamicStores rejects the missing file and clears the name, and assigning
				// the good name again must still work.
				image.LoadDynamicStores(true);
				Assert.Equal("", image.ImageFileName);
				image.ImageFileName = picture;
			}
		}

		[Fact]
		public void AnimatedGifShowsItsFrameCountOffersRepeatAndStreamsEveryFrame()
		{
			using (Form form = new Form())
			{
				string gif = Path.Combine(NewFolder(), "moving.gif");
				// The palette filters limit the GIF to 16 colours, and one second at 4 frames a
				// second gives the 4 frames the panel counts.
				Run("ffmpeg", "-v error -f lavfi -i testsrc=duration=1:size=80x60:rate=4 -vf \"split[a][b];[a]palettegen=max_colors=16[p];[b][p]paletteuse\" \"" + gif + "\"");
				ElementStorage storage = NewStorage(form);
				ucAnimatedImage panel = Host(form, new ucAnimatedImage());
				DisplayElementAnimatedGIF animated = (DisplayElementAnimatedGIF)storage.CreateNewDisplayElement(DisplayElementAnimatedGIF.ElementType);
				animated.ImageFileName = gif;
				animated.Delay = 100;
				animated.EditDisplay();

				Assert.Equal("4", Field<TextBox>(panel, "tbFrameCnt").Text);
				Assert.Contains(DisplayElement.LoopRepeat, Field<ComboBox>(panel, "cbLoop").Items.Cast<string>());
				// a repeat takes the loop start and the loop end
				int[] sizes = new[] { DisplayElement.LoopNone, DisplayElement.LoopStart, DisplayElement.LoopEnd, DisplayElement.LoopRepeat }
					.Select(loop => { animated.LoopControl = loop; return animated.ElementSize(); }).ToArray();
				// Repeat = start + end − none, so a repeat costs exactly the loop-start bytes plus
				// the loop-end bytes on top of the plain element.
				Assert.Equal(sizes[1] + sizes[2] - sizes[0], sizes[3]);
				animated.LoopControl = DisplayElement.LoopNone;
				byte[] stream = Stream(animated);
				// each frame: 128 x 96 pixels at two bytes, its header, then a 3-byte delay
				int frame = 6 + 128 * 96 * 2 + 3;
				Assert.Equal(4 * frame, stream.Length);
				for (int i = 0; i < 4; i++)
				{
					Assert.Equal(new byte[] { 0x49, 0, 0, 128, 96, 16 }, stream.Skip(i * frame).Take(6).ToArray());
					// Each frame ends with 0x04 and then the delay, 100, as its low and high
					// bytes, the same three bytes that end the text element's stream.
					Assert.Equal(new byte[] { 0x04, 100, 0 }, stream.Skip((i + 1) * frame - 3).Take(3).ToArray());
				}
			}
		}

		[Fact]
		public void NewElementTakesTheCurrentOnesSettingsAndSitsRightAfterIt()
		{
			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				DisplayElement first = storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				first.Delay = 200;
				first.ClearDisplay = true;
				first.Location = new Point(1, 2);
				DisplayElement last = storage.CreateNewDisplayElement(DisplayElementStillImage.ElementType);
				// InitialiseCurrencyPosition makes first the current element again, so the next
				// element is inserted after it and not after last.
				storage.InitialiseCurrencyPosition(first);

				DisplayElement inserted = storage.CreateNewDisplayElement(DisplayElementAnimatedGIF.ElementType);

				// The insert renumbers the sequence, pushing last to 3 in both the element and its
				// row's short Sequence column. The new element copies the delay, the clear flag
				// and the location from first and becomes current.
				Assert.Equal(new[] { 1, 2, 3 }, new[] { first.Sequence, inserted.Sequence, last.Sequence });
				Assert.Equal((short)3, last.datarow["Sequence"]);
				Assert.Equal(200, inserted.Delay);
				Assert.True(inserted.ClearDisplay);
				Assert.Equal(new Point(1, 2), inserted.Location);
				Assert.Same(inserted, storage.CurrentDisplayElement());
			}
		}

		[Fact]
		public void DeleteRemovesTheCurrentElementFromGridAndList()
		{
			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				DisplayElement first = storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				DisplayElement second = storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				// CreateNewDisplayElement leaves the new element current, so DeleteRow removes the
				// second element.
				Assert.Same(second, storage.CurrentDisplayElement());

				storage.DeleteRow();

				Assert.Equal(1, storage.dataTable.Rows.Count);
				Assert.Same(first, storage.FindElementFromRow(storage.dataTable.Rows[0]));
				// With only first left, the storage's memory size equals first's size.
				Assert.Equal(first.ElementSize(), storage.MemorySize());
			}
		}

		[Fact]
		public void DeletingAnOpenedElementIsAChangeAndTheSavedFileLosesIt()
		{
			string file = Path.Combine(NewFolder(), "sequence.cfg");
			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				storage.CreateNewDisplayElement(DisplayElementStillImage.ElementType);
				storage.SaveXMLFile(file);
				// After the round trip nothing counts as changed, so IsChanges can only be true
				// because of the deletion. The text row is current after loading and is the one
				// removed.
				storage.LoadXMLFile(file);

				storage.DeleteRow();
				Assert.True(storage.IsChanges());
				storage.SaveXMLFile(file);
				storage.LoadXMLFile(file);

				Assert.Equal(new object[] { DisplayElementStillImage.ElementType }, storage.dataView.Cast<DataRowView>().Select(row => row["Type"]));
			}
		}

		[Fact]
		public void SavedSequenceOpensWithTheSameRowsRenumberedAndSkipsABadRow()
		{
			string folder = NewFolder();
			string file = Path.Combine(folder, "sequence.cfg");
			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				DisplayElementText text = (DisplayElementText)storage.CreateNewDisplayElement(DisplayElementText.ElementType);
				text.Text = "Hello";
				text.Location = new Point(3, 4);
				text.LoopControl = DisplayElement.LoopEnd;
				text.FillRowFromDisplayElement();
				DisplayElementStillImage image = (DisplayElementStillImage)storage.CreateNewDisplayElement(DisplayElementStillImage.ElementType);
				image.ImageFileName = MakeJpeg(folder, 40, 40);
				image.FillRowFromDisplayElement();
				Assert.True(storage.IsChanges());
				storage.SaveXMLFile(file);
				Assert.False(storage.IsChanges());
			}
			// a row of an unknown type between the two, and IDs that do not follow the rows
			string xml = File.ReadAllText(file).Replace("<ID>0</ID>", "<ID>7</ID>");
			// The search starts at the end of the first Elements block, so the bogus row lands
			// between the text and the image.
			int second = xml.IndexOf("<Elements>", xml.IndexOf("</Elements>"));
			xml = xml.Insert(second, "<Elements><ID>9</ID><Type>Bogus</Type></Elements>");
			File.WriteAllText(file, xml);

			using (Form form = new Form())
			{
				ElementStorage storage = NewStorage(form);
				storage.LoadXMLFile(file);

				DataRowCollection rows = storage.dataTable.Rows;
				// Loading renumbers the row references 0, 1, 2 in row order, whatever IDs the file
				// held. The unknown type keeps its row but gets no element, and the image still
				// gets sequence 2.
				Assert.Equal(new[] { 0, 1, 2 }, rows.Cast<DataRow>().Select(ElementStorage.GetRefFromRow));
				DisplayElementText text = (DisplayElementText)storage.FindElementFromRow(rows[0]);
				Assert.Equal("Hello", text.Text);
				Assert.Equal(new Point(3, 4), text.Location);
				Assert.Equal(DisplayElement.LoopEnd, text.LoopControl);
				Assert.Null(storage.FindElementFromRow(rows[1]));
				DisplayElementStillImage image = (DisplayElementStillImage)storage.FindElementFromRow(rows[2]);
				Assert.Equal(2, image.Sequence);
				Assert.EndsWith("picture.jpg", image.ImageFileName);
				// Renumbering during the load is not counted as a change.
				Assert.False(storage.IsChanges());
			}
		}
	}
}
