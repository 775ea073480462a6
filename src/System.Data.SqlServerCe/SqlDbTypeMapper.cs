/*
 * Maps between CLR types, DbType and SqlDbType through one static table of triples, built once in
 * the static constructor. Each lookup walks the table from the top, compares one member of each
 * entry, and returns another member of the first match. A value that matches no entry throws
 * ArgumentException. Because CLR types and SqlDbTypes repeat across entries, lookups by SqlDbType
 * are many-to-one: Text, NText and NChar all map back to string.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace System.Data.SqlServerCe {
    class SqlDbTypeMapper {
        static List<SqlDbTypeMapper> types;

        static SqlDbTypeMapper ()
        {
            // Lookups scan this list in insertion order and return the first match, so the order
            // of entries decides the result for any type listed more than once.
            types = new List<SqlDbTypeMapper> ();
            // string appears first as NVarChar, so GetSqlDbType(typeof(string)) always gives
            // NVarChar and GetDbType gives String.
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.String, SqlDbType.NVarChar));
            // Later string entries are still reached through the SqlDbType lookups.
            // GetType(SqlDbType.VarChar) gives string, and GetDbType(SqlDbType.VarChar) gives
            // AnsiString.
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.AnsiString, SqlDbType.VarChar));
            types.Add (new SqlDbTypeMapper (typeof (int), DbType.Int32, SqlDbType.Int));
            types.Add (new SqlDbTypeMapper (typeof (byte[]), DbType.Binary, SqlDbType.Binary));
            types.Add (new SqlDbTypeMapper (typeof (bool), DbType.Boolean, SqlDbType.Bit));
            types.Add (new SqlDbTypeMapper (typeof (byte), DbType.Byte, SqlDbType.TinyInt));
            types.Add (new SqlDbTypeMapper (typeof (decimal), DbType.Decimal, SqlDbType.Decimal));
            types.Add (new SqlDbTypeMapper (typeof (DateTime), DbType.DateTime, SqlDbType.DateTime));
            types.Add (new SqlDbTypeMapper (typeof (decimal), DbType.Decimal, SqlDbType.Decimal));
            types.Add (new SqlDbTypeMapper (typeof (double), DbType.Double, SqlDbType.Float));
            types.Add (new SqlDbTypeMapper (typeof (Guid), DbType.Guid, SqlDbType.UniqueIdentifier));
            types.Add (new SqlDbTypeMapper (typeof (short), DbType.Int16, SqlDbType.SmallInt));
            types.Add (new SqlDbTypeMapper (typeof (int), DbType.Int32, SqlDbType.Int));
            types.Add (new SqlDbTypeMapper (typeof (long), DbType.Int64, SqlDbType.BigInt));
            types.Add (new SqlDbTypeMapper (typeof (sbyte), DbType.SByte, SqlDbType.Char));
            types.Add (new SqlDbTypeMapper (typeof (float), DbType.Single, SqlDbType.Real));
            // GetDbType(SqlDbType.NVarChar) stops at the first NVarChar entry and gives String.
            // The NChar entry below is therefore the one that yields StringFixedLength.
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.StringFixedLength, SqlDbType.NVarChar));
            types.Add (new SqlDbTypeMapper (typeof (TimeSpan), DbType.Time, SqlDbType.Timestamp));
            types.Add (new SqlDbTypeMapper (typeof (ushort), DbType.UInt16, SqlDbType.SmallInt));
            // Lookups by SqlDbType stop at the first entry, so Int gives int and Int32, never
            // uint. In the same way SmallInt gives short rather than ushort, and BigInt gives long
            // rather than ulong.
            types.Add (new SqlDbTypeMapper (typeof (uint), DbType.UInt32, SqlDbType.Int));
            types.Add (new SqlDbTypeMapper (typeof (ulong), DbType.UInt64, SqlDbType.BigInt));
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.Xml, SqlDbType.Xml));
            
            //add some types that sql server data readers returns
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.StringFixedLength, SqlDbType.NChar));
            // Image and VarBinary both map back to byte[] and Binary, while a lookup by
            // typeof(byte[]) always gives SqlDbType.Binary.
            types.Add (new SqlDbTypeMapper (typeof (byte[]), DbType.Binary, SqlDbType.Image));
            // Money and SmallMoney map back to decimal, but typeof(decimal) maps forward to
            // SqlDbType.Decimal, so neither round-trips.
            types.Add (new SqlDbTypeMapper (typeof (decimal), DbType.Decimal, SqlDbType.Money));
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.String, SqlDbType.NText));
            types.Add (new SqlDbTypeMapper (typeof (string), DbType.String, SqlDbType.Text));
            types.Add (new SqlDbTypeMapper (typeof (DateTime), DbType.DateTime, SqlDbType.SmallDateTime));
            types.Add (new SqlDbTypeMapper (typeof (decimal), DbType.Decimal, SqlDbType.SmallMoney));
            types.Add (new SqlDbTypeMapper (typeof (byte[]), DbType.Binary, SqlDbType.VarBinary));
        }

        private Type type;
        private DbType dbType;
        private SqlDbType sqlDbType;



        /// <summary>
        /// Types not in the list, including Nullable&lt;T&gt; forms, throw ArgumentException with
        /// no message.
        /// </summary>
        public static DbType GetDbType (Type type)
        {
            foreach (SqlDbTypeMapper f in types) {
                if (f.Type == type)
                    return f.DbType;
            }
            throw new ArgumentException ();
        }

        public static SqlDbType GetSqlDbType (Type type)
        {
            foreach (SqlDbTypeMapper f in types) {
                if (f.Type == type)
                    return f.SqlDbType;
            }
            throw new ArgumentException ();
        }

        /// <summary>
        /// For example, SqlDbType.Float gives double and SqlDbType.Real gives float.
        /// </summary>
        public static Type GetType (SqlDbType type)
        {
            foreach (SqlDbTypeMapper f in types) {
                if (f.SqlDbType == type)
                    return f.Type;
            }
            throw new ArgumentException ();
        }

        public static DbType GetDbType (SqlDbType type)
        {
            foreach (SqlDbTypeMapper f in types) {
                if (f.SqlDbType == type)
                    return f.DbType;
            }
            throw new ArgumentException ();
        }

        SqlDbTypeMapper (Type type, DbType dbType, SqlDbType sqlDbType)
        {
            this.type = type;
            this.dbType = dbType;
            this.sqlDbType = sqlDbType;
        }

        public DbType DbType {
            get {
                return dbType;
            }
        }
        public SqlDbType SqlDbType {
            get {
                return sqlDbType;
            }
        }
        public Type Type {
            get {
                return type;
            }
        }
    }
}
