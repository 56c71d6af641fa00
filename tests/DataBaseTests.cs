/*
 * Checks the DataBase behaviour the report plug-ins rely on: a depth-first walk that stops early,
 * name lookup limited by type and optionally by parent, fresh copies handed out by GetEventData
 * and GetLoggedData, and event parameters saved through the host reaching both the open database
 * and its file. Each test but the last builds its own DataBase from the written sample; the last
 * goes through OpenHost so that Host.Execute works on the same database.
 */
using System;
using System.Collections.Generic;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;

namespace Tests
{
	/// <summary>The database rules the report plug-ins rest on.</summary>
	public class DataBaseTests : HostTestBase
	{
		/// <summary>
		/// The callback gets each object, the state passed as the last argument, and whether it is
		/// the start object. A non-null return ends the walk and becomes the result. Starting at
		/// North with state "Ch1", the walk goes North, Main, Logger, Events, Ch1 and stops there,
		/// so nothing after Ch1 is visited, and only North is flagged as the start.
		/// </summary>
		[Fact]
		public void RecurseObjectsVisitsTheStartThenItsDescendantsAndStopsAtTheFirstResult()
		{
			DataBase objDataBase = new DataBase(WriteDataBase(DATABASE));
			List<string> lstVisited = new List<string>();
			PWObject objResult = objDataBase.RecurseObjects((objObject, objState, bStart) =>
			{
				lstVisited.Add(objObject.Name + (bStart ? " (start)" : ""));
				return objObject.Name == objState as string ? objObject : null;
			}, objDataBase.FindObject("North", ObjectType.Group, null, false), "Ch1");

			Assert.Equal("Ch1", objResult.Name);
			Assert.Equal(new[] { "North (start)", "Main", "Logger", "Events", "Ch1" }, lstVisited);
		}

		[Fact]
		public void FindObjectSearchesTheWholeTreeOrOnlyUnderTheParent()
		{
			DataBase objDataBase = new DataBase(WriteDataBase(DATABASE));
			// Names match regardless of case: "south" finds the South group.
			PWObject objSouth = objDataBase.FindObject("south", ObjectType.Group, null, false);

			Assert.Equal("North", objDataBase.FindObject("Main", ObjectType.Site, null, false).Parent.Name);
			// A site named Main also stands under South. Passing South as the parent returns that
			// site, not North's, and the Manager's FindObject matches "MAIN" the same way.
			Assert.Same(objSouth, objDataBase.Manager.FindObject("MAIN", ObjectType.Site, objSouth, false).Parent);
			// With a parent given, the search stays under it, so a channel elsewhere in the tree
			// is not found.
			Assert.Null(objDataBase.FindObject("Flow", ObjectType.Channel, objSouth, false));
			// The type must match as well: Main exists only as a site.
			Assert.Null(objDataBase.FindObject("Main", ObjectType.Group, null, false));
		}

		[Fact]
		public void GetEventDataGivesAChannelAFreshCopyOfItsLoggersLog()
		{
			DataBase objDataBase = new DataBase(WriteDataBase(DATABASE));
			PWObject objChannel = objDataBase.FindObject("Ch1", ObjectType.Channel, null, false);

			// Removing a block from the first result leaves the second with both blocks, so each
			// call builds a new EventData. The site name comes from the site above the channel.
			EventData objFirst = objDataBase.GetEventData(objChannel, EventDataBlockTypes.none);
			objFirst.EventDataBlocks.RemoveAt(0);
			EventData objSecond = objDataBase.GetEventData(objChannel, EventDataBlockTypes.Pump);

			Assert.Equal(2, objSecond.EventDataBlocks.Count);
			Assert.Equal("Main", objSecond.SiteName);
			// A channel without event data, such as Flow, gives null rather than an empty
			// EventData.
			Assert.Null(objDataBase.GetEventData(objDataBase.FindObject("Flow", ObjectType.Channel, null, false), EventDataBlockTypes.none));
		}

		[Fact]
		public void GetLoggedDataGivesAChannelANewCopyOfItsFunctionsReadings()
		{
			DataBase objDataBase = new DataBase(WriteDataBase(DATABASE));
			PWObject objChannel = objDataBase.FindObject("Flow", ObjectType.Channel, null, false);

			// Each call returns a new LoggingFunction carrying the site name and the time its data
			// finishes; a site such as Spare gives null.
			LoggingFunction objFunction = objDataBase.GetLoggedData(objChannel);

			Assert.NotSame(objFunction, objDataBase.GetLoggedData(objChannel));
			Assert.Equal("Main", objFunction.SiteName);
			Assert.Equal(new DateTime(2024, 3, 1, 1, 0, 0), objFunction.DataFinish);
			Assert.Null(objDataBase.GetLoggedData(objDataBase.FindObject("Spare", ObjectType.Site, null, false)));
		}

		[Fact]
		public void SavedEventParametersReachLaterReadsAndTheFile()
		{
			// OpenHost is used here because the parameters are saved through Host.Execute, with
			// the "saveeventparameters" command and the edited EventData as its argument.
			DataBase objDataBase = OpenHost(DATABASE);
			PWObject objChannel = objDataBase.FindObject("Ch1", ObjectType.Channel, null, false);
			EventData objEventData = objDataBase.GetEventData(objChannel, EventDataBlockTypes.Pump);
			objEventData.GetEventDataBlock(EventDataBlockTypes.Pump, "Ch2").ExtraParameters["FlowRate"] = "2.50";

			Assert.True(Host.Execute(new PlugCmd(null, "", "saveeventparameters", objEventData)));

			// Both the open database and one read anew from its file must see the value, so the
			// save updates memory and also writes the file. The lookups use "ch2" and "flowrate",
			// so block channels and parameter keys match regardless of case.
			foreach (DataBase objRead in new[] { objDataBase, new DataBase(objDataBase.FileName) })
			{
				EventData objLater = objRead.GetEventData(objRead.FindObject("Ch1", ObjectType.Channel, null, false), EventDataBlockTypes.Pump);
				Assert.Equal("2.50", objLater.GetEventDataBlock(EventDataBlockTypes.Pump, "ch2").ExtraParameters["flowrate"]);
			}
		}
	}
}
