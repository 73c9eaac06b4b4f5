using System;
using System.Drawing;
using renriren.Common;
 
namespace GraphicDisplay
{
	
	/// <summary>
	/// holds the elements required to display a graphic both on screen and as a bit stream
	/// </summary>
	public abstract partial class DisplayElement 
	{
		public Point Location;
		public int ID;
		public int Sequence;
		public int Delay;
		public bool ClearDisplay;
		
		public string LoopControl;
		public int LoopCount;

		public System.Data.DataRow datarow = null;
		public int MemoryMapLocation = 0;

		public string ElementType;
		protected int fMemoryUsageSize = 0;


		public enum LoopBoundary
		{ 
			None , 
			Start,
			End,
			Repeat
		};

		public static readonly string LoopNone = "";
		public static readonly string LoopStart = "Start";
		public static readonly string LoopEnd = "End";
		public static readonly string LoopRepeat = "Repeat";

		public static readonly int MaxDisplayElementSize = 33000;
		/// <summary>
		/// Shared across all elements; ResetID must be called before loading so IDs line up with
		/// row positions.
		/// </summary>
		private static int MaxUsedID = 0;

		public abstract IFrameGraphicCommand GetIFrameGraphicCommand();
		public abstract void EditDisplay();

		private static int GetNextID()
		{
			// Post-increment: the first ID handed out after a reset is 0.
			return MaxUsedID++;
		}

		protected static void ConfirmMaxID( int testID ) 
		{ 
			MaxUsedID = System.Math.Max( MaxUsedID , testID );
		}
		

		public static void ResetID()
		{
			MaxUsedID = 0;
		}

		public DisplayElement( string elementType )
		{
			UpdateDisplayElement( elementType , new Point( 0 , 0 ) , 0 , 0 , false , LoopNone , 0 );
		}

		public DisplayElement( string elementType , Point _location , int _Seq , int _Delay , bool _ClearDisplay , string _LoopControl , int _LoopCount )
		{
			UpdateDisplayElement( elementType , _location , _Seq , _Delay , _ClearDisplay , _LoopControl , _LoopCount );
		}

		// a constructor that takes the base items of another element
		public DisplayElement( string elementType , DisplayElement de )
		{
			UpdateDisplayElement( elementType , de.Location , de.Sequence , de.Delay , de.ClearDisplay , de.LoopControl , de.LoopCount );
		}

		private void UpdateDisplayElement( string elementType , Point _location , int _Seq , int _Delay , bool _ClearDisplay , string _LoopControl , int _LoopCount )
		{
			ElementType = elementType;
			Location = _location;
			ID = GetNextID();
			ConfirmMaxID( ID );

			Sequence = _Seq;
			Delay = _Delay;
			ClearDisplay = _ClearDisplay;
			LoopControl = _LoopControl;
			LoopCount = _LoopCount;
		}

		/// <summary>
		/// Adds the delay command length only when a delay is set, then the clear and loop codes.
		/// </summary>
		protected int ElementSizeWithDelay( int size )
		{
			if( Delay > 0 )
				size += DelayCodeItem.FrameLength;
				
			return ElementSize( size );
		}

		/// <summary>
		/// Adds one byte for a clear, two for a loop start and one for a loop end on top of the
		/// graphic size; a repeat has both a loop start and a loop end.
		/// </summary>
		protected int ElementSize( int size )
		{
			if( ClearDisplay )
				size += SingleByteCodeItem.FrameLength;

			if( LoopControl == LoopStart | LoopControl == LoopRepeat )
				size += StartLoopItem.FrameLength;

			if( LoopControl == LoopEnd | LoopControl == LoopRepeat )
				size += SingleByteCodeItem.FrameLength;
		
			return size;
		}	


		public static string GetElementType( System.Data.DataRow dr )
		{
			return dr["type"].ToString();
		}	

		public System.Data.DataRow CreateRow( System.Data.DataTable table )
		{
			datarow = table.NewRow();

			FillRowFromDisplayElement();

			table.Rows.Add( datarow );
			return datarow;
		}

		public static int GetRowID( System.Data.DataRow dr )
		{
			return (short)dr["ID"] ;
		}

		/// <summary>
		/// Writes this element's commands from start in this order: clear, loop start, graphic
		/// frames, loop end; BufLen gets the total bytes written.
		/// </summary>
		public void GetByteStream( byte[] buffer , int start , ref int BufLen )
		{
			int tstart = start;
			int len;

			// now handle the clearing of the display - a clear acts as a terminator of the entire element

			if( ClearDisplay )
			{
				len = 0;
				IFrameCommand icmd = new ClearCodeItem();
				icmd.GetByteStream( buffer , tstart , ref len );
				tstart += len;
			}

			// add loop start
			if( LoopControl == LoopStart | LoopControl == LoopRepeat )
			{
				len = 0;
				// The loop count is cut to one byte, so counts above 255 wrap.
				IFrameCommand icmd = new StartLoopItem( (byte) LoopCount );
				icmd.GetByteStream( buffer , tstart , ref len );
				tstart += len;
			}

			// add either all the bytes of the text or the image
			// the TextCommand Code Item will translate into an array of bytes
			IFrameGraphicCommand GraphicCommand = GetIFrameGraphicCommand();
			len = 0;
			// Records where the graphic data begins in the panel memory image, after any clear and
			// loop-start bytes.
			MemoryMapLocation = tstart;
			GraphicCommand.GetByteStreamMultipleFrames( buffer , tstart , ref len );
			tstart += len;

			// add loop end
			if( LoopControl == LoopEnd | LoopControl == LoopRepeat )
			{
				len = 0;
				IFrameCommand icmd = new EndLoopCodeItem();
				icmd.GetByteStream( buffer , tstart , ref len );
				tstart += len;
			}
 
			BufLen = tstart - start;
		}

		public virtual void LoadDynamicStores( System.Boolean ForScreenDisplay )
		{
		}

		public virtual void UnLoadDynamicStores()
		{
		}

		public virtual void FillRowFromDisplayElement()
		{
			datarow["ID"] = this.ID;
			datarow["Sequence"] = Sequence;
			datarow["Delay"] = Delay;
			datarow["Type"] = this.ElementType;
			datarow["Desc"] = ToString();
			datarow["ClearDisplay"] = ClearDisplay;
			datarow["LocationX"] = Location.X;
			datarow["LocationY"] = Location.Y;
			datarow["LoopControl"] = LoopControl;
			datarow["LoopCount"] = LoopCount;
		}

		public virtual void FillDisplayElementFromRow( System.Data.DataRow dr )
		{
			datarow = dr;
			ID = (short)dr["ID"];
			Sequence = (short)dr["Sequence"];
			Delay = (int)dr["Delay"];
			ClearDisplay = (bool)dr["ClearDisplay"];
			Location = new Point( (short)dr["LocationX"] , (short)dr["LocationY"] );
			LoopControl = (string)dr["LoopControl"];
			LoopCount = (short)dr["LoopCount"];
		}

		/// <summary>
		/// Uses the size last stored in fMemoryUsageSize, which subclasses set when text or images
		/// change.
		/// </summary>
		public virtual int ElementSize()
		{
			// the memory size of any element
			// 4 bytes required for frames + delay( if used )
			// we need to reserve enough room in the bitmap store to play the largest single element plus all additional codes - e.g. delay, clear...
		    
			return ElementSizeWithDelay( fMemoryUsageSize );
		}
	}

	public class DisplayElementText : DisplayElement
	{
		public static readonly string ElementType = "Text";
		public bool LargeFont = false;

		private string fText = "";

		public System.Drawing.Color colour = System.Drawing.Color.Black;

		/// <summary>
		/// Character cell size in pixels: 8x12 for the large font, 6x8 otherwise.
		/// </summary>
		public int FontWidth { get { return LargeFont ? 8 : 6; }}
		public int FontHeight { get { return LargeFont ? 12 : 8; }}
		public int MaxCharWide
		{
			get
			{
				int maxWidth = Configuration.Instance.MaxWidth;
				// For example a width of 128 pixels holds 21 small-font characters (128 / 6).
				int maxCharWide = maxWidth / FontWidth;
				return maxCharWide;
			}
		}

		public int MaxCharHeight
		{
			get
			{
				int maxheight = Configuration.Instance.MaxHeight;
				int maxchar = maxheight / FontHeight;
				return maxchar;
			}
		}

		public int MaxCharsInLine
		{
			get
			{
				return MaxCharWide + 1;
			}
		}

		public string Text
		{
			get { return fText; }
			set 
			{
				fText = value;
				// The stored size follows the text: one byte per character plus the text command
				// header.
				fMemoryUsageSize = fText.Length + TextCodeItem.FrameLength;
			}
		}

		public DisplayElementText() : base( ElementType ) {}
		

		public override void EditDisplay()
		{
			ucTextElementEdit.Instance.Display( this );
		}


		public override string ToString()
		{
			return Text;
		}


		private void UpdateDisplayElementText( bool _largeFont , string _text )
		{
			LargeFont = _largeFont;
			Text = _text;
		}

		public DisplayElementText( Point _location , int _Seq , int _Delay , bool _ClearDisplay , 
			string _LoopControl , int _LoopCount , bool _largeFont, string _text )
			: base( ElementType , _location , _Seq , _Delay , _ClearDisplay , _LoopControl , _LoopCount  )
		{
			UpdateDisplayElementText( _largeFont , _text  );
		}

		public DisplayElementText( DisplayElement de )
			: base( ElementType , de )
		{
			// need to select non-base items
			DisplayElementText det = de as DisplayElementText;
			if( det != null )
				UpdateDisplayElementText( det.LargeFont , "" );
		}

		public override void FillRowFromDisplayElement()
		{
			base.FillRowFromDisplayElement();
			datarow["LargeFont"] = LargeFont;
			datarow["Text"] = Text;
		}

		public override void FillDisplayElementFromRow( System.Data.DataRow dr )
		{
			base.FillDisplayElementFromRow( dr );
			LargeFont = (System.Boolean) dr["LargeFont"];
			Text = (System.String) dr["Text"];
		}

		public override IFrameGraphicCommand GetIFrameGraphicCommand()
		{
			return new TextCodeItem(this );
		}
	}

	public abstract class DisplayElementImage : DisplayElement
	{
		public enum PixelQuality { Pixel16 = 16 , Pixel8 = 8 };

		public int DisplayWidth;		// the width desired
		public PixelQuality pixelQuality = PixelQuality.Pixel16;
		protected System.Boolean ImageChanged = false;

		protected System.String fImageFileName = "";
		protected System.Drawing.Image fDisplayImage = null;


		public DisplayElementImage( string elementType ) : base( elementType )
		{
			DisplayWidth = Configuration.Instance.MaxWidth;
		}

		// a constructor to set the base items of the class
		public DisplayElementImage( string elementType , Point _location , 
			int _Seq , int _Delay , bool _ClearDisplay , 
			string _LoopControl , int _LoopCount ,
			int _displayWidth , string _imageFileName , PixelQuality _pixelQuality  )
			: base( elementType , _location , _Seq , _Delay , _ClearDisplay , _LoopControl , _LoopCount )
		{
			UpdateDisplayElementImage(  _displayWidth , _imageFileName , _pixelQuality );
		}

		public DisplayElementImage( string elementType , DisplayElement de ) : base( elementType , de )
		{
			// need to select non-base items
			DisplayElementImage dei = de as DisplayElementImage;
			if( dei != null )
				UpdateDisplayElementImage(  dei.DisplayWidth , "" , dei.pixelQuality );
		}


		public System.String ImageFileName
		{ 
			get { return fImageFileName; } 
			set 
			{
				// allow an explicit flag to be set when an image is reassigned so that the 
				// files within a cartridge don't get transferred over if they are no longer used 
				if( !fImageFileName.Equals(value) )
				{
					fImageFileName = value;
					ImageChanged = true;
				}
			}
		}

		protected void UpdateDisplayElementImage( int _displayWidth , string _imageFileName , PixelQuality _pixelQuality )
		{
			DisplayWidth = _displayWidth;
			ImageFileName = _imageFileName;
			pixelQuality = _pixelQuality;
		}

		public override string ToString()
		{
			return ImageFileName;
		}

		public override void FillRowFromDisplayElement()
		{
			base.FillRowFromDisplayElement();
			datarow["SizeWidth"] = DisplayWidth;
			datarow["ImageName"] = fImageFileName;
			datarow["PixelQuality"] = pixelQuality;
		}

		public override void FillDisplayElementFromRow( System.Data.DataRow dr )
		{
			base.FillDisplayElementFromRow( dr );
			UpdateDisplayElementImage( (System.Int16) dr["SizeWidth"] , (System.String) dr["ImageName"] , (PixelQuality) (System.Int16)dr["PixelQuality"] );
		}

		// returns the image that would be displayed on screen 
		public System.Drawing.Image DisplayImage
		{
			get 
			{
				return ResizeImage( fDisplayImage );
			}
		}

		/// <summary>
		/// Scales the image to DisplayWidth rounded down to a multiple of four, and records its
		/// memory size; returns null for an empty image or a width under four.
		/// </summary>
		public System.Drawing.Image ResizeImage( System.Drawing.Image fImage )
		{
			fMemoryUsageSize = 0;

			if( fImage == null )
				return null;

			int fSourceWidth = fImage.Width;
			int fResizedWidth = (DisplayWidth & 0xfffc);

			if( fResizedWidth == 0 | fSourceWidth == 0 )
				return null;

			int Enhancement = 0;
			bool found = false;
			System.Drawing.Image fNewDisplayImage = null;

			do
			{
				if( fNewDisplayImage != null )
					fNewDisplayImage.Dispose();

				float percent = (float)(fResizedWidth + Enhancement ) /(float)fSourceWidth;
				fNewDisplayImage = ImageSizing.ImageSizerManager.ScaleByPercent( fImage , percent );
				int w = fNewDisplayImage.Width;
				found = ( w & 3 ) == 0 | w > DisplayWidth;
				Enhancement ++;
			}
			while( !found );
	
			// Example: 64x32 at 16-bit is 64*32*2 = 4096 bytes plus the image command header;
			// 8-bit would be 2048 plus the header.
			fMemoryUsageSize = fNewDisplayImage.Width * fNewDisplayImage.Height ;
			if( pixelQuality == PixelQuality.Pixel16 ) fMemoryUsageSize *= 2;
			fMemoryUsageSize += ImageCodeItem.FrameLength;
		
			return fNewDisplayImage;
		}

		public override int ElementSize()
		{
			// Every frame carries its own delay command, so the per-frame size is multiplied by
			// the frame count.
			int size = DelayCodeItem.FrameLength + fMemoryUsageSize;

			// handle animated images
			size *= GetFrameCount();
			
			return ElementSize( size );
		}

		public virtual System.Drawing.Image GetFrameImage( int frameNr )
		{
			return null;
		}

		public virtual int GetFrameCount()
		{
			return 1;
		}
		
		public override IFrameGraphicCommand GetIFrameGraphicCommand()
		{
			return new ImageCodeItem( this );
		}

		public override void LoadDynamicStores( System.Boolean ForScreenDisplay )
		{
		}

		public override void UnLoadDynamicStores()
		{
			if( fDisplayImage != null )
			{
				fDisplayImage.Dispose();
				fDisplayImage = null;
			}
		}

	}

	public class DisplayElementStillImage : DisplayElementImage
	{
		public static readonly string ElementType = "Image";
		protected System.Drawing.Image fOriginalImage = null;

		public DisplayElementStillImage( string elementType ) : base(elementType) {}
		public DisplayElementStillImage() : base( ElementType ) {}
		public DisplayElementStillImage( DisplayElement de ) : base( ElementType , de ) {}
		public DisplayElementStillImage( string elementType , DisplayElement de ) : base( elementType , de ) {}


		public override void EditDisplay()
		{
			ucStillImageDE.Instance.Display( this );
		}

		/// <summary>
		/// Unloads first so an earlier image is disposed before a new one is opened.
		/// </summary>
		public override void LoadDynamicStores( System.Boolean ForScreenDisplay )
		{
			UnLoadDynamicStores();

			base.LoadDynamicStores( ForScreenDisplay );

			if( fImageFileName.Length > 0 )
			{					
				try 
				{
					fOriginalImage = System.Drawing.Image.FromFile( ImageFileName );
					if( ForScreenDisplay ) fDisplayImage = GetFrameImage( 0 );
				}
				catch( System.Exception e )
				{
					ApplicationLogger.ErrorShow( this , ImageFileName , "Unable to load Image File", e );
					// On failure the name becomes empty, as for a movie, so it can be set again.
					fImageFileName = "";
					fOriginalImage = null;
				}
			}
		}

		public override void UnLoadDynamicStores()
		{
			base.UnLoadDynamicStores();

			if( fOriginalImage != null )
			{
				fOriginalImage.Dispose();
				fOriginalImage = null;
			}
		}

		public System.Drawing.Image OriginalImage
		{
			get { return fOriginalImage; }
		}
		
		public override System.Drawing.Image GetFrameImage( System.Int32 frameNr )
		{
			// a still image has a single frame; a copy, since the caller disposes the frame it gets
			return fOriginalImage == null ? null : new System.Drawing.Bitmap( fOriginalImage );
		}
	}


	public class DisplayElementAnimatedGIF : DisplayElementStillImage
	{
		public static readonly string ElementType = "Animated";

		public DisplayElementAnimatedGIF() : base( ElementType ) {}
		public DisplayElementAnimatedGIF( DisplayElement de ) : base(  ElementType , de ) {}
		public DisplayElementAnimatedGIF( string elementType , DisplayElement de ) : base( elementType , de ) {}

		public override void EditDisplay()
		{
			ucAnimatedImage.Instance.Display( this );
		}

		public override int GetFrameCount()
		{
			if( fOriginalImage != null )
			{
				// Counts frames along the image's first frame dimension; 0 when no image is
				// loaded, making ElementSize zero.
				System.Drawing.Imaging.FrameDimension fr = new System.Drawing.Imaging.FrameDimension( fOriginalImage.FrameDimensionsList[ 0 ] );
				return fOriginalImage.GetFrameCount(fr);
			}
			else
				return 0;
		}

		public override System.Drawing.Image GetFrameImage( int frameNr )
		{
			if( fOriginalImage != null )
			{
				try
				{

					System.Drawing.Imaging.FrameDimension fr = new System.Drawing.Imaging.FrameDimension( fOriginalImage.FrameDimensionsList[ 0 ] );
					fOriginalImage.SelectActiveFrame( fr , frameNr );
					// The chosen frame is copied to a new bitmap through a stream so it stands
					// apart from the active-frame state of the original. PNG, not BMP: Mono's GDI+
					// cannot read back the BMP it writes for a palette of fewer than 256 colours.
					System.IO.MemoryStream ms = new System.IO.MemoryStream();
					fOriginalImage.Save( ms , System.Drawing.Imaging.ImageFormat.Png );
					System.Drawing.Image fImage = System.Drawing.Image.FromStream( ms );
					return fImage;
				}
				catch( System.Exception e )
				{
					ApplicationLogger.ErrorShow( this , "" , string.Format("Unable to get frame ({0})", frameNr ), e );
				}
			} 
			return null;
		}
	}

	public class DisplayElementMovie : DisplayElementImage
	{
		public static readonly string ElementType = "Movie";
		private DexterLib.MediaDetClass MediaDet = null;
		protected double fStreamLength = 0;

		protected System.Int32 FileNameCnt = 0;

		public DisplayElementMovie() : base( ElementType ) {}
		public DisplayElementMovie( DisplayElement de ) : base( ElementType , de )
		{
			// need to select non-base items
			DisplayElementMovie dem = de as DisplayElementMovie;
			if( dem != null )
				UpdateDisplayElementImage(  dem.DisplayWidth , "" , dem.pixelQuality );
		}


		public override void EditDisplay()
		{
			ucMovieDE.Instance.Display( this );
		}

		public override void LoadDynamicStores( System.Boolean ForScreenDisplay )
		{

			if( MediaDet == null )
				MediaDet = new DexterLib.MediaDetClass();

			// Reset before opening so a failed open leaves a zero length rather than the old one.
			fStreamLength = 0;
			base.UnLoadDynamicStores();

			if( fImageFileName.Length > 0 )
			{
				try
				{
					MediaDet.Filename = fImageFileName;
					fStreamLength = MediaDet.StreamLength;

					if( ForScreenDisplay ) fDisplayImage = GetFrameImage( 0 );
				}
				
				catch (System.Exception exp)
				{
					ApplicationLogger.ErrorShow( this , fImageFileName , "Failed to Open" , exp );
					MediaDet = null;
					fDisplayImage = null;
					fImageFileName = "";
					fStreamLength = 0;
				}
			}
		}

		public override void UnLoadDynamicStores()
		{
			base.UnLoadDynamicStores();

			if( MediaDet != null )
			{
				MediaDet = null;
			}
		}

		protected float interval
		{
			get { return Delay / 1000f; }
		}

		public override int GetFrameCount()
		{
			int count = 0;
			// One frame per Delay interval; e.g. a 10 second movie at 500 ms gives 20 frames. With
			// no delay the movie yields no frames.
			if( Delay > 0 )
				count = (int)( fStreamLength / interval );

			return count;
		}

		public override System.Drawing.Image GetFrameImage( int frameNr )
		{
			GetFrameCount();

			if( MediaDet != null )
			{
				float time = interval * frameNr;

				// if frame beyond end of the movie also return a null image
				if( time >= fStreamLength )
					return null;

				// use the movie files interally as single frame BMP files
				string fFileName;

				// Frames rotate through a small set of file names in the temporary folder, and each
				// frame is copied out of its file so no image keeps the file open.
				if( FileNameCnt++ > 3 )
				{
					FileNameCnt = 0;
				}
				fFileName = System.IO.Path.Combine( System.IO.Path.GetTempPath() , string.Format( "Movie{0}.bmp" , FileNameCnt ) );
				System.IO.File.Delete( fFileName );

				// Frames are always grabbed at 320x240 and resized later by ResizeImage.
				MediaDet.WriteBitmapBits( time , 320 , 240 , fFileName );
				using( System.Drawing.Image frame = System.Drawing.Image.FromFile( fFileName ) )
					return new System.Drawing.Bitmap( frame );
			}
			
			return null;
		}
	}
}
