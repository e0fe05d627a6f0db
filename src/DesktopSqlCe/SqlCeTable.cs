/*
 * Represents one table on a device that is reached through the database's pipe. It opens rowsets
 * on the table, renames it, and parses its columns, indexes and foreign keys from one schema reply
 * into three collections. LoadSchema must run before the collections hold anything. It fills
 * columns first, then indexes, which mark key columns, then foreign keys, which look columns up by
 * name and may load the referenced table's schema. The create and drop properties build SQL text
 * from the loaded column collection.
 */
using System;
using System.Runtime;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
    public class SqlCeTable
    {
        /// <summary>
        /// These are the fixed byte strides of one column, index and foreign-key record in the
        /// schema reply; record i starts at its section offset plus i times the stride.
        /// </summary>
        const int RawColSize = 552;
        const int RawIdxSize = 534;
        const int RawFkySize = 1812;

        SqlCeDatabase m_db;
        string m_strName;
        SqlCeColumnCollection m_arrColumn;
        SqlCeIndexCollection m_arrIndex;
        SqlCeForeignKeyCollection m_arrForKey;

        /// <summary>
        /// The collections start empty; nothing is read from the device until LoadSchema is called.
        /// </summary>
        public SqlCeTable(SqlCeDatabase db, string strName)
        {
            m_db = db;
            m_strName = strName;

            m_arrColumn = new SqlCeColumnCollection();
            m_arrIndex = new SqlCeIndexCollection();
            m_arrForKey = new SqlCeForeignKeyCollection();
        }
        public SqlCeRowset Open(string strIndex)
        {
            IntPtr ptr, pipe = m_db.Pipe.PipePtr;
            // The index name is passed through to the device, and Open() passes an empty string. A
            // zero handle means the open failed, and the exception reads its details from the
            // pipe.
            ptr = SqlCeApi.TableOpen(pipe, m_strName, strIndex);
            if (ptr == IntPtr.Zero)
                throw new SqlCeException(m_db.Pipe);

            SqlCeRowset ret = new SqlCeRowset(m_db, ptr);
            // A handle can still come back with a negative HResult, which marks failure in the COM
            // convention.
            if (ret.HResult < 0)
            {
                // The device's errors are read before the failed rowset is closed.
                SqlCeException exc = new SqlCeException(m_db.Pipe);
                ret.Close();
                throw exc;
            }
            return ret;
        }
        public SqlCeRowset Open()
        {
            return Open("");
        }
		public string Name
		{
			get{return m_strName;}
			set
			{
				// The device rename runs first, and the local name changes only when the device
				// reports success, so a failed rename leaves Name as it was.
				if(SqlCeApi.TableRename(m_db.Pipe.PipePtr, m_strName, value)==false)
					throw new SqlCeException(m_db.Pipe);

				m_strName = value;
			}
		}
        public SqlCeColumnCollection Columns
        {
            get{return m_arrColumn;}
        }
        public SqlCeIndexCollection Indexes
        {
            get{return m_arrIndex;}
        }
        public SqlCeForeignKeyCollection ForeignKeys
        {
            get{return m_arrForKey;}
        }
        public SqlCeDatabase Database{
            get{return m_db;}
        }
        void LoadColumns(byte[] data, int nColumns, int nOffset)
        {
            // Clearing first makes a repeated LoadSchema replace the columns rather than append to
            // them; each column keeps a back reference to this table.
            m_arrColumn.Clear();
            for (int i = 0; i < nColumns; i++)
            {
                SqlCeColumn col = new SqlCeColumn(data, nOffset + SqlCeTable.RawColSize * i);
                col.Table = this;
                m_arrColumn.Add(col);
            }
        }
        void LoadIndexes(byte[] data, int nIndexes, int nOffset)
        {
            int i;
            char[] arrTrim = new char[]{'\0'};
            m_arrIndex.Clear();
            if(nIndexes<=0) return;

            for (i=0; i<nIndexes; i++){
                int o = nOffset + SqlCeTable.RawIdxSize * i;
                // Each index record starts with a 128-byte UTF-16 name field, which holds 64
                // characters padded with null characters; the padding is trimmed off.
                string s = Encoding.Unicode.GetString(data, o, 128);
                string strKey = s.TrimEnd(arrTrim).TrimStart(arrTrim);

                SqlCeIndex idx;
                // The reply has one record per index column, so a multi-column index arrives as
                // several records with the same name. The first record creates the index and later
                // ones add their column to it. For example, two records named PK_A for columns X
                // and Y give one index PK_A with columns X and Y.
                if(m_arrIndex.Contains(strKey)){
                    idx = m_arrIndex[strKey];
                }else{
                    idx = new SqlCeIndex(this, data, o);
                    m_arrIndex.Add(idx);
                }

                SqlCeIndexColumn col = new SqlCeIndexColumn(idx, data, o);
                idx.Columns.Add(col);

                // Key columns are marked only when their column was loaded first, which is why
                // LoadSchema parses columns before indexes.
                if(idx.Primary && m_arrColumn.Contains(col.Name)){
                    SqlCeColumn Column = m_arrColumn[col.Name];
                    Column.PrimaryKey = true;
                }
            }
        }
        void LoadForeignKeys(byte[] data, int nCount, int nOffset)
        {
            m_arrForKey.Clear();
            if(nCount<=0) return;

            int i;
            for (i=0; i<nCount; i++){
                int o = nOffset + SqlCeTable.RawFkySize * i;
                string s = SqlCeConvert.GetString(data, o, 128);
                SqlCeForeignKey fkey;
                // Records with the same key name merge the way index records do, with one record
                // per column pair.
                if(m_arrForKey.Contains(s)){
                    fkey = m_arrForKey[s];
                }else{
                    fkey = new SqlCeForeignKey(this, data, o);
                    m_arrForKey.Add(fkey);
                }
                // The offset moves 258*5 bytes on to the referenced column's name, and then 258
                // more to the referencing column's name.
                o += 258*5;

                string strPKCol = SqlCeConvert.GetString(data, o, 128);
                // The referenced table may have no parsed schema yet, so it is loaded here to let
                // the name lookup find its column.
                if(fkey.RefTable.Columns.Count==0){
                    fkey.RefTable.LoadSchema();
                }
                fkey.PKColumns.Add(fkey.RefTable.Columns[strPKCol]);
                o += 258;

                string strFKCol = SqlCeConvert.GetString(data, o, 128);
                fkey.FKColumns.Add(fkey.Table.Columns[strFKCol]);
            }
        }
        public void LoadSchema()
        {
            Pipe pipe = m_db.Pipe;
            
            // A failed request throws at once, while a WaitFor that returns false leaves all three
            // collections unchanged.
            if(SqlCeApi.GetTableSchemaInfo(pipe.PipePtr, m_strName)==false){
                throw new ApplicationException("GetTableSchemaInfo failed.");
            }
            if(pipe.WaitFor(CommandCode.SchemaTableInfo)==true){
                PipeMessage msg = pipe.Message;
                int nCols, nColOffset, nIndices, nIndexOffset, nFKeys, nFKeyOffset;
                // The reply begins with six Int32 values, a count and a byte offset for each of
                // the three record sections, 24 bytes in all; the check below rejects a reply no
                // longer than that header.
                nCols = msg.ReadInt32();
                nColOffset = msg.ReadInt32();
                nIndices = msg.ReadInt32();
                nIndexOffset = msg.ReadInt32();
                nFKeys = msg.ReadInt32();
                nFKeyOffset = msg.ReadInt32();
                if(msg.Length<=24) throw new ApplicationException("Invalid SchemaTableInfo structure size.");
                // Order matters: indexes mark primary keys on columns that are already loaded, and
                // foreign keys look up this table's columns.
                LoadColumns(msg.Data, nCols, nColOffset);
                LoadIndexes(msg.Data, nIndices, nIndexOffset);
                LoadForeignKeys(msg.Data, nFKeys, nFKeyOffset);
            }
        }
        /// <summary>
        /// Returns the SQL statement required to create this table.
        /// </summary>
        public string CreateCommand
        {
            get
            {
                return NamedCreateCommand(m_strName);
            }
        }
        public string DropCommand
        {
            get
            {
                StringBuilder cb = new StringBuilder(1024);
                cb.Append("DROP TABLE \"");
                cb.Append(m_strName);
                cb.Append("\"");

                return cb.ToString();
            }
        }
        /// <summary>
        /// Uses this table's loaded columns under the given name, so LoadSchema must have run;
        /// CreateCommand passes the table's own name.
        /// </summary>
        public string NamedCreateCommand(string strTableName)
        {
            SqlCeColumn col;
            int i;

            // Each column becomes one line: the quoted name and the type name, then (Size) when
            // the type takes one argument or (Precision,Scale) when it takes two, then
            // IDENTITY(seed,increment) or a DEFAULT clause, and NOT NULL for a non-nullable
            // column. For example, a non-nullable column Id of a one-argument type with size 10
            // and no default gives "Id", the type name, (10) and NOT NULL. An empty column
            // collection gives only the header line and the closing parenthesis.
            StringBuilder cb = new StringBuilder(0x4000);
            cb.Append("CREATE TABLE \"");
            cb.Append(strTableName);
            cb.Append("\" (\r\n");
            for(i=0; i<m_arrColumn.Count; i++){
                col = m_arrColumn[i];
                if(i>0) cb.Append(",\r\n");
                cb.Append("\"");
                cb.Append(col.Name);
                cb.Append("\" ");
                cb.Append(col.Type.SqlTypeName);
                switch(col.Type.NumArgs){
                    case 1:
                        cb.Append("(");
                        cb.Append(col.Size);
                        cb.Append(")");
                        break;
                    case 2:
                        cb.Append("(");
                        cb.Append(col.Precision);
                        cb.Append(",");
                        cb.Append(col.Scale);
                        cb.Append(")");
                        break;
                }
                cb.Append(" ");
                // An identity column never gets a DEFAULT clause, even when Default is set.
                if(col.Identity){
                    cb.Append("IDENTITY(");
                    cb.Append(col.Seed);
                    cb.Append(",");
                    cb.Append(col.Increment);
                    cb.Append(") ");
                }else if(col.Default.Length>0)
                {
                    cb.Append("DEFAULT ");
                    cb.Append(col.Default);
                    cb.Append(" ");
                }
                if(col.IsNullable==false)
                    cb.Append("NOT NULL ");
            }
            cb.Append(")");

            return cb.ToString();
        }
        public override string ToString()
        {
            return m_strName;
        }
    }
}
