using System;

namespace Dallerex.DesktopSqlCe
{

    //  Represents a SQL statement, or a table name, depending on the command
    //  type.
    public class SqlCeCommand : System.Data.IDbCommand
    {
        //  Constructor
        public SqlCeCommand() {}

        //  Constructor
        public SqlCeCommand(string strCommand)
        {
            m_cmd.CommandText = strCommand;
        }

        //  Constructor
        public SqlCeCommand(string strCommand, SqlCeConnection conn)
        {
            // conn must not be null. Its database serves both text queries and direct table opens.
            m_cmd.CommandText = strCommand;
            m_cmd.Database = conn.SqlCeDatabase;
            m_conn = conn;
        }

        //  Destructor
        ~SqlCeCommand()
        {
            // Runs only when Dispose was never called, since Dispose suppresses finalization.
            Dispose(false);
        }
        
        //  Get the parameter collection.
        public SqlCeParameterCollection Parameters
        {
            get { return m_cmd.Parameters; }
        }

        //  Get or set the index name.
        public string IndexName
        {
            get { return m_strIndex;   }
            set { m_strIndex = value; }
        }

        //  Get or set return mode.
        public Dallerex.DesktopSqlCe.CommandReturns Returns
        {
            get { return m_return;  }
            set { m_return = value; }
        }

        //  Cancel command (not supported).
        public void Cancel()
        {
        }

        //  Prepare command.
        public void Prepare()
        {
            m_cmd.Prepare();
        }

        //  Get or set the command type.
        public System.Data.CommandType CommandType
        {
            get { return m_type;  }
            set { m_type = value; }
        }
        
        //  Execute the command, returning a data reader.
        System.Data.IDataReader System.Data.IDbCommand.ExecuteReader
            (System.Data.CommandBehavior behavior)
        {
            // Only this interface overload looks at Returns. When it is not Data, the statement
            // runs as a non-query and the affected-row count is wrapped in a NullDataReader. That
            // path requires CommandType Text.
            if (m_return == CommandReturns.Data)
                return ExecuteReader(behavior);

            return new NullDataReader(ExecuteNonQuery());
        }

        //  Execute the command, returning a data reader.
        System.Data.IDataReader System.Data.IDbCommand.ExecuteReader()
		{
            // Forwards to the public ExecuteReader, which always returns a data reader whatever
            // Returns holds.
            return ExecuteReader();
		}

		//  Execute the command, returning a data reader.
		public SqlCeDataReader ExecuteReader(System.Data.CommandBehavior behavior)
		{
            SqlCeRowset         rs;
            
            switch (m_type)
            {
            case System.Data.CommandType.Text:
                rs = m_cmd.ExecuteQuery();
                break;

            case System.Data.CommandType.TableDirect:
                // For TableDirect, CommandText is a table name, not SQL. The table is opened on
                // IndexName, which is empty by default, and Connection must be set.
                m_table = new SqlCeTable(m_conn.SqlCeDatabase, m_cmd.CommandText);
                rs = m_table.Open(m_strIndex);
                break;

            default:
                throw new InvalidOperationException("Invalid command type: "
                    + m_type.ToString());
            }

            return new SqlCeDataReader(rs);
		}

        //  Execute the command, returning a data reader.
        public SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(System.Data.CommandBehavior.Default);
        }

        //  Execute the command, returning a single value.
        public object ExecuteScalar()
        {
            // Always runs CommandText as a query, whatever CommandType says. With no rows the
            // result is null.
            SqlCeRowset		rs = m_cmd.ExecuteQuery();
            object			value = null;

            // A rowset with a bookmark holds it in column 0, so the first data column is then at
            // 1. The rowset is closed even when the read throws.
            try
            {
                if (rs.MoveFirst())
                    value = rs.HasBookmark ? rs.GetObject(1) : rs.GetObject(0);
            }
            finally
            {
                rs.Close();
            }
            return value;
        }

        //  Execute the command without returning rows.
        public int ExecuteNonQuery()
        {
            // TableDirect has no non-query form.
            if (m_type != System.Data.CommandType.Text)
                throw new InvalidOperationException(
                    "Wrong command type.");

            return m_cmd.Execute();
        }

        //  Get or set timeout. (unsupported)
        public int CommandTimeout
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        //  Create a command parameter.
        public System.Data.IDbDataParameter CreateParameter()
        {
            return new SqlCeParameter();
        }

        //  Get or set the connection.
        public SqlCeConnection Connection
        {
            get { return m_conn; }
            set
            {
                m_conn = value;
                m_cmd.Database = value.SqlCeDatabase;
            }
        }

        //  Get or set the connection.
        System.Data.IDbConnection System.Data.IDbCommand.Connection
        {
            get { return m_conn; }
            set
            {
                m_conn = (SqlCeConnection) value;
                m_cmd.Database = m_conn.SqlCeDatabase;
            }
        }

        //  Get or set the updated row source (unsupported).
        public System.Data.UpdateRowSource UpdatedRowSource
        {
            get
            {
                return System.Data.UpdateRowSource.None;
            }
            set
            {
            }
        }

        //  Get or set the command text.
        public string CommandText
        {
            get { return m_cmd.CommandText;  }
            set { m_cmd.CommandText = value; }
        }

        //  Get parameters.
        System.Data.IDataParameterCollection System.Data.IDbCommand.Parameters
        {
            get { return m_cmd.Parameters; }
        }

        //  Get or set the current transaction (unsupported).
        public System.Data.IDbTransaction Transaction
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

		//	Release the command if it has not been released already.
		public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize(this);
        }

        //  Dispose worker.
        private void Dispose(bool bDisposing)
        {
			// Repeated calls, including the finalizer after an explicit Dispose, do nothing, so
			// m_cmd is disposed at most once.
			if (m_bDisposed)
                return;

            m_cmd.Dispose();
            m_bDisposed = true;
        }

        //----------------------------------------
        //	Data members
        //----------------------------------------    

        private SqlCeConnection m_conn = null;
        private SqlCeCmd m_cmd = new SqlCeCmd();
        private SqlCeTable m_table = null;
        private bool m_bDisposed = false;
        private System.Data.CommandType m_type =
            System.Data.CommandType.Text;
        private string m_strIndex = "";
        private CommandReturns m_return = CommandReturns.Data;

    } // SqlCeCommand

} // Dallerex.DesktopSqlCe
