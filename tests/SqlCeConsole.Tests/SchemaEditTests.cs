using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;
using Dallerex.SqlCeConsole;
using Xunit;

namespace SqlCeConsole.Tests
{
	public class SchemaEditTests
	{
		/// <summary>
		/// Adds one row to an editor dialog's column table, which must have the columns Column,
		/// Type, Size and Nullable.
		/// </summary>
		static void Column(DataTable cols, string name, string type, int size, bool nullable)
		{
			DataRow row = cols.NewRow();
			row["Column"] = name;
			row["Type"] = type;
			row["Size"] = size;
			row["Nullable"] = nullable;
			cols.Rows.Add(row);
		}

		/// <summary>
		/// Answers a confirmation box with Yes, so the drop goes ahead.
		/// </summary>
		static void Yes(Form box)
		{
			box.DialogResult = DialogResult.Yes;
		}

		/// <summary>
		/// Counts come back boxed; ToInt64 makes them comparable with the long literals in the
		/// assertions.
		/// </summary>
		static long Count(Console ui, string sql)
		{
			return Convert.ToInt64(ui.Scalar(sql));
		}

		// A click on the Column cell of the dialog's grid has the grid edit it; the pick is made in
		// its list, and the grid ends the edit as a Tab does.
		static DataGridComboBoxColumn Pick(Form f, string item, Action<DataGridComboBoxColumn> picking)
		{
			// The combo column is the grid's first column style; its Edit is private, so it is
			// invoked by reflection on row 0 with that cell's bounds, and the callback runs after
			// the edit starts and before the pick, so it can add a row or hook the value event.
			DataGrid grid = Console.Get<DataGrid>(f, "gridCol");
			DataGridComboBoxColumn column = (DataGridComboBoxColumn)grid.TableStyles[0].GridColumnStyles[0];
			CurrencyManager rows = (CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember];
			typeof(DataGridComboBoxColumn).GetMethod("Edit", BindingFlags.Instance | BindingFlags.NonPublic, null,
				new[] { typeof(CurrencyManager), typeof(int), typeof(System.Drawing.Rectangle), typeof(bool), typeof(string), typeof(bool) }, null)
				.Invoke(column, new object[] { rows, 0, grid.GetCellBounds(0, 0), false, null, true });
			picking(column);
			column.ComboBox.SelectedItem = item;
			grid.EndEdit(column, 0, false);
			return column;
		}

		[Fact]
		public void CreateAlterCopyAndDropTables()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE Old (Id int)");
				Console.When("EditTableForm", f =>
				{
					Console.Get<TextBox>(f, "txtName").Text = "Item";
					DataTable cols = ((EditTableForm)f).ColumnData;
					Column(cols, "Id", "int", 4, false);
					// Id is made an identity, so the inserts below leave it out and get 1 and 2.
					cols.Rows[0]["Identity"] = true;
					Column(cols, "Name", "nvarchar", 30, true);
					Column(cols, "Price", "money", 8, true);
					Console.Ok(f);
				});
				ui.Menu("mnuCreateTable_Click");
				Assert.NotNull(ui.Node("Item"));
				ui.Run("INSERT INTO Item (Name, Price) VALUES ('Pen', 2.5)");
				ui.Run("INSERT INTO Item (Name, Price) VALUES ('Ink', 4)");

				// Alter: a column renamed, one retyped, one added; the rows stay.
				ui.Select(ui.Node("Item"));
				Console.When("EditTableForm", f =>
				{
					DataTable cols = ((EditTableForm)f).ColumnData;
					// Row 1 is Name and row 2 is Price, in the order they were added above.
					cols.Rows[1]["Column"] = "Title";
					cols.Rows[2]["Type"] = "float";
					Column(cols, "Stock", "int", 4, true);
					Console.Ok(f);
				});
				ui.Menu("mnuTreeProperties_Click");
				// The wait needs the tree rebuilt with both tables and the Stock column present on
				// the device.
				Console.Pump(() => ui.Tree.Nodes.Count > 0 && ui.Tree.Nodes[0].Nodes.Count == 2 && Count(ui, "SELECT count(*) FROM pragma_table_info('Item') WHERE name = 'Stock'") == 1);
				Assert.Equal("Pen", ui.Scalar("SELECT Title FROM Item WHERE Id = 1"));
				Assert.Equal(2L, Count(ui, "SELECT count(*) FROM Item"));
				Assert.Equal("float", ui.Scalar("SELECT type FROM pragma_table_info('Item') WHERE name = 'Price'"));
				ui.Run("INSERT INTO Item (Title) VALUES ('Pad')");
				// The identity carries on after the alter: Pen is 1, Ink 2 and Pad 3.
				Assert.Equal(3L, Count(ui, "SELECT Id FROM Item WHERE Title = 'Pad'"));

				// Copy from the tree.
				ui.Select(ui.Node("Item"));
				Console.When("EditTableForm", Console.Ok);
				ui.Menu("mnuTreeCopy_Click");
				Console.Pump(() => ui.Tree.Nodes[0].Nodes.Count == 3);
				// The copy keeps all three rows under the name "Copy of Item".
				Assert.Equal(3L, Count(ui, "SELECT count(*) FROM \"Copy of Item\""));

				// A copy to a name that is taken fails, and the cursor comes back.
				ui.Select(ui.Node("Item"));
				Console.When("EditTableForm", Console.Ok);
				ui.Menu("mnuTreeCopy_Click");
				// "Copy of Item" already exists, so this copy fails, and the form's cursor must
				// still be reset to the default.
				Assert.Equal(Cursors.Default, ui.Form.Cursor);

				// Drop a column, then a table.
				TreeNode table = ui.Node("Item");
				table.Expand();
				ui.Select(ui.Node("Item", "Columns", "Stock"));
				Console.When("MessageBoxForm", Yes);
				ui.Menu("mnuTreeDrop_Click");
				Assert.Equal(0L, Count(ui, "SELECT count(*) FROM pragma_table_info('Item') WHERE name = 'Stock'"));
				ui.Select(ui.Node("Old"));
				Console.When("MessageBoxForm", Yes);
				ui.Menu("mnuTreeDrop_Click");
				Assert.Equal(0L, Count(ui, "SELECT count(*) FROM sqlite_master WHERE name = 'Old'"));
				// Item and Copy of Item are the two tables that remain.
				Assert.Equal(2, ui.Tree.Nodes[0].Nodes.Count);
			}
		}

		[Fact]
		public void IndexesKeysAndForeignKeysAreMadeEditedAndDropped()
		{
			using (Console ui = new Console())
			{
				ui.Open("Shop.sdf", "CREATE TABLE Dept (Id int NOT NULL, Name nvarchar(20))", "CREATE TABLE Emp (No int, DeptId int)");
				ui.Select(ui.Node("Dept"));
				Console.When("EditIndexForm", f =>
				{
					Console.Get<TextBox>(f, "txtName").Text = "PK_Dept";
					Console.Get<CheckBox>(f, "chkPrimary").Checked = true;
					// The empty grid's new row; the pick raises the column's callback.
					object picked = null;
					// The callback set here records the value that the pick passes to it.
					DataGridComboBoxColumn column = Pick(f, "Id", c => c.ComboBoxValueChanged = (row, value) => picked = value);
					Assert.Equal("Id", picked);
					// With nothing left pending, a further commit succeeds.
					DataGrid grid = Console.Get<DataGrid>(f, "gridCol");
					Assert.True((bool)typeof(DataGridComboBoxColumn).GetMethod("Commit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(column, new object[] { grid.BindingContext[grid.DataSource, grid.DataMember], 0 }));
					Console.Ok(f);
				});
				ui.Menu("mnuTreeCreateIndex_Click");
				ui.Select(ui.Node("Dept"));
				Console.When("EditIndexForm", f =>
				{
					Console.Get<TextBox>(f, "txtName").Text = "IX_Name";
					Console.Get<CheckBox>(f, "chkUnique").Checked = true;
					// The new row that the grid adds itself when it is clicked keeps the pick.
					Pick(f, "Name", c => { DataGrid g = Console.Get<DataGrid>(f, "gridCol"); g.BindingContext[g.DataSource, g.DataMember].AddNew(); });
					// The second field of an index column row holds its sort order.
					Console.Get<DataTable>(f, "tableCol").Rows[0][1] = "DESC";
					Console.Ok(f);
				});
				ui.Menu("mnuTreeCreateIndex_Click");
				ui.Node("Dept").Expand();
				Assert.NotNull(ui.Node("Dept", "Indexes", "PK_Dept"));

				// Edit the index: it becomes ascending and not unique.
				ui.Select(ui.Node("Dept", "Indexes", "IX_Name"));
				Console.When("EditIndexForm", f =>
				{
					Console.Get<CheckBox>(f, "chkUnique").Checked = false;
					Console.Get<DataTable>(f, "tableCol").Rows[0][1] = "ASC";
					Console.Ok(f);
				});
				ui.Menu("mnuTreeProperties_Click");
				// After the edit the index is no longer unique.
				Assert.Equal(0L, Convert.ToInt64(ui.Scalar("SELECT \"unique\" FROM pragma_index_list('Dept') WHERE name = 'IX_Name'")));

				ui.Select(ui.Node("Emp"));
				Console.When("EditForeignKeyForm", f =>
				{
					Console.Get<TextBox>(f, "txtFkName").Text = "FK_Emp_Dept";
					ComboBox target = Console.Get<ComboBox>(f, "cbxTgtTable");
					target.SelectedIndex = target.FindStringExact("Dept");
					Console.Get<DataTable>(f, "m_tableCol").Rows.Add("DeptId", "Id");
					// A row with its target left empty still gives a statement.
					DataRow half = Console.Get<DataTable>(f, "m_tableCol").Rows.Add("No");
					// The half row adds "No" to the key columns and an empty quoted name to the
					// target columns; deleting it keeps it out of the statement run on OK.
					Assert.Contains("\"DeptId\", \"No\") REFERENCES \"Dept\" (\"Id\", \"\")", ((EditForeignKeyForm)f).CreateCommand);
					half.Delete();
					Console.Ok(f);
				});
				ui.Menu("mnuTreeCreateFK_Click");
				Assert.Equal("Dept", ui.Scalar("SELECT \"table\" FROM pragma_foreign_key_list('Emp')"));

				ui.Node("Emp").Expand();
				ui.Select(ui.Node("Emp", "Foreign Keys", "FK_Emp_Dept"));
				Console.When("EditForeignKeyForm", f => { Console.Get<CheckBox>(f, "chkDelete").Checked = true; Console.Ok(f); });
				ui.Menu("mnuTreeProperties_Click");
				// With chkDelete checked, the key becomes ON DELETE CASCADE.
				Assert.Equal("CASCADE", ui.Scalar("SELECT on_delete FROM pragma_foreign_key_list('Emp')"));

				ui.Node("Emp").Expand();
				ui.Select(ui.Node("Emp", "Foreign Keys", "FK_Emp_Dept"));
				Console.When("MessageBoxForm", Yes);
				ui.Menu("mnuTreeDrop_Click");
				Assert.Equal(0L, Convert.ToInt64(ui.Scalar("SELECT count(*) FROM pragma_foreign_key_list('Emp')")));

				// The node is expanded and found again before each drop.
				ui.Node("Dept").Expand();
				ui.Select(ui.Node("Dept", "Indexes", "PK_Dept"));
				Console.When("MessageBoxForm", Yes);
				ui.Menu("mnuTreeDrop_Click");
				ui.Node("Dept").Expand();
				ui.Select(ui.Node("Dept", "Indexes", "IX_Name"));
				Console.When("MessageBoxForm", Yes);
				ui.Menu("mnuTreeDrop_Click");
				// With both indexes dropped, Dept has none left.
				Assert.Equal(0L, Convert.ToInt64(ui.Scalar("SELECT count(*) FROM pragma_index_list('Dept')")));
			}
		}
	}
}
