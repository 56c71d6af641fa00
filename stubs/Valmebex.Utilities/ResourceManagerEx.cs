// Stand-in for the host program's utility library (Valmebex.Utilities): the string table reader.
using System.Reflection;
using System.Resources;

namespace Valmebex.Utilities
{
	/// <summary>A ResourceManager whose GetString gives the key itself for a missing string.</summary>
	public class ResourceManagerEx : ResourceManager
	{
		public ResourceManagerEx(string strBaseName, Assembly objAssembly) : base(strBaseName, objAssembly)
		{
		}

		public override string GetString(string strName)
		{
			return base.GetString(strName) ?? strName;
		}
	}
}
