using System;
using System.Windows.Forms;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// The main window's table and query grid. Mono's grid starts an edit when it gains the focus or
	/// a click picks a cell, and ends one when it loses the focus, on a list manager that a grid
	/// with no data source lacks, so these go on to the base only while the grid has a list manager.
	/// </summary>
	public class ConsoleDataGrid : DataGrid
	{
		protected override void OnEnter(EventArgs e)
		{
			if (ListManager != null) base.OnEnter(e);
		}

		protected override void OnLeave(EventArgs e)
		{
			if (ListManager != null) base.OnLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (ListManager != null) base.OnMouseDown(e);
		}
	}
}
