// Stands in for SQL Server's SqlConnection: delegates to Mono.Data.Sqlite's SqliteConnection.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        private string connectionString;

        internal SqliteConnection Inner { get; } = new SqliteConnection();

        public StandInConnection()
        {
        }

        public StandInConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                Inner.ConnectionString = ExpandDataDirectory(value);
            }
        }

        // |DataDirectory| is the AppDomain's "DataDirectory" (ASP.NET and the tests set it), else App_Data under the base directory.
        private static string ExpandDataDirectory(string value)
        {
            const string token = "|DataDirectory|";
            if (value == null || value.IndexOf(token, StringComparison.OrdinalIgnoreCase) < 0) return value;
            var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            if (!dir.EndsWith("/") && !dir.EndsWith("\\")) dir += Path.DirectorySeparatorChar;
            var i = value.IndexOf(token, StringComparison.OrdinalIgnoreCase);
            return value.Substring(0, i) + dir + value.Substring(i + token.Length);
        }

        /// <summary>
        /// These four report SQLite's values: ServerVersion is the SQLite library version, not a
        /// SQL Server version as SqlConnection gives.
        /// </summary>
        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;

        /// <summary>
        /// The schema tables come from SQLite, so their collection names and columns are SQLite's,
        /// not those SqlConnection.GetSchema returns.
        /// </summary>
        public override DataTable GetSchema()
        {
            return Inner.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return Inner.GetSchema(collectionName);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return Inner.GetSchema(collectionName, restrictionValues);
        }

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;

        internal SqliteTransaction Inner { get; }

        internal StandInTransaction(StandInConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
