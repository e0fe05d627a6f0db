/*
 * Checks the library's conversions that need no device: value byte layouts, offset stepping,
 * reading a pipe message buffer, SQL type name mapping, column lookup by name, HResult text and
 * parsing a raw column record. Each test builds its input in memory, so the tests share no state
 * and can run in any order.
 */
using System;
using System.Text;
using Dallerex.DesktopSqlCe;
using Xunit;

namespace DesktopSqlCe.Tests
{
	// What the library computes without the device: byte layouts, message reading, type mapping.
	public class FormatTests
	{
		[Fact]
		public void ConvertLaysOutDeviceValues()
		{
			// The fraction is an Int32 at offset 12 in nanoseconds, so 250 ms becomes 250000000;
			// the year is an Int16 at offset 0 and the seconds an Int16 at offset 10.
			byte[] ts = SqlCeConvert.GetBytes(new DateTime(2024, 5, 1, 13, 45, 10, 250));
			Assert.Equal(2024, BitConverter.ToInt16(ts, 0));
			Assert.Equal(10, BitConverter.ToInt16(ts, 10));
			Assert.Equal(250000000, BitConverter.ToInt32(ts, 12));

			// For -123.45 the first two bytes are 5 and 2, the digit count and the scale of
			// 123.45, and the unscaled magnitude 12345 follows at offset 3 without a sign.
			byte[] num = SqlCeConvert.GetDbNumeric(-123.45m);
			Assert.Equal(new byte[] { 5, 2, 0 }, new[] { num[0], num[1], num[2] });
			Assert.Equal(12345, BitConverter.ToInt32(num, 3));

			// Currency is scaled by 10000: 1.23456 gives 12345.6, stored as 12345, so digits past
			// the fourth decimal are dropped, not rounded.
			Assert.Equal(12345L, BitConverter.ToInt64(SqlCeConvert.GetBytes(1.23456, OleDbType.CY), 0));
			// True is stored as -1 in two bytes, not as 1.
			Assert.Equal(-1, BitConverter.ToInt16(SqlCeConvert.GetBytes(true, OleDbType.BOOL), 0));
			// A string given for a byte type yields null instead of throwing, while a boxed int
			// given for a two-byte type does throw.
			Assert.Null(SqlCeConvert.GetBytes("x", OleDbType.BYTES));
			Assert.Throws<InvalidCastException>(() => SqlCeConvert.GetBytes(5, OleDbType.I2));
			// 6 plus 3 is 9, yet the result is 12, the same as for 8 plus 4, so the offset is not
			// a plain sum.
			Assert.Equal(12, SqlCeConvert.AddOffset(6, 3));
			Assert.Equal(12, SqlCeConvert.AddOffset(8, 4));
		}

		[Fact]
		public void PipeMessageReadsAlignedStringsAndStopsAtTheEnd()
		{
			// Layout: the byte length 6 of "abc" in UTF-16 at 0, its text from 4 to 9, then 77 at
			// 12, so the reader must skip bytes 10 and 11 to reach a four-byte boundary.
			byte[] data = new byte[20];
			BitConverter.GetBytes(6).CopyTo(data, 0);
			Encoding.Unicode.GetBytes("abc").CopyTo(data, 4);
			BitConverter.GetBytes(77).CopyTo(data, 12);
			PipeMessage msg = new PipeMessage(31, data);
			Assert.Equal("abc", msg.ReadString());
			Assert.Equal(77, msg.ReadInt32());
			// Bytes 16 to 19 are zero and read as an empty string; the next read starts at 20, the
			// end of the buffer, and gives 0 instead of throwing.
			Assert.Equal("", msg.ReadString());
			Assert.Equal(0, msg.ReadInt32());
		}

		[Fact]
		public void ColumnTypeMapsNamesBothWays()
		{
			// One OLE DB type yields two SQL type names, chosen by the two flags.
			Assert.Equal("ntext", new SqlCeColumnType(OleDbType.WSTR, false, true).SqlTypeName);
			Assert.Equal("nchar", new SqlCeColumnType(OleDbType.WSTR, true, false).SqlTypeName);
			Assert.Equal(1, new SqlCeColumnType(OleDbType.BYTES, false, false).NumArgs);
			SqlCeColumnType t = new SqlCeColumnType("VarBinary");
			Assert.Equal(OleDbType.BYTES, t.OleDbType);
			Assert.Equal(System.Data.SqlDbType.VarBinary, t.SqlDbType);
			Assert.Equal(typeof(decimal), new SqlCeColumnType("money").Type);
			// Only names the mapping knows are accepted, so varchar is rejected where nvarchar is
			// not; names match regardless of case, as "VarBinary" shows.
			Assert.Throws<ArgumentOutOfRangeException>(() => new SqlCeColumnType("varchar"));

			// A type set again on the same instance reads back as the new type.
			t.SqlDbType = System.Data.SqlDbType.NChar;
			Assert.Equal("nchar", t.SqlTypeName);
			t.SqlDbType = System.Data.SqlDbType.Decimal;
			Assert.Equal(System.Data.DbType.Decimal, t.DbType);
			Assert.Equal(System.Data.DbType.Decimal, new SqlCeColumnType("numeric").DbType);
			// Setting ntext and then nvarchar must not carry the long-text state over, or the type
			// would still read as NText.
			t.SqlTypeName = "ntext";
			t.SqlTypeName = "nvarchar";
			Assert.Equal(System.Data.SqlDbType.NVarChar, t.SqlDbType);
			t.SqlTypeName = "varbinary";
			t.SqlTypeName = "binary";
			Assert.Equal("binary", t.SqlTypeName);
		}

		[Fact]
		public void ColumnCollectionFollowsReplacedNames()
		{
			SqlCeColumnCollection cols = new SqlCeColumnCollection();
			cols.Add(new SqlCeColumn("A"));
			cols.Add(new SqlCeColumn("B"));
			// Replacing a column by index or by name must drop the old name from the lookup and
			// add the new one; lookups ignore case, so "c" finds C.
			cols[0] = new SqlCeColumn("C");
			Assert.False(cols.Contains("A"));
			Assert.Equal("C", cols["c"].Name);
			cols["B"] = new SqlCeColumn("D");
			Assert.False(cols.Contains("B"));
			Assert.Same(cols[1], cols["D"]);
		}

		[Fact]
		public void HResultNamesKnownCodes()
		{
			// A known code prints as its name; any other prints as eight upper-case hex digits.
			Assert.Equal("DB_E_ERRORSOCCURRED", new HResult(0x80040E21).ToString());
			Assert.Equal("DB_E_NOTPREPARED", new HResult(0x80040E4A).ToString());
			Assert.Equal("80040E14", new HResult(0x80040E14).ToString());
		}

		[Fact]
		public void ColumnRecordReadsFlagsIntoType()
		{
			// Raw record: the UTF-16 name from offset 0, the OLE DB type as a short at 516 and
			// flag bits as a uint at 520; the two bits set here give IsLong, IsNullable and
			// IsReadOnly together, and a long WSTR reads as ntext.
			byte[] rec = new byte[552];
			Encoding.Unicode.GetBytes("Notes").CopyTo(rec, 0);
			BitConverter.GetBytes((short)OleDbType.WSTR).CopyTo(rec, 516);
			BitConverter.GetBytes(0x20u | 0x80u).CopyTo(rec, 520);
			SqlCeColumn col = new SqlCeColumn(rec, 0);
			Assert.Equal("Notes", col.Name);
			Assert.True(col.IsLong && col.IsNullable && col.IsReadOnly);
			Assert.Equal("ntext", col.Type.SqlTypeName);
		}
	}
}
