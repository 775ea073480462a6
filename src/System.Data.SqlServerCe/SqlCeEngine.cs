using System;
using System.Data.Common;
using System.IO;

using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe {
	/// <summary>
	/// Creates and maintains database files through SQLite: Compact, Shrink, Repair and Upgrade
	/// rebuild the database (VACUUM), in place or into the file of a destination connection
	/// string, and Verify runs SQLite's integrity check.
	/// </summary>
	public sealed class SqlCeEngine : IDisposable
	{
		private string connectionString;

		public SqlCeEngine ()
			: this (string.Empty)
		{
		}

		public SqlCeEngine (string connectionString)
		{
			this.connectionString = connectionString;
		}

		public void CreateDatabase ()
		{
			SqlCeConnectionStringParser parser = new SqlCeConnectionStringParser (connectionString);

			// An existing file is refused rather than overwritten, so CreateDatabase on the same
			// path twice throws the second time.
			if (File.Exists (parser.DataSource))
				throw new SqlCeException (String.Format ("Database File {0} allready exists.", parser.DataSource));
			
			SqliteConnection.CreateFile (parser.DataSource);
		}

		public void Compact (string connectionString)
		{			
			Execute ("vacuum", connectionString);
		}

		public void Repair (string connectionString, RepairOption option)
		{
			Execute ("vacuum", connectionString);
		}

		public void Shrink ()
		{
			Execute ("vacuum", null);
		}

		public void Upgrade ()
		{
			Execute ("vacuum", null);
		}

		public void Upgrade (string connectionString)
		{
			Execute ("vacuum", connectionString);
		}

		public bool Verify ()
		{
			try {
				return "ok".Equals (Execute ("pragma integrity_check", null));
			} catch (SqlCeException) {
				return false;
			}
		}

		/// <summary>
		/// Runs sql on the database of LocalConnectionString and gives its first value. With a
		/// destination, the result is written INTO the destination's Data Source instead.
		/// </summary>
		object Execute (string sql, string destination)
		{
			SqliteConnection connection = new SqliteConnection (SqlCeConnection.GetInternalConnectionString (connectionString));
			try {
				connection.Open ();
				SqliteCommand command = new SqliteCommand ();
				command.Connection = connection;
				command.CommandText = sql;
				if (!String.IsNullOrEmpty (destination)) {
					command.CommandText += " into @file";
					command.Parameters.Add (new SqliteParameter ("@file", new SqlCeConnectionStringParser (destination).DataSource));
				}
				return command.ExecuteScalar ();
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			} finally {
				connection.Close ();
			}
		}
		
		public string LocalConnectionString
		{
			get { return connectionString; }
		}

		public void Dispose()
		{
			// Dispose only clears the connection string; no file or connection is held.
			connectionString = string.Empty;
		}
	}
}
