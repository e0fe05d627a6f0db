/*
 * Exposes a SqlCeRowset through the IDataReader interface. Reader ordinals are zero-based while
 * rowset columns are addressed one past them, so reader column i maps to rowset column i + 1 and
 * rowset column 0 is never returned. Read steps through the rowset, and Close, IsClosed and
 * Dispose all act on that single rowset.
 */
using System;
using System.Data;
using System.Data.SqlTypes;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeDataReader : IDataReader
	{
		private SqlCeRowset m_rowset = null;
		private bool m_bDisposed = false;
		private bool m_bRead = false;
		private SqlCeDataReaderMode m_mode = SqlCeDataReaderMode.Bulk;
		private int m_nRecords = 0;
		
		internal SqlCeDataReader(SqlCeRowset rowset)
		{
			m_rowset = rowset;
		}

		/// <summary>
		/// The finalizer passes false, so only an explicit Dispose touches the rowset.
		/// </summary>
		~SqlCeDataReader()
		{
			Dispose(false);
		}

		
		public void Seek(DbSeekOptions dbSeekOptions, 
			object[] index)
		{
			// A seek that finds no match throws instead of returning false.
			if (!m_rowset.Seek(dbSeekOptions, index)) 
				throw new SqlCeException("Record not found.");
		}
	
		#region IDataReader Members
		
		public int RecordsAffected
		{
			get {return m_nRecords;}
		}
		
		public bool IsClosed
		{
			get {return !m_rowset.IsOpen;}
		}

		public bool NextResult()
		{
			return false;
		}

		public void Close()
		{
			if (m_rowset.IsOpen)
				m_rowset.Close();
		}

		public bool Read()
		{
			bool bRead = true;
			
			// In Bulk mode the first call fetches every row with GetAllRows, steps to the first
			// row and sets m_bRead, so later calls only call GetNextRow.
			if (!m_bRead)
			{
				if (m_mode == SqlCeDataReaderMode.Row)
				{
					bRead = m_rowset.MoveFirst();
				}
				else
				{
					m_rowset.GetAllRows();
					bRead = m_rowset.GetNextRow();
					m_bRead = true;
				}
			}
			else
			{
				// Move one row
				if (m_mode == SqlCeDataReaderMode.Row)
				{
					bRead = m_rowset.MoveNext();
				}
				else
				{
					bRead = m_rowset.GetNextRow();
				}
			}
			return bRead;
		}
		
		public int  Depth
		{
			get {return 0;}
		}

		public DataTable GetSchemaTable()
		{
			SqlCeSchemaTable tbl = new SqlCeSchemaTable(m_rowset);
			return tbl.DataTable;
		}

		#endregion
		
		#region IDisposable Members

		// Standard IDisposable methods - allows calling code to force early cleanup
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		private void Dispose(bool bDisposing)
		{
			// m_bDisposed turns repeated Dispose calls into no-ops, so the rowset is disposed at
			// most once.
			if (m_bDisposed)
				return;

			if (bDisposing)
			{
				m_rowset.Dispose();
			}
					
			m_bDisposed = true;
		}

		#endregion

		#region IDataRecord Members

		public object GetValue(int i)
		{
			// For example, GetValue(0) reads rowset column 1.
			return m_rowset.GetObject(i + 1);
		}

		public long GetInt64(int i)
		{
			return m_rowset.GetInt64(i + 1);
		}
		
		public double GetDouble(int i)
		{
			return m_rowset.GetDouble(i + 1);
		}
		
		public bool GetBoolean(int i)
		{
			return m_rowset.GetBoolean(i + 1);
		}
		
		public Guid GetGuid(int i)
		{
			return m_rowset.GetGuid(i + 1);
		}
		
		public DateTime GetDateTime(int i)
		{
			return m_rowset.GetDateTime(i + 1);
		}
		
		public Int32 GetInt32(int i)
		{
			return m_rowset.GetInt32(i + 1);
		}
		
		public byte GetByte(int i)
		{
			return m_rowset.GetByte(i + 1);
		}
		
		public decimal GetDecimal(int i)
		{
			return m_rowset.GetDecimal(i + 1);
		}

		public float GetFloat(int i)
		{
			return m_rowset.GetSingle(i + 1);
		}
		
		public string GetString(int i)
		{
			return m_rowset.GetString(i + 1);
		}
		
		public char GetChar(int i)
		{
			return m_rowset.GetChar(i + 1);
		}
		
		public Int16 GetInt16(int i)
		{
			return m_rowset.GetInt16(i + 1);
		}
	
		public object this[string name]
		{
			// The name goes straight to the rowset, so no ordinal shift applies here.
			get {return m_rowset.GetObject(name);}
		}
		
		object IDataRecord.this[int i]
		{
			get {return m_rowset.GetObject(i + 1);}
		}

		public bool IsDBNull(int i)
		{
			return m_rowset.IsNull(i + 1);
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, 
			int bufferoffset, int length)
		{
			return 0;
		}

		public Type GetFieldType(int i)
		{
			return m_rowset.Columns[i + 1].Type.Type;
		}

		public int GetValues(object[] values)
		{
			// Copies min(FieldCount, values.Length) values and returns that count: with 5 fields
			// and a 3-slot array, slots 0 to 2 are filled and 3 is returned.
			int nColCount = FieldCount;
			int i;
				
			for (i = 0; i < nColCount; i++)
			{
				if (i < values.Length)
				{
					values[i] = m_rowset.GetObject(i + 1);
				}
				else
				{
					return i;
				}
			}

			return i;
		}

		public string GetName(int i)
		{
			return m_rowset.Columns[i + 1].Name;
		}

		public int FieldCount
		{
			// One less than the rowset's column count, matching the i + 1 mapping: 4 rowset
			// columns give 3 fields.
			get {return m_rowset.Columns.Count - 1;}
		}

		public int GetOrdinal(string name)
		{
			int nCol = m_rowset.GetColumnIndex(name);
			// The rowset reports 0 for an unknown name, which cannot map to any reader column, so
			// it throws; any other index shifts down by one.
			if (nCol == 0)
				throw new IndexOutOfRangeException("Invalid field name: " + name);

			return nCol - 1;
		}

		public string GetDataTypeName(int i)
		{
			return m_rowset.Columns[i + 1].Type.SqlTypeName;
		}

		public IDataReader GetData(int i)
		{
			return null;
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, 
			int bufferoffset, int length)
		{
			return 0;
		}
		#endregion
	}
}
