/*
 * Checks the schema the library reads back after SQL has run on a fresh device database: tables,
 * columns, indexes and foreign keys, with the objects linked to one another. Each test gets its
 * own Device, which is disposed when the test ends.
 */
using System;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	public class SchemaTests
	{
		[Fact]
		public void NamesWithCeAsThirdAndFourthLettersStay()
		{
			// Receipts, Race_Id and Race_Idx all have "ce" as their third and fourth letters; the
			// loaded names must keep them, so exactly one table and two indexes, Race_Idx and
			// PK_Receipts, are found.
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Receipts (No int NOT NULL, Race_Id int)");
				dev.Run("CREATE INDEX Race_Idx ON Receipts (Race_Id)");
				dev.Run("ALTER TABLE Receipts ADD CONSTRAINT PK_Receipts PRIMARY KEY (No)");
				SqlCeTable receipts = dev.Load("Receipts");
				Assert.Equal(1, dev.Db.Tables.Count);
				Assert.Equal(2, receipts.Indexes.Count);
			}
		}

		[Fact]
		public void PlainSqlTablesShowColumnsIndexesAndForeignKeys()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Customer (Id int PRIMARY KEY, Name nvarchar(40) NOT NULL DEFAULT 'none', Notes ntext)");
				dev.Run("CREATE TABLE Orders (No int NOT NULL, CustId int REFERENCES Customer(Id) ON DELETE CASCADE, Total numeric(10,2), Placed datetime)");
				dev.Run("CREATE INDEX IX_Placed ON Orders (Placed DESC, No ASC)");
				dev.Db.LoadSchema();
				Assert.Equal(2, dev.Db.Tables.Count);

				SqlCeTable cust = dev.Load("Customer");
				Assert.Equal(3, cust.Columns.Count);
				SqlCeColumn name = cust.Columns["name"];
				Assert.Equal("nvarchar", name.Type.SqlTypeName);
				Assert.Equal(40, name.Size);
				Assert.False(name.IsNullable);
				// Default keeps the SQL literal with its quotes, and Ordinal counts from 1, so
				// Name, the second column, is 2.
				Assert.Equal("'none'", name.Default);
				Assert.Equal(2, name.Ordinal);
				Assert.True(cust.Columns["Id"].IsKey && cust.Columns["Id"].PrimaryKey);
				Assert.Equal("ntext", cust.Columns["Notes"].Type.SqlTypeName);
				SqlCeIndex pk = cust.Indexes[0];
				Assert.True(pk.Primary && pk.Unique);
				// A PRIMARY KEY declared without a name is reported as PK_ followed by the table
				// name.
				Assert.Equal("PK_Customer", pk.Name);

				SqlCeTable orders = dev.Load("Orders");
				Assert.Equal(10, orders.Columns["Total"].Precision);
				Assert.Equal(2, orders.Columns["Total"].Scale);
				SqlCeIndex ix = orders.Indexes["IX_Placed"];
				Assert.False(ix.Unique || ix.Primary);
				Assert.Equal("Placed", ix.Columns[0].Name);
				Assert.Equal(Collation.DESC, ix.Columns[0].Collation);
				Assert.Equal(Collation.ASC, ix.Columns[1].Collation);
				SqlCeForeignKey fk = orders.ForeignKeys[0];
				// The foreign key points to the same table instance the database holds, and an ON
				// UPDATE that was left out reads as NO ACTION.
				Assert.Same(dev.Db.Tables["Customer"], fk.RefTable);
				Assert.Equal("CASCADE", fk.OnDelete);
				Assert.Equal("NO ACTION", fk.OnUpdate);
				Assert.Equal("CustId", fk.FKColumns[0].Name);
				Assert.Equal("Id", fk.PKColumns[0].Name);
			}
		}
	}
}
