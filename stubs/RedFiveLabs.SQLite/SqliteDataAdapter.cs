// Stand-in for RedFiveLabs.SQLite.SqliteDataAdapter: hands each constructor on to System.Data.SQLite.
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteDataAdapter
	{
		internal readonly SQLiteDataAdapter Inner;

		public SqliteDataAdapter ()
		{
			Inner = new SQLiteDataAdapter ();
		}

		public SqliteDataAdapter (SqliteCommand selectCommand)
		{
			Inner = new SQLiteDataAdapter (selectCommand.Inner);
		}

		public SqliteDataAdapter (string selectCommandText, SqliteConnection selectConnection)
		{
			Inner = new SQLiteDataAdapter (selectCommandText, selectConnection.Inner);
		}

		public SqliteDataAdapter (string selectCommandText, string selectConnectionString)
		{
			Inner = new SQLiteDataAdapter (selectCommandText, selectConnectionString);
		}
	}
}
