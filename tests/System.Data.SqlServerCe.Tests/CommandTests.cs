/*
 * Exercises SqlCeCommand, SqlCeEngine and SqlCeConnection against fresh Database files. The tests
 * cover row counts and scalar results, the five ways of adding a parameter, and how engine errors
 * surface as SqlCeException. They also cover creating a database only once, and connection state
 * and schema collections.
 */
using System;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using Xunit;

namespace System.Data.SqlServerCe.Tests
{
	public class CommandTests
	{
		[Fact]
		public void NonQueryReturnsRowsAffectedAndScalarTheFirstValue ()
		{
			using (Database db = new Database ("create table t (id int primary key, name nvarchar(10))")) {
				Assert.Equal (1, db.Run ("insert into t values (1, 'a')"));
				Assert.Equal (1, db.Run ("insert into t values (2, 'b')"));
				// The update touches both rows, so it returns 2; the count(*) scalar comes back as
				// a long, hence 2L.
				Assert.Equal (2, db.Run ("update t set name = 'c'"));
				Assert.Equal (2L, db.Scalar ("select count(*) from t"));
				Assert.Equal ("c", db.Scalar ("select name from t where id = 2"));
			}
		}

		[Fact]
		public void ParametersBindByNameThroughEachAddForm ()
		{
			using (Database db = new Database ("create table t (a int, b nvarchar(10), c bigint, d nvarchar(10), e int)")) {
				SqlCeCommand insert = new SqlCeCommand ("insert into t values (@a, @b, @c, @d, @e)", db.Connection);
				// Parameters are added in the reverse order of the placeholders, so binding has to
				// go by name, not position.
				insert.Parameters.Add ("@e", SqlDbType.Int).Value = 5;
				insert.Parameters.Add ("@d", SqlDbType.NVarChar, 10).Value = "four";
				insert.Parameters.Add ("@c", SqlDbType.BigInt, 8, "c").Value = 3L;
				insert.Parameters.Add ("@b", (object) "two");
				insert.Parameters.AddWithValue ("@a", 1);
				insert.ExecuteNonQuery ();
				// || concatenates text, so a row of 1, two, 3, four, 5 reads back as one
				// space-separated string in column order.
				Assert.Equal ("1 two 3 four 5", db.Scalar ("select a || ' ' || b || ' ' || c || ' ' || d || ' ' || e from t"));
			}
		}

		[Fact]
		public void EngineErrorsArriveAsSqlCeExceptionWithTheEngineErrorInside ()
		{
			using (Database db = new Database ("create table t (id int primary key)")) {
				db.Run ("insert into t values (1)");
				// Each statement fails in its own way: a syntax error, an unknown table and a
				// duplicate primary key.
				foreach (string sql in new [] { "selec 1", "select * from missing", "insert into t values (1)" }) {
					SqlCeException e = Assert.Throws<SqlCeException> (() => db.Run (sql));
					DbException inner = Assert.IsAssignableFrom<DbException> (e.InnerException);
					// The wrapping exception must carry the same native error code and HResult as
					// the inner DbException, and that code must be nonzero.
					Assert.Equal (inner.ErrorCode, e.NativeError);
					Assert.Equal (inner.HResult, e.HResult);
					Assert.NotEqual (0, e.NativeError);
				}
				Assert.Throws<SqlCeException> (() => new SqlCeCommand ("select * from missing", db.Connection).ExecuteReader ());
				Assert.Throws<SqlCeException> (() => db.Scalar ("select * from missing"));
			}
		}

		[Fact]
		public void EngineCreatesTheFileOnceAndGivesItsConnectionStringBack ()
		{
			string file = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + ".sdf");
			SqlCeEngine engine = new SqlCeEngine ("Data Source=" + file);
			try {
				Assert.Equal ("Data Source=" + file, engine.LocalConnectionString);
				engine.CreateDatabase ();
				Assert.True (File.Exists (file));
				// A second CreateDatabase on a path that now exists must throw.
				Assert.Throws<SqlCeException> (() => engine.CreateDatabase ());
			} finally {
				File.Delete (file);
			}
		}

		[Fact]
		public void ConnectionOpensClosesAndReadsSchemaCollections ()
		{
			using (Database db = new Database ("create table t (id int primary key)")) {
				Assert.Equal (ConnectionState.Open, db.Connection.State);
				// DataSource reports the file path alone, without the Data Source= prefix.
				Assert.Equal (db.File, db.Connection.DataSource);
				DataTable tables = db.Connection.GetSchema ("Tables");
				Assert.Contains (tables.Rows.Cast<DataRow> (), row => (string) row ["TABLE_NAME"] == "t");
				Assert.NotEmpty (db.Connection.GetSchema ().Rows.Cast<DataRow> ());
				db.Connection.Close ();
				Assert.Equal (ConnectionState.Closed, db.Connection.State);
			}
		}
	}
}
