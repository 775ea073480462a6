/*
 * Checks that the collection's insert, index, replace, remove and clear operations change what an
 * insert binds. It also checks that cloning a parameter copies its settings into a separate
 * object. The Insert helper empties t, runs the command, and returns the single row as 'a,b'.
 */
using System;
using System.Data.SqlServerCe;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class ParameterTests
	{
		static string Insert (Database db, SqlCeCommand insert)
		{
			db.Run ("delete from t");
			insert.ExecuteNonQuery ();
			return (string) db.Scalar ("select a || ',' || b from t");
		}

		[Fact]
		public void CollectionChangesStayInStepWithTheBoundValues ()
		{
			using (Database db = new Database ("create table t (a nvarchar(5), b nvarchar(5))")) {
				SqlCeCommand insert = new SqlCeCommand ("insert into t values (@a, @b)", db.Connection);
				SqlCeParameterCollection p = insert.Parameters;
				SqlCeParameter a = p.Add ("@a", "a1");
				SqlCeParameter b = new SqlCeParameter ("@b", "b1");
				// Inserting b at 0 pushes a to index 1; the values still bind by name.
				p.Insert (0, b);
				Assert.Same (b, p [0]);
				Assert.Same (a, p ["@a"]);
				Assert.Equal (1, p.IndexOf (a));
				Assert.Equal (0, p.IndexOf ("@b"));
				Assert.True (p.Contains (a));
				Assert.True (p.Contains ("@b"));
				Assert.Equal ("a1,b1", Insert (db, insert));

				p [0] = new SqlCeParameter ("@b", "b2");
				Assert.Equal ("a1,b2", Insert (db, insert));
				// Replacing by name swaps in a new object, so the old a is no longer in the
				// collection.
				p ["@a"] = new SqlCeParameter ("@a", "a2");
				Assert.Equal ("a2,b2", Insert (db, insert));
				Assert.False (p.Contains (a));

				p.RemoveAt ("@a");
				Assert.Equal (1, p.Count);
				Assert.Equal ("@b", p [0].ParameterName);
				// After @a is removed by name only @b is left; adding @a and then removing index 0
				// drops @b, which is then re-added at the end.
				p.Add ("@a", "a3");
				p.RemoveAt (0);
				p.Add ("@b", "b3");
				Assert.Equal ("a3,b3", Insert (db, insert));
				p.Remove (p ["@b"]);
				Assert.Equal (-1, p.IndexOf ("@b"));
				SqlCeParameter [] copy = new SqlCeParameter [1];
				// Only @a remains after the Remove, so a one-slot array is enough for CopyTo.
				p.CopyTo (copy, 0);
				Assert.Same (p [0], copy [0]);

				p.Clear ();
				Assert.Equal (0, p.Count);
				p.AddWithValue ("@a", "a4");
				p.AddWithValue ("@b", "b4");
				Assert.Equal ("a4,b4", Insert (db, insert));
			}
		}

		[Fact]
		public void CloneGivesAnEqualSeparateParameter ()
		{
			SqlCeParameter original = new SqlCeParameter ("@n", SqlDbType.NVarChar, 20, "name");
			original.Value = "x";
			original.Precision = 3;
			SqlCeParameter clone = (SqlCeParameter) ((ICloneable) original).Clone ();
			Assert.NotSame (original, clone);
			Assert.Equal ("@n", clone.ParameterName);
			Assert.Equal (SqlDbType.NVarChar, clone.SqlDbType);
			Assert.Equal (original.DbType, clone.DbType);
			Assert.Equal (20, clone.Size);
			Assert.Equal ("name", clone.SourceColumn);
			Assert.Equal ((byte) 3, clone.Precision);
			Assert.Equal ("x", clone.Value);
			// Changing the clone's value must leave the original's value unchanged.
			clone.Value = "y";
			Assert.Equal ("x", original.Value);
		}
	}
}
