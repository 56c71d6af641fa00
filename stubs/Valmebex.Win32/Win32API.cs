// Stand-in for the host program's Windows API wrapper (Valmebex.Win32): answers from WinForms'
// own SystemInformation instead of calling user32.
using System.Windows.Forms;

namespace Valmebex.Win32
{
	public enum SystemMetrics
	{
		SM_CXVSCROLL = 2
	}

	public static class Win32API
	{
		public static int GetSystemMetrics(SystemMetrics eMetric)
		{
			switch (eMetric)
			{
				case SystemMetrics.SM_CXVSCROLL:
					return SystemInformation.VerticalScrollBarWidth;
			}
			return 0;
		}
	}
}
