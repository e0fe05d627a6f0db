using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Windows.Forms;

namespace Dallerex.DesktopSqlCe
{
	//=================================================================================
	#region class SqlCeForeignKey

	/// <summary>
	/// Represents a SQL Server CE foreign key.
	/// </summary>
	public class SqlCeForeignKey
	{
		private SqlCeTable m_tableFk = null; // table plain - foreign keys
		private SqlCeTable m_tablePk = null; // table reference - primary keys

		private SqlCeColumnCollection m_arrFkColumns = new SqlCeColumnCollection(); // foreign key table columns
		private SqlCeColumnCollection m_arrPkColumns = new SqlCeColumnCollection(); // primary key table columns
			
		/// <summary>
		/// The name of the foreign key.
		/// </summary>
		private String m_strName = null; 

		/// <summary>
		/// Foreign key update action taken.
		/// </summary>
		private String m_strUpdate = null; 

		/// <summary>
		/// Foreign key delete action taken.
		/// </summary>
		private String m_strDelete = null; 

		/// <summary>
		/// Creates a SQL Server CE foreign key.
		/// </summary>
		/// <param name="table">The table that owns the foreign key.</param>
		/// <param name="data">Foreign key information.</param>
		/// <param name="iIndex">The offset into the foreign key information.</param>
		public SqlCeForeignKey(SqlCeTable table, byte[] data, int iIndex)
		{
			// Fields are read in a fixed order: name, referenced table, an unused field, update
			// action, then delete action. Each one sits 258 bytes after the one before.
			String strReferenceTable;
			int iPos = iIndex;
			SqlCeDatabase db = table.Database;

			m_tableFk = table;

			m_strName = SqlCeConvert.GetString(data, iPos, 128);
			// Each name field holds 128 characters plus one more, two bytes apiece, so it takes
			// 258 bytes. The cursor always moves by 2 * 129 whatever the string's length.
			iPos += 2 * 129;

				strReferenceTable = SqlCeConvert.GetString(data, iPos, 128);
				iPos += 2 * 129;

				// This third field is read and thrown away, but iPos must still step past it so
				// the update and delete actions are read from the right offsets.
				SqlCeConvert.GetString(data, iPos, 128);
				iPos += 2 * 129;

				m_strUpdate = SqlCeConvert.GetString(data, iPos, 128);
				iPos += 2 * 129;

				m_strDelete = SqlCeConvert.GetString(data, iPos, 128);
				iPos += 2 * 129;

				// If the referenced table is not in the database, m_tablePk stays null, and
				// CreateCommand then fails when it reads m_tablePk.Name.
				if (db.Tables.Contains(strReferenceTable))
				{
					this.m_tablePk = db.Tables[strReferenceTable];
				}
		}

		/// <summary>
		/// The name of the foreign key.
		/// </summary>
		public String Name
		{
			get { return m_strName; }
		}

		/// <summary>
		/// Gets the table that owns the foreign key.
		/// </summary>
		public SqlCeTable Table
		{
			get { return m_tableFk; }
		}

		/// <summary>
		/// Gets the table reference of the foreign key.
		/// </summary>
		public SqlCeTable RefTable
		{
			get { return m_tablePk; }
		}

		/// <summary>
		/// Gets the action to take upon delete.
		/// </summary>
		public String OnDelete
		{
			get { return m_strDelete; }
		}

		/// <summary>
		/// Gets the action to take upon update.
		/// </summary>
		public String OnUpdate
		{
			get { return m_strUpdate; }
		}

		/// <summary>
		/// Gets the collection of foreign key columns written on the "table_name" table.
		/// </summary>
		public SqlCeColumnCollection FKColumns
		{
			get { return m_arrFkColumns; }
		}

		/// <summary>
		/// Gets the collection of primary key columns written on the "reference_table.table_name" table.
		/// </summary>
		public SqlCeColumnCollection PKColumns
		{
			get { return m_arrPkColumns; }
		}

		/// <summary>
		/// Renders a description of this foreign key.
		/// </summary>
		/// <returns>Returns a descriotion of this foreign key.</returns>
		public override String ToString()
		{
			return m_strName;
		}

		/// <summary>
		/// Gets the SQL Server CE command statement for dropping this foreign key.
		/// </summary>
		public String DropCommand
		{
			get
			{
				StringBuilder sb = new StringBuilder(1024);

				// Both names are wrapped in double quotes, which lets names with spaces or
				// reserved words pass through.
				sb.Append("ALTER TABLE \"");
				sb.Append(this.m_tableFk.Name);
				sb.Append("\" DROP CONSTRAINT \"");
				sb.Append(m_strName);
				sb.Append("\"");

				return sb.ToString();
			}
		}

		/// <summary>
		/// Gets the SQL Server CE command statement for creating this foreign key.
		/// </summary>
		public String CreateCommand
		{
			get
			{
				StringBuilder sb = new StringBuilder(4096);
				int iColumn;

				sb.Append("ALTER TABLE \"");
				sb.Append(m_tableFk.Name);
				sb.Append("\" ADD CONSTRAINT \"");
				sb.Append(m_strName);
				sb.Append("\" FOREIGN KEY (");
				// The columns are written in collection order. The FK and PK lists must be filled
				// in matching order so that each column pairs with its reference.
				for (iColumn = 0; iColumn < this.m_arrFkColumns.Count; iColumn++)
				{
					SqlCeColumn column = m_arrFkColumns[iColumn];
					if (iColumn > 0) 
					{
						sb.Append(", ");
					}
					sb.Append("\"");
					sb.Append(column.Name);
					sb.Append("\"");
				}
				sb.Append(") REFERENCES \"");
				sb.Append(m_tablePk.Name);
				sb.Append("\" (");
				for (iColumn = 0; iColumn < this.m_arrPkColumns.Count; iColumn++)
				{
					SqlCeColumn column = m_arrPkColumns[iColumn];
					if (iColumn > 0) 
					{
						sb.Append(", ");
					}
					sb.Append("\"");
					sb.Append(column.Name);
					sb.Append("\"");
				}
				// The update and delete actions go into the SQL text just as they were read, so
				// they must hold valid action keywords.
				sb.Append(") ON UPDATE ");
				sb.Append(m_strUpdate);
				sb.Append(" ON DELETE ");
				sb.Append(m_strDelete);

				return sb.ToString();
			}
		}
	}

	#endregion // class SqlCeForeignKey
	
	#region class SqlCeForeignKeyCollection

	/// <summary>
	/// A strongly typed collection of SqlCeForeignKey objects
	/// </summary>
	/// <see cref="SqlCeForeignKey"/>
	public class SqlCeForeignKeyCollection : ICollection
	{
		/// <summary>
		/// Key: the foreign key name, Value: the foreign key index
		/// </summary>
		private Hashtable m_mapIndex = new Hashtable();

		/// <summary>
		/// Array of SqlCeForeignKey
		/// </summary>
		private ArrayList m_arrForKey =  new ArrayList();

		/// <summary>
		/// Constructs a new zero-element SqlCeForeignKey collection.
		/// </summary>
		public SqlCeForeignKeyCollection()
		{
			
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			m_mapIndex.Clear();
			m_arrForKey.Clear();
		}

		/// <summary>
		/// Determines whether a foreign key belongs to the collection.
		/// </summary>
		/// <param name="strForKeyName">The foreign key name to locate.</param>
		/// <returns>true if the foreign key contains the specified element, otherwise false.</returns>
		public Boolean Contains(String strForKeyName)
		{
			// Names are stored lowercased, so lookups ignore case.
			return m_mapIndex.Contains(strForKeyName.ToLower());
		}

		/// <summary>
		/// Adds an existing SqlCeForeignKey to the collection.
		/// </summary>
		/// <param name="forKey">The SqlCeForeignKey to add to the collection.</param>
		public void Add(SqlCeForeignKey forKey)
		{
			// A second key whose name matches ignoring case overwrites the map entry but is still
			// appended to the list. After that, a lookup by name finds only the later one.
			m_mapIndex[forKey.Name.ToLower()] = m_arrForKey.Count;
			m_arrForKey.Add(forKey);
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeForeignKey this[Int32 iIndex]
		{
			get
			{
				return (SqlCeForeignKey) m_arrForKey[iIndex];
			}
			set
			{
				m_arrForKey[iIndex] = value;
			}
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeForeignKey this[String strForKeyName]
		{
			get
			{
				// An unknown name gives a null from the Hashtable, and unboxing it to int throws
				// NullReferenceException.
				int iIndex = (int) m_mapIndex[strForKeyName.ToLower()];

				return (SqlCeForeignKey) m_arrForKey[iIndex];
			}
			set
			{
				// Setting by name replaces the list entry but leaves the map keyed by the old
				// name, even if the new key's name differs.
				int iIndex = (int) m_mapIndex[strForKeyName.ToLower()];

				m_arrForKey[iIndex] = value;
			}
		}

		/// <summary>
		/// Gets whether the SqlCeForeignKeyCollection is synchronized.
		/// </summary>
		public Boolean IsSynchronized
		{
			get { return m_arrForKey.IsSynchronized; }
		}

		/// <summary>
		/// Gets the number of ForeignKeys actually contained in the SqlCeForeignKey collection.
		/// </summary>
		public Int32 Count
		{
			get { return m_arrForKey.Count; }
		}

		/// <summary>
		/// Copies all the elements of the 1-dimensional Array into this SqlCeForeignKeyCollection.
		/// </summary>
		/// <param name="array">The Array that is the destination of the elements.</param>
		/// <param name="index">The index in the target array at which storing begins.</param>
		public void CopyTo(Array array, Int32 index)
		{
			m_arrForKey.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the current foreign key collection instance.
		/// </summary>
		public object SyncRoot
		{
			get { return m_arrForKey.SyncRoot; }
		}

		/// <summary>
		/// Returns an IEnumerator that can iterate through the foreign key collection.
		/// </summary>
		/// <returns>An IEnumerator for this SqlCeForeignKeyCollection.</returns>
		public IEnumerator GetEnumerator()
		{
			return m_arrForKey.GetEnumerator();
		}
	}

	#endregion // SqlCeForeignKeyCollection
	
	#region class SqlCeIndex

	/// <summary>
	/// Represents a SQL Server CE index.
	/// </summary>
	public class SqlCeIndex
	{
		private SqlCeTable m_table;

		/// <summary>
		/// List of columns in the index.
		/// </summary>
		private SqlCeIndexColumnCollection m_arrColumns = new SqlCeIndexColumnCollection();

		/// <summary>
		/// Creates the index.
		/// </summary>
		/// <param name="table">The table that owns the index.</param>
		/// <param name="data">Index information.</param>
		/// <param name="iIndex">The offset into the index information.</param>
		public SqlCeIndex(SqlCeTable table, byte[] data, int iIndex)
		{
			int iPos = iIndex;
			char[] to_trim = {'\0'};

			m_table = table;

			// der Indexname ist auf 64 Zeichen vorgeschriebenenartig begrenzt
			String strStringColumn = System.Text.Encoding.Unicode.GetString(data, iPos, 128);
			// Only 128 bytes (64 characters) are decoded. The index name and the column name fields
			// take 258 bytes each (2 * 129), so the cursor jumps past both to the unique flag.
			iPos += 2 * 258;
			// Null padding is trimmed from both ends, so a name of 3 characters turns into a
			// 3-character string, not 64.
			m_strName = strStringColumn.TrimEnd(to_trim).TrimStart(to_trim);

			m_bUnique = BitConverter.ToInt32(data, iPos) != 0;
			iPos += 4;

			m_bPrimary = BitConverter.ToInt32(data, iPos) != 0;
			// The extra 4 bytes skip a field after the primary flag that is not read here.
			iPos += 4 + 4;
		}

		/// <summary>
		/// Gets the SQL Server CE command statement for creating this index.
		/// </summary>
		public String CreateCommand
		{
			get
			{
				StringBuilder sb = new StringBuilder(1024);

				// A primary index is written as a table constraint, while any other index uses
				// CREATE INDEX. The unique flag is ignored for primary keys.
				if (m_bPrimary)
				{
					sb.Append("ALTER TABLE \"");
					sb.Append(m_table.Name);
					sb.Append("\" ADD CONSTRAINT \"");
					sb.Append(m_strName);
					sb.Append("\" PRIMARY KEY (");
					int iColumn;
					for (iColumn = 0; iColumn < m_arrColumns.Count; iColumn++)
					{
						SqlCeIndexColumn column = m_arrColumns[iColumn];
						if (iColumn > 0)
						{
							sb.Append(", ");
						}
						sb.Append("\"");
						sb.Append(column.Name);
						sb.Append("\"");
					}
					sb.Append(")");
				}
				else
				{
					sb.Append("CREATE ");
					if (m_bUnique)
					{
						sb.Append("UNIQUE ");
					}
					sb.Append("INDEX \"");
					sb.Append(m_strName);
					sb.Append("\" ON \"");
					sb.Append(m_table.Name);
					sb.Append("\" (");

					int iColumn;
					for (iColumn = 0; iColumn < m_arrColumns.Count; iColumn++)
					{
						SqlCeIndexColumn column = m_arrColumns[iColumn];
						if (iColumn > 0) 
						{
							sb.Append(", ");
						}
						sb.Append("\"");
						sb.Append(column.Name);
						sb.Append("\" ");
						// Any collation other than ASC is written as DESC.
						if (column.Collation == Collation.ASC) 
						{
							sb.Append("ASC");
						}
						else
						{
							sb.Append("DESC");
						}
					}
					sb.Append(")");
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Gets the SQL Server CE command statement for dropping this index.
		/// </summary>
		public String DropCommand
		{
			get
			{
				StringBuilder sb = new StringBuilder(1024);

				if (m_bPrimary)
				{
					sb.Append("ALTER TABLE \"");
					sb.Append(m_table.Name);
					sb.Append("\" DROP CONSTRAINT \"");
					sb.Append(m_strName);
				}
				else
				{
					// The index is qualified by its table name, as table.index.
					sb.Append("DROP INDEX \"");
					sb.Append(m_table.Name);
					sb.Append("\".\"");
					sb.Append(m_strName);
				}
				// This single closing quote ends the last name in both branches.
				sb.Append("\"");

				return sb.ToString();
			}
		}

		/// <summary>
		/// The name of the index.
		/// </summary>
		public String Name
		{
			get
			{
				return m_strName;
			}
			set
			{
				SqlCeDatabase db = m_table.Database;

				// The engine renames the index first. The stored name changes only after that
				// succeeds, so a failure leaves the old name in place.
				if (!SqlCeApi.IndexRename(db.Pipe.PipePtr, m_table.Name, m_strName, value))
				{
					throw new SqlCeException(db.Pipe);
				}

				m_strName = value;
			}
		}

		/// <summary>
		/// Gets the table that owns the index.
		/// </summary>
		public SqlCeTable Table
		{
			get { return m_table; }
		}

		/// <summary>
		/// Gets whether the index is or should be a primary index for the table.
		/// </summary>
		public Boolean Primary
		{
			get { return m_bPrimary; }
		}

		/// <summary>
		/// Gets whether the index is or should be a unique index for the table.
		/// </summary>
		public Boolean Unique
		{
			get { return m_bUnique; }
		}

		/// <summary>
		/// Gets the collection of columns in the index.
		/// </summary>
		public SqlCeIndexColumnCollection Columns
		{
			get { return m_arrColumns; }
		}

		/// <summary>
		/// The index name.
		/// </summary>
		private String m_strName;

		/// <summary>
		/// Unique index?
		/// </summary>
		private Boolean m_bUnique;

		/// <summary>
		/// Primary index?
		/// </summary>
		private Boolean m_bPrimary;

		/// <summary>
		/// Renders a description of this index.
		/// </summary>
		/// <returns>Returns a descriotion of this index.</returns>
		public override String ToString()
		{
			return m_strName;
		}
	}

	#endregion // class SqlCeIndex

	#region class SqlCeIndexCollection

	/// <summary>
	/// A strongly typed collection of SqlCeIndex objects
	/// </summary>
	/// <see cref="SqlCeIndex"/>
	public class SqlCeIndexCollection : ICollection
	{
		private Hashtable m_mapIndex;
		private ArrayList m_arrIndex;

		/// <summary>
		/// Constructs a new zero-element SqlCeIndex collection.
		/// </summary>
		public SqlCeIndexCollection()
		{
			m_mapIndex = new Hashtable(127);
			m_arrIndex = new ArrayList(256);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			m_mapIndex.Clear();
			m_arrIndex.Clear();
		}

		/// <summary>
		/// Adds an existing SqlCeIndex to the collection.
		/// </summary>
		/// <param name="index">The SqlCeIndex to add to the collection.</param>
		public void Add(SqlCeIndex index)
		{
			// The position is taken from Count before the append, so it matches the index the new
			// item will get.
			m_mapIndex[index.Name.ToLower()] = Count;
			m_arrIndex.Add(index);
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeIndex this[Int32 iIndex]
		{
			get
			{
				return (SqlCeIndex) m_arrIndex[iIndex];
			}
			set
			{
				m_arrIndex[iIndex] = value;
			}
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeIndex this[String strIndexName]
		{
			get
			{
				int iIndex = (int) m_mapIndex[strIndexName.ToLower()];

				return (SqlCeIndex) m_arrIndex[iIndex];
			}
			set
			{
				int iIndex = (int) m_mapIndex[strIndexName.ToLower()];

				m_arrIndex[iIndex] = value;
			}
		}

		/// <summary>
		/// Determines whether an index belongs to the collection.
		/// </summary>
		/// <param name="strIndexName">The index name to locate</param>
		/// <returns>true if the collection contains the specified index, otherwise false.</returns>
		public Boolean Contains(String strIndexName)
		{
			return m_mapIndex.Contains(strIndexName.ToLower());
		}

		/// <summary>
		/// Gets whether the SqlCeIndexCollection is synchronized.
		/// </summary>
		public Boolean IsSynchronized
		{
			get { return m_arrIndex.IsSynchronized; }
		}

		/// <summary>
		/// Gets the number of indexes actually contained in the SqlCeIndex collection.
		/// </summary>
		public Int32 Count
		{
			get { return m_arrIndex.Count; }
		}

		/// <summary>
		/// Copies all the elements of the 1-dimensional Array into this SqlCeIndexCollection.
		/// </summary>
		/// <param name="array">The Array that is the destination of the elements.</param>
		/// <param name="index">The index in the target array at which storing begins.</param>
		public void CopyTo(Array array, Int32 index)
		{
			m_arrIndex.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the current index collection instance.
		/// </summary>
		public Object SyncRoot
		{
			get { return m_arrIndex.SyncRoot; }
		}

		/// <summary>
		/// Returns an IEnumerator that can iterate through the index collection.
		/// </summary>
		/// <returns>An IEnumerator for this SqlCeIndexCollection.</returns>
		public IEnumerator GetEnumerator()
		{
			return m_arrIndex.GetEnumerator();
		}
	}

	#endregion // SqlCeIndexCollection

	#region class SqlCeIndexColumn

	/// <summary>
	/// Represents a SQL Server CE column that is part of an index.
	/// </summary>
	public class SqlCeIndexColumn
	{
		/// <summary>
		/// The index that the indexed column belongs to.
		/// </summary>
		private SqlCeIndex m_index;

		/// <summary>
		/// The column that makes up this index.
		/// </summary>
		private SqlCeColumn m_column;

		/// <summary>
		/// The position of this column in the column index.
		/// </summary>
		private Int32 m_nOrdinal;

		/// <summary>
		/// The sort order on the indexed column.
		/// </summary>
		private Collation m_nCollation;

		/// <summary>
		/// Constructs a new index column object.
		/// </summary>
		/// <param name="index">The index that contains this indexed column.</param>
		/// <param name="strColumnName">The name of the column that makes up this index.</param>
		public SqlCeIndexColumn(SqlCeIndex index, String strColumnName) : this(index, strColumnName, Collation.ASC)
		{
		}

		/// <summary>
		/// Constructs a new index column object.
		/// </summary>
		/// <param name="index">The index that contains this indexed column.</param>
		/// <param name="strColumnName">The name of the column that makes up this index.</param>
		/// <param name="collation">The sort order of this index.</param>
		public SqlCeIndexColumn(SqlCeIndex index, String strColumnName, Collation collation)
		{
			m_index = index;
			m_nCollation = collation;

			SqlCeTable table = index.Table;
			if (table.Columns.Contains(strColumnName))
			{
				this.m_column = table.Columns[strColumnName];
			}
			else
			{
				throw new ArgumentOutOfRangeException("strColumnName", strColumnName, "Invalid column name.");
			}
		}

		/// <summary>
		/// Constructs a new index column object.
		/// </summary>
		/// <param name="index">The index that contains this indexed column.</param>
		/// <param name="data">The value array to be loaded into this index.</param>
		/// <param name="iIndex">The offset into the data array.</param>
		public SqlCeIndexColumn(SqlCeIndex index, byte[] data, int iIndex)
		{
			char[] to_trim = {'\0'};
			m_index = index;

			// der Spaltentname ist auf 64 Zeichen vorgeschriebenenartig begrenzt
			String strStringColumn = System.Text.Encoding.Unicode.GetString(data, iIndex + 2*(64+65), 128);
			String strColumnName = strStringColumn.TrimEnd(to_trim).TrimStart(to_trim);

			// The offsets 4*(64+65) + 8 = 524 for the ordinal and 524 + 12 = 536 for the collation
			// are counted from iIndex.
			m_nOrdinal = BitConverter.ToInt32(data, iIndex + 4*(64+65)+8);

			// The collation is stored as a 16-bit value and cast straight to the enum, with no
			// check on its range.
			m_nCollation = (Collation) BitConverter.ToInt16(data, iIndex + 4*(64+65)+12);

			SqlCeTable table = index.Table;

			// The column has to exist in the owning table already, so the table's columns must be
			// loaded before its indexes.
			if (table.Columns.Contains(strColumnName))
			{
				m_column = table.Columns[strColumnName];
			}
			else
			{
				throw new InvalidOperationException("Invalid column name: " + strColumnName);
			}
		}

		/// <summary>
		/// Gets the column of this index.
		/// </summary>
		public String Name
		{
			get { return m_column.Name; }
		}

		/// <summary>
		/// Gets the sort order of this index.
		/// </summary>
		public Collation Collation
		{
			get { return m_nCollation; }
		}
	}

	#endregion // class SqlCeIndexColumn

	#region class SqlCeIndexColumnCollection

	/// <summary>
	/// A strongly typed collection of SqlCeIndexColumn objects
	/// </summary>
	public class SqlCeIndexColumnCollection : ICollection
	{
		private Hashtable m_mapIndex; // Key: the column name, value: the column index
		private ArrayList m_arrColumn;

		/// <summary>
		/// Constructs a new empty column index collection.
		/// </summary>
		public SqlCeIndexColumnCollection()
		{
			m_mapIndex = new Hashtable();
			m_arrColumn = new ArrayList();
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			m_mapIndex.Clear();
			m_arrColumn.Clear();
		}

		/// <summary>
		/// Adds an existing index column to the collection.
		/// </summary>
		/// <param name="colIdx">The column index column to add to the collection.</param>
		public void Add(SqlCeIndexColumn colIdx)
		{
			String strName = colIdx.Name.ToLower();
			int iIndex = m_arrColumn.Count;

			// Hashtable.Add throws on a duplicate name, so the same column cannot be added twice
			// to one index.
			m_mapIndex.Add(strName, iIndex);
			m_arrColumn.Add(colIdx);
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeIndexColumn this[Int32 iIndex]
		{
			get
			{
				return (SqlCeIndexColumn) m_arrColumn[iIndex];
			}
			set
			{
				String strName = value.Name.ToLower();
				// The old name's map entry is not removed, so it still points at this slot after
				// the value is replaced.
				m_mapIndex[strName] = iIndex;
				m_arrColumn[iIndex] = value;
			}
		}

		/// <summary>
		/// Indexer property, allow this collection to act like an array.
		/// </summary>
		public SqlCeIndexColumn this[String strColName]
		{
			get
			{
				String strName = strColName.ToLower();
				int iIndex = (int) m_mapIndex[strName];
				return (SqlCeIndexColumn) m_arrColumn[iIndex];
			}
			set
			{
				String strName = strColName.ToLower();
				int iIndex = (int) m_mapIndex[strName];
				m_arrColumn[iIndex] = value;
			}
		}

		/// <summary>
		/// Checks if a column is currently in the index.
		/// </summary>
		/// <param name="strColumnName">The name of the column to check.</param>
		/// <returns>True if the column is in the collection.</returns>
		public Boolean Contains(String strColumnName)
		{
			return m_mapIndex.Contains(strColumnName.ToLower());
		}

		/// <summary>
		/// Gets whether the index column collection is synchronized.
		/// </summary>
		public Boolean IsSynchronized
		{
			get { return m_arrColumn.IsSynchronized; }
		}

		/// <summary>
		/// Gets the number of columns in the index.
		/// </summary>
		public Int32 Count
		{
			get { return m_arrColumn.Count; }
		}

		/// <summary>
		/// Copies all the elements of the 1-dimensional Array into this SqlCeIndexColumnCollection.
		/// </summary>
		/// <param name="array">The Array that is the destination of the elements.</param>
		/// <param name="index">The index in the target array at which storing begins.</param>
		public void CopyTo(Array array, Int32 index)
		{
			m_arrColumn.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the current index column collection instance.
		/// </summary>
		public Object SyncRoot
		{
			get { return m_arrColumn.SyncRoot; }
		}

		/// <summary>
		/// Returns an IEnumerator that can iterate through the collection.
		/// </summary>
		/// <returns>An IEnumerator for this SqlCeIndexColumnCollection.</returns>
		public IEnumerator GetEnumerator()
		{
			return m_arrColumn.GetEnumerator();
		}
	}

	#endregion // class SqlCeIndexColumnCollection
}
