// Stands in for SQL Server's SqlCommand: rewrites the T-SQL text (TSqlRewriter) and runs it through
// Mono.Data.Sqlite's SqliteCommand, binding values the way the SQLite schema stores them.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class StandInCommand : DbCommand
    {
        private readonly SqliteCommand inner = new SqliteCommand();
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();
        private StandInConnection connection;
        private StandInTransaction transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (StandInConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (StandInTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbParameter CreateDbParameter()
        {
            return new StandInParameter();
        }

        public override void Cancel()
        {
            inner.Cancel();
        }

        /// <summary>
        /// This Prepare does nothing, whereas SqlCommand.Prepare prepares the statement on the
        /// server; every execute here sends the rewritten text afresh.
        /// </summary>
        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return Ready().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return Ready().ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Ready().ExecuteReader(behavior);
        }

        // Hands the rewritten text and the converted parameter values to the SQLite command.
        private SqliteCommand Ready()
        {
            // Only plain text runs here, unlike SqlCommand, which also runs stored procedures and
            // table names by CommandType.
            if (CommandType != CommandType.Text) throw new NotSupportedException("SqlServerStandIn runs only CommandType.Text.");
            inner.Connection = connection?.Inner;
            inner.Transaction = transaction?.Inner;
            inner.CommandTimeout = CommandTimeout;
            inner.CommandText = TSqlRewriter.Rewrite(CommandText);
            inner.Parameters.Clear();
            foreach (DbParameter p in parameters)
            {
                var name = p.ParameterName;
                if (!string.IsNullOrEmpty(name) && "@:$".IndexOf(name[0]) < 0) name = "@" + name;
                inner.Parameters.Add(new SqliteParameter(name, ToSqlite(p.Value)));
            }
            return inner;
        }

        // Guid as its "D" text (what Guid.ToString gives), bool as 0/1, DateTime as sortable text.
        internal static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            // SqlCommand would send these as uniqueidentifier, bit and datetime values. Here they
            // become text or integers, so a comparison in SQL matches only values stored in the
            // same form.
            if (value is Guid) return ((Guid)value).ToString("D");
            if (value is bool) return (bool)value ? 1 : 0;
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
            if (value is DateTimeOffset) return ((DateTimeOffset)value).DateTime.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
            if (value.GetType().IsEnum) return Convert.ToInt64(value);
            return value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
