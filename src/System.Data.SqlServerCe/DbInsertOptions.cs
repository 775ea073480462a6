using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Where SqlCeResultSet.Insert leaves the result set.
	/// </summary>
	[Flags]
	public enum DbInsertOptions
	{
		KeepCurrentPosition = 1
	}
}
