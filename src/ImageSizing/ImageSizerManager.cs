	/*
	 * Resizes GDI+ images into new 32-bit ARGB bitmaps in four ways: by a percentage, by fitting
	 * one chosen dimension, by fitting inside a fixed box padded with red, or by filling a fixed
	 * box and cropping at an anchor. Every method follows the same path. It works out one scale
	 * factor from the source size, derives a destination rectangle, creates the bitmap and draws
	 * the whole source into it with high-quality bicubic interpolation. It then disposes the
	 * Graphics object. The returned bitmap belongs to the caller, and the source image is left
	 * open.
	 */
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Drawing.Drawing2D;
	
namespace ImageSizing {
	internal class ImageSizerManager
	{


		/// <summary>
		/// The cast to float comes before the division so that 50 becomes 0.5f; integer division
		/// would give 0 for any value under 100.
		/// </summary>
		public static Image ScaleByPercent (Image imgPhoto, int Percent) {
			float nPercent = ((float) Percent/100);

			return ScaleByPercent(imgPhoto, nPercent);
		}

		/// <summary>
		/// A factor of 1.0 keeps the size; 800x600 at 0.5 gives 400x300. The int casts truncate, so
		/// 100 pixels at 0.333 gives 33. A factor small enough to truncate a side to 0 makes the
		/// Bitmap constructor reject the size.
		/// </summary>
		public static Image ScaleByPercent (Image imgPhoto, float nPercent){
			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;
			int sourceX = 0;
			int sourceY = 0;
			int destX = 0;
			int destY = 0;

			int destWidth  = (int) (sourceWidth * nPercent);
			int destHeight = (int) (sourceHeight * nPercent);

			Bitmap bmPhoto = new Bitmap(destWidth, destHeight, PixelFormat.Format32bppArgb);
			// Copies the source DPI so the result carries the same resolution as the input; a
			// source that states none (libgdiplus reads 0) keeps the bitmap's default.
			if (imgPhoto.HorizontalResolution > 0 && imgPhoto.VerticalResolution > 0)
				bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

			// The Graphics object draws into the new bitmap and is disposed before returning; the
			// bitmap itself is handed to the caller undisposed.
			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
			
			// The source rectangle covers the whole image in pixels, so the full picture is scaled
			// into the destination rectangle rather than cut.
			grPhoto.DrawImage(imgPhoto, 
					new Rectangle (destX,destY,destWidth,destHeight),
					new Rectangle (sourceX,sourceY,sourceWidth,sourceHeight),
					GraphicsUnit.Pixel);

			grPhoto.Dispose();
			return bmPhoto;
		}

		/// <summary>
		/// Size is the target length of the chosen side, and the other side is scaled by the same
		/// ratio. Any Dimension other than Width scales by height. Example: 1000x500 with Width and
		/// Size 200 gives a factor of 0.2 and a result of 200x100.
		/// </summary>
		public static Image ConstrainProportions (Image imgPhoto, int Size, Dimensions Dimension) {
			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;
			int sourceX = 0;
			int sourceY = 0;
			int destX = 0;
			int destY = 0;

			float nPercent = 0;
			switch (Dimension) {
				case Dimensions.Width:
					nPercent = ((float) Size/(float) sourceWidth);
					break;

				default:
					nPercent = ((float) Size/(float) sourceHeight);
					break;
			}
			int destWidth = (int) (sourceWidth * nPercent);
			int destHeight = (int) (sourceHeight * nPercent);

			Bitmap bmPhoto = new Bitmap(destWidth, destHeight, PixelFormat.Format32bppArgb);
			bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;

			grPhoto.DrawImage(imgPhoto, 
					new Rectangle (destX,destY,destWidth,destHeight),
					new Rectangle (sourceX,sourceY,sourceWidth,sourceHeight),
					GraphicsUnit.Pixel);

			grPhoto.Dispose();
			return bmPhoto;
		}

		
		/// <summary>
		/// The smaller of the two ratios makes the whole image fit inside Width x Height, and it is
		/// centred along the axis that has space left over. Example: 800x600 into 200x200 gives
		/// W=0.25 and H=0.333, so the factor is 0.25. The image becomes 200x150 at
		/// destY=(200-150)/2=25.
		/// </summary>
		public static Image FixedSize (Image imgPhoto, int Width, int Height) {
			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;
			int sourceX = 0;
			int sourceY = 0;
			int destX = 0;
			int destY = 0;
			float nPercent = 0;
			float nPercentW = 0;
			float nPercentH = 0;

			nPercentW = ((float)Width / (float)sourceWidth);
			nPercentH = ((float)Height / (float)sourceHeight);
			
			// A smaller height ratio means height is the limit, so the spare width is split evenly
			// left and right; otherwise the spare height is split top and bottom.
			if(nPercentH < nPercentW){
				nPercent = nPercentH;
				destX = (int)((Width - (sourceWidth * nPercent))/2);
			}
			else{
				nPercent = nPercentW;
				destY = (int)((Height - (sourceHeight * nPercent))/2);
			}


			int destWidth = (int)(sourceWidth * nPercent);
			int destHeight = (int)(sourceHeight * nPercent);
			
			Bitmap bmPhoto = new Bitmap(Width, Height,
					PixelFormat.Format32bppArgb);
			bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);
				
			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			// The whole bitmap is filled first and the image is drawn on top, so only the bands
			// the image does not cover stay red.
			grPhoto.Clear(Color.Red);
			grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
				
			grPhoto.DrawImage(imgPhoto, 
				new Rectangle(destX,destY,destWidth,destHeight),
				new Rectangle(sourceX,sourceY,sourceWidth,sourceHeight),
				GraphicsUnit.Pixel);
			
			grPhoto.Dispose();
			return bmPhoto;
		}

		
		/// <summary>
		/// The larger ratio makes the image cover the whole box, and the overflow lands outside the
		/// bitmap and is clipped. Example: 800x600 into 200x200 gives W=0.25 and H=0.333, so the
		/// factor is 0.333. The image is drawn 266 wide at destX=(int)((200-266.67)/2)=-33, which
		/// keeps the middle.
		/// </summary>
		public static Image Crop (Image imgPhoto, int Width, int Height, AnchorPosition Anchor) { 
			int sourceWidth = imgPhoto.Width;
			int sourceHeight = imgPhoto.Height;
			int sourceX = 0;
			int sourceY = 0;
			int destX = 0;
			int destY = 0;
			float nPercent = 0;
			float nPercentW = 0;
			float nPercentH = 0;

			nPercentW = ((float)Width / (float)sourceWidth);
			nPercentH = ((float)Height / (float)sourceHeight);

			// When the height ratio is smaller, scaling by width makes the image too tall, so only
			// Top and Bottom matter here. In the other branch only Left and Right matter, and
			// every other anchor centres.
			if(nPercentH < nPercentW){
				nPercent = nPercentW;
				switch(Anchor){
					case AnchorPosition.Top:
						destY = 0;
						break;
					case AnchorPosition.Bottom:
						destY = (int)(Height - (sourceHeight * nPercent));
						break;
					default:
						destY = (int)((Height - (sourceHeight * nPercent))/2);
						break;
				}
			}
			else{
				nPercent = nPercentH;
				switch(Anchor){
					case AnchorPosition.Left:
						destX = 0;
						break;
					case AnchorPosition.Right:
						// A negative offset equal to the full overflow lines up the right edges,
						// so the rightmost part of the image is kept.
						destX = (int)(Width - (sourceWidth * nPercent));
						break;
					default:
						destX = (int)((Width - (sourceWidth * nPercent))/2);
						break;
				}
			}


			int destWidth = (int)(sourceWidth * nPercent);
			int destHeight = (int)(sourceHeight * nPercent);
			
			Bitmap bmPhoto = new Bitmap(Width, Height,
					PixelFormat.Format32bppArgb);
			bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);
				
			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
				
			grPhoto.DrawImage(imgPhoto, 
				new Rectangle(destX,destY,destWidth,destHeight),
				new Rectangle(sourceX,sourceY,sourceWidth,sourceHeight),
				GraphicsUnit.Pixel);
			
			grPhoto.Dispose();
			return bmPhoto;
		}
	}
}
