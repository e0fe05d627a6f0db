/*
 * Combo box value-change callback by row, and three message severity levels.
 */
namespace Dallerex.SqlCeConsole
{
	public delegate void ComboBoxValueChanged(int nRow, object oValue);

	public enum MessageStatus
	{
		Ok = 0,
		Warning = 1,
		Error = 2
	}
}
