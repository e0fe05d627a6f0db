using System;
using System.IO;

namespace Dallerex.SqlCeConsole
{
	/// <summary>
	/// The licence details, user name and key, kept in a file in the user's application data
	/// folder. The key is only stored here: whether it is valid is the library's License check.
	/// </summary>
	public class LicenseFile
	{
		private string m_strUserName = "";
		private string m_strKey = "";
		private bool m_bIsLoaded = false;

		public LicenseFile()
		{
			if (File.Exists(FilePath))
			{
				string[] lines = File.ReadAllLines(FilePath);
				if (lines.Length >= 2)
				{
					m_strUserName = lines[0];
					m_strKey = lines[1];
					m_bIsLoaded = true;
				}
			}
		}

		private static string FilePath
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					Path.Combine("Dallerex", Path.Combine("SqlCeConsole", "license.txt")));
			}
		}

		public string UserName
		{
			get { return m_strUserName; }
			set { m_strUserName = value; }
		}

		public string Key
		{
			get { return m_strKey; }
			set { m_strKey = value; }
		}

		public bool IsLoaded
		{
			get { return m_bIsLoaded; }
		}

		public void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, new string[] { m_strUserName, m_strKey });
			m_bIsLoaded = true;
		}
	}
}
