using System.ServiceModel;
using System.ServiceModel.Web;

namespace brironex
{
    /// <summary>
    /// The JSON endpoint (webHttp) of the mobile app and third parties: the person's operations
    /// plus the answer to CORS preflight requests.
    /// </summary>
    [ServiceContract]
    public interface ICSBeHereJSONAccess : ICSBeHereBaseAccess
    {
        [OperationContract]
        [WebInvoke(Method = "OPTIONS", UriTemplate = "*")]
        bool HandleHttpOptionsRequest();
    }
}
