/*
 * Converts .NET values into the byte layouts sent for OLE DB parameter types, and decodes Unicode
 * byte runs back into strings. GetBytes(object, OleDbType) picks a layout by type code, using
 * either the typed overloads or BitConverter. AddOffset rounds buffer offsets up to 4-byte
 * boundaries.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlTypes;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeConvert
	{
		public static byte[] GetBytes(DateTime dt)
		{
			byte[] retVal = new byte[16];
			byte[] year = BitConverter.GetBytes((Int16)dt.Year);
			byte[] month = BitConverter.GetBytes((Int16)dt.Month);
			byte[] day = BitConverter.GetBytes((Int16)dt.Day);
			byte[] hour = BitConverter.GetBytes((Int16)dt.Hour);
			byte[] min = BitConverter.GetBytes((Int16)dt.Minute);
			byte[] sec = BitConverter.GetBytes((Int16)dt.Second);
			// Milliseconds are scaled to billionths of a second for the 4-byte fraction field: 250
			// ms gives 250000000, and the largest value, 999, still fits an Int32.
			byte[] ms = BitConverter.GetBytes(dt.Millisecond * 1000000);
			
			// The six Int16 fields fill bytes 0 to 11 and the fraction fills bytes 12 to 15, in
			// BitConverter's byte order.
			year.CopyTo(retVal, 0);
			month.CopyTo(retVal, 2);
			day.CopyTo(retVal, 4);
			hour.CopyTo(retVal, 6);
			min.CopyTo(retVal, 8);
			sec.CopyTo(retVal, 10);
			ms.CopyTo(retVal, 12);
			
			return retVal;
		}
		
		public static byte[] GetBytes(Guid guid)
		{
			return guid.ToByteArray();
		}

		public static byte[] GetBytes(decimal d)
		{
			SqlDecimal sqld = new SqlDecimal(d);
			return sqld.BinData;
		}

		public static byte[] GetDbNumeric(decimal d)
		{
			SqlDecimal sqld = new SqlDecimal(d);
			byte[] retVal = new byte[19];

			// The layout is precision, then scale, then a sign byte (1 for positive, 0 otherwise),
			// then the 16-byte magnitude at offset 3, for 19 bytes in all.
			retVal[0] = sqld.Precision;
			retVal[1] = sqld.Scale;
			retVal[2] = (sqld.IsPositive == true ? (byte) 1 : (byte) 0);

			sqld.BinData.CopyTo(retVal, 3);
			
			return retVal;
		}
	
		public static string GetString(byte[] data, int iIndex, int nCount)
		{
			// Create our string and set it's initial value
			string strRes = Encoding.Unicode.GetString(data, iIndex, nCount);
			
			// Trim off any trailing nulls
			char[] arrTrim = { '\0', };
			// nCount counts bytes, so each character takes two of them; trailing null padding from
			// fixed-width fields is dropped.
			return strRes.TrimEnd(arrTrim);
		}

		/// <remarks>These are the major types, many minor types converted here:
		///	Type Code		# of Bytes Sent to Server
		///		DBTYPE_UI1			1
		///		DBTYPE_I2			2
		///		DBTYPE_I4			4
		///		DBTYPE_I8			8
		///		DBTYPE_R4			4
		///		DBTYPE_R8			8
		///		DBTYPE_WSTR			2 * number of characters
		///		DBTYPE_CY			8
		///		DBTYPE_GUID			16
		///		DBTYPE_DBTIMESTAMP	16
		///		DBTYPE_NUMERIC		19
		///		DBTYPE_BOOL			2
		///		DBTYPE_BYTES		1 * number of bytes in array </remarks>
		public static byte[] GetBytes(object objVal, OleDbType type)
		{
			byte[] res;
			// Each case unboxes objVal to one exact type, so a boxed value of another type, such
			// as an int passed for I2, throws InvalidCastException.
			switch (type)
			{
				case OleDbType.UI1:
					res = new byte[1];
					res[0] = (byte) objVal;
					break;
				case OleDbType.I2:
					res = BitConverter.GetBytes((Int16) objVal);
					break;
				case OleDbType.I4:
					res = BitConverter.GetBytes((Int32) objVal);
					break;
				case OleDbType.I8:
					res = BitConverter.GetBytes((Int64) objVal);
					break;
				case OleDbType.R4:
					res = BitConverter.GetBytes((float) objVal);
					break;
				case OleDbType.R8:
					res = BitConverter.GetBytes((double) objVal);
					break;
				case OleDbType.WSTR:
					res = Encoding.Unicode.GetBytes((string) objVal);
					break;
				case OleDbType.CY:
					// Currency is sent as a 64-bit integer scaled by 10000: 1.5 becomes 15000, and
					// digits past the fourth decimal place are cut off by the cast.
					res = BitConverter.GetBytes((long) ((double) objVal * 10000));
					break;
				case OleDbType.GUID:
					res = GetBytes((Guid) objVal);
					break;
				case OleDbType.DBTIMESTAMP:
					res = GetBytes((DateTime) objVal);
					break;
				case OleDbType.BYTES:
					// A value that is not a byte array yields null here rather than an exception.
					res = objVal as byte[];
					break;
				case OleDbType.NUMERIC:
					res = GetDbNumeric((decimal) objVal);
					break;
				case OleDbType.BOOL:
					// True is sent as Int16 -1, with all bits set, and false as 0.
					if ((bool) objVal)
						res = BitConverter.GetBytes((Int16)(-1));
					else
						res = BitConverter.GetBytes((Int16)0);
					break;
				default:
					throw new InvalidCastException("Cannot convert type " + type.ToString());
			}
			return res;
		}
		
		public static int AddOffset(int nCurrent, int nAdd)
		{
			const int nAlign = 4;
			// Rounds the end offset up to a multiple of 4: AddOffset(6, 3) gives 9, remainder 1,
			// so 12, while AddOffset(4, 4) stays 8.
			int nNew = nCurrent + nAdd;
			int nBoundary = nNew % nAlign;
			if (nBoundary != 0)
				nNew += nAlign - nBoundary;
				
			return nNew;
		}
	}
}
