/*
 * Moves rows between a device table and ADO.NET DataTables. Fill opens a rowset, maps each rowset
 * column to a DataTable column by name, using "*" for the bookmark in column 0, and loads every
 * row. Update opens a rowset on each call and applies one added, changed or deleted DataRow,
 * finding existing rows by the bookmark kept in the row's first column. FillSchema builds a
 * matching empty DataTable. Copying from rowset to DataRow is positional, so it relies on the
 * DataTable having the rowset's column order, which FillSchema and a Fill into a table without
 * columns give.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime;

namespace Dallerex.DesktopSqlCe
{
    public class SqlCeTableAdapter
    {
        protected SqlCeDatabase m_db;
        protected SqlCeTable m_table;

        /// <summary>
        /// Raised once for each loaded row with the running count and the rowset's row count, and
        /// once more with (0, 0) when Fill finishes, always on the thread that called Fill.
        /// </summary>
        public event SqlCeRowLoadedEventHandler RowLoaded;

        /// <summary>
        /// Defaults to Add, so Fill creates any column that the DataTable lacks.
        /// </summary>
        protected MissingSchemaAction m_missingAction = MissingSchemaAction.Add;

        public SqlCeTableAdapter(SqlCeDatabase db, string strTableName)
        {
            m_db = db;
            // The table created here has no schema yet; Fill and FillSchema load it when its
            // column collection is empty.
            m_table = new SqlCeTable(db, strTableName);
        }
        public SqlCeTableAdapter(SqlCeTable table)
        {
            m_db = table.Database;
            m_table = table;
        }
        public MissingSchemaAction MissingSchemaAction
        {
            get{return m_missingAction;}
            set{m_missingAction = value;}
        }
        /// <summary>
        /// Fill a DataTable
        /// </summary>
        /// <param name="dataTable">DataTable to populate</param>
        /// <returns>Number of rows</returns>
        public int Fill(DataTable dataTable)
        {
            // A rowset is opened on every call and closed on every path.
            SqlCeRowset rowset = m_table.Open();
            int i = 0;
            // The rowset's column count includes the bookmark at position 0, so a table with three
            // columns gives an nColumns of 4.
            int nColumns = rowset.Columns.Count;
            int nRows = 0;
            int nRowCount = 0;

            try
            {
                if(m_table.Columns.Count==0){
                    m_table.LoadSchema();
                }
                nRowCount = rowset.RowCount;
                // Existing rows are cleared, so every Fill replaces the table's contents rather
                // than merging into them; MinimumCapacity only reserves space for the expected
                // count.
                dataTable.Rows.Clear();
                dataTable.MinimumCapacity = rowset.RowCount;

                // The table's position of each rowset column, -1 where the table lacks it
                // (MissingSchemaAction.Ignore); values go to the table's columns by name.
                int[] target = new int[nColumns];
                for(i=0; i<nColumns; i++)
                {
                    string strColumnName;
                    SqlCeColumn col = rowset.Columns[i];
                    OleDbType oleType = col.Type.OleDbType;
                    if(i==0) // Bookmark is not limited in type thanks to variants.
                        strColumnName = "*";
                    else
                        strColumnName = col.Name;
                    // For example, under Ignore a DataTable that holds only "*" and "Name", read
                    // against a rowset of *, Id and Name, gives a target of {0, -1, 1}, and the Id
                    // values are dropped. Under Error the first missing name throws before any row
                    // is read.
                    if(dataTable.Columns.Contains(strColumnName)==false){
                        switch(m_missingAction)
                        {
                            case MissingSchemaAction.Ignore: break;
                            case MissingSchemaAction.Error: throw new InvalidOperationException("Missing column: "+strColumnName);
                            case MissingSchemaAction.Add:
                            case MissingSchemaAction.AddWithKey:
                                dataTable.Columns.Add(NewColumn(strColumnName, oleType));
                                break;
                        }
                    }
                    // IndexOf returns -1 for a name that is still missing, which happens only
                    // under Ignore.
                    target[i] = dataTable.Columns.IndexOf(strColumnName);
                }
                dataTable.BeginLoadData();
                rowset.GetAllRows();
                object[] values = new object[nColumns];
                // One buffer for the raw rowset values and one for the outgoing row are reused for
                // every row; slots of DataTable columns that no rowset column maps to stay null.
                object[] row = new object[dataTable.Columns.Count];
                while(rowset.GetNextRow())
                {
                    nRows++;
                    RowsetToDataRow(rowset, values);
                    for(i=0; i<nColumns; i++){
                        if(target[i]>=0) row[target[i]] = values[i];
                    }
                    // With acceptChanges set to true, each loaded row is left Unchanged, so a
                    // later Update sees only the edits made after the Fill.
                    dataTable.LoadDataRow(row, true);
                    if(RowLoaded!=null){
                        RowLoaded(this, new SqlCeRowLoadedEventArgs(nRows, nRowCount));
                    }
                }
                dataTable.EndLoadData();
                // Under AddWithKey, keys and auto-increment settings are taken from the device
                // schema after the rows are in; "*" is skipped because it is not a table column.
                if(m_missingAction==MissingSchemaAction.AddWithKey)
                {
                    ArrayList keys = new ArrayList();
                    foreach(DataColumn dc in dataTable.Columns){
                        if(dc.ColumnName=="*") continue;
                        SqlCeColumn col = m_table.Columns[dc.ColumnName];
                        if(col.PrimaryKey)
                            keys.Add(dc);
                        if(col.Identity)
                        {
                            dc.AutoIncrement = true;
                            dc.AutoIncrementSeed = col.Seed;
                            dc.AutoIncrementStep = col.Increment;

                        }
                    }
                    // A PrimaryKey is set only when at least one key column exists; several key
                    // columns form a composite key in DataTable column order.
                    if(keys.Count>0){
                        DataColumn[] cols = new DataColumn[keys.Count];
                        keys.CopyTo(cols);
                        dataTable.PrimaryKey = cols;
                    }
                }
                if(RowLoaded!=null){
                    RowLoaded(this, new SqlCeRowLoadedEventArgs(0, 0));
                }
            }
            finally
            {
                // The rowset is closed even when schema loading, a missing column or a key
                // assignment throws.
                rowset.Close();
            }

            return nRows;
        }
        /// <summary>
        /// Uses the DataSet table named after the device table, adding one with that name when none
        /// exists, and then fills it as above.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            DataTable dt;
            string strName = m_table.Name;
            if(dataSet.Tables.Contains(strName)){
                dt = dataSet.Tables[strName];
            }else{
                dt = new DataTable(strName);
                dataSet.Tables.Add(dt);
            }
            return Fill(dt);
        }
        public int Update(DataRow row, DataRowAction action)
        {
            // Each call opens its own rowset, so updating many rows opens and closes one rowset
            // per row.
            SqlCeRowset rowset = m_table.Open();
            try
            {
                switch(action)
                {
                    default:
                        break;
                    case DataRowAction.Add:
                        // For an insert, every non-null column value is written into a prepared
                        // row. After the insert the row is read back, so values that the device
                        // assigns, such as an identity, are copied into the DataRow by position.
                        rowset.PrepareRow();
                        DataRowToRowset(row, action, rowset);
                        if(rowset.Insert()){
                            rowset.GetRowData();
                            RowsetToDataRow(rowset, row);
                        }else{
                            // On failure the DataRow's pending changes are undone before the
                            // device error is thrown, which returns the caller's row to its last
                            // accepted values.
                            row.RejectChanges();
                            throw new SqlCeException(m_db.Pipe);
                        }
                        break;
                    case DataRowAction.Change:
                        // Column 0 holds the bookmark that Fill loaded as "*"; Convert.ToUInt32
                        // throws when it is DBNull, as it is for a row never read from the device.
                        rowset.MoveToBookmark(Convert.ToUInt32(row[0]));
                        rowset.PrepareRow();
                        DataRowToRowset(row, action, rowset);
                        if(rowset.Update()){
                            rowset.GetRowData();
                            RowsetToDataRow(rowset, row);
                            // After a successful update the row is accepted, so its state returns
                            // to Unchanged.
                            row.AcceptChanges();
                        }else{
                            row.RejectChanges();
                            throw new SqlCeException(m_db.Pipe);
                        }
                        break;
                    case DataRowAction.Delete:
                        // A row already deleted holds its bookmark in the original version only.
                        rowset.MoveToBookmark(Convert.ToUInt32(row[0, row.RowState==DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default]));
                        if(rowset.Delete()){
                            // Accepting a deleted row removes it from its DataTable.
                            row.AcceptChanges();
                        }else{
                            row.RejectChanges();
                            throw new SqlCeException(m_db.Pipe);
                        }
                        break;
                }
            }
            finally
            {
                // The rowset is closed on every path, a failed device change included.
                rowset.Close();
            }
            return 0;
        }
        public DataTable FillSchema(DataTable dataTable)
        {
            dataTable.Columns.Clear();
            if(m_table.Columns.Count==0){
                m_table.LoadSchema();
            }
            dataTable.TableName = m_table.Name;
            // The bookmark column "*" comes first, followed by the device columns in schema order,
            // which is the positional layout RowsetToDataRow expects.
            dataTable.Columns.Add("*", typeof(int));
            foreach(SqlCeColumn c in m_table.Columns)
            {
                DataColumn dc = NewColumn(c.Name, c.Type.OleDbType);
                if(c.IsNullable)
                    dc.AllowDBNull = true;
                if(c.Identity)
                {
                    dc.AutoIncrement = true;
                    dc.AutoIncrementSeed = c.Seed;
                    dc.AutoIncrementStep = c.Increment;
                    // Identity columns are made read-only, but RowsetToDataRow lifts that flag
                    // briefly so the device's value can still be written back after an insert.
                    dc.ReadOnly = true;
                }
                dataTable.Columns.Add(dc);
            }
            return dataTable;
        }
        void DataRowToRowset(DataRow row, DataRowAction action, SqlCeRowset rowset){
            int i = 0;
            int nColumns = rowset.Columns.Count;
            // Position 0 holds the bookmark and is never written to the device.
            int nOffset = 1; // Skip bookmark column
            for(i=nOffset; i<nColumns; i++)
            {
                string strColName = rowset.Columns[i].Name;
                // Needs this table's schema already loaded, which Fill and FillSchema leave in
                // place.
                SqlCeColumn tableCol = m_table.Columns[strColName];
                if(row.IsNull(strColName)==false)
                {
                    // On a change, primary-key values are skipped, so the key of the row found by
                    // bookmark stays as it is.
                    if(action==DataRowAction.Change && tableCol.PrimaryKey) continue;
                    rowset.SetValue(strColName, row[strColName]);
                }
            }
        }
        /// <summary>
        /// Writes rowset values into a data row by position; null values are skipped, leaving the
        /// row's previous value. A read-only column, such as an identity made by FillSchema, takes
        /// the device's value too.
        /// </summary>
        void RowsetToDataRow(SqlCeRowset rowset, DataRow row)
        {
            int i = 0;
            int nCols = rowset.Columns.Count;
            for(i=0; i<nCols; i++)
            {
                // A type outside the switch below leaves the DataRow's value as it was.
                OleDbType type = rowset.Columns[i].Type.OleDbType;
                if(rowset.IsNull(i)) continue;
                // Column i of the rowset goes to column i of the row's table, so both must share
                // the same order.
                DataColumn dc = row.Table.Columns[i];
                bool bReadOnly = dc.ReadOnly;
                // ReadOnly is switched off for this one write and restored afterwards, so the
                // column's setting is the same on return.
                dc.ReadOnly = false;
                switch(type)
                {
                    case OleDbType.WSTR:
                        row[i] = rowset.GetString(i);
                        break;
                    case OleDbType.UI1:
                        row[i] = rowset.GetByte(i);
                        break;
                    case OleDbType.I2:
                        row[i] = rowset.GetInt16(i);
                        break;
                    case OleDbType.I4:
                        row[i] = rowset.GetInt32(i);
                        break;
                    case OleDbType.UI4:
                        row[i] = rowset.GetUInt32(i);
                        break;
                    case OleDbType.I8:
                        row[i] = rowset.GetInt64(i);
                        break;
                    case OleDbType.BOOL:
                        row[i] = rowset.GetBoolean(i);
                        break;
                    case OleDbType.DBDATE:
                    case OleDbType.DBTIME:
                    case OleDbType.DBTIMESTAMP:
                        row[i] = rowset.GetDateTime(i);
                        break;
                    case OleDbType.CY:
                        // CY is read as a double, which matches the double column that NewColumn
                        // creates for it.
                        row[i] = rowset.GetDouble(i);
                        break;
                    case OleDbType.R4:
                        row[i] = rowset.GetSingle(i);
                        break;
                    case OleDbType.R8:
                        row[i] = rowset.GetDouble(i);
                        break;
                    case OleDbType.BYTES:
                        row[i] = rowset.GetBytes(i);
                        break;
                    case OleDbType.GUID:
                        row[i] = rowset.GetGuid(i);
                        break;
                    case OleDbType.NUMERIC:
                        row[i] = rowset.GetDecimal(i);
                        break;
                }
                dc.ReadOnly = bReadOnly;
            }
        }
        /// <summary>
        /// Fills the values buffer by rowset position for Fill. A null becomes DBNull.Value, so a
        /// reused buffer never carries over the previous row's value for a null column. Types
        /// outside the switch keep whatever the slot held before.
        /// </summary>
        void RowsetToDataRow(SqlCeRowset rowset, object[] row)
        {
            int i = 0;
            int nCols = rowset.Columns.Count;
            for(i=0; i<nCols; i++)
            {
                OleDbType type = rowset.Columns[i].Type.OleDbType;
                if(rowset.IsNull(i)){
                    row[i] = DBNull.Value;
                    continue;
                }
                switch(type)
                {
                    case OleDbType.WSTR:
                        row[i] = rowset.GetString(i);
                        break;
                    case OleDbType.UI1:
                        row[i] = rowset.GetByte(i);
                        break;
                    case OleDbType.I2:
                        row[i] = rowset.GetInt16(i);
                        break;
                    case OleDbType.I4:
                        row[i] = rowset.GetInt32(i);
                        break;
                    case OleDbType.UI4:
                        row[i] = rowset.GetUInt32(i);
                        break;
                    case OleDbType.I8:
                        row[i] = rowset.GetInt64(i);
                        break;
                    case OleDbType.BOOL:
                        row[i] = rowset.GetBoolean(i);
                        break;
                    case OleDbType.DBDATE:
                    case OleDbType.DBTIME:
                    case OleDbType.DBTIMESTAMP:
                        row[i] = rowset.GetDateTime(i);
                        break;
                    case OleDbType.CY:
                        row[i] = rowset.GetDouble(i);
                        break;
                    case OleDbType.R4:
                        row[i] = rowset.GetSingle(i);
                        break;
                    case OleDbType.R8:
                        row[i] = rowset.GetDouble(i);
                        break;
                    case OleDbType.BYTES:
                        row[i] = rowset.GetBytes(i);
                        break;
                    case OleDbType.GUID:
                        row[i] = rowset.GetGuid(i);
                        break;
                    case OleDbType.NUMERIC:
                        row[i] = rowset.GetDecimal(i);
                        break;
                }
            }
        }
        /// <summary>
        /// Maps each supported OLE DB type to the CLR type of its column: the three date and time
        /// types all become DateTime, and CY and R8 both become double. Any other type throws, so
        /// FillSchema, and Fill under Add or AddWithKey, fail on a table that has such a column.
        /// </summary>
        DataColumn NewColumn(string strColName, OleDbType type){
            DataColumn ret;
            switch(type)
            {
                default:
                    throw new ArgumentOutOfRangeException("type", type, "Cannot create a DataColumn of this type");
                case OleDbType.WSTR:
                    ret = new DataColumn(strColName, typeof(string));
                    break;
                case OleDbType.UI1:
                    ret = new DataColumn(strColName, typeof(byte));
                    break;
                case OleDbType.I2:
                    ret = new DataColumn(strColName, typeof(short));
                    break;
                case OleDbType.I4:
                    ret = new DataColumn(strColName, typeof(int));
                    break;
                case OleDbType.UI4:
                    ret = new DataColumn(strColName, typeof(uint));
                    break;
                case OleDbType.I8:
                    ret = new DataColumn(strColName, typeof(long));
                    break;
                case OleDbType.BOOL:
                    ret = new DataColumn(strColName, typeof(bool));
                    break;
                case OleDbType.DBDATE:
                    ret = new DataColumn(strColName, typeof(DateTime));
                    break;
                case OleDbType.DBTIME:
                    ret = new DataColumn(strColName, typeof(DateTime));
                    break;
                case OleDbType.DBTIMESTAMP:
                    ret = new DataColumn(strColName, typeof(DateTime));
                    break;
                case OleDbType.CY:
                    ret = new DataColumn(strColName, typeof(double));
                    break;
                case OleDbType.R4:
                    ret = new DataColumn(strColName, typeof(float));
                    break;
                case OleDbType.R8:
                    ret = new DataColumn(strColName, typeof(double));
                    break;
                case OleDbType.BYTES:
                    ret = new DataColumn(strColName, typeof(byte[]));
                    break;
                case OleDbType.GUID:
                    ret = new DataColumn(strColName, typeof(System.Guid));
                    break;
                case OleDbType.NUMERIC:
                    ret = new DataColumn(strColName, typeof(decimal));
                    break;
            }
            return ret;

        }
    }
}
