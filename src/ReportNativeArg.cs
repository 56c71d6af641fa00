/*
 * Carries one report request from ReportForm to a report plug-in: the format ID, the selected
 * ranges as the same list passed in, and a newly created progress bar.
 */
using System.Collections;
using DalleRex.CommonLib;
using DalleRex.CommonData;
namespace DalleRex.Reporting
{
	/// <summary>
	/// 原生调用过程参数类。
	/// </summary>
	public class ReportNativeArg
	{
		public string FileSelectInfoFormat = "";

		/// <summary>
		/// 报表选择的数据
		/// </summary>
		public ArrayList Ranges = new ArrayList();
		
		/// <summary>
		/// 进度条
		/// </summary>
		public PWProgressBar ProgressBar;
		public ReportNativeArg(
			string astrFileSelectInfoFormat,
			ArrayList alstRanges
			)
		{
			this.FileSelectInfoFormat = astrFileSelectInfoFormat;
			this.Ranges = alstRanges;
			this.ProgressBar = new PWProgressBar();
		}
	}
}
