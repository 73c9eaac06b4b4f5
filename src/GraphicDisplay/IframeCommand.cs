/*
 * Defines the commands that make up the output byte stream. Each command carries its code byte and
 * a response delay, and GetByteStream writes the command's bytes into the caller's buffer at start
 * and reports in len how many it wrote. Graphic commands add a multi-frame writer and helpers that
 * pack colours, and the single-byte and parameter commands below supply fixed codes.
 */
using System;

namespace GraphicDisplay
{
	// an interface class allows versioning to be handled.

	public abstract class IFrameCommand
	{
		public readonly System.Byte Command;
		public readonly System.Int32 ResponseDelayInMSec;

		protected readonly System.String DescName;
		public readonly System.Int32 FrameBufferLength;

		public abstract void GetByteStream( System.Byte[] buf , System.Int32 start , ref System.Int32 len );

		public IFrameCommand( System.Byte cmd , System.Int32 _ResponseDelayInMSec , string Desc )
		{
			Command = cmd;
			ResponseDelayInMSec = _ResponseDelayInMSec;
			DescName = Desc;
		}

		public override String ToString()
		{
			return string.Format( "{0}" , DescName );
		}
	}

	public abstract class IFrameGraphicCommand : IFrameCommand
	{
		public abstract void GetByteStreamMultipleFrames( System.Byte[] buf , System.Int32 start , ref System.Int32 len );
		
		public IFrameGraphicCommand( System.Byte cmd , System.Int32 _ResponseDelayInMSec , string Desc ) : base( cmd , _ResponseDelayInMSec , Desc )
		{
		}

		/// <summary>
		/// Packs a colour into one byte as 3-3-2: the top three bits of red go in bits 7 to 5, of
		/// green in bits 4 to 2, and the top two bits of blue in bits 1 to 0. White gives 224 + 28
		/// + 3 = 255.
		/// </summary>
		protected System.Byte translateColour8( System.Drawing.Color colour )
		{
			int R = colour.R >> 5;
			int B = colour.B >> 6 ;
			int G = colour.G >> 5; 
			byte byteValue = (byte)((R<<5) + (G<<2) + B );
			return byteValue;
		}

		/// <summary>
		/// Packs a colour into 5-6-5 bits with red highest; pure red (255,0,0) gives 31 &lt;&lt; 11
		/// = 0xF800.
		/// </summary>
		protected System.UInt16 translateColour16( System.Drawing.Color colour )
		{
			int R = colour.R >> 3;
			int B = colour.B >> 3;
			int G = colour.G >> 2;
			ushort ushortValue = (ushort)((R<<11) + (G<<5) + B );

			return ushortValue;
		}

		protected void SendDelay( int Delay , System.Byte[] buf , System.Int32 start , ref System.Int32 len )
		{
			// With no delay nothing is written, and len keeps whatever value the caller passed in.
			if( Delay > 0 )
			{
				IFrameCommand icmd = new DelayCodeItem( Delay );
				icmd.GetByteStream( buf , start , ref len );
			}
		}
	}

	public class SingleByteCodeItem : IFrameCommand
	{
		public static readonly System.Int32 FrameLength = 1;
		public SingleByteCodeItem( byte cmd, int _ResponseDelayInMSec , string Desc ) : base( cmd, _ResponseDelayInMSec , Desc ) 
		{ }

		public override void GetByteStream( System.Byte[] buf , System.Int32 start , ref System.Int32 len )
		{
			// Writes only the command byte at start, so the buffer needs room at that index.
			buf[start] = Command;
			len = 1;
		}
	}

	public class ClearCodeItem : SingleByteCodeItem
	{
		public ClearCodeItem() : base( 0x45 , 10 , "Clear Scn" )
		{
		}
	}

	public class LoopBackCodeItem : SingleByteCodeItem
	{
		public LoopBackCodeItem() : base( 0x05 , 10 , "Loop back" )
		{
		}
	}

	public class RunInternalCodeItem : SingleByteCodeItem
	{
		public RunInternalCodeItem() : base( 0x06 , 10 , "Run Int" )
		{
		}
	}

	public class RunExternalCodeItem : SingleByteCodeItem
	{
		public RunExternalCodeItem() : base( 0x07 , 10 , "Run Ext" )
		{
		}
	}

	public class BulkEraseCodeItem : SingleByteCodeItem
	{
		public BulkEraseCodeItem() : base( 0x0A , 200 , "Bulk Erase" )
		{
		}
	}

	public class ConnectedCodeItem : SingleByteCodeItem
	{
		public ConnectedCodeItem() : base( 0x0B , 10 , "Connected" )
		{
		}
	}

	public class EndLoopCodeItem : SingleByteCodeItem
	{
		public EndLoopCodeItem() : base( 0x0C , 10 , "End Loop" )
		{
		}
	}

	public class LockBaud : SingleByteCodeItem
	{
		public LockBaud() : base( 0x55 , 5 , "Lock Baud" )
		{
		}
	}


	public class DelayCodeItem : IFrameCommand
	{
		public static readonly System.Int32 FrameLength = 2;
		protected readonly System.UInt16 MilliDelay;

		public DelayCodeItem( System.Int32 _MSecDelay ) : base( 0x04 , 10 , "Delay" )
		{
			// The cast to 16 bits is unchecked, so a delay above 65535 ms wraps; 70000 becomes
			// 4464.
			MilliDelay = (System.UInt16) _MSecDelay;
		}

		public override void GetByteStream( byte[] buf , int start , ref int len )
		{
			int tstart = start;
			
			// Writes the command followed by the 16-bit delay through ByteArrayManager, so len
			// comes out as 3.
			buf[tstart++] = Command;
			ByteArrayManager.CopyShorttoByteArray( buf , tstart , MilliDelay );
			tstart += 2;

			len = tstart - start;
		}
	}

	public class StartLoopItem : IFrameCommand
	{
		public static readonly System.Int32 FrameLength = 2;
		protected readonly System.Byte LoopCount;

		public StartLoopItem( System.Byte _LoopCount ) : base( 0x0D , 10 , "Start Loop" )
		{
			LoopCount = _LoopCount;
		}

		public override void GetByteStream( byte[] buf , int start , ref int len )
		{
			int tstart = start;
			
			buf[tstart++] = Command;
			// The count is one byte. DisplayElement casts LoopCount to byte before building this,
			// so a count of 300 arrives as 44.
			buf[tstart++] = LoopCount;

			len = tstart - start;
		}
	}
}
