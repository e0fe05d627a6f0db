/*
 * Runs a table adapter fill on a new worker thread and reports back to the main form: the thread
 * records any exception and the elapsed milliseconds, then calls the form's EndLoadTableData
 * through Invoke, passing itself so the form reads DataTable, Exception and TotalTicks.
 */
using System;
using System.Data;
using System.Threading;

using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	public class ThreadAdapter
	{
		private SqlCeTableAdapter m_adapter;
		private MainForm	m_form;
		private DataTable 	m_dataTable = null;
		private int			m_nTick = 0;
		private int			m_nTotal = 0;
		private Exception	m_exc = null;
		
		public ThreadAdapter(SqlCeTableAdapter adapter, MainForm form)
		{
			m_adapter = adapter;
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
		/// Returns at once; the filled table is only ready when the form callback runs.
		/// </summary>
		public void Fill(DataTable table)
		{
			ThreadStart start;
			Thread	thd;
			
			start = new ThreadStart(AdapterFillThread);
			thd = new Thread(start);

			m_exc = null;
			m_dataTable = table;
			thd.Name = "AdapterFillThread";
			thd.Start();
		}
		
		private delegate void EndAdapterFill(ThreadAdapter ta);
			
		private void AdapterFillThread()
		{
			EndAdapterFill endFill;
			object[] param;
			
			endFill = new EndAdapterFill(m_form.EndLoadTableData);
			m_nTick = Environment.TickCount;
			try
			{
				m_adapter.Fill(m_dataTable);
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
				// Invoke blocks this thread until the form has handled the end of the load.
				m_form.Invoke(endFill, param);
			}
		}
		
	}
}
