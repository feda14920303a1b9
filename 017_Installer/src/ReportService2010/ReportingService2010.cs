/*
 * Declares a SOAP client for the report server's web service, along with the XML-serializable
 * types it sends and receives. Each method passes its arguments in declared order to the inherited
 * Invoke under the operation name. The attributes make the request a document/literal, wrapped
 * message in the Ns namespace, with SOAPAction Ns + "/" + operation. Invoke returns an array with
 * the return value first and then the out parameters, which the methods unpack by position. Url
 * and Credentials come from SoapHttpClientProtocol and are used by each call.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ReportService2010
{
    /// <summary>
    /// SOAP client of the report server's ReportService2010.asmx, with the operations the installer
    /// uses.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2010Soap", Namespace = Ns)]
    public class ReportingService2010 : SoapHttpClientProtocol
    {
        /// <summary>
        /// One namespace is shared by the binding, every operation and every XmlType; it must match
        /// the service's namespace for the server and the serializer to recognise the elements.
        /// </summary>
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/reporting/2010/03/01/ReportServer";

        /// <summary>
        /// Being wrapped, the parameters go out as child elements named exactly as the C#
        /// parameters (hence ItemPath, not itemPath). The response's Type element is read back as
        /// the string.
        /// </summary>
        [SoapDocumentMethod(Ns + "/GetItemType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Type")]
        public string GetItemType(string ItemPath) => (string)Invoke("GetItemType", new object[] { ItemPath })[0];

        /// <summary>
        /// The ItemInfo element of the response is deserialized into a CatalogItem.
        /// </summary>
        [SoapDocumentMethod(Ns + "/CreateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateFolder(string Folder, string Parent, Property[] Properties) => (CatalogItem)Invoke("CreateFolder", new object[] { Folder, Parent, Properties })[0];

        [SoapDocumentMethod(Ns + "/CreateDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
            => (CatalogItem)Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties })[0];

        /// <summary>
        /// The XmlElement attribute on Definition makes the byte array go out as base64 text in one
        /// element.
        /// </summary>
        [SoapDocumentMethod(Ns + "/CreateCatalogItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("ItemInfo")]
        public CatalogItem CreateCatalogItem(string ItemType, string Name, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties, out Warning[] Warnings)
        {
            // results[0] is the ItemInfo and results[1] the Warnings out parameter, in the order
            // the response lists them.
            object[] results = Invoke("CreateCatalogItem", new object[] { ItemType, Name, Parent, Overwrite, Definition, Properties });
            Warnings = (Warning[])results[1];
            return (CatalogItem)results[0];
        }

        /// <summary>
        /// XmlArray names the element that wraps the returned DataSource items.
        /// </summary>
        [SoapDocumentMethod(Ns + "/GetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("DataSources")]
        public DataSource[] GetItemDataSources(string ItemPath) => (DataSource[])Invoke("GetItemDataSources", new object[] { ItemPath })[0];

        /// <summary>
        /// The operation returns nothing, so Invoke's result is discarded.
        /// </summary>
        [SoapDocumentMethod(Ns + "/SetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemDataSources(string ItemPath, DataSource[] DataSources) => Invoke("SetItemDataSources", new object[] { ItemPath, DataSources });

        /// <summary>
        /// The empty array means the request carries no parameters.
        /// </summary>
        [SoapDocumentMethod(Ns + "/GetSystemPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Policies")]
        public Policy[] GetSystemPolicies() => (Policy[])Invoke("GetSystemPolicies", new object[0])[0];

        [SoapDocumentMethod(Ns + "/SetSystemPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetSystemPolicies(Policy[] Policies) => Invoke("SetSystemPolicies", new object[] { Policies });

        [SoapDocumentMethod(Ns + "/GetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Policies")]
        public Policy[] GetPolicies(string ItemPath, out bool InheritParent)
        {
            object[] results = Invoke("GetPolicies", new object[] { ItemPath });
            // InheritParent is the second value of the response, after the Policies array.
            InheritParent = (bool)results[1];
            return (Policy[])results[0];
        }

        [SoapDocumentMethod(Ns + "/SetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetPolicies(string ItemPath, Policy[] Policies) => Invoke("SetPolicies", new object[] { ItemPath, Policies });
    }

    /// <summary>
    /// A name and value pair for item properties, sent as Name and Value elements.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Property
    {
        public string Name;
        public string Value;
    }

    /// <summary>
    /// Only these four fields are read. XmlSerializer skips response elements that have no matching
    /// field, so other item data is dropped.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    public class CatalogItem
    {
        public string ID;
        public string Name;
        public string Path;
        public string TypeName;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Warning
    {
        public string Code;
        public string Severity;
        public string ObjectName;
        public string ObjectType;
        public string Message;
    }

    /// <summary>
    /// The base type has no fields of its own. XmlInclude lets the serializer write and read the
    /// three derived types where this type is declared.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    [XmlInclude(typeof(DataSourceDefinition)), XmlInclude(typeof(DataSourceReference)), XmlInclude(typeof(InvalidDataSourceReference))]
    public class DataSourceDefinitionOrReference
    {
    }

    /// <summary>
    /// Members are serialized by name, so each must be spelled as the service's enumeration value.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    public enum CredentialRetrievalEnum
    {
        Prompt,
        Store,
        Integrated,
        None
    }

    /// <summary>
    /// XmlSerializer writes these fields as elements in declaration order.
    /// </summary>
    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension;
        public string ConnectString;
        public bool UseOriginalConnectString;
        public bool OriginalConnectStringExpressionBased;
        public CredentialRetrievalEnum CredentialRetrieval;
        public bool WindowsCredentials;
        public string Prompt;
        public string UserName;
        public string Password;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class InvalidDataSourceReference : DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class DataSource
    {
        public string Name;
        /// <summary>
        /// The element name chooses the concrete type both ways: a DataSourceReference in Item is
        /// written as
        /// &lt;DataSourceReference&gt;&lt;Reference&gt;…&lt;/Reference&gt;&lt;/DataSourceReference&gt;,
        /// and such an element is read back as that class.
        /// </summary>
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        [XmlElement("InvalidDataSourceReference", typeof(InvalidDataSourceReference))]
        public DataSourceDefinitionOrReference Item;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Policy
    {
        public string GroupUserName;
        /// <summary>
        /// An array field is serialized as a Roles element with one Role child per entry.
        /// </summary>
        public Role[] Roles;
    }

    [XmlType(Namespace = ReportingService2010.Ns)]
    public class Role
    {
        public string Name;
        public string Description;
    }
}
