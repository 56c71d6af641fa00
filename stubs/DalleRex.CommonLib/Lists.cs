// Stand-in for the host program's common library (DalleRex.CommonLib): small helper types that
// plug-ins create.
using System.Collections;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>A progress bar handed along with a report request.</summary>
	public class PWProgressBar : ProgressBar
	{
	}

	/// <summary>A list of native call arguments.</summary>
	public class NativeList : ArrayList
	{
	}
}
