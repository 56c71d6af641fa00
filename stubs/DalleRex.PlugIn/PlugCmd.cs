// Stand-in for the host program's plug-in library (DalleRex.PlugIn): the command message.
namespace DalleRex.PlugIn
{
	/// <summary>
	/// A command sent between plug-ins and the host: source, target plug-in ID, command name and
	/// arguments. ArgOut is filled by the receiver.
	/// </summary>
	public class PlugCmd
	{
		public readonly IPlugBI Source;
		public readonly string PlugID;
		public readonly string Cmd;
		public readonly object ArgIn;
		public object ArgOut;

		public PlugCmd(IPlugBI source, string strPlugID, string strCmd, object objArgIn)
		{
			Source = source;
			PlugID = strPlugID;
			Cmd = strCmd;
			ArgIn = objArgIn;
		}
	}
}
