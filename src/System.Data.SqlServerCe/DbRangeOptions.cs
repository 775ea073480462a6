using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// How SqlCeCommand.SetRange bounds the rows of a TableDirect index.
	/// </summary>
	[Flags]
	public enum DbRangeOptions
	{
		Default = 0,
		Match = 1,
		ExclusiveStart = 2,
		ExclusiveEnd = 4,
		Prefix = 8
	}
}
