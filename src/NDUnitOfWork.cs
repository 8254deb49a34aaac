using System;
using System.Data.Common;

namespace QUADARIO.Security
{
    /// <summary>
    /// Writes in one transaction on one connection: Complete() commits, disposing without it
    /// rolls back. The connection and transaction start at the first write, so a unit that
    /// never writes (CauHinhToanUngDung nests such units) holds no lock.
    /// </summary>
    public class NDUnitOfWork : IDisposable
    {
        private DbConnection connection;
        private DbTransaction transaction;

        /// <summary>
        /// Inserts the entity now (inside the transaction) and sets its new Id.
        /// </summary>
        public void Insert<T>(T entity)
        {
            NDMapper.Insert(entity, Connection, transaction);
        }

        public void Update<T>(T entity)
        {
            NDMapper.Update(entity, Connection, transaction);
        }

        public void Delete<T>(T entity)
        {
            NDMapper.Delete(entity, Connection, transaction);
        }

        /// <summary>
        /// Commits what was written so far.
        /// </summary>
        public void Complete()
        {
            if (transaction != null)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
            }
        }

        private DbConnection Connection
        {
            get
            {
                if (connection == null)
                    connection = NDContext.OpenConnection();
                if (transaction == null)
                    transaction = connection.BeginTransaction();
                return connection;
            }
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Rollback();
                transaction.Dispose();
                transaction = null;
            }
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
    }
}
