using System;
using System.Data;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{

	/// <summary>
	/// Owns one native command handle at a time, so call Dispose when finished. A Database must be
	/// set before Execute or ExecuteQuery, because both read m_db.Pipe.
	/// </summary>
	public class SqlCeCmd : IDisposable
	{
		// SQL command
		private IntPtr					m_pSqlCmd		= IntPtr.Zero;

		// owner SQL Ce database object
		private SqlCeDatabase			m_db			= null;
		
		// SQL Text
		private string					m_strCommand	= "";

		// prepare the command
		private bool					m_bPrepare		= false;

		// index of prepared statement
		private int						m_iIndex		= -1;

		// number or rows affected
		private int						m_nRows			= 0;

		// command parameters
		private SqlCeParameterCollection m_params		= new SqlCeParameterCollection();
		
		// Persist command - settable at build time only
		public enum PersistCommand
		{
			No,
			Yes
		};

		// Return rowsets - settable at build time only
		public enum ReturnRowset
		{
			No,
			Yes
		};
		
		/// <summary>
		/// Creates a SQL Ce command that is not tied to a Sql Ce Database
		/// </summary>
		public SqlCeCmd()
		{
		}

		public SqlCeCmd(SqlCeDatabase db)
		{
			// save db object
			m_db = db;
		}

		public SqlCeCmd(SqlCeDatabase db, string strCommand)
		{
			// save db
			m_db = db;

			// save SQL text
			m_strCommand = strCommand;
		}

		~SqlCeCmd()
		{
			Dispose(false);
		}

		public SqlCeParameterCollection Parameters
		{
			get { return m_params; }
		}

		/// <summary>
		/// Only sets a flag. It takes effect at the next BuildCommand and stays set for the life of
		/// this object.
		/// </summary>
		public void Prepare()
		{
			// save state
			m_bPrepare = true;
		}

		public string CommandText
		{
			get { return m_strCommand; }
			set { m_strCommand = value; }
		}

		public SqlCeDatabase Database
		{
			get { return m_db; }
			set { m_db = value; }
		}

		// All rows affected - 0 = SELECT statement
		// This is fine since Execute cannot be used with a SELECT statement
		public int RecordsAffected
		{
			get { return m_nRows; }
		}

		/// <summary>
		/// Runs on every execution, so text, parameter or Prepare changes made since the last run
		/// are picked up. The previous native command is deleted first, so this object never holds
		/// more than one.
		/// </summary>
		private void BuildCommand(PersistCommand persist, ReturnRowset rowset)
		{
			// delete old command object if we have one
			if (m_pSqlCmd != IntPtr.Zero)
			{
				SqlCeApi.SqlCmdDelete(m_pSqlCmd);
				m_pSqlCmd = IntPtr.Zero;
			}

			// create new command object
			SQLCOMMAND cmd;

			// execution flags
			cmd.bImmediate = (PersistCommand.No == persist);
			cmd.bRowset = (ReturnRowset.Yes == rowset);
			cmd.bPrepare = m_bPrepare;
			// Holds -1 until an ExecuteQuery stores the index reported for the result. Later
			// builds pass that index back.
			cmd.iIndex = m_iIndex;
			cmd.bHasText = false;

			// create the command
			if (m_strCommand.Length == 0)
				m_pSqlCmd = SqlCeApi.SqlCmdNew(ref cmd);
			else
				m_pSqlCmd = SqlCeApi.SqlCmdNewText(ref cmd, m_strCommand);
			// was it allocated
			if (m_pSqlCmd == IntPtr.Zero)
				throw new OutOfMemoryException("Out of memory allocating SQL Command");

			// add the parameters
			foreach (SqlCeParameter param in m_params)
			{
				// get param to CE format
				if (param.Value == null || param.Value == DBNull.Value)
				{
					// NULL parameter
					byte[] data = new byte[1];
					// The one-byte buffer only gives the call a real array to pin; the zero length
					// and ColumnStatus.IsNull are what mark the value as NULL.
					SqlCeApi.SqlCmdAddParam(m_pSqlCmd, data, 0, ColumnStatus.IsNull, param.Size);
				}
				else
				{
					// convert to data 
					byte[] data = param.GetBytes();
					// add to command
					SqlCeApi.SqlCmdAddParam(m_pSqlCmd, data, data.Length, ColumnStatus.Ok, param.Size);
				}
			}
		}

		public SqlCeRowset ExecuteQuery()
		{
			IntPtr			ptrRowset = IntPtr.Zero;
			SqlCeRowset		rs;

			Pipe pipe = m_db.Pipe;
			int nError = 0;

			// build the command
			BuildCommand(PersistCommand.Yes, ReturnRowset.Yes);
			
			// execute the command
			ptrRowset = SqlCeApi.SqlCmdExecute(pipe.PipePtr, m_pSqlCmd, ref nError);

			// check for Pipe failure
			if (ptrRowset == IntPtr.Zero)
			{
				// nError is read only when no rowset handle came back. Codes 110, 111 and 900 get
				// specific exceptions, and any other code becomes an ApplicationException that
				// carries the number.
				switch(nError)
				{
					case 110:		// PIPE_EWRITE
						throw new PipeException("Error writing to Pipe");
					case 111:		// PIPE_ETIMEOUT
						throw new PipeException("Error waiting for command.");
					case 900:		// PIPE_EMEMORY
						throw new OutOfMemoryException("Out of memory executing command.");
					default:
						throw new ApplicationException ("Error: " + nError.ToString());
				}
			}
			
			// delete command object - prepared commands are destroyed outside Pipe
			SqlCeApi.SqlCmdDelete(m_pSqlCmd);
			m_pSqlCmd = IntPtr.Zero;

			// get the result - better work! and better still be S_OK
			RowsetInfo info;
			SqlCeApi.RowsetGetInfo(ptrRowset, out info);
			// A negative hr is a failure HRESULT. It is turned into a SqlCeException whose message
			// includes the decoded result.
			if (info.hr < 0)
			{
				HResult error = new HResult((uint)info.hr);
				// The exception reads the device's errors before the rowset is closed.
				SqlCeException exc = new SqlCeException(m_db.Pipe, "Error executing command: " + error.ToString());
				SqlCeApi.RowsetClose(pipe.PipePtr, ptrRowset);
				throw exc;
			}

			// save some stuff
			m_iIndex = info.iIndex;
			m_nRows = info.nRows;

			// create rowset object if we have any columns
			if (info.nColumns > 0)
			{
				rs = new SqlCeRowset(m_db, ptrRowset);
				m_iIndex = rs.InternalIndex;
			}
			else
			{
				SqlCeApi.RowsetClose(pipe.PipePtr, ptrRowset);
				rs = null;
			}

			// Null when the result has no columns, so callers must check before use; that rowset
			// handle is closed here. Otherwise the rowset handle belongs to the returned SqlCeRowset.
			return rs;
		}

		/// <summary>
		/// Builds a non-persistent command that returns no rowset. The native command stays in
		/// m_pSqlCmd until the next BuildCommand or Dispose. The count returned is also kept for
		/// RecordsAffected.
		/// </summary>
		public int Execute()
		{
			IntPtr			ptrRowset = IntPtr.Zero;

			Pipe pipe = m_db.Pipe;
			int nError = 0;

			// build the command
			BuildCommand(PersistCommand.No, ReturnRowset.No);
			
			// execute the command
			ptrRowset = SqlCeApi.SqlCmdExecute(pipe.PipePtr, m_pSqlCmd, ref nError);

			// check for Pipe failure
			if (ptrRowset == IntPtr.Zero)
			{
				switch(nError)
				{
					case 110:		// PIPE_EWRITE
						throw new PipeException("Error writing to Pipe");
					case 111:		// PIPE_ETIMEOUT
						throw new PipeException("Error waiting for command.");
					case 900:		// PIPE_EMEMORY
						throw new OutOfMemoryException("Out of memory executing command.");
					default:
						throw new ApplicationException ("Error: " + nError.ToString());
				}
			}
			
			// check hresult
			if (SqlCeApi.RowsetGetResult(ptrRowset) < 0)
				{
					SqlCeException exc = new SqlCeException(m_db.Pipe);
					SqlCeApi.RowsetClose(pipe.PipePtr, ptrRowset);
					throw exc;
				}

			// get row count from command result
			// Since we cannot execute SELECTs through this function, there is no conflict
			m_nRows = SqlCeApi.GetRowCount(ptrRowset);

			// close the command
			SqlCeApi.RowsetClose(pipe.PipePtr, ptrRowset);
			
			return m_nRows;
		}
	
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Also runs from the finalizer, with bDisposing false. The prepared statement index is
		/// destroyed only while a command handle is still held. ExecuteQuery clears that handle
		/// right after it executes.
		/// </summary>
		private void Dispose(bool bDisposing)
		{
			// check for and delete any SQL Command object
			if (m_pSqlCmd != IntPtr.Zero)
			{
				// delete command object - prepared commands are destroyed outside Pipe
				SqlCeApi.SqlCmdDelete(m_pSqlCmd);

				// command interface has been deleted
				m_pSqlCmd = IntPtr.Zero;

				// delete prepared command on server
				if (m_iIndex != -1)
					SqlCeApi.SqlCmdDestroy(m_db.Pipe.PipePtr, m_iIndex);
			}
		}
    }
}
