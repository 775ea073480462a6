/*
 * Creates a database file in the temp folder, makes a fruit table, inserts three rows through
 * bound parameters and prints them in id order, then deletes the file.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

class Program
{
	static void Main ()
	{
		string file = Path.Combine (Path.GetTempPath (), "example.sdf");
		// Deleting first gives CreateDatabase a fresh path; File.Delete does nothing when the file
		// is absent.
		File.Delete (file);
		string connectionString = "Data Source=" + file;

		using (SqlCeEngine engine = new SqlCeEngine (connectionString))
			engine.CreateDatabase ();

		using (SqlCeConnection connection = new SqlCeConnection (connectionString)) {
			connection.Open ();
			new SqlCeCommand ("create table fruit (id int primary key, name nvarchar(20))", connection).ExecuteNonQuery ();

			SqlCeCommand insert = new SqlCeCommand ("insert into fruit (id, name) values (@id, @name)", connection);
			string [] names = { "apple", "pear", "plum" };
			for (int i = 0; i < names.Length; i++) {
				// Clearing before each pass leaves only this row's @id and @name bound, so the ids
				// run 1, 2, 3.
				insert.Parameters.Clear ();
				insert.Parameters.AddWithValue ("@id", i + 1);
				insert.Parameters.AddWithValue ("@name", names [i]);
				insert.ExecuteNonQuery ();
			}

			using (SqlCeDataReader reader = new SqlCeCommand ("select id, name from fruit order by id", connection).ExecuteReader ()) {
				while (reader.Read ())
					Console.WriteLine ("{0} {1}", reader.GetInt32 (0), reader.GetString (1));
			}
		}
		File.Delete (file);
	}
}
