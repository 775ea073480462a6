using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Where an engine error is wrapped, NativeError and HResult carry its error code and HResult;
	/// otherwise they stay 0.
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
			DbException engineError = innerEx as DbException;
			if (engineError != null) {
				nativeError = engineError.ErrorCode;
				hResult = engineError.HResult;
			}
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
