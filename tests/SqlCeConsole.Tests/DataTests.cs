/*
 * Drives the console's main window through its handlers to check the table data grid, the query
 * tab, the clipboard copy and table renames against the device database. Each test opens a
 * database with setup SQL, finds tree nodes by their name path and invokes menu and event handlers
 * by name; some private members are reached by reflection. Edits to the loaded DataTable are
 * checked by querying the device directly, which shows each change reaching the database with no
 * separate save step.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Xunit;

namespace SqlCeConsole.Tests
{
	public class DataTests
	{
		/// <summary>
		/// Person refers to itself through Boss, which gives it a foreign key, and the named PK
		/// constraint gives its index node a known name.
		/// </summary>
		const string Person = "CREATE TABLE Person (Id int IDENTITY(1,1) CONSTRAINT PK_Person PRIMARY KEY, Name nvarchar(20), Boss int REFERENCES Person(Id))";

		[Fact]
		public void TableSchemaShowsInTreeAndPropertyGrid()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", Person, "CREATE INDEX IX_Name ON Person (Name)");
				TreeNode table = ui.Node("Person");
				table.Expand();
				Console.Pump(() => table.Nodes[0].Text == "Columns");
				// A table node has these three children in this order; Columns holds Id, Name and
				// Boss, and the first index is the named primary key.
				Assert.Equal(new[] { "Columns", "Indexes", "Foreign Keys" }, new[] { table.Nodes[0].Text, table.Nodes[1].Text, table.Nodes[2].Text });
				Assert.Equal(3, table.Nodes[0].Nodes.Count);
				Assert.Equal("PK_Person", table.Nodes[1].Nodes[0].Text);
				// Selecting a column node puts a ColumnEditor in the property grid; selecting the
				// table node puts a TableEditor there.
				ui.Select(ui.Node("Person", "Columns", "Name"));
				Assert.IsType<ColumnEditor>(ui.Field<PropertyGrid>("propGrid").SelectedObject);
				ui.Select(table);
				ui.Menu("mnuTreeLoadSchema_Click");
				// Reloading the schema rebuilds the node's children without duplicating them, so
				// there are still three.
				Assert.Equal(3, table.Nodes.Count);
				Assert.IsType<TableEditor>(ui.Field<PropertyGrid>("propGrid").SelectedObject);
			}
		}

		[Fact]
		public void LoadedRowsAreEditedOnTheDevice()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", Person, "INSERT INTO Person (Name) VALUES ('Ann')", "INSERT INTO Person (Name) VALUES ('Bob')");
				ui.Select(ui.Node("Person"));
				ui.Menu("mnuTreeLoadData_Click");
				DataGrid grid = ui.Field<DataGrid>("gridTable");
				Console.Pump(() => grid.DataSource != null);
				DataTable dt = ui.Field<DataTable>("m_dataTable");
				Assert.Equal(2, dt.Rows.Count);
				// The last message row's second column carries the returned-rows text.
				Assert.Equal("Returned rows ", ui.Messages.Items[ui.Messages.Items.Count - 1].SubItems[1].Text);

				dt.Rows[0]["Name"] = "Anna";
				// The change reaches the device once the row edit ends.
				dt.Rows[0].EndEdit();
				DataRow row = dt.NewRow();
				row["Name"] = "Cy";
				dt.Rows.Add(row);
				// The new row has Id 3 as soon as it is added, following Ann at 1 and Bob at 2.
				Assert.Equal(3, row["Id"]);
				// Bob, Id 2, is deleted on the device, so Cy is the only row above Id 1.
				dt.Rows[1].Delete();
				Assert.Equal("Anna", ui.Scalar("SELECT Name FROM Person WHERE Id = 1"));
				Assert.Equal("Cy", ui.Scalar("SELECT group_concat(Name) FROM Person WHERE Id > 1"));

				// A table node dropped on the grid loads it too.
				ui.Open("Other.sdf", "CREATE TABLE T (A int)", "INSERT INTO T VALUES (7)");
				ui.Select(ui.Node("T"));
				// The drop handler reads the dragged node from m_nodeDrag, so that field is set
				// directly here.
				typeof(MainForm).GetField("m_nodeDrag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ui.Form, ui.Node("T"));
				ui.Call("gridTable_DragDrop", grid, null);
				Console.Pump(() => grid.DataSource != null && ui.Field<DataTable>("m_dataTable").Rows.Count == 1);
			}
		}

		[Fact]
		public void GridWithoutDataTakesAndLosesTheFocus()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", Person);
				ui.Select(ui.Node("Person"));
				ui.Menu("mnuTreeLoadData_Click");
				DataGrid grid = ui.Field<DataGrid>("gridTable");
				Console.Pump(() => grid.DataSource != null);
				ui.Form.ActiveControl = grid;
				// The cell's bounds are taken while the grid still has data, for the click made
				// after it is cleared.
				System.Drawing.Rectangle cell = grid.GetCellBounds(0, 1);
				// Opening a database clears the grid, which keeps the focus; the tree then takes
				// it, and the cleared grid takes it back, by a click where its cell was.
				ui.Open("Other.sdf", "CREATE TABLE T (A int)");
				ui.Form.ActiveControl = ui.Tree;
				ui.Form.ActiveControl = grid;
				typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y + 5, 0) });
				ui.Form.ActiveControl = ui.Tree;
			}
		}

		[Fact]
		public void QueryTabRunsStatementsAndReportsErrors()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE T (A int, B nvarchar(5))", "INSERT INTO T VALUES (1, 'x'), (2, 'y')");
				TextBox sql = ui.Field<TextBox>("txtSQL");
				DataGrid grid = ui.Field<DataGrid>("gridSQL");
				ui.Field<TabControl>("tabGrids").SelectedIndex = 1;
				// With the query tab selected, the Run button is enabled.
				Assert.True(ui.Field<ToolBarButton>("tbbRunSQL").Enabled);

				sql.Text = "SELECT A, B FROM T ORDER BY A DESC";
				ui.Call("toolBar_ButtonClick", null, new ToolBarButtonClickEventArgs(ui.Field<ToolBarButton>("tbbRunSQL")));
				Console.Pump(() => grid.DataSource != null);
				DataView view = (DataView)grid.DataSource;
				Assert.Equal(2, view.Count);
				// DESC order puts the row with B = 'y' first.
				Assert.Equal("y", view[0]["B"]);

				sql.Text = "UPDATE T SET B = 'z'";
				ui.Menu("mnuRunQuery_Click");
				// A statement that returns no rows leaves the query grid with no data source.
				Assert.Null(grid.DataSource);
				Assert.Equal("z", ui.Scalar("SELECT min(B) FROM T"));

				// The item count before the run gives the index of the message the error adds.
				int before = ui.Messages.Items.Count;
				sql.Text = "SELECT * FROM Nothing";
				ui.Menu("mnuRunQuery_Click");
				ListViewItem err = ui.Messages.Items[before];
				Assert.Equal("SqlCeException", err.Text);
				// The message item's text is the exception's type name, and its Tag holds the
				// exception itself.
				Assert.IsType<SqlCeException>(err.Tag);
			}
		}

		[Fact]
		public void CopyGridPutsTheRowsOnTheClipboard()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE T (A int, B nvarchar(5))", "INSERT INTO T VALUES (1, 'x'), (2, 'y')");
				ui.Select(ui.Node("T"));
				ui.Menu("mnuTreeLoadData_Click");
				Console.Pump(() => ui.Field<DataGrid>("gridTable").DataSource != null);
				// A row deleted in the grid stays in its table as deleted and is left out.
				ui.Field<DataTable>("m_dataTable").Rows[1].Delete();
				ui.Menu("mnuToolCopyGrid_Click");
				IDataObject data = Clipboard.GetDataObject();
				string plain = (string)data.GetData(DataFormats.UnicodeText);
				Assert.Contains("\"x\"", plain);
				Assert.DoesNotContain("\"y\"", plain);
				object csv = data.GetData(DataFormats.CommaSeparatedValue);
				// The CSV format may come back as a string or as a stream, so both are read as
				// text.
				string text = csv as string ?? new System.IO.StreamReader((System.IO.Stream)csv).ReadToEnd();
				Assert.Contains("\"x\"", text);
				Assert.DoesNotContain("\"y\"", text);
			}
		}

		[Fact]
		public void RenamingATableLabelRenamesItOnTheDevice()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE T (A int)", "INSERT INTO T VALUES (1)");
				ui.Select(ui.Node("T"));
				ui.Menu("mnuTreeLoadData_Click");
				Console.Pump(() => ui.Field<DataGrid>("gridTable").DataSource != null);
				// The label typed over the node, as the tree's edit box takes it.
				TreeNode node = ui.Node("T");
				node.BeginEdit();
				Console.Pump(() => node.IsEditing);
				Console.Get<TextBox>(ui.Tree, "edit_text_box").Text = "Renamed";
				node.EndEdit(false);
				Console.Pump(() => node.Text == "Renamed");
				Assert.Equal(1L, Convert.ToInt64(ui.Scalar("SELECT count(*) FROM Renamed")));

				// The grid loaded before the rename is not written back, and says so; once loaded
				// again, edits are.
				ui.Field<DataTable>("m_dataTable").Rows[0]["A"] = 2;
				Assert.Equal("Warning", ui.Messages.Items[ui.Messages.Items.Count - 1].Text);
				ui.Select(node);
				ui.Menu("mnuTreeLoadData_Click");
				// The reload is complete once the table name and the grid's data source both match
				// the renamed table.
				Console.Pump(() => ui.Field<DataTable>("m_dataTable").TableName == "Renamed" && ui.Field<DataGrid>("gridTable").DataSource == ui.Field<DataTable>("m_dataTable"));
				ui.Field<DataTable>("m_dataTable").Rows[0]["A"] = 3;
				Assert.Equal(3L, Convert.ToInt64(ui.Scalar("SELECT A FROM Renamed")));
				ui.Tree.Nodes[0].BeginEdit();
				// The root node above the tables does not go into label editing.
				Assert.False(ui.Tree.Nodes[0].IsEditing);
			}
		}

		[Fact]
		public void DraggedNodeNameIsAppendedToTheQuery()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE Orders (A int)");
				TreeNode node = ui.Node("Orders");
				// The node that the tree's drag start keeps (the drag loop itself is X11's).
				typeof(MainForm).GetField("m_nodeDrag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(ui.Form, node);
				ui.Call("txtSQL_DragDrop", ui.Field<TextBox>("txtSQL"), null);
				// The drop puts a SELECT * over the dragged table's name into the query box.
				Assert.Equal("SELECT * FROM Orders", ui.Field<TextBox>("txtSQL").Text);
			}
		}
	}
}
