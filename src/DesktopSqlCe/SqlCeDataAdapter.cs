/*
 * Connects SqlCeCommand objects to the DbDataAdapter fill and update machinery. Every path that
 * stores a command also sets its Returns flag: Data for the select command, and Nothing for
 * insert, update and delete. The typed properties and the IDbDataAdapter properties share the same
 * four fields. Row events are kept in the component's Events list under two static keys and raised
 * with SqlCe-specific argument types.
 */
using System.Data;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter
	{
		private SqlCeCommand m_cmdSelect = null;
		private SqlCeCommand m_cmdInsert = null;
		private SqlCeCommand m_cmdUpdate = null;
		private SqlCeCommand m_cmdDelete = null;

		/// <summary>
		/// All instances share these key objects, while each adapter keeps its own Events list
		/// under them.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();
	
		public SqlCeDataAdapter()
		{}
	
		public SqlCeDataAdapter(SqlCeCommand selectCommand)
		{
			m_cmdSelect = selectCommand;
			// Setting Returns needs a non-null command; a null argument throws
			// NullReferenceException here, as it does in each setter below.
			m_cmdSelect.Returns = CommandReturns.Data;
		}
	
		public SqlCeDataAdapter(string strSelect, SqlCeConnection connection)
		{
			m_cmdSelect = new SqlCeCommand(strSelect, connection);
			m_cmdSelect.Returns = CommandReturns.Data;
		}
	
		public SqlCeDataAdapter(string strSelect, string strConnection)
		{
			// The adapter builds its own connection from the string and does not open it here.
			SqlCeConnection conn = new SqlCeConnection(strConnection);
			m_cmdSelect = new SqlCeCommand(strSelect, conn);
			m_cmdSelect.Returns = CommandReturns.Data;
		}
		
		public SqlCeCommand SelectCommand
		{
			get {return m_cmdSelect;}
			set
			{
				m_cmdSelect = value;
				m_cmdSelect.Returns = CommandReturns.Data;
			}
		}

		public SqlCeCommand InsertCommand
		{
			get {return m_cmdInsert;}
			set 
			{
				m_cmdInsert = value;
				m_cmdInsert.Returns = CommandReturns.Nothing;
			}
		}

		public SqlCeCommand UpdateCommand
		{
			get {return m_cmdUpdate;}
			set 
			{
				m_cmdUpdate = value;
				m_cmdUpdate.Returns = CommandReturns.Nothing;
			}
		}

		public SqlCeCommand DeleteCommand
		{
			get {return m_cmdDelete;}
			set 
			{
				m_cmdDelete = value;
				m_cmdDelete.Returns = CommandReturns.Nothing;
			}
		}
		
		override protected RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, 
			IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			// DbDataAdapter.Update builds its event arguments through these overrides, which lets
			// OnRowUpdated and OnRowUpdating cast them to the SqlCe types.
			return new SqlCeRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		override protected RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, 
			IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
		{
			return new SqlCeRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		override protected void OnRowUpdated(RowUpdatedEventArgs value) 
		{
			// Events yields null when no handler was added, so the raise is skipped.
			SqlCeRowUpdatedEventHandler handler = (SqlCeRowUpdatedEventHandler) Events[EventRowUpdated];
			if (null != handler) 
			{
				handler(this, (SqlCeRowUpdatedEventArgs) value);
			}
		}
		
		override protected void OnRowUpdating(RowUpdatingEventArgs value)
		{
			SqlCeRowUpdatingEventHandler handler = (SqlCeRowUpdatingEventHandler) Events[EventRowUpdating];
			if (null != handler) 
			{
				handler(this, (SqlCeRowUpdatingEventArgs) value);
			}
		}

		/// <summary>
		/// Handlers are combined in the Events list rather than in a field, so removing one handler
		/// leaves the others in place.
		/// </summary>
		public event SqlCeRowUpdatingEventHandler RowUpdating 
		{
			add 
			{
				Events.AddHandler(EventRowUpdating, value);
			}
			remove 
			{
				Events.RemoveHandler(EventRowUpdating, value);
			}
		}

		public event SqlCeRowUpdatedEventHandler RowUpdated 
		{
			add 
			{
				Events.AddHandler(EventRowUpdated, value);
			}
			remove 
			{
				Events.RemoveHandler(EventRowUpdated, value);
			}
		}
		
		#region IDbDataAdapter implementation

		IDbCommand IDbDataAdapter.UpdateCommand
		{
			get {return m_cmdUpdate;}
			set 
			{
				// The cast throws InvalidCastException for any command that is not a SqlCeCommand.
				m_cmdUpdate = (SqlCeCommand) value;
				m_cmdUpdate.Returns = CommandReturns.Nothing;
			}
		}

		IDbCommand IDbDataAdapter.SelectCommand
		{
			get {return m_cmdSelect;}
			set
			{
				m_cmdSelect = (SqlCeCommand) value;
				m_cmdSelect.Returns = CommandReturns.Data;
			}
		}

		IDbCommand IDbDataAdapter.DeleteCommand
		{
			get {return m_cmdDelete;}
			set 
			{
				m_cmdDelete = (SqlCeCommand) value;
				m_cmdDelete.Returns = CommandReturns.Nothing;
			}
		}

		IDbCommand IDbDataAdapter.InsertCommand
		{
			get {return m_cmdInsert;}
			set 
			{
				m_cmdInsert = (SqlCeCommand) value;
				m_cmdInsert.Returns = CommandReturns.Nothing;
			}
		}
		#endregion
	}
}
