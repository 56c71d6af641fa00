/*
 * Orders list view rows by the text of one sub-item column, compared either as parsed dates or as
 * strings, and flips the sign for descending order.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DalleRex.Reporting
{
	internal class ListViewItemComparer : IComparer
	{
		public readonly int Column;
		public readonly bool DateSort;

		public ListViewItemComparer() : this(0,true,false)
		{
		}

		/// <summary>
		/// Both constructors set Ascending, so this initializer is always overwritten.
		/// </summary>
		public readonly bool Ascending = true;

		public ListViewItemComparer(int iColumn,bool bAscending,bool bDateSort)
		{
			this.Column = iColumn;
			this.Ascending = bAscending;
			this.DateSort = bDateSort;
		}

		public int Compare(object x,object y)
		{
			int iResult = 0;
			if(this.DateSort)
			{
				DateTime dtFirst = DateTime.Parse((x as ListViewItem).SubItems[this.Column].Text);
				DateTime dtSecond = DateTime.Parse((y as ListViewItem).SubItems[this.Column].Text);
				iResult = DateTime.Compare(dtFirst,dtSecond);
			}
			else
				iResult = String.Compare((x as ListViewItem).SubItems[this.Column].Text,(y as ListViewItem).SubItems[this.Column].Text);

			if(!this.Ascending)
				iResult *= -1;

			return iResult;
		}
	}
}
