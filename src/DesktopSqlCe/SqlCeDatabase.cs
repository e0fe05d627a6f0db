using System;
using System.Data;
using System.Data.OleDb;
using Dallerex.DesktopSqlCe;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Wraps a native database handle from SqlCeDbNew. Open, create and close all go through the
	/// shared Pipe.
	/// </summary>
	public class SqlCeDatabase : IDisposable
	{
		protected Pipe m_pipe = null;
		protected IntPtr m_pDb = IntPtr.Zero;
		protected string m_strFileName = "";
		protected string m_strPassword = "";
		protected bool m_bEncrypted = false;
		protected string m_strTempPath = "";
		protected bool m_bIsDisposed = false;
		protected SqlCeTableCollection m_arrTables = new SqlCeTableCollection();
		
		// Constructor
		public SqlCeDatabase(Pipe pipe)
		{
			m_pipe = pipe;
			m_pDb = SqlCeApi.SqlCeDbNew();
		}

		public SqlCeDatabase(Pipe pipe, string strFileName)
		{
			m_pipe = pipe;
			m_strFileName = strFileName;
			m_pDb = SqlCeApi.SqlCeDbNew();
		}

		~SqlCeDatabase()
		{
			Dispose(false);
		}

		// IDispose Pattern
		protected virtual void Dispose(bool bDisposing)
		{
			// Close runs only on the explicit Dispose path, since it goes through the pipe. The
			// native handle is deleted on both paths.
			if (!m_bIsDisposed)
			{
				if (bDisposing)
				{
					// Force a close
					Close();
				}
				SqlCeApi.SqlCeDbDelete(m_pDb);
				m_pDb = IntPtr.Zero;
			}
			m_bIsDisposed = true;
		}

		public bool Open()
		{
			// Any open file is closed first, so changing FileName and calling Open again switches
			// databases. A nonzero API result means success.
			Close();
			return (SqlCeApi.SqlCeDbOpen(m_pipe.PipePtr, m_pDb, m_strFileName, m_strPassword, m_bEncrypted, m_strTempPath) != 0);
		}
		
		public bool Create(bool bOverwrite)
		{
			Close();
			return (SqlCeApi.SqlCeDbCreate(m_pipe.PipePtr, m_pDb, m_strFileName, m_strPassword, m_bEncrypted, bOverwrite, m_strTempPath) != 0);
		}
		
		public bool Close()
		{
			// Must not call API if DB is not open - will crash
			if (!IsOpen)
				return false;
			else
				return (SqlCeApi.SqlCeDbClose(m_pipe.PipePtr, m_pDb) != 0);
		}
		
		public bool IsOpen
		{
			get {return (SqlCeApi.SqlCeDbIsOpen(m_pDb) != 0);}
		}

		/// <summary>
		///		Returns the database version:
		///		0 - Error occurred
		///		1 - Version 1 - earlier versions of Windows CE did not
		///							numerically identify the database
		///							format.  All version 1 DBs are
		///							compatible.
		///		2 - Version 2 - Windows CE v 3.0 to 4.2 - DBs forward
		///							compatible with version 1 DBs
		///							(v 3.0 can open v 1 and v2 DBs,
		///							v 4.2 can open v1 and v2 DBs)
		///		3 - Version 3 - Windows CE v 5.0
		/// </summary>
		/// 
		public int Version
		{
			get
			{
				return SqlCeApi.SqlCeDbGetVersion(m_pDb);
			}
		}
		
		#region Public Properties
		
		public string FileName
		{
			get {return m_strFileName;}
			set {m_strFileName = value;}
		}
		
		public string Password
		{
			set {m_strPassword = value;}
		}
		
		public bool Encrypted
		{
			get {return m_bEncrypted;}
			set {m_bEncrypted = value;}
		}
		
		public string TempPath
		{
			get {return m_strTempPath;}
			set {m_strTempPath = value;}
		}
		
		public SqlCeTableCollection Tables
		{
			get {return m_arrTables;}
		}
		
		public Pipe Pipe
		{
			get {return m_pipe;}
		}
		#endregion
		
		#region Schema
		
		public void LoadSchema()
		{
			// The list is cleared first, so a failed reply leaves it empty when the exception is
			// thrown.
			m_arrTables.Clear();
			
			// Get the table list
			m_pipe.Write(CommandCode.SchemaGetTables);
			if (m_pipe.WaitFor(CommandCode.SchemaTableList))
			{
				// Get the message
				PipeMessage m = m_pipe.Message;
				// Reply layout: an Int32 count at offset 0, then one 264-byte entry per table
				// starting at offset 8, with the name in its first 128 bytes (64 UTF-16 chars).
				// Example: the third table's name starts at 8 + 2 * 264 = 536.
				int nCount = BitConverter.ToInt32(m.Data, 0);
				
				for (int i = 0; i < nCount; i++)
				{
					// Get the table name
					string t = System.Text.Encoding.Unicode.GetString(m.Data, 8 + (i * 264), 128);
	
					// Trim off any trailing nulls
					char[] arrTrim = { '\0', };
					string strTable = t.TrimEnd(arrTrim);

					// Add the table
					SqlCeTable tbl = new SqlCeTable(this, strTable);
					m_arrTables.Add(tbl);
				}
			}
			else
			{
				throw new System.ApplicationException("Failed to receive the database schema.");
			}
		}
		
		public void DisconnectTable(SqlCeTable table)
		{
			// Drops everything tying the table to others, in this order: foreign keys in other
			// tables that point at it, then its own foreign keys, then its indexes. ReconnectTable
			// recreates them in reverse.
			SqlCeCmd cmd = new SqlCeCmd(this);
			
			// Drop FKs from referencing tables
			foreach (SqlCeTable t in m_arrTables)
			{
				if (t != table)
				{
					// Other tables' schemas are loaded on demand so their ForeignKeys are
					// populated. An empty column list is taken to mean not yet loaded.
					if (t.Columns.Count == 0)
						t.LoadSchema();
						
					foreach (SqlCeForeignKey fk in t.ForeignKeys)
					{
						if (fk.RefTable == table)
						{
							cmd.CommandText = fk.DropCommand;
							cmd.Execute();
						}
					}
				}
			}
			
			// All referenced tables and indexes
			foreach (SqlCeForeignKey fk in table.ForeignKeys)
			{
				cmd.CommandText = fk.DropCommand;
				cmd.Execute();
			}
			
			foreach (SqlCeIndex ix in table.Indexes)
			{
				cmd.CommandText = ix.DropCommand;
				cmd.Execute();
			}
		}
		
		public void ReconnectTable(SqlCeTable table)
		{
			// Recreates indexes before any foreign key, the reverse of DisconnectTable's drop
			// order. It does not load other tables' schemas itself and relies on DisconnectTable
			// having done so.
			SqlCeCmd cmd = new SqlCeCmd(this);
			
			// Recreate indexes
			foreach (SqlCeIndex ix in table.Indexes)
			{
				cmd.CommandText = ix.CreateCommand;
				cmd.Execute();
			}
			
			// Recreate FKs in referencing tables
			foreach (SqlCeTable t in m_arrTables)
			{
				if (t != table)
				{
					foreach (SqlCeForeignKey fk in t.ForeignKeys)
					{
						if (fk.RefTable == table)
						{
							cmd.CommandText = fk.CreateCommand;
							cmd.Execute();
						}
					}
				}
			}
			
			// All referenced tables and indexes
			foreach (SqlCeForeignKey fk in table.ForeignKeys)
			{
				cmd.CommandText = fk.CreateCommand;
				cmd.Execute();
			}
		}
		#endregion

		#region IDisposable Members
			 
		// Standard IDisposable methods - allows calling code to force early cleanup
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		#endregion
	}
}
