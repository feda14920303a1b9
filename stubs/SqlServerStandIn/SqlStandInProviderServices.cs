// Stands in for SQL Server: the EF6 provider services registered under the invariant name
// System.Data.SqlClient. They load SQL Server's store types, turn command trees into
// PostgreSQL commands (SqlGenerator) and hand EF6 the stand-in factory for that invariant
// name (DbProviderFactories always gives the framework's own SqlClientFactory for it, on the
// .NET Framework and on Mono alike).
//
// Registration in a program's or test's App.config / Web.config:
//   <configSections>
//     <section name="entityFramework" type="System.Data.Entity.Internal.ConfigFile.EntityFrameworkSection, EntityFramework, Version=6.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" requirePermission="false" />
//   </configSections>
//   <entityFramework>
//     <providers>
//       <provider invariantName="System.Data.SqlClient" type="SqlServerStandIn.SqlStandInProviderServices, SqlServerStandIn" />
//     </providers>
//   </entityFramework>
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;

namespace SqlServerStandIn
{
    public sealed class SqlStandInProviderServices : DbProviderServices
    {
        public static readonly SqlStandInProviderServices Instance = new SqlStandInProviderServices();

        private sealed class InvariantName : IProviderInvariantName
        {
            public string Name => "System.Data.SqlClient";
        }

        private SqlStandInProviderServices()
        {
            AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SqlStandInFactory.Instance, "System.Data.SqlClient"));
            AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(new InvariantName(), SqlStandInFactory.Instance));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            => CreateCommandDefinition(SqlGenerator.CreateCommand(commandTree));

        protected override string GetDbProviderManifestToken(DbConnection connection) => "2012";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new SqlStandInManifest();
    }
}
