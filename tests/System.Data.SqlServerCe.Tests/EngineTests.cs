/*
 * Checks SqlCeEngine maintenance calls on a database filled with 2000 rows. Shrink, and Compact
 * with no destination, must shrink the file in place. Compact, Repair and Upgrade to a destination
 * must each produce a readable full copy. Verify must pass a sound file and fail one that has a
 * stretch overwritten with random bytes.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class EngineTests
	{
		/// <summary>
		/// Database splits this into three statements. Row 1 holds 'keep'; the recursive query adds
		/// ids 2 through 2000, each body being its id zero-padded to 200 digits, for 2000 rows in
		/// all.
		/// </summary>
		const string Rows = "create table t (id int, body nvarchar(200)); insert into t values (1, 'keep'); " +
			"with recursive n(i) as (select 2 union all select i + 1 from n where i < 2000) insert into t select i, printf('%0200d', i) from n";

		[Theory]
		[InlineData ("shrink")]
		[InlineData ("compact")]
		public void ShrinkAndCompactRebuildInPlace (string how)
		{
			using (Database db = new Database (Rows)) {
				// Deleting the 1999 padded rows leaves free space, so a rebuild must end with a
				// smaller file while row 1 survives.
				db.Run ("delete from t where id > 1");
				long before = new FileInfo (db.File).Length;
				SqlCeEngine engine = new SqlCeEngine (db.ConnectionString);
				if (how == "shrink")
					engine.Shrink ();
				else
					engine.Compact (null);
				Assert.True (new FileInfo (db.File).Length < before);
				Assert.Equal ("keep", db.Scalar ("select body from t"));
			}
		}

		[Theory]
		[InlineData ("compact")]
		[InlineData ("repair")]
		[InlineData ("upgrade")]
		public void CompactRepairAndUpgradeWriteACopyToTheDestination (string how)
		{
			using (Database db = new Database (Rows)) {
				string copy = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".sdf");
				string destination = "Data Source=" + copy;
				SqlCeEngine engine = new SqlCeEngine (db.ConnectionString);
				try {
					if (how == "compact")
						engine.Compact (destination);
					else if (how == "repair")
						engine.Repair (destination, default (RepairOption));
					else
						engine.Upgrade (destination);
					using (SqlCeConnection connection = new SqlCeConnection (destination)) {
						connection.Open ();
						Assert.Equal (2000L, new SqlCeCommand ("select count(*) from t", connection).ExecuteScalar ());
					}
					// Compacting to a destination that now exists must throw.
					Assert.Throws<SqlCeException> (() => engine.Compact (destination));
				} finally {
					File.Delete (copy);
				}
			}
		}

		[Fact]
		public void VerifyTellsASoundFileFromADamagedOne ()
		{
			using (Database db = new Database (Rows)) {
				SqlCeEngine engine = new SqlCeEngine (db.ConnectionString);
				Assert.True (engine.Verify ());
				db.Connection.Close ();
				using (FileStream file = new FileStream (db.File, FileMode.Open)) {
					// Writes 16384 seeded random bytes starting at byte 8192; the connection was
					// closed first.
					file.Position = 4096 * 2;
					byte [] garbage = new byte [4096 * 4];
					new Random (1).NextBytes (garbage);
					file.Write (garbage, 0, garbage.Length);
				}
				Assert.False (engine.Verify ());
			}
		}
	}
}
