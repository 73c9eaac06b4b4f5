using System.Security.Permissions;
using Microsoft.Win32 ;

namespace SerialPorts
{
	#region Enums

	/// <summary>
	/// The number of bits in the bytes used by the serial port.
	/// </summary>
	public enum ByteSize : byte 
	{
		/// <summary>
		/// Values equal the bit count, so a cast to byte gives the number of data bits directly.
		/// </summary>
		Five    = 5 ,
		Six     = 6 ,
		Seven   = 7 ,
		Eight   = 8 ,
    }

	/// <summary>
	/// Handshaking protocol used by the serial port.
	/// </summary>
	public enum Handshake : byte 
	{
		None      = 0 ,
		CtsRts    = 1 ,
		DsrDtr    = 2 ,
		XonXoff   = 3 ,
    }

	/// <summary>
	/// The parity bit method used by the serial port.
	/// </summary>
	public enum Parity : byte 
	{
		None  = 0 ,
		Odd   = 1 ,
		Even  = 2 ,
		Mark  = 3 ,
		Space = 4 ,
    }

	/// <summary>
	/// The status of the specified serial pins (RTS, DTR).
	/// </summary>
	public enum PinState : byte 
	{
		/// <summary>
		/// Handshake and Toggle give the pin modes beyond a plain off or on.
		/// </summary>
		Disable   = 0 ,
		Enable    = 1 ,
		Handshake = 2 ,
		Toggle    = 3 ,
    }

	/// <summary>
	/// The number of stop bits used by the serial port.
	/// </summary>
	public enum StopBits : byte 
  {
    /// <summary>
    /// Values are codes rather than counts: One is 0 and OneFive is 1, so a cast to byte does not
    /// give the number of stop bits.
    /// </summary>
    One     = 0 ,
    OneFive = 1 ,
    Two     = 2 ,
  }

  /// <summary>
  /// Numbered from 1 with no zero member, so default(ExtCodes) is not a named code.
  /// </summary>
  public enum ExtCodes : uint
  {
    SetXOFF =   1 ,
    SetXON  =   2 ,
    SetRTS  =   3 ,
    ClrRTS  =   4 ,
    SetDTR  =   5 ,
    ClrDTR  =   6 ,
    ResetDEV=   7 ,
    SetBreak=   8 ,
    ClrBreak=   9 ,
  }

  /// <summary>
  /// The ASCII control codes the display answers with.
  /// </summary>
  public enum AsciiTable : byte
  {
    ACK = 0x06 ,
    NAK = 0x15 ,
  }
	#endregion
}
