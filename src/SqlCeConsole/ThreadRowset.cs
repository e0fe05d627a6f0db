/*
 * Loads a rowset into a DataTable on a new worker thread, records any exception and elapsed
 * milliseconds, then hands itself to the form's EndLoadRowsetData through Invoke.
 */
using System;
using System.Data;
using System.Threading;

using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	public class ThreadRowset
	{
		private MainForm	m_form;
		private SqlCeRowset m_rowset = null;
		private DataTable 	m_dataTable = null;
		private int			m_nTick = 0;
		private int			m_nTotal = 0;
		private Exception	m_exc = null;
		
		public ThreadRowset(SqlCeRowset rowset, MainForm form)
		{
			m_rowset = rowset;
			m_form = form;
		}

		public Exception Exception
		{
			get 
			{
				return m_exc;
			}
		}

		public int TotalTicks
		{
			get 
			{
				return m_nTotal;
			}
		}

		public DataTable DataTable
		{
			get 
			{
				return m_dataTable;
			}
		}

		/// <summary>
		/// Returns at once; read DataTable and Exception only in the form callback.
		/// </summary>
		public void Fill(DataTable table)
		{
			ThreadStart start;
			Thread	thd;
			
			start = new ThreadStart(RowsetFillThread);
			thd = new Thread(start);

			m_exc = null;
			m_dataTable = table;
			thd.Name = "RowsetFillThread";
			thd.Start();
		}
		
		private delegate void EndRowsetFill(ThreadRowset tr);
			
		private void RowsetFillThread()
		{
			EndRowsetFill endFill;
			object[] param;
			
			endFill = new EndRowsetFill(m_form.EndLoadRowsetData);
			m_nTick = Environment.TickCount;
			try
			{
				m_rowset.LoadDataTable(m_dataTable);
			}
			catch (Exception exc)
			{
				m_exc = exc;
			}
			finally
			{
				param = new object[1];
				param[0] = this;
				m_nTotal = Environment.TickCount - m_nTick;
				m_form.Invoke(endFill, param);
				// Invoke is synchronous, so the rowset is closed only after the form callback
				// returns, and it is closed whether or not the load failed.
				m_rowset.Close();
			}
		}
		
	}
}
