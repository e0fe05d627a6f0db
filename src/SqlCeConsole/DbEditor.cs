/*
 * Runs a database editing session from the main form. It connects a Pipe over the transport picked
 * in a connection dialog, creates or opens a SqlCeDatabase file through it, and mirrors the file's
 * schema into the form's TreeView. Each schema change (table, index, column, foreign key) shows a
 * dialog or a Yes/No confirmation first. It then runs the SQL text supplied by that dialog or
 * schema object through SqlCeCmd and sends any exception to the MessageList. The wait cursor is
 * shown around slow steps, and most changes end by rebuilding the tree.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
	public class DbEditor
	{
		/// <summary>
		/// One connection shared by every SqlCeDatabase built here. FileNew and FileOpen open it
		/// only when it is closed, and close it when file selection is cancelled.
		/// </summary>
		private Dallerex.DesktopSqlCe.Pipe m_pipe = null;
		/// <summary>
		/// The constructor's instance lets Close work before any file is chosen; FileNew and
		/// FileOpen replace it once a file is picked.
		/// </summary>
		private SqlCeDatabase m_db = null;
		/// <summary>
		/// Entries are keyed by table name: DropTable removes the entry whose name matches the
		/// dropped table.
		/// </summary>
		private DataSet m_dataSet = new DataSet();
		private TreeView m_tree = null;
		private TreeNode m_nodeSel = null;
		private MessageList m_msgList = null;
		private MainForm m_form = null;

		public DbEditor(MainForm form, Pipe pipe)
		{
			m_form = form;
			m_pipe = pipe;
			m_db = new SqlCeDatabase(pipe);
			m_tree = form.TreeView;
			m_msgList = form.MessageList;
		}

		/// <summary>
		/// Closes the database and empties the tree; the pipe is not closed here.
		/// </summary>
		public void Close()
		{
			m_db.Close();
			m_tree.Nodes.Clear();
		}

		public SqlCeDatabase Database
		{
			get
			{
				return m_db;
			}
		}

		public DataSet DataSet
		{
			get
			{
				return m_dataSet;
			}
		}

		public TreeNode SelectedNode
		{
			get
			{
				return m_nodeSel;
			}
			set
			{
				m_nodeSel = value;
			}
		}

		public MessageList MessageList
		{
			get
			{
				return m_msgList;
			}
		}
		/// <summary>
		/// Shows the connection dialog and then the file dialog, and returns true only when Create
		/// succeeds. Cancelling the connection dialog returns false before the pipe is touched; a
		/// connection exception is logged and also returns false.
		/// </summary>
		public bool FileNew()
		{
			DialogResult result;

			ConnectionForm confForm = new ConnectionForm();
			// Places the dialog 24 pixels right of and below the main form's corner, e.g. a form
			// at (100,50) gives (124,74).
			confForm.Location = new System.Drawing.Point(m_form.Location.X + 24, m_form.Location.Y + 24);
			confForm.Size = new System.Drawing.Size(232, 288);
			result = confForm.ShowDialog(m_form);
			if (result == DialogResult.Cancel)
			{
				return false;
			}

			// When the pipe is already open, the transport chosen in the dialog is ignored and the
			// existing connection is reused.
			if (!m_pipe.IsOpen)
			{
				m_form.Cursor = Cursors.WaitCursor;
				try
				{
					// Only the first true flag is acted on. If none is true, nothing is opened and
					// the flow still goes on to file selection.
					if (confForm.UseRapi)
					{
						m_pipe.OpenRAPI();
					}
					else if (confForm.UseSockets)
					{
						m_pipe.OpenSocket(confForm.Address, confForm.Port);
					}
					else if (confForm.UseLocal)
					{
						m_pipe.OpenLocal();
					}
					else if (confForm.UseSerial)
					{
						// Adds the Win32 device prefix, so a port named COM3 is opened as
						// \\.\COM3.
						m_pipe.OpenSerial(@"\\.\" + confForm.SerialPort, confForm.BaudRate);
					}
				}
				catch (Exception ex)
				{
					m_form.Cursor = Cursors.Default;
					m_msgList.Add(ex);
					return false;
				}
				m_form.Cursor = Cursors.Default;
			}

			bool bret = false;
			// The form is built with true here and with false in FileOpen.
			SelectFileForm formFile = new SelectFileForm(m_pipe, true);
			formFile.Location = new System.Drawing.Point(m_form.Location.X + 24, m_form.Location.Y + 24);
			result = formFile.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				m_form.Cursor = Cursors.WaitCursor;

				// The file settings must all be copied onto the new instance before Create is
				// called.
				m_db = new SqlCeDatabase(m_pipe);
				m_db.FileName = formFile.FileName;
				m_db.Password = formFile.Password;
				m_db.Encrypted = formFile.Encrypted;
				m_db.TempPath = formFile.TempPath;

				// The tree is rebuilt only after a successful create; on failure the old tree
				// stays as it was.
				if (m_db.Create(true))
				{
					m_form.Cursor = Cursors.WaitCursor;
					PopulateTree();
					m_msgList.AddMessage(MessageStatus.Ok, "Database", "Database created");
					bret = true;
				}
				else
				{
					m_msgList.AddMessage(MessageStatus.Error, "Database", "Database not created");
				}
				m_form.Cursor = Cursors.Default;

			}
			else
			{
				// Cancelling file selection closes the pipe, even if it was already open before
				// this call.
				if (m_pipe.IsOpen)
				{
					m_pipe.Close();
				}
			}
			return bret;
		}

		/// <summary>
		/// Follows the same steps as FileNew, but restores the previous cursor rather than the
		/// default, calls Open instead of Create, and for local connections shows a standard file
		/// picker first.
		/// </summary>
		public bool FileOpen()
		{
			DialogResult result;

			bool bret = false;
			ConnectionForm confForm = new ConnectionForm();
			confForm.Location = new System.Drawing.Point(m_form.Location.X + 24, m_form.Location.Y + 24);
			confForm.Size = new System.Drawing.Size(232, 288);
			result = confForm.ShowDialog(m_form);
			if (result == DialogResult.Cancel)
			{
				return false;
			}

			if (!m_pipe.IsOpen)
			{
				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;
				try
				{
					if (confForm.UseRapi)
					{
						m_pipe.OpenRAPI();
					}
					else if (confForm.UseSockets)
					{
						m_pipe.OpenSocket(confForm.Address, confForm.Port);
					}
					else if (confForm.UseLocal)
					{
						m_pipe.OpenLocal();
					}
					else if (confForm.UseSerial)
					{
						// As in FileNew, the chosen port name is used as it is.
						m_pipe.OpenSerial(@"\\.\" + confForm.SerialPort, confForm.BaudRate);
					}
				}
				catch (Exception ex)
				{
					m_form.Cursor = cursorPrev;
					m_msgList.Add(ex);
					return false;
				}
				m_form.Cursor = cursorPrev;
			}


			SelectFileForm formFile = new SelectFileForm(m_pipe, false);
			// If the local file picker is cancelled, SelectFileForm is still shown, just without a
			// preset file name.
			if (confForm.UseLocal)
			{
				OpenFileDialog dlg = new OpenFileDialog();
				dlg.DefaultExt = "sdf";
				dlg.Filter = "SQL Compact Edition|*.sdf|All files|*.*";
				dlg.Title = "Select SQL Compact Edition database";
				DialogResult dlgResult = dlg.ShowDialog();
				if (dlgResult == DialogResult.OK)
				{
					formFile.FileName = dlg.FileName;
				}
			}
			formFile.Location = new System.Drawing.Point(m_form.Location.X + 24, m_form.Location.Y + 24);
			result = formFile.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				m_db = new SqlCeDatabase(m_pipe);
				m_db.FileName = formFile.FileName;
				m_db.Password = formFile.Password;
				m_db.Encrypted = formFile.Encrypted;
				m_db.TempPath = formFile.TempPath;

				if (m_db.Open())
				{
					Cursor cursorPrev = m_form.Cursor;
					m_form.Cursor = Cursors.WaitCursor;
					PopulateTree();
					m_msgList.AddMessage(MessageStatus.Ok, "Database", "Database opened");
					m_form.Cursor = cursorPrev;
					bret = true;
				}
				else
				{
					m_msgList.AddMessage(MessageStatus.Error, "Database", "Database not opened");
				}
			}
			else
			{
				if (m_pipe.IsOpen)
				{
					m_pipe.Close();
				}
			}
			return bret;
		}

		/// <summary>
		/// Throws away and rebuilds the whole tree from a fresh LoadSchema. The root is labelled
		/// with the file name and tagged with DatabaseProps; it has one child per table, tagged
		/// with a TableEditor for that table.
		/// </summary>
		public void PopulateTree()
		{
			Cursor cursorPrev = m_form.Cursor;
			m_form.Cursor = Cursors.WaitCursor;
			m_tree.Nodes.Clear();

			m_db.LoadSchema();

			TreeNode nodeDB = m_tree.Nodes.Add(m_db.FileName);
			nodeDB.Tag = new DatabaseProps(m_db);

			int i;
			for (i = 0; i < m_db.Tables.Count; i++)
			{
				SqlCeTable table = m_db.Tables[i];
				// Image indexes 1 and 2 are the unselected and selected images of a table node.
				TreeNode nodeTbl = new TreeNode(table.Name, 1, 2);
				TreeNode nodeTemp = new TreeNode("*", 1, 2); // bogus node so the +
				// sign will appear

				nodeTbl.Tag = new TableEditor(this, table);
				// Table contents are not loaded here; the placeholder child is the only child a
				// table node gets in this method.
				nodeTbl.Nodes.Add(nodeTemp);
				nodeDB.Nodes.Add(nodeTbl);
			}
			nodeDB.Expand();
			m_form.Cursor = cursorPrev;
		}
		/// <summary>
		/// The tree is rebuilt in finally, so it reflects the database even after a failed CREATE.
		/// Only SqlCeException is caught; other exceptions pass up after the cursor is restored.
		/// </summary>
		public void CreateTable()
		{
			EditTableForm formTable = new EditTableForm();
			if (formTable.ShowDialog(m_form) == DialogResult.OK)
			{
				string sqlCmd = formTable.CreateCommand;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				try
				{
					cmdCreate.Execute();
				}
				catch (SqlCeException ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		/// <summary>
		/// The copy runs only when the edit dialog returns true; the tree is not refreshed by this
		/// method.
		/// </summary>
		public void EditTable(SqlCeTable table, EditTableMode editMode)
		{
			ThreadTableCopy copyTable = new ThreadTableCopy(m_form, table, editMode);
			if (copyTable.EditTable() == true)
			{
				copyTable.CopyTable();
			}
		}

		/// <summary>
		/// Returns true only when the user confirms and the DROP runs without an exception; the
		/// matching cached DataTable is then removed too. The tree is not rebuilt here, unlike the
		/// other drops.
		/// </summary>
		public bool DropTable(SqlCeTable table)
		{
			string message = "Are you sure you want to DROP table " + table.Name + "?";
			DialogResult result;
			bool bRet = false;
			result = MessageBox.Show(m_tree, message, "Warning",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
			{
				string sqlCmd = table.DropCommand;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;
				try
				{
					cmdCreate.Execute();
					if (m_dataSet.Tables.Contains(table.Name))
					{
						m_dataSet.Tables.Remove(table.Name);
					}
					bRet = true;
				}
				catch (Exception ex)
				{
					bRet = false;
					m_msgList.Add(ex);
				}
				finally
				{
					m_form.Cursor = cursorPrev;
				}
			}
			return bRet;
		}

		public void CreateIndex(SqlCeTable table)
		{
			EditIndexForm formIndex = new EditIndexForm();
			// Columns are loaded lazily. A table whose column list is empty is reloaded each time
			// this runs, so the form always gets columns to choose from.
			if (table.Columns.Count == 0)
			{
				table.LoadSchema();
			}
			formIndex.Table = table;
			DialogResult result = formIndex.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				string sqlCmd = formIndex.CreateCommand;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				try
				{
					cmdCreate.Execute();
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		/// <summary>
		/// The old index is dropped before the new definition is created, both through one command
		/// object. An exception at either step stops the sequence and is reported, and the tree is
		/// then rebuilt to show the result.
		/// </summary>
		public void EditIndex(SqlCeIndex index)
		{
			EditIndexForm formIndex = new EditIndexForm();
			formIndex.Index = index;
			DialogResult result = formIndex.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				try
				{
					SqlCeCmd cmdCreate = new SqlCeCmd(m_db);
					cmdCreate.CommandText = index.DropCommand;
					cmdCreate.Execute();
					cmdCreate.CommandText = formIndex.CreateCommand;
					cmdCreate.Execute();
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		/// <summary>
		/// Runs the index's own DROP text after a Yes answer, then rebuilds the tree whether or not
		/// it succeeded.
		/// </summary>
		public void DropIndex(SqlCeIndex index)
		{
			string message = "Are you sure you want to DROP INDEX " + index.Name + "?";
			DialogResult result;
			result = MessageBox.Show(m_tree, message, "Warning",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
			{
				string sqlCmd = index.DropCommand;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;
				try
				{
					cmdCreate.Execute();
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		public void DropColumn(SqlCeColumn column)
		{
			string message = "Are you sure you want to DROP COLUMN " + column.Name + "?";
			DialogResult result;
			result = MessageBox.Show(m_tree, message, "Warning",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
			{
				string sqlCmd = column.DropCommand;
				// The name is copied before the DROP runs and is used in the success message.
				string name = column.Name;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;
				try
				{
					cmdCreate.Execute();
					m_msgList.AddMessage(MessageStatus.Ok, "Dropped column", name);
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}

		}

		/// <summary>
		/// Loads columns lazily in the same way as CreateIndex, before the foreign key form sees
		/// the table.
		/// </summary>
		public void CreateForeignKey(SqlCeTable table)
		{
			if (table.Columns.Count == 0)
			{
				table.LoadSchema();
			}
			EditForeignKeyForm formFK = new EditForeignKeyForm(m_db);
			formFK.Table = table;
			DialogResult result = formFK.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				string sqlCmd = formFK.CreateCommand;
				SqlCeCmd cmdCreate = new SqlCeCmd(m_db, sqlCmd);

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				try
				{
					cmdCreate.Execute();
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		/// <summary>
		/// Uses the same drop-then-create order as EditIndex. The form is given both the key and
		/// its table so it opens with the current definition filled in.
		/// </summary>
		public void EditForeignKey(SqlCeForeignKey fk)
		{
			EditForeignKeyForm formFK = new EditForeignKeyForm(m_db);
			formFK.Table = fk.Table;
			formFK.ForeignKey = fk;
			DialogResult result = formFK.ShowDialog(m_form);
			if (result == DialogResult.OK)
			{
				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				SqlCeCmd cmd = new SqlCeCmd(m_db, fk.DropCommand);
				try
				{
					cmd.Execute();
					cmd.CommandText = formFK.CreateCommand;
					cmd.Execute();
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}

		/// <summary>
		/// Confirms, drops the key, logs its name on success, and rebuilds the tree in finally.
		/// </summary>
		public void DropForeignKey(SqlCeForeignKey fk)
		{
			string message = "Are you sure you want to DROP FOREIGN KEY " + fk.Name + "?";
			DialogResult result;
			result = MessageBox.Show(m_tree, message, "Warning",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
			if (result == DialogResult.Yes)
			{
				string cmd = fk.DropCommand;
				string name = fk.Name;

				Cursor cursorPrev = m_form.Cursor;
				m_form.Cursor = Cursors.WaitCursor;

				SqlCeCmd sqlCmd = new SqlCeCmd(m_db, cmd);
				try
				{
					sqlCmd.Execute();
					m_msgList.AddMessage(MessageStatus.Ok, "Dropped FOREIGN KEY", name);
				}
				catch (Exception ex)
				{
					m_msgList.Add(ex);
				}
				finally
				{
					PopulateTree();
					m_form.Cursor = cursorPrev;
				}
			}
		}
	}
}
