/*
 * Defines the SOAP contract for the two SOL operations and a client that forwards each call
 * unchanged through the WCF channel that ClientBase builds from the given binding and address.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CSBeHereSOL.SolServiceReference
{
	/// <summary>
	/// The Škola OnLine web service (SOAP 1.1): both operations answer with a DataSet's XML as text.
	/// </summary>
	[ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "SolServiceReference.SOLServiceSoap")]
	public interface SOLServiceSoap
	{
		/// <summary>
		/// ReplyAction "*" lets WCF accept the reply whatever action header it carries.
		/// </summary>
		[OperationContract(Action = "http://tempuri.org/ExportSeznamOsob", ReplyAction = "*")]
		string ExportSeznamOsob(string user, string pwd);

		[OperationContract(Action = "http://tempuri.org/ImportPrichodyOdchody", ReplyAction = "*")]
		string ImportPrichodyOdchody(string xml, string user, string pwd);
	}

	public class SOLServiceSoapClient : ClientBase<SOLServiceSoap>, SOLServiceSoap
	{
		/// <summary>
		/// The caller supplies both binding and address, so no endpoint is read from the
		/// configuration file.
		/// </summary>
		public SOLServiceSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
		{
		}

		public string ExportSeznamOsob(string user, string pwd) => Channel.ExportSeznamOsob(user, pwd);

		public string ImportPrichodyOdchody(string xml, string user, string pwd) => Channel.ImportPrichodyOdchody(xml, user, pwd);
	}
}
