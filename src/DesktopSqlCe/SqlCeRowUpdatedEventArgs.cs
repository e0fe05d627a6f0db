/*
 * Row-updated event arguments whose Command property returns the base command cast to
 * SqlCeCommand, hiding the IDbCommand version.
 */
using System.Data;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeRowUpdatedEventArgs : RowUpdatedEventArgs
	{
		public SqlCeRowUpdatedEventArgs(DataRow row, IDbCommand command, StatementType statementType, 
			DataTableMapping tableMapping) : base(row, command, statementType, tableMapping)
		{}
		
		public new SqlCeCommand Command
		{
			get {return (SqlCeCommand) base.Command;}
		}
	}
}
