/*
 * Serialises display content into byte frames for the device: a text element, a 256-byte download
 * page with a checksum, and an image element as raw pixels. Each GetByteStream writes at a
 * caller-given start offset in a shared buffer and returns the bytes written through len. The
 * multiple-frame variants append a SendDelay block after each frame. ByteArrayManager supplies
 * pointer-based helpers that write a 16-bit value in machine byte order and a string as one byte
 * per character.
 */
using System;
using System.Drawing;
using renriren.Common;
using System.Windows.Forms;

namespace GraphicDisplay
{
     /// <summary>
     /// Takes a snapshot of the element's position, font, text and colour at construction, so later
     /// edits to the element are not sent.
     /// </summary>
     public class TextCodeItem : IFrameGraphicCommand
    {
          public static readonly int FrameLength = 6;
	    protected readonly byte Column;
	    protected readonly byte Row;
	    protected readonly byte FontSize;
	    readonly Color colour;
	    readonly string Text;
	    readonly DisplayElementText element;

	    public TextCodeItem(DisplayElementText _element)
		    : base(115, 10, "Text")
	    {
		    
                element = _element;
		    // Location values are cast to byte, keeping only the low 8 bits, so 300 becomes 44.
		    Column = (byte)element.Location.X;
		    Row = (byte)element.Location.Y;
		    FontSize = (byte)(element.LargeFont ? 2 : 0);
		    Text = element.Text;
		    colour = element.colour;
	    }

        /// <summary>
        /// The layout is command, column, row, font size, two colour bytes, one byte per character,
        /// then a 0 terminator; "Hi" gives 6 + 2 + 1 = 9 bytes.
        /// </summary>
        public override void GetByteStream(byte[] buf, int start, ref int len)
	    {
		    int i = start;

		    buf[i++] = Command;
		    buf[i++] = Column;
		    buf[i++] = Row;
		    buf[i++] = FontSize;
		    ushort colour16 = translateColour16(colour);
		    ByteArrayManager.CopyShorttoByteArray(buf, i, colour16);
		    i += 2;

		    ByteArrayManager.CopyTexttoByteArray(buf, i, Text);
		    i += Text.Length;

		    buf[i++] = 0;
		    len = i - start;
	    }


        /// <summary>
        /// Writes the text frame followed by a delay block built from the element's Delay; len
        /// covers both.
        /// </summary>
        public override void GetByteStreamMultipleFrames(byte[] buf, int start, ref int len)
        {

            int tmp = 0;

            int starttmp = start;

            GetByteStream(buf, starttmp, ref tmp);
            starttmp += tmp;
            tmp = 0;

            SendDelay(element.Delay, buf, starttmp, ref tmp);
            starttmp += tmp;

            len = starttmp - start;
           
        }
    }

     /// <summary>
     /// A 256-byte slice of the download image, framed as command, page number, data and a 16-bit
     /// checksum: 261 bytes in all.
     /// </summary>
     public class DownloadPage : IFrameCommand
     {

           public static readonly int BufLen = 256;
         public readonly ushort PageNumber;

        protected readonly byte[] PageData;

	    /// <summary>
	    /// Sums the bytes in [start, end) and negates the total, giving -300 for bytes that sum to
	    /// 300.
	    /// </summary>
	    public int CalculateChecksum(byte[] data, int start, int end)
	    {
		    int checksum = 0;
		    for (int i = start; i < end; i++)
		    {
			    checksum += data[i];
		    }
		    return -checksum;
	    }

        /// <summary>
        /// Copies BufLen bytes from _PageData beginning at start; the source must hold start + 256
        /// bytes or the indexing throws.
        /// </summary>
        public DownloadPage(ushort _PageNumber, byte[] _PageData, int start)
            : base(0x08, 20, "Page" + _PageNumber.ToString())
	    {
            PageNumber = _PageNumber;
		    PageData = new byte[BufLen];

		    for (int i = 0; i < BufLen; i++)
		    {
			    PageData[i] = _PageData[start++];
		    }
	    }

        public override void GetByteStream(byte[] buf, int start, ref int len)
	    {
		    int i = start;
		    buf[i++] = Command;
		    ByteArrayManager.CopyShorttoByteArray(buf, i, PageNumber);
		    i += 2;

		    for (int j = 0; j < BufLen; j++, i++)
			    buf[i] = PageData[j];

		    // The checksum covers the page number and data but not the command byte. Casting to
		    // ushort keeps the low 16 bits of the negated sum, so a sum of 300 becomes 65236, and
		    // the covered bytes plus the checksum total 65536, which is zero modulo 65536.
		    int checksum = CalculateChecksum(buf, start + 1, i);
		    ByteArrayManager.CopyShorttoByteArray(buf, i, (ushort)checksum);
		    i += 2;

		    len = i - start;
	    }
    }

    partial class ByteArrayManager
    {
	    /// <summary>
	    /// Each char is cast to byte, keeping its low 8 bits. Writes go through a pointer without
	    /// bounds checks, so the caller must leave Text.Length bytes from pos, and buf must be
	    /// non-empty because &amp;buf[0] is taken.
	    /// </summary>
	    public unsafe static void CopyTexttoByteArray(byte[] buf, int pos, string Text)
	    {
		    fixed (byte* pbuf = &buf[0])
		    {
			    byte* ptr = pbuf + pos;

			    foreach (char key in Text)
			    {
				    *ptr++ = (byte) key;
			    }
		    }
	    }

	    /// <summary>
	    /// Writes the two bytes of value at pos in the machine's byte order (low byte first on x86
	    /// and Arm).
	    /// </summary>
	    public unsafe static void CopyShorttoByteArray(byte[] buf, int pos, ushort value)
	    {
		    fixed (byte* pbuf = &buf[0])
		    {
			    // Writes through a ushort pointer at any byte offset, so pos + 1 must lie inside
			    // buf.
			    ushort* ptr = (ushort*)(pbuf + pos);
			    *ptr = value;
		    }
	    }
    }//class ByteArrayManager


    /// <summary>
    /// Sends an image element as one frame per image frame, each holding a header and every pixel
    /// in 8-bit or 16-bit colour.
    /// </summary>
    public class ImageCodeItem : IFrameGraphicCommand
    {
        protected readonly byte X;
        protected readonly byte Y;
        
        protected readonly DisplayElementImage.PixelQuality pixelQuality;
        protected readonly DisplayElementImage element;

        protected readonly byte Width;
        protected readonly byte Height;

        public static readonly int FrameLength = 6;  //X,Y, Width, Height, Image format

        public ImageCodeItem(DisplayElementImage _element)
            : base(0x49 /*or 'I'*/, 10, "Image")
        {
            X = (byte)_element.Location.X;
            Y = (byte)_element.Location.Y;
            pixelQuality = _element.pixelQuality;
            element = _element;

            // The image is read only for its size and disposed at once; Width and Height keep only
            // the low 8 bits.
            Image displayImage = element.DisplayImage;
            if (displayImage != null)
            {
                Width = (byte)displayImage.Width;
                Height = (byte)displayImage.Height;
                displayImage.Dispose();
            }
        }

        /// <summary>
        /// Only frame 0 is written; with no frames, len is 0 and nothing is written.
        /// </summary>
        public override void GetByteStream(byte[] buf, int start, ref int len)
        {
            int imgCount = element.GetFrameCount();

            len = 0;
            if (imgCount > 0)
                GetByteStreamForSelectedImageFrame(0, buf, start, ref len);
        }

        /// <summary>
        /// Each frame is followed by its delay block, so three frames give frame, delay, frame,
        /// delay, frame, delay.
        /// </summary>
        public override void GetByteStreamMultipleFrames(byte[] buf, int start, ref int len)
        {

            int imgCount = element.GetFrameCount();
            int tmp = 0;
            int starttmp = start;
           
            for (int i = 0; i < imgCount; i++)
            {
                GetByteStreamForSelectedImageFrame( i,  buf, starttmp, ref tmp);
                starttmp += tmp;
                tmp = 0;

                SendDelay(element.Delay, buf, starttmp, ref tmp);
                starttmp += tmp;
                tmp = 0;
            }

           len= starttmp - start;

        }

        /// <summary>
        /// The frame image, its resized copy and the bitmap are disposed after use. Any failure is
        /// logged with the element and gives len 0, so the caller's offset does not advance for
        /// that frame.
        /// </summary>
        protected void GetByteStreamForSelectedImageFrame(int frameNr, byte[] buf, int start, ref int len)
        {
            try
            {
                using (Image img = element.GetFrameImage(frameNr))
                using (Image resImage = element.ResizeImage(img))
                using (Bitmap image = new Bitmap(resImage))
                    GetByteStreamForSelectedImageFrame(image, buf, start, ref len);
            }
            catch (System.Exception e )
            {
                ApplicationLogger.ErrorShow(this, element.ToString(), "Failed to serialise", e);
                len = 0;
            }
        }

        protected void GetByteStreamForSelectedImageFrame(Bitmap image, byte[] buf, int start, ref int len)
        {
            int istart = start;

            if (image == null)
            {
                len = 0;
                return;
            }

            buf[istart++] = Command;

            // Clearing the two low bits rounds the width down to a multiple of 4, so 130 becomes
            // 128; the MaxWidth cap is applied afterwards.
            int width = image.Width & 0xFFFC;  //W should be a multiple of 4 

            width = Math.Min(width, Configuration.Instance.MaxWidth);

            int height = Math.Min(image.Height, Configuration.Instance.MaxHeight);

            // X is likewise rounded down to a multiple of 4.
            buf[istart++] = (byte)(this.X & 0xFC);
            buf[istart++] = this.Y;
            buf[istart++] = (byte)(width);
            buf[istart++] = (byte)(height);
            buf[istart++] = (byte)pixelQuality;

            // Pixels go row by row, left to right. Pixel8 uses one byte per pixel and every other
            // quality two, so a 128 by 50 Pixel8 frame takes 6 + 6400 = 6406 bytes.
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    Color cl = image.GetPixel(i, j);
                    switch (pixelQuality)
                    {
                        case DisplayElementImage.PixelQuality.Pixel8:
                            {
                                byte colour = translateColour8(cl);
                                buf[istart++] = colour;
                                break;
                            }

                        default:
                            {
                                ushort colour = translateColour16(cl);
                                ByteArrayManager.CopyShorttoByteArray(buf, istart, colour);
                                istart += 2;
                                break;
                            }
                    }
                }//for i
            } //for j

            len = istart - start;
        }

    }//public class ImageCodeItem
}
