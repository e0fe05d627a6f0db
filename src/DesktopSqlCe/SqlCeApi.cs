/*
 * Declares the native entry points of sscecon.dll as static P/Invoke methods, grouped into
 * commands, rowsets, browsing, pipes, databases, tables and licenses. Handles travel as raw IntPtr
 * values, so the caller owns each one and must pair every New or Open call with its Delete or
 * Close. In SqlCeCmd, a command is built with SqlCmdNew or SqlCmdNewText and filled with
 * SqlCmdAddParam. SqlCmdExecute then runs it over a pipe and returns a rowset handle, whose result
 * is read with RowsetGetInfo or RowsetGetResult before the pipe form of RowsetClose releases it.
 * CharSet.Unicode makes every string argument go across as UTF-16.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
   // SqlCe api imported functions
   internal class SqlCeApi
	{
      // SQL Command
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr SqlCommand(IntPtr pPipe, ref SQLCOMMAND pCmdDef, string strText, ref int nError);

      /// <summary>
      /// SqlCeCmd calls this instead of SqlCmdNewText when CommandText is empty. The SQLCOMMAND
      /// passed by ref carries the immediate, rowset and prepare flags plus the prepared index, so
      /// a command can be described without text. A zero return is raised by SqlCeCmd as an
      /// OutOfMemoryException.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr SqlCmdNew(ref SQLCOMMAND pCmdDef);

      /// <summary>
      /// Used when CommandText is non-empty. The returned handle goes to SqlCmdDelete after
      /// execution, before a rebuild, or in Dispose.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr SqlCmdNewText(ref SQLCOMMAND pCmdDef, string strText);

      /// <summary>
      /// Frees only the local command object. A prepared statement kept behind the pipe is removed
      /// separately through SqlCmdDestroy with its index.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void SqlCmdDelete(IntPtr pSqlCmd);

      /// <summary>
      /// Parameters are appended in collection order. For a null or DBNull value, SqlCeCmd passes a
      /// one-byte buffer with length 0 and ColumnStatus.IsNull, so the array is never empty.
      /// nMaxLength comes from the parameter's Size.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCmdAddParam(IntPtr pSqlCmd, byte[] data, int nLength, ColumnStatus status, int nMaxLength);

      /// <summary>
      /// Returns zero when the pipe fails, with nError set. SqlCeCmd maps 110 to a write error, 111
      /// to a timeout, 900 to out of memory and any other code to a generic error. A non-zero
      /// handle can still carry a failed HRESULT, which is checked afterwards.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr SqlCmdExecute(IntPtr pPipe, IntPtr pSqlCmd, ref int nError);

      /// <summary>
      /// Takes the pipe and the prepared index rather than a command handle. SqlCeCmd.Dispose calls
      /// it only when the index is not -1, its starting value before any query has run.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void SqlCmdDestroy(IntPtr pPipe, int iIndex);

      /// <summary>
      /// The single-handle form. SqlCeCmd closes its result rowsets through the pipe form below.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool RowsetClose(IntPtr pRowset);

      /// <summary>
      /// Gives the execution HRESULT. A negative value means failure, because the high bit of an
      /// HRESULT marks an error; Execute then builds a SqlCeException from the pipe and closes the
      /// rowset before throwing.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int RowsetGetResult(IntPtr pRowset);
	  
	  /// <summary>
	  /// Execute stores this count as RecordsAffected. For example, an UPDATE touching 3 rows makes
	  /// Execute return 3 and then close the rowset.
	  /// </summary>
	  [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
	  internal static extern int	GetRowCount				(IntPtr pRowset);

      // browsing
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int BrowseFiles(IntPtr pPipe, string strSpec, uint dwAttr);

      /// <summary>
      /// Takes a file index and no pipe handle, unlike BrowseFiles. The entry comes back through an
      /// out FILE_REC that the marshaller copies into managed memory after the call.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetBrowseList(int iFile, out FILE_REC fr);

      // Pipe
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr PipeNew();

      /// <summary>
      /// Frees a handle from PipeNew. PipeClose is declared separately, so ending a connection and
      /// freeing the pipe object are distinct steps.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void PipeDelete(IntPtr pPipe);

      /// <summary>
      /// Every PipeOpen variant takes a license handle from LicenseNew alongside the pipe from
      /// PipeNew.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeOpenRAPI(IntPtr pPipe, IntPtr pLicense);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeOpenLocal(IntPtr pPipe, IntPtr pLicense);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeOpenSerial(IntPtr pPipe, IntPtr pLicense, string strPort, int nBaudRate);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PortExists(int nPort);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int EnumeratePorts(IntPtr[] ports, int nPorts);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeOpenSocketByName(IntPtr pPipe, IntPtr pLicense, string strServer, int nPort);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeOpenSocketByAddr(IntPtr pPipe, IntPtr pLicense, string strServer, int nPort);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeClose(IntPtr pPipe);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void PipeEnableInstall(IntPtr pPipe, int bInstall);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeIsOpen(IntPtr pPipe);

      /// <summary>
      /// Returns a pending code and size through its ref arguments. This lets a caller allocate
      /// pData before calling PipeGetCommand; PipePeekError and PipeGetError pair up the same way
      /// for errors.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipePeekCommand(IntPtr pPipe, ref int nCode, ref int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipePeekError(IntPtr pPipe, ref int nCode, ref int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeGetCommand(IntPtr pPipe, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeGetError(IntPtr pPipe, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeWrite(IntPtr pPipe, int dwCode);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool PipeWaitFor(IntPtr pPipe, int dwCode);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeCountErrors(IntPtr pPipe);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int PipeCountCommands(IntPtr pPipe);

      /// <summary>
      /// SqlCeException receives the pipe in SqlCeCmd. ExecuteQuery and Execute both create it
      /// before closing the failed rowset, so the pipe is still usable for reading errors.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr PipeGetNextError(IntPtr pPipe);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void PipeSetTimeout(IntPtr pPipe, int nTimeout);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool ColumnRename(IntPtr pPipe, string strTable, string strOldColumn, string strNewColumn);

      // database
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr SqlCeDbNew();

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void SqlCeDbDelete(IntPtr pDb);

      /// <summary>
      /// Needs both a pipe and a database handle from SqlCeDbNew. The same database handle is later
      /// passed to SqlCeDbClose with the pipe and to SqlCeDbDelete on its own.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCeDbOpen(IntPtr pPipe, IntPtr pDb, string strFileName, string strPassword, bool bEncrypted, string strTempPath);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCeDbCreate(IntPtr pPipe, IntPtr pDb, string strFileName, string strPassword, bool bEncrypted, bool bOverwrite, string strTempPath);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCeDbClose(IntPtr pPipe, IntPtr pDb);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCeDbIsOpen(IntPtr pDb);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SqlCeDbGetVersion(IntPtr pDb);
      
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool IndexRename(IntPtr pPipe, string strTable, string strOldIndex, string strNewIndex);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableInsert(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableUpdate(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableDelete(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableIgnore(IntPtr pRowset);

      /// <summary>
      /// Sets a column by name from a byte buffer and its length. SetColumnValueI below does the
      /// same by column index, which GetColumnNo can supply from a name.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool SetColumnValueN(IntPtr pRowset, string strColName, byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool SetColumnValueI(IntPtr pRowset, int iColumn, byte[] pData, int nSize);

      /// <summary>
      /// SqlCeCmd closes through this form every rowset it does not hand to SqlCeRowset: after a
      /// negative HRESULT, when ExecuteQuery finds no columns, and after Execute has read the row
      /// count.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool RowsetClose(IntPtr pPipe, IntPtr pRowset);

      /// <summary>
      /// ExecuteQuery reads hr, iIndex, nRows and nColumns from the filled RowsetInfo. It keeps
      /// iIndex as the prepared index and wraps the handle in SqlCeRowset only when nColumns is
      /// above zero, after which the rowset object owns the handle.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool RowsetGetInfo(IntPtr pRowset, out RowsetInfo pRowsetInfo);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool MoveFirst(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool MoveLast(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool MoveNext(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool MovePrev(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool MoveBook(IntPtr pPipe, IntPtr pRowset, uint nBookmark);

      /// <summary>
      /// The caller sizes the COLUMNINFO array and passes its length. The Out attribute makes the
      /// filled entries copy back into the managed array after the call.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern uint GetColumnInfo(IntPtr pRowset, [Out] COLUMNINFO[] colInfo, int nColumns);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnInfoI(IntPtr pRowset, int iColumn, out COLUMNINFO pColInfo);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnDataN(IntPtr pRowset, string strColName, out COLUMNDATA pColData);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnDataI(IntPtr pRowset, int iColumn, out COLUMNDATA pColData);

      /// <summary>
      /// The caller supplies the buffer and its size. GetColumnLenI and GetColumnLenN return a
      /// column's length, which can be used to size that buffer first.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnValueI(IntPtr pRowset, int iColumn, byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnValueN(IntPtr pRowset, string strColName, byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool SetColumnLenN(IntPtr pRowset, string strColName, int nLength);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int GetColumnLenN(IntPtr pRowset, string strColName);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int GetColumnLenI(IntPtr pRowset, int iColumn);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr GetSchemaRowset(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetAllRows(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int GetNextRow(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetColumnNo(IntPtr pRowset, string strColumn, out int iColumn);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetRowData(IntPtr pPipe, IntPtr pRowset, int dwCode);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool SetRowData(IntPtr pPipe, IntPtr pRowset, int dwCode, bool bOkFail);

      /// <summary>
      /// SetSeekValueI and SetSeekStatusI set up key values on the rowset, and Seek then runs with
      /// the chosen options over the pipe. The seek values therefore need to be in place before
      /// Seek is called.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SetSeekValueI(IntPtr pRowset, int iColumn, byte[] pData, int nSize);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int SetSeekStatusI(IntPtr pRowset, uint status);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int Seek(IntPtr pPipe, IntPtr pRowset, uint dwSeekOptions);

      /// <summary>
      /// Returns a rowset handle for a table through an optional index name. That handle is
      /// released with TableClose on the same pipe.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr TableOpen(IntPtr pPipe, string strTable, string strIndex);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableClose(IntPtr pPipe, IntPtr pRowset);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool GetTableSchemaInfo(IntPtr pPipe, string strTable);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableRename(IntPtr pPipe, string strOldTable, string strNewTable);

      /// <summary>
      /// The column map is marked In and Out, so changes made on the native side are copied back
      /// into the managed array when the call returns.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool TableTransfer(IntPtr pPipe, ref SCHTableTransfer xfer, [In, Out] SCHColumnMap[] map);

      // license
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern IntPtr LicenseNew(string strUser, string strKey);

      /// <summary>
      /// Frees a handle from LicenseNew. Any pipe opened with that license keeps only the raw
      /// IntPtr, so the license is not freed for it automatically.
      /// </summary>
      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern void LicenseDelete(IntPtr pLicense);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern bool LicenseIsValid(IntPtr pLicense);

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int ExpireLeft();

      [DllImport ("sscecon.dll", CharSet=CharSet.Unicode)]
      internal static extern int ExpireValid();

	}
}
