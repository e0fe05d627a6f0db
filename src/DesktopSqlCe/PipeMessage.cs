/*
 * Holds one pipe reply, a code plus raw bytes. Typed values are read from the bytes through a
 * cursor that each Read call advances and Reset rewinds to the start.
 */
using System;
using System.Text;

namespace Dallerex.DesktopSqlCe
{
	public class PipeMessage
	{
		private int m_nCode;
		private byte[] m_data;
		private int m_iIndex;

		public PipeMessage(int nCode, byte[] data)
		{
			m_nCode = nCode;
			m_data = data;
			m_iIndex = 0;
		}
		
		public int Code
		{
			get
			{
				return m_nCode;
			}
		}

		public int Length
		{
			get
			{
				return m_data.Length;
			}
		}

		public void Reset()
		{
			m_iIndex = 0;
		}

		public byte[] Data
		{
			get
			{
				return m_data;
			}
		}

		public int ReadInt32()
		{
			// With fewer than 4 bytes left, this returns 0 without moving the cursor, which looks
			// the same as a stored zero.
			if ((m_iIndex + 4) <= m_data.Length)
			{
				int n = BitConverter.ToInt32(m_data, m_iIndex);
				m_iIndex += 4;
				return n;
			}
			else
			{
				return 0;
			}
		}

		public string ReadString()
		{
			int nLen = ReadInt32();

			// A zero or negative length, or one past the end of the message, yields "" and consumes
			// only the 4-byte prefix.
			if (nLen > 0 && nLen <= m_data.Length - m_iIndex)
			{
				// nLen counts bytes, so a prefix of 6 decodes to 3 UTF-16 characters.
				string str = System.Text.Encoding.Unicode.GetString(m_data, m_iIndex, nLen);
				m_iIndex = SqlCeConvert.AddOffset(m_iIndex, nLen);
				return str;
			}
			else
			{
				return "";
			}
		}
	}
}
