/*
 * Adapts a SQLite connection to the SqlCe connection API. Only the Data Source key of the SqlCe
 * connection string is passed on. It is rebuilt into a SQLite connection string at construction
 * and again whenever ConnectionString is set, while the caller's own string is kept and returned
 * unchanged. Open and BeginTransaction turn a DbException into SqlCeException; Close,
 * ChangeDatabase and GetSchema call straight through.
 */
using System;
using System.Data;
using System.Data.Common;
using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// A connection to the database file named by the Data Source of a SqlCe connection string,
	/// opened through SQLite.
	/// </summary>
	public sealed class SqlCeConnection : DbConnection
	{
		SqliteConnection connection;
		string connectionString;

		#region Constructors

		public SqlCeConnection ()
			: this (String.Empty)
		{
		}

		public SqlCeConnection (string connectionString)
		{
			this.connectionString = connectionString;
			// The inner connection exists from construction on, even for the parameterless
			// constructor, so every other member can use it without a null check.
			connection = new SqliteConnection (GetInternalConnectionString (connectionString));
		}

		#endregion

		#region Properties

		internal SqliteConnection InternalConnection {
			get { return connection; }
		}

		public override string ConnectionString {
			get { return connectionString; }
			set {
				connectionString = value;
				connection.ConnectionString = GetInternalConnectionString (value);
			}
		}

		public override string Database {
			get { return connection.Database; }
		}

		public override string DataSource {
			// Parsed again from the caller's string on every call, so it always follows the latest
			// ConnectionString.
			get { return new SqlCeConnectionStringParser (connectionString).DataSource; }
		}

		public override string ServerVersion {
			get { return connection.ServerVersion; }
		}

		public override ConnectionState State {
			get { return connection.State; }
		}

		#endregion

		#region Methods

		internal static string GetInternalConnectionString (string connectionString)
		{
			// Every key except Data Source is dropped. For example, "Data Source=app.sdf; Max
			// Database Size=256" becomes "Data Source=app.sdf".
			return String.Format ("Data Source={0}", new SqlCeConnectionStringParser (connectionString).DataSource);
		}

		public override void Open ()
		{
			try {
				connection.Open ();
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		public override void Close ()
		{
			connection.Close ();
		}

		public override void ChangeDatabase (string databaseName)
		{
			connection.ChangeDatabase (databaseName);
		}

		public new SqlCeTransaction BeginTransaction ()
		{
			return BeginTransaction (IsolationLevel.Unspecified);
		}

		public new SqlCeTransaction BeginTransaction (IsolationLevel isolationLevel)
		{
			try {
				// The SqlCe transaction holds both this connection and the SQLite transaction. The
				// isolation level is passed as given, so the Unspecified value from the
				// parameterless overload is left for SQLite to interpret.
				return new SqlCeTransaction (this, connection.BeginTransaction (isolationLevel));
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		protected override DbTransaction BeginDbTransaction (IsolationLevel isolationLevel)
		{
			return BeginTransaction (isolationLevel);
		}

		public new SqlCeCommand CreateCommand ()
		{
			return new SqlCeCommand (String.Empty, this);
		}

		protected override DbCommand CreateDbCommand ()
		{
			return CreateCommand ();
		}

		public override DataTable GetSchema ()
		{
			return GetSchema (DbMetaDataCollectionNames.MetaDataCollections, null);
		}

		public override DataTable GetSchema (string collectionName)
		{
			return GetSchema (collectionName, null);
		}

		public override DataTable GetSchema (string collectionName, string [] restrictionValues)
		{
			return connection.GetSchema (collectionName, restrictionValues);
		}

		protected override void Dispose (bool disposing)
		{
			// Only an explicit Dispose closes the inner connection; Dispose(false) leaves it as it
			// is.
			if (disposing)
				Close ();
			base.Dispose (disposing);
		}

		#endregion
	}
}
