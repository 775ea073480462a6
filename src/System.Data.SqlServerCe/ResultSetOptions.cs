using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// What SqlCeCommand.ExecuteResultSet allows on the result set.
	/// </summary>
	[Flags]
	public enum ResultSetOptions
	{
		None = 0,
		Updatable = 1,
		Scrollable = 2,
		Sensitive = 4,
		Insensitive = 8
	}
}
