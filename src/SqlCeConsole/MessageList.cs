using System;
using System.Windows.Forms;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// Fills the main form's Messages list: one row per message with its type, source and text, and
	/// the status image of imlMsg (Ok, Warning, Error).
	/// </summary>
	public class MessageList
	{
		private ListView m_list = null;

		public MessageList(ListView list)
		{
			m_list = list;
		}

		/// <summary>
		/// Adds an exception as an error row; the exception is the item's Tag, so a device error
		/// can open its detail dialog.
		/// </summary>
		public void Add(Exception exc)
		{
			ListViewItem item = AddMessage(MessageStatus.Error, exc.Source, exc.Message);
			item.SubItems[0].Text = exc.GetType().Name;
			item.Tag = exc;
		}

		public ListViewItem AddMessage(MessageStatus status, string strSource, string strMessage)
		{
			ListViewItem item = new ListViewItem(status.ToString(), (int)status);
			item.SubItems.Add(strSource == null ? "" : strSource);
			item.SubItems.Add(strMessage == null ? "" : strMessage);
			m_list.Items.Add(item);
			item.EnsureVisible();
			return item;
		}
	}
}
