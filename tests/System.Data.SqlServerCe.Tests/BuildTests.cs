/*
 * Checks the built assembly's name, version and file version. It also runs one round trip: create
 * a table in a fresh Database, insert two rows through named parameters, and read them back in id
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Reflection;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class BuildTests
	{
		[Fact]
		public void AssemblyCarriesTheVersionOfVersionCs ()
		{
			Assembly assembly = typeof (SqlCeConnection).Assembly;
			Assert.Equal ("System.Data.SqlServerCe", assembly.GetName ().Name);
			// The assembly version and the file version attribute must both carry the same
			// four-part value.
			Assert.Equal (new Version (3, 5, 10175, 16000), assembly.GetName ().Version);
			Assert.Equal ("3.5.10175.16000", assembly.GetCustomAttribute<AssemblyFileVersionAttribute> ().Version);
		}

		[Fact]
		public void CreateInsertWithParametersAndReadBack ()
		{
			using (Database db = new Database ("create table fruit (id int primary key, name nvarchar(20))")) {
				SqlCeCommand insert = new SqlCeCommand ("insert into fruit (id, name) values (@id, @name)", db.Connection);
				insert.Parameters.AddWithValue ("@id", 1);
				insert.Parameters.AddWithValue ("@name", "apple");
				Assert.Equal (1, insert.ExecuteNonQuery ());
				// The second insert reuses the same command and parameter objects, changing only
				// their values through the name indexer.
				insert.Parameters ["@id"].Value = 2;
				insert.Parameters ["@name"].Value = "pear";
				insert.ExecuteNonQuery ();

				List<string> rows = new List<string> ();
				using (SqlCeDataReader reader = new SqlCeCommand ("select id, name from fruit order by id", db.Connection).ExecuteReader ())
					while (reader.Read ())
						rows.Add (reader.GetInt32 (0) + " " + reader.GetString (1));
				Assert.Equal (new [] { "1 apple", "2 pear" }, rows);
			}
		}
	}
}
