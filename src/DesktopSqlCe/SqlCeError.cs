using System;
using System.Collections;

namespace Dallerex.DesktopSqlCe
{

	/// <summary>
	/// Holds one device-side error: HRESULT, native code, message, source, three numeric parameters
	/// and three string parameters.
	/// </summary>
	public class SqlCeError
	{
		private int m_hResult;
		private int m_nNative;
		private string m_strMessage;
		private string m_strSource;
		private int[] m_arrIntErr;
		private string[] m_arrStrErr;

		internal SqlCeError(int hResult, int nNative, string strMessage, 
			string strSource, int[] arrIntErr, string[] arrStrErr)
		{
			m_hResult = hResult;
			m_nNative = nNative;
			m_strMessage = strMessage;
			m_strSource = strSource;
			m_arrIntErr = arrIntErr;
			m_arrStrErr = arrStrErr;
		}

		#region Public Members
		
		public int HResult { get {return m_hResult;} }
		
		public int NativeError { get {return m_nNative;} }
		
		public string Message { get {return m_strMessage;} }
		
		public string Source { get {return m_strSource;} }
		
		public int[] NumericErrorParmeters { get {return m_arrIntErr;} }
		
		public string[] ErrorParameters { get {return m_arrStrErr;} }
		
		public override string ToString()
		{
			return m_strMessage;
		}
		#endregion
	}
    
	public class SqlCeErrorCollection : ICollection
	{
		private ArrayList m_arrError = null;

		/// <summary>
		/// Default constructor
		/// </summary>
		internal SqlCeErrorCollection()
		{
			m_arrError = new ArrayList();
		}
		
		internal void Add(SqlCeError error)
		{
			m_arrError.Add(error);
		}
		
		#region Public Members
		
		/// <summary>
		/// The setter replaces an existing entry; Count is unchanged and the index must already
		/// exist.
		/// </summary>
		public SqlCeError this[int iIndex]
		{
			get {return (SqlCeError) m_arrError[iIndex];}
			set {m_arrError[iIndex] = value;}
		}


		public bool IsSynchronized
		{
			get {return m_arrError.IsSynchronized;}
		}

		public int Count
		{
			get {return m_arrError.Count;}
		}

		public void CopyTo(Array array, int index)
		{
			m_arrError.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get {return m_arrError.SyncRoot;}
		}
		
		public IEnumerator GetEnumerator() 
		{
			return m_arrError.GetEnumerator();
		}
        #endregion
	}

	/// <summary>
	/// The SqlCeException class provides information on errors encountered when using
	/// the .NET Compact Framework data classes to access SQL Server CE databases.
	/// </summary>
	public class SqlCeException : System.SystemException
	{
		private SqlCeErrorCollection m_arrError = new SqlCeErrorCollection();
		private string m_strMessage = "";
        private int m_hr = 0;
        #region Constructors

        /// <summary>
        /// Constructor used by native code to fill an exception
        /// </summary>
        /// <param name="pipe">Pipe to the device</param>
        /// 
        public SqlCeException(Pipe pipe)
        {
        	BuildFromCommand(pipe);
        }
        
        public SqlCeException(PipeMessage msg)
        {
            // A device message starts with an HRESULT and a message, followed by the error list
            // that Build reads.
            m_hr = msg.ReadInt32();
            m_strMessage = msg.ReadString();
			Build(msg);
        }

        public SqlCeException(Pipe pipe, string strMessage) : base(strMessage)
        {
        	m_strMessage = strMessage;
        	BuildFromCommand(pipe);
        }
        
	    public SqlCeException(string strMessage) : base(strMessage)
		{
			m_strMessage = strMessage;
		}
		
		public static SqlCeException FromDevice(Pipe pipe)
		{
			// Request the error
			pipe.Write(CommandCode.GetOleDbError);
			// With no reply, the fallback constructor sends a second GetOleDbError request through
			// BuildFromCommand.
			if (pipe.WaitFor(CommandCode.OleDbError) == false)
				return new SqlCeException(pipe, "No exception returned from device.");
			
			PipeMessage msg = pipe.Message;
			SqlCeException ex = new SqlCeException(msg);
			return ex;
		}
		#endregion
		
		#region Public Properties

		/// <summary>
		/// Collection of SqlCeErrors containing information about errors found.
		/// </summary>
		public SqlCeErrorCollection Errors
		{
			get {return m_arrError;}
		}

		/// <summary>
		/// Returns the HRESULT value for the first SqlCeError object in the
		/// Errors collection.
		/// </summary>
		public int HResult
		{ 
			get
			{
				// Reports the first error only, and 0 when the collection is empty.
				if (m_arrError.Count > 0)
					return m_arrError[0].HResult;
					
				return 0;
			}
		}
		
		/// <summary>
		/// A string containing information about the first error returned.
		/// </summary>
		public override string Message
		{ 
			get
			{
				// A message given to the constructor takes precedence over the first device
				// error's text.
				if (m_strMessage.Length != 0)
					return m_strMessage;
				else if (m_arrError.Count > 0)
					return m_arrError[0].Message;
				else
					return "";
			}
		}

		/// <summary>
		/// Gets the NativeError value for the first SqlCeError object in the
		/// Errors collection.
		/// </summary>
		public int NativeError 
		{ 
			get
			{
				if (m_arrError.Count > 0)
					return m_arrError[0].NativeError;
				else
					return 0;
			}
		}
		
		public override string Source
		{ 
			get 
			{
				if (m_arrError.Count > 0)
					return m_arrError[0].Source;
				else
					return "";
			}
		}
		#endregion
		
		#region Protected Helper Members
		internal void Build(PipeMessage msg)
		{
			// An empty message leaves the collection empty rather than failing.
			if (msg.Length <= 0)
				return;

			// Read number of errors
			int nErrors = msg.ReadInt32();
			
			for (int i = 0; i < nErrors; i++)
			{
				// Read each error
				int hResult = msg.ReadInt32();
				int nNative = msg.ReadInt32();
				string strMessage = msg.ReadString();
				string strSource = msg.ReadString();
				
				int[] arrIntErr = new int[3];
				arrIntErr[0] = msg.ReadInt32();
				arrIntErr[1] = msg.ReadInt32();
				arrIntErr[2] = msg.ReadInt32();
				
				string[] arrStrErr = new string[3] { "", "", ""};
				arrStrErr[0] = msg.ReadString();
				arrStrErr[1] = msg.ReadString();
				arrStrErr[2] = msg.ReadString();

				SqlCeError err = new SqlCeError(hResult, nNative, strMessage, strSource, arrIntErr, arrStrErr);
				m_arrError.Add(err);
			}
		}
		
		internal void BuildFromCommand(Pipe pipe)
		{
			// Request the error list
			pipe.Write(CommandCode.GetOleDbError);
			// No reply leaves the error list empty, and the exception is still built.
			if (pipe.WaitFor(CommandCode.OleDbError) == false)
				return;
			PipeMessage msg = pipe.Message;
			Build(msg);
		}

		#endregion
	}    
}
