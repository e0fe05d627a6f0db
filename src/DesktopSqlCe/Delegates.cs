/*
 * Event handler signatures for row load, row updating and updated, and table copy events, each
 * taking a sender and typed arguments.
 */
namespace Dallerex.DesktopSqlCe
{
	public delegate void SqlCeRowLoadedEventHandler(object sender, SqlCeRowLoadedEventArgs e);
	public delegate void SqlCeRowUpdatedEventHandler(object sender, SqlCeRowUpdatedEventArgs e);
	public delegate void SqlCeRowUpdatingEventHandler(object sender, SqlCeRowUpdatingEventArgs e);
	public delegate void SqlCeTableCopyEventHandler(object sender, SqlCeTableCopyEventArgs e);
}
