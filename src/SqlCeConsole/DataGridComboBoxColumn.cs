using System;
using System.Windows.Forms;
using System.Drawing;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// Hosts a drop-down list over the cell being edited, in place of the column's text box, and
	/// writes the chosen text back to the row.
	/// </summary>
	public class DataGridComboBoxColumn : DataGridTextBoxColumn
	{
		private DataGridComboBox	m_comboBox;
		private bool				m_bIsEditing = false;
		private CurrencyManager		m_source = null;
		private int					m_nRowNum = 0;
		private ComboBoxValueChanged m_comboValueChanged = null;

		public DataGridComboBoxColumn()
		{
				m_comboBox		   = new DataGridComboBox();
				m_comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				m_comboBox.Leave	  += new System.EventHandler(this.comboBox_Leave);
				m_comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
				m_comboBox.SelectionChangeCommitted += new System.EventHandler(this.comboBox_SelectionChangeCommitted);
		}

		public DataGridComboBox ComboBox
		{
			get
			{
				return m_comboBox;
			}
		}

		public ComboBoxValueChanged ComboBoxValueChanged
		{
			get
			{
				return m_comboValueChanged;
			}
			set
			{
				m_comboValueChanged = value;
			}
		}

		protected override void Edit(CurrencyManager source,	int rowNum,	System.Drawing.Rectangle bounds,bool readOnly,string instantText,bool cellIsVisible)
		{
			base.TextBox.Parent.PointToScreen(bounds.Location);

			// Edit can be called again while the list is already shown; the flag makes those calls
			// no-ops until Commit, ConcedeFocus or Leave clears it.
			if (m_bIsEditing) return;

			m_bIsEditing = true;

			// The list is added to the grid's controls once, on the first edit, and reused for
			// every later cell.
			if(!DataGridTableStyle.DataGrid.Controls.Contains(m_comboBox))
			{
				DataGridTableStyle.DataGrid.Controls.Add(m_comboBox);
			}

			Point orgin = bounds.Location;

			m_source    = source;
			m_nRowNum   = rowNum;

			// Get the cell value
			object cellValue = this.GetColumnValueAtRow(source, rowNum);

			// Set the parent and position
			m_comboBox.Parent	 = base.TextBox.Parent;
			m_comboBox.Location  = orgin;
			m_comboBox.Size      = new Size(bounds.Size.Width, bounds.Size.Height);
			// A null cell shows as empty text. Because the style is DropDownList, text that
			// matches no item leaves nothing selected.
			m_comboBox.Text      = (cellValue == null)?"":cellValue.ToString();

			// Set the state
			base.TextBox.Enabled = false;
			m_comboBox.Enabled   = true;

			// Display the control
			m_comboBox.Show();
			m_comboBox.BringToFront();
			m_comboBox.Focus();

			// Tells the grid this column is editing, so that the grid calls Commit or Abort when
			// the cell loses the edit.
			ColumnStartedEditing(m_comboBox);
		}

		protected override bool Commit(CurrencyManager dataSource,int rowNum)
		{
			if (m_bIsEditing)
			{
				m_bIsEditing = false;
				// The value is stored as the list's text, not as the selected item's object.
				SetColumnValueAtRow(dataSource, rowNum,m_comboBox.Text);
				m_comboBox.Hide();
				m_comboBox.Enabled   = false;
				base.TextBox.Enabled = true;
				Invalidate();
				return true;
			}
			// Nothing is pending, as after Leave stored the value, so the commit succeeds.
			return true;
		}

		/// <summary>
		/// On Windows the grid adds its new row when ColumnStartedEditing is called; Mono's grid
		/// does not, so a value written to the new row adds that row to the list and ends its edit.
		/// A new row that the grid itself added is ended too, or it is lost when the dialog closes.
		/// </summary>
		protected override void SetColumnValueAtRow(CurrencyManager source, int rowNum, object value)
		{
			System.Data.DataRowView view = rowNum < source.Count ? source.List[rowNum] as System.Data.DataRowView : null;
			bool bNewRow = rowNum == source.Count || (view != null && view.IsNew);
			if (rowNum == source.Count) source.AddNew();
			base.SetColumnValueAtRow(source, rowNum, value);
			if (bNewRow) source.EndCurrentEdit();
		}

		protected override void ConcedeFocus()
		{
			m_comboBox.Hide();
			m_comboBox.Enabled   = false;
			base.TextBox.Enabled = true;
			Invalidate();
			m_bIsEditing = false;
		}

		/// <summary>
		/// Abort discards the edit by hiding the list without writing its text back.
		/// </summary>
		protected override void Abort(int rowNum)
		{
			ConcedeFocus();
		}

		private void comboBox_Leave(object sender, System.EventArgs e)
		{
			if (m_bIsEditing)
			{
				try
				{
					// A value the row rejects is dropped here, so leaving the list never throws,
					// and the list is still hidden.
					this.SetColumnValueAtRow(m_source, m_nRowNum,m_comboBox.Text);
				}
				catch (Exception)
				{
				}
				m_comboBox.Hide();
				m_comboBox.Enabled   = false;
				base.TextBox.Enabled = true;
				Invalidate();
				m_bIsEditing = false;
			}
		}

		/// <summary>
		/// Raises the ComboBoxValueChanged callback with the row being edited and the current text;
		/// it does nothing when no callback is set.
		/// </summary>
		private void comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_comboValueChanged == null) return;
			m_comboValueChanged(m_nRowNum,m_comboBox.Text);
		}

		private void comboBox_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			m_bIsEditing = true;
			base.ColumnStartedEditing((Control)sender);
		}
	}
}
