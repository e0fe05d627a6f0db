/*
 * Numeric codes used by the library: sort order, column flags and statuses, command codes, seek
 * options, file attributes, OLE DB data types, pipe connection results, reader modes and table
 * copy states.
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	public enum Collation : short
	{
		ASC = 1,
		DESC = 2
	}

	/// <summary>
	/// Values match the OLE DB column flag bits and are combined in one uint, e.g. a nullable key
	/// column is 32 | 32768 = 32800.
	/// </summary>
	public enum ColumnFlags : uint
	{
		Write = 4,
		IsFixedLength = 16,
		IsNullable = 32,
		IsLong = 128,
		IsRowVersion = 512,
		IsKey = 32768
	}

	/// <summary>
	/// Match the OLE DB column status codes for a value, a null and a default.
	/// </summary>
	public enum ColumnStatus : uint
	{
		Ok = 0,
		IsNull = 3,
		Default = 13
	}

	public enum CommandCode
	{
		Quit = 0,
		Error = 1,
		Ok = 10,
		Fail = 11,
		Progress = 12,
		GetSqlError = 20,
		SqlError = 21,
		GetOleDbError = 30,
		OleDbError = 31,
		SchemaGetTables = 520,
		SchemaTableList = 521,
		SchemaTableInfo = 523,
		BeginTransaction = 600,
		Commit = 601,
		Rollback = 602
	}

	public enum CommandReturns
	{
		Data = 0,
		Nothing = 1
	}

	/// <summary>
	/// Each value is a single bit, so options can be combined with |.
	/// </summary>
	[Flags]
	public enum DbSeekOptions
	{
		FirstEqual = 1,
		LastEqual = 2,
		AfterEqual = 4,
		After = 8,
		BeforeEqual = 16,
		Before = 32
	}

	public enum FileAttribute : uint
	{
		Directory = 16
	}

	/// <summary>
	/// Numbers match the OLE DB DBTYPE codes, which TableStyleBuilder maps to grid column styles.
	/// </summary>
	public enum OleDbType : ushort
	{
		EMPTY = 0,
		NULL = 1,
		I2 = 2,
		I4 = 3,
		R4 = 4,
		R8 = 5,
		CY = 6,
		DATE = 7,
		BSTR = 8,
		IDISPATCH = 9,
		ERROR = 10,
		BOOL = 11,
		VARIANT = 12,
		IUNKNOWN = 13,
		DECIMAL = 14,
		I1 = 16,
		UI1 = 17,
		UI2 = 18,
		UI4 = 19,
		I8 = 20,
		UI8 = 21,
		GUID = 72,
		BYTES = 128,
		STR = 129,
		WSTR = 130,
		NUMERIC = 131,
		UDT = 132,
		DBDATE = 133,
		DBTIME = 134,
		DBTIMESTAMP = 135
	}

	/// <summary>
	/// Zero is success and every failure is negative, with TCP/IP failures from -100 down.
	/// </summary>
	public enum PipeStatus
	{
		Ok = 0,
		InvalidLicense = -1,
		AlreadyConnected = -2,
		RapiInitFailed = -3,
		RapiTimeout = -4,
		RapiInvokeFailed = -5,
		OutOfMemory = -6,
		StartFailed = -7,
		InstallFailed = -8,
		InvalidPointer = -9,
		TcpIpInitializeFail = -100,
		TcpIpConnectFail = -101,
		TcpIpGetHostFail = -102
	}

	public enum SqlCeDataReaderMode
	{
		Row = 0,
		Bulk = 1
	}

	public enum TableCopyStatus
	{
		Done = 0,
		Error = 1,
		Progress = 2
	}
}
