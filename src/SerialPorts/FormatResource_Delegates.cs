/*
 * Delegate signatures for callbacks. ProcessFunctionHandler is declared in both GraphicDisplay and
 * SerialPorts, so they are two distinct, non-interchangeable types.
 */
namespace SerialPorts
{
	public delegate void BoolFunc(bool b);
	public delegate void ByteFunc(byte[] b);
	public delegate void VoidFunc();
	public delegate void StrnFunc(string s);
}
namespace GraphicDisplay
{
	public delegate void ProcessFunctionHandler(string msg, int Count);
	public delegate void SimulateResponseHandler(bool GenError);
	public delegate void StringFunctionHandler(string msg);
}
namespace renriren.Command
{
	 /// <summary>
	 /// Because accept is passed by ref, each handler can change the caller's flag.
	 /// </summary>
	 public delegate void HandleWithoutFileCommand(FileCommands sender, ref bool accept);
	 public delegate void HandleWithFileCommand(FileCommands sender, string filename, ref bool accept);
	 public delegate void HandleExecute(object sender);
	 public delegate void HandleUpdate(ref bool enable);
}
namespace SerialPorts
{
	public delegate void ProcessFunctionHandler(string msg, int Count);
}
