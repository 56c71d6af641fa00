/*
 * Checks that the opened host finds exactly one menu item across all loaded plug-ins: Report,
 * under Reporting.
 */
using System.Linq;
using DalleRex.PlugIn;
using Xunit;

namespace Tests
{
	public class PlugInLoadingTests : HostTestBase
	{
		[Fact]
		public void ReportInterfaceLoadedByTheHostOffersReportUnderReporting()
		{
			OpenHost(null);

			// A plug-in whose MenuItems is null counts as offering none.
			PWMenuItem objItem = Assert.Single(Host.PlugIns.SelectMany(p => p.MenuItems ?? new PWMenuItem[0]));
			Assert.Equal("Reporting", objItem.ParentMenuText);
			Assert.Equal("Report", objItem.Text);
		}
	}
}
