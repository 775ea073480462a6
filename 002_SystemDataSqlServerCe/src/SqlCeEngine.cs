using System;
using System.IO;

using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe {
	/// <summary>
	/// Creates database files through SQLite; the maintenance methods below do nothing and Verify
	/// always reports success.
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
		}

		public void Repair (string connectionString, RepairOption option)
		{
		}

		public void Shrink ()
		{
		}

		public void Upgrade ()
		{
		}

		public void Upgrade (string connectionString)
		{
		}

		public bool Verify ()
		{
			return true;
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
