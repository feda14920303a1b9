using System;
using System.Data.Entity;

namespace Lantavex.Entity
{
    /// <summary>
    /// A database transaction of a context; what is not committed is rolled back on dispose.
    /// </summary>
    public class TransactionForNotifications : IDisposable
    {
        private readonly DbContextTransaction _transaction;

        public TransactionForNotifications(DbContextTransaction transaction)
        {
            _transaction = transaction;
        }

        public void Commit()
        {
            _transaction.Commit();
        }

        public void Dispose()
        {
            _transaction.Dispose();
        }
    }
}
