/*
 * Copies rows from one device table to another through the pipe. Callers set the source and target
 * names, add column pairs with MapColumn, and then call Copy, which sends the transfer request
 * with the map and starts a background thread. That thread reads pipe messages until it sees Ok or
 * Fail, raising Progress for progress, completion and failure.
 */
using System;
using System.IO;
using System.Runtime;
using System.Threading;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeTableCopy 
	{
		const int MaxColumns = 256;

		SCHTableTransfer m_xfer = new SCHTableTransfer();
		/// <summary>
		/// Holds up to 256 mappings; only the first nColumns entries are in use, and their index
		/// fields start at -1.
		/// </summary>
		SCHColumnMap[] m_arrMap = new SCHColumnMap[MaxColumns];
		public SqlCeTableCopy()
		{
			m_xfer.nColumns = 0;
		}
		public string SourceName
		{
			get{return m_xfer.strTableSrc;}
			set{m_xfer.strTableSrc = value;}
		}
		public string TargetName
		{
			get{return m_xfer.strTableTgt;}
			set{m_xfer.strTableTgt = value;}
		}
		public void MapColumn(string strColSrc, string strColTgt){
			int i = m_xfer.nColumns;
			if(i==MaxColumns) throw new InvalidOperationException("Maximum number of column maps reached");
			m_arrMap[i].strColumnSrc = strColSrc;
			m_arrMap[i].strColumnTgt = strColTgt;
			m_arrMap[i].iColumnSrc = -1;
			m_arrMap[i].iColumnTgt = -1;
			m_xfer.nColumns++;
		}
		Pipe m_pipe = null;
		public void Copy(Pipe pipe)
		{
			ThreadStart s = new ThreadStart(CopyThread);
			Thread t = new Thread(s);

			m_pipe = pipe;
			// The request is sent before the thread starts, so if it fails the thread is never
			// started and no event is raised.
			if(SqlCeApi.TableTransfer(pipe.PipePtr, ref m_xfer, m_arrMap)==false){
				throw new PipeException("TransferTable failed.");
			}
			t.Name = "CopyTable";
			t.Start();
		}
		public event SqlCeTableCopyEventHandler Progress;
		/// <summary>
		/// Progress handlers run on this worker thread, not on the thread that called Copy; message
		/// codes other than Ok, Fail and Progress are ignored.
		/// </summary>
		void CopyThread()
		{
			bool fLoop = true;
			while(fLoop)
			{
				if(m_pipe.MessageCount>0){
					PipeMessage msg = m_pipe.Message;
					switch((CommandCode)msg.Code){
						default: break;
						case CommandCode.Ok:
							fLoop = false;
                            if(Progress==null) break;
                            Progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Done));
							break;
						case CommandCode.Fail:
							fLoop = false;
                            if(Progress==null) break;
                            Progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Error));
							break;
						case CommandCode.Progress:
							if(Progress==null) break;
                            Progress(this, new SqlCeTableCopyEventArgs(TableCopyStatus.Progress));
							break;
					}
				}
			}
		}
	}
    public class SqlCeTableCopyEventArgs : EventArgs
    {
        TableCopyStatus m_status = TableCopyStatus.Done;
        public SqlCeTableCopyEventArgs(TableCopyStatus status)
        {
            m_status = status;
        }
        public TableCopyStatus Status
        {
            get{return m_status;}
        }
    }
}
