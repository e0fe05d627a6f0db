using System;
using System.Windows.Forms;
using System.Drawing;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// Hosts a date picker over the cell being edited and writes the picker's text back to the row.
	/// </summary>
	public class DataGridDateTimeColumn : DataGridTextBoxColumn
	{
		private bool						m_bIsEditing = false;
		private System.Windows.Forms.DateTimePicker m_dateTime = new System.Windows.Forms.DateTimePicker();
		private CurrencyManager				m_source = null;
		private int							m_nRowNum = 0;

		public DataGridDateTimeColumn()
		{
			m_dateTime.Leave			 += new System.EventHandler(this.m_dateTime_Leave);
			m_dateTime.ValueChanged		 += new System.EventHandler(this.m_dateTime_ValueChanged);
		}

		public DateTimePicker DateTimePicker
		{
			get
			{
				return m_dateTime;
			}
		}

		protected override void Edit(CurrencyManager source,	int rowNum,	System.Drawing.Rectangle bounds,bool readOnly,string instantText,bool cellIsVisible)
		{
			base.TextBox.Parent.PointToScreen(bounds.Location);

			// Stays a no-op while the picker is already shown, until Commit, ConcedeFocus or Leave
			// clears the flag.
			if (m_bIsEditing) return;

			m_bIsEditing = true;

			if(!DataGridTableStyle.DataGrid.Controls.Contains(m_dateTime))
			{
				DataGridTableStyle.DataGrid.Controls.Add(m_dateTime);
			}

			Point orgin = bounds.Location;

			m_source    = source;
			m_nRowNum   = rowNum;

			// Get the cell value
			object cellValue = this.GetColumnValueAtRow(source, rowNum);

			// Set the parent and position
			m_dateTime.Parent	  = base.TextBox.Parent;
			m_dateTime.Location	  = orgin;
			m_dateTime.Size		  = new Size(bounds.Size.Width, bounds.Size.Height);
			// A null or DBNull cell clears the picker's check box and keeps its previous date, which
			// is not written back unless a date is picked; any other value must be a DateTime, or
			// the cast throws.
			if (cellValue == null || cellValue is DBNull)
			{
				m_dateTime.Checked = false;
			}
			else
			{
				m_dateTime.Checked = true;
				m_dateTime.Value  = (DateTime)cellValue;
			}

			// Set the state
			base.TextBox.Enabled = false;
			m_dateTime.Enabled   = true;

			// Display the control
			m_dateTime.Show();
			m_dateTime.BringToFront();
			m_dateTime.Focus();

			ColumnStartedEditing(m_dateTime);
		}

		protected override bool Commit(CurrencyManager dataSource,int rowNum)
		{
			if (m_bIsEditing)
			{
				m_bIsEditing = false;
				// Writes the picker's displayed text, not its Value, so the column must accept a
				// date string in the picker's format. An unchecked picker, as for an empty cell,
				// writes DBNull.
				SetColumnValueAtRow(dataSource, rowNum,m_dateTime.Checked ? (object)m_dateTime.Text : DBNull.Value);
				m_dateTime.Hide();
				m_dateTime.Enabled   = false;
				base.TextBox.Enabled = true;
				Invalidate();
				return true;
			}
			// Nothing is pending, as after Leave stored the value, so the commit succeeds.
			return true;
		}

		protected override void ConcedeFocus()
		{
			m_dateTime.Hide();
			m_dateTime.Enabled   = false;
			base.TextBox.Enabled = true;
			Invalidate();
			m_bIsEditing = false;
		}

		protected override void Abort(int rowNum)
		{
			ConcedeFocus();
		}

		/// <summary>
		/// A date picked for an empty cell checks the picker, so that date is written back.
		/// </summary>
		private void m_dateTime_ValueChanged(object sender, System.EventArgs e)
		{
			m_dateTime.Checked = true;
		}

		private void m_dateTime_Leave(object sender, System.EventArgs e)
		{
			if (m_bIsEditing)
			{
				try
				{
					// A rejected value is dropped, so leaving the picker never throws, and the
					// picker is still hidden.
					this.SetColumnValueAtRow(m_source, m_nRowNum,m_dateTime.Checked ? (object)m_dateTime.Text : DBNull.Value);
				}
				catch (Exception)
				{
				}
				m_dateTime.Hide();
				m_dateTime.Enabled   = false;
				base.TextBox.Enabled = true;
				Invalidate();
				m_bIsEditing = false;
			}
		}
	}
}
