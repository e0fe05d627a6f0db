/*
 * Runs SQL through the library's two paths, the low-level command that yields a rowset and the
 * ADO.NET-style command with its reader, and checks the values, counts, schema and errors that
 * come back. Both paths read rows through typed getters; rowset ordinals start at 1 for the first
 * declared column, reader ordinals at 0. Each test opens its own Device, so no rows carry over
 * from one test to the next.
 */
using System;
using System.Data;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	public class SqlTests
	{
		/// <summary>
		/// One column for each mapped type; this order fixes the ordinals the getters use below,
		/// from b at 1 to im at 17.
		/// </summary>
		const string AllTypes = "CREATE TABLE T (b bit, u tinyint, s smallint, i int, l bigint, r real, f float, m money, " +
			"n numeric(10,2), d datetime, g uniqueidentifier, c nchar(4), v nvarchar(20), t ntext, bn binary(2), vb varbinary(4), im image)";

		[Fact]
		public void QueryReadsBackEveryTypeAndNulls()
		{
			using (Device dev = new Device())
			{
				dev.Run(AllTypes);
				Guid g = Guid.NewGuid();
				// Each value tests its type's range: 200 fits only an unsigned tinyint, 70000
				// needs int, 5000000000 needs bigint, and Grüße checks non-ASCII text.
				Assert.Equal(1, dev.Run("INSERT INTO T VALUES (1, 200, -3, 70000, 5000000000, 1.5, 2.25, 12.3456, -123.45, " +
					"'2024-05-01 13:45:10.250', '" + g + "', 'abcd', 'Grüße', 'long text', x'0102', x'0A0B0C', x'FF')"));
				dev.Run("INSERT INTO T (i) VALUES (NULL)");

				// With a bookmark, Columns and the getters count from 1, so n, the ninth declared
				// column, is Columns[9], with precision 10.
				SqlCeRowset rs = new SqlCeCmd(dev.Db, "SELECT * FROM T").ExecuteQuery();
				Assert.Equal(2, rs.RowCount);
				Assert.True(rs.HasBookmark);
				Assert.Equal("n", rs.Columns[9].Name);
				Assert.Equal(10, rs.Columns[9].Precision);
				Assert.True(rs.MoveFirst());
				Assert.True(rs.GetBoolean(1));
				Assert.Equal(200, rs.GetByte(2));
				Assert.Equal(-3, rs.GetInt16(3));
				Assert.Equal(70000, rs.GetInt32(4));
				Assert.Equal(5000000000L, rs.GetInt64(5));
				Assert.Equal(1.5f, rs.GetSingle(6));
				Assert.Equal(2.25, rs.GetDouble(7));
				// Money is read here as a double, 12.3456, keeping all four decimal places.
				Assert.Equal(12.3456, rs.GetDouble(8));
				Assert.Equal(-123.45m, rs.GetDecimal(9));
				Assert.Equal(-123.45m, rs.GetObject(9));
				// The 250 ms given in the INSERT is missing from the value read back: the expected
				// DateTime has whole seconds only.
				Assert.Equal(new DateTime(2024, 5, 1, 13, 45, 10), rs.GetDateTime(10));
				Assert.Equal(g, rs.GetGuid(11));
				Assert.Equal("abcd", rs.GetString(12));
				Assert.Equal("Grüße", rs.GetObject(13));
				Assert.Equal("long text", rs.GetString(14));
				Assert.Equal(new byte[] { 1, 2 }, rs.GetBytes(15));
				Assert.Equal(new byte[] { 10, 11, 12 }, rs.GetBytes("vb"));
				Assert.Equal(new byte[] { 255 }, rs.GetObject(17));
				// The second row set only i, and set it to NULL, so every column is null:
				// GetObject yields DBNull and GetAsString yields an empty string.
				Assert.True(rs.MoveNext());
				Assert.True(rs.IsNull(4));
				Assert.Equal(DBNull.Value, rs.GetObject(13));
				Assert.Equal("", rs.GetAsString("v"));
				Assert.False(rs.MoveNext());
			}
		}

		[Fact]
		public void CommandReaderScalarAndParameters()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Item (Id int, Name nvarchar(20), Price money, Added datetime, Ok bit)");
				SqlCeConnection conn = new SqlCeConnection(dev.Db);
				// The ? markers are filled from the parameters in the order they were added; the
				// names serve only to look the parameters up below.
				SqlCeCommand ins = new SqlCeCommand("INSERT INTO Item (Id, Name, Price, Added, Ok) VALUES (?, ?, ?, ?, ?)", conn);
				ins.Parameters.Add(new SqlCeParameter("id", SqlDbType.Int, 4));
				ins.Parameters.Add(new SqlCeParameter("name", SqlDbType.NVarChar, 20));
				ins.Parameters.Add(new SqlCeParameter("price", SqlDbType.Money, 8));
				ins.Parameters.Add(new SqlCeParameter("added", SqlDbType.DateTime, 8));
				ins.Parameters.Add(new SqlCeParameter("ok", SqlDbType.Bit, 1));
				for (int i = 1; i <= 3; i++)
				{
					ins.Parameters["id"].Value = i;
					// Item 2 gets a null name and item 3 has Ok false, so the query below returns
					// items 1 and 2 only.
					ins.Parameters["name"].Value = i == 2 ? (object)DBNull.Value : "Item" + i;
					// The prices are 1.25, 2.50 and 3.75, so the later DELETE with Price < 3
					// removes two rows.
					ins.Parameters["price"].Value = i * 1.25;
					ins.Parameters["added"].Value = new DateTime(2024, 1, i, 8, 30, 0);
					ins.Parameters["ok"].Value = i != 3;
					Assert.Equal(1, ins.ExecuteNonQuery());
				}

				SqlCeCommand sel = new SqlCeCommand("SELECT Id, Name, Price, Added FROM Item WHERE Id >= ? AND Ok = ? ORDER BY Id", conn);
				sel.Parameters.Add(new SqlCeParameter("id", SqlDbType.Int, 4)).ToString();
				sel.Parameters.Add(new SqlCeParameter("ok", SqlDbType.Bit, 1));
				sel.Parameters["id"].Value = 1;
				sel.Parameters["ok"].Value = true;
				SqlCeDataReader rd = sel.ExecuteReader();
				Assert.Equal(4, rd.FieldCount);
				Assert.Equal("Price", rd.GetName(2));
				// Name lookup ignores case, and an unknown name throws IndexOutOfRangeException.
				Assert.Equal(3, rd.GetOrdinal("added"));
				Assert.Throws<IndexOutOfRangeException>(() => rd.GetOrdinal("nothing"));
				Assert.True(rd.Read(), "first");
				Assert.Equal(1, rd.GetInt32(0));
				Assert.Equal("Item1", rd.GetString(1));
				// The money column comes back from GetValue as the double 1.25.
				Assert.Equal(1.25, rd.GetValue(2));
				Assert.Equal(new DateTime(2024, 1, 1, 8, 30, 0), rd.GetDateTime(3));
				Assert.True(rd.Read(), "second");
				Assert.True(rd.IsDBNull(1));
				Assert.False(rd.Read());
				rd.Close();

				// The count is compared with a boxed int, so the scalar must be an Int32 for the
				// assertion to hold.
				Assert.Equal(3, new SqlCeCommand("SELECT count(*) FROM Item", conn).ExecuteScalar());
				Assert.Equal(2, new SqlCeCommand("DELETE FROM Item WHERE Price < 3", conn).ExecuteNonQuery());
				// A statement that returns no rows gives the low-level command no rowset, so the
				// result is null.
				Assert.Null(new SqlCeCmd(dev.Db, "UPDATE Item SET Ok = 1").ExecuteQuery());
			}
		}

		[Fact]
		public void DecimalParameterAndNumericResultSchema()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE Price (Amount numeric(10,2))");
				SqlCeConnection conn = new SqlCeConnection(dev.Db);
				SqlCeCommand ins = new SqlCeCommand("INSERT INTO Price (Amount) VALUES (?)", conn);
				// A Decimal parameter of size 19 goes into a numeric(10,2) column, and 12.34m must
				// come back exactly.
				ins.Parameters.Add(new SqlCeParameter("amount", SqlDbType.Decimal, 19));
				ins.Parameters["amount"].Value = 12.34m;
				Assert.Equal(1, ins.ExecuteNonQuery());
				SqlCeDataReader rd = new SqlCeCommand("SELECT Amount FROM Price", conn).ExecuteReader();
				// The schema row of the numeric column reports Decimal as its provider type.
				Assert.Equal(SqlDbType.Decimal, (SqlDbType)rd.GetSchemaTable().Rows[0]["ProviderType"]);
				Assert.True(rd.Read());
				Assert.Equal(12.34m, rd.GetDecimal(0));
			}
		}

		[Fact]
		public void ReaderGetValuesFillsTheDataColumnsOnly()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE P (A int, B nvarchar(5))");
				dev.Run("INSERT INTO P VALUES (1, 'x')");
				SqlCeDataReader rd = new SqlCeCommand("SELECT A, B FROM P", new SqlCeConnection(dev.Db)).ExecuteReader();
				Assert.True(rd.Read());
				// The array is larger than the two columns: GetValues returns 2 and leaves slots 2
				// and 3 null.
				object[] values = new object[4];
				Assert.Equal(2, rd.GetValues(values));
				Assert.Equal(new object[] { 1, "x", null, null }, values);
			}
		}

		[Fact]
		public void LikeAndInParametersTakeTheirColumnsType()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE N (Name nvarchar(20))");
				dev.Run("INSERT INTO N VALUES ('Ann'), ('Bob'), ('Cy')");
				SqlCeConnection conn = new SqlCeConnection(dev.Db);
				SqlCeCommand like = new SqlCeCommand("SELECT count(*) FROM N WHERE Name LIKE ?", conn);
				// A lone % matches all three names, so the bound value reaches the LIKE as text.
				like.Parameters.Add(new SqlCeParameter("p", SqlDbType.NVarChar, 20) { Value = "%" });
				Assert.Equal(3, like.ExecuteScalar());
				SqlCeCommand inList = new SqlCeCommand("SELECT count(*) FROM N WHERE Name IN (?, ?)", conn);
				inList.Parameters.Add(new SqlCeParameter("a", SqlDbType.NVarChar, 20) { Value = "Ann" });
				inList.Parameters.Add(new SqlCeParameter("b", SqlDbType.NVarChar, 20) { Value = "Cy" });
				Assert.Equal(2, inList.ExecuteScalar());
			}
		}

		[Fact]
		public void StatementThatChangesNoRowReportsNone()
		{
			using (Device dev = new Device())
			{
				dev.Run("CREATE TABLE R (A int)");
				// A multi-row INSERT reports all three rows; CREATE INDEX then reports 0, not the
				// 3 left from the statement before.
				Assert.Equal(3, dev.Run("INSERT INTO R VALUES (1), (2), (3)"));
				Assert.Equal(0, dev.Run("CREATE INDEX IX_A ON R (A)"));
			}
		}

		[Fact]
		public void FailingStatementRaisesDeviceErrors()
		{
			using (Device dev = new Device())
			{
				// The misspelt keyword gives one error, with native code 1 and HResult 0x80040E14.
				SqlCeException ex = Assert.Throws<SqlCeException>(() => dev.Run("SELEC nothing"));
				Assert.Equal(1, ex.Errors.Count);
				Assert.Contains("syntax error", ex.Message);
				Assert.Equal(1, ex.NativeError);
				Assert.Equal(unchecked((int)0x80040E14), ex.HResult);

				ex = Assert.Throws<SqlCeException>(() => new SqlCeCmd(dev.Db, "SELECT * FROM Missing").ExecuteQuery());
				// The message carries the HResult as eight hex digits, the same form HResult
				// prints for a code it has no name for.
				Assert.StartsWith("Error executing command: 80040E14", ex.Message);
				Assert.Contains("no such table", ex.Errors[0].Message);

				// With the database closed, LoadSchema throws and one error is queued on the pipe;
				// building a SqlCeException from Pipe.Error takes it off, so the count drops back
				// to 0.
				dev.Db.Close();
				Assert.Throws<ApplicationException>(() => dev.Db.LoadSchema());
				Assert.Equal(1, dev.Pipe.ErrorCount);
				SqlCeException posted = new SqlCeException(dev.Pipe.Error);
				Assert.Contains("No database is open", posted.Message);
				Assert.Equal(unchecked((int)0x80004005), posted.HResult);
				Assert.Equal(0, dev.Pipe.ErrorCount);

				// With the pipe closed, a later Run fails with PipeException, not SqlCeException.
				dev.Pipe.Close();
				Assert.Throws<PipeException>(() => dev.Run("SELECT 1"));
			}
		}
	}
}
