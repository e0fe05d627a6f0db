using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlTypes;

namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// Presents a device database through IDbConnection. Traffic goes over RAPI by default, or over
	/// a socket once the connection string names an IP.
	/// </summary>
	public class SqlCeConnection : IDbConnection
	{
		private ConnectionState m_state = ConnectionState.Closed;
		private string m_strConnection = "";
		private string m_strIP = "";
		private int m_nPort = 5691;
		private bool m_bUseRapi = true;
		private Pipe m_pipe = null;
		private SqlCeDatabase m_db = null;

		public SqlCeConnection()
		{
			m_pipe = new Pipe();
			m_db = new SqlCeDatabase(m_pipe);
		}

		public SqlCeConnection(string strConnection)
		{
			m_pipe = new Pipe();
			m_db = new SqlCeDatabase(m_pipe);

			m_strConnection = strConnection;
			ParseConnectionString();
		}

		/// <summary>
		/// This shares the database's pipe, so Close here also closes the pipe that db uses.
		/// </summary>
		public SqlCeConnection(SqlCeDatabase db)
		{
			m_db = db;
			m_pipe = db.Pipe;
		}

		public Pipe Pipe
		{
			get { return m_pipe; }
		}

		public License License
		{
			set {m_pipe.License = value;}
		}

		public SqlCeDatabase SqlCeDatabase
		{
			get {return m_db;}
		}

		public SqlCeTransaction BeginTransaction()
		{
			return new SqlCeTransaction(this);
		}

		public SqlCeTransaction BeginTransaction(IsolationLevel il)
		{
			return new SqlCeTransaction(this);
		}

		public bool UsingRapi
		{
			get {return m_bUseRapi;}
		}
		
		public string FileName
		{
			get {return m_db.FileName;}
			set {m_db.FileName = value;}
		}

		public string Password
		{
			set {m_db.Password = value;}
		}

		public bool Encrypted
		{
			set {m_db.Encrypted = value;}
		}
		
		public string TempPath
		{
			get {return m_db.TempPath;}
			set {m_db.TempPath = value;}
		}
		
		private void ParseConnectionString()
		{
			// The whole string is lowercased before extraction, so file name and temp path reach
			// the database in lowercase; the password keeps its case. A missing tag leaves the
			// earlier value in place, but for the IP.
			string strConn = m_strConnection.ToLower();
			string strExtract = "";
			
			strExtract = Extract("data source", strConn);
			if (strExtract.Length > 0)
				m_db.FileName = strExtract;

			strExtract = Extract("ssce:temp file directory", strConn);
			if (strExtract.Length > 0)
				m_db.TempPath = strExtract;

			strExtract = Extract("ssce:database password", m_strConnection);
			if (strExtract.Length > 0)
				m_db.Password = strExtract;

			strExtract = Extract("ssce:encrypt database", strConn);
			if (strExtract.Length > 0)
				m_db.Encrypted = (strExtract == "true");
				
			// Any IP switches Open to the socket path; a string without one goes back to RAPI.
			m_bUseRapi = true;
			strExtract = Extract("dssce:ip", strConn);
			if (strExtract.Length > 0)
			{
				m_strIP = strExtract.Trim();
				m_bUseRapi = false;
			}
			
			strExtract = Extract("dssce:port", strConn);
			if (strExtract.Length > 0)
			{
				try
				{
					// A port that does not parse falls back to 5691, the same as the default.
					m_nPort = Convert.ToInt32(strExtract.Trim());
				}
				catch
				{
					m_nPort = 5691;
				}
			}
		}
		
		/// <summary>
		/// Returns the trimmed text from the first "=" after the first match of strTag, in any
		/// case, up to the next ";" or the end. It is empty if the tag or "=" is missing. Example:
		/// "data source=\a.sdf; x=1" gives "\a.sdf".
		/// </summary>
		private string Extract(string strTag, string strConn)
		{
			string strRes = "";
			int nTagPos = 0;

			// Search for tag
			nTagPos = strConn.ToLower().IndexOf(strTag);
			if (nTagPos != -1)
			{
				// Search for next = from tag
				int nEqualPos = strConn.IndexOf("=", nTagPos);
				if (nEqualPos != -1)
				{
					// Search for next ;
					int nSemiColon = strConn.IndexOf(";", nEqualPos + 1);
					// Do we have an additional ;
					if (nSemiColon == -1)
					{
						strRes = strConn.Substring(nEqualPos + 1);
					}
					else
					{	
						strRes = strConn.Substring(nEqualPos + 1, nSemiColon - nEqualPos - 1);
					}
				}
			}
			return strRes.Trim();
		}
		
		#region IDbConnection Members
		
		public void ChangeDatabase(string strDatabaseName)
		{
			m_db.FileName = strDatabaseName;
		}

		IDbTransaction IDbConnection.BeginTransaction(IsolationLevel il)
		{
			return new SqlCeTransaction(this); 
		}

		IDbTransaction IDbConnection.BeginTransaction()
		{
			return new SqlCeTransaction(this);
		}

		public ConnectionState State
		{
			get {return m_state;}
		}

		public string ConnectionString
		{
			get {return m_strConnection;}
			set 
			{
				m_strConnection = value;
				ParseConnectionString();
			}
		}


		public IDbCommand CreateCommand()
		{
			SqlCeCommand cmd = new SqlCeCommand();
			cmd.Connection = this;
			return cmd;
		}

		public void Open()
		{
			bool bOpenPipe = !m_pipe.IsOpen;
			if (bOpenPipe)
			{
				if (m_bUseRapi == true)
				{
					m_pipe.OpenRAPI();
				}
				else
				{
					// IPAddress.Parse throws FormatException unless the value is a literal address
					// rather than a host name.
					m_pipe.OpenSocket(System.Net.IPAddress.Parse(m_strIP), m_nPort);
				}
			}
			// The database is opened over the pipe, so the pipe must be open first. A pipe that is
			// already open is reused; one opened here is closed again when the database fails to
			// open, and the device's errors are thrown.
			try
			{
				if (!m_db.Open())
					throw new SqlCeException(m_pipe);
			}
			catch
			{
				if (bOpenPipe)
					m_pipe.Close();
				throw;
			}
			m_state = ConnectionState.Open;
		}

		public void Close()
		{
			// The database close travels over the pipe, so it must run before the pipe is closed.
			if (m_pipe.IsOpen)
			{
				if (m_db.IsOpen)
					m_db.Close();
				
				m_pipe.Close();
			}
			m_state = ConnectionState.Closed;
		}

		public string Database
		{
			get {return m_db.FileName;}
		}

		public int ConnectionTimeout
		{
			get {return 0;}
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
			// Only an Open connection is closed; Dispose on a Closed one does nothing.
			if (m_state == ConnectionState.Open)
				Close();
		}
		
		#endregion
	}
}
