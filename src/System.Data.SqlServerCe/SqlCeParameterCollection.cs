/*
 * Presents an SqliteParameterCollection, handed in by the caller, as a DbParameterCollection of
 * SqlCeParameter wrappers. Two lists are kept side by side: the Sqlite collection answers Count,
 * name lookups, IndexOf and Contains, while paramList answers positional reads, copying and
 * enumeration. Adds, inserts and removals change both lists, and replacements do wherever a
 * wrapper exists at that position. Mutating methods that take an object or DbParameter refuse
 * anything but an SqlCeParameter through GetSqlCeParameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using RF = RedFiveLabs.SQLite;

namespace System.Data.SqlServerCe
{
	// <completionlist cref="System.Data.SqlServerCe.SqlCeParameterCollection"/>
	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		/// <summary>
		/// paramList[i] must wrap parameters[i]; name lookups take the index from the Sqlite
		/// collection and read the wrapper from this list.
		/// </summary>
		List<SqlCeParameter> paramList;
		RF.SqliteParameterCollection parameters;

		// Internal constructor
		internal SqlCeParameterCollection (RF.SqliteParameterCollection parameters)
		{
			this.parameters = parameters;
			// The list starts empty even if the given collection already holds parameters; those
			// have no wrapper, so Count can then exceed paramList.Count.
			paramList = new List<SqlCeParameter> ();
		}

		#region  Properties
		
		public override int Count {
			get { return parameters.Count; }
		}

		public override bool IsFixedSize {
			get { return parameters.IsFixedSize; }
		}

		public override bool IsReadOnly {
			get { return parameters.IsReadOnly; }
		}

		public override bool IsSynchronized {
			get { return parameters.IsSynchronized; }
		}

		public override object SyncRoot {
			get { return parameters.SyncRoot; }
		}

		#endregion

		#region Methods

		public override int Add (object value)
		{
			// A non-SqlCe value is refused, as in Insert, so both lists stay in step.
			SqlCeParameter param = GetSqlCeParameter (value as DbParameter);
			paramList.Add (param);
			// The returned index is the Sqlite collection's, which matches the wrapper's position
			// while the two lists stay aligned.
			return parameters.Add (param.InternalParameter);
		}
		
		public SqlCeParameter Add (SqlCeParameter value)
		{
			parameters.Add (value.InternalParameter);
			paramList.Add (value);
			return value;
		}
		
		public SqlCeParameter Add (string parameterName, object value)
		{
			return Add (new SqlCeParameter (parameterName, value));
		}

		public SqlCeParameter Add (string parameterName, SqlDbType type)
		{
			return Add (new SqlCeParameter (parameterName, type));
		}

		public SqlCeParameter Add (string parameterName, SqlDbType type, int size)
		{
			return Add (new SqlCeParameter (parameterName, type, size));
		}

		public SqlCeParameter Add (string parameterName, SqlDbType type, int size, string sourceColumn)
		{
			return Add (new SqlCeParameter (parameterName, type, size, sourceColumn));
		}
		
		public override void AddRange (System.Array values)
		{
			// Each element is cast; a non-SqlCe element throws InvalidCastException, leaving the
			// elements before it already added to both lists.
			foreach (SqlCeParameter param in values) {
				parameters.Add (param.InternalParameter);
				paramList.Add (param);
			}
		}
		
		protected override DbParameter GetParameter (string parameterName)
		{
			int index = parameters.IndexOf (parameterName);
			// Any index outside paramList, negative included, throws ArgumentOutOfRangeException
			// from List.
			return paramList[index];
		}
		
		protected override void SetParameter (string parameterName, DbParameter value)
		{
			SqlCeParameter param = GetSqlCeParameter (value);
			// The position is taken before the Sqlite entry is replaced, since the new parameter
			// may carry another name.
			int index = parameters.IndexOf (parameterName);
			parameters [parameterName] = param.InternalParameter;
			// Where the name has no wrapper position, only the Sqlite collection is changed.
			if (index >= 0 && index < paramList.Count)
				paramList [index] = param;
		}

		static SqlCeParameter GetSqlCeParameter (DbParameter value)
		{
			// A null value also fails the cast and throws SqlCeException, so callers never get a
			// null wrapper back.
			SqlCeParameter param = value as SqlCeParameter;
			if (param == null)
				throw new SqlCeException ("value is not an SqlCeParameter.");
			return param;
		}

		public override void Clear ()
		{
			parameters.Clear ();
			paramList.Clear ();
		}
		
		public override bool Contains (object value)
		{
			SqlCeParameter param = value as SqlCeParameter;
			// A wrapper is looked up by its inner parameter; any other object is passed through
			// unchanged.
			return parameters.Contains (param != null ? param.InternalParameter : value);
		}
		
		public override bool Contains (string value)
		{
			return parameters.Contains (value);
		}

		public override void CopyTo (Array ar, int index)
		{
			((ICollection) paramList).CopyTo (ar, index);
		}
		
		public override IEnumerator GetEnumerator ()
		{
			return paramList.GetEnumerator ();
		}
		
		protected override DbParameter GetParameter (int index)
		{
			return paramList [index];
		}
		
		public override int IndexOf (object value)
		{
			SqlCeParameter param = value as SqlCeParameter;
			return parameters.IndexOf (param != null ? param.InternalParameter : value);
		}
		
		public override int IndexOf (string parameterName)
		{
			return parameters.IndexOf (parameterName);
		}
		
		public override void Insert (int index, object value)
		{
			SqlCeParameter param = GetSqlCeParameter (value as DbParameter);			
			parameters.Insert (index, param.InternalParameter);
			paramList.Insert (index, param);
		}

		public override void Remove (object value)
		{
			SqlCeParameter param = GetSqlCeParameter (value as DbParameter);
			parameters.Remove (param.InternalParameter);
			paramList.Remove (param);
		}

		public override void RemoveAt (int index)
		{
			parameters.RemoveAt (index);
			paramList.RemoveAt (index);
		}
		
		public override void RemoveAt (string parameterName)
		{
			// The position comes from the Sqlite name lookup, and RemoveAt(int) then removes from
			// both lists at it.
			int index = IndexOf (parameterName);
			RemoveAt (index);
		}
		
		protected override void SetParameter (int index, DbParameter value)
		{
			SqlCeParameter param = GetSqlCeParameter (value);
			parameters [index] = param.InternalParameter;
			paramList [index] = param;
		}
		
		#endregion

		#region Indexers
		
		/// <summary>
		/// Both indexers go through the protected GetParameter and SetParameter, so a null assigned
		/// here throws SqlCeException and reads come from paramList.
		/// </summary>
		public SqlCeParameter this [string parameterName] {
			get { return GetParameter (parameterName) as SqlCeParameter; }
			set { SetParameter (parameterName, value); }
		}

		public SqlCeParameter this [int index] {
			get { return GetParameter (index) as SqlCeParameter; }
			set { SetParameter (index, value); }
		}
		
		#endregion

		#region Methods
		public SqlCeParameter AddWithValue (string parameterName, object value)
		{
			// Like Add(string, object), this leaves the wrapper's SqlDbType at BigInt.
			SqlCeParameter param = new SqlCeParameter (parameterName, value);
			Add (param);
			return param;
		}
		#endregion
	}

}
