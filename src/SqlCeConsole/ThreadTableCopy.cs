/*
 * Copies or alters a table: the constructor takes the source row count as progress maximum,
 * EditTable runs the edit dialog, and CopyTable creates the target and starts the copy. Progress
 * events move a counter shown on the form through Invoke; on Done an alter drops the old table
 * with its indexes and linked foreign keys, renames the temporary copy to the old name and reloads
 * the schema.
 */
using System;
using System.Data;
using System.Windows.Forms;

using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// AlterTable copies into a temporary table that later replaces the original; CopyTable copies
	/// to a new table name.
	/// </summary>
	public enum EditTableMode
	{
		AlterTable,
		CopyTable
	}
		

	public class ThreadTableCopy
	{
		private MainForm m_form;
		private SqlCeDatabase m_db;
		private SqlCeTable	  m_table;
		private EditTableMode m_editMode;
		private EditTableForm m_editForm;
		private int m_nProgPos;
		private int m_nProgMax;

		/// <summary>
		/// Opens the table only to read its row count as the progress maximum, e.g. 500 rows give a
		/// bar from 0 to 500.
		/// </summary>
		public ThreadTableCopy(MainForm form, SqlCeTable table, EditTableMode editMode)
		{
			m_form = form;
			m_table = table;
			m_db = table.Database;
			m_editMode = editMode;
			m_editForm = new EditTableForm();
			SqlCeRowset rowset = table.Open();
			m_nProgMax = rowset.RowCount;
			m_nProgPos = 0;
			rowset.Close();
		}
		
		/// <summary>
		/// Must run before CopyTable, which reads the create command, table names and column map
		/// from this dialog; returns true only when the dialog ends with OK.
		/// </summary>
		public bool EditTable()
		{
			switch(m_editMode)
			{
				case EditTableMode.AlterTable:
					m_editForm.AlterTable = m_table;
					break;
				case EditTableMode.CopyTable:
					m_editForm.CopyTable = m_table;
					break;
				default:
					break;
			}
			if (m_editForm.ShowDialog(m_form) == DialogResult.OK)
				return true;
			else
				return false;
		}
		
		public void CopyTable()
		{
			string cmdText = m_editForm.CreateCommand;
			SqlCeCmd cmd = new SqlCeCmd(m_db, cmdText);
			SqlCeTableCopy tblCopy = new SqlCeTableCopy();
			
			m_form.Cursor = Cursors.WaitCursor;
			tblCopy.Progress += new SqlCeTableCopyEventHandler(tblCopy_Progress);
			tblCopy.SourceName = m_table.Name;
			if (m_editMode == EditTableMode.AlterTable)
				tblCopy.TargetName = m_editForm.TmpName;
			else
				tblCopy.TargetName = m_editForm.TableName;
				
			// Each row maps a source column ColIni to a target column Column; a non-string value
			// in either field throws before the try block.
			foreach (DataRow dr in m_editForm.ColumnData.Rows)
			{
				string colIni = (string) dr["ColIni"];
				string col = (string) dr["Column"];
				tblCopy.MapColumn(colIni, col);
			}
			try
			{
				// The target table must exist before the copy starts, so the create command runs
				// first.
				cmd.Execute();
				tblCopy.Copy(m_db.Pipe);
			}
			catch (Exception exc)
			{
				// A failure of the create or the start of the copy is logged and the wait cursor
				// reset. TerminateCopy is not called: nothing was copied to swap in.
				m_form.MessageList.Add(exc);
				m_form.Cursor = Cursors.Default;
			}
		}
		
		private delegate void DoProgress(int nPos, int nMax);
		
		/// <summary>
		/// After Done or Error both counters go to zero, so the form receives 0 of 0 once the copy
		/// ends.
		/// </summary>
		private void tblCopy_Progress(object sender, SqlCeTableCopyEventArgs e)
		{
			switch(e.Status)
			{
				case TableCopyStatus.Done:
					TerminateCopy();
					m_nProgPos = 0;
					m_nProgMax = 0;
					break;
				case TableCopyStatus.Error:
					GenerateException();
					m_nProgPos = 0;
					m_nProgMax = 0;
					break;				
				case TableCopyStatus.Progress:
					m_nProgPos++;
					break;
			}
			SetProgress();
		}
		
		private void SetProgress()
		{
			DoProgress doProg;
			object[] param;
			
			doProg = new DoProgress(m_form.Progress);
			param = new object[2];
			param[0] = m_nProgPos;
			param[1] = m_nProgMax;
			m_form.Invoke(doProg, param);
		}
		
		private delegate void ShowException(Exception exc);
		
		private void GenerateException()
		{
			SqlCeException exc = new SqlCeException(m_db.Pipe);
			ShowException showExc = new ShowException(m_form.ShowException);
			object[] param;
			param = new object[1];
			param[0]= exc;
			m_form.Invoke(showExc, param);
		}
		
		private delegate void PopulateTree();
		private void TerminateCopy()
		{
			PopulateTree populateTree = new PopulateTree(m_form.PopulateTree);

			if (m_editMode == EditTableMode.AlterTable)
			{
				SqlCeTable	 tmpTable = new SqlCeTable(m_db, m_editForm.TmpName);
				SqlCeCmd     cmd = new SqlCeCmd(m_db);
				try
				{
					// Drop constraints and the old table
					m_nProgMax += DisconnectTable(m_table);
					cmd.CommandText = m_table.DropCommand;
					cmd.Execute();
					// Rename the new table to the old name
					tmpTable.Name = m_table.Name;
					// Alter Column Definition has several limitations, some
					// of which are not compatible with SqlCeTableCopy
					// In particular, we do not recreate Foreign Keys here.
					m_db.ReconnectTable(m_table);
					m_table.LoadSchema();
				}
				catch (Exception exc)
				{
					ShowException showExc = new ShowException(m_form.ShowException);
					object[] oParam;
					oParam = new object[1];
					oParam[0] = exc;
					m_form.Invoke(showExc, oParam);
				}
			}
			m_form.Invoke(populateTree);
			m_form.Cursor = Cursors.Default;
		}

		private int DisconnectTable(SqlCeTable table)
		{
			// Drops each foreign key in other tables that references this table, matched by name
			// ignoring case, then its own foreign keys and indexes, returning the number of drop
			// commands run; e.g. 2 referencing keys, 1 own key and 3 indexes give 6.
			SqlCeCmd cmd = new SqlCeCmd(m_db);
			int nCnt = 0;
			
			foreach (SqlCeTable tbl in m_db.Tables)
			{
				if (tbl != table)
				{
					// A table with no columns loaded gets its schema loaded first so its foreign
					// keys can be checked.
					if (tbl.Columns.Count == 0)
						tbl.LoadSchema();
					foreach (SqlCeForeignKey fkey in tbl.ForeignKeys)
					{
						if (fkey.RefTable.Name.ToLower() == table.Name.ToLower())
						{
							cmd.CommandText = fkey.DropCommand;
							cmd.Execute();
							nCnt++;
						}
					}
				}					
			}
			
			foreach (SqlCeForeignKey frgnKey in table.ForeignKeys)
			{
				cmd.CommandText = frgnKey.DropCommand;
				cmd.Execute();
				nCnt++;
			}
			foreach (SqlCeIndex index in table.Indexes)
			{
				cmd.CommandText = index.DropCommand;
				cmd.Execute();
				nCnt++;
			}
			return nCnt;
		}

		// Not used anymore, limitations on command text make Alter Table
		// unreliable
		private void ReconnectTable(SqlCeTable table)
		{
			// Recreates the table's indexes, then other tables' foreign keys referencing it, then
			// its own foreign keys, moving the progress bar one step per command.
			SqlCeCmd cmd = new SqlCeCmd(m_db);
			
			foreach (SqlCeIndex index in table.Indexes)
			{
				cmd.CommandText = index.CreateCommand;
				cmd.Execute();
				m_nProgPos++;
				SetProgress();
			}
			foreach (SqlCeTable tbl in m_db.Tables)
			{
				if (tbl.Name.ToLower() != table.Name.ToLower())
				{
					foreach (SqlCeForeignKey frgnKey in tbl.ForeignKeys)
					{
						if (frgnKey.RefTable == table)
						{
							cmd.CommandText = frgnKey.CreateCommand;
							cmd.Execute();
							m_nProgPos++;
							SetProgress();
						}
					}
				}
			}
			foreach (SqlCeForeignKey frgnKey in table.ForeignKeys)
			{
				cmd.CommandText = frgnKey.CreateCommand;
				cmd.Execute();
				m_nProgPos++;
				SetProgress();
			}
			
		}
	}
}
