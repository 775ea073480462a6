/*
 * Adapts rows through the standard DbDataAdapter while also holding an SqliteDataAdapter, exposed
 * as InternalAdapter, which each constructor builds from the select text, command or connection it
 * receives; the four command properties retype the base commands as SqlCeCommand.
 */
namespace System.Data.SqlServerCe {
	public sealed class SqlCeDataAdapter : System.Data.Common.DbDataAdapter
	{
		RedFiveLabs.SQLite.SqliteDataAdapter adapter;

		public SqlCeDataAdapter ()
		{
			adapter = new RedFiveLabs.SQLite.SqliteDataAdapter ();
		}

		public SqlCeDataAdapter (SqlCeCommand selectCommand)
		{
			// The SQLite adapter takes the inner command, while the base SelectCommand keeps the
			// wrapper; a null selectCommand throws NullReferenceException before either is set.
			adapter = new RedFiveLabs.SQLite.SqliteDataAdapter (selectCommand.InternalCommand);
			SelectCommand = selectCommand;
		}

		public SqlCeDataAdapter (string selectCommandText, SqlCeConnection selectConnection)
		{
			adapter = new RedFiveLabs.SQLite.SqliteDataAdapter (selectCommandText, selectConnection.InternalConnection);
			SelectCommand = new SqlCeCommand (selectCommandText, selectConnection);
		}

		public SqlCeDataAdapter (string selectCommandText, string selectConnectionString)
		{
			adapter = new RedFiveLabs.SQLite.SqliteDataAdapter (selectCommandText, selectConnectionString);
			// The connection string is used twice: once by the internal adapter and once for a new
			// SqlCeConnection behind the wrapper command.
			SelectCommand = new SqlCeCommand (selectCommandText, new SqlCeConnection (selectConnectionString));
		}

		internal RedFiveLabs.SQLite.SqliteDataAdapter InternalAdapter {
			get { return adapter; }
		}

		new public SqlCeCommand SelectCommand {
			// The cast holds for commands set through these typed setters; any other DbCommand
			// placed in the base property makes the getter throw InvalidCastException.
			get { return (SqlCeCommand) base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		new public SqlCeCommand DeleteCommand {
			get { return (SqlCeCommand) base.DeleteCommand; }
			set { base.DeleteCommand = value; }
		}

		new public SqlCeCommand InsertCommand {
			get { return (SqlCeCommand) base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		new public SqlCeCommand UpdateCommand {
			get { return (SqlCeCommand) base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}
	}
}
