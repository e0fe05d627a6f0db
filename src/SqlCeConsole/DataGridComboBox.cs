using System.Windows.Forms;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// The drop-down list that DataGridComboBoxColumn hosts over the cell being edited.
	/// </summary>
	public class DataGridComboBox : ComboBox
	{
		public DataGridComboBox()
		{
			Visible = false;
		}
	}
}
