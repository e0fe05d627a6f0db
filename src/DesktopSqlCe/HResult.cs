/*
 * Formats a native result code for messages. Three known codes become their constant names, and
 * any other code is printed as uppercase hex.
 */
namespace Dallerex.DesktopSqlCe
{
	public class HResult
	{
		private uint m_hr = 0;

		public HResult(uint hr)
		{
			m_hr = hr;
		}

		public override string ToString()
		{
			switch(m_hr)
			{
				case Constants.DB_E_PARAMNOTOPTIONAL:
					return "DB_E_PARAMNOTOPTIONAL";
				case Constants.DB_E_ERRORSOCCURRED:
					return "DB_E_ERRORSOCCURRED";
				case Constants.DB_E_NOTPREPARED:
					return "DB_E_NOTPREPARED";
				default:
					// No prefix or padding is added, so 255 prints as FF.
					return m_hr.ToString("X");
			}
		}
	}
}
