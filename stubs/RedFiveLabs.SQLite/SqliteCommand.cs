// Stand-in for RedFiveLabs.SQLite.SqliteCommand: hands each member on to System.Data.SQLite.
using System.Data;
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteCommand
	{
		internal readonly SQLiteCommand Inner;
		readonly SqliteParameterCollection parameters;

		public SqliteCommand ()
		{
			Inner = new SQLiteCommand ();
			parameters = new SqliteParameterCollection (Inner.Parameters);
		}

		public string CommandText {
			get { return Inner.CommandText; }
			set { Inner.CommandText = value; }
		}

		public int CommandTimeout {
			get { return Inner.CommandTimeout; }
			set { Inner.CommandTimeout = value; }
		}

		public SqliteConnection Connection {
			set { Inner.Connection = value == null ? null : value.Inner; }
		}

		public SqliteTransaction Transaction {
			set { Inner.Transaction = value == null ? null : value.Inner; }
		}

		public SqliteParameterCollection Parameters {
			get { return parameters; }
		}

		public void Cancel ()
		{
			Inner.Cancel ();
		}

		public void Prepare ()
		{
			Inner.Prepare ();
		}

		public int ExecuteNonQuery ()
		{
			return Inner.ExecuteNonQuery ();
		}

		public object ExecuteScalar ()
		{
			return Inner.ExecuteScalar ();
		}

		public SqliteDataReader ExecuteReader (CommandBehavior behavior)
		{
			return new SqliteDataReader (Inner.ExecuteReader (behavior));
		}
	}
}
