/*
 * Extracts the Data Source value from a connection string using DbConnectionStringBuilder, whose
 * key lookup ignores case. A string without that key leaves DataSource empty, and a malformed
 * string throws from the builder.
 */
using System;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
	/// <summary>
	/// Reads the keys of a SqlCe connection string.
	/// </summary>
	internal class SqlCeConnectionStringParser
	{
		string dataSource = String.Empty;

		public SqlCeConnectionStringParser (string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder ();
			builder.ConnectionString = connectionString;
			object value;
			if (builder.TryGetValue ("Data Source", out value))
				dataSource = (string) value;
		}

		public string DataSource {
			get { return dataSource; }
		}
	}
}
