/*
 * Loads the SQLite ADO.NET connection and command types by name through reflection.
 */
using NHibernate.Driver;

namespace NAssess.Persistence {
	/// <summary>NHibernate's driver for SQLite through Mono.Data.Sqlite (use with NHibernate.Dialect.SQLiteDialect).</summary>
	public class SqliteDriver : ReflectionBasedDriver {
		public SqliteDriver()
			: base("Mono.Data.Sqlite", "Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756",
				"Mono.Data.Sqlite.SqliteConnection", "Mono.Data.Sqlite.SqliteCommand") {
		}

		public override bool UseNamedPrefixInSql => true;
		public override bool UseNamedPrefixInParameter => true;
		public override string NamedPrefix => "@";
		public override bool SupportsMultipleOpenReaders => false;
	}
}
