/*
 * Exercises SqlCeResultSet against small tables built from setup SQL. The tests cover scrolling,
 * updates, inserts and deletes with and without a primary key, binding through ResultSetView and
 * IListSource, metadata, values staged on records, and chunked reads. Outcomes are checked with
 * Table, which reads the table back through plain SQL and so sees only what reached the database,
 * never values that are only staged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlServerCe;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class ResultSetTests
	{
		const string Keyed = "create table t (id int primary key, name nvarchar(10)); " +
			"insert into t values (1, 'a'); insert into t values (2, 'b'); insert into t values (3, null)";
		/// <summary>
		/// Holds the same rows as Keyed but has no primary key, so each Theory below also checks
		/// that writes reach the right row in a keyless table.
		/// </summary>
		const string Keyless = "create table t (id int, name nvarchar(10)); " +
			"insert into t values (1, 'a'); insert into t values (2, 'b'); insert into t values (3, null)";

		static SqlCeResultSet Open (Database db, ResultSetOptions options)
		{
			return new SqlCeCommand ("select * from t order by id", db.Connection).ExecuteResultSet (options);
		}

		static string Table (Database db)
		{
			// Flattens the table into "id name" pairs in id order, joined by ';', with a null name
			// shown as '-'. The starting data reads "1 a;2 b;3 -".
			return (string) db.Scalar ("select group_concat(id || ' ' || ifnull(name, '-'), ';') from (select * from t order by id)");
		}

		[Fact]
		public void ScrollsToTheRightRows ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Scrollable)) {
				Assert.True (rs.ReadLast ());
				Assert.Equal (3, rs.GetInt32 (0));
				Assert.True (rs.ReadPrevious ());
				Assert.Equal (2, rs.GetInt32 (0));
				Assert.True (rs.ReadFirst ());
				Assert.Equal (1, rs.GetInt32 (0));
				// ReadRelative(2) from id 1 lands two rows on, at id 3. ReadAbsolute counts from
				// zero, so 1 is id 2, and both 3 and -1 fall outside the three rows.
				Assert.True (rs.ReadRelative (2));
				Assert.Equal (3, rs.GetInt32 (0));
				Assert.True (rs.ReadAbsolute (1));
				Assert.Equal (2, rs.GetInt32 (0));
				Assert.False (rs.ReadAbsolute (3));
				Assert.False (rs.ReadAbsolute (-1));
			}
		}

		[Fact]
		public void ScrollingANonScrollableSetThrows ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.None)) {
				// Without Scrollable, every move except Read is refused.
				Assert.Throws<InvalidOperationException> (() => rs.ReadFirst ());
				Assert.Throws<InvalidOperationException> (() => rs.ReadLast ());
				Assert.Throws<InvalidOperationException> (() => rs.ReadPrevious ());
				Assert.Throws<InvalidOperationException> (() => rs.ReadRelative (1));
				Assert.Throws<InvalidOperationException> (() => rs.ReadAbsolute (1));
			}
		}

		[Theory]
		[InlineData (Keyed)]
		[InlineData (Keyless)]
		public void UpdateWritesTheRowAndStaysOnIt (string setup)
		{
			using (Database db = new Database (setup))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable | ResultSetOptions.Scrollable)) {
				rs.Read ();
				rs.Read ();
				rs.SetString (1, "B");
				Assert.Equal ("B", rs.GetString (1));
				// Update writes the staged "B" and stays on the same row, so a second Update
				// writes the same values again and changes nothing.
				rs.Update ();
				Assert.Equal (2, rs.GetInt32 (0));
				Assert.Equal ("1 a;2 B;3 -", Table (db));
				rs.Update ();
				Assert.Equal ("1 a;2 B;3 -", Table (db));
				// Read still moves on from the updated row, to id 3, whose null name becomes "C".
				rs.Read ();
				rs.SetString (1, "C");
				rs.Update ();
				Assert.Equal ("1 a;2 B;3 C", Table (db));
			}
		}

		[Theory]
		[InlineData (Keyed)]
		[InlineData (Keyless)]
		public void InsertAddsTheRowAndKeepsThePosition (string setup)
		{
			using (Database db = new Database (setup))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable | ResultSetOptions.Scrollable)) {
				rs.Read ();
				rs.Read ();
				rs.SetString (1, "B");
				SqlCeUpdatableRecord record = rs.CreateRecord ();
				record.SetInt32 (0, 4);
				record.SetString (1, "d");
				// Insert writes only the new record. The "B" staged on the current row stays
				// visible but unwritten until the later Update.
				rs.Insert (record);
				Assert.Equal (2, rs.GetInt32 (0));
				Assert.Equal ("B", rs.GetString (1));
				Assert.Equal ("1 a;2 b;3 -;4 d", Table (db));
				rs.Update ();
				Assert.Equal ("1 a;2 B;3 -;4 d", Table (db));
			}
		}

		[Theory]
		[InlineData (Keyed)]
		[InlineData (Keyless)]
		public void DeleteRemovesTheCurrentRow (string setup)
		{
			using (Database db = new Database (setup))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable)) {
				rs.Read ();
				rs.Read ();
				// The second Read left the set on id 2, so that is the row removed.
				rs.Delete ();
				Assert.Equal ("1 a;3 -", Table (db));
			}
		}

		[Fact]
		public void WritesToANonUpdatableSetThrow ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Scrollable)) {
				rs.Read ();
				// Every write throws SqlCeException, including Insert(null), and the table stays
				// unchanged.
				Assert.Throws<SqlCeException> (() => rs.CreateRecord ());
				Assert.Throws<SqlCeException> (() => rs.Update ());
				Assert.Throws<SqlCeException> (() => rs.Delete ());
				Assert.Throws<SqlCeException> (() => rs.Insert (null));
				Assert.Equal ("1 a;2 b;3 -", Table (db));
			}
		}

		static string Rows (IEnumerable rows)
		{
			List<string> values = new List<string> ();
			// Every set passed here is opened without Updatable, and each record must report
			// Updatable false.
			foreach (SqlCeUpdatableRecord record in rows) {
				Assert.False (record.Updatable);
				values.Add (record [0] + " " + (record ["name"] == DBNull.Value ? "-" : record.GetValue (1)));
			}
			return String.Join (";", values);
		}

		[Fact]
		public void EnumeratesAndBindsTheRowsOfAReadOnlySet ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Scrollable)) {
				Assert.Equal ("1 a;2 b;3 -", Rows (rs));
				ResultSetView view = rs.ResultSetView;
				Assert.Equal (3, view.Count);
				// view[1] is the second row, id 2. The view and IListSource.GetList then both give
				// all three rows.
				Assert.Equal ("2 b", Rows (new [] { view [1] }));
				Assert.Equal ("1 a;2 b;3 -", Rows (view));
				Assert.Equal ("1 a;2 b;3 -", Rows (((IListSource) rs).GetList ()));
				Assert.Throws<NotSupportedException> (() => view.Add (null));
				Assert.Throws<NotSupportedException> (() => view.RemoveAt (0));
			}
		}

		[Fact]
		public void MetaDataAndOptionsAreReported ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable | ResultSetOptions.Sensitive)) {
				Assert.Equal ("name", rs.GetSqlMetaData (1).Name);
				Assert.Equal (SqlDbType.NVarChar, rs.GetSqlMetaData (1).SqlDbType);
				Assert.Equal (SqlDbType.Int, rs.GetSqlMetaData (0).SqlDbType);
				// The set has two columns, so ordinal 2 is past the end.
				Assert.Throws<IndexOutOfRangeException> (() => rs.GetSqlMetaData (2));
				Assert.True (rs.Updatable);
				Assert.False (rs.Scrollable);
				Assert.Equal (ResultSetSensitivity.Sensitive, rs.Sensitivity);
				db.Run ("create table f (x float)");
				using (SqlCeResultSet floats = new SqlCeCommand ("select x from f", db.Connection).ExecuteResultSet (ResultSetOptions.Updatable)) {
					// A float column reports SqlDbType.Float, and a new record types it as double.
					Assert.Equal (SqlDbType.Float, floats.GetSqlMetaData (0).SqlDbType);
					Assert.Equal (typeof (double), floats.CreateRecord ().GetFieldType (0));
				}
			}
		}

		[Fact]
		public void StagedValuesAndDefaultsAreReadBackBeforeTheUpdate ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable)) {
				rs.Read ();
				// The name column has no default, so SetDefault stages null. A value set
				// afterwards replaces that null and can be read back by ordinal and by name.
				rs.SetDefault (1);
				Assert.True (rs.IsDBNull (1));
				rs.SetString (1, "x");
				Assert.Equal ("x", rs.GetString (1));
				Assert.Equal ("x", rs ["name"]);

				SqlCeUpdatableRecord record = rs.CreateRecord ();
				Assert.True (record.IsDBNull (1));
				Assert.Equal (DBNull.Value, record [1]);
				Assert.Equal (typeof (string), record.GetFieldType (1));
				Assert.Equal ("NVarChar", record.GetDataTypeName (1));
				record.SetDefault (1);
				record.SetInt32 (0, 9);
				// IsSetAsDefault follows SetDefault only; setting a value on column 0 does not
				// mark that column.
				Assert.True (record.IsSetAsDefault (1));
				Assert.False (record.IsSetAsDefault (0));
			}
		}

		[Fact]
		public void ChunkedGetsOfARecordStopAtTheEndOfTheField ()
		{
			using (Database db = new Database (Keyed))
			using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable)) {
				SqlCeUpdatableRecord record = rs.CreateRecord ();
				record.SetBytes (0, 0, new byte [] { 1, 2, 3, 4, 5 }, 0, 5);
				record.SetString (1, "hello");
				byte [] bytes = new byte [4];
				// The field holds 5 bytes, so reading 4 from offset 4 returns only 1, the byte 5.
				// GetChars with a null buffer returns the whole length, 5 for "hello", and from
				// offset 4 only 'o' remains.
				Assert.Equal (4, record.GetBytes (0, 0, bytes, 0, 4));
				Assert.Equal (1, record.GetBytes (0, 4, bytes, 0, 4));
				Assert.Equal (5, bytes [0]);
				char [] chars = new char [4];
				Assert.Equal (5, record.GetChars (1, 0, null, 0, 0));
				Assert.Equal (1, record.GetChars (1, 4, chars, 0, 4));
				Assert.Equal ('o', chars [0]);
			}
		}

		[Fact]
		public void UpdateAndDeleteFindTheRowByItsOriginalKey ()
		{
			using (Database db = new Database (Keyed + "; create table k (a int, b int, primary key (a, b)); insert into k values (1, 2)")) {
				using (SqlCeResultSet rs = Open (db, ResultSetOptions.Updatable)) {
					rs.Read ();
					// The key changes from 1 to 7, and Update must still find the old row 1. The
					// table then shows 7 a last.
					rs.SetInt32 (0, 7);
					rs.Update ();
					Assert.Equal ("2 b;3 -;7 a", Table (db));
					// A key value staged before Delete does not choose the row: row 3 survives and
					// 2 b is removed.
					rs.SetInt32 (0, 3);
					rs.Delete ();
					Assert.Equal ("3 -;7 a", Table (db));
				}
				using (SqlCeResultSet rs = new SqlCeCommand ("select * from k", db.Connection).ExecuteResultSet (ResultSetOptions.Updatable)) {
					rs.Read ();
					// With the composite key (a, b), b changes from 2 to 5 and the row is found by
					// its old pair (1, 2).
					rs.SetInt32 (1, 5);
					rs.Update ();
					Assert.Equal ("1 5", db.Scalar ("select a || ' ' || b from k"));
				}
				// The key column is read under the alias n. The first row is now id 3, whose null
				// name becomes "c".
				using (SqlCeResultSet rs = new SqlCeCommand ("select id as n, name from t order by n", db.Connection).ExecuteResultSet (ResultSetOptions.Updatable)) {
					rs.Read ();
					rs.SetString (1, "c");
					rs.Update ();
					Assert.Equal ("3 c;7 a", Table (db));
				}
			}
		}

		const string Pets = "create table pet (id int primary key, name nvarchar(10)); insert into pet values (2, 'dog'); " +
			"insert into pet values (3, 'emu'); insert into pet values (4, 'gnu'); insert into pet values (5, 'fox')";

		static SqlCeResultSet OpenPets (Database db)
		{
			return new SqlCeCommand ("select id, name from pet order by id", db.Connection)
				.ExecuteResultSet (ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
		}

		[Fact]
		public void TheRowsAreCountedAgainAfterDeleteAndInsert ()
		{
			using (Database db = new Database (Pets))
			using (SqlCeResultSet rs = OpenPets (db)) {
				// Deleting the last row, id 5, leaves a count of 3 with 4 as the last row. After
				// two inserts the count is 5 and the last row is 9, so Count must be recomputed
				// after each change.
				rs.ReadLast ();
				rs.Delete ();
				Assert.Equal (3, rs.ResultSetView.Count);
				Assert.True (rs.ReadLast ());
				Assert.Equal (4, rs.GetInt32 (0));
				foreach (var pet in new [] { (8, "owl"), (9, "pig") }) {
					SqlCeUpdatableRecord record = rs.CreateRecord ();
					record.SetInt32 (0, pet.Item1);
					record.SetString (1, pet.Item2);
					rs.Insert (record);
				}
				Assert.Equal (5, rs.ResultSetView.Count);
				Assert.True (rs.ReadLast ());
				Assert.Equal (9, rs.GetInt32 (0));
			}
		}

		[Fact]
		public void SetCharsWritesText ()
		{
			using (Database db = new Database (Pets)) {
				using (SqlCeResultSet rs = OpenPets (db)) {
					// ReadAbsolute counts from zero, so 3 is the fourth row, id 5. The name "yak"
					// is read back as a string and into a buffer before Update stores it.
					rs.ReadAbsolute (3);
					rs.SetChars (1, 0, "yak".ToCharArray (), 0, 3);
					Assert.Equal ("yak", rs.GetString (1));
					char [] buffer = new char [3];
					Assert.Equal (3, rs.GetChars (1, 0, buffer, 0, 3));
					Assert.Equal ("yak", new string (buffer));
					rs.Update ();
				}
				Assert.Equal ("yak", db.Scalar ("select name from pet where id = 5"));
			}
		}
	}
}
