/*
 * Row-updating event arguments with a Command typed as SqlCeCommand: the getter casts the base
 * value, and the setter stores a replacement in the base arguments.
 */
using System.Data;
using System.Data.Common;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public SqlCeRowUpdatingEventArgs(DataRow row, IDbCommand command, StatementType statementType, 
			DataTableMapping tableMapping) : base(row, command, statementType, tableMapping)
		{}

		public new SqlCeCommand Command
		{
			get {return (SqlCeCommand) base.Command;}
			set {base.Command = value;}
		}
	}
}
