using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// The SQLite error is not copied in, so NativeError and HResult stay 0 unless set elsewhere.
	/// </summary>
	public class SqlCeException : SystemException
	{
		private string message, source;

    private int hResult;
    private int nativeError;
		
		internal SqlCeException (string message)
			: base (message)
		{
		}
		
		internal SqlCeException (string message, Exception innerEx)
			: base (message, innerEx)
		{
		}

		internal SqlCeException (string message, string source)
			: base (message)
		{
			// Only this constructor sets Source; the other two leave it null.
			this.source = source;
		}

		public string Source
		{
			get { return source; }
		}

		public int NativeError 
		{
			get { return nativeError; }
		}

		public int HResult
		{
			get { return hResult; }
		}
	}
}
