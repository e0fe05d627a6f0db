/*
 * Builds an in-memory DataTable that describes the columns of a table or an open rowset, one row
 * per column, with sixteen schema fields such as name, ordinal, size, key, nullability and
 * provider type. Both constructors fill the same column layout from BuildDataTable, so every row
 * index written must match that method's column order. The table constructor copies column
 * metadata that has already been parsed. The rowset constructor reads the rowset's columns rowset
 * and decodes type and flag bits, then overrides key and identity fields from the owning table's
 * schema where the base table is known.
 */
using System;
using System.Data;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeSchemaTable
	{
		/// <summary>
		/// Filled once by a constructor and handed out as is by the DataTable property; nothing
		/// rebuilds or clears it afterwards.
		/// </summary>
		DataTable m_dataTable = new DataTable();
		public SqlCeSchemaTable(SqlCeTable table)
		{
            // A table whose columns were never loaded has an empty collection, so its schema is
            // fetched from the device first; otherwise the cached columns are used.
            if(table.Columns.Count==0){
                table.LoadSchema();
            }
            // The columns are added after BeginLoadData, and each row below writes positions 0 to
            // 15 in the order BuildDataTable adds them.
            m_dataTable.BeginLoadData();
            BuildDataTable();
            foreach(SqlCeColumn c in table.Columns){
                DataRow row = m_dataTable.NewRow();
                row[0] = c.Name;
                row[1] = c.Ordinal;
                row[2] = c.Size;
                row[3] = c.Precision;
                row[4] = c.Scale;
                // IsUnique is always false here, and BaseColumnName and BaseTableName repeat the
                // column's own name and table.
                row[5] = false;
                row[6] = c.PrimaryKey;
                row[7] = c.Name;        // BaseColumnName
                row[8] = c.Table.Name;  // BaseTableName
                row[9] = c.Type.Type;
                row[10] = c.IsNullable;
                row[11] = c.Type.SqlDbType;
                row[12] = c.Identity;
                row[13] = c.IsRowVersion;
                row[14] = c.IsLong;
                row[15] = c.IsReadOnly;
                m_dataTable.Rows.Add(row);
            }
            m_dataTable.EndLoadData();
		}
		public SqlCeSchemaTable(SqlCeRowset rowset)
		{
            SqlCeRowset columnsRowset = rowset.ColumnsRowset;
            SqlCeDatabase db = rowset.Database;
            // The ordinal counter advances only for rows that are kept, so when the bookmark row
            // comes first, the first real column gets ordinal 0.
            int i = 0;
            m_dataTable.BeginLoadData();
            BuildDataTable();
            while(columnsRowset.GetNextRow()){
                if(columnsRowset.IsNull(4)==false) // Skipping bookmark
                {
                    DataRow row = m_dataTable.NewRow();
                    // A computed column has neither a base table nor a base column.
                    string strBase = columnsRowset.IsNull(13)?null:columnsRowset.GetString(13); // base_table
                    string strBaseName = columnsRowset.IsNull(12)?null:columnsRowset.GetString(12); // base_column
                    uint nFlags = columnsRowset.GetUInt32(11);
                    OleDbType eOleType = (OleDbType)columnsRowset.GetUInt16(6);
                    // Each flag is a single bit of the flags word read from position 11; a column
                    // is read-only when the Write bit is clear.
                    bool bLong = (nFlags&(uint)ColumnFlags.IsLong)!=0;
                    bool bFixedLength = (nFlags&(uint)ColumnFlags.IsFixedLength)!=0;
                    bool bNullable = (nFlags&(uint)ColumnFlags.IsNullable)!=0;
                    bool bRowVersion = (nFlags&(uint)ColumnFlags.IsRowVersion)!=0;
                    bool bIsPrimary = (nFlags&(uint)ColumnFlags.IsKey)!=0;
                    bool bIsReadOnly = ((nFlags&(uint)ColumnFlags.Write)==0);
                    // The column type is built from the OLE DB type code together with the
                    // fixed-length and long flags, and it supplies both the CLR DataType and the
                    // SqlDbType written below.
                    SqlCeColumnType type = new SqlCeColumnType(eOleType, bFixedLength, bLong);
                    row[0] = columnsRowset.GetString(4); // column_name
                    row[1] = i++;
                    // Size, precision and scale fall back to 0 when null, so columns without a
                    // size or numeric precision still get an int.
                    row[2] = columnsRowset.IsNull(8)?0:columnsRowset.GetInt32(8);  // column_size
                    row[3] = columnsRowset.IsNull(9)?0:columnsRowset.GetInt32(9);  // precision
                    row[4] = columnsRowset.IsNull(10)?0:columnsRowset.GetInt32(10);  // numeric_scale
                    row[5] = false;                 // IsUnique
                    row[6] = bIsPrimary;            // IsPrimary
                    row[7] = strBaseName;
                    row[8] = strBase;                 // base_table
                    row[9] = type.Type;                         // Data Type
                    row[10] = bNullable;            // allow_null
                    row[11] = type.SqlDbType;                      // ProviderType
                    // IsIdentity starts as false and is set from the base table's parsed schema in
                    // the pass after the rowset is read.
                    row[12] = false;                // IsIdentity
                    row[13] = bRowVersion;          // ISROWVERSION
                    row[14] = bLong;                // ISLONG
                    row[15] = bIsReadOnly;          // IsReadOnly
                    m_dataTable.Rows.Add(row);
                }
            }
            // The columns rowset is closed before the database schema is loaded, and that load
            // supplies the Tables collection searched below.
            columnsRowset.Close();
            db.LoadSchema();
            foreach(DataRow row in m_dataTable.Rows)
            {
                string strTableName = row[8] as string;
                string strColumnName = row[7] as string;
                // A computed column has no base table, or one that is not in the database; its
                // row keeps the values read from the flags.
                if(strTableName==null || !db.Tables.Contains(strTableName))
                    continue;
                SqlCeTable table = db.Tables[strTableName];
                // A base table found by name may not have its columns parsed yet, so they are
                // loaded on first use.
                if(table.Columns.Count==0)
                    table.LoadSchema();
                SqlCeColumn c = table.Columns[strColumnName];
                // Key and identity come from the table's parsed schema and override the values
                // read from the flags, for columns whose base table is known.
                row[6] = c.PrimaryKey;
                row[12] = c.Identity;
                row[15] = c.Identity;
            }
            m_dataTable.EndLoadData();
		}
        /// <summary>
        /// Returns the same instance on every call, so callers that share it see each other's
        /// changes.
        /// </summary>
        public DataTable DataTable
        {
            get{return m_dataTable;}
        }
        /// <summary>
        /// Only adds columns, and each constructor calls it exactly once, before any row is
        /// created.
        /// </summary>
        private void BuildDataTable()
		{
            m_dataTable.Columns.Add("ColumnName", typeof(string));
            m_dataTable.Columns.Add("ColumnOrdinal", typeof(int));
            m_dataTable.Columns.Add("ColumnSize", typeof(int));
            m_dataTable.Columns.Add("NumericPrecision", typeof(int));
            m_dataTable.Columns.Add("NumericScale", typeof(int));
            m_dataTable.Columns.Add("IsUnique", typeof(bool));
            m_dataTable.Columns.Add("IsKey", typeof(bool));
            m_dataTable.Columns.Add("BaseColumnName", typeof(string));
            m_dataTable.Columns.Add("BaseTableName", typeof(string));
            m_dataTable.Columns.Add("DataType", typeof(Type));
            m_dataTable.Columns.Add("AllowDBNull", typeof(bool));
            m_dataTable.Columns.Add("ProviderType", typeof(SqlDbType));
            m_dataTable.Columns.Add("IsAutoIncrement", typeof(bool));
            m_dataTable.Columns.Add("IsRowVersion", typeof(bool));
            m_dataTable.Columns.Add("IsLong", typeof(bool));
            m_dataTable.Columns.Add("IsReadOnly", typeof(bool));
        }

	}
}
