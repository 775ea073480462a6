namespace System.Data.SqlServerCe
{
	/// <summary>
	/// The kind of repair SqlCeEngine.Repair asks for.
	/// </summary>
	public enum RepairOption
	{
	}
}
