/*
 * Describes a chosen database: its instance name, database name and a connection-string builder.
 */
using System.Data.SqlClient;


namespace Installer.ViewModel
{
    interface IDbInfo
    {
        string GetInstanceName();
        string GetDbName();

        SqlConnectionStringBuilder ConnectionStringBuilder { get; }
    }
}
