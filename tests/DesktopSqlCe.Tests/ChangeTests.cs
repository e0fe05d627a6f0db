/*
 * Exercises schema changes on a fresh device database per test. Commands the library generates for
 * tables, columns, indexes and foreign keys are run back against the device and compared with the
 * reloaded schema. Identity values are traced through a seed, a negative increment, a delete and
 * an explicit id, and failed renames must throw and keep the old name. A table copy is checked
 * through its Progress events, its column mapping and defaults, and its error status. Device.Run
 * executes one statement, and Device.Load reloads the database schema and then the table's schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	public class ChangeTests
	{
		[Fact]
		public void SchemaCommandsRoundTripThroughTheDevice()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE \"Dept\" (\"Id\" int IDENTITY(1,1) NOT NULL, \"Name\" nvarchar(20) DEFAULT 'x' NOT NULL, \"Budget\" money, " +
					"\"Ratio\" numeric(5,2), \"Logo\" image, \"Code\" nchar(3), \"Key\" uniqueidentifier ROWGUIDCOL DEFAULT NEWID())");
				dev.Run("ALTER TABLE \"Dept\" ADD CONSTRAINT \"PK_Dept\" PRIMARY KEY (\"Id\")");
				dev.Run("CREATE TABLE Emp (No int, DeptId int, Name nvarchar(20))");
				dev.Run("INSERT INTO Dept (Name) VALUES ('Sales')");
				dev.Run("INSERT INTO Emp VALUES (1, 1, 'Eve')");
				// The Eve row points at Dept Id 1, the first identity value, which went to the
				// Sales row, so this foreign key has a matching parent.
				dev.Run("ALTER TABLE \"Emp\" ADD CONSTRAINT \"FK_Emp_Dept\" FOREIGN KEY (\"DeptId\") REFERENCES \"Dept\" (\"Id\") ON UPDATE NO ACTION ON DELETE CASCADE");
				dev.Run("CREATE UNIQUE INDEX \"IX_Name\" ON \"Emp\" (\"Name\" DESC)");

				SqlCeTable dept = dev.Load("Dept");
				SqlCeColumn id = dept.Columns["Id"];
				Assert.True(id.Identity && id.PrimaryKey && !id.IsNullable && id.IsReadOnly);
				Assert.Equal(1, id.Seed);
				Assert.True(dept.Columns["Key"].RowGuid);
				Assert.Equal("PK_Dept", dept.Indexes[0].Name);

				// The library's own commands recreate the table elsewhere, and drop and add its parts.
				dev.Run(dept.NamedCreateCommand("Dept2"));
				SqlCeTable copy = dev.Load("Dept2");
				Assert.Equal(dept.Columns.Count, copy.Columns.Count);
				Assert.True(copy.Columns["Id"].Identity);
				Assert.Equal("image", copy.Columns["Logo"].Type.SqlTypeName);
				Assert.Equal("nchar", copy.Columns["Code"].Type.SqlTypeName);

				SqlCeTable emp = dev.Load("Emp");
				SqlCeForeignKey fk = emp.ForeignKeys["FK_Emp_Dept"];
				SqlCeIndex ix = emp.Indexes["IX_Name"];
				// dept, fk and ix still describe their parts after these drops, so their
				// CreateCommand values can restore them below.
				dev.Run(fk.DropCommand);
				dev.Run(ix.DropCommand);
				dev.Run(dept.Indexes[0].DropCommand);
				emp = dev.Load("Emp");
				Assert.Equal(0, emp.ForeignKeys.Count + emp.Indexes.Count);
				Assert.Equal(0, dev.Load("Dept").Indexes.Count);
				dev.Run(dept.Indexes[0].CreateCommand);
				dev.Run(ix.CreateCommand);
				// The foreign key is restored last, after Dept's primary key on the column it
				// references.
				dev.Run(fk.CreateCommand);
				emp = dev.Load("Emp");
				Assert.True(emp.Indexes["IX_Name"].Unique);
				Assert.Equal("CASCADE", emp.ForeignKeys["FK_Emp_Dept"].OnDelete);
				Assert.Equal("Eve", new SqlCeCommand("SELECT Name FROM Emp", new SqlCeConnection(dev.Db)).ExecuteScalar());

				// Foreign keys are enforced, with their actions.
				Assert.Throws<SqlCeException>(() => dev.Run("INSERT INTO Emp VALUES (2, 99, 'Zed')"));
				// ON DELETE CASCADE removes Eve along with Sales, so Emp ends up empty.
				dev.Run("DELETE FROM Dept");
				Assert.Equal(0, new SqlCeCommand("SELECT count(*) FROM Emp", new SqlCeConnection(dev.Db)).ExecuteScalar());

				// emp, loaded after the restore, has three columns, so dropping No leaves two.
				dev.Run(emp.Columns["No"].DropCommand);
				Assert.Equal(2, dev.Load("Emp").Columns.Count);
				// DeptId still belongs to FK_Emp_Dept, and dropping it must throw.
				Assert.Throws<SqlCeException>(() => dev.Run(dev.Load("Emp").Columns["DeptId"].DropCommand));
				dev.Run(copy.DropCommand);
				// The schema is reloaded so that Tables reflects the drop of Dept2.
				dev.Db.LoadSchema();
				Assert.False(dev.Db.Tables.Contains("Dept2"));
			}
		}

		[Fact]
		public void IdentityFollowsSeedAndIncrement()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE N (Id int IDENTITY(100,-10), V int)");
				dev.Run("INSERT INTO N (V) VALUES (1)");
				dev.Run("INSERT INTO N (V) VALUES (2)");
				dev.Run("DELETE FROM N WHERE V = 2");
				dev.Run("INSERT INTO N (V) VALUES (3)");
				dev.Run("INSERT INTO N (Id, V) VALUES (50, 4)");
				dev.Run("INSERT INTO N (V) VALUES (5)");
				// Ids in V order: 100, then 90 for V=2, which is deleted and not reused, so V=3
				// gets 80. The explicit 50 moves the counter, so V=5 gets 50 - 10 = 40. GetInt32
				// takes a one-based column ordinal.
				SqlCeRowset rs = new SqlCeCmd(dev.Db, "SELECT Id FROM N ORDER BY V").ExecuteQuery();
				List<int> ids = new List<int>();
				while (rs.GetNextRow()) ids.Add(rs.GetInt32(1));
				Assert.Equal(new[] { 100, 80, 50, 40 }, ids);
			}
		}

		[Fact]
		public void RenamesKeepOldNamesOnClash()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE A (Id int CONSTRAINT PK_A PRIMARY KEY, X int, Y int)");
				dev.Run("CREATE TABLE B (Id int)");
				dev.Run("CREATE INDEX IX_X ON A (X)");
				SqlCeTable a = dev.Load("A");
				a.Name = "Alpha";
				SqlCeException ex = Assert.Throws<SqlCeException>(() => a.Name = "B");
				// A refused rename leaves the table under its previous name.
				Assert.Equal("Alpha", a.Name);
				Assert.Contains("already", ex.Message);

				a.Columns["X"].Rename("Ex");
				Assert.Throws<SqlCeException>(() => a.Columns["Y"].Rename("Ex"));
				Assert.Equal("Y", a.Columns["Y"].Name);

				a.Indexes["IX_X"].Name = "IX_Ex";
				a.Indexes["PK_A"].Name = "PK_Alpha";
				Assert.Throws<SqlCeException>(() => a.Indexes["PK_A"].Name = "IX_Ex");

				SqlCeTable alpha = dev.Load("Alpha");
				Assert.True(alpha.Columns.Contains("Ex"));
				Assert.True(alpha.Indexes.Contains("IX_Ex"));
				Assert.True(alpha.Indexes["PK_Alpha"].Primary);
			}
		}

		static List<TableCopyStatus> Copy(Device dev, SqlCeTableCopy copy)
		{
			List<TableCopyStatus> seen = new List<TableCopyStatus>();
			ManualResetEvent done = new ManualResetEvent(false);
			// Every status is kept in arrival order. The first status other than Progress, that is
			// Done or Error, releases the wait.
			copy.Progress += (s, e) => { seen.Add(e.Status); if (e.Status != TableCopyStatus.Progress) done.Set(); };
			copy.Copy(dev.Pipe);
			// Waits at most ten seconds, since the copy may finish after Copy returns.
			Assert.True(done.WaitOne(10000));
			return seen;
		}

		[Fact]
		public void TableCopyMapsColumnsAndReportsProgress()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Src (Id int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(10))");
				dev.Run("CREATE INDEX IX_Name ON Src (Name)");
				dev.Run("CREATE TABLE Ref (SrcId int REFERENCES Src(Id))");
				dev.Run("INSERT INTO Src (Name) VALUES ('a'), ('b'), ('c')");
				dev.Run("INSERT INTO Ref VALUES (2)");
				dev.Run("CREATE TABLE Tgt (Id int IDENTITY(1,1) PRIMARY KEY, Title nvarchar(10), Extra int DEFAULT 7)");

				SqlCeTableCopy copy = new SqlCeTableCopy();
				copy.SourceName = "Src";
				copy.TargetName = "Tgt";
				copy.MapColumn("Id", "Id");
				copy.MapColumn("Name", "Title");
				// An empty source name leaves Extra at its default, so three rows of 7 sum to 21.
				// The copy reports one Progress per row, then Done.
				copy.MapColumn("", "Extra");
				List<TableCopyStatus> seen = Copy(dev, copy);
				Assert.Equal(new[] { TableCopyStatus.Progress, TableCopyStatus.Progress, TableCopyStatus.Progress, TableCopyStatus.Done }, seen.ToArray());
				Assert.Equal(21L, Convert.ToInt64(new SqlCeCommand("SELECT sum(Extra) FROM Tgt", new SqlCeConnection(dev.Db)).ExecuteScalar()));

				SqlCeTableCopy bad = new SqlCeTableCopy();
				bad.SourceName = "Src";
				bad.TargetName = "Tgt";
				// Tgt already holds ids 1 to 3, so copying Id again breaks its primary key and the
				// first status is Error. The reason is then read back from the pipe.
				bad.MapColumn("Id", "Id");
				Assert.Equal(TableCopyStatus.Error, Copy(dev, bad)[0]);
				Assert.Contains("UNIQUE", new SqlCeException(dev.Pipe).Message);

				SqlCeTable src = dev.Load("Src");
				// Disconnecting Src removes the foreign key that Ref holds on it. Reconnecting
				// brings that key back, together with Src's two indexes.
				dev.Db.DisconnectTable(src);
				Assert.Equal(0, new SqlCeCommand("SELECT count(*) FROM pragma_foreign_key_list('Ref')", new SqlCeConnection(dev.Db)).ExecuteScalar());
				dev.Db.ReconnectTable(src);
				Assert.Equal(2, dev.Load("Src").Indexes.Count);
				Assert.Equal("Src", dev.Load("Ref").ForeignKeys[0].RefTable.Name);
			}
		}
	}
}
