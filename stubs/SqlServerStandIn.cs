// Stand-in for the SQL Server provider (Microsoft.EntityFrameworkCore.SqlServer): no SQL Server can
// be had here, so UseSqlServer hands the connection string on to EF Core's SQLite provider, and
// builds the SQLite file from schema.sql (embedded) the first time the file doesn't exist.
using System.IO;
using Microsoft.Data.Sqlite;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerStandInExtensions
    {
        private static readonly object schemaLock = new object();

        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
        {
            CreateDatabaseIfMissing(connectionString);
            return optionsBuilder.UseSqlite(connectionString);
        }

        private static void CreateDatabaseIfMissing(string connectionString)
        {
            string path = new SqliteConnectionStringBuilder(connectionString).DataSource;
            lock (schemaLock)
            {
                if (File.Exists(path)) return;

                using var schema = new StreamReader(typeof(SqlServerStandInExtensions).Assembly.GetManifestResourceStream("schema.sql"));
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = schema.ReadToEnd();
                command.ExecuteNonQuery();
            }
        }
    }
}
