// Stand-in for RedFiveLabs.SQLite.SqliteParameterCollection: hands each member on to System.Data.SQLite,
// passing the wrapped System.Data.SQLite parameter where a SqliteParameter is given.
using System.Data.SQLite;

namespace RedFiveLabs.SQLite
{
	public class SqliteParameterCollection
	{
		readonly SQLiteParameterCollection inner;

		internal SqliteParameterCollection (SQLiteParameterCollection parameters)
		{
			inner = parameters;
		}

		static object Unwrap (object value)
		{
			SqliteParameter parameter = value as SqliteParameter;
			return parameter != null ? parameter.Inner : value;
		}

		public int Count {
			get { return inner.Count; }
		}

		public bool IsFixedSize {
			get { return inner.IsFixedSize; }
		}

		public bool IsReadOnly {
			get { return inner.IsReadOnly; }
		}

		public bool IsSynchronized {
			get { return inner.IsSynchronized; }
		}

		public object SyncRoot {
			get { return inner.SyncRoot; }
		}

		public SqliteParameter this [int index] {
			set { inner [index] = value.Inner; }
		}

		public SqliteParameter this [string parameterName] {
			set { inner [parameterName] = value.Inner; }
		}

		public int Add (object value)
		{
			return inner.Add (Unwrap (value));
		}

		public void Clear ()
		{
			inner.Clear ();
		}

		public bool Contains (object value)
		{
			return inner.Contains (Unwrap (value));
		}

		public bool Contains (string parameterName)
		{
			return inner.Contains (parameterName);
		}

		public int IndexOf (object value)
		{
			return inner.IndexOf (Unwrap (value));
		}

		public int IndexOf (string parameterName)
		{
			return inner.IndexOf (parameterName);
		}

		public void Insert (int index, object value)
		{
			inner.Insert (index, Unwrap (value));
		}

		public void Remove (object value)
		{
			inner.Remove (Unwrap (value));
		}

		public void RemoveAt (int index)
		{
			inner.RemoveAt (index);
		}
	}
}
