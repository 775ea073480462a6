/*
 * Wraps a SQLite command behind the SqlCe command API. The CommandText and CommandType setters
 * both rebuild the inner SQL, while Connection and Transaction hand their inner SQLite objects to
 * the inner command. Readers and result sets are built from this command together with whatever
 * range SetRange saved. A DbException from prepare, execute or reader setup is rethrown as
 * SqlCeException, with the original exception kept as its inner exception.
 */
using System;
using System.Data;
using System.Data.Common;
using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Runs SQL through a SQLite command. With CommandType.TableDirect, CommandText names a table
	/// and the inner command selects all of its rows, optionally limited by SetRange on IndexName.
	/// Engine errors are rethrown as SqlCeException with the original inside.
	/// </summary>
	public sealed class SqlCeCommand : DbCommand
	{
		SqliteCommand command;
		SqlCeConnection connection;
		SqlCeTransaction transaction;
		SqlCeParameterCollection parameters;
		string commandText = String.Empty;
		CommandType commandType = CommandType.Text;
		string indexName;
		/// <summary>
		/// Set by SetRange and cleared nowhere in this class. The range options and data are passed
		/// to every reader and result set either way; RangeDefined tells whether SetRange supplied
		/// them.
		/// </summary>
		bool rangeDefined;
		DbRangeOptions rangeOptions = DbRangeOptions.Default;
		object [] rangeStartData;
		object [] rangeEndData;
		bool designTimeVisible = true;
		// A reader runs its command more than once (SqlCeDataReader counts the rows first), so a
		// data adapter's update commands run as non-queries unless the caller asks otherwise.
		UpdateRowSource updatedRowSource = UpdateRowSource.None;

		#region Constructors

		public SqlCeCommand ()
		{
			command = new SqliteCommand ();
			// The collection wraps the inner command's Parameters, so parameters are held where
			// the SQLite command keeps them.
			parameters = new SqlCeParameterCollection (command.Parameters);
		}

		public SqlCeCommand (string commandText)
			: this ()
		{
			CommandText = commandText;
		}

		public SqlCeCommand (string commandText, SqlCeConnection connection)
			: this (commandText)
		{
			Connection = connection;
		}

		#endregion

		#region Properties

		internal SqliteCommand InternalCommand {
			get { return command; }
		}

		internal bool RangeDefined {
			get { return rangeDefined; }
		}

		public override string CommandText {
			// Returns the text as it was given, so a TableDirect command still reports the bare
			// table name rather than the generated select.
			get { return commandText; }
			set {
				commandText = value;
				SetInternalCommandText ();
			}
		}

		public override CommandType CommandType {
			get { return commandType; }
			set {
				commandType = value;
				SetInternalCommandText ();
			}
		}

		public override int CommandTimeout {
			get { return command.CommandTimeout; }
			set { command.CommandTimeout = value; }
		}

		public string IndexName {
			get { return indexName; }
			set { indexName = value; }
		}

		public new SqlCeConnection Connection {
			get { return connection; }
			set {
				connection = value;
				// A null connection also clears the inner SQLite connection, so the two never
				// point at different databases.
				command.Connection = value == null ? null : value.InternalConnection;
			}
		}

		protected override DbConnection DbConnection {
			get { return Connection; }
			// Assigning a DbConnection of any other type fails the cast with InvalidCastException.
			set { Connection = (SqlCeConnection) value; }
		}

		public new SqlCeParameterCollection Parameters {
			get { return parameters; }
		}

		protected override DbParameterCollection DbParameterCollection {
			get { return parameters; }
		}

		public new SqlCeTransaction Transaction {
			get { return transaction; }
			set {
				transaction = value;
				command.Transaction = value == null ? null : value.InternalTransaction;
			}
		}

		protected override DbTransaction DbTransaction {
			get { return Transaction; }
			set { Transaction = (SqlCeTransaction) value; }
		}

		public override bool DesignTimeVisible {
			get { return designTimeVisible; }
			set { designTimeVisible = value; }
		}

		public override UpdateRowSource UpdatedRowSource {
			get { return updatedRowSource; }
			set { updatedRowSource = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Both setters call this, so CommandText and CommandType may be set in either order. "t"
		/// followed by TableDirect, or TableDirect followed by "t", both end as "select * from t".
		/// </summary>
		void SetInternalCommandText ()
		{
			if (commandType == CommandType.TableDirect)
				command.CommandText = String.Format ("select * from {0}", commandText);
			else
				command.CommandText = commandText;
		}

		/// <summary>
		/// Limits a TableDirect reader to the rows of IndexName between startData and endData.
		/// </summary>
		public void SetRange (DbRangeOptions dbRangeOptions, object [] startData, object [] endData)
		{
			// The arrays are stored by reference and are not checked against each other or against
			// IndexName. They apply to readers and result sets created after this call.
			rangeOptions = dbRangeOptions;
			rangeStartData = startData;
			rangeEndData = endData;
			rangeDefined = true;
		}

		public override void Cancel ()
		{
			command.Cancel ();
		}

		public override void Prepare ()
		{
			try {
				command.Prepare ();
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		public new SqlCeParameter CreateParameter ()
		{
			return new SqlCeParameter ();
		}

		protected override DbParameter CreateDbParameter ()
		{
			return CreateParameter ();
		}

		public override int ExecuteNonQuery ()
		{
			try {
				// Only a DbException is wrapped; exceptions of any other type pass through
				// unchanged, here and in the other wrapped calls.
				return command.ExecuteNonQuery ();
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		public override object ExecuteScalar ()
		{
			try {
				return command.ExecuteScalar ();
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		public new SqlCeDataReader ExecuteReader ()
		{
			return ExecuteReader (CommandBehavior.Default);
		}

		public new SqlCeDataReader ExecuteReader (CommandBehavior behavior)
		{
			try {
				// Building the reader can itself fail, as it does for an unknown index name, so
				// construction sits inside the same wrapping as the execute calls.
				return new SqlCeDataReader (this, behavior, rangeOptions, rangeStartData, rangeEndData);
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		protected override DbDataReader ExecuteDbDataReader (CommandBehavior behavior)
		{
			return ExecuteReader (behavior);
		}

		public SqlCeResultSet ExecuteResultSet (ResultSetOptions options)
		{
			try {
				return new SqlCeResultSet (options, this, rangeOptions, rangeStartData, rangeEndData);
			} catch (DbException e) {
				throw new SqlCeException (e.Message, e);
			}
		}

		#endregion
	}
}
