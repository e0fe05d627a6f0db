/*
 * Takes a one-shot snapshot of the files that match a spec over an open pipe. The constructor asks
 * native code for a count, then copies each entry into a managed array that the indexer and
 * FileCount expose; an entry whose GetBrowseList call fails is left unfilled.
 */
using System; 

namespace Dallerex.DesktopSqlCe 
{
	public class CeFileBrowser
	{
		private CeFileInfo[] m_arrFileInfo = null;
		private int m_nFiles = 0;

		public CeFileBrowser(Pipe pipe, string strFileSpec, uint dwAttr)
		{
			m_nFiles = SqlCeApi.BrowseFiles(pipe.PipePtr, strFileSpec, dwAttr);
            // With a zero or negative count the array stays null, so callers must check FileCount
            // before using the indexer.
            if (m_nFiles > 0)
			{
				m_arrFileInfo = new CeFileInfo[m_nFiles];

				for (int idx = 0; idx < m_nFiles; idx++)
				{
                    FILE_REC recFile;
                    if (SqlCeApi.GetBrowseList(idx, out recFile))
                    {
                        m_arrFileInfo[idx].m_strFileName = recFile.strFileName;
                        m_arrFileInfo[idx].m_dwAttr = recFile.dwAttr;
                        m_arrFileInfo[idx].m_dtLastWrite = System.DateTime.FromFileTime(recFile.ftLastWrite);
                        // Joins the two 32-bit halves into one size: hi=1 and lo=5 give 4294967296
                        // + 5 = 4294967301.
                        m_arrFileInfo[idx].m_ulFileSize = ((ulong) recFile.dwFileSizeHi << 32) + recFile.dwFileSizeLo;
                    }			
				}
			}
            
		}

		public CeFileInfo this[int idx]
		{
			get
			{
				return m_arrFileInfo[idx];
			}
		}

		public int FileCount
		{
			get
			{
				return m_nFiles;
			}
		}
	}
}
