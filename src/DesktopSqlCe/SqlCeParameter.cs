using System;
using System.Collections; 
using System.Data;
using System.Data.SqlClient; 

namespace Dallerex.DesktopSqlCe
{
	#region class SqlCeParameter

	/// <summary>
	/// Represents a parameter to an SqlCeCommand.
	/// </summary>
	public class SqlCeParameter: IDbDataParameter
	{
		private String m_strName = "";

		private String m_strColumn = "";

		private Object m_objVal = null;

		private SqlCeColumnType m_type = new SqlCeColumnType();

		private DataRowVersion m_rowVersion = DataRowVersion.Default;

		private int m_nSize = 0;

		private byte m_nScale = 0;

		private byte m_nPrecision = 0;

		/// <summary>
		/// Constructs a new SqlCeParameter with default values.
		/// </summary>
		public SqlCeParameter()
		{
		}

		/// <summary>
		/// Constructs a new SqlCeParameter using specific values
		/// </summary>
		/// <param name="strName">The parameter name.</param>
		/// <param name="objValue">The parameter value.</param>
		public SqlCeParameter(string strName, object objValue)
		{
			m_strName = strName;
			m_objVal = objValue;
		}

		/// <summary>
		/// Constructs a new SqlCeParameter using specific values.
		/// </summary>
		/// <param name="strName">The parameter name.</param>
		/// <param name="dbType">The data type of this parameter.</param>
		/// <param name="strColumn">The column corresponding to this parameter.</param>
		public SqlCeParameter(string strName, DbType dbType, String strColumn)
		{
			m_strName = strName;
			m_strColumn = strColumn;
			m_type.DbType = dbType;
		}

		/// <summary>
		/// Constructs a new SqlCeParameter using specific values.
		/// </summary>
		/// <param name="strName">The parameter name.</param>
		/// <param name="sqlDbType">The SQL Server data type of this parameter.</param>
		/// <param name="nSize">The size of this parameter.</param>
		public SqlCeParameter(string strName, SqlDbType sqlDbType, int nSize)
		{
			m_strName = strName;
			m_nSize = nSize;
			m_type.SqlDbType = sqlDbType;		
		}

		/// <summary>
		/// Constructs a new SqlCeParameter using specific values.
		/// </summary>
		/// <param name="strName">The parameter name.</param>
		/// <param name="sqlDbType">The SQL Server data type of this parameter.</param>
		/// <param name="nSize">The size of this parameter.</param>
		/// <param name="strColumn">The column corresponding to this parameter.</param>
		public SqlCeParameter(string strName, SqlDbType sqlDbType, int nSize, String strColumn)
		{
			m_strName = strName;
			m_strColumn = strColumn;
			m_nSize = nSize;
			m_type.SqlDbType = sqlDbType;		
		}

		internal byte[] GetBytes()
		{
			// The value is converted using the OLE DB type that m_type derives from the DbType or
			// SqlDbType that was set.
			return SqlCeConvert.GetBytes(m_objVal, m_type.OleDbType);
		}

		/// <summary>
		/// The SQL Server data type of the parameter.
		/// </summary>
		public System.Data.SqlDbType SqlDbType
		{
			get { return m_type.SqlDbType; }
			set { m_type.SqlDbType = value; }
		}

		/// <summary>
		/// The maximum number of digits used to represent the Value property.
		/// </summary>
		public byte Precision
		{
			get { return m_nPrecision; }
			set { m_nPrecision = value; }
		}

		/// <summary>
		/// The number of decimal places to which Value is resolved.
		/// </summary>
		public byte Scale
		{
			get { return m_nScale; }
			set { m_nScale = value; }
		}

		/// <summary>
		/// The size of the param.
		/// </summary>
		public int Size
		{
			get { return m_nSize; }
			set { m_nSize = value; }
		}

		/// <summary>
		/// The direction of the parameter, whether input or output.
		/// </summary>
		public System.Data.ParameterDirection Direction
		{
			// Only input parameters are supported. Reading the direction always gives Input, and
			// setting anything else throws.
			get { return ParameterDirection.Input; }
			set
			{
				if (value != ParameterDirection.Input) 
				{
					throw new System.InvalidOperationException("Invalid ParameterDirection value.");
				}
			}
		}

		/// <summary>
		/// The database type of the parameter.
		/// </summary>
		public System.Data.DbType DbType
		{
			get { return m_type.DbType; }
			set { m_type.DbType = value; }
		}

		/// <summary>
		/// The value of the parameter.
		/// </summary>
		public object Value
		{
			get { return m_objVal; }
			set { m_objVal = value; }
		}

		/// <summary>
		/// A bool indicating if the parameter can contain null values.
		/// </summary>
		public bool IsNullable
		{
			// This always reports false, whatever the value holds.
			get { return false; }
		}

		/// <summary>
		/// Which version of the parameter to use for fetching the value, either current or original.
		/// </summary>
		public DataRowVersion SourceVersion
		{
			get { return m_rowVersion; }
			set { m_rowVersion = value; }
		}

		/// <summary>
		/// The name of the parameter.
		/// </summary>
		public String ParameterName
		{
			get { return m_strName; }
			set { m_strName = value; }
		}

		/// <summary>
		/// The column used for fetching the value of the parameter.
		/// </summary>
		public String SourceColumn
		{
			get { return m_strColumn; }
			set { m_strColumn = value; }
		}
	}

	#endregion // class SqlCeParameter

	#region class SqlCeParameterCollection

	/// <summary>
	/// Collection of SqlCeParameter objects
	/// </summary>
	public class SqlCeParameterCollection: IDataParameterCollection
	{
		#region Public Methods

		/// <summary>
		/// Constructs a new SqlCeParameterCollection.
		/// </summary>
		public SqlCeParameterCollection()
		{

		}

		/// <summary>
		/// Adds a SqlCeParameter to the collection.
		/// </summary>
		/// <param name="param">The SqlCeParameter to add to the collection.</param>
		/// <returns>The zero-based index of the source parameter object in the collection.</returns>
		public int Add(SqlCeParameter param)
		{
			return m_arrPar.Add(param);
		}

		/// <summary>
		/// Adds a SqlCeParameter to the collection.
		/// </summary>
		/// <param name="strParameterName">The parameter name.</param>
		/// <param name="sqlDbType">The SQL Server data type of the parameter.</param>
		/// <param name="nSize">The size of the parameter.</param>
		/// <returns>The zero-based index of the source parameter object in the collection.</returns>
		public int Add(string strParameterName, SqlDbType sqlDbType, int nSize)
		{
			SqlCeParameter par = new SqlCeParameter(strParameterName, sqlDbType, nSize);
			return this.Add(par);
		}

		/// <summary>
		/// Adds a SqlCeParameter to the collection.
		/// </summary>
		/// <param name="strParameterName">The parameter name.</param>
		/// <param name="sqlDbType">The SQL Server data type of the parameter.</param>
		/// <param name="nSize">The size of the parameter.</param>
		/// <param name="strColumn">The column to take the value from.</param>
		/// <returns>The zero-based index of the source parameter object in the collection.</returns>
		public int Add(string strParameterName, SqlDbType sqlDbType, int nSize, string strColumn)
		{
			SqlCeParameter par = new SqlCeParameter(strParameterName, sqlDbType, nSize, strColumn);
			return this.Add(par);
		}

		/// <summary>
		/// Gets or sets the SqlCeParameter identified by name.
		/// </summary>
		public SqlCeParameter this[string strParameterName]
		{
			get
			{
				int iSqlParIndex = this.IndexOf(strParameterName);
				if (iSqlParIndex == -1) 
				{
					// Reading by name throws on a miss, while Contains and IndexOf report a miss
					// as false or -1.
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				}
				return m_arrPar[iSqlParIndex] as SqlCeParameter;
			}
			set
			{
				int iSqlParIndex = this.IndexOf(strParameterName);
				if (iSqlParIndex == -1) 
				{
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				}
				m_arrPar[iSqlParIndex] = value;
			}
		}

		/// <summary>
		/// Removes the SqlCeParameter with a specified name from the collection.
		/// </summary>
		/// <param name="strParameterName">The name of the parameter to remove.</param>
		public void RemoveAt(string strParameterName)
		{
			// An unknown name is ignored silently, not thrown.
			int iSqlParIndex = this.IndexOf(strParameterName);
			if (iSqlParIndex != -1) 
			{
				m_arrPar.RemoveAt(iSqlParIndex);
			}
		}

		/// <summary>
		/// Checks if the collection contains a param with a specific name.
		/// </summary>		
		/// <param name="strParameterName">The name of the parameter to check.</param>
		/// <returns>Boolean, value indicating whether a SqlCeParameter exists in the collection with the specified name.</returns>
		public bool Contains(string strParameterName)
		{
			return (this.IndexOf(strParameterName) != -1);
		}

		/// <summary>
		/// Gets the location of the SqlCeParameter in the collection with a specific name.
		/// </summary>
		/// <param name="strParameterName">The name of the parameter to retrieve the index of.</param>
		/// <returns>Zero-based integer elative position of the SqlCeParameter with the given name in 
		/// the collection or -1 if the value does not exist in the collection.</returns>
		public int IndexOf(string strParameterName)
		{
			for (int i = 0; i < m_arrPar.Count; i++) 
			{
				SqlCeParameter par = m_arrPar[i] as SqlCeParameter;
				// Matching is exact and case-sensitive, unlike the schema collections, and the
				// first match wins. An entry that is not a SqlCeParameter would become null here
				// and throw.
				if (par.ParameterName == strParameterName) 
				{
					return i;
				}
			}
			return -1;
		}

		#endregion

		#region Interfaces

		/// <summary>
		/// The untyped indexer accepts any object, so a non-parameter stored here makes the IndexOf
		/// lookups throw later.
		/// </summary>
		object IDataParameterCollection.this[string strParameterName]
		{
			get
			{
				int iSqlParIndex = this.IndexOf(strParameterName);
				if (iSqlParIndex == -1) 
				{
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				}
				return m_arrPar[iSqlParIndex];
			}
			set
			{
				int iSqlParIndex = this.IndexOf(strParameterName);
				if (iSqlParIndex == -1) 
				{
					throw new ArgumentOutOfRangeException("strParameterName", strParameterName, "Parameter name not found.");
				}
				m_arrPar[iSqlParIndex] = value;
			}
		}

		/// <summary>
		/// Gets a bool value indicating if the ParameterCollection is read-only.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return m_arrPar[index];
			}
			set
			{
				m_arrPar[index] = value;
			}
		}

		void System.Collections.IList.RemoveAt(int iIndex)
		{
			m_arrPar.RemoveAt(iIndex);
		}

		/// <summary>
		/// Inserts a parameter into the collection at a specific index.
		/// </summary>
		/// <param name="index">The index to have this param occupy.</param>
		/// <param name="value">The value to insert at this index.</param>
		public void Insert(int index, object value)
		{
			m_arrPar.Insert(index, value);
		}

		/// <summary>
		/// Removes a value from the collection.
		/// </summary>
		/// <param name="value">The value to remove.</param>
		public void Remove(object value)
		{
			m_arrPar.Remove(value);
		}

		/// <summary>
		/// Checks if a value is contained within the collection.
		/// </summary>
		/// <param name="value">The value to check for.</param>
		/// <returns>True if the value is within the collection and false if it is not.</returns>
		bool System.Collections.IList.Contains(object value)
		{
			return m_arrPar.Contains(value);
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			m_arrPar.Clear();
		}

		/// <summary>
		/// Gets the zero-based location of the specified Object in the collection.
		/// </summary>
		/// <param name="value">The Object to check for.</param>
		/// <returns>The zero-based location of the specified Object in the collection. Returns -1 when the Object is not found.</returns>
		int System.Collections.IList.IndexOf(object value)
		{
			return m_arrPar.IndexOf(value);
		}

		/// <summary>
		/// Adds an Object to the SqlCeParameterCollection.
		/// </summary>
		/// <param name="value">The Object to add to the collection</param>
		/// <returns>The zero-based index of the source parameter object in the collection.</returns>
		int System.Collections.IList.Add(object value)
		{
			// Any object can be added this way. Only SqlCeParameter entries work with the lookups
			// by name.
			return m_arrPar.Add(value);
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsSynchronized
		{
			get { return m_arrPar.IsSynchronized; }
		}

		public int Count
		{
			get { return m_arrPar.Count; }
		}

		public void CopyTo(Array array, int index)
		{
			m_arrPar.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get { return m_arrPar.SyncRoot; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_arrPar.GetEnumerator();
		}

		#endregion

		private ArrayList m_arrPar = new ArrayList();
	}

	#endregion // class SqlCeParameterCollection
}
