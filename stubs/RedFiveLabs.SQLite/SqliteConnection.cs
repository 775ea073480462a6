// Stand-in for RedFiveLabs.SQLite.SqliteConnection: hands each member on to System.Data.SQLite.
using System.Data;
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteConnection
	{
		internal readonly SQLiteConnection Inner;

		public SqliteConnection (string connectionString)
		{
			Inner = new SQLiteConnection (connectionString);
		}

		public static void CreateFile (string databaseFileName)
		{
			SQLiteConnection.CreateFile (databaseFileName);
		}

		public string ConnectionString {
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
		}

		public string Database {
			get { return Inner.Database; }
		}

		public string ServerVersion {
			get { return Inner.ServerVersion; }
		}

		public ConnectionState State {
			get { return Inner.State; }
		}

		public void Open ()
		{
			Inner.Open ();
		}

		public void Close ()
		{
			Inner.Close ();
		}

		public void ChangeDatabase (string databaseName)
		{
			Inner.ChangeDatabase (databaseName);
		}

		public SqliteTransaction BeginTransaction (IsolationLevel isolationLevel)
		{
			return new SqliteTransaction (Inner.BeginTransaction (isolationLevel));
		}

		public DataTable GetSchema (string collectionName, string [] restrictionValues)
		{
			return Inner.GetSchema (collectionName, restrictionValues);
		}
	}
}
