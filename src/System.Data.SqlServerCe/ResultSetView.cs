/*
 * Presents a SqlCeResultSet as a fixed, read-only IList so it can be bound and enumerated. Every
 * row access goes through the shared result set: the indexer moves it with MoveTo and returns its
 * UpdatableRecord, Count asks for RecordCount on each call, and enumeration starts a new
 * ResultSetEnumerator. Every list edit throws NotSupportedException.
 */
using System;
using System.Collections;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// A read-only list of the rows of a result set, for binding; reading an item moves the result
	/// set to that row.
	/// </summary>
	public sealed class ResultSetView : IList
	{
		SqlCeResultSet resultSet;

		internal ResultSetView (SqlCeResultSet resultSet)
		{
			this.resultSet = resultSet;
		}

		#region IList Members

		/// <summary>
		/// Reading an item is not a pure read. It repositions the shared result set, so any code
		/// holding that set sees its cursor move.
		/// </summary>
		public object this [int index] {
			get {
				if (!resultSet.MoveTo (index))
					throw new ArgumentOutOfRangeException ("index");
				return resultSet.UpdatableRecord;
			}
			set { throw new NotSupportedException (); }
		}

		public bool IsFixedSize {
			get { return true; }
		}

		public bool IsReadOnly {
			get { return true; }
		}

		public int Add (object value)
		{
			throw new NotSupportedException ();
		}

		public void Clear ()
		{
			throw new NotSupportedException ();
		}

		public bool Contains (object value)
		{
			return IndexOf (value) != -1;
		}

		public int IndexOf (object value)
		{
			// A record answers with its own RowIndex when that index is below Count. A null value,
			// a value that is not a record, or a RowIndex at or past Count gives -1.
			SqlCeUpdatableRecord record = value as SqlCeUpdatableRecord;
			return record != null && record.RowIndex < Count ? record.RowIndex : -1;
		}

		public void Insert (int index, object value)
		{
			throw new NotSupportedException ();
		}

		public void Remove (object value)
		{
			throw new NotSupportedException ();
		}

		public void RemoveAt (int index)
		{
			throw new NotSupportedException ();
		}

		#endregion

		#region ICollection Members

		public int Count {
			get { return resultSet.RecordCount; }
		}

		public bool IsSynchronized {
			get { return false; }
		}

		public object SyncRoot {
			get { return resultSet; }
		}

		public void CopyTo (Array array, int index)
		{
			// Each step goes through the indexer, so copying moves the result set and leaves it on
			// the last row copied.
			for (int i = 0; i < Count; i++)
				array.SetValue (this [i], index + i);
		}

		public IEnumerator GetEnumerator ()
		{
			IEnumerator rows = new ResultSetEnumerator (resultSet);
			rows.Reset ();
			return rows;
		}

		#endregion
	}
}
