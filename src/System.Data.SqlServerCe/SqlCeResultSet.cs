/*
 * Adds a per-row edit buffer on top of a data reader. The buffer is a SqlCeUpdatableRecord, built
 * on first use from the current row's values. Every typed getter and indexer first asks whether
 * the staged record marks that column as changed, and returns the staged value if so or the base
 * reader's value if not. Every setter writes into the staged record. Update, Insert and Delete
 * capture a record and close the reader. They then fill one of the statement builder's
 * parameterized commands from that record, execute it, and re-count or reposition the reader.
 * Construction must read the column metadata first, then close the reader, build the statements
 * and finally reset the reader.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;

namespace System.Data.SqlServerCe {
	public  class SqlCeResultSet : SqlCeDataReader, IEnumerable, IListSource {

		/// <summary>
		/// Flag set tested bit by bit by Scrollable, Sensitivity and Updatable.
		/// </summary>
		ResultSetOptions options;
		/// <summary>
		/// Staged edits for the current row. While it is null no column counts as changed, so every
		/// getter reads the base reader; Read sets it back to null.
		/// </summary>
		SqlCeUpdatableRecord currentUpdatableRecord;
		/// <summary>
		/// One entry per result column, built by FillMetaData. It is handed both to the statement
		/// builder, which takes parameter types from it, and to each record created here.
		/// </summary>
		SqlMetaData [] metaData;
		/// <summary>
		/// Holds the insert, update and delete commands that Insert, Update and Delete execute.
		/// </summary>
		SqlCeStatementBuilder commandBuilder;

		/// <summary>
		/// Leaves options at zero, so Updatable reports false and the scrollable reads are refused.
		/// </summary>
		protected SqlCeResultSet (): base (null, CommandBehavior.Default, DbRangeOptions.Default, null, null)
		{
		}

		internal SqlCeResultSet (ResultSetOptions options, SqlCeCommand command,
					 DbRangeOptions rangeOptions, object [] startData, object [] endData)
			: base (command, CommandBehavior.Default, rangeOptions, startData, endData)
		{
			this.options = options;

			// Metadata is taken while the reader still exposes its fields. Close then runs before
			// the builder executes the same command for its schema-only read, and ResetReader
			// follows once the statements exist.
			FillMetaData ();
			Close ();

			commandBuilder = new SqlCeStatementBuilder (command, metaData);
			commandBuilder.BuildStatements ();

			ResetReader ();
		}

		/// <summary>
		/// Reuses the base initialization and rebuilds the metadata, but creates no statement
		/// builder, so commandBuilder keeps whatever value it already had.
		/// </summary>
		internal void Initialize (ResultSetOptions options, SqlCeCommand command) 
		{
			Initialize (command, CommandBehavior.Default);
			this.options = options;

			FillMetaData ();
		}
	
		void FillMetaData ()
		{
			metaData = new SqlMetaData [FieldCount];
			for (int i = 0; i < FieldCount; i++) {
				// The name comes from the result column and the type is mapped from the column's
				// CLR field type, so a column's metadata always matches what GetValue returns for
				// it.
				metaData [i] = new SqlMetaData (GetName (i), SqlDbTypeMapper.GetSqlDbType (GetFieldType (i)));
			}
		}

		/// <summary>
		/// The first get on a row copies that row into a new record with no columns marked changed.
		/// Later gets and sets on the same row share that record until Read clears it.
		/// </summary>
		internal SqlCeUpdatableRecord UpdatableRecord {
			get {
				if (currentUpdatableRecord == null)
					currentUpdatableRecord = CreateRecord (false);
				return currentUpdatableRecord;
			}
			set {
				currentUpdatableRecord = value;
			}
		}

		public bool Scrollable {
			get {
				// Throws when closed, so each Read* method below that checks this property fails
				// on a closed result set too.
				if (IsClosed)
					throw new InvalidOperationException ();

				return ((options & ResultSetOptions.Scrollable) != 0);
			}
		}

		public ResultSetView ResultSetView {
			get { return GetList () as ResultSetView; }
		}

		public ResultSetSensitivity Sensitivity {
			get {
				if (IsClosed)
					throw new NotSupportedException ();

				// Sensitive is tested first and wins if both flags are set; with neither flag the
				// result is Asensitive.
				if ((options & ResultSetOptions.Sensitive) != 0)
					return ResultSetSensitivity.Sensitive;
				else if ((options & ResultSetOptions.Insensitive) != 0)
					return ResultSetSensitivity.Insensitive;
				else
					return ResultSetSensitivity.Asensitive;
			}
		}

		public bool Updatable {
			get { return ((options & ResultSetOptions.Updatable) != 0); }
		}

		#region IListSource Members

		protected bool ContainsListCollection {
			get { return false; }
		}

		protected IList GetList ()
		{
			// A new view is created on each call, so two reads of the ResultSetView property give
			// two different objects.
			return new ResultSetView (this);
		}

		bool IListSource.ContainsListCollection {
			get { return ContainsListCollection; }
		}

		IList IListSource.GetList() {
			return GetList ();
		}

		#endregion

		#region IndexerOverrides
		public override object this [int index] {
			get {
				// An edited but unsaved value takes precedence over the value the reader holds.
				if (IsColumnChanged (index))
					return UpdatableRecord [index];
				else
					return base [index];
			}
		}

		public override object this [string name] {
			get {
				// The name is turned into an ordinal only for the change test; the value itself is
				// still looked up by name.
				if (IsColumnChanged (GetOrdinal (name)))
					return UpdatableRecord [name];
				else
					return base [name];
			}
		}

		bool IsColumnChanged (int ordinal)
		{
			// Reads the field and not the UpdatableRecord property, so checking a column never
			// creates a record as a side effect.
			if (currentUpdatableRecord == null)
				return false;
			return currentUpdatableRecord.IsValueChanged (ordinal);
		}
		#endregion

		/// <summary>
		/// Gives a blank record marked with index -1, meant for Insert. It is not stored as the
		/// current record, so the row being read keeps its own staged edits.
		/// </summary>
		public SqlCeUpdatableRecord CreateRecord ()
		{
			CheckUpdatability ();
			return CreateRecord (true);
		}

		SqlCeUpdatableRecord CreateRecord (bool newRecord)
		{
			// Reopens the reader first so that RecordIndex and GetValue have rows to work from.
			if (IsClosed)
				ResetReader ();

			SqlCeUpdatableRecord record = new SqlCeUpdatableRecord ((newRecord) ? -1 : RecordIndex,
										ColumnNameLookup, metaData, FieldCount,
										Updatable);
			if (!newRecord) {
				// Values are copied through this class's GetValue. When the record is built on
				// demand no record is stored yet, so these come from the base reader.
				for (int i = 0; i < FieldCount; i++)
					record [i] = GetValue (i);
				// Without this reset every copied column would count as changed, and the getters
				// would treat untouched values as edits.
				record.ResetValueState ();

				currentUpdatableRecord = record;
			}

			return record;
		}

		public void Delete ()
		{
			CheckUpdatability ();

			// The current row's record is taken while the reader still sits on that row. The reader
			// is closed before the write runs, and ResetReader reopens it afterwards so the change
			// is visible.
			SqlCeUpdatableRecord record = UpdatableRecord;
			if (!IsClosed)
				Close ();

			SqlCeCommand cmd = commandBuilder.DeleteCommand;
			FillParameters (cmd, record);
			// Delete needs an updatable result set, and its parameters are all @Old_ values taken
			// from the record.
			cmd.ExecuteNonQuery ();

			// After a delete the rows are counted again and the position is not restored; the
			// reader starts over.
			GetRecordCount ();
		}

		void CheckUpdatability ()
		{
			if (!Updatable)
				throw new SqlCeException ("The ResultSet is not updatable.");
		}

		public void Insert (SqlCeUpdatableRecord record)
		{
			Insert (record, DbInsertOptions.KeepCurrentPosition);
		}

		/// <summary>
		/// With KeepCurrentPosition the result set returns to the row it was on after the insert,
		/// with the edits staged on it still pending; otherwise it starts over.
		/// </summary>
		public void Insert (SqlCeUpdatableRecord record, DbInsertOptions insertOptions)
		{
			CheckUpdatability ();

			// Position and staged record are saved before closing because the re-count below moves
			// the reader away from them.
			int index = RecordIndex;
			SqlCeUpdatableRecord staged = currentUpdatableRecord;
			if (!IsClosed)
				Close ();

			SqlCeCommand cmd = commandBuilder.InsertCommand;
			FillParameters (cmd, record);
			cmd.ExecuteNonQuery ();
			// The record passed in is reset, not the staged record of the current row.
			record.ResetValueState ();

			GetRecordCount ();
			// If the flag is clear the reader is left where GetRecordCount puts it and the staged
			// edits are dropped.
			if ((insertOptions & DbInsertOptions.KeepCurrentPosition) != 0) {
				MoveTo (index);
				// The staged edits are put back on the row after the move, so changes made before
				// the insert can still be saved with Update.
				currentUpdatableRecord = staged;
			}
		}

		public void Update ()
		{
			CheckUpdatability ();

			// Taken before Close so the record reflects the row the caller is on.
			SqlCeUpdatableRecord record = UpdatableRecord;
			if (!IsClosed)
				Close ();


			SqlCeCommand cmd = commandBuilder.UpdateCommand;
			FillParameters (cmd, record);
			cmd.ExecuteNonQuery ();
			// After the write, no column counts as changed, so the getters read from the reader
			// again.
			record.ResetValueState ();

			// The index is read after the write. ResetReader and MoveTo then bring the reader back
			// to that same position so it shows the updated row.
			int index = RecordIndex;
			ResetReader ();
			MoveTo (index);
		}

		void FillParameters (SqlCeCommand cmd, SqlCeUpdatableRecord record)
		{
			foreach (SqlCeParameter pm in cmd.Parameters) {
				string name = pm.ParameterName.Replace ("@", String.Empty);
				if (name.StartsWith ("Old_")) {
					int index = ColumnNameLookup.GetIndex (name.Replace ("Old_", String.Empty)); 
					pm.Value = record.GetOldValue (index) ?? DBNull.Value;
				} else {
					int index = ColumnNameLookup.GetIndex (name);
					pm.Value = record.IsDBNull (index) ? DBNull.Value : record.GetValue (index);
				}
			}
		}

		public override IEnumerator GetEnumerator ()
		{
			// Enumeration goes through this result set, not only the base reader.
			return new ResultSetEnumerator (this);
		}

		/// <summary>
		/// Reports the default marker that SetDefault leaves on the staged record.
		/// </summary>
		public bool IsSetAsDefault (int ordinal)
		{
			return UpdatableRecord.IsSetAsDefault (ordinal);
		}

		public override bool Read ()
		{
			// we're moving into another record, the updatable
			// record from the previous is no longer valid.
			currentUpdatableRecord = null;

			return base.Read ();
		}

		public bool ReadAbsolute (int position)
		{
			// Each Read* method needs Scrollable and turns into an absolute MoveTo; what it
			// returns comes from MoveTo.
			if (!Scrollable)
				throw new InvalidOperationException ();
			return MoveTo (position);
		}

		public bool ReadFirst ()
		{
			if (!Scrollable)
				throw new InvalidOperationException ();
			return MoveTo (0);
		}

		public bool ReadLast ()
		{
			if (!Scrollable)
				throw new InvalidOperationException ();
			// With 10 rows this moves to index 9; with no rows the target is -1.
			return MoveTo (RecordCount - 1);
		}

		public bool ReadPrevious ()
		{
			if (!Scrollable)
				throw new InvalidOperationException ();
			// From index 3 this targets index 2; from index 0 it targets -1.
			return MoveTo (RecordIndex - 1);
		}

		public bool ReadRelative (int position)
		{
			if (!Scrollable)
				throw new InvalidOperationException ();
			// The offset can be negative; from index 4, ReadRelative(-2) targets index 2.
			return MoveTo (RecordIndex + position);
		}

		public SqlMetaData GetSqlMetaData (int index)
		{
			// Valid ordinals run from 0 to the column count minus 1; with 3 columns, 3 is
			// rejected.
			if (index < 0 || index >= metaData.Length)
				throw new IndexOutOfRangeException ();

			return metaData [index];
		}

		#region IDataRecord Implementation Overrides
		/// <summary>
		/// Every typed getter in this region follows the same rule: the staged value if the column
		/// is marked changed, otherwise the reader's value.
		/// </summary>
		public override bool GetBoolean (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetBoolean (index);
			else
				return base.GetBoolean (index);
		}

		public override byte GetByte (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetByte (index);
			else
				return base.GetByte (index);
		}

		public override long GetBytes (int index, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetBytes (index, fieldOffset, buffer, bufferOffset, length);
			else
				return base.GetBytes (index, fieldOffset, buffer, bufferOffset, length);
		}

		public override long GetChars (int index, long dataIndex, char[] buffer, int bufferIndex, int length)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetChars (index, dataIndex, buffer, bufferIndex, length);
			else
				return base.GetChars (index, dataIndex, buffer, bufferIndex, length);
		}

		public override DateTime GetDateTime (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetDateTime (index);
			else
				return base.GetDateTime (index);
		}

		public override decimal GetDecimal (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetDecimal (index);
			else
				return base.GetDecimal (index);
		}

		public override double GetDouble (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetDouble (index);
			else
				return base.GetDouble (index);
		}

		public override float GetFloat (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetFloat (index);
			else
				return base.GetFloat (index);
		}

		public override Guid GetGuid (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetGuid (index);
			else
				return base.GetGuid (index);
		}

		public override short GetInt16 (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetInt16 (index);
			else
				return base.GetInt16 (index);
		}

		public override int GetInt32 (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetInt32 (index);
			else
				return base.GetInt32 (index);
		}

		public override long GetInt64 (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetInt64 (index);
			else
				return base.GetInt64 (index);
		}

		public override SqlBinary GetSqlBinary (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlBinary (ordinal);
			else
				return base.GetSqlBinary (ordinal);
		}

		public override SqlBoolean GetSqlBoolean (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlBoolean (ordinal);
			else
				return base.GetSqlBoolean (ordinal);
		}

		public override SqlByte GetSqlByte (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlByte (ordinal);
			else
				return base.GetSqlByte (ordinal);
		}

		public override SqlDateTime GetSqlDateTime (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlDateTime (ordinal);
			else
				return base.GetSqlDateTime (ordinal);
		}

		public override SqlDecimal GetSqlDecimal (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlDecimal (ordinal);
			else
				return base.GetSqlDecimal (ordinal);
		}

		public override SqlDouble GetSqlDouble (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlDouble (ordinal);
			else
				return base.GetSqlDouble (ordinal);
		}

		public override SqlGuid GetSqlGuid (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlGuid (ordinal);
			else
				return base.GetSqlGuid (ordinal);
		}

		public override SqlInt16 GetSqlInt16 (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlInt16 (ordinal);
			else
				return base.GetSqlInt16 (ordinal);
		}

		public override SqlInt32 GetSqlInt32 (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlInt32 (ordinal);
			else
				return base.GetSqlInt32 (ordinal);
		}

		public override SqlInt64 GetSqlInt64 (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlInt64 (ordinal);
			else
				return base.GetSqlInt64 (ordinal);
		}

		public override SqlMoney GetSqlMoney (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlMoney (ordinal);
			else
				return base.GetSqlMoney (ordinal);
		}

		public override SqlSingle GetSqlSingle (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlSingle (ordinal);
			else
				return base.GetSqlSingle (ordinal);
		}

		public override SqlString GetSqlString (int ordinal)
		{
			if (IsColumnChanged (ordinal))
				return UpdatableRecord.GetSqlString (ordinal);
			else
				return base.GetSqlString (ordinal);
		}

		public override string GetString (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetString (index);
			else
				return base.GetString (index);
		}

		public override object GetValue (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.GetValue (index);
			else
				return base.GetValue (index);
		}

		public override int GetValues (object[] values)
		{
			// Copies no more than either length allows. A 2-slot array on a 5-column row receives
			// columns 0 and 1, and the method returns 2.
			int n = Math.Min (values.Length, FieldCount);
			// GetValue is used here, so staged edits appear in the copied values as well.
			for (int i = 0; i < n; i++)
				values [i] = GetValue (i);
			return n;
		}

		public override bool IsDBNull (int index)
		{
			if (IsColumnChanged (index))
				return UpdatableRecord.IsDBNull (index);
			else
				return base.IsDBNull (index);
		}
		#endregion

		#region ISqlUpdatableRecord
		/// <summary>
		/// Every setter forwards to UpdatableRecord. The first set on a row builds the record from
		/// the whole row, and whether it may be written depends on the Updatable flag passed in
		/// when the record was created.
		/// </summary>
		public void SetBoolean (int ordinal, bool value)
		{
			UpdatableRecord.SetBoolean (ordinal, value);
		}

		public void SetByte (int ordinal, byte value)
		{
			UpdatableRecord.SetByte (ordinal, value);
		}

		public void SetBytes (int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
		{
			UpdatableRecord.SetBytes (ordinal, dataIndex, buffer, bufferIndex, length);
		}

		public void SetChar (int ordinal, char value)
		{
			UpdatableRecord.SetChar (ordinal, value);
		}

		public void SetChars (int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
		{
			UpdatableRecord.SetChars (ordinal, dataIndex, buffer, bufferIndex, length);
		}

		public void SetDateTime (int ordinal, DateTime value)
		{
			UpdatableRecord.SetDateTime (ordinal, value);
		}

		public void SetDecimal (int ordinal, decimal value)
		{
			UpdatableRecord.SetDecimal (ordinal, value);
		}

		public void SetDefault (int ordinal)
		{
			// The marker left here is what IsSetAsDefault reports.
			UpdatableRecord.SetDefault (ordinal);
		}

		public void SetDouble (int ordinal, double value)
		{
			UpdatableRecord.SetDouble (ordinal, value);
		}

		public void SetFloat (int ordinal, float value)
		{
			UpdatableRecord.SetFloat (ordinal, value);
		}

		public void SetGuid (int ordinal, Guid value)
		{
			UpdatableRecord.SetGuid (ordinal, value);
		}

		public void SetInt16 (int ordinal, short value)
		{
			UpdatableRecord.SetInt16 (ordinal, value);
		}

		public void SetInt32 (int ordinal, int value)
		{
			UpdatableRecord.SetInt32 (ordinal, value);
		}

		public void SetInt64 (int ordinal, long value)
		{
			UpdatableRecord.SetInt64 (ordinal, value);
		}

		public void SetObjectRef (int ordinal, object value)
		{
			UpdatableRecord.SetObjectRef (ordinal, value);
		}

		public void SetSqlBinary (int ordinal, SqlBinary value)
		{
			UpdatableRecord.SetSqlBinary (ordinal, value);
		}

		public void SetSqlBoolean (int ordinal, SqlBoolean value)
		{
			UpdatableRecord.SetSqlBoolean (ordinal, value);
		}

		public void SetSqlByte (int ordinal, SqlByte value)
		{
			UpdatableRecord.SetSqlByte (ordinal, value);
		}

		public void SetSqlDateTime (int ordinal, SqlDateTime value)
		{
			UpdatableRecord.SetSqlDateTime (ordinal, value);
		}

		public void SetSqlDecimal (int ordinal, SqlDecimal value)
		{
			UpdatableRecord.SetSqlDecimal (ordinal, value);
		}

		public void SetSqlDouble (int ordinal, SqlDouble value)
		{
			UpdatableRecord.SetSqlDouble (ordinal, value);
		}

		public void SetSqlGuid (int ordinal, SqlGuid value)
		{
			UpdatableRecord.SetSqlGuid (ordinal, value);
		}

		public void SetSqlInt16 (int ordinal, SqlInt16 value)
		{
			UpdatableRecord.SetSqlInt16 (ordinal, value);
		}

		public void SetSqlInt32 (int ordinal, SqlInt32 value)
		{
			UpdatableRecord.SetSqlInt32 (ordinal, value);
		}

		public void SetSqlInt64 (int ordinal, SqlInt64 value)
		{
			UpdatableRecord.SetSqlInt64 (ordinal, value);
		}

		public void SetSqlMoney (int ordinal, SqlMoney value)
		{
			UpdatableRecord.SetSqlMoney (ordinal, value);
		}

		public void SetSqlSingle (int ordinal, SqlSingle value)
		{
			UpdatableRecord.SetSqlSingle (ordinal, value);
		}

		public void SetSqlString (int ordinal, SqlString value)
		{
			UpdatableRecord.SetSqlString (ordinal, value);
		}

		public void SetString (int ordinal, string value)
		{
			UpdatableRecord.SetString (ordinal, value);
		}

		public void SetValue (int ordinal, object value)
		{
			UpdatableRecord.SetValue (ordinal, value);
		}

		public int SetValues (object[] value)
		{
			// Returns the count the record reports.
			return UpdatableRecord.SetValues (value);
		}

		#endregion
	}

	/// <summary>
	/// Has no members or state.
	/// </summary>
	internal class SqlCeResultSetOptions {
		public SqlCeResultSetOptions ()
		{
		}
	}

}
