namespace System.Data.SqlServerCe
{
	/// <summary>
	/// A result set column's name and type.
	/// </summary>
	public sealed class SqlMetaData
	{
		string name;
		SqlDbType sqlDbType;

		public SqlMetaData (string name, SqlDbType sqlDbType)
		{
			this.name = name;
			this.sqlDbType = sqlDbType;
		}

		public string Name {
			get { return name; }
		}

		public SqlDbType SqlDbType {
			get { return sqlDbType; }
		}
	}
}
