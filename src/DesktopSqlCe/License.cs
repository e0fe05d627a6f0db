/*
 * Owns a native license handle created from a user name and key. Pipe reads the pointer through
 * Ptr when it opens a connection, so the license must stay undisposed until the open call returns.
 */
using System;

namespace Dallerex.DesktopSqlCe
{
	public class License : IDisposable
	{
		#region members
		private	bool		m_bIsDisposed = false;
		private IntPtr		m_pLicense = IntPtr.Zero;
		#endregion members

		#region construction
		public License(string strUser, string strKey)
		{	
			m_pLicense = SqlCeApi.LicenseNew(strUser, strKey);

			if (m_pLicense == IntPtr.Zero)
			{
				throw new OutOfMemoryException("Failed to allocated memory for License object.");
			}
		}
		#endregion construction

		#region destruction
		~License()
		{
			Dispose(false);
		}

		/// <summary>
		/// Only the explicit Dispose path calls LicenseDelete and zeroes the pointer. A finalizer
		/// run just marks the object disposed, and repeat calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (!m_bIsDisposed)
			{
				if (bDisposing)
				{
					SqlCeApi.LicenseDelete(m_pLicense);
					m_pLicense = IntPtr.Zero;
				}
			}
			m_bIsDisposed = true;
		}
		#endregion destruction

		#region accessor methods
		public bool IsValid
		{
			get
			{
				return SqlCeApi.LicenseIsValid(m_pLicense);
			}
		}

		internal IntPtr Ptr
		{
			get
			{
				return m_pLicense;
			}
		}
		#endregion accessor methods

		#region IDisposable
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable
	}
}
