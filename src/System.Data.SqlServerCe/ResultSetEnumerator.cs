using System;
using System.Collections;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Walks a result set row by row, giving each row's record.
	/// </summary>
	public sealed class ResultSetEnumerator : IEnumerator
	{
		SqlCeResultSet resultSet;

		public ResultSetEnumerator (SqlCeResultSet resultSet)
		{
			this.resultSet = resultSet;
		}

		public object Current {
			get { return resultSet.UpdatableRecord; }
		}

		public bool MoveNext ()
		{
			return resultSet.Read ();
		}

		public void Reset ()
		{
			resultSet.ResetReader ();
		}
	}
}
