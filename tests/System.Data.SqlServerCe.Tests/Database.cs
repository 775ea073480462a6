/*
 * Gives each test its own database file, under a random name in the temp folder, with a connection
 * opened once in the constructor. Run and Scalar execute SQL on that connection. Dispose disposes
 * the connection and then deletes the file.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;

namespace System.Data.SqlServerCe.Tests
{
	/// <summary>
	/// A new database file for one test, with an open connection; deleted on Dispose.
	/// </summary>
	public sealed class Database : IDisposable
	{
		public readonly string File = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".sdf");
		public readonly SqlCeConnection Connection;

		public Database (string setupSql = null)
		{
			new SqlCeEngine (ConnectionString).CreateDatabase ();
			Connection = new SqlCeConnection (ConnectionString);
			Connection.Open ();
			// The setup text splits on every ';', including any inside quotes; blank pieces, such
			// as the one after a trailing ';', are skipped.
			if (setupSql != null)
				foreach (string statement in setupSql.Split (';'))
					if (statement.Trim ().Length > 0)
						Run (statement);
		}

		public string ConnectionString {
			get { return "Data Source=" + File; }
		}

		public int Run (string sql)
		{
			return new SqlCeCommand (sql, Connection).ExecuteNonQuery ();
		}

		public object Scalar (string sql)
		{
			return new SqlCeCommand (sql, Connection).ExecuteScalar ();
		}

		public void Dispose ()
		{
			Connection.Dispose ();
			System.IO.File.Delete (File);
		}
	}
}
