using System;
using System.Data.Common;

namespace csbehereupd
{
    /// <summary>
    /// An exclusive lock on the database (an application lock of its own session) from construction
    /// to Dispose; a second DBLock on the same database waits until the first is disposed.
    /// </summary>
    public sealed class DBLock : IDisposable
    {
        const string Resource = "csbehereupd";

        readonly DbConnection _connection;

        public DBLock(string connectionString)
        {
            _connection = DBUpdater.Open(connectionString);
            DBUpdater.Execute(_connection, "exec sp_getapplock @Resource = @p0, @LockMode = 'Exclusive', @LockOwner = 'Session', @LockTimeout = -1", Resource);
        }

        public void Dispose()
        {
            DBUpdater.Execute(_connection, "exec sp_releaseapplock @Resource = @p0, @LockOwner = 'Session'", Resource);
            _connection.Dispose();
        }
    }
}
