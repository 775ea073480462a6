// Stand-in for RedFiveLabs.SQLite.SqliteTransaction: hands each member on to System.Data.SQLite.
using System.Data;
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteTransaction
	{
		internal readonly SQLiteTransaction Inner;

		internal SqliteTransaction (SQLiteTransaction transaction)
		{
			Inner = transaction;
		}

		public IsolationLevel IsolationLevel {
			get { return Inner.IsolationLevel; }
		}

		public void Commit ()
		{
			Inner.Commit ();
		}

		public void Rollback ()
		{
			Inner.Rollback ();
		}

		public void Dispose ()
		{
			Inner.Dispose ();
		}
	}
}
