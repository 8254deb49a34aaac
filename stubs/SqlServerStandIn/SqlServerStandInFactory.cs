// Stands in for SQL Server (System.Data.SqlClient): an ADO.NET provider over SQLite (Mono.Data.Sqlite)
// that rewrites the T-SQL this project uses into SQLite's before each command runs (see TSqlRewriter).
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new StandInParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new DbConnectionStringBuilder();
        }
    }
}
