using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// Keeps a form's position, size and state in a registry key of the current user: restored
	/// when the form loads, saved when it closes. The events hand the key to the form for its own
	/// values.
	/// </summary>
	public class PersistWindowState
	{
		public delegate void WindowStateDelegate(object sender, RegistryKey key);

		public event WindowStateDelegate LoadStateEvent;
		public event WindowStateDelegate SaveStateEvent;

		private Form m_parent = null;
		private string m_strRegistryPath = "";
		private Rectangle m_bounds;
		private FormWindowState m_state = FormWindowState.Normal;

		public Form Parent
		{
			get { return m_parent; }
			set
			{
				m_parent = value;
				m_parent.Load += new EventHandler(OnLoad);
				m_parent.Resize += new EventHandler(OnResizeOrMove);
				m_parent.Move += new EventHandler(OnResizeOrMove);
				m_parent.Closed += new EventHandler(OnClosed);
			}
		}

		public string RegistryPath
		{
			get { return m_strRegistryPath; }
			set { m_strRegistryPath = value; }
		}

		private void OnResizeOrMove(object sender, EventArgs e)
		{
			// The normal bounds are kept, so a maximized window comes back to its old size.
			if (m_parent.WindowState == FormWindowState.Normal)
				m_bounds = new Rectangle(m_parent.Location, m_parent.Size);
			if (m_parent.WindowState != FormWindowState.Minimized)
				m_state = m_parent.WindowState;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(m_strRegistryPath);
			if (key != null)
			{
				int nLeft = (int)key.GetValue("Left", m_parent.Left);
				int nTop = (int)key.GetValue("Top", m_parent.Top);
				int nWidth = (int)key.GetValue("Width", m_parent.Width);
				int nHeight = (int)key.GetValue("Height", m_parent.Height);
				m_parent.StartPosition = FormStartPosition.Manual;
				m_parent.Location = new Point(nLeft, nTop);
				m_parent.Size = new Size(nWidth, nHeight);
				m_parent.WindowState = (FormWindowState)key.GetValue("WindowState", (int)FormWindowState.Normal);
				if (LoadStateEvent != null)
					LoadStateEvent(this, key);
				key.Close();
			}
			OnResizeOrMove(sender, e);
		}

		private void OnClosed(object sender, EventArgs e)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(m_strRegistryPath);
			key.SetValue("Left", m_bounds.Left);
			key.SetValue("Top", m_bounds.Top);
			key.SetValue("Width", m_bounds.Width);
			key.SetValue("Height", m_bounds.Height);
			key.SetValue("WindowState", (int)m_state);
			if (SaveStateEvent != null)
				SaveStateEvent(this, key);
			key.Close();
		}
	}
}
