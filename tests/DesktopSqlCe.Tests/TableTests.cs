/*
 * Covers writing rows back and reading them by table: the table adapter's Fill, FillSchema and
 * Update on a table with an identity column, seeks on a two-column index through a rowset and a
 * TableDirect reader, and the schema tables a query reports. Person's identity starts at 10 and
 * steps by 5, so every Id an insert gets can be predicted. The steps within a test run against one
 * database, so later counts and Ids depend on the rows earlier steps left.
 */
using System;
using System.Data;
using System.Threading;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	public class TableTests
	{
		const string Person = "CREATE TABLE Person (Id int IDENTITY(10,5) PRIMARY KEY, Name nvarchar(30) NOT NULL, Age smallint DEFAULT 18, Row uniqueidentifier ROWGUIDCOL DEFAULT newid())";

		[Fact]
		public void AdapterFillsAndWritesRowsBack()
		{
			using (Device dev = new Device())
			{
				dev.Run(Person);
				dev.Run("INSERT INTO Person (Name) VALUES ('Ann')");
				SqlCeTableAdapter ad = new SqlCeTableAdapter(dev.Db, "Person");
				DataTable dt = new DataTable("Person");
				Assert.Equal(1, ad.Fill(dt));
				// The first DataTable column is named "*", ahead of Id; Fill returns 1 for the
				// single row, Ann.
				Assert.Equal("*", dt.Columns[0].ColumnName);
				Assert.Equal(10, dt.Rows[0]["Id"]);
				Assert.Equal((short)18, dt.Rows[0]["Age"]);

				DataRow added = dt.NewRow();
				added["Name"] = "Bob";
				dt.Rows.Add(added);
				ad.Update(added, DataRowAction.Add);
				// The values the device makes on insert, the next identity 15 and the newid()
				// default, are read back into the row.
				Assert.Equal(15, added["Id"]);
				Assert.IsType<Guid>(added["Row"]);

				dt.Rows[0]["Name"] = "Anna";
				ad.Update(dt.Rows[0], DataRowAction.Change);
				ad.Update(added, DataRowAction.Delete);

				Assert.Equal(1, ad.Fill(dt));
				Assert.Equal("Anna", dt.Rows[0]["Name"]);
				// Ids so far are 10 for Ann and 15 for Bob, who was deleted; the next is 20, not
				// 15, so identities are not reused.
				Assert.Equal(20, Convert.ToInt32(new SqlCeCommand("INSERT INTO Person (Name) VALUES ('Cy'); SELECT max(Id) FROM Person", new SqlCeConnection(dev.Db)).ExecuteScalar()));

				DataTable schema = new SqlCeTableAdapter(dev.Db, "Person").FillSchema(new DataTable());
				Assert.True(schema.Columns["Id"].AutoIncrement);
				Assert.Equal(10, schema.Columns["Id"].AutoIncrementSeed);
				Assert.Equal(5, schema.Columns["Id"].AutoIncrementStep);

				SqlCeRowset rs = new SqlCeTable(dev.Db, "Person").Open();
				DataTable built = rs.BuildDataTable("P");
				// The rowset's own table receives both remaining rows, Anna and Cy, with the
				// uniqueidentifier column typed as Guid.
				Assert.True(rs.LoadDataTable(built));
				Assert.Equal(2, built.Rows.Count);
				Assert.Equal(typeof(Guid), built.Columns["Row"].DataType);

				DataRow bad = dt.NewRow();
				dt.Rows.Add(bad);
				// Name is NOT NULL and this row has none, so the device rejects the insert with a
				// SqlCeException.
				Assert.Throws<SqlCeException>(() => ad.Update(bad, DataRowAction.Add));

				// A row already deleted from its table is deleted on the device too.
				DataRow anna = dt.Rows[0];
				// A deleted DataRow has no current version, so the delete has to be keyed from its
				// original values.
				anna.Delete();
				ad.Update(anna, DataRowAction.Delete);
				Assert.Equal(1, ad.Fill(dt));
				Assert.Equal("Cy", dt.Rows[0]["Name"]);

				// A table shaped by FillSchema takes the device's identity into its read-only column.
				SqlCeTableAdapter typed = new SqlCeTableAdapter(dev.Db, "Person");
				DataTable shaped = typed.FillSchema(new DataTable());
				typed.Fill(shaped);
				DataRow dee = shaped.NewRow();
				dee["Name"] = "Dee";
				shaped.Rows.Add(dee);
				typed.Update(dee, DataRowAction.Add);
				// After 10, 15 and 20, the next identity is 25.
				Assert.Equal(25, dee["Id"]);

				// With Ignore, the rowset's columns that the table lacks are left out.
				DataTable names = new DataTable();
				names.Columns.Add("Name", typeof(string));
				SqlCeTableAdapter some = new SqlCeTableAdapter(dev.Db, "Person");
				some.MissingSchemaAction = MissingSchemaAction.Ignore;
				// Only Name is filled; Cy and Dee are the two rows left, in the order they were
				// inserted.
				Assert.Equal(2, some.Fill(names));
				Assert.Equal("Dee", names.Rows[1]["Name"]);
			}
		}

		/// <summary>
		/// Wraps Seek so that each key can be written as a params list.
		/// </summary>
		static bool Seek(SqlCeRowset rs, DbSeekOptions opt, params object[] key)
		{
			return rs.Seek(opt, key);
		}

		[Fact]
		public void SeekFollowsTheIndexOrder()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE S (A int, B nvarchar(5), C int)");
				dev.Run("CREATE INDEX IX_AB ON S (A ASC, B DESC)");
				// Index order, with NULL before 1 because Before 2 finds 1 and nothing follows 3:
				// (NULL,n), (1,x), (2,c), (2,a), (3,b), since B is descending. The value checked
				// is C, each row's own number.
				dev.Run("INSERT INTO S VALUES (1, 'x', 1), (2, 'a', 2), (2, 'c', 3), (3, 'b', 4), (NULL, 'n', 5)");
				SqlCeRowset rs = new SqlCeTable(dev.Db, "S").Open("IX_AB");
				Assert.Equal(2, rs.SeekColumns.Count);
				// Rowset ordinals start at 1, so ordinal 3 is column C.
				Func<int> at = () => rs.GetInt32(3);

				Assert.True(Seek(rs, DbSeekOptions.FirstEqual, 2)); Assert.Equal(3, at());
				Assert.True(Seek(rs, DbSeekOptions.LastEqual, 2)); Assert.Equal(2, at());
				Assert.True(Seek(rs, DbSeekOptions.FirstEqual, 2, "a")); Assert.Equal(2, at());
				Assert.True(Seek(rs, DbSeekOptions.After, 2)); Assert.Equal(4, at());
				// (2,'b') falls between (2,c) and (2,a) in descending B order, so AfterEqual lands
				// on (2,a), row 2, and BeforeEqual below lands on (2,c), row 3.
				Assert.True(Seek(rs, DbSeekOptions.AfterEqual, 2, "b")); Assert.Equal(2, at());
				Assert.True(Seek(rs, DbSeekOptions.Before, 2)); Assert.Equal(1, at());
				Assert.True(Seek(rs, DbSeekOptions.BeforeEqual, 2, "b")); Assert.Equal(3, at());
				Assert.True(Seek(rs, DbSeekOptions.FirstEqual, DBNull.Value)); Assert.Equal(5, at());
				Assert.False(Seek(rs, DbSeekOptions.After, 3));
				Assert.False(Seek(rs, DbSeekOptions.FirstEqual, 9));

				SqlCeCommand cmd = new SqlCeCommand("S", new SqlCeConnection(dev.Db));
				cmd.CommandType = CommandType.TableDirect;
				cmd.IndexName = "IX_AB";
				SqlCeDataReader rd = cmd.ExecuteReader();
				// The reader counts from 0, so C is ordinal 2; a key with no match throws here,
				// where the rowset's Seek returns false.
				rd.Seek(DbSeekOptions.FirstEqual, new object[] { 3, "b" });
				Assert.Equal(4, rd.GetInt32(2));
				Assert.Equal("Record not found.", Assert.Throws<SqlCeException>(() => rd.Seek(DbSeekOptions.FirstEqual, new object[] { 7 })).Message);
			}
		}

		[Fact]
		public void ResultSchemaAndDataAdapter()
		{
			using (Device dev = new Device())
			{
				dev.Run(Person);
				dev.Run("INSERT INTO Person (Name, Age) VALUES ('Ann', 30), ('Bob', NULL)");
				SqlCeConnection conn = new SqlCeConnection(dev.Db);
				SqlCeDataReader rd = new SqlCeCommand("SELECT Name, Id, Age FROM Person", conn).ExecuteReader();
				DataTable st = rd.GetSchemaTable();
				Assert.Equal(3, st.Rows.Count);
				Assert.Equal("Name", st.Rows[0]["ColumnName"]);
				// ColumnSize is the declared nvarchar length, 30.
				Assert.Equal(30, st.Rows[0]["ColumnSize"]);
				Assert.Equal(false, st.Rows[0]["AllowDBNull"]);
				Assert.Equal(true, st.Rows[1]["IsKey"]);
				Assert.Equal(true, st.Rows[1]["IsAutoIncrement"]);
				Assert.Equal("Person", st.Rows[2]["BaseTableName"]);
				DataTable computed = new SqlCeCommand("SELECT Name, Id + 1 AS Next FROM Person", conn).ExecuteReader().GetSchemaTable();
				Assert.Equal("Next", computed.Rows[1]["ColumnName"]);
				// A computed column has no base table, so BaseTableName is DBNull.
				Assert.Equal(DBNull.Value, computed.Rows[1]["BaseTableName"]);

				SqlCeRowset rs = new SqlCeCmd(dev.Db, "SELECT * FROM Person").ExecuteQuery();
				// SELECT * over four columns gives five schema rows, one more than the table
				// declares.
				Assert.Equal(5, rs.GetSchemaTable().Rows.Count);
				SqlCeRowset cols = rs.ColumnsRowset;
				Assert.True(cols.MoveLast());
				// The last row of the columns rowset describes Row: field 4 holds its name and
				// field 6 its OLE DB type.
				Assert.Equal("Row", cols.GetString(4));
				Assert.Equal((ushort)OleDbType.GUID, cols.GetUInt16(6));
				cols.Dispose();
				Assert.False(cols.IsOpen);

				DataSet ds = new DataSet();
				new SqlCeDataAdapter("SELECT Name, Age FROM Person ORDER BY Name", conn).Fill(ds);
				Assert.Equal(2, ds.Tables[0].Rows.Count);
				// ORDER BY Name puts Bob second, and his NULL Age arrives as DBNull.
				Assert.Equal("Bob", ds.Tables[0].Rows[1]["Name"]);
				Assert.Equal(DBNull.Value, ds.Tables[0].Rows[1]["Age"]);
			}
		}
	}
}
