namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Whether a result set sees changes made to its rows by others.
	/// </summary>
	public enum ResultSetSensitivity
	{
		Asensitive,
		Insensitive,
		Sensitive
	}
}
