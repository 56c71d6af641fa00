/*
 * Opens each report plug-in's output window by the path a user takes: the object is sent from its
 * context menu to the Report window, the format is chosen and Generate is pressed. Faults then
 * walks a container's visible children, reports any that stand outside the client area and every
 * overlapping pair, and descends into panels, group boxes and user controls. Properties pages are
 * not reached by that descent; the test walks each PropertiesControl's pages on its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>Every form and control, created as the program creates it, lays itself out from its resources.</summary>
	public class FormLayoutTests : HostTestBase
	{
		/// <summary>
		/// Where visible controls of a container overlap each other or stand outside its client
		/// area, for the form and for the containers and user controls inside it.
		/// </summary>
		private static IEnumerable<string> Faults(Control objParent)
		{
			// Hidden controls are left out, so controls that take turns at the same place do not
			// count as overlapping.
			Control[] arChildren = objParent.Controls.Cast<Control>().Where(c => c.Visible).ToArray();
			for (int i = 0; i < arChildren.Length; i++)
			{
				if (!objParent.ClientRectangle.Contains(arChildren[i].Bounds))
				{
					yield return string.Format("{0}.{1} outside {2}", objParent.Name, arChildren[i].Name, objParent.ClientRectangle);
				}
				// j starts after i, so each pair is tested once and one overlap gives one fault.
				for (int j = i + 1; j < arChildren.Length; j++)
				{
					if (arChildren[i].Bounds.IntersectsWith(arChildren[j].Bounds))
					{
						yield return string.Format("{0}.{1} overlaps {2}", objParent.Name, arChildren[i].Name, arChildren[j].Name);
					}
				}
				// A PropertiesControl is not descended into here; the test checks its pages one by
				// one instead.
				if (arChildren[i] is Panel || arChildren[i] is GroupBox || (arChildren[i] is UserControl && !(arChildren[i] is PropertiesControl)))
				{
					foreach (string strFault in Faults(arChildren[i]))
					{
						yield return strFault;
					}
				}
			}
		}

		/// <summary>
		/// One case per report plug-in, each with an object of a type that plug-in reports on.
		/// </summary>
		[Theory]
		[InlineData("Riverside Works", ObjectType.Site, "DailyStatisticsReport")]
		[InlineData("Elm Park", ObjectType.Site, "LoggedDataReport")]
		[InlineData("Brook Farm", ObjectType.Site, "EventReport")]
		[InlineData("Overflow log", ObjectType.EventLog, "OverflowReport")]
		[InlineData("Pump 1", ObjectType.Pump, "PumpReport")]
		[InlineData("Rain Logger", ObjectType.logger, "RainGaugeReport")]
		[InlineData("Ridge Reservoir", ObjectType.Site, "SiteConfigReport")]
		public void EveryWindowOpensWithItsControlsInPlace(string strObject, ObjectType eType, string strPlugID)
		{
			OpenHost(null);
			ReportForm frmReport = OpenReportWindow();
			PWObject objObject = Host.Database.FindObject(strObject, eType, null, false);
			// The object's single context menu item sends it to the Report window opened just
			// before.
			Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
			Find<ComboBox>(frmReport, "cmbFormat").SelectedItem = PlugIn(strPlugID);
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			// Index 0 gives the plug-in's first output window.
			Form frmOut = (Form)Host.GetPlugInForm(PlugIn(strPlugID), 0);
			// Queued window messages are processed before the layout is measured.
			Application.DoEvents();

			// Nothing may have been reported to the user while the window was built.
			Assert.Empty(Messages());
			Assert.Empty(Faults(frmReport));
			Assert.Empty(Faults(frmOut));
			foreach (Control objPage in frmOut.Controls.OfType<PropertiesControl>().SelectMany(p => p.Pages.Cast<Control>()))
			{
				Assert.Empty(Faults(objPage));
			}
		}
	}
}
