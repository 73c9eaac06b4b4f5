/*
 * A SerialPorts string callback, a separate type from GraphicDisplay.StringFunctionHandler.
 */
using System;
using System.Security.Permissions;
using Microsoft.Win32 ;
using renriren.Common;

namespace SerialPorts
{
	#region Delegate Classes
	public delegate void StringFunctionHandler(string msg);
	#endregion
}
