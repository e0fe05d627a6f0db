/*
 * Value types for column, file, rowset, column mapping, table transfer and command data; the
 * Unicode sequential structs carry names as fixed inline character buffers for marshaling to
 * native code, while the others hold plain numeric fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Dallerex.DesktopSqlCe
{
	public struct COLUMNDATA
	{
		public uint	dbStatus;
		public int	nLength;
		public uint	nOffset;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct COLUMNINFO
	{
		/// <summary>
		/// ByValTStr with SizeConst 129 embeds a 129-character buffer, so names keep at most 128
		/// characters plus the terminating null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string	strName;
		public uint		nOffset;
		public uint		iOrdinal;
		public uint		dwFlags;
		public uint		ulColumnSize;
		public ushort	wType;
		public ushort	wBlobType;
		public byte		bPrecision;
		public byte		bScale;
	}

	public struct CeFileInfo
	{
		public string	m_strFileName;
		public DateTime	m_dtLastWrite;
		public uint		m_dwAttr;
		public ulong	m_ulFileSize;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct FILE_REC
	{
		public long		ftLastWrite;
		/// <summary>
		/// The file size is split into two 32-bit halves, size = hi &lt;&lt; 32 | lo, e.g. hi 1 and
		/// lo 5 give 4294967301.
		/// </summary>
		public uint		dwFileSizeHi;
		public uint		dwFileSizeLo;
		public uint		dwAttr;
		/// <summary>
		/// Holds up to 259 characters of the file name plus the terminating null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string	strFileName;
	}

	public struct RowsetInfo
	{
		public int	hr;
		public int	iIndex;
		public int	nType;
		public int	nColumns;
		public int	nIndexColumns;
		public int	nRows;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct SCHColumnMap
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string	strColumnSrc;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string	strColumnTgt;
		public int		iColumnSrc;
		public int		iColumnTgt;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct SCHTableTransfer
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string	strTableSrc;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string	strTableTgt;
		public int		nColumns;
	}

	internal struct SQLCOMMAND
	{
		public bool	bImmediate;
		public bool	bRowset;
		public bool	bPrepare;
		public bool	bHasText;
		public int	iIndex;
	}
}
