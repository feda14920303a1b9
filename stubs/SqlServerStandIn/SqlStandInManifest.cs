// Stands in for SQL Server: the EF6 provider manifest with SQL Server's store types
// (ProviderManifest.xml), so that an SSDL written for SQL Server loads unchanged.
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace SqlServerStandIn
{
    /// <summary>
    /// Loads SQL Server's store types from the embedded ProviderManifest.xml and maps between them
    /// and EDM types by primitive kind and facets, using the store-type name for strings, binaries
    /// and money.
    /// </summary>
    internal sealed class SqlStandInManifest : DbXmlEnabledProviderManifest
    {
        public SqlStandInManifest()
            : base(ManifestReader())
        {
        }

        private static XmlReader ManifestReader()
            => XmlReader.Create(typeof(SqlStandInManifest).Assembly.GetManifestResourceStream("SqlServerStandIn.ProviderManifest.xml"));

        /// <summary>
        /// Throws for the store schema definitions and mappings, which SqlProviderManifest serves
        /// as XML.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType)
        {
            if (informationType == StoreSchemaDefinition || informationType == StoreSchemaMapping
                || informationType == StoreSchemaDefinitionVersion3 || informationType == StoreSchemaMappingVersion3
                || informationType == ConceptualSchemaDefinition || informationType == ConceptualSchemaDefinitionVersion3)
                throw new ProviderIncompatibleException("The SQL Server stand-in has no store schema information.");
            throw new ArgumentException(informationType);
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '~';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
            => argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_").Replace("[", "~[");

        public override bool SupportsInExpression() => true;

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            string name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (edm.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.String:
                {
                    bool unicode = name.StartsWith("n") || name == "xml";
                    bool fixedLength = name == "char" || name == "nchar";
                    int? max = MaxLength(storeType);
                    return max.HasValue
                        ? TypeUsage.CreateStringTypeUsage(edm, unicode, fixedLength, max.Value)
                        : TypeUsage.CreateStringTypeUsage(edm, unicode, fixedLength);
                }
                case PrimitiveTypeKind.Binary:
                {
                    bool fixedLength = name == "binary" || name == "timestamp" || name == "rowversion";
                    int? max = name == "timestamp" || name == "rowversion" ? 8 : MaxLength(storeType);
                    return max.HasValue
                        ? TypeUsage.CreateBinaryTypeUsage(edm, fixedLength, max.Value)
                        : TypeUsage.CreateBinaryTypeUsage(edm, fixedLength);
                }
                case PrimitiveTypeKind.Decimal:
                {
                    if (name == "money")
                        return TypeUsage.CreateDecimalTypeUsage(edm, 19, 4);
                    if (name == "smallmoney")
                        return TypeUsage.CreateDecimalTypeUsage(edm, 10, 4);
                    byte? precision = Facet<byte>(storeType, "Precision");
                    byte? scale = Facet<byte>(storeType, "Scale");
                    return precision.HasValue && scale.HasValue
                        ? TypeUsage.CreateDecimalTypeUsage(edm, precision.Value, scale.Value)
                        : TypeUsage.CreateDecimalTypeUsage(edm);
                }
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDateTimeTypeUsage(edm, Facet<byte>(storeType, "Precision"));
                case PrimitiveTypeKind.Time:
                    return TypeUsage.CreateTimeTypeUsage(edm, Facet<byte>(storeType, "Precision"));
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(edm, Facet<byte>(storeType, "Precision"));
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                {
                    bool unicode = Facet<bool>(edmType, "Unicode") ?? true;
                    bool fixedLength = Facet<bool>(edmType, "FixedLength") ?? false;
                    int? max = MaxLength(edmType);
                    string name = (unicode ? "n" : "") + (fixedLength ? "char" : "varchar");
                    if (!max.HasValue && !fixedLength)
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType[name + "(max)"], unicode, false);
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType[name], unicode, fixedLength, max ?? (unicode ? 4000 : 8000));
                }
                case PrimitiveTypeKind.Binary:
                {
                    bool fixedLength = Facet<bool>(edmType, "FixedLength") ?? false;
                    int? max = MaxLength(edmType);
                    if (!max.HasValue && !fixedLength)
                        return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType["varbinary(max)"], false);
                    return TypeUsage.CreateBinaryTypeUsage(StoreTypeNameToStorePrimitiveType[fixedLength ? "binary" : "varbinary"], fixedLength, max ?? 8000);
                }
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"],
                        Facet<byte>(edmType, "Precision") ?? 18, Facet<byte>(edmType, "Scale") ?? 0);
                case PrimitiveTypeKind.DateTime:
                    return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["datetime"]);
                case PrimitiveTypeKind.Time:
                    return TypeUsage.CreateTimeTypeUsage(StoreTypeNameToStorePrimitiveType["time"], Facet<byte>(edmType, "Precision"));
                case PrimitiveTypeKind.DateTimeOffset:
                    return TypeUsage.CreateDateTimeOffsetTypeUsage(StoreTypeNameToStorePrimitiveType["datetimeoffset"], Facet<byte>(edmType, "Precision"));
                case PrimitiveTypeKind.Boolean: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["bit"]);
                case PrimitiveTypeKind.Byte: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["tinyint"]);
                case PrimitiveTypeKind.Int16: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["smallint"]);
                case PrimitiveTypeKind.Int32: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["int"]);
                case PrimitiveTypeKind.Int64: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["bigint"]);
                case PrimitiveTypeKind.Double: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["float"]);
                case PrimitiveTypeKind.Single: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["real"]);
                case PrimitiveTypeKind.Guid: return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType["uniqueidentifier"]);
                // Spatial kinds such as Geography and Geometry throw here, whereas
                // SqlProviderManifest maps them to SQL Server's geography and geometry types.
                default:
                    throw new NotSupportedException("The SQL Server stand-in has no store type for " + kind);
            }
        }

        private static int? MaxLength(TypeUsage type)
            => type.EdmType.Name.EndsWith("(max)") || type.EdmType.Name == "text" || type.EdmType.Name == "ntext"
               || type.EdmType.Name == "image" || type.EdmType.Name == "xml" ? null : type.Facets.TryGetValue("MaxLength", false, out Facet f) && !f.IsUnbounded && f.Value is int n ? n : (int?)null;

        private static T? Facet<T>(TypeUsage type, string name) where T : struct
            => type.Facets.TryGetValue(name, false, out Facet f) && f.Value is T v ? v : (T?)null;
    }
}
