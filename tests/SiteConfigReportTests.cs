/*
 * Exercises the Site Configuration report plug-in. Generate sends an object to the Report window,
 * chooses the format, presses Generate and returns every open configuration form. Outline and
 * Choose read and drive the category tree on the form's properties control, and Texts collects the
 * values of a page's custom fields. Export handles the modal window that the site page's Export
 * button opens: PerformClick returns only after that window closes, so a timer running inside the
 * modal loop finds the window and acts on it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;
using DalleRex.Reporting;
using Xunit;

namespace Tests
{
	/// <summary>The Site Configuration report, run through the host stand-in.</summary>
	public class SiteConfigReportTests : HostTestBase
	{
		/// <summary>Sends the object to the Report window, chooses Site Configuration and presses Generate.</summary>
		private SiteConfigForm[] Generate(string strName, ObjectType eType)
		{
			ReportForm frmReport = OpenReportWindow();
			PWObject objObject = Host.Database.FindObject(strName, eType, null, false);
			Assert.True(Host.SendObject(Host.ContextMenuItems(objObject).Single(), objObject));
			ComboBox cmbFormat = Find<ComboBox>(frmReport, "cmbFormat");
			cmbFormat.SelectedItem = PlugIn("SiteConfigReport");
			// Checking the selection makes a missing format fail here rather than later at
			// Generate.
			Assert.Same(PlugIn("SiteConfigReport"), cmbFormat.SelectedItem);
			Find<Button>(frmReport, "btnGenerate").PerformClick();
			// This returns all open configuration forms, including any left over from an earlier
			// call in the same test.
			return Application.OpenForms.OfType<SiteConfigForm>().ToArray();
		}

		private static PropertiesControl Properties(Form frmSite)
		{
			return frmSite.Controls.OfType<PropertiesControl>().Single();
		}

		/// <summary>The category tree, one node a line, indented by depth.</summary>
		private static string Outline(TreeNodeCollection objNodes, string strIndent = "")
		{
			// Each level adds two spaces and every node ends with a newline, so an event under
			// Event Details under a channel is indented four spaces.
			return string.Concat(objNodes.Cast<TreeNode>().Select(n => strIndent + n.Text + "\n" + Outline(n.Nodes, strIndent + "  ")));
		}

		/// <summary>Chooses the node at the path of texts and returns the page shown.</summary>
		private static Control Choose(Form frmSite, params string[] arPath)
		{
			TreeView tvwCategories = Properties(frmSite).Controls.OfType<TreeView>().Single();
			// Single at each level fails if a text is missing or appears twice among its siblings.
			TreeNode objNode = tvwCategories.Nodes.Cast<TreeNode>().Single(n => n.Text == arPath[0]);
			foreach (string strText in arPath.Skip(1))
			{
				objNode = objNode.Nodes.Cast<TreeNode>().Single(n => n.Text == strText);
			}
			tvwCategories.SelectedNode = objNode;
			// Setting SelectedNode makes the control switch pages, so the page read back belongs
			// to that node.
			return Properties(frmSite).SelectedPage;
		}

		private static string[] Texts(System.Collections.ArrayList arTextBoxes)
		{
			return arTextBoxes.Cast<TextBox>().Select(t => t.Text).ToArray();
		}

		[Fact]
		public void AGroupOfTwoSitesOpensAWindowPerSiteWithItsTreeAndPages()
		{
			OpenHost(null);
			SiteConfigForm[] arForms = Generate("Ridge District", ObjectType.Group);

			Assert.Empty(Messages());
			// A group holding two sites opens one window per site, each titled with the site name
			// followed by " Site Configuration".
			Assert.Equal(new[] { "Ridge Reservoir Site Configuration", "Ridge Reservoir Zone B Site Configuration" }, arForms.Select(f => f.Text).OrderBy(s => s));
			SiteConfigForm frmMain = arForms.Single(f => f.Text == "Ridge Reservoir Site Configuration");
			Assert.True(frmMain.Visible);
			Assert.Equal("Site Configuration", frmMain.Controls.OfType<DalleRexHeader>().Single().LabelText);
			Assert.Equal("General\n  Site Details\n  Logger Information\n" +
				"Channel 1 - Inlet flow\n  Channel Details\n  15 Minutes Average\n  Event Details\n    Event 1\n    Event 2\n  1 Hour Maximum\n" +
				"Channel 2 - Outlet pressure\n  Channel Details\n  5 Minutes Minimum\n  Event Details\n",
				Outline(Properties(frmMain).Controls.OfType<TreeView>().Single().Nodes));

			// The site page is shown first; group and sub group come from the site's ancestors.
			SiteDetailsControl objSite = Assert.IsType<SiteDetailsControl>(Properties(frmMain).SelectedPage);
			Assert.Equal(new[] { "Ridge Reservoir", "RX40-10234", "+44 1632 960123", "DX-400 Flow Logger", "Inlet main, chamber 2", "Ridge District", "Ridge Reservoirs" },
				new[] { objSite.txtSiteName, objSite.txtSerialNumber, objSite.txtPhoneNumber, objSite.txtLoggerType, objSite.txtNotes, objSite.txtGroup, objSite.txtSubGroup }.Select(t => t.Text));

			// Flow Total (Index) is shown converted from pulses (litres) to gallons, on both pages.
			LoggerInformation objInfo = Assert.IsType<LoggerInformation>(Choose(frmMain, "General", "Logger Information"));
			Assert.Equal(new[] { "Logging method", "Flow calibration", "Flow Total (Index)", "Modem" }, objInfo.m_arCustomLabels.Cast<Label>().Select(l => l.Text));
			Assert.Equal(new[] { "Continuous", "1 pulse = 1 l", "1000", "" }, Texts(objInfo.m_arCustomTextBoxes));
			ChannelDetailsControl objChannel = Assert.IsType<ChannelDetailsControl>(Choose(frmMain, "Channel 1 - Inlet flow"));
			Assert.Equal(new[] { "Flow", "Magflow 150 mm", "2000", "1 l" }, new[] { objChannel.txtDescription.Text, objChannel.txtSensorName.Text }.Concat(Texts(objChannel.m_arCustomTextBoxes)));

			LoggingFunctionDetailsControl objFunction = Assert.IsType<LoggingFunctionDetailsControl>(Choose(frmMain, "Channel 1 - Inlet flow", "15 Minutes Average"));
			Assert.Equal(new[] { "15 Minutes Average", "Average", "15 Minutes", "l/s" }, new[] { objFunction.txtDescription.Text, objFunction.txtDataType.Text, objFunction.txtLoggingInterval.Text }.Concat(Texts(objFunction.m_arCustomTextBoxes)));

			// Several events sit under Event Details, a single one directly under its channel.
			EventDetailsControl objEvent = Assert.IsType<EventDetailsControl>(Choose(frmMain, "Channel 1 - Inlet flow", "Event Details"));
			// The Event Details node and its first event show the same page object, so choosing
			// the parent shows Event 1.
			Assert.Same(objEvent, Choose(frmMain, "Channel 1 - Inlet flow", "Event Details", "Event 1"));
			// The thresholds are formatted with F2 in the current culture, so the expected strings
			// are built the same way.
			Assert.Equal(new[] { "High flow", 42.5.ToString("F2"), 0.0.ToString("F2"), 1.25.ToString("F2"), "5 min" },
				new[] { objEvent.txtType.Text, objEvent.txtHighThreshold.Text, objEvent.txtLowThreshold.Text, objEvent.txtDeadband.Text }.Concat(Texts(objEvent.m_arCustomTextBoxes)));
			Assert.True(objEvent.chkAlarm.Checked);
			Assert.False(((EventDetailsControl)Choose(frmMain, "Channel 1 - Inlet flow", "Event Details", "Event 2")).chkAlarm.Checked);
			objEvent = Assert.IsType<EventDetailsControl>(Choose(frmMain, "Channel 2 - Outlet pressure", "Event Details"));
			Assert.Equal(new[] { "Low pressure", "0.05 bar", "SMS duty engineer" }, new[] { objEvent.txtType.Text }.Concat(Texts(objEvent.m_arCustomTextBoxes)));

			// The virtual site has its own configuration, without logger information.
			SiteConfigForm frmVirtual = arForms.Single(f => f != frmMain);
			Assert.Equal("General\n  Site Details\nChannel 1 - Zone B demand\n  Channel Details\n  1 Day Volume\n  Event Details\n",
				Outline(Properties(frmVirtual).Controls.OfType<TreeView>().Single().Nodes));
		}

		/// <summary>
		/// Presses the site page's Export button; while its modal window (titled strTitle) is
		/// open, the action gets it and closes it.
		/// </summary>
		private static void Export(Form frmSite, string strTitle, Action<Form> actDialog)
		{
			bool bDone = false;
			// The flag stops a second tick from handling the window again. Ticks run on the UI
			// thread inside the modal loop, every 100 ms.
			Timer tmrDialog = new Timer { Interval = 100 };
			tmrDialog.Tick += (sender, e) =>
			{
				Form frmDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == strTitle && f.Visible);
				if (frmDialog != null && !bDone)
				{
					bDone = true;
					tmrDialog.Stop();
					actDialog(frmDialog);
				}
			};
			tmrDialog.Start();
			// This blocks until the modal window closes, so the action must close it or the test
			// never returns.
			Find<Button>((Control)Properties(frmSite).Pages[0], "btnExport").PerformClick();
			// The timer is stopped in case the window never appeared; the assert then reports
			// that.
			tmrDialog.Stop();
			Assert.True(bDone);
		}

		[Fact]
		public void ExportSavesACopyOfTheSetupFileUnderTheSiteNameWithItsSuffix()
		{
			OpenHost(null);
			string strFolder = Path.GetDirectoryName(Host.Database.FileName);
			// The setup file is placed in a setup folder beside the database file, copied from the
			// test output's own setup folder.
			Directory.CreateDirectory(Path.Combine(strFolder, "setup"));
			string strSource = Path.Combine(strFolder, "setup", "ridge-reservoir-zone-b.virtual.setup.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup", Path.GetFileName(strSource)), strSource);
			Form frmSite = Generate("Ridge Reservoir Zone B", ObjectType.Site).Single();

			// The proposed name is the site name; the file type keeps the virtual suffix.
			string strProposed = null, strType = null;
			Export(frmSite, "Save As", frmDialog =>
			{
				// The editable combo is the file name box; the file type combo is the one listing
				// "All files (*.*)".
				ComboBox cmbName = frmDialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				strProposed = cmbName.Text;
				strType = frmDialog.Controls.OfType<ComboBox>().Single(c => c.Items.Contains("All files (*.*)")).Text;
				// A full path makes the dialog save into the database folder and not its current
				// directory.
				cmbName.Text = Path.Combine(strFolder, strProposed);
				frmDialog.AcceptButton.PerformClick();
			});

			Assert.Equal("Ridge Reservoir Zone B", strProposed);
			Assert.Equal("Site configuration files (*.virtual.setup.xml)", strType);
			// The export must be a byte-for-byte copy of the setup file.
			Assert.Equal(File.ReadAllBytes(strSource), File.ReadAllBytes(Path.Combine(strFolder, "Ridge Reservoir Zone B.virtual.setup.xml")));

			// Without the setup file nothing is saved and the user is told which file is missing.
			File.Delete(strSource);
			Export(frmSite, "Cannot find site configuration file", frmBox => frmBox.Close());
			// GetFiles searches only the top folder, so the single match is the earlier export and
			// nothing new was written.
			Assert.Single(Directory.GetFiles(strFolder, "*.setup.xml"));
		}

		[Fact]
		public void AVirtualSiteIsOfferedThroughItsMainSiteButOpensOnlyWithAConfigurationOfItsOwn()
		{
			OpenHost(@"<database name='Db'>
	<object type='Group' name='East'>
		<object type='Site' name='Main'><object type='Config' name='Configuration'><config file='main.setup.xml'/></object></object>
		<object type='Site' name='Zone'><value name='VirtualSite' type='bool'>true</value><value name='MainSite'>MAIN</value></object>
	</object>
	<object type='Group' name='West'>
		<object type='Site' name='Lost'><value name='VirtualSite' type='bool'>true</value><value name='MainSite'>Main</value></object>
	</object>
</database>");
			IPlugInReport objSiteConfig = (IPlugInReport)PlugIn("SiteConfigReport");

			// The main site is looked up by name under the virtual site's own parent only.
			Assert.True(objSiteConfig.ContainsData(Host.Database.FindObject("Zone", ObjectType.Site, null, false)));
			// Lost's main site isn't under its own parent, West, so it has no data, and neither
			// does West as a group.
			Assert.False(objSiteConfig.ContainsData(Host.Database.FindObject("Lost", ObjectType.Site, null, false)));
			Assert.False(objSiteConfig.ContainsData(Host.Database.FindObject("West", ObjectType.Group, null, false)));

			// Zone has no Config object of its own, so no window opens and the no-data message is
			// shown.
			Assert.Empty(Generate("Zone", ObjectType.Site));
			Assert.Equal(new[] { "No data found." }, Messages());
		}
	}
}
