/*
 * Checks TableDirect commands, whose text names a table that is read in index order when IndexName
 * is set. Reads can be limited by SetRange and positioned by Seek, on both data readers and result
 * sets. The tables hold duplicate keys, so each expected string of names fixes both the order and
 * which of several equal keys a range or seek reaches. Several tests also check that getters read
 * the row a seek found, and that updates keep the set's place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class TableDirectTests
	{
		// In index order: 10 a, 20 b, 20 c, 30 d; in table order: b, d, a, c.
		const string Rows = "create table t (k int, name nvarchar(5)); create index ik_t on t (k); " +
			"insert into t values (20, 'b'); insert into t values (30, 'd'); insert into t values (10, 'a'); insert into t values (20, 'c')";

		static SqlCeCommand TableDirect (Database db, string indexName)
		{
			// The command is created with the default Text type and switched to TableDirect
			// afterwards, so the inner SQL is rebuilt from the table name.
			SqlCeCommand command = new SqlCeCommand ("t", db.Connection);
			command.CommandType = CommandType.TableDirect;
			command.IndexName = indexName;
			return command;
		}

		static string ReadAll (SqlCeDataReader reader)
		{
			List<string> names = new List<string> ();
			while (reader.Read ())
				names.Add ((string) reader ["name"]);
			return String.Join (" ", names);
		}

		[Fact]
		public void ReadsTheWholeTableByName ()
		{
			using (Database db = new Database (Rows)) {
				SqlCeCommand command = TableDirect (db, null);
				// CommandText stays the bare table name. With no index, rows come back in table
				// order.
				Assert.Equal ("t", command.CommandText);
				using (SqlCeDataReader reader = command.ExecuteReader ())
					Assert.Equal ("b d a c", ReadAll (reader));
			}
		}

		/// <summary>
		/// With keys 10, 20, 20 and 30, Default keeps both ends of 20..30 (b c d). ExclusiveStart
		/// drops the 20s (d), ExclusiveEnd drops 30 (b c), and Match takes the rows equal to the
		/// start (b c).
		/// </summary>
		[Theory]
		[InlineData (DbRangeOptions.Default, 20, 30, "b c d")]
		[InlineData (DbRangeOptions.ExclusiveStart, 20, 30, "d")]
		[InlineData (DbRangeOptions.ExclusiveEnd, 20, 30, "b c")]
		[InlineData (DbRangeOptions.Match, 20, null, "b c")]
		public void RangeGivesTheRowsInsideItInIndexOrder (DbRangeOptions options, int start, object end, string expected)
		{
			using (Database db = new Database (Rows)) {
				SqlCeCommand command = TableDirect (db, "ik");
				command.SetRange (options, new object [] { start }, end == null ? null : new object [] { end });
				using (SqlCeDataReader reader = command.ExecuteReader ())
					Assert.Equal (expected, ReadAll (reader));
			}
		}

		[Fact]
		public void AnUnknownIndexIsNamedInTheError ()
		{
			using (Database db = new Database (Rows)) {
				SqlCeCommand command = TableDirect (db, "nosuch");
				command.SetRange (DbRangeOptions.Default, new object [] { 10 }, null);
				// Any exception type is accepted, as long as its message names the index.
				Exception e = Assert.ThrowsAny<Exception> (() => command.ExecuteReader ());
				Assert.Contains ("nosuch", e.Message);
			}
		}

		/// <summary>
		/// Keys are 10, 20, 20 and 30. FirstEqual and LastEqual find the first or last 20 (b, c),
		/// and AfterEqual finds b. After 20 gives d, Before 20 gives a, Before 40 gives d, and
		/// Before 10 finds nothing. The absent key 25 finds nothing for the Equal options.
		/// </summary>
		[Theory]
		[InlineData (DbSeekOptions.FirstEqual, 20, "b")]
		[InlineData (DbSeekOptions.LastEqual, 20, "c")]
		[InlineData (DbSeekOptions.AfterEqual, 20, "b")]
		[InlineData (DbSeekOptions.After, 20, "d")]
		[InlineData (DbSeekOptions.Before, 20, "a")]
		[InlineData (DbSeekOptions.LastEqual, 30, "d")]
		[InlineData (DbSeekOptions.Before, 40, "d")]
		[InlineData (DbSeekOptions.FirstEqual, 25, null)]
		[InlineData (DbSeekOptions.LastEqual, 25, null)]
		[InlineData (DbSeekOptions.Before, 10, null)]
		public void SeekThenReadShowsTheSoughtRow (DbSeekOptions options, int key, string expected)
		{
			// Each case runs once with no range and once with 10..30, which holds every row, so
			// the range alone must not change where a seek lands.
			foreach (bool ranged in new [] { false, true }) {
				using (Database db = new Database (Rows)) {
					SqlCeCommand command = TableDirect (db, "ik");
					if (ranged)
						command.SetRange (DbRangeOptions.Default, new object [] { 10 }, new object [] { 30 });
					using (SqlCeDataReader reader = command.ExecuteReader ()) {
						// When Seek returns true, the next Read shows the sought row itself, not
						// the row after it.
						Assert.Equal (expected != null, reader.Seek (options, key));
						if (expected != null) {
							Assert.True (reader.Read ());
							Assert.Equal (expected, reader ["name"]);
						}
					}
				}
			}
		}

		[Fact]
		public void AfterABeforeSeekEveryGetterReadsTheSavedRowThenReadMovesOn ()
		{
			using (Database db = new Database (Rows))
			using (SqlCeDataReader reader = TableDirect (db, "ik").ExecuteReader ()) {
				// Before 20 finds 10 a. Each getter then reads that row, and later Reads continue
				// in index order with b and c.
				Assert.True (reader.Seek (DbSeekOptions.Before, 20));
				Assert.True (reader.Read ());
				Assert.Equal (10, reader.GetInt32 (0));
				Assert.Equal ("a", reader.GetString (1));
				Assert.Equal (10, reader [0]);
				Assert.Equal (10, reader.GetSqlInt32 (0).Value);
				object [] values = new object [2];
				Assert.Equal (2, reader.GetValues (values));
				Assert.Equal (new object [] { 10, "a" }, values);
				Assert.True (reader.Read ());
				Assert.Equal ("b", reader.GetString (1));
				Assert.True (reader.Read ());
				Assert.Equal ("c", reader.GetString (1));
			}
		}

		[Fact]
		public void ASeekAnsweredByTheLastRowLeavesNoRowAfterIt ()
		{
			using (Database db = new Database (Rows))
			using (SqlCeDataReader reader = TableDirect (db, "ik").ExecuteReader ()) {
				// Before 40 is answered by the last row, d, so one Read shows it and the next
				// finds nothing left.
				Assert.True (reader.Seek (DbSeekOptions.Before, 40));
				Assert.True (reader.Read ());
				Assert.Equal ("d", reader ["name"]);
				Assert.False (reader.Read ());
			}
		}

		[Fact]
		public void SeekOnATextCommandThrows ()
		{
			using (Database db = new Database (Rows))
			using (SqlCeDataReader reader = new SqlCeCommand ("select * from t", db.Connection).ExecuteReader ())
				Assert.Throws<InvalidOperationException> (() => reader.Seek (DbSeekOptions.FirstEqual, 20));
		}

		// In index order on k: 5 a, 15 b, 15 c, 25 d, 35 e; inserted as e, a, d, b, c.
		const string Shelf = "create table shelf (id int primary key, k int, name nvarchar(10)); create index ix_k on shelf (k); " +
			"insert into shelf values (1, 35, 'e'); insert into shelf values (2, 5, 'a'); insert into shelf values (3, 25, 'd'); " +
			"insert into shelf values (4, 15, 'b'); insert into shelf values (5, 15, 'c')";

		static SqlCeCommand ShelfByK (Database db)
		{
			SqlCeCommand command = new SqlCeCommand ("shelf", db.Connection);
			command.CommandType = CommandType.TableDirect;
			command.IndexName = "ix_k";
			return command;
		}

		[Fact]
		public void EachSeekFindsItsKeyWhereverTheReaderStands ()
		{
			using (Database db = new Database (Shelf))
			using (SqlCeDataReader reader = ShelfByK (db).ExecuteReader ()) {
				List<string> names = new List<string> ();
				// Seeks move forward and back from wherever the previous one left the reader. 25
				// gives d, 5 gives a, Before 25 gives the last 15 (c), 35 gives e, and After 5
				// gives b.
				foreach (var seek in new [] { (DbSeekOptions.FirstEqual, 25), (DbSeekOptions.FirstEqual, 5),
						(DbSeekOptions.Before, 25), (DbSeekOptions.FirstEqual, 35), (DbSeekOptions.After, 5) }) {
					Assert.True (reader.Seek (seek.Item1, seek.Item2));
					Assert.True (reader.Read ());
					names.Add (reader.GetString (2));
				}
				Assert.Equal ("d a c e b", String.Join (" ", names));
			}
		}

		[Fact]
		public void GetCharsReadsTheSavedRow ()
		{
			using (Database db = new Database (Shelf))
			using (SqlCeDataReader reader = ShelfByK (db).ExecuteReader ()) {
				reader.Seek (DbSeekOptions.Before, 25);
				reader.Read ();
				char [] buffer = new char [4];
				// Before 25 lands on c. A null buffer returns the one-char length, and a 4-char
				// buffer receives just 1 char.
				Assert.Equal (1, reader.GetChars (2, 0, null, 0, 0));
				Assert.Equal (1, reader.GetChars (2, 0, buffer, 0, 4));
				Assert.Equal ('c', buffer [0]);
			}
		}

		[Fact]
		public void ChunkedGetBytesOfTheSavedRowStopsAtTheEndOfTheField ()
		{
			using (Database db = new Database ("create table bin (k int, data varbinary(10)); create index ik_bin on bin (k); " +
					"insert into bin values (1, X'0102030405'); insert into bin values (2, X'06')")) {
				SqlCeCommand command = new SqlCeCommand ("bin", db.Connection);
				command.CommandType = CommandType.TableDirect;
				command.IndexName = "ik_bin";
				using (SqlCeDataReader reader = command.ExecuteReader ()) {
					// Before 2 lands on key 1, which holds 5 bytes, so the read from offset 4
					// returns only 1, the byte 5.
					reader.Seek (DbSeekOptions.Before, 2);
					reader.Read ();
					byte [] buffer = new byte [4];
					Assert.Equal (4, reader.GetBytes (1, 0, buffer, 0, 4));
					Assert.Equal (1, reader.GetBytes (1, 4, buffer, 0, 4));
					Assert.Equal (5, buffer [0]);
				}
			}
		}

		[Fact]
		public void UpdatingARangedSetKeepsItsPlace ()
		{
			using (Database db = new Database (Shelf)) {
				SqlCeCommand command = ShelfByK (db);
				// The range 15..25 covers b, c and d. Updating c in the middle of the loop must
				// not lose the place, so the loop still reaches d and the change lands on id 5.
				command.SetRange (DbRangeOptions.Default, new object [] { 15 }, new object [] { 25 });
				using (SqlCeResultSet rs = command.ExecuteResultSet (ResultSetOptions.Updatable)) {
					List<string> names = new List<string> ();
					while (rs.Read ()) {
						names.Add (rs.GetString (2));
						if (rs.GetString (2) == "c") {
							rs.SetString (2, "C");
							rs.Update ();
						}
					}
					Assert.Equal ("b c d", String.Join (" ", names));
				}
				Assert.Equal ("C", db.Scalar ("select name from shelf where id = 5"));
			}
		}

		[Fact]
		public void ARangedSetScrollsAndCountsTheRowsInsideTheRange ()
		{
			using (Database db = new Database (Shelf)) {
				SqlCeCommand command = ShelfByK (db);
				command.SetRange (DbRangeOptions.Default, new object [] { 15 }, new object [] { 25 });
				using (SqlCeResultSet rs = command.ExecuteResultSet (ResultSetOptions.Scrollable)) {
					// ReadFirst and ReadLast stay inside the range, and the view counts only its
					// three rows.
					Assert.True (rs.ReadFirst ());
					Assert.Equal ("b", rs.GetString (2));
					Assert.True (rs.ReadLast ());
					Assert.Equal ("d", rs.GetString (2));
					Assert.Equal (3, rs.ResultSetView.Count);
				}
			}
		}

		[Fact]
		public void ASoughtRowKeepsItsPlace ()
		{
			using (Database db = new Database (Shelf))
			using (SqlCeResultSet rs = ShelfByK (db).ExecuteResultSet (ResultSetOptions.Updatable | ResultSetOptions.Scrollable)) {
				// FirstEqual 25 finds d, id 3. After Update the set is still on that row, and Read
				// moves on to e, the next row in index order. LastEqual 15 then finds c, and
				// ReadPrevious steps back to b.
				rs.Seek (DbSeekOptions.FirstEqual, 25);
				rs.Read ();
				rs.SetString (2, "D");
				rs.Update ();
				Assert.Equal ("D", rs.GetString (2));
				Assert.Equal ("D", db.Scalar ("select name from shelf where id = 3"));
				Assert.True (rs.Read ());
				Assert.Equal ("e", rs.GetString (2));
				rs.Seek (DbSeekOptions.LastEqual, 15);
				rs.Read ();
				Assert.Equal ("c", rs.GetString (2));
				Assert.True (rs.ReadPrevious ());
				Assert.Equal ("b", rs.GetString (2));
			}
		}
	}
}
