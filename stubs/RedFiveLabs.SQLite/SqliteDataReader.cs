// Stand-in for RedFiveLabs.SQLite.SqliteDataReader: hands each member on to System.Data.SQLite; the
// GetSql getters, which System.Data.SQLite lacks, give the column's value as that SqlType.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteDataReader
	{
		readonly SQLiteDataReader reader;

		internal SqliteDataReader (SQLiteDataReader reader)
		{
			this.reader = reader;
		}

		public int Depth { get { return reader.Depth; } }

		public int FieldCount { get { return reader.FieldCount; } }

		public bool HasRows { get { return reader.HasRows; } }

		public bool IsClosed { get { return reader.IsClosed; } }

		public int RecordsAffected { get { return reader.RecordsAffected; } }

		public object this [int i] { get { return reader [i]; } }

		public object this [string name] { get { return reader [name]; } }

		public void Close () { reader.Close (); }

		public bool Read () { return reader.Read (); }

		public bool NextResult () { return reader.NextResult (); }

		public IEnumerator GetEnumerator () { return reader.GetEnumerator (); }

		public DataTable GetSchemaTable () { return reader.GetSchemaTable (); }

		public string GetName (int i) { return reader.GetName (i); }

		public int GetOrdinal (string name) { return reader.GetOrdinal (name); }

		public string GetDataTypeName (int i) { return reader.GetDataTypeName (i); }

		public Type GetFieldType (int i) { return reader.GetFieldType (i); }

		public bool IsDBNull (int i) { return reader.IsDBNull (i); }

		public object GetValue (int i) { return reader.GetValue (i); }

		public int GetValues (object [] values) { return reader.GetValues (values); }

		public bool GetBoolean (int i) { return reader.GetBoolean (i); }

		public byte GetByte (int i) { return reader.GetByte (i); }

		public long GetBytes (int i, long fieldOffset, byte [] buffer, int bufferOffset, int length)
		{
			return reader.GetBytes (i, fieldOffset, buffer, bufferOffset, length);
		}

		public char GetChar (int i) { return reader.GetChar (i); }

		public long GetChars (int i, long fieldOffset, char [] buffer, int bufferOffset, int length)
		{
			return reader.GetChars (i, fieldOffset, buffer, bufferOffset, length);
		}

		public DateTime GetDateTime (int i) { return reader.GetDateTime (i); }

		public decimal GetDecimal (int i) { return reader.GetDecimal (i); }

		public double GetDouble (int i) { return reader.GetDouble (i); }

		public float GetFloat (int i) { return reader.GetFloat (i); }

		public Guid GetGuid (int i) { return reader.GetGuid (i); }

		public short GetInt16 (int i) { return reader.GetInt16 (i); }

		public int GetInt32 (int i) { return reader.GetInt32 (i); }

		public long GetInt64 (int i) { return reader.GetInt64 (i); }

		public string GetString (int i) { return reader.GetString (i); }

		T GetSql<T> (int i, T nullValue, Func<T> read)
		{
			return reader.IsDBNull (i) ? nullValue : read ();
		}

		public SqlBinary GetSqlBinary (int i) { return GetSql (i, SqlBinary.Null, () => new SqlBinary ((byte []) reader.GetValue (i))); }

		public SqlBoolean GetSqlBoolean (int i) { return GetSql (i, SqlBoolean.Null, () => new SqlBoolean (reader.GetBoolean (i))); }

		public SqlByte GetSqlByte (int i) { return GetSql (i, SqlByte.Null, () => new SqlByte (reader.GetByte (i))); }

		public SqlDateTime GetSqlDateTime (int i) { return GetSql (i, SqlDateTime.Null, () => new SqlDateTime (reader.GetDateTime (i))); }

		public SqlDecimal GetSqlDecimal (int i) { return GetSql (i, SqlDecimal.Null, () => new SqlDecimal (reader.GetDecimal (i))); }

		public SqlDouble GetSqlDouble (int i) { return GetSql (i, SqlDouble.Null, () => new SqlDouble (reader.GetDouble (i))); }

		public SqlGuid GetSqlGuid (int i) { return GetSql (i, SqlGuid.Null, () => new SqlGuid (reader.GetGuid (i))); }

		public SqlInt16 GetSqlInt16 (int i) { return GetSql (i, SqlInt16.Null, () => new SqlInt16 (reader.GetInt16 (i))); }

		public SqlInt32 GetSqlInt32 (int i) { return GetSql (i, SqlInt32.Null, () => new SqlInt32 (reader.GetInt32 (i))); }

		public SqlInt64 GetSqlInt64 (int i) { return GetSql (i, SqlInt64.Null, () => new SqlInt64 (reader.GetInt64 (i))); }

		public SqlMoney GetSqlMoney (int i) { return GetSql (i, SqlMoney.Null, () => new SqlMoney (reader.GetDecimal (i))); }

		public SqlSingle GetSqlSingle (int i) { return GetSql (i, SqlSingle.Null, () => new SqlSingle (reader.GetFloat (i))); }

		public SqlString GetSqlString (int i) { return GetSql (i, SqlString.Null, () => new SqlString (reader.GetString (i))); }
	}
}
