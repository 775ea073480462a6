using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Data.Common;
using System.Data;
using System.Data.SqlTypes;
using RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Wraps a SQLite reader and adds TableDirect range filtering and Seek. When lastRow is set,
    /// all typed getters read from that saved row instead of the live reader.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        SqliteDataReader reader;

        SqlCeCommand command;

        CommandBehavior behavior;

        int recordCount = 0;

        int recordIndex = 0;

        int resultIndex = 0;

        OrdinalNameLookup columnNameLookup;

        DbRangeOptions rangeOptions = DbRangeOptions.Default;
        object[] rangeStartData;
        object[] rangeEndData;
        bool seekedToRow = false;

        object[] lastRow;

        #region Constructor and Destructor
        internal SqlCeDataReader(SqlCeCommand command, CommandBehavior behavior, DbRangeOptions options,
            object[] startData, object[] endData)
        {
            rangeOptions = options;
            rangeStartData = startData;
            rangeEndData = endData;
            this.command = command;

            if (command.CommandType == CommandType.TableDirect &&
                (command.RangeDefined || !String.IsNullOrEmpty(command.IndexName)))
            {
                List<string> indexColumns = GetColumnNameFromIndex();
                // The range filter in Read and Seek depends on rows arriving in index order. The
                // clause is appended only once, so building a second reader on the same command
                // does not add it again.
                string orderClause = String.Format("order by {0}", String.Join(",", indexColumns.ToArray()));
                if (!command.InternalCommand.CommandText.EndsWith(orderClause))
                    command.InternalCommand.CommandText = String.Format("{0} {1}",
                                command.InternalCommand.CommandText, orderClause);
            }

            // This first reader is closed straight away by Initialize, which counts rows and then
            // re-executes the command. It runs with the behavior Initialize stores, as they do.
            reader = command.InternalCommand.ExecuteReader(CommandBehavior.Default);

            Initialize(command, behavior);
        }

        /// <summary>
        /// Runs the command once purely to count the rows in the current result set, inside the
        /// range if one is set. Counting consumes a whole pass, so the reader is then reset before
        /// the first row.
        /// </summary>
        internal void GetRecordCount()
        {
            // ResetReader skips forward to the same result set the caller had reached with
            // NextResult, so the count and the position refer to it.
            ResetReader();
            recordCount = 0;
            while (Read())
            {
                ++recordCount;
            }
            ResetReader();
        }

        /// <summary>
        /// Re-executes the command and positions before the first row of the current result set.
        /// This is the only way to move backwards; a row saved by Seek is forgotten.
        /// </summary>
        internal void ResetReader()
        {
            if (!IsClosed)
                Close();
            lastRow = null;
            seekedToRow = false;
            reader = command.InternalCommand.ExecuteReader(behavior);
            MoveToResultSet();
            recordIndex = -1;
        }

        /// <summary>
        /// Missing or short range arrays yield null for that index column. Compare treats a null
        /// bound as -1, which counts as "below range".
        /// </summary>
        void GetStartAndEndValue(int columnIndex, out object startValue, out object endValue)
        {
            startValue = endValue = null;
            if (rangeStartData != null && columnIndex < rangeStartData.Length)
            {
                startValue = rangeStartData[columnIndex];
            }
            if (rangeEndData != null && columnIndex < rangeEndData.Length)
            {
                endValue = rangeEndData[columnIndex];
            }
        }

        /// <summary>
        /// Tries the index name as given first, then as "&lt;IndexName&gt;_&lt;table&gt;". Throws
        /// if neither name exists on the table named by CommandText.
        /// </summary>
        List<string> GetColumnNameFromIndex()
        {
            if (String.IsNullOrEmpty(command.IndexName))
                throw new InvalidOperationException("No IndexName set for SetRange or Seek operation.");

            List<string> column = GetColumnNameFromIndex(command.IndexName);
            if (column.Count == 0)
                column = GetColumnNameFromIndex(String.Format("{0}_{1}", command.IndexName, command.CommandText));
            if (column.Count == 0)
                throw new InvalidOperationException(String.Format("Unknown index {0}",
                                                                  command.IndexName));
            return column;
        }

        List<string> GetColumnNameFromIndex(string index)
        {
            List<string> columnName = new List<string>();
            // The table name comes from CommandText, which is how TableDirect commands carry it.
            DataTable indexes = command.Connection.GetSchema("Indexes", new string[] {"", null, command.CommandText, null});
            foreach (DataRow row in indexes.Rows)
            {
                DataTable indexCols = command.Connection.GetSchema("IndexColumns", new string[]
                                        {"", null, command.CommandText, (string) row["INDEX_NAME"], null});
                // Index names are matched without regard to case. Only the first matching index is
                // used.
                if (row["INDEX_NAME"].ToString().Equals(index, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (DataRow r in indexCols.Rows)
                        columnName.Add(r["COLUMN_NAME"].ToString());
                    break;
                }
            }
            return columnName;
        }

        void MoveToResultSet()
        {
            for (int i = 0; i != resultIndex; i++)
                reader.NextResult();
        }
        /// <summary>
        /// Moves to a zero-based row by stepping with Read. A target behind the current position
        /// restarts the query first.
        /// </summary>
        internal bool MoveTo(int index)
        {
            if(IsClosed)
                return false; 
            if(index < 0)
                return false; 
            if(index >= RecordCount)
                return false;
            // A forward-only reader cannot go back, so the query is re-run from the start.
            if(RecordIndex > index) ResetReader();
            while(RecordIndex != index)
                Read();
            return true;
        }

        internal virtual void Initialize(SqlCeCommand command, CommandBehavior behavior)
        {
            // The behavior argument is ignored. Default is stored, and every later ExecuteReader
            // uses it.
            this.behavior = CommandBehavior.Default;
            columnNameLookup = new OrdinalNameLookup(this);
            // Counting leaves the reader reset, so the caller starts again before the first row.
            GetRecordCount();
        }

        ~SqlCeDataReader()
        {
            Dispose(false);
        }
        #endregion

        #region Public Properties
        internal OrdinalNameLookup ColumnNameLookup
        {
            get { return columnNameLookup; }
        }

        internal int RecordCount
        {
            get { return recordCount; }
        }

        internal int RecordIndex
        {
            get { return recordIndex; }
        }

        public int HiddenFieldCount
        {
            get { return 0; }
        }
        
        #region implemented abstract members of System.Data.Common.DbDataReader

        public override int Depth
        {
            get {return reader.Depth; }
        }

        public override int FieldCount
        {
            get{return reader.FieldCount; }
        }

        public override bool HasRows
        {
            get { return reader.HasRows; }
        }

        public override bool IsClosed
        {
            get { return reader.IsClosed; }
        }

        public override object this [int index]{
        get{
                if (lastRow != null)
                    return lastRow[index];
                else
                    return reader[index];
            }
        }

        public override object this [string name]{
        get
            {
                if (lastRow != null)
                    return lastRow[GetOrdinal(name)];
                else
                    return reader[name];
            }
        }

        public override int RecordsAffected
        {
            get{return reader.RecordsAffected; }
        }

        #endregion

        #endregion


        #region Public Methods
        
        #region implemented abstract members of System.Data.Common.DbDataReader

        public override void Close()
        {
            reader.Close();
        }

        /// <summary>
        /// A DBNull in the saved row raises ArgumentNullException instead of returning a default
        /// value.
        /// </summary>
        private T GetValueFromRow<T>(int i)
        {
            object value = lastRow[i];
            if (value == DBNull.Value)
                throw new ArgumentNullException();
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool GetBoolean(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Boolean>(i);
            else
                return reader.GetBoolean(i);
        }

        public override byte GetByte(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Byte>(i);
            else
                return reader.GetByte(i);
        }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
        {
            if (lastRow != null)
            {
                byte[] data = (byte[])lastRow[i];
                // With a null buffer, only the field's total length is returned; GetSqlBinary
                // relies on this to size its array.
                if (buffer == null)
                    return data.Length;
                // At most the buffer's remaining space and the field's remaining data are copied.
                // fieldOffset is cast to int, so offsets beyond int range cannot be used on the
                // saved row.
                int copiedLength = Math.Min(Math.Min(length, buffer.Length - bufferOffset), data.Length - (int)fieldOffset);
                Array.Copy(data, (int)fieldOffset, buffer, bufferOffset, copiedLength);
                return copiedLength;
            }
            else
                return reader.GetBytes(i, fieldOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Char>(i);
            else
                return reader.GetChar(i);
        }

        public override long GetChars(int i, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            if (lastRow != null)
            {
                char[] data = ((string)lastRow[i]).ToCharArray();
                if (buffer == null)
                    return data.Length;
                int copiedLength = Math.Min(Math.Min(length, buffer.Length - bufferIndex), data.Length - (int)dataIndex);
                Array.Copy(data, (int)dataIndex, buffer, bufferIndex, copiedLength);
                return copiedLength;
            }
            else
                return reader.GetChars(i, dataIndex, buffer, bufferIndex, length);
        }

        public override string GetDataTypeName(int i)
        {
            return reader.GetDataTypeName (i);
        }

        public override DateTime GetDateTime(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<DateTime>(i);
            else
                return reader.GetDateTime(i);
        }

        public override decimal GetDecimal(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Decimal>(i);
            else
                return reader.GetDecimal(i);
        }

        public override double GetDouble(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Double>(i);
            else
                return reader.GetDouble(i);
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return reader.GetEnumerator();
        }

        public override System.Type GetFieldType(int i)
        {
            return reader.GetFieldType(i);
        }

        public override float GetFloat(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Single>(i);
            else
                return reader.GetFloat(i);
        }

        public override Guid GetGuid(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Guid>(i);
            else
                return reader.GetGuid(i);
        }

        public override  short GetInt16(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Int16>(i);
            else
                return reader.GetInt16(i);
        }

        public override int GetInt32(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Int32>(i);
            else
                return reader.GetInt32(i);
        }

        public override long GetInt64(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<Int64>(i);
            else
                return reader.GetInt64(i);
        }

        public override string GetName(int i)
        {
            return reader.GetName(i);
        }

        public override int GetOrdinal(string name)
        {
            // A Seek that ends on the last row closes the reader, so a saved row is looked up here.
            if (lastRow != null)
                return columnNameLookup.GetIndex(name);
            return reader.GetOrdinal(name);
        }

        public override DataTable GetSchemaTable()
        {
            return reader.GetSchemaTable();
        }

        public override string GetString(int i)
        {
            if (lastRow != null)
                return GetValueFromRow<String>(i);
            else
                return reader.GetString(i);
        }

        public override  object GetValue(int i)
        {
            if (lastRow != null)
                return lastRow[i];
            else
                return reader.GetValue(i);
        }

        public override int GetValues(object[] values)
        {
            if (lastRow != null)
            {
                int allocatedColumnCount = Math.Min(values.Length, lastRow.Length);
                for (int i = 0; i < allocatedColumnCount; i++)
                    values[i] = lastRow[i];
                return allocatedColumnCount;
            }
            return reader.GetValues(values);
        }

        public override bool IsDBNull(int i)
        {
            if (lastRow != null)
                return lastRow[i] == DBNull.Value;
            else
                return reader.IsDBNull(i);
        }

        public override bool NextResult()
        {
            try
            {
                // recordIndex restarts at -1 for the new result set. resultIndex lets a
                // re-executed reader find its way back to this set, whose rows are then counted.
                recordIndex = -1;
                ++resultIndex;
                bool hasResult = reader.NextResult();
                if (hasResult)
                    GetRecordCount();
                return hasResult;
            }
            catch (Exception e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        /// <summary>
        /// Converts key to the stored value's runtime type before comparing, using the invariant
        /// culture. For example, a key of "5" against a stored Int64 value of 7 gives
        /// 7.CompareTo(5L), which is positive. A null key always gives -1.
        /// </summary>
        int Compare(object key, object value)
        {
            IComparable cvalue = value as IComparable;
            if (key != null)
            {
                // The sign is taken from the stored value's side. Positive means the stored value
                // is greater than the key.
                return cvalue.CompareTo(Convert.ChangeType(key, value.GetType(), CultureInfo.InvariantCulture));
            }
            return -1;
        }

        public override Boolean Read()
        {
            try {
                // Seek may have saved the previous row into lastRow. The first Read after a Seek
                // reports the sought row; the next one clears lastRow and reports success, so the
                // caller then sees the live row the reader already sits on, if there is one.
                if (!seekedToRow && lastRow != null)
                {
                    //We need to reset back to our previous row.
                    lastRow = null;
                    recordIndex++;
                    return !IsClosed;
                }
                else if (seekedToRow)
                {
                    seekedToRow = false;
                    return true;
                }

                //Is this a TableDirect + Range?
                if (command.CommandType == CommandType.TableDirect && command.RangeDefined)
                {
                    //Because sqlite does not support range for TableDirect,
                    // we have to filter rows ourselves, going through the index order.
                    
                    //Get the first column of our index.
                    List<string> indexColumns = GetColumnNameFromIndex();

                    //Get first valid row.
                    while (reader.Read())
                    {
                        bool isValid = true;
                        //Get the different columns and see what's up.
                        for (int i = 0; i < indexColumns.Count; i++)
                        {
                            string column = indexColumns[i];
                            object startVal, endVal;
                            GetStartAndEndValue(i, out startVal, out endVal);
                            int ordinal = reader.GetOrdinal(column);
                            if (ordinal == -1)
                                throw new InvalidOperationException(String.Format("Unknown column {0}.", column));
                            object srcV = reader.GetValue(ordinal);
                            //We have the value,
                            if (srcV != null && srcV != DBNull.Value)
                            {
                                //CompareTo != 0 => object is not matched (not equal)
                                int startComparison = Compare(startVal, srcV);
                                int endComparison = Compare(endVal, srcV);
                                // startComparison compares the stored value against the range
                                // start. Zero means equal; a negative value means the row lies
                                // below the start. Match needs exact equality with the start value.
                                if ((rangeOptions & DbRangeOptions.Match) != 0 && startComparison != 0)
                                {
                                    isValid = false;
                                }
                                else if ((rangeOptions & DbRangeOptions.ExclusiveStart) != 0 && startComparison <= 0)
                                {
                                    isValid = false;
                                }
                                else if (startComparison < 0)
                                {
                                    isValid = false;
                                }
                                // Rows come in index order, so the first row past the end bound
                                // ends the scan for good. The reader is closed rather than skipped
                                // past.
                                if ((rangeOptions & DbRangeOptions.ExclusiveEnd) != 0)
                                {
                                    if (endComparison >= 0)
                                    {
                                        reader.Close();
                                        return false;   
                                    }
                                }

                                // Without Prefix, a row greater than the end bound also ends the
                                // scan. With Prefix, only ExclusiveEnd can stop it here.
                                if ((rangeOptions & DbRangeOptions.Prefix) == 0)
                                {
                                    if (endComparison > 0)
                                    {
                                        reader.Close();
                                        return false;
                                    }
                                }
                            }
                        }
                        //So this row is ok :D
                        if (isValid)
                        {
                            recordIndex++;
                            return true;
                        }
                    }
                    reader.Close();
                    return false;
                }
                recordIndex++;
                return reader.Read();
            }
            catch (Exception e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }

        #endregion

        /// <summary>
        /// Re-runs the query and scans from the first row for the first row that meets the seek
        /// option on the index columns, still bounded by the range end. Before-style options keep
        /// the prior row in lastRow, so the next Read can show it.
        /// </summary>
        public bool Seek(DbSeekOptions options, params object[] index)
        {
            if (command.CommandType != CommandType.TableDirect)
                throw new InvalidOperationException("Seek can only be used with CommandType." +
                                                    "TableDirect.");
            //Get the first column of our index.
            List<string> indexColumns = GetColumnNameFromIndex();
            ResetReader();

            //Get first valid row inside range.
            while (reader.Read())
            {
                recordIndex++;
                bool isValid = true;
                //Get the different columns and see what's up.
                for (int i = 0; i < indexColumns.Count; i++)
                {
                    object sval;
                    object startVal, endVal;
                    GetStartAndEndValue(i, out startVal, out endVal);
                    string column = indexColumns[i];
                    // Index columns beyond the supplied values get a null key. That always
                    // compares as -1, so the row fails the final keyComparison check.
                    if (i < index.Length)
                    {
                        sval = index[i];
                    }
                    else
                    {
                        sval = null;
                    }
                    int ordinal = reader.GetOrdinal(column);
                    //Ordinal cannot be -1, if so something went terribly wrong :D
                    if (ordinal == -1)
                        throw new InvalidOperationException(String.Format("Unknown column {0}.", column));
                    object srcV = reader.GetValue(ordinal);

                    //We have the value,
                    if (srcV != null && srcV != DBNull.Value)
                    {
                        //CompareTo != 0 => object is not matched (not equal)
                        int keyComparison = Compare(sval, srcV);
                        int endComparison = Compare(endVal, srcV);

                        // After means > the value being matched.
                        if ((options & DbSeekOptions.After) != 0 && keyComparison <= 0)
                        {
                            isValid = false;
                        }
                        else if ((options & DbSeekOptions.Before) != 0 && keyComparison < 0)
                        {
                            isValid = false;
                        }
                        else if ((options & DbSeekOptions.BeforeEqual) != 0 && keyComparison < 0)
                        {
                            isValid = false;
                        }
                        else if ((options & DbSeekOptions.LastEqual) != 0 && keyComparison <= 0)
                        {
                            isValid = false;
                        }
                        else if ((options & DbSeekOptions.FirstEqual) != 0 && keyComparison != 0)
                        {
                            isValid = false;
                        }
                        else if (keyComparison< 0)
                        {
                            isValid = false;
                        }

                        // A row that fails while Before or BeforeEqual is set is saved as a
                        // candidate. After each rejected row, lastRow therefore holds the most
                        // recently passed row.
                        if (!isValid)
                        {
                            // For BeforeEqual or Before, return the previous row
                            if((options & DbSeekOptions.Before) != 0 || (options & DbSeekOptions.BeforeEqual) != 0)
                                SaveLastRow();
                        }
                        // For LastEqual, return the previous row (assuming it matches) 
                        if (!isValid && keyComparison== 0 && (options & DbSeekOptions.LastEqual) != 0)
                            SaveLastRow();

                        // For BeforeEqual, return the current row
                        if (keyComparison == 0 && (options & DbSeekOptions.BeforeEqual) != 0)
                            lastRow = null;

						// The end bound still applies during Seek. It is checked against the range
						// end, not the seek key.
						if ((rangeOptions & DbRangeOptions.ExclusiveEnd) != 0)
                        {
                            if (endComparison>= 0)
                                return false;
                        }
                        else if (endComparison> 0)
                        {
                            return false;
                        }
                    }
                }
                //So this row is ok :D
                if (!isValid)
                    continue;

                // Before and LastEqual answer with the saved row; without one no row meets the key.
                if (lastRow == null && (options & (DbSeekOptions.Before | DbSeekOptions.LastEqual)) != 0)
                    return false;

                // Tells the next Read to report this row without advancing past it. A saved row
                // stands one place before the live one.
                if (lastRow != null)
                    recordIndex--;
                seekedToRow = true;
                return true;
            }
            reader.Close();
            // A saved row that no later row followed is the answer, e.g. LastEqual on the last key.
            seekedToRow = lastRow != null;
            return seekedToRow;
        }

        /// <summary>
        /// Copies every column of the current live row. Typed getters are then served from this
        /// copy until Read clears it.
        /// </summary>
        void SaveLastRow()
        {
            lastRow = new object[FieldCount];
            for (int i = 0; i < FieldCount; ++i)
                lastRow[i] = reader.GetValue(i);
        }
        
        #endregion
        
        public virtual SqlBinary GetSqlBinary (int ordinal)
		{
			if (lastRow != null)
			{
				// A first call with a null buffer gets the length, then a second call fills an
				// array of exactly that size.
				int length = (int) GetBytes (ordinal, 0L, null, 0, 0);
				byte [] value = new byte [length];
				if (length > 0)
					GetBytes (ordinal, 0L, value, 0, length);
				return new SqlBinary (value);
			}
			else
				return reader.GetSqlBinary (ordinal);
		}

		public virtual SqlBoolean GetSqlBoolean (int ordinal)
		{
			if(lastRow!=null)
				return new SqlBoolean(GetBoolean(ordinal));
			else
				return reader.GetSqlBoolean (ordinal);
		}

		public virtual SqlByte GetSqlByte (int ordinal)
		{
			if(lastRow!=null)
				return new SqlByte(GetByte(ordinal));
			else
				return reader.GetSqlByte (ordinal);
		}

		public virtual SqlDateTime GetSqlDateTime (int ordinal)
		{
			if(lastRow!=null)
				return new SqlDateTime(GetDateTime(ordinal));
			else
				return reader.GetSqlDateTime (ordinal);
		}

		public virtual SqlDecimal GetSqlDecimal (int ordinal)
		{
			if(lastRow!=null)
				return new SqlDecimal(GetDecimal(ordinal));
			else
				return reader.GetSqlDecimal (ordinal);
		}

		public virtual SqlDouble GetSqlDouble (int ordinal)
		{
			if(lastRow!=null)
				return new SqlDouble(GetDouble(ordinal));
			else
				return reader.GetSqlDouble (ordinal);
		}

		public virtual SqlGuid GetSqlGuid (int ordinal)
		{
			if(lastRow!=null)
				return new SqlGuid(GetGuid(ordinal));
			else
				return reader.GetSqlGuid (ordinal);
		}

		public virtual SqlInt16 GetSqlInt16 (int ordinal)
		{
			if(lastRow!=null)
				return new SqlInt16(GetInt16(ordinal));
			else
				return reader.GetSqlInt16 (ordinal);
		}

		public virtual SqlInt32 GetSqlInt32 (int ordinal)
		{
			if(lastRow!=null)
				return new SqlInt32(GetInt32(ordinal));
			else
				return reader.GetSqlInt32 (ordinal);
		}

		public virtual SqlInt64 GetSqlInt64 (int ordinal)
		{
			if(lastRow!=null)
				return new SqlInt64(GetInt64(ordinal));
			else
				return reader.GetSqlInt64 (ordinal);
		}

		public virtual SqlMoney GetSqlMoney (int ordinal)
		{
			if(lastRow!=null)
				return new SqlMoney(GetDecimal(ordinal));
			else
				return reader.GetSqlMoney (ordinal);
		}

		public virtual SqlSingle GetSqlSingle (int ordinal)
		{
			if(lastRow!=null)
				return new SqlSingle(GetFloat(ordinal));
			else
				return reader.GetSqlSingle (ordinal);
		}

		public virtual SqlString GetSqlString (int ordinal)
		{
			if(lastRow!=null)
				return new SqlString(GetString(ordinal));
			else
				return reader.GetSqlString (ordinal);
		}

        protected bool IsCommandBehavior(CommandBehavior behavior)
        {
            // True only when every flag in behavior is also set in the stored behavior. The stored
            // behavior is always Default here.
            return behavior == (behavior & this.behavior);
        }
        
        protected virtual void OnMove()
        {
        }
    }
}
