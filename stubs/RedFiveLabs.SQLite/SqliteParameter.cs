// Stand-in for RedFiveLabs.SQLite.SqliteParameter: hands each member on to System.Data.SQLite.
using System.Data;
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteParameter
	{
		internal readonly SQLiteParameter Inner;

		public SqliteParameter ()
		{
			Inner = new SQLiteParameter ();
		}

		public SqliteParameter (string name, DbType dbType)
		{
			Inner = new SQLiteParameter (name, dbType);
		}

		public SqliteParameter (string name, object value)
		{
			Inner = new SQLiteParameter (name, value);
		}

		public SqliteParameter (string name, DbType dbType, int size)
		{
			Inner = new SQLiteParameter (name, dbType, size);
		}

		public SqliteParameter (string name, DbType dbType, int size, string sourceColumn)
		{
			Inner = new SQLiteParameter (name, dbType, size, sourceColumn);
		}

		public SqliteParameter (string name, DbType dbType, int size, ParameterDirection direction,
					bool isNullable, byte precision, byte scale, string sourceColumn,
					DataRowVersion sourceVersion, object value)
		{
			Inner = new SQLiteParameter (name, dbType, size, direction, isNullable, precision, scale,
						     sourceColumn, sourceVersion, value);
		}

		public DbType DbType {
			get { return Inner.DbType; }
			set { Inner.DbType = value; }
		}

		public ParameterDirection Direction {
			get { return Inner.Direction; }
			set { Inner.Direction = value; }
		}

		public string ParameterName {
			get { return Inner.ParameterName; }
			set { Inner.ParameterName = value; }
		}

		public int Size {
			get { return Inner.Size; }
			set { Inner.Size = value; }
		}

		public object Value {
			get { return Inner.Value; }
			set { Inner.Value = value; }
		}

		public bool IsNullable {
			get { return Inner.IsNullable; }
			set { Inner.IsNullable = value; }
		}

		public string SourceColumn {
			get { return Inner.SourceColumn; }
			set { Inner.SourceColumn = value; }
		}

		public bool SourceColumnNullMapping {
			get { return Inner.SourceColumnNullMapping; }
			set { Inner.SourceColumnNullMapping = value; }
		}

		public DataRowVersion SourceVersion {
			get { return Inner.SourceVersion; }
			set { Inner.SourceVersion = value; }
		}

		public void ResetDbType ()
		{
			Inner.ResetDbType ();
		}
	}
}
