// Stand-in for the host program's common data library (DalleRex.CommonData): the object tree
// that the host shows and hands to plug-ins.
using System;
using System.Collections;

namespace DalleRex.CommonData
{
	/// <summary>
	/// Kinds of object in the tree, as flags so plug-ins can combine them. The order is the
	/// hierarchy: everything up to Site ranks at or below a site.
	/// </summary>
	[Flags]
	public enum ObjectType
	{
		None = 0,
		Base = 1,
		PWGroup = 2,
		PWObject = 4,
		PWDateRange = 8,
		Database = 16,
		Group = 32,
		SubGroup = 64,
		Site = 128,
		logger = 256,
		Channel = 512,
		Function = 1024,
		Folder = 2048,
		EventLog = 4096,
		Pump = 8192,
		Config = 16384
	}

	/// <summary>Kinds of data a remote object may carry.</summary>
	public enum DataTypes
	{
		Data,
		DataCol,
		LoggingFunctions,
		Event,
		Config
	}

	/// <summary>An object of the tree: a name, a type, its parent and children, and the selected data range.</summary>
	public abstract class BasePWObject
	{
		private readonly ArrayList m_arChildren = new ArrayList();

		protected BasePWObject(string strName, ObjectType eType)
		{
			Name = strName;
			DataObjectType = eType;
		}

		public string Name { get; }
		public ObjectType DataObjectType { get; }
		public BasePWObject Parent { get; private set; }
		public ArrayList Children { get { return m_arChildren; } }
		public DateTime SelectedDataStart { get; set; }
		public DateTime SelectedDataEnd { get; set; }

		/// <summary>First and last time of the data at or under this object; MinValue when it has none.</summary>
		public DateTime DataStart { get; set; }
		public DateTime DataEnd { get; set; }

		/// <summary>
		/// Whether the object is one of the kinds a mask names: Base stands for any object,
		/// PWObject for any local object, PWDateRange for any remote object (one that carries its
		/// own data over its own span), PWGroup for a Database, Group or SubGroup; otherwise the
		/// object's own type must be in the mask.
		/// </summary>
		public bool IsOfTypes(ObjectType eMask)
		{
			ObjectType eGroups = ObjectType.Database | ObjectType.Group | ObjectType.SubGroup;
			return (eMask & (ObjectType.Base | DataObjectType)) != 0 ||
				(this is PWObject && (eMask & ObjectType.PWObject) != 0) ||
				(this is RemotePWObject && (eMask & ObjectType.PWDateRange) != 0) ||
				((DataObjectType & eGroups) != 0 && (eMask & ObjectType.PWGroup) != 0);
		}

		public void AddChild(BasePWObject objChild)
		{
			objChild.Parent = this;
			m_arChildren.Add(objChild);
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>An object of the local database.</summary>
	public class PWObject : BasePWObject
	{
		public delegate PWObject RecurseObjectsHandler(PWObject objPWObject, object objState);

		private readonly Hashtable m_htCustomValues = new Hashtable();

		public PWObject(string strName, ObjectType eType) : base(strName, eType)
		{
		}

		/// <summary>Named values of the object, e.g. "Channel", "EventDataType", "VirtualSite", "MainSite".</summary>
		public Hashtable CustomValues { get { return m_htCustomValues; } }

		/// <summary>
		/// Calls the handler for this object and then its descendants, depth first, and stops at
		/// the first non-null result, which it returns; null when every call gave null.
		/// </summary>
		public PWObject RecurseObjects(RecurseObjectsHandler handler, object objState)
		{
			PWObject objResult = handler(this, objState);
			foreach (BasePWObject objChild in Children)
			{
				if (objResult != null)
				{
					break;
				}
				if (objChild is PWObject)
				{
					objResult = ((PWObject)objChild).RecurseObjects(handler, objState);
				}
			}
			return objResult;
		}

		/// <summary>Copies this object's selected range onto all its descendants.</summary>
		public void UpdateSelectedChildDates()
		{
			foreach (BasePWObject objChild in Children)
			{
				objChild.SelectedDataStart = SelectedDataStart;
				objChild.SelectedDataEnd = SelectedDataEnd;
				if (objChild is PWObject)
				{
					((PWObject)objChild).UpdateSelectedChildDates();
				}
			}
		}
	}

	/// <summary>
	/// An object whose data comes from a remote source rather than the local database. It carries
	/// its own logging functions, event log and logger configuration.
	/// </summary>
	public class RemotePWObject : BasePWObject
	{
		public RemotePWObject(string strName, ObjectType eType) : base(strName, eType)
		{
		}

		public ArrayList LoggingFunctions { get; } = new ArrayList();
		public EventData EventData { get; set; }
		public LoggerConfig Config { get; set; }

		/// <summary>
		/// Data and DataCol: a function or folder with logging functions; LoggingFunctions: any
		/// logging functions; Event: an event log; Config: a logger configuration.
		/// </summary>
		public bool ContainsData(DataTypes eType)
		{
			switch (eType)
			{
				case DataTypes.Data:
					return LoggingFunctions.Count > 0 &&
						(DataObjectType == ObjectType.Function || DataObjectType == ObjectType.Folder);
				case DataTypes.DataCol:
				case DataTypes.LoggingFunctions:
					return LoggingFunctions.Count > 0;
				case DataTypes.Event:
					return EventData != null && !EventData.IsEmpty;
				case DataTypes.Config:
					return Config != null;
			}
			return false;
		}

		/// <summary>The single item of a kind: the first logging function, the event log or the configuration.</summary>
		public object Data(DataTypes eType)
		{
			switch (eType)
			{
				case DataTypes.Data:
				case DataTypes.DataCol:
				case DataTypes.LoggingFunctions:
					return LoggingFunctions.Count > 0 ? LoggingFunctions[0] : null;
				case DataTypes.Event:
					return EventData;
				case DataTypes.Config:
					return Config;
			}
			return null;
		}

		/// <summary>All logging functions the object carries.</summary>
		public ArrayList DataCollection(DataTypes eType)
		{
			return new ArrayList(LoggingFunctions);
		}
	}
}
