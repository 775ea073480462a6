/*
 * Adapts an underlying Sqlite transaction to the DbTransaction API. The isolation level is read
 * from that transaction, and Commit and Rollback forward to it, rethrowing any failure as
 * SqlCeException with the original as the inner exception. Dispose releases it only when called
 * with disposing set to true.
 */
using System;
using System.Data.Common;
using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeTransaction : DbTransaction
	{
		SqlCeConnection connection;
		SqliteTransaction transaction;

		internal SqlCeTransaction (SqlCeConnection con, SqliteTransaction trans)
		{
			connection = con;
			transaction = trans;
		}

		internal SqliteTransaction InternalTransaction {
			get { return transaction; }
		}

		protected override DbConnection DbConnection {
			get { return connection; }
		}

		public override IsolationLevel IsolationLevel {
			get { return transaction.IsolationLevel; }
		}

		public override void Commit ()
		{
			try {
				transaction.Commit ();
			} catch (Exception e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		public override void Rollback ()
		{
			try {
				transaction.Rollback ();
			} catch (Exception e) {
				throw new SqlCeException (e.Message, e);
			}

		}

		/// <summary>
		/// Disposing a transaction that was neither committed nor rolled back rolls it back.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposing)
				transaction.Dispose ();
			base.Dispose (disposing);
		}
	}
}
