using System;
namespace renriren.Common
{
	/// <summary>
	/// Error logging levels.
	/// </summary>
	public enum ErrorLevel
	{
		/// <summary>
		/// Something went worng with application
		/// </summary>
		Error=0,
		/// <summary>
		/// The path for error recovery 
		/// does not exist. 
		/// </summary>
		Warning=1,
		/// <summary>
		/// Something to inform user about
		/// </summary>
		Advisory=2,
		/// <summary>
		/// Info for logging only
		/// </summary>
		Log=3
	}
	/// <summary>
	/// Each entry carries its severity, the class and method where it came from, an item id, and
	/// separate user and exception messages.
	/// </summary>
	public interface IPersistanceLogger
	{
		/// <summary>
		/// Lower levels are more severe, from Error at 0 to Log at 3.
		/// </summary>
		void Log(
			ErrorLevel level,
			String ClassName,
			String MethodName,
			String ItemID,
			String UserMessage,
			String exceptMessage);
	}
}
