/*
 * Carries a row number and a row count as event data, set once by the constructor and exposed
 * read-only.
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	#region class SqlCeRowLoadedEventArgs

	public class SqlCeRowLoadedEventArgs: System.EventArgs
	{
		public SqlCeRowLoadedEventArgs(int nRowNumber, int nRowCount)
		{
			m_nRowNumber = nRowNumber;
			m_nRowCount = nRowCount;
		}

		public int RowNumber
		{
			get { return m_nRowNumber; }
		}

		public int RowCount
		{
			get { return m_nRowCount; }
		}

		/// <summary>
		/// The constructor always overwrites these zero initializers.
		/// </summary>
		private int m_nRowNumber = 0;
		private int m_nRowCount = 0;
	}

	#endregion // SqlCeRowLoadedEventArgs
}
