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
				Assert.Equal ("t", command.CommandText);
				using (SqlCeDataReader reader = command.ExecuteReader ())
					Assert.Equal ("b d a c", ReadAll (reader));
			}
		}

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
				Exception e = Assert.ThrowsAny<Exception> (() => command.ExecuteReader ());
				Assert.Contains ("nosuch", e.Message);
			}
		}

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
			foreach (bool ranged in new [] { false, true }) {
				using (Database db = new Database (Rows)) {
					SqlCeCommand command = TableDirect (db, "ik");
					if (ranged)
						command.SetRange (DbRangeOptions.Default, new object [] { 10 }, new object [] { 30 });
					using (SqlCeDataReader reader = command.ExecuteReader ()) {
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
	}
}
