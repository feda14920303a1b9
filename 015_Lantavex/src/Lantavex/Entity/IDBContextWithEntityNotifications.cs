namespace Lantavex.Entity
{
    public interface IDBContextWithEntityNotifications
    {
        TransactionForNotifications BeginTransaction();
    }
}
