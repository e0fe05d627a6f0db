/*
 * Wraps a native pipe handle that carries command codes and replies. A connection is made through
 * one of the Open methods (RAPI, socket by address or by name, local, or serial). Each of them
 * passes the optional license pointer and turns a failed status into a PipeException. Once the
 * pipe is open, Write sends a command code, WaitFor waits on a code, and Message and Error pull
 * replies as PipeMessage objects. Every call goes through the same handle, which Dispose closes
 * and deletes.
 */
using System;
using System.Collections.Specialized;

namespace Dallerex.DesktopSqlCe
{
	public class Pipe : IDisposable
	{
		#region members
		protected	bool		m_bIsDisposed = false;
		protected	IntPtr		m_pPipe = IntPtr.Zero;
		/// <summary>
		/// The pipe holds this by reference only and never disposes it, so the owner keeps it alive
		/// while opening.
		/// </summary>
		protected	License		m_license = null;
		#endregion members

		#region construction
		/// <summary>
		/// Only allocates the native handle and connects nothing; a null handle throws at once.
		/// </summary>
		public Pipe()
		{
			m_pPipe = SqlCeApi.PipeNew();

			if (m_pPipe == IntPtr.Zero)
			{
				throw new PipeException("Faile to create Pipe object.");
			}
		}

		public Pipe(License license)
		{
			m_pPipe = SqlCeApi.PipeNew();

			if (m_pPipe == IntPtr.Zero)
			{
				throw new PipeException("Faile to create Pipe object.");
			}

			m_license = license;
		}
		#endregion construction

		#region destruction
		~Pipe()
		{
			Dispose(false);
		}

		/// <summary>
		/// Unlike License, both the Dispose path and the finalizer path close and delete the native
		/// handle. The flag turns later calls into no-ops.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if (m_bIsDisposed)
			{
				return;
			}

			Close();
			
			SqlCeApi.PipeDelete(m_pPipe);
			
			m_pPipe = IntPtr.Zero;
			
			m_bIsDisposed = true;
		}
		#endregion destruction

		#region methods
		#region public methods
		public void OpenRAPI()
		{
			PipeStatus	status;
			IntPtr		pLicense = IntPtr.Zero;

			// With no license set, a zero pointer goes to the native open call.
			if (m_license != null) pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenRAPI(m_pPipe, pLicense);

			if (status != PipeStatus.Ok)
			{
				ThrowOpenError(status);
			}
		}

		public void OpenSocket(System.Net.IPAddress ipAddress, int nPort)
		{
			PipeStatus	status;
			IntPtr		pLicense = IntPtr.Zero;

			if (m_license != null) pLicense = m_license.Ptr;

			// The address reaches native code as text from IPAddress.ToString.
			status = (PipeStatus)SqlCeApi.PipeOpenSocketByAddr(m_pPipe, pLicense, ipAddress.ToString(), nPort);

			if (status != PipeStatus.Ok)
			{
				ThrowOpenError(status);
			}
		}


		public void OpenSocket(string strServerName, int nPort)
		{
			PipeStatus	status;
			IntPtr		pLicense = IntPtr.Zero;

			if (m_license != null) pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSocketByName(m_pPipe, pLicense, strServerName, nPort);
			
			if (status != PipeStatus.Ok)
			{
				ThrowOpenError(status);
			}
		}

		public void OpenLocal()
		{
			PipeStatus	status;
			IntPtr		pLicense = IntPtr.Zero;

			if (m_license != null) pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenLocal(m_pPipe, pLicense);

			if (status != PipeStatus.Ok)
			{
				ThrowOpenError(status);
			}
		}

		public void OpenSerial(string strPort, int nBaudRate)
		{
			PipeStatus	status;
			IntPtr		pLicense = IntPtr.Zero;

			if (m_license != null) pLicense = m_license.Ptr;

			status = (PipeStatus)SqlCeApi.PipeOpenSerial(m_pPipe, pLicense, strPort, nBaudRate);

			if (status != PipeStatus.Ok)
			{
				ThrowOpenError(status);
			}
		}

		/// <summary>
		/// Asks native code for up to 256 port-name pointers and keeps only names that start with
		/// COM. Returns null when the count is zero or negative, but returns an empty array when
		/// ports exist and none of them match.
		/// </summary>
		public static string[] EnumeratePorts()
		{
			int				nMaxPorts = 256;
			int				nNumberOfPorts;
			IntPtr[]		ptrArray = new IntPtr[nMaxPorts];
			string[]		arrOut;
			StringCollection collOut = new StringCollection();

			nNumberOfPorts = SqlCeApi.EnumeratePorts(ptrArray, nMaxPorts);

			if (nNumberOfPorts > 0)
			{
				string[] arrIn = new string[nNumberOfPorts];

				for (int idx = 0; idx < nNumberOfPorts; idx++)
				{
					// Each pointer is read as a null-terminated UTF-16 string.
					arrIn[idx] = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrArray[idx]);
					
					if (arrIn[idx].StartsWith("COM"))
					{
						collOut.Add(arrIn[idx]);
					}
				}

				arrOut = new string[collOut.Count];
				collOut.CopyTo(arrOut, 0);

				return arrOut;
			}
			else
			{
				return null;
			}
		}
		#endregion public methods

		#region private methods
		/// <summary>
		/// Always throws; any status without a case below gets the generic reason.
		/// </summary>
		private void ThrowOpenError(PipeStatus status)
		{
			string strReason = "Unknown Pipe error.";

			switch (status)
			{
			case PipeStatus.OutOfMemory:
				strReason = "Out of memory opening Pipe.";
				break;
			case PipeStatus.AlreadyConnected:
				strReason = "Pipe already connected.";
				break;
			case PipeStatus.InstallFailed:
				strReason = "Device installation failed.";
				break;
			case PipeStatus.InvalidLicense:
				strReason = "Invalid license.";
				break;
			case PipeStatus.InvalidPointer:
				strReason = "Invalid Pipe pointer.";
				break;
			case PipeStatus.RapiInitFailed:
				strReason = "RapiInit failed.";
				break;
			case PipeStatus.RapiInvokeFailed:
				strReason = "RapiInvoke failed.";
				break;
			case PipeStatus.RapiTimeout:
				strReason = "RAPI timed out waiting for device.";
				break;
			case PipeStatus.StartFailed:
				strReason = "Failed to start device server.";
				break;
			case PipeStatus.TcpIpInitializeFail:
				strReason = "Failed to initialize TCP/IP";
				break;
			case PipeStatus.TcpIpConnectFail:
				strReason = "Failed to connect via TCP/IP";
				break;
			case PipeStatus.TcpIpGetHostFail:
				strReason = "Failed to get the host address";
				break;
			default:
				break;
			}

			throw new PipeException(strReason);
		}
		#endregion private methods

		public  bool Close()
		{
			return SqlCeApi.PipeClose(m_pPipe);
		}

		public bool IsOpen
		{
			get
			{
				return SqlCeApi.PipeIsOpen(m_pPipe);
			}
		}

		public int ErrorCount
		{
			get
			{
				return SqlCeApi.PipeCountErrors(m_pPipe);
			}
		}

		public int MessageCount
		{
			get
			{
				return SqlCeApi.PipeCountCommands(m_pPipe);
			}
		}

		public IntPtr PipePtr
		{
			get
			{
				return m_pPipe;
			}
		}

		/// <summary>
		/// Write-only: the value goes straight to the native pipe and cannot be read back here.
		/// </summary>
		public int Timeout
		{
			set
			{
				SqlCeApi.PipeSetTimeout(m_pPipe, value);
			}
		}

		public bool EnableInstall
		{
			set
			{
				// The native call takes an int flag, so true becomes 1 and false becomes 0.
				SqlCeApi.PipeEnableInstall(m_pPipe, value ? 1 : 0);
			}
		}

		public License License
		{
			set
			{
				// Takes effect on the next Open call, since each Open reads m_license at call
				// time.
				m_license = value;
			}
		}

		/// <summary>
		/// Checks IsOpen first, then throws if the native write returns false; nothing is returned
		/// on success.
		/// </summary>
		public void Write(CommandCode code)
		{
			if (!this.IsOpen)
			{
				throw new PipeException("Pipe not open.");
			}

			if (!SqlCeApi.PipeWrite(m_pPipe, (int)code))
			{
				throw new PipeException("Pipe write failed.");
			}
		}

		public bool WaitFor(CommandCode code)
		{
			if (!this.IsOpen)
			{
				throw new PipeException("Pipe not open.");
			}

			// Unlike Write, a false result is returned to the caller rather than thrown.
			return SqlCeApi.PipeWaitFor(m_pPipe, (int)code);
		}

		public PipeMessage Message
		{
			get
			{
				int		nCode = 0, 
						nSize = 0;
				byte[]	data = null;

				if (!this.IsOpen)
				{
					throw new PipeException("Pipe not open.");
				}

				// The peek supplies the next command's code and payload size, so the buffer can be
				// sized exactly before PipeGetCommand fills it. A size of 0 gives an empty
				// payload.
				if (SqlCeApi.PipePeekCommand(m_pPipe, ref nCode, ref nSize))
				{
					data = new byte[nSize];
					SqlCeApi.PipeGetCommand(m_pPipe, data, nSize);
					return new PipeMessage(nCode, data);
				}
				else
				{
					throw new PipeException("PipePeekCommand failed.");
				}
			}
		}

		public PipeMessage Error
		{
			get
			{
				int		nCode = 0, 
						nSize = 0;
				byte[]	data = null;

				if (!this.IsOpen)
				{
					throw new PipeException("Pipe not open.");
				}

				// Follows the same peek, size, then copy sequence as Message, but uses the error
				// calls.
				if (SqlCeApi.PipePeekError(m_pPipe, ref nCode, ref nSize))
				{
					data = new byte[nSize];
					SqlCeApi.PipeGetError(m_pPipe, data, nSize);
					return new PipeMessage(nCode, data);
				}
				else
				{
					throw new PipeException("PipePeekCommand failed.");
				}
			}
		}
		#endregion methods

		#region IDisposable
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion IDisposable
	}
}
