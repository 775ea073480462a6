/*
 * Checks SqlCeDataReader on table v, which Filled gives two rows: i = 7 with every column set, and
 * i = 8 with everything else null. The tests read the typed and SqlType getters, null handling,
 * names, ordinals and schema rows, and a second result set through NextResult. A further test
 * reads with a CommandBehavior passed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class ReaderTests
	{
		/// <summary>
		/// Nine columns, at ordinals 0 to 8 in this order; the tests index columns by these
		/// ordinals.
		/// </summary>
		const string Table = "create table v (i int, b bigint, s nvarchar(10), f float, d datetime, m money, g uniqueidentifier, bin varbinary(10), bit bit)";

		static readonly DateTime When = new DateTime (2020, 5, 6, 7, 8, 9);
		static readonly Guid Id = new Guid ("0f8fad5b-d9cb-469f-a165-70867728950e");

		static Database Filled ()
		{
			Database db = new Database (Table);
			SqlCeCommand insert = new SqlCeCommand ("insert into v values (@i, @b, @s, @f, @d, @m, @g, @bin, @bit)", db.Connection);
			insert.Parameters.AddWithValue ("@i", 7);
			// 1L << 40 is 1099511627776, which is beyond int range, so it goes in the bigint
			// column.
			insert.Parameters.AddWithValue ("@b", 1L << 40);
			insert.Parameters.AddWithValue ("@s", "seven");
			insert.Parameters.AddWithValue ("@f", 2.5);
			insert.Parameters.AddWithValue ("@d", When);
			insert.Parameters.AddWithValue ("@m", 12.34m);
			insert.Parameters.AddWithValue ("@g", Id);
			insert.Parameters.AddWithValue ("@bin", new byte [] { 1, 2, 3 });
			insert.Parameters.AddWithValue ("@bit", true);
			insert.ExecuteNonQuery ();
			// Only i is given, so the other eight columns of this row are null.
			db.Run ("insert into v (i) values (8)");
			return db;
		}

		[Fact]
		public void TypedAndSqlTypeGettersGiveTheStoredValues ()
		{
			using (Database db = Filled ())
			using (SqlCeDataReader r = new SqlCeCommand ("select * from v order by i", db.Connection).ExecuteReader ()) {
				Assert.True (r.HasRows);
				Assert.Equal (9, r.FieldCount);
				Assert.True (r.Read ());
				Assert.Equal (7, r.GetInt32 (0));
				Assert.Equal (1L << 40, r.GetInt64 (1));
				Assert.Equal ("seven", r.GetString (2));
				Assert.Equal (2.5, r.GetDouble (3));
				Assert.Equal (When, r.GetDateTime (4));
				Assert.Equal (12.34m, r.GetDecimal (5));
				Assert.Equal (Id, r.GetGuid (6));
				// Ordinal 7 (bin) has no plain typed check; its bytes are checked only through
				// GetSqlBinary below.
				Assert.True (r.GetBoolean (8));
				Assert.Equal (new SqlInt32 (7), r.GetSqlInt32 (0));
				Assert.Equal (new SqlInt64 (1L << 40), r.GetSqlInt64 (1));
				Assert.Equal (new SqlString ("seven"), r.GetSqlString (2));
				Assert.Equal (new SqlDouble (2.5), r.GetSqlDouble (3));
				Assert.Equal (new SqlDateTime (When), r.GetSqlDateTime (4));
				Assert.Equal (new SqlMoney (12.34m), r.GetSqlMoney (5));
				Assert.Equal (new SqlGuid (Id), r.GetSqlGuid (6));
				Assert.Equal (new byte [] { 1, 2, 3 }, r.GetSqlBinary (7).Value);
				Assert.Equal (SqlBoolean.True, r.GetSqlBoolean (8));

				Assert.True (r.Read ());
				Assert.False (r.IsDBNull (0));
				// Starting at 1 skips i, the one column that is set in the second row.
				for (int i = 1; i < r.FieldCount; i++)
					Assert.True (r.IsDBNull (i));
				Assert.True (r.GetSqlString (2).IsNull);
				Assert.True (r.GetSqlInt64 (1).IsNull);
				Assert.True (r.GetSqlBinary (7).IsNull);
				// Only two rows exist, so a third Read returns false.
				Assert.False (r.Read ());
			}
		}

		[Fact]
		public void NamesOrdinalsFieldTypesAndSchemaTable ()
		{
			using (Database db = Filled ())
			using (SqlCeDataReader r = new SqlCeCommand ("select i, s from v", db.Connection).ExecuteReader ()) {
				Assert.Equal ("s", r.GetName (1));
				Assert.Equal (1, r.GetOrdinal ("s"));
				Assert.Equal (typeof (string), r.GetFieldType (1));
				DataTable schema = r.GetSchemaTable ();
				// Schema row 1 describes s, the second selected column, giving its source table
				// and column.
				Assert.Equal ("v", schema.Rows [1] ["BaseTableName"]);
				Assert.Equal ("s", schema.Rows [1] ["BaseColumnName"]);
			}
		}

		[Fact]
		public void NextResultMovesToTheSecondSelect ()
		{
			using (Database db = Filled ())
			using (SqlCeDataReader r = new SqlCeCommand ("select i from v order by i; select s from v where i = 7", db.Connection).ExecuteReader ()) {
				List<object> values = new List<object> ();
				while (r.Read ())
					values.Add (r.GetValue (0));
				Assert.True (r.NextResult ());
				Assert.True (r.HasRows);
				while (r.Read ())
					values.Add (r.GetValue (0));
				Assert.False (r.NextResult ());
				// The first select gives 7, then 8; the second select gives the s of row 7.
				Assert.Equal (new object [] { 7, 8, "seven" }, values);
			}
		}

		[Fact]
		public void ACommandBehaviorStillReadsEveryRow ()
		{
			// The behavior flag must not change which rows come back: both 7 and 8 are read in
			// order.
			using (Database db = Filled ())
			using (SqlCeDataReader r = new SqlCeCommand ("select i from v order by i", db.Connection).ExecuteReader (CommandBehavior.CloseConnection)) {
				List<object> values = new List<object> ();
				while (r.Read ())
					values.Add (r.GetValue (0));
				Assert.Equal (new object [] { 7, 8 }, values);
			}
		}
	}
}
