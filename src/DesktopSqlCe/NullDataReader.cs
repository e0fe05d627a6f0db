/*
 * Acts as an IDataReader with no rows and no columns that carries only a records-affected count.
 * Read and NextResult always return false, and FieldCount is 0. Every typed getter, indexer and
 * lookup returns a default value instead of throwing, whatever index or name is passed.
 */
using System;
using System.Data;

namespace Dallerex.DesktopSqlCe
{
	class NullDataReader : IDataReader
	{
		private int m_nRecords = 0;
		private bool m_bOpen = true;

		/// <summary>
		/// The count is stored as given, so a negative value comes back unchanged from
		/// RecordsAffected.
		/// </summary>
		public NullDataReader(int nRecords)
		{
			m_nRecords = nRecords;
		}

		public int RecordsAffected
		{
			get
			{
				return m_nRecords;
			}
		}

		public bool IsClosed
		{
			get
			{
				return !m_bOpen;
			}
		}

		public bool NextResult()
		{
			return false;
		}

		/// <summary>
		/// Close only clears the open flag that IsClosed reports.
		/// </summary>
		public void Close()
		{
			m_bOpen = false;
		}

		public bool Read()
		{
			return false;
		}

		public int Depth
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Callers that read the schema must handle a null table here.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			return null;
		}

		/// <summary>
		/// Dispose does nothing, so IsClosed stays false until Close is called.
		/// </summary>
		public void Dispose()
		{
		}

		public int GetInt32(int i)
		{
			return 0;
		}

		public object this [string name]
		{
			get
			{
				return null;
			}
		}

		object System.Data.IDataRecord.this [int i]
		{
			get
			{
				return null;
			}
		}

		public object GetValue(int i)
		{
			return null;
		}

		public bool IsDBNull(int i)
		{
			return false;
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return 0;
		}

		public byte GetByte(int i)
		{
			return 0;
		}

		public System.Type GetFieldType(int i)
		{
			return null;
		}

		public decimal GetDecimal(int i)
		{
			return 0;
		}

		public int GetValues(object[] values)
		{
			return 0;
		}

		public string GetName(int i)
		{
			return null;
		}

		public int FieldCount
		{
			get
			{
				return 0;
			}
		}

		public long GetInt64(int i)
		{
			return 0;
		}

		public double GetDouble(int i)
		{
			return 0.0;
		}

		public bool GetBoolean(int i)
		{
			return false;
		}

		public Guid GetGuid(int i)
		{
			return new Guid();
		}

		public DateTime GetDateTime(int i)
		{
			return new DateTime();
		}

		/// <summary>
		/// Any name, even one that matches no column, maps to ordinal 0.
		/// </summary>
		public int GetOrdinal(string name)
		{
			return 0;
		}

		public string GetDataTypeName(int i)
		{
			return null;
		}

		public float GetFloat(int i)
		{
			return 0;
		}

		public IDataReader GetData(int i)
		{
			return null;
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return 0;
		}

		public string GetString(int i)
		{
			return null;
		}

		public char GetChar(int i)
		{
			return (char)0;
		}

		public short GetInt16(int i)
		{
			return 0;
		}
	}
}
