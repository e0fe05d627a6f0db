namespace Dallerex.DesktopSqlCe
{
	/// <summary>
	/// OLE DB HRESULTs that HResult names.
	/// </summary>
	public class Constants
	{
		public const uint DB_E_PARAMNOTOPTIONAL = 0x80040E10;
		public const uint DB_E_ERRORSOCCURRED = 0x80040E21;
		public const uint DB_E_NOTPREPARED = 0x80040E4A;
	}

	/// <summary>
	/// The column flag bits of ColumnFlags as uint constants, for masking COLUMNINFO.dwFlags.
	/// </summary>
	public class DBCOLUMNFLAGS
	{
		public const uint WRITE = (uint)ColumnFlags.Write;
		public const uint ISFIXEDLENGTH = (uint)ColumnFlags.IsFixedLength;
		public const uint ISLONG = (uint)ColumnFlags.IsLong;
		public const uint ISROWVER = (uint)ColumnFlags.IsRowVersion;
	}
}
