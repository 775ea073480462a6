using System;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Which row SqlCeDataReader.Seek lands on, relative to the key.
	/// </summary>
	[Flags]
	public enum DbSeekOptions
	{
		AfterEqual = 0,
		FirstEqual = 1,
		LastEqual = 2,
		After = 4,
		BeforeEqual = 8,
		Before = 16
	}
}
