using System;
using System.Data;
using System.Data.SqlTypes;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Represents a row in a SqlCeResultSet object.
    /// </summary>
    public class SqlCeUpdatableRecord : IDataRecord
    {

        #region Members

        /// <summary>
        /// Information about the columns names and thier order.
        /// </summary>
        private OrdinalNameLookup columnNameLookup;

        /// <summary>
        /// Holds the values for this record.
        /// </summary>
        private object[] values;

        /// <summary>
        /// Determines which values have changed.
        /// </summary>
        private bool[] valuesChanged;

        /// <summary>
        /// Determines which values have been set to their default.
        /// </summary>
        private bool[] valuesDefault;

        /// <summary>
        /// Stores the cached data for getting the value from the database.
        /// </summary>
        private SqlMetaData[] metaData;

        /// <summary>
        /// The index of this row.
        /// </summary>
        private int rowIndex;

        /// <summary>
        /// Stores the previous values for this record.
        /// </summary>
        private object[] oldValues;

        /// <summary>
        /// Determines the number of fields.
        /// </summary>
        private int fieldCount;

        /// <summary>
        /// True if this row is updatable; false otherwise.
        /// </summary>
        private bool updatable;
        #endregion

        /// <summary>
        /// Instantiates an instance of the SqlCeUpdatableRecord class.
        /// </summary>
        /// <param name="rowIndex">The index of this row in the result set</param>
        /// <param name="columnNameLookup">Stores column names and thier ordinals.</param>
        /// <param name="metaData">Stores data type information.</param>
        /// <param name="fieldCount">The number of columns in this row.</param>
        /// <param name="updatable">True if updatable; false otherwise.</param>
        internal SqlCeUpdatableRecord(int rowIndex, OrdinalNameLookup columnNameLookup, SqlMetaData[] metaData, int fieldCount, bool updatable)
        {
            // The lookup and metadata arrays are stored by reference, not copied, so they may be
            // shared with other records of the same result set.
            this.columnNameLookup = columnNameLookup;
            this.fieldCount = fieldCount;
            this.updatable = updatable;
            this.metaData = metaData;

            // The values, valuesChanged, valuesDefault and oldValues arrays all have exactly
            // fieldCount slots, so one ordinal indexes all four in step.
            values = new object[fieldCount];
            valuesChanged = new bool[fieldCount];
            valuesDefault = new bool[fieldCount];
            this.rowIndex = rowIndex;

            // Old values start as null for every field until ResetValueState copies the current
            // values across.
            oldValues = new object[fieldCount];
        }

        /// <summary>
        /// Gets the index of this row in the resultset.
        /// </summary>
        internal int RowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        /// <summary>
        /// Used to reset the values array that stores which values have been changed yet.
        /// </summary>
        internal void ResetValueState()
        {
            // Clears every change flag and makes the current values the new baseline, so
            // GetOldValue afterwards returns what the record holds right now.
            for (int i = 0; i < valuesChanged.Length; i++)
            {
                valuesChanged[i] = false;
                valuesDefault[i] = false;
                oldValues[i] = values[i];
            }           
        }

        /// <summary>
        /// Used to determine if any values have been changed.
        /// </summary>
        /// <returns>True if a value has changes; false otherwise.</returns>
        internal bool IsRecordChanged()
        {
            // Returns false for a record with zero fields, and stays false until SetValue or
            // SetValues runs after the last reset.
            foreach (bool changed in valuesChanged)
            {
                if (changed)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Used to determine if a field has been set since the last reset.
        /// </summary>
        internal bool IsValueChanged(int ordinal)
        {
            return valuesChanged[ordinal];
        }

        /// <summary>
        /// Gets an old value for a field.
        /// </summary>
        /// <param name="index">The field index.</param>
        /// <returns>The old value for the field.</returns>
        internal object GetOldValue(int index)
        {
            // An ordinal outside 0..fieldCount-1 gives null here instead of an exception, so null
            // can mean either "out of range" or "no earlier value".
            if (index < 0 || index >= fieldCount)
                return null;

            return oldValues[index];
        }

        /// <summary>
        /// Enables you to determine whether a specified field within an updatable record is set to its default value.
        /// </summary>
        /// <param name="ordinal">The zero-based column ordinal.</param>
        /// <returns>true if the <paramref name="ordinal"/> column is set to its default value; otherwise false.</returns>
        public bool IsSetAsDefault(int ordinal)
        {
            // SetDefault sets this flag and any later assignment clears it.
            return valuesDefault[ordinal];
        }

        #region IDataRecord Members

        /// <summary>
        /// Gets the number of fields; exactly the same as FieldCount.
        /// </summary>
        public int HiddenFieldCount
        {
            get { return fieldCount; }
        }

        /// <summary>
        /// Determines if this record is updatable.
        /// </summary>
        public bool Updatable
        {
            get
            {
                return updatable;
            }
        }

        /// <summary>
        /// Gets the number of columns in this result set.
        /// </summary>
        public int FieldCount
        {
            get
            {
                return fieldCount;
            }
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public bool GetBoolean(int i)
        {
            // Each typed getter first rejects DBNull and any INullable whose IsNull is true, and
            // then converts with Convert; a value that cannot convert throws from Convert.
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToBoolean(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public byte GetByte(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToByte(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            // The stored value must be a byte[]; any other type throws InvalidCastException on
            // this cast.
            byte[] tempArray = (byte[])values[i];
            // With a null buffer only the total length is returned, which GetSqlBinary uses to
            // size its array before the real copy.
            if (buffer == null)
                return tempArray.Length;

            // The copy is capped by the room left in the buffer and by the data left in the field.
            // For example, length 10 into a 6-byte buffer at bufferoffset 2 copies 4 bytes.
            int numCopy = Math.Min(Math.Min(length, buffer.Length - bufferoffset), tempArray.Length - (int)fieldOffset);

            // The field offset is narrowed to int.
            Array.Copy(tempArray, (int)fieldOffset, buffer, bufferoffset, numCopy);

            return numCopy;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public char GetChar(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToChar(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            // The stored value is text, as SetChars stores it, or a char[]. As in GetBytes, a
            // null buffer asks for the length only.
            char[] tempArray = values[i] as char[] ?? ((string)values[i]).ToCharArray();
            if (buffer == null)
                return tempArray.Length;
            int numCopy = Math.Min(Math.Min(length, buffer.Length - bufferoffset), tempArray.Length - (int)fieldoffset);

            Array.Copy(tempArray, (int)fieldoffset, buffer, bufferoffset, numCopy);

            return numCopy;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public IDataReader GetData(int i)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public string GetDataTypeName(int i)
        {
            // The name comes from the column metadata, such as "Int", not from the stored value.
            return metaData[i].SqlDbType.ToString();
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public DateTime GetDateTime(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToDateTime(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public decimal GetDecimal(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToDecimal(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public double GetDouble(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToDouble(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public Type GetFieldType(int i)
        {
            // The type comes from the column metadata, so it holds for a null field too.
            return SqlDbTypeMapper.GetType(metaData[i].SqlDbType);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public float GetFloat(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToSingle(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public Guid GetGuid(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            // The Guid is parsed from the string form of the value, so the stored value must
            // format as a valid Guid string.
            return new Guid(GetString(i));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public short GetInt16(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToInt16(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public int GetInt32(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToInt32(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public long GetInt64(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();

            return Convert.ToInt64(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public string GetName(int i)
        {
            return columnNameLookup.GetName(i);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public int GetOrdinal(string name)
        {
            return columnNameLookup.GetIndex(name);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public string GetString(int i)
        {
            if (IsDBNull(i))
                throw new SqlNullValueException();
            
            return Convert.ToString(values[i]);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public object GetValue(int i)
        {
            // GetValue and both indexers give DBNull for a null field, as a data record does.
            if (IsDBNull(i))
                return DBNull.Value;
            
            return values[i];
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public int GetValues(object[] values)
        {
            // At most fieldCount slots are filled, and any extra slots in the caller's array are
            // left untouched.
            int numCopied = Math.Min(values.Length, fieldCount);

            for (int i = 0; i < numCopied; i++)
                values[i] = GetValue(i);

            return numCopied;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public bool IsDBNull(int i)
        {
            // A plain C# null counts as a database null, as DBNull and a null SqlType do.
            object val = values[i];

            INullable tempValue = val as INullable;
            if (tempValue != null)
            {
                if (tempValue.IsNull)
                    return true;
            }

            if (val == null || val == DBNull.Value)
                return true;

            return false;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public object this[string name]
        {
            get
            {
                return GetValue(GetOrdinal(name));
            }
            set
            {
                SetValue(GetOrdinal(name), value);
            }
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public object this[int i]
        {
            get
            {
                return GetValue(i);
            }
            set
            {
                SetValue(i, value);
            }
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlBinary GetSqlBinary(int ordinal)
        {
            // The first call gets only the length. With len 0 the second call is skipped and an
            // empty SqlBinary is returned.
            int len = (int)GetBytes(ordinal, 0, null, 0, 0);
            byte[] data = new byte[len];

            if (len > 0)
                GetBytes(ordinal, 0, data, 0, len);

            return new SqlBinary(data);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlBoolean GetSqlBoolean(int ordinal)
        {
            return new SqlBoolean(GetBoolean(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlByte GetSqlByte(int ordinal)
        {
            return new SqlByte(GetByte(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlDateTime GetSqlDateTime(int ordinal)
        {
            return new SqlDateTime(GetDateTime(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlDecimal GetSqlDecimal(int ordinal)
        {
            return new SqlDecimal(GetDecimal(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlDouble GetSqlDouble(int ordinal)
        {
            return new SqlDouble(GetDouble(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlGuid GetSqlGuid(int ordinal)
        {
            return new SqlGuid(GetGuid(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlInt16 GetSqlInt16(int ordinal)
        {
            return new SqlInt16(GetInt16(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlInt32 GetSqlInt32(int ordinal)
        {
            return new SqlInt32(GetInt32(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlInt64 GetSqlInt64(int ordinal)
        {
            return new SqlInt64(GetInt64(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlMoney GetSqlMoney(int ordinal)
        {
            return new SqlMoney(GetDecimal(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlSingle GetSqlSingle(int ordinal)
        {
            return new SqlSingle(GetFloat(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlString GetSqlString(int ordinal)
        {
            return new SqlString(GetString(ordinal));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlBytes GetSqlBytesRef(int ordinal)
        {
            // No null check is made, and the cast requires the stored object to be SqlBytes; a
            // stored byte[] throws.
            return (SqlBytes)values[ordinal];
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlChars GetSqlCharsRef(int ordinal)
        {
            return (SqlChars)values[ordinal];
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public SqlMetaData GetSqlMetaData(int ordinal)
        {
            return metaData[ordinal];
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetBoolean(int ordinal, bool value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetByte(int ordinal, byte value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetBytes(int ordinal, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            // The new array is zero-filled before dataIndex. For example, dataIndex 3 and length 4
            // make a 7-byte value whose first 3 bytes are 0. Any earlier content of the field is
            // replaced, not merged.
            byte[] tempArray = new byte[length + dataIndex];

            Array.Copy(buffer, bufferIndex, tempArray, dataIndex, length);

            SetValue(ordinal, tempArray);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetChar(int ordinal, char value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetChars(int ordinal, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            // As in SetBytes, the result is fresh text padded with '\0' up to dataIndex, and it
            // replaces the whole field.
            char[] tempArray = new char[length + dataIndex];

            Array.Copy(buffer, bufferIndex, tempArray, dataIndex, length);

            SetValue(ordinal, new string(tempArray));
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetDateTime(int ordinal, DateTime value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetDecimal(int ordinal, decimal value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetDefault(int ordinal)
        {
            // The field is written as null and marked as changed and as set to its default.
            SetValue(ordinal, DBNull.Value);
            valuesDefault[ordinal] = true;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetDouble(int ordinal, double value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetFloat(int ordinal, float value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetGuid(int ordinal, Guid value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetInt16(int ordinal, short value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetInt32(int ordinal, int value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetInt64(int ordinal, long value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetObjectRef(int ordinal, object value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlBinary(int ordinal, SqlBinary value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlBoolean(int ordinal, SqlBoolean value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlByte(int ordinal, SqlByte value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlDateTime(int ordinal, SqlDateTime value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlDecimal(int ordinal, SqlDecimal value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlDouble(int ordinal, SqlDouble value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlGuid(int ordinal, SqlGuid value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlInt16(int ordinal, SqlInt16 value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlInt32(int ordinal, SqlInt32 value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlInt64(int ordinal, SqlInt64 value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlMoney(int ordinal, SqlMoney value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlSingle(int ordinal, SqlSingle value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetSqlString(int ordinal, SqlString value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetString(int ordinal, string value)
        {
            SetValue(ordinal, value);
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public void SetValue(int ordinal, object value)
        {
            // Writes are not checked against the updatable flag or the column metadata, and any
            // object is accepted.
            this.values[ordinal] = value;
            this.valuesChanged[ordinal] = true;
            this.valuesDefault[ordinal] = false;
        }

        /// <summary>
        /// See base class: System.Data.IDataRecord.
        /// </summary>
        public int SetValues(object[] value)
        {
            // Only the first min(fieldCount, value.Length) fields are set and flagged as changed;
            // the others keep their values and flags.
            int numCopied = Math.Min(fieldCount, value.Length);

            for (int i = 0; i < numCopied; i++)
                SetValue(i, value[i]);

            return numCopied;
        }

        #endregion

    }
}
