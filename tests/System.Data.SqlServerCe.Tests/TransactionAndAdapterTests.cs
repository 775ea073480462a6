/*
 * Tests transactions and the data adapter against a fresh table that Database builds for each
 * test, using its connection, connection string and scalar query helper. The transaction tests
 * insert a row under a transaction and then count the rows. The adapter tests fill from two seeded
 * rows and write changes back through parameterized commands.
 */
using System;
using System.Data.SqlServerCe;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class TransactionAndAdapterTests
	{
		/// <summary>
		/// Each case pairs the commit choice with the count expected afterwards: commit keeps the
		/// one inserted row and rollback leaves 0.
		/// </summary>
		[Theory]
		[InlineData (true, 1L)]
		[InlineData (false, 0L)]
		public void CommitKeepsTheRowsAndRollbackLeavesNone (bool commit, long expected)
		{
			using (Database db = new Database ("create table t (id int)")) {
				SqlCeTransaction transaction = db.Connection.BeginTransaction ();
				SqlCeCommand insert = new SqlCeCommand ("insert into t values (1)", db.Connection);
				// Without this assignment the insert would not be enlisted in the transaction
				// begun on the same connection.
				insert.Transaction = transaction;
				insert.ExecuteNonQuery ();
				Assert.Same (db.Connection, transaction.Connection);
				if (commit)
					transaction.Commit ();
				else
					transaction.Rollback ();
				Assert.Equal (expected, db.Scalar ("select count(*) from t"));
			}
		}

		[Fact]
		public void DisposingAnUnfinishedTransactionRollsItBack ()
		{
			using (Database db = new Database ("create table t (id int)")) {
				// Leaving this block disposes the transaction without a Commit, so the insert is
				// expected to be undone.
				using (SqlCeTransaction transaction = db.Connection.BeginTransaction ()) {
					SqlCeCommand insert = new SqlCeCommand ("insert into t values (1)", db.Connection);
					insert.Transaction = transaction;
					insert.ExecuteNonQuery ();
				}
				Assert.Equal (0L, db.Scalar ("select count(*) from t"));
			}
		}

		[Fact]
		public void FillThroughEachSelectConstructor ()
		{
			using (Database db = new Database ("create table t (id int primary key, name nvarchar(10)); insert into t values (1, 'a'); insert into t values (2, 'b')")) {
				// Covers three constructors: an existing command, command text with an open
				// connection, and command text with a connection string.
				SqlCeDataAdapter [] adapters = {
					new SqlCeDataAdapter (new SqlCeCommand ("select * from t order by id", db.Connection)),
					new SqlCeDataAdapter ("select * from t order by id", db.Connection),
					new SqlCeDataAdapter ("select * from t order by id", db.ConnectionString),
				};
				foreach (SqlCeDataAdapter adapter in adapters) {
					DataSet set = new DataSet ();
					// Fill returns the rows added, 2 here, and because of order by id, row index 1
					// is id 2.
					Assert.Equal (2, adapter.Fill (set));
					Assert.Equal ("b", set.Tables [0].Rows [1] ["name"]);
				}
			}
		}

		[Fact]
		public void UpdateWritesAddedChangedAndDeletedRowsBack ()
		{
			using (Database db = new Database ("create table t (id int primary key, name nvarchar(10)); insert into t values (1, 'a'); insert into t values (2, 'b')")) {
				SqlCeDataAdapter adapter = new SqlCeDataAdapter ("select * from t order by id", db.Connection);
				adapter.InsertCommand = new SqlCeCommand ("insert into t values (@id, @name)", db.Connection);
				// The last argument names the source column, so Update binds each parameter from
				// the row being written.
				adapter.InsertCommand.Parameters.Add ("@id", SqlDbType.Int, 4, "id");
				adapter.InsertCommand.Parameters.Add ("@name", SqlDbType.NVarChar, 10, "name");
				adapter.UpdateCommand = new SqlCeCommand ("update t set name = @name where id = @id", db.Connection);
				adapter.UpdateCommand.Parameters.Add ("@id", SqlDbType.Int, 4, "id");
				adapter.UpdateCommand.Parameters.Add ("@name", SqlDbType.NVarChar, 10, "name");
				adapter.DeleteCommand = new SqlCeCommand ("delete from t where id = @id", db.Connection);
				adapter.DeleteCommand.Parameters.Add ("@id", SqlDbType.Int, 4, "id");

				DataTable table = new DataTable ();
				adapter.Fill (table);
				table.Rows [0] ["name"] = "changed";
				table.Rows [1].Delete ();
				table.Rows.Add (3, "added");
				// One changed, one deleted and one added row give 3 affected rows.
				Assert.Equal (3, adapter.Update (table));
				// Row 1 was renamed, row 2 deleted and row 3 added, so joining them in id order
				// gives "1 changed;3 added".
				Assert.Equal ("1 changed;3 added", db.Scalar ("select group_concat(id || ' ' || name, ';') from (select * from t order by id)"));
			}
		}
	}
}
