using System;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeRowset : IDisposable
	{
		protected RowsetInfo m_rowsetInfo;
		public event SqlCeRowLoadedEventHandler RowLoaded;

		protected SqlCeDatabase m_db = null;
		protected IntPtr m_pRowset = IntPtr.Zero;
		protected bool m_bIsDisposed = false;
		protected SqlCeColumnCollection m_arrCol = new SqlCeColumnCollection();
		protected SqlCeColumnCollection m_arrIdx = new SqlCeColumnCollection();

		internal SqlCeRowset(SqlCeDatabase db, IntPtr pRowset)
		{
			m_db = db;
			m_pRowset = pRowset;
			LoadColumnInfo();
		}

		~SqlCeRowset()
		{
			Dispose(false);
		}

		/// <summary>
		/// Returns values indicating whether a bookmark column appears in the rowset
		/// </summary>
		public bool HasBookmark
		{
			get
			{
				// The bookmark column is the one reported at ordinal 0, and LoadColumnInfo always
				// places it first. This throws when the rowset has no columns, because m_arrCol is
				// then empty.
				return (m_arrCol[0].Ordinal == 0);
			}
		}

		
		protected void LoadColumnInfo()
		{
			SqlCeApi.RowsetGetInfo(m_pRowset, out m_rowsetInfo);
			// With no columns reported, both collections are left as they were, and the index and
			// data counts are not read.
			if (m_rowsetInfo.nColumns != 0)
			{
				COLUMNINFO[] arr;
				SqlCeColumn col;
				// Index columns follow the data columns in one array. The first nColumns entries
				// go to m_arrCol and the rest to m_arrIdx.
				int nTotal = m_rowsetInfo.nColumns + m_rowsetInfo.nIndexColumns;
				int i;
                
				arr = new COLUMNINFO[nTotal];
				SqlCeApi.GetColumnInfo(m_pRowset, arr, nTotal);
				// clear columns
				m_arrCol.Clear();
				m_arrIdx.Clear();

				for (i=0; i<nTotal; i++)
				{
					col = new SqlCeColumn();
					string nm;

					// A bookmark column arrives first with ordinal 0 and is given the name "*"
					// instead of its reported name.
					if (i == 0 && arr[0].iOrdinal == 0)
					{
						nm = "*";
					}
					else
					{
						nm = arr[i].strName;
					}

					// Names are made unique against the data columns only. Two "Id" columns become
					// "Id" and "Id1", and a third becomes "Id2". An index column named like a data
					// column also gets a suffix.
					if (m_arrCol.Contains(nm))
					{
						// If name already exists, append an int to it starting with 1.
						int iAddToName = 1;
						while (m_arrCol.Contains(nm + iAddToName.ToString()))
						{
							iAddToName++;
						}
						nm = nm + iAddToName.ToString();
					}
	
					col.Name = nm;
					col.Flags = arr[i].dwFlags;
					col.Size = (int)arr[i].ulColumnSize;
					// IsFixedLength and IsLong are read from Flags, so Flags must be set before
					// the type is built.
					col.Type = new SqlCeColumnType((OleDbType)arr[i].wBlobType, col.IsFixedLength, col.IsLong);
					col.Precision = arr[i].bPrecision;
					col.Scale = arr[i].bScale;
					col.Ordinal = (int)arr[i].iOrdinal;
					// The split uses the position in the returned array, not the ordinal.
					if (i < m_rowsetInfo.nColumns)
					{
						m_arrCol.Add(col);
					}
					else
					{
						m_arrIdx.Add(col);
					}
					
				}
			}

		}

		/// <summary>
		/// Returns the HResult of the last operation on the Rowset
		/// </summary>
		public int HResult
		{
			get 
			{
				// This value is read once by LoadColumnInfo, and nothing in this class refreshes
				// it after row operations.
				return m_rowsetInfo.hr;
			}
		}

		/// <summary>
		/// Returns the number of rows in the Rowset
		/// </summary>
		public int RowCount
		{
			get
			{
				// The count is taken when the columns are loaded and is not updated by inserts or
				// deletes made through this object.
				return m_rowsetInfo.nRows;
			}
		}

		/// <summary>
		/// Closes the Rowset
		/// </summary>
		/// <returns></returns>
		public bool Close()
		{
			// With no handle this returns false without contacting the device. The handle is
			// cleared, so IsOpen turns false and the rowset is not closed a second time.
			bool bClosed = IsOpen && SqlCeApi.RowsetClose(m_db.Pipe.PipePtr, m_pRowset);
			m_pRowset = IntPtr.Zero;
			return bClosed;
		}

		/// <summary>
		/// Returns a value indicating if the Rowset is open
		/// </summary>
		public bool IsOpen
		{
			get 
			{
				return m_pRowset != IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns a value indicating if the Rowset is a table
		/// Always use this method with SqlCeCommand
		/// </summary>
		public bool IsTable
		{
			get
			{
				// nType 0 marks a table and 1 marks a command result.
				return (m_rowsetInfo.nType == 0);
			}
		}

		/// <summary>
		/// Returns a value indicating if the Rowset object is a command
		/// </summary>
		public bool IsCommand
		{
			get
			{
				return (m_rowsetInfo.nType == 1);
			}
		}

		/// <summary>
		/// Returns the Database Object that owns this Rowset
		/// </summary>
		public SqlCeDatabase Database
		{
			get {	return m_db; }
		}

		/// <summary>
		/// Provides access to the Columns in the Rowset
		/// </summary>
		public SqlCeColumnCollection Columns
		{
			get	{ return m_arrCol; }
		}

		/// <summary>
		/// Provides access to the Columns in the Index used for Seek operations
		/// </summary>
		public SqlCeColumnCollection SeekColumns
		{
			get { return m_arrIdx; }
		}

		/// <summary>
		/// Provides access to the SQL Server CE internal index pointer
		/// </summary>
		internal int InternalIndex
		{
			get { return m_rowsetInfo.iIndex; }
		}

		/// <summary>
		/// Sends any data changes from the SqlCeRowset to the device
		/// </summary>
		public void SetRowData()
		{
			// Sends the current row with what appear to be a row argument of 0 and true. Failure
			// is raised as a PipeException rather than returned.
			if (SqlCeApi.SetRowData(m_db.Pipe.PipePtr, m_pRowset, 0, true) == false)
			{
				throw new PipeException("SetRowData failed.");
			}
		}

		/// <summary>
		/// Gets a row from the Rowset
		/// </summary>
		public void GetRowData()
		{
			if (SqlCeApi.GetRowData(m_db.Pipe.PipePtr, m_pRowset, 0) == false)
			{
				throw new PipeException("GetRowData failed.");
			}
		}

		/// <summary>
		/// Moves to the first record in the table map defined by the Rowset
		/// </summary>
		/// <returns></returns>
		public bool MoveFirst()
		{
			return SqlCeApi.MoveFirst(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Moves to the last record in the table defined by the Rowset
		/// </summary>
		/// <returns></returns>
		public bool MoveLast()
		{
			return SqlCeApi.MoveLast(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Moves to the next record in the table defined by the Rowset
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			return SqlCeApi.MoveNext(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Moves to the previous record in the table defined by the Rowset
		/// </summary>
		/// <returns></returns>
		public bool MovePrev()
		{
			return SqlCeApi.MovePrev(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Moves to the record referenced by the bookmark provided in nBookmark
		/// </summary>
		/// <param name="nBookmark"></param>
		/// <returns></returns>
		public bool MoveToBookmark(uint nBookmark)
		{
			return SqlCeApi.MoveBook(m_db.Pipe.PipePtr, m_pRowset, nBookmark);
		}

		/// <summary>
		/// Returns all rows in the Rowset database
		/// </summary>
		public void GetAllRows()
		{
			if (SqlCeApi.GetAllRows(m_db.Pipe.PipePtr, m_pRowset) == false)
			{
				throw new PipeException("GetAllRows failed.");
			}
		}

		/// <summary>
		/// Gets the next row in the rowset populated by GetAllRows
		/// GetAllRows must be called prior to getting rows in this manner.
		/// </summary>
		/// <returns></returns>
		public bool GetNextRow()
		{
			// The codes are mapped as follows: 0 means a row was read, 1 means the end was
			// reached, and negative codes are turned into exceptions so the caller's loop does not
			// end silently on a pipe failure.
			int retVal = SqlCeApi.GetNextRow(m_db.Pipe.PipePtr, m_pRowset);

			switch (retVal)
			{ 
				case 0:
					return true;
				case 1:
					return false;
				case -1:
					throw new InvalidOperationException("Invalid rowset handle.");
				case -2:
					throw new InvalidOperationException("Unexpected message on pipe.");
				case -3:
					throw new PipeException("Time-out waiting for data.");
				default:
					throw new InvalidOperationException("GetNextRow returned "+retVal);
			}
		}


		/// <summary>
		/// Dispose rowset resources.
		/// if bDisposing is true then close the rowset..
		/// if bDisposing is false this is called from within the destructor so don't do or reference other objects since
		/// they might not exist anymore.
		/// </summary>
		/// <param name="bDisposing"></param>
		protected virtual void Dispose (bool bDisposing)
		{
			if (m_bIsDisposed == false)
			{	
				// The device is only contacted on an explicit Dispose. The finalizer path must not
				// touch m_db, which may already be collected.
				if (bDisposing == true && m_pRowset != IntPtr.Zero)
				{
					//
					// Do not close rowset if already closed
					//
					SqlCeApi.RowsetClose(m_db.Pipe.PipePtr, m_pRowset);
					// Clearing the handle makes IsOpen false and stops the rowset being closed a
					// second time.
					m_pRowset = IntPtr.Zero;
				}
			}					
			m_bIsDisposed = true;
		}



		/// <summary>
		/// Returns a value indicating whether the value of the column is NULL
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public bool IsNull(int iColumn)
		{
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataI(m_pRowset, iColumn, out data) == true)
			{
				// IsNull is the status this class treats as NULL. The same value marks a NULL seek key
				// in Seek.
				return (data.dbStatus == (uint)ColumnStatus.IsNull);
			}
			else
				throw new System.ArgumentException("Invalid column index: " + iColumn.ToString(), "iColumn");
			
		}

		
		/// <summary>
		/// Returns a value indicating whether the value of the column is NULL
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public bool IsNull(string strColName)
		{
			COLUMNDATA data;
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data) == true)
			{
				return (data.dbStatus == (uint)ColumnStatus.IsNull);
			}
			else
				throw new System.ArgumentException("Invalid column name: " + strColName, "strColName");
			
		}

		/// <summary>
		/// Returns an index value representing the column index, given the 
		/// name of a column
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public int GetColumnIndex(string strColName)
		{
			int iIndex = -1;

			SqlCeApi.GetColumnNo(m_pRowset, strColName, out iIndex);
			return iIndex;
		}

		
		/// <summary>
		/// Returns the size of a column, given the index of the column
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public int GetColumnSize(int iColumn)
		{
			// -1 is returned when the column is not found.
			int nSize = -1;
			COLUMNDATA data;
			
			if (SqlCeApi.GetColumnDataI(m_pRowset, iColumn, out data) == true)
			{
				nSize = data.nLength;
			}
			return nSize;
		}

		/// <summary>
		/// Returns the size of a column, given the name of the column
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public int GetColumnSize(string strColName)
		{
			int nSize = -1;
			COLUMNDATA data;
			
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data) == true)
			{
				nSize = data.nLength;
			}
			return nSize;
		}

		public bool SetColumnSize(string strColName, int nSize)
		{
			bool bFound = false;
			COLUMNDATA data;
			
			if (SqlCeApi.GetColumnDataN(m_pRowset, strColName, out data) == true)
			{
				nSize = data.nLength;
				bFound = true;
			}
			return bFound;
		}

		/// <summary>
		/// Method to store a value in a rowset
		/// </summary>
		/// <param name="iColumn"></param>
		/// <param name="objVal"></param>
		public void SetValue(int iColumn, object objVal)
		{
			// The range check is against the data column count, so a seek column cannot be written
			// through this method.
			if (iColumn < 0 || iColumn >= m_rowsetInfo.nColumns)
				throw new ArgumentOutOfRangeException("iColumn", iColumn, "Column index out of range.");
			byte [] arr;

			//
			// Convert to a byte[] array
			//
			OleDbType wType = m_arrCol[iColumn].Type.OleDbType;
			// The bytes are built for the declared type of the column, not the runtime type of
			// objVal.
			arr = SqlCeConvert.GetBytes(objVal, wType);

			//
			// Store the value
			//
			SqlCeApi.SetColumnValueI(m_pRowset, iColumn, arr, arr.Length);
		}

		/// <summary>
		/// Method to store a value in a rowset
		/// </summary>
		/// <param name="strColName"></param>
		/// <param name="objVal"></param>
		public void SetValue(string strColName, object objVal)
		{
			// -1 is the value treated as no such column.
			int nCol = GetColumnIndex(strColName);
			if (nCol != -1)
			{
				SetValue(nCol, objVal);
				return;
			}
			throw new IndexOutOfRangeException("Invalid column name: " + strColName);
		}

		
		/// <summary>
		/// Gets an array that contains the values returned in a specified
		/// column.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public Byte[] GetBytes(string strColName)
		{
			// The NULL check comes first, so a NULL column throws rather than returning a buffer
			// sized from its length. A zero-length value gives an empty array.
			if (IsNull(strColName)) 
			{
				throw new SqlNullValueException("NULL column: " + strColName);
			}

			int iSize = GetColumnSize(strColName);
			// The buffer is sized from the length of the value in the current row, not from the
			// declared column size.
			byte[] buf = new byte[iSize];
			SqlCeApi.GetColumnValueN(m_pRowset, strColName, buf, iSize);
			return buf;
		}

		/// <summary>
		/// Gets an array that contains the values returned in a specified
		/// column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public Byte[] GetBytes(int iColumn)
		{
			if (IsNull(iColumn)) 
			{
				throw new SqlNullValueException("NULL column: " + iColumn);
			}
			
			int iSize = GetColumnSize(iColumn);
			byte[] buf = new byte[iSize];
			SqlCeApi.GetColumnValueI(m_pRowset, iColumn, buf, iSize);
			return buf;
		}

		/// <summary>
		/// Gets the value of a column as an object
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public object GetObject(int iColumn)
		{
			object retVal = null;
			
			// A NULL column becomes DBNull.Value. Types with no case below leave the result null.
			if (IsNull(iColumn)) 
			{
				retVal = System.DBNull.Value;
			}
			else
			{
				// Device column numbers run one ahead of m_arrCol when there is no bookmark column.
				SqlCeColumn col = m_arrCol[HasBookmark ? iColumn : iColumn - 1];
				OleDbType wType = col.Type.OleDbType;
				int iLen = SqlCeApi.GetColumnLenI(m_pRowset, iColumn);
				byte[] buf = GetBytes(iColumn);

				switch(wType)
				{
					case OleDbType.WSTR:
						// iLen is the value length in bytes. UTF-16 uses two bytes per character,
						// so 10 bytes decode to 5 characters.
						retVal = System.Text.Encoding.Unicode.GetString(buf, 0, iLen);
						break;
					case OleDbType.BOOL:
						// The boolean is a 2-byte value. Any non-zero value, such as -1, reads as
						// true.
						retVal = (BitConverter.ToInt16(buf, 0) == 0) ? false : true;
						break;
					case OleDbType.UI1:
						retVal = buf[0];
						break;
					case OleDbType.I2:
						retVal = BitConverter.ToInt16(buf, 0);
						break;
					case OleDbType.I4:
						retVal = BitConverter.ToInt32(buf, 0);
						break;
					case OleDbType.I8:
						retVal = BitConverter.ToInt64(buf, 0);
						break;
					case OleDbType.R4:
						retVal = BitConverter.ToSingle(buf, 0);
						break;
					case OleDbType.R8:
						retVal = BitConverter.ToDouble(buf, 0);
						break;
					case OleDbType.CY:
						// Currency is a 64-bit integer scaled by 10,000. A raw value of 25000
						// gives 2.5.
						retVal = (double)BitConverter.ToInt64(buf, 0) / 10000;
						break;
					case OleDbType.NUMERIC:
						retVal = (new SqlDecimal(buf[0], buf[1], (buf[2] == 1),
							BitConverter.ToInt32(buf, 3),
							BitConverter.ToInt32(buf, 7),
							BitConverter.ToInt32(buf, 11),
							BitConverter.ToInt32(buf, 15))).Value;
						break;
					case OleDbType.BYTES:
						retVal = buf;
						break;
					case OleDbType.DBTIMESTAMP:
						// The fraction field after the seconds is not read, so sub-second
						// precision is dropped.
						retVal = new DateTime(BitConverter.ToInt16(buf, 0), // year
							BitConverter.ToInt16(buf, 2), // month
							BitConverter.ToInt16(buf, 4), // day
							BitConverter.ToInt16(buf, 6), // hour
							BitConverter.ToInt16(buf, 8), // minute
							BitConverter.ToInt16(buf, 10)); // second
						break;
					case OleDbType.GUID:
						retVal = new Guid(buf);
						break;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns an object that represents the column's value.
		/// </summary>
		/// <param name="strColumn"></param>
		/// <returns></returns>
		public object GetObject(string strColumn)
		{
			int iCol = GetColumnIndex(strColumn);

			if (iCol != -1)
			{
				return GetObject(iCol);
			}
			throw new IndexOutOfRangeException("Invalid column name: " + strColumn);
		}

		/// <summary>
		/// Returns all of the columns in the current Rowset Row to the variable
		/// array provided.
		/// </summary>
		/// <param name="values"></param>
		/// <returns>The number of values copied</returns>
		public int GetValues(object[] values)
		{
			int iVal;
			int iCnt = 0;
			// This copies as many values as fit: the smaller of values.Length and the data column
			// count. That count is returned.
			for (iVal = 0; iVal  < values.Length && iVal < m_rowsetInfo.nColumns; iVal++)
			{
				values[iVal] = GetObject(iVal);
				iCnt++;
			}
			return iCnt;
		}

		/// <summary>
		/// Gets the value of the specified column as a globally unique identifier (GUID).
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public System.Guid GetGuid(int iColumn)
		{
			// A GUID needs exactly 16 bytes; a value of any other length throws.
			return new Guid(this.GetBytes(iColumn));
		}

		/// <summary>
		/// Gets the value of the specified column as a globally unique identifier (GUID).
		/// </summary>
		/// <param name="strColumn"></param>
		/// <returns></returns>
		public System.Guid GetGuid(string strColumn)
		{
			return new Guid(this.GetBytes(strColumn));
		}

		/// <summary>
		/// Gets the value of the specified column as a Unicode string
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public String GetString(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			// The whole buffer is decoded as UTF-16, so a 12-byte value gives 6 characters.
			return System.Text.Encoding.Unicode.GetString(arrBytes, 0, arrBytes.Length);
		}

		/// <summary>
		/// Gets the value of the specified column as a Unicode string
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public String GetString(string strColName)
		{
			byte[] arrBytes = GetBytes(strColName);
			return System.Text.Encoding.Unicode.GetString(arrBytes, 0, arrBytes.Length);
		}

		/// <summary>
		/// Gets the value of the specified column as a Unicode string. 
		/// returns an empty string if the value is NULL.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public String GetAsString(int iColumn)
		{
			if (this.IsNull(iColumn))
			{
				return "";
			}

			byte[] arrBytes = GetBytes(iColumn);
			return System.Text.Encoding.Unicode.GetString(arrBytes, 0, arrBytes.Length);
		}

		/// <summary>
		/// Gets the value of the specified column as a Unicode string. 
		/// returns an empty string if the value is NULL.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public String GetAsString(string strColName)
		{
			if (this.IsNull(strColName))
			{
				return "";
			}

			byte[] arrBytes = GetBytes(strColName);
			return System.Text.Encoding.Unicode.GetString(arrBytes, 0, arrBytes.Length);
		}


		/// <summary>
		/// Gets the value of the specified column as a 64-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public Int64 GetInt64(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			// LoadDataTable passes i + 1 for column i when there is no bookmark column, so one is
			// taken off here to find the same column in m_arrCol. The byte read above uses the
			// number as given.
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.I4:
					return BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.UI1:
					return arrBytes[0];

				case OleDbType.I8:
					return BitConverter.ToInt64(arrBytes, 0);

				default:
					throw new InvalidCastException("Cannot convert data type to Int64");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a 64-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public Int64 GetInt64(string strColName)
		{
			return GetInt64(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Gets the value of the specified column as a 32-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public Int32 GetInt32(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.I8:
					return (int)BitConverter.ToInt64(arrBytes, 0);

				case OleDbType.UI4:
					return BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I4:
					return BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.UI2:
					return BitConverter.ToUInt16(arrBytes, 0);

				case OleDbType.UI1:
					return arrBytes[0];

				default:
					throw new InvalidCastException("Cannot convert data type to Int32");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a 32-bit unsigned integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public System.UInt32 GetUInt32(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.I8:
					return (uint)BitConverter.ToInt64(arrBytes, 0);

				case OleDbType.UI4:
					return BitConverter.ToUInt32(arrBytes, 0);

				case OleDbType.I4:
					return BitConverter.ToUInt32(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToUInt16(arrBytes, 0);

				case OleDbType.UI1:
					return arrBytes[0];

				default:
					throw new InvalidCastException("Cannot convert data type to UInt32");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a 32-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public Int32 GetInt32(string strColName)
		{
			return GetInt32(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Gets the value of the specified column as a 16-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public Int16 GetInt16(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.I4:
					return (short)BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.UI1:
					return arrBytes[0];

				case OleDbType.I8:
					return (short)BitConverter.ToInt64(arrBytes, 0);

				default:
					throw new InvalidCastException("Cannot convert data type to Int16");
			}
		}
		/// <summary>
		/// Gets the value of the specified column as a 16-bit unsigned integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public ushort GetUInt16(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.I8:
					return (ushort)BitConverter.ToInt64(arrBytes, 0);

				case OleDbType.I4:
					return (ushort)BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.UI2:
					return BitConverter.ToUInt16(arrBytes, 0);

				case OleDbType.I2:
					return (ushort)BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.UI1:
					return arrBytes[0];

				default:
					throw new InvalidCastException("Cannot convert data type to Int16");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a 16-bit signed integer.
		/// The value must be an integer type column.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public Int16 GetInt16(string strColName)
		{
			return GetInt16(GetColumnIndex(strColName));
		}

		/// <summary>
		/// Gets the value of the specified column as a decimal value.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public Decimal GetDecimal(int iColumn)
		{
			byte[] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.DECIMAL:
					// The value follows the OLE DB DECIMAL layout: byte 2 is the scale, byte 3 is
					// the sign (non-zero means negative) and the 96-bit magnitude is split into
					// high 32 bits at offset 4 and low 64 bits at offset 8. The low, middle and
					// high words are therefore read from offsets 8, 12 and 4. For example, scale 2
					// with magnitude 12345 gives 123.45.
					return new Decimal(BitConverter.ToInt32(arrBytes, 8), // byte 8,9,10,11
						BitConverter.ToInt32(arrBytes, 12), // byte 12,13,14,15
						BitConverter.ToInt32(arrBytes, 4), // byte 4,5,6,7
						(arrBytes[3] != 0), // byte 3
						arrBytes[2]); // byte 2

				case OleDbType.NUMERIC:
					// The value follows the DB_NUMERIC layout: precision in byte 0, scale in byte
					// 1, sign in byte 2 (1 means positive) and a 16-byte little-endian magnitude
					// from byte 3. Precision 5, scale 2, sign 1 and magnitude 12345 give 123.45.
					return (new SqlDecimal(arrBytes[0], // byte 0
						arrBytes[1], // byte 1
						(arrBytes[2] == 1), // byte 2
						BitConverter.ToInt32(arrBytes, 3), // byte 3,4,5,6
						BitConverter.ToInt32(arrBytes, 7), // byte 7,8,9,10
						BitConverter.ToInt32(arrBytes, 11), // byte 11,12,13,14
						BitConverter.ToInt32(arrBytes, 15))).Value; // byte 15,16,17,18

				case OleDbType.I8:
					return new Decimal(BitConverter.ToInt64(arrBytes, 0));

				case OleDbType.I4:
					return new Decimal(BitConverter.ToInt32(arrBytes, 0));

				case OleDbType.I2:
					return new Decimal(BitConverter.ToInt16(arrBytes, 0));

				case OleDbType.R8:
					return new Decimal(BitConverter.ToDouble(arrBytes, 0));

				case OleDbType.R4:
					return new Decimal(BitConverter.ToSingle(arrBytes, 0));

				default:
					throw new InvalidCastException("Cannot convert data type to Decimal.");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a decimal value.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public Decimal GetDecimal(string strColName)
		{
			return GetDecimal(GetColumnIndex(strColName));
		}

		public char GetChar(int iColumn)
		{
			// Only the first two bytes, one UTF-16 code unit, are decoded. A value shorter than
			// two bytes throws.
			char[] arrChar = System.Text.Encoding.Unicode.GetChars(GetBytes(iColumn), 0, 2);
			return arrChar[0];
		}

		public char GetChar(string strColName)
		{
			char[] arrChar = System.Text.Encoding.Unicode.GetChars(GetBytes(strColName), 0, 2);
			return arrChar[0];
		}

		public byte GetByte(int iColumn)
		{
			byte [] arr = GetBytes(iColumn);

			return arr[0];
		}

		public byte GetByte(string strColName)
		{
			byte [] arr = GetBytes(strColName);

			return arr[0];
		}


		/// <summary>
		/// Gets the value of the specified column as a boolean (true/false) value
		/// TRUE values may be any value other than 0
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public bool GetBoolean(int iColumn)
		{
			byte[] arr = GetBytes(iColumn);
			// The first two bytes are read as a 16-bit value, and zero means false. A 1-byte value
			// throws.
			return (BitConverter.ToInt16(arr,0) == 0) ? false : true;
		}

		/// <summary>
		/// Gets the value of the specified column as a boolean (true/false) value
		/// TRUE values may be any value other than 0
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public bool GetBoolean(string strColName)
		{
			byte[] arr = GetBytes(strColName);
			return (BitConverter.ToInt16(arr,0) == 0) ? false : true;
		}

		
		/// <summary>
		/// Gets the value of the specified column as a 32-bit single-precision floating point number.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public float GetSingle(int iColumn)
		{
			byte [] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.CY:
					// Currency is a 64-bit integer scaled by 10,000, so a raw value of 123450
					// becomes 12.345.
					return (float)BitConverter.ToInt64(arrBytes, 0) / 10000;

				case OleDbType.R8:
					return (float)BitConverter.ToDouble(arrBytes, 0);

				case OleDbType.R4:
					return BitConverter.ToSingle(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.I4:
					return BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I8:
					return BitConverter.ToInt64(arrBytes, 0);

				default:
					throw new InvalidCastException("Cannot convert data type to Single.");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a double-precision floating point number.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public double GetDouble(int iColumn)
		{
			byte [] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.CY:
					// Currency is a 64-bit integer scaled by 10,000. A raw value of -15000 gives
					// -1.5.
					return (double)BitConverter.ToInt64(arrBytes, 0) / 10000;

				case OleDbType.R8:
					return BitConverter.ToDouble(arrBytes, 0);

				case OleDbType.R4:
					return (double)BitConverter.ToSingle(arrBytes, 0);

				case OleDbType.I2:
					return BitConverter.ToInt16(arrBytes, 0);

				case OleDbType.I4:
					return BitConverter.ToInt32(arrBytes, 0);

				case OleDbType.I8:
					return BitConverter.ToInt64(arrBytes, 0);

				case OleDbType.NUMERIC:
					// This uses the same DB_NUMERIC layout as GetDecimal: precision, scale, sign
					// byte (1 is positive), then four 32-bit words of magnitude from offset 3.
					return (double)(new SqlDecimal(arrBytes[0], // byte 0
						arrBytes[1], // byte 1
						(arrBytes[2] == 1), // byte 2
						BitConverter.ToInt32(arrBytes, 3), // byte 3,4,5,6
						BitConverter.ToInt32(arrBytes, 7), // byte 7,8,9,10
						BitConverter.ToInt32(arrBytes, 11), // byte 11,12,13,14
						BitConverter.ToInt32(arrBytes, 15))).Value; // byte 15,16,17,18

				default:
					throw new InvalidCastException("Cannot convert data type to double.");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a DateTime.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public DateTime GetDateTime(int iColumn)
		{
			byte [] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.DBDATE:
					// The date is three 16-bit fields, year, month and day, and the time part is
					// midnight.
					return new DateTime(BitConverter.ToInt16(arrBytes, 0), // year
						BitConverter.ToInt16(arrBytes, 2), // month
						BitConverter.ToInt16(arrBytes, 4)); // day

				case OleDbType.DBTIME:
					// A time-only value gets 1 January of year 1 as its date part.
					return new DateTime(1,1,1,
						BitConverter.ToInt16(arrBytes, 0), // hour
						BitConverter.ToInt16(arrBytes, 2), // minute
						BitConverter.ToInt16(arrBytes, 4)); // second

				case OleDbType.DBTIMESTAMP:
					// Six 16-bit fields are read in the order year, month, day, hour, minute and
					// second. Any fraction that follows is ignored.
					return new DateTime(BitConverter.ToInt16(arrBytes, 0), // year
						BitConverter.ToInt16(arrBytes, 2), // month
						BitConverter.ToInt16(arrBytes, 4), // day
						BitConverter.ToInt16(arrBytes, 6), // hour
						BitConverter.ToInt16(arrBytes, 8), // minute
						BitConverter.ToInt16(arrBytes, 10)); // second

				default:
					throw new InvalidCastException("Cannot convert data type to DateTime.");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a SqlDateTime.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public SqlDateTime GetSqlDateTime(int iColumn)
		{
			byte [] arrBytes = GetBytes(iColumn);
			if (HasBookmark == false) iColumn--;
			switch (m_arrCol[iColumn].Type.OleDbType)
			{
				case OleDbType.DBDATE:
					return new SqlDateTime(BitConverter.ToInt16(arrBytes, 0), // year
						BitConverter.ToInt16(arrBytes, 2), // month
						BitConverter.ToInt16(arrBytes, 4)); // day

				case OleDbType.DBTIME:
					// SqlDateTime starts in 1753, so a time-only value gets 1 January 1900 as its
					// date part.
					return new SqlDateTime(1900,1,1,
						BitConverter.ToInt16(arrBytes, 0), // hour
						BitConverter.ToInt16(arrBytes, 2), // minute
						BitConverter.ToInt16(arrBytes, 4)); // second

				case OleDbType.DBTIMESTAMP:
					return new SqlDateTime(BitConverter.ToInt16(arrBytes, 0), // year
						BitConverter.ToInt16(arrBytes, 2), // month
						BitConverter.ToInt16(arrBytes, 4), // day
						BitConverter.ToInt16(arrBytes, 6), // hour
						BitConverter.ToInt16(arrBytes, 8), // minute
						BitConverter.ToInt16(arrBytes, 10)); // second

				default:
					throw new InvalidCastException("Cannot convert data type to SqlDateTime.");
			}
		}

		/// <summary>
		/// Gets the value of the specified column as a SqlBinary.
		/// </summary>
		/// <param name="iColumn"></param>
		/// <returns></returns>
		public SqlBinary GetSqlBinary(int iColumn)
		{
			if (IsNull(iColumn))
			{
				return SqlBinary.Null;
			}
			return new SqlBinary(GetBytes(iColumn));
		}

		/// <summary>
		/// Gets the value of the specified column as a SqlBinary.
		/// </summary>
		/// <param name="strColName"></param>
		/// <returns></returns>
		public SqlBinary GetSqlBinary(string strColName)
		{
			if (IsNull(strColName))
			{
				return SqlBinary.Null;
			}
			return new SqlBinary(GetBytes(strColName));
		}



		/// <summary>
		/// Prepares as Rowset for INSERT operation.
		/// </summary>
		/// <returns></returns>
		public bool PrepareRow()
		{
			// nType 0 marks a table. Only tables accept inserts, updates and deletes, and command
			// results fail here.
			if (m_rowsetInfo.nType != 0)	// Rowset must be a table object
				throw new InvalidOperationException("Cannot insert row: Read-only rowset.");
			return SqlCeApi.TableIgnore(m_pRowset);
		}

		/// <summary>
		/// Inserts a row into the Rowset
		/// </summary>
		/// <returns></returns>
		public bool Insert()
		{
			if (m_rowsetInfo.nType != 0)	// Rowset must be a table object
				throw new InvalidOperationException("Cannot insert row: Read-only rowset.");
			return SqlCeApi.TableInsert(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Updates a row in the Rowset
		/// </summary>
		/// <returns></returns>
		public bool Update()
		{
			if (m_rowsetInfo.nType != 0)	// Rowset must be a table object
				throw new InvalidOperationException("Cannot update row: Read-only rowset.");
			return SqlCeApi.TableUpdate(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Deletes a row in the Rowset
		/// </summary>
		/// <returns></returns>
		public bool Delete()
		{
			if (m_rowsetInfo.nType != 0)	// Rowset must be a table object
				throw new InvalidOperationException("Cannot delete row: Read-only rowset.");
			return SqlCeApi.TableDelete(m_db.Pipe.PipePtr, m_pRowset);
		}

		/// <summary>
		/// Seeks the table using the values provided in index[]. The number of values in index
		/// must match the number of columns in the index specified when the rowset was opened.
		/// The index values are passed to the device in the same order as they appear in the index.
		/// </summary>
		/// <param name="dbSeekOptions"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool Seek(DbSeekOptions dbSeekOptions, object[] index)
		{
			if (m_pRowset == IntPtr.Zero)
				throw new InvalidOperationException("Rowset not open on Seek.");
			if (IsCommand == true)
				throw new InvalidOperationException("Cannot Seek on a command result.");

			int i, rv;

			for (i = 0; i < index.Length; i++)
			{
				// Both null and DBNull are sent as a NULL key, without a value.
				if (index[i] == null || index[i] == System.DBNull.Value)
				{
					rv = SqlCeApi.SetSeekStatusI(m_pRowset, (uint)ColumnStatus.IsNull);
				}
				else
				{
					// Key i is converted with the type of index column i, so the values must
					// follow the index column order. Passing more values than there are index
					// columns throws here.
					byte[] dest = SqlCeConvert.GetBytes(index[i], m_arrIdx[i].Type.OleDbType);
					rv = SqlCeApi.SetSeekValueI(m_pRowset, i, dest, dest.Length);
				}
				// A return of 0 means the device rejected that key part. Seek stops before any
				// seek is sent.
				if (rv == 0)
					throw new InvalidOperationException("Invalid seek column: " + i);
			}
			rv = SqlCeApi.Seek(m_db.Pipe.PipePtr, m_pRowset, (uint)dbSeekOptions);
			// Only a device result of 1 counts as found. Any other result returns false.
			return rv == 1;
		}

		//
		// Name:		TextColumn
		// Purpose:		Creates a column style for text columns
		//
		// Inputs:		iCol - column index
		// Returns:		
		// Comments:	
		//
		private DataGridTextBoxColumn TextColumn(int iCol)
		{
			DataGridTextBoxColumn tbc;
			tbc = new DataGridTextBoxColumn();
			tbc.MappingName = m_arrCol[iCol].Name;
			tbc.HeaderText = m_arrCol[iCol].Name;
			tbc.Alignment = HorizontalAlignment.Left;
			return tbc;
		}

		//
		// Name:		NumericColumn
		// Purpose:		Creates a text box column style for the DataGrid that will display
		//				numbers
		//
		// Inputs:		iCol - column index
		// Returns:		
		// Comments:	
		//
		private DataGridTextBoxColumn NumericColumn(int iCol)
		{
			DataGridTextBoxColumn tbc;
			tbc = new DataGridTextBoxColumn();
			tbc.MappingName = m_arrCol[iCol].Name;
			tbc.HeaderText = m_arrCol[iCol].Name;
			tbc.Alignment = HorizontalAlignment.Right;
			return tbc;
		}

		//
		// Name:		CurrencyColumn
		// Purpose:		Creates a text box column style for the DataGrid that will display
		//				currency values
		//
		// Inputs:		iCol - column index
		// Returns:		
		// Comments:	
		//
		private DataGridTextBoxColumn CurrencyColumn(int iCol)
		{
			DataGridTextBoxColumn dgts;
			dgts = NumericColumn(iCol);
			// "C" formats the value as currency in the current culture.
			dgts.Format = "C";
			return dgts;
		}

		//
		// Name:		DateTimeColumn
		// Purpose:		Creates a text box column style for the DataGrid that will display
		//				DateTime values
		//
		// Inputs:		iCol - column index
		// Returns:		
		// Comments:	
		//
		private DataGridTextBoxColumn DateTimeColumn(int iCol)
		{
			DataGridTextBoxColumn dgts;
			dgts = TextColumn(iCol);
			// "g" is the general date and time pattern with short time.
			dgts.Format = "g";
			return dgts;
		}

		//
		// Name:		BoolColumn
		// Purpose:		Creates a boolean column style for the DataGrid that will display
		//				BOOL values
		//
		// Inputs:		iCol - column index
		// Returns:		
		// Comments:	
		//
		private DataGridBoolColumn BoolColumn(int iCol)
		{
			DataGridBoolColumn dgts;
			dgts = new DataGridBoolColumn();
			dgts.MappingName = m_arrCol[iCol].Name;
			dgts.HeaderText = m_arrCol[iCol].Name;
			dgts.Alignment = HorizontalAlignment.Center;
			return dgts;
		}


		//
		// Name:		DataGridTableStyle
		// Purpose:		Creates a DataGridTable style that can be added to a DataGrid
		//
		// Inputs:		strName - Name to assign to the TableStyle
		// Returns:		
		// Comments:	
		//
		public DataGridTableStyle DataGridTableStyle(string strName)
		{
			DataGridTableStyle dgts;

			int i;
			// The bookmark column is left out of the grid styles. Types with no case below get no
			// column style.
			int iStart = (HasBookmark == true) ? 1 : 0;
			int iCnt = m_arrCol.Count;

			dgts = new DataGridTableStyle();
			dgts.MappingName = strName;

			for (i = iStart; i < iCnt; i++)
			{
				switch (m_arrCol[i].Type.OleDbType)
				{
					case OleDbType.WSTR:
						dgts.GridColumnStyles.Add(TextColumn(i));
						break;
					case OleDbType.I4:
						dgts.GridColumnStyles.Add(NumericColumn(i));
						break;
					case OleDbType.I2:
						dgts.GridColumnStyles.Add(NumericColumn(i));
						break;
					case OleDbType.BOOL:
						dgts.GridColumnStyles.Add(BoolColumn(i));
						break;
					case OleDbType.DBTIMESTAMP:
						dgts.GridColumnStyles.Add(DateTimeColumn(i));
						break;
					case OleDbType.CY:
						dgts.GridColumnStyles.Add(CurrencyColumn(i));
						break;
					case OleDbType.R4:
						dgts.GridColumnStyles.Add(NumericColumn(i));
						break;
					case OleDbType.R8:
						dgts.GridColumnStyles.Add(NumericColumn(i));
						break;
					case OleDbType.BYTES:
						dgts.GridColumnStyles.Add(TextColumn(i));
						break;
						
				}
			}
			return dgts;
		}

		//
		// Name:		BuildDataTable
		// Purpose:		Creates a desktop DataTable based on the column configuration of this rowset
		//
		// Inputs:		strName	- Desktop DataTable name
		// Returns:		DataTable	- new data table with the rowset's columns
		// Comments:	
		//
		public DataTable BuildDataTable(string strName)
		{
			DataTable dt;

			dt = new DataTable(strName);

			if (this.IsOpen == false)
			{
				return dt;
			}

			int i;
			int iCnt = m_rowsetInfo.nColumns;
			for (i = 0; i < iCnt; i++)
			{
				SqlCeColumn col;
				string strFld;
				col = m_arrCol[i];
				strFld = col.Name;
				// A type not listed here throws, so no table is returned for a rowset that
				// contains such a column.
				switch (col.Type.OleDbType)
				{
					case OleDbType.WSTR:
						dt.Columns.Add(strFld, typeof(System.String));
						break;
					case OleDbType.UI1:
						dt.Columns.Add(strFld, typeof(System.Byte));
						break;
					case OleDbType.UI2:
						dt.Columns.Add(strFld, typeof(System.UInt16));
						break;
					case OleDbType.I2:
						dt.Columns.Add(strFld, typeof(System.Int16));
						break;
					case OleDbType.UI4:
						dt.Columns.Add(strFld, typeof(System.UInt32));
						break;
					case OleDbType.I4:
						dt.Columns.Add(strFld, typeof(System.Int32));
						break;
					case OleDbType.I8:
						dt.Columns.Add(strFld, typeof(System.Int64));
						break;
					case OleDbType.BOOL:
						dt.Columns.Add(strFld, typeof(System.Boolean));
						break;
					case OleDbType.DBDATE:
						dt.Columns.Add(strFld, typeof(System.DateTime));
						break;
					case OleDbType.DBTIME:
						dt.Columns.Add(strFld, typeof(System.DateTime));
						break;
					case OleDbType.DBTIMESTAMP:
						dt.Columns.Add(strFld, typeof(System.DateTime));
						break;
					case OleDbType.NUMERIC:
						dt.Columns.Add(strFld, typeof(System.Decimal));
						break;
					//
					// CY has been changed to a double because it causes problems with the
					// Windows CE thunking layer when returning a value in the COLUMNDATA structure.
					//
					case OleDbType.CY:
						dt.Columns.Add(strFld, typeof(System.Double));
						break;
					case OleDbType.R4:
						dt.Columns.Add(strFld, typeof(System.Single));
						break;
					case OleDbType.R8:
						dt.Columns.Add(strFld, typeof(System.Double));
						break;
					case OleDbType.BYTES:
						dt.Columns.Add(strFld, typeof(System.Byte[]));
						break;
					case OleDbType.GUID:
						dt.Columns.Add(strFld, typeof(System.Guid));
						break;
					default:
						throw new InvalidOperationException("Failed to map type: " + col.Type.OleDbType);
				}
			}
			return dt;
		}

		//
		// Name:		LoadDataTable
		// Purpose:		Loads this desktop datatables with the rows from the rowset
		//
		// Inputs:		dt = Desktop DataTable to load
		// Returns:		bool - true if rows where placed in the datatable
		// Comments:	Used only for desktop data tables
		//
		public bool LoadDataTable(DataTable dt)
		{
			bool rv = false;

			if (this.IsOpen == true)
			{
				int i;
				int j;
				int iCnt = m_arrCol.Count;
				int iRow = 0;
				// The total is read once before loading, and progress events report it with a row
				// counter starting at 1.
				int iTotalRows = this.RowCount;

				// GetAllRows must run before the GetNextRow loop, because GetNextRow reads the
				// rows it fetched.
				this.GetAllRows();
				while (this.GetNextRow())
				{
					DataRow row = dt.NewRow();
					for (i = 0; i < iCnt; i++)
					{
						SqlCeColumn col = m_arrCol[i];
						// Device column numbers run one ahead of m_arrCol when no bookmark column
						// is present, so j is the number the getters and IsNull expect for column
						// i.
						j = i + ((HasBookmark == false) ? 1 : 0);

						// A NULL column is left unset, so the DataRow keeps its default of DBNull.
						if (!IsNull(j))
						{
							switch (col.Type.OleDbType)
							{

								case OleDbType.WSTR:
									row[i] = GetString(j);
									break;
								case OleDbType.UI1:
									row[i] = GetByte(j);
									break;
								case OleDbType.UI2:
									row[i] = GetUInt16(j);
									break;
								case OleDbType.I2:
									row[i] = GetInt16(j);
									break;
								case OleDbType.UI4:
									row[i] = GetUInt32(j);
									break;
								case OleDbType.I4:
									row[i] = GetInt32(j);
									break;
								case OleDbType.I8:
									row[i] = GetInt64(j);
									break;
								case OleDbType.BOOL:
									row[i] = GetBoolean(j);
									break;
								case OleDbType.DBDATE:
								case OleDbType.DBTIME:
								case OleDbType.DBTIMESTAMP:
									row[i] = GetDateTime(j);
									break;
								case OleDbType.CY:
									row[i] = GetDouble(j);
									break;
								case OleDbType.NUMERIC:
									row[i] = GetDouble(j);
									break;
								case OleDbType.R4:
									row[i] = GetSingle(j);
									break;
								case OleDbType.R8:
									row[i] = GetDouble(j);
									break;
								case OleDbType.BYTES:
									row[i] = GetBytes(j);
									break;
								case OleDbType.GUID:
									row[i] = GetGuid(j);
									break;

							}
						}

					}
					dt.Rows.Add(row);
					if (RowLoaded != null) RowLoaded(this, new SqlCeRowLoadedEventArgs(++iRow, iTotalRows));
				}
				rv = true;

				//
				// Done loading, closing
				//
				if (RowLoaded != null) RowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
			}
			return rv;
		}

		//
		// Name:		GetSchemaTable
		// Purpose:		Creates a DataTable based on the schema of the current rowset
		//
		// Inputs:		none
		// Returns:		DataTable
		// Comments:	
		//
		public DataTable GetSchemaTable()
		{
			IntPtr hRowset = SqlCeApi.GetSchemaRowset(m_db.Pipe.PipePtr, m_pRowset);
			SqlCeRowset r = new SqlCeRowset(m_db, hRowset);
			try
			{
				// A negative HResult from the schema rowset is treated as failure, and the error is
				// raised from the pipe.
				if (r.HResult >= 0)
				{
					// Creates a desktop data table
					DataTable dt = r.BuildDataTable("");

					// Loads structure into the desktop data table
					r.LoadDataTable(dt);

					return dt;
				}
				throw new SqlCeException(m_db.Pipe);
			}
			finally
			{
				// The schema rowset is only used to fill dt, so it is closed on every path.
				r.Close();
			}
		}

		/// <summary>
		/// Return a rowset object returning information about each column in this
		/// SqlCeRowset.
		/// </summary>
		public SqlCeRowset ColumnsRowset
		{
			get
			{
				// Opens the schema level rowset for this rowset
				IntPtr hRowset = SqlCeApi.GetSchemaRowset(m_db.Pipe.PipePtr, m_pRowset);
				// Each read opens a new schema rowset on the device, and the caller must close or
				// dispose it.
				SqlCeRowset rsSchema = new SqlCeRowset(m_db, hRowset);

				// Returns the schema rowset object.
				return rsSchema;
			}
		}

		/// <summary>
		/// Closes the rowset...
		/// </summary>
		public void Dispose()
		{

			// Clean up unmanaged resources, if bDisposing is true then dispose managed
			// resources also.
			Dispose(true);
			// No need to finalized this class since we done closed the rowset already.
			GC.SuppressFinalize(this);
		}
	}
}
