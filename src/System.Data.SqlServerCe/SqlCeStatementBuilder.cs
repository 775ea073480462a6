/*
 * Builds parameterized insert, update and delete commands for a select that reads from one table.
 * The constructor runs the select schema-only with key information and keeps the resulting schema
 * table. Each Build method walks that table, one row per result column, and throws if the columns
 * come from more than one base table. Parameters named @Column carry new values and parameters
 * named @Old_Column carry original values, typed from the metadata entry with the same result
 * column name. Update and delete find the row by its key columns, or by every column when there is
 * no key.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe {
	internal class SqlCeStatementBuilder {
		/// <summary>
		/// One row per result column, with BaseTableName, BaseColumnName, ColumnName and IsKey read
		/// by the builders.
		/// </summary>
		DataTable schemaInfos;
		SqlCeCommand update;
		SqlCeCommand insert;
		SqlCeCommand delete;
		SqlCeConnection connection;
		SqlMetaData [] metaData;

		public SqlCeStatementBuilder (SqlCeCommand select, SqlMetaData [] metaData)
		{
			connection = select.Connection;
			this.metaData = metaData;
			// The reader is only needed for its schema table and is disposed right after.
			using (DbDataReader reader = select.ExecuteReader (CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)) {
				schemaInfos = reader.GetSchemaTable();
			}
		}

		public void BuildStatements ()
		{
			// Builds all three commands up front; each property below rebuilds its command only if
			// it is still null.
			BuildDeleteCommand ();
			BuildInsertCommand ();
			BuildUpdateCommand ();
		}

		public SqlCeCommand UpdateCommand {
			get {
				if (update == null)
					BuildUpdateCommand ();
				return update;
			}
		}

		public SqlCeCommand InsertCommand {
			get {
				if (insert == null)
					BuildInsertCommand ();
				return insert;
			}
		}

		public SqlCeCommand DeleteCommand {
			get {
				if (delete == null)
					BuildDeleteCommand ();
				return delete;
			}
		}

		SqlMetaData GetMetaData (string columnName)
		{
			// Compares the result column name exactly and returns null if no entry matches.
			foreach (SqlMetaData md in metaData) {
				if (md.Name == columnName) {
					return md;
				}
			}
			return null;
		}

		void BuildInsertCommand ()
		{
			insert = new SqlCeCommand ();
			insert.Connection = connection;

			StringBuilder command = new StringBuilder ();
			StringBuilder values = new StringBuilder ();
			string tableName = String.Empty;
			foreach (DataRow row in schemaInfos.Rows) {
				// The first column fixes the table name and opens the statement; later columns
				// must come from the same table.
				if (command.Length == 0) {
					tableName = row ["BaseTableName"].ToString ();
					command.AppendFormat (CultureInfo.InvariantCulture, "insert into {0} (", tableName);
				} else {
					if (row ["BaseTableName"].ToString () != tableName)
						throw new SqlCeException ("SqlCeResultSet only supports single table selection.");
					command.Append (", ");
				}
				if (values.Length > 0)
					values.Append (", ");
				
				string columnName = row ["BaseColumnName"].ToString ();
				// Parameters are named after the result column, which differs from the base column
				// when the select gives it an alias.
				string fieldName = String.Format ("@{0}", row ["ColumnName"]);
				command.Append (columnName);
				values.Append (fieldName);

				SqlMetaData md = GetMetaData (row ["ColumnName"].ToString ());
				insert.Parameters.Add (fieldName, md.SqlDbType);
			}

			// For columns Id and Name of table T this gives "insert into T (Id, Name) values (@Id,
			// @Name)".
			insert.CommandText = String.Format ("{0}) values ({1})", command.ToString (), values.ToString ());
		}

		void BuildUpdateCommand ()
		{
			update = new SqlCeCommand ();
			update.Connection = connection;

			StringBuilder command = new StringBuilder ();
			StringBuilder where = new StringBuilder ();
			string tableName = null;
			foreach (DataRow row in schemaInfos.Rows) {
				string columnName = row ["BaseColumnName"].ToString ();
				string fieldName = String.Format ("@{0}", row ["ColumnName"]);
				if (tableName == null)
					tableName = row ["BaseTableName"].ToString ();
				if (row ["BaseTableName"].ToString () != tableName)
					throw new SqlCeException ("SqlCeResultSet only supports single table selection.");

				SqlMetaData md = GetMetaData (row ["ColumnName"].ToString ());
				// Every column goes to the set list, and key columns also to the where clause, which
				// finds the row by its original key through @Old_ parameters.
				if ((bool)row ["IsKey"]) {
					if (where.Length > 0)
						where.Append (" and ");
					string oldFieldName = String.Format ("@Old_{0}", row ["ColumnName"]);
					where.AppendFormat (CultureInfo.InvariantCulture, "{0} = {1}", columnName, oldFieldName);
					update.Parameters.Add (oldFieldName, md.SqlDbType);
				}
				if (command.Length == 0)
					command.AppendFormat (CultureInfo.InvariantCulture, "update {0} set ", tableName);
				else
					command.Append (", ");
				// The set list uses the base column name but the result column's parameter.
				command.AppendFormat (CultureInfo.InvariantCulture, "{0} = {1}", columnName, fieldName);

				update.Parameters.Add (fieldName, md.SqlDbType);
			}
			// Without a key column the row is matched on all of its original values.
			if (where.Length == 0)
				BuildWhereClause (update, where);
			// With key Id on table T this gives "update T set Id = @Id, Name = @Name where Id =
			// @Old_Id".
			update.CommandText = String.Format ("{0} where {1}", command.ToString (), where.ToString ());
		}

		void BuildWhereClause (SqlCeCommand command, StringBuilder where)
		{
			int index = 0;
			foreach (DataRow row in schemaInfos.Rows) {
				if (index > 0)
					where.Append (" and ");
				index++;
				string columnName = row ["BaseColumnName"].ToString ();
				string fieldName = String.Format ("@Old_{0}", row ["ColumnName"]);
				// "is" also matches a null original value.
				where.AppendFormat (CultureInfo.InvariantCulture, "{0} is {1}", columnName, fieldName);

				SqlMetaData md = GetMetaData (row ["ColumnName"].ToString ());
				command.Parameters.Add (fieldName, md.SqlDbType);
			}
		}

		void BuildDeleteCommand ()
		{
			delete = new SqlCeCommand ();
			delete.Connection = connection;

			StringBuilder where = new StringBuilder ();
			string tableName = null;
			int index = 0;
			foreach (DataRow row in schemaInfos.Rows) {
				string columnName = row ["BaseColumnName"].ToString ();
				// The row is found by its original key, as in the update.
				string fieldName = String.Format ("@Old_{0}", row ["ColumnName"]);
				if (tableName == null)
					tableName = row ["BaseTableName"].ToString ();
				if (row ["BaseTableName"].ToString () != tableName)
					throw new SqlCeException ("SqlCeResultSet only supports single table selection.");
				
				// The first column writes the statement head, so the where conditions follow it
				// directly.
				if (where.Length == 0) {
					where.AppendFormat (CultureInfo.InvariantCulture, "delete from {0} where ", tableName);
				}
				if ((bool)row ["IsKey"]) {
					if (index > 0)
						where.Append (" and ");
					where.AppendFormat (CultureInfo.InvariantCulture, "{0} = {1}", columnName, fieldName);
					index++;

					SqlMetaData md = GetMetaData (row ["ColumnName"].ToString ());
					delete.Parameters.Add (fieldName, md.SqlDbType);
				}
			}
			// The head is already in the builder, so the fallback conditions are appended after
			// it.
			if (index == 0)
				BuildWhereClause (delete, where);
			delete.CommandText = where.ToString ();
		}
	}
}
