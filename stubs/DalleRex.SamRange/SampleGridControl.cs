// Stand-in for the host program's range grid library (DalleRex.SamRange): the grid of objects
// and their selected date ranges on the Report window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.PlugIn;

namespace DalleRex.SamRange
{
	public class SampleGridControlListCountChangeEventArgs : EventArgs
	{
	}

	public delegate void SampleGridControlListCountChangeEventHandler(object sender, SampleGridControlListCountChangeEventArgs e);

	/// <summary>
	/// Lists objects with editable start and end dates, which are written into each object's
	/// SelectedDataStart and SelectedDataEnd. Objects can be added with AddItem or dropped onto
	/// the grid; every change of the count raises ListCountChanged.
	/// </summary>
	public class SampleGridControl : UserControl
	{
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";
		private readonly DataGridView m_dgvItems = new DataGridView();
		private readonly ArrayList m_arItems = new ArrayList();

		public IHostBI m_objHost;

		public event SampleGridControlListCountChangeEventHandler ListCountChanged;

		public SampleGridControl()
		{
			m_dgvItems.Dock = DockStyle.Fill;
			m_dgvItems.AllowUserToAddRows = false;
			// Delete is handled below, which removes the object with its row.
			m_dgvItems.AllowUserToDeleteRows = false;
			m_dgvItems.AllowUserToResizeRows = false;
			m_dgvItems.RowHeadersVisible = false;
			m_dgvItems.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			m_dgvItems.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			m_dgvItems.Columns.Add("Object", "Object");
			m_dgvItems.Columns.Add("Type", "Type");
			m_dgvItems.Columns.Add("Start", "Start");
			m_dgvItems.Columns.Add("End", "End");
			m_dgvItems.Columns[0].ReadOnly = true;
			m_dgvItems.Columns[1].ReadOnly = true;
			m_dgvItems.CellValidating += ValidateDate;
			m_dgvItems.CellEndEdit += (sender, e) => ShowRow(e.RowIndex);
			m_dgvItems.KeyDown += DeleteSelected;
			m_dgvItems.AllowDrop = true;
			m_dgvItems.DragEnter += (sender, e) => e.Effect = Dropped(e.Data) != null ? DragDropEffects.Copy : DragDropEffects.None;
			m_dgvItems.DragDrop += (sender, e) => AddItem(Dropped(e.Data));
			Controls.Add(m_dgvItems);
		}

		/// <summary>The object types that may be dropped onto the grid.</summary>
		public ObjectType DataTypes { get; set; }
		public string CaptionText { get; set; }
		public bool Repaint { get; set; }

		/// <summary>Shows the start and end date columns.</summary>
		public bool DateColumns
		{
			get { return m_dgvItems.Columns[2].Visible; }
			set { m_dgvItems.Columns[2].Visible = value; m_dgvItems.Columns[3].Visible = value; }
		}

		/// <summary>The objects listed, in grid order.</summary>
		public ArrayList Items
		{
			get { return m_arItems; }
		}

		/// <summary>Adds an object; one without a selected range gets its data span.</summary>
		public void AddItem(BasePWObject objItem)
		{
			if (objItem.SelectedDataStart == DateTime.MinValue && objItem.SelectedDataEnd == DateTime.MinValue)
			{
				objItem.SelectedDataStart = objItem.DataStart;
				objItem.SelectedDataEnd = objItem.DataEnd;
			}
			m_arItems.Add(objItem);
			m_dgvItems.Rows.Add();
			ShowRow(m_arItems.Count - 1);
			OnListCountChanged();
		}

		public void Clear()
		{
			m_arItems.Clear();
			m_dgvItems.Rows.Clear();
			OnListCountChanged();
		}

		/// <summary>Sorts the objects by selected start, then selected end.</summary>
		public void StartEndSort()
		{
			m_arItems.Sort(Comparer<BasePWObject>.Create((x, y) =>
			{
				int iResult = x.SelectedDataStart.CompareTo(y.SelectedDataStart);
				return iResult != 0 ? iResult : x.SelectedDataEnd.CompareTo(y.SelectedDataEnd);
			}));
			for (int i = 0; i < m_arItems.Count; i++)
			{
				ShowRow(i);
			}
		}

		private void ShowRow(int iRow)
		{
			BasePWObject objItem = (BasePWObject)m_arItems[iRow];
			DataGridViewRow objRow = m_dgvItems.Rows[iRow];
			objRow.Cells[0].Value = objItem.Name;
			objRow.Cells[1].Value = objItem.DataObjectType.ToString();
			objRow.Cells[2].Value = objItem.SelectedDataStart.ToString(DATE_FORMAT);
			objRow.Cells[3].Value = objItem.SelectedDataEnd.ToString(DATE_FORMAT);
		}

		/// <summary>A typed date is written into the object; text that is not a date is refused.</summary>
		private void ValidateDate(object sender, DataGridViewCellValidatingEventArgs e)
		{
			if (e.ColumnIndex < 2 || e.RowIndex >= m_arItems.Count)
			{
				return;
			}
			DateTime dtValue;
			if (!DateTime.TryParse(Convert.ToString(e.FormattedValue), out dtValue))
			{
				e.Cancel = true;
				return;
			}
			BasePWObject objItem = (BasePWObject)m_arItems[e.RowIndex];
			if (e.ColumnIndex == 2)
			{
				objItem.SelectedDataStart = dtValue;
			}
			else
			{
				objItem.SelectedDataEnd = dtValue;
			}
		}

		private void DeleteSelected(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Delete || m_dgvItems.IsCurrentCellInEditMode || m_dgvItems.SelectedRows.Count == 0)
			{
				return;
			}
			foreach (DataGridViewRow objRow in m_dgvItems.SelectedRows)
			{
				m_arItems.RemoveAt(objRow.Index);
				m_dgvItems.Rows.Remove(objRow);
			}
			OnListCountChanged();
		}

		/// <summary>The dropped object when it is of the DataTypes kinds, else null.</summary>
		private BasePWObject Dropped(IDataObject objData)
		{
			BasePWObject objItem = (objData.GetData(typeof(PWObject)) ?? objData.GetData(typeof(RemotePWObject))) as BasePWObject;
			if (objItem == null)
			{
				return null;
			}
			return objItem.IsOfTypes(DataTypes) ? objItem : null;
		}

		private void OnListCountChanged()
		{
			ListCountChanged?.Invoke(this, new SampleGridControlListCountChangeEventArgs());
		}
	}
}
