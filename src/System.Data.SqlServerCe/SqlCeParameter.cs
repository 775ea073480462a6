/*
 * Wraps an SqliteParameter so it can be used as a DbParameter: the standard properties read and
 * write the wrapped parameter, while SqlDbType, Precision, Scale and Offset live only in fields of
 * the wrapper. Constructors taking an SqlDbType turn it into a DbType through Sql2DbType, which
 * also records the SqlDbType, before building the inner parameter. InternalParameter hands the
 * wrapped object to the collection and command code, and Clone builds a fresh wrapper with its own
 * inner parameter.
 */
using System;
using System.Data;
using RF = RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
	// <completionlist cref="System.Data.SqlServerCe.SqlCeParameter"/>
	public sealed class SqlCeParameter : System.Data.Common.DbParameter, ICloneable
	{
		RF.SqliteParameter parameter;
		byte precision, scale;
		int offset;
		/// <summary>
		/// Left at its default, BigInt, by the constructors that take no SqlDbType; the internal
		/// constructor sets Variant.
		/// </summary>
		SqlDbType sqlDbType;

		#region Constructors

		public SqlCeParameter ()
		{
			parameter = new RF.SqliteParameter ();
		}

		public SqlCeParameter (string name, SqlDbType dataType)
		{
			// Sql2DbType runs first as an argument, so the sqlDbType field is set and an unmapped
			// type throws before any inner parameter exists.
			parameter = new RF.SqliteParameter (name, Sql2DbType (dataType));
		}

		public SqlCeParameter (string name, object value)
		{
			parameter = new RF.SqliteParameter (name, value);
		}

		public SqlCeParameter (string name, SqlDbType dataType, int size)
		{
			parameter = new RF.SqliteParameter (name, Sql2DbType (dataType), size);
		}

		public SqlCeParameter (string name, SqlDbType dataType, int size, string sourceColumn)
		{
			parameter = new RF.SqliteParameter (name, Sql2DbType (dataType), size, sourceColumn);
		}

		public SqlCeParameter (string parameterName, SqlDbType dbType,
				       int size, bool isNullable, 
				       byte precision, byte scale, 
				       string sourceColumn, DataRowVersion sourceVersion, 
				       object value)
			: this (parameterName, dbType, size, ParameterDirection.Input,
				isNullable, precision, scale, sourceColumn, sourceVersion, value)
		{
		}

		public SqlCeParameter (string parameterName, SqlDbType dbType,
				       int size, ParameterDirection direction, bool isNullable, 
				       byte precision, byte scale, 
				       string sourceColumn, DataRowVersion sourceVersion, 
				       object value)
		{
			// Precision and scale go only to the inner parameter here, so the wrapper's Precision
			// and Scale properties still read 0.
			parameter = new RF.SqliteParameter (parameterName, Sql2DbType (dbType), size,
				direction, isNullable, precision, scale, sourceColumn, sourceVersion, value);
		}

		/// <summary>
		/// Adopts the given SqliteParameter by reference, so changes made through this wrapper show
		/// up on that same object.
		/// </summary>
		internal SqlCeParameter (RF.SqliteParameter param)
		{
			parameter = param;
			sqlDbType = SqlDbType.Variant;
		}

		#endregion // Constructors

		#region Properties

		internal RF.SqliteParameter InternalParameter {
			get { return parameter; }
		}

		/// <summary>
		/// Maps by a fixed table, for example Int to Int64, TinyInt to Int16, Bit to Byte, Float to
		/// Single and Real to Double; any SqlDbType without a case throws ArgumentException, after
		/// the field has already been overwritten.
		/// </summary>
		private DbType Sql2DbType (SqlDbType dataType) 
		{		
			sqlDbType = dataType;

			switch (dataType) {
			case SqlDbType.BigInt:
				return DbType.Int64;
			case SqlDbType.Binary:
				return DbType.Binary;
			case SqlDbType.Bit:
				return DbType.Byte;
			case SqlDbType.Char:
				return DbType.String;
			case SqlDbType.DateTime:
				return DbType.DateTime;
			case SqlDbType.Decimal:
				return DbType.Decimal;
			case SqlDbType.Float:
				return DbType.Single;
			case SqlDbType.Image:
				return DbType.Object;
			case SqlDbType.Int:
				return DbType.Int64;
			case SqlDbType.Money:
				return DbType.Currency;
			case SqlDbType.NChar:
				return DbType.StringFixedLength;
			case SqlDbType.NText:
				return DbType.StringFixedLength;
			case SqlDbType.NVarChar:
				return DbType.String;
			case SqlDbType.Real:
				return DbType.Double;
			case SqlDbType.UniqueIdentifier:
				return DbType.Guid;
			case SqlDbType.SmallDateTime:
				return DbType.DateTime;
			case SqlDbType.SmallInt:
				return DbType.Int32;
			case SqlDbType.SmallMoney:
				return DbType.Currency;
			case SqlDbType.Text:			
				return DbType.String;
			case SqlDbType.Timestamp:
				return DbType.DateTime;
			case SqlDbType.TinyInt:
				return DbType.Int16;
			case SqlDbType.VarBinary:
				return DbType.Binary;
			case SqlDbType.VarChar:
				return DbType.String;
			case SqlDbType.Xml:
				return DbType.Xml;
			case SqlDbType.Udt:
				return DbType.Object;
			case SqlDbType.Variant:
				return DbType.Object;
			default:
				throw new ArgumentException ();
			}
		}

		/// <summary>
		/// Setting this changes only the field; the inner parameter's DbType stays as it was, and
		/// setting DbType likewise leaves this value alone.
		/// </summary>
		public SqlDbType SqlDbType {
			get { return sqlDbType; }
			set { sqlDbType = value; }
		}

		public byte Scale {
			get { return scale; }
			set { scale = value; }
		}

		public int Offset {
			get { return offset; }
			set { offset = value; }
		}

		public byte Precision {
			get { return precision; }
			set { precision = value; }
		}

		public override DbType DbType {
			get { return parameter.DbType; }
			set { parameter.DbType = value; }
		}

		public override ParameterDirection Direction {
			get { return parameter.Direction; }
			set { parameter.Direction = value; }
		}

		public override string ParameterName {
			get { return parameter.ParameterName; }
			set { parameter.ParameterName = value; }
		}

		public override int Size {
			get { return parameter.Size; }
			set { parameter.Size = value; }
		}

		public override object Value {
			get { return parameter.Value; }
			set { parameter.Value = value; }
		}

		public override bool IsNullable {
			get { return parameter.IsNullable; }
			set { parameter.IsNullable = value; }
		}

		public override string SourceColumn {
			get { return parameter.SourceColumn; }
			set { parameter.SourceColumn = value; }
		}

		public override bool SourceColumnNullMapping {
			get { return parameter.SourceColumnNullMapping; }
			set { parameter.SourceColumnNullMapping = value; }
		}

		public override DataRowVersion SourceVersion {
			get { return parameter.SourceVersion; }
			set { parameter.SourceVersion = value; }
		}

		#endregion // Properties
		
		#region Public Methods

		public override void ResetDbType ()
		{
			parameter.ResetDbType ();
		}
		
		public override string ToString ()
		{
			return ParameterName;
		}

		#endregion // Methods

		#region ICloneable Interface

		/// <summary>
		/// Reachable only through an ICloneable reference; the copy uses the property setters, so
		/// SqlDbType is copied as a field value and not mapped again through Sql2DbType.
		/// </summary>
		object ICloneable.Clone ()
		{
			SqlCeParameter parameter = new SqlCeParameter ();
			parameter.DbType = DbType;
			parameter.Direction = Direction;
			parameter.IsNullable = IsNullable;
			parameter.Offset = Offset;
			parameter.ParameterName = ParameterName;
			parameter.Precision = Precision;
			parameter.Scale = Scale;
			parameter.Size = Size;
			parameter.SourceColumn = SourceColumn;
			parameter.SourceColumnNullMapping = SourceColumnNullMapping;
			parameter.SourceVersion = SourceVersion;
			parameter.SqlDbType = SqlDbType;
			parameter.Value = Value;
			return parameter;
		}

		#endregion // ICloneable Interface
		
	}
}
