using System;
using System.Linq;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	public class PlugInLoadingTests
	{
		[Fact]
		public void ReportInterfaceOffersReportUnderReporting()
		{
			IPlugBI objPlugIn = typeof(ReportInterface).Assembly.GetTypes()
				.Where(t => typeof(IPlugBI).IsAssignableFrom(t) && t.IsPublic && !t.IsAbstract)
				.Select(t => (IPlugBI)Activator.CreateInstance(t))
				.Single(p => p.PlugID == "Report");

			PWMenuItem objItem = Assert.Single(objPlugIn.MenuItems);
			Assert.Equal("Reporting", objItem.ParentMenuText);
			Assert.Equal("Report", objItem.Text);
		}
	}
}
