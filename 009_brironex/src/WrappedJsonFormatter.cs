/*
 * Serves both as the endpoint behaviour and as the per-operation formatter. The public
 * parameterless instance is the behaviour, and ApplyDispatchBehavior installs a new instance
 * holding the OperationDescription for each Wrapped operation. DeserializeRequest maps the members
 * of the JSON object onto parameters by name. SerializeReply builds an object from the result and
 * the out values, which JsonObject writes through the XML mapping of JSON.
 */
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Xml;

namespace brironex
{
    /// <summary>
    /// The wrapped JSON of the webHttp endpoint's operations, which Mono's webHttp formatter does
    /// only in part (it reads the first parameter of a request and writes no out parameters): the
    /// request's object holds the parameters by name, the reply's the result ("{operation}Result")
    /// and the out parameters. Added after the webHttp behaviour.
    /// </summary>
    class WrappedJsonFormatter : IDispatchMessageFormatter, IEndpointBehavior
    {
        readonly OperationDescription operation;

        /// <summary>
        /// Here operation stays null; this instance only applies the behaviour.
        /// </summary>
        public WrappedJsonFormatter() { }

        WrappedJsonFormatter(OperationDescription operation)
        {
            this.operation = operation;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            foreach (var od in endpoint.Contract.Operations.Where(o => o.Behaviors.Find<WebInvokeAttribute>()?.BodyStyle == WebMessageBodyStyle.Wrapped))
                endpointDispatcher.DispatchRuntime.Operations[od.Name].Formatter = new WrappedJsonFormatter(od);
        }

        public void DeserializeRequest(Message message, object[] parameters)
        {
            // Messages[0] describes the request, with its parts in parameter order.
            var parts = operation.Messages[0].Body.Parts;
            for (int i = 0; i < parts.Count; i++)
                parameters[i] = parts[i].Type.IsValueType ? Activator.CreateInstance(parts[i].Type) : null;
            var body = message.GetReaderAtBodyContents();
            body.ReadStartElement("root");
            // Members are read in the order they come; an unknown name is skipped, and a repeated
            // name overwrites the earlier value.
            while (body.IsStartElement())
            {
                var part = parts.FirstOrDefault(p => p.Name == body.LocalName);
                if (part == null)
                    body.Skip();
                else
                    parameters[parts.IndexOf(part)] = new DataContractJsonSerializer(part.Type, part.Name).ReadObject(body, false);
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            var reply = operation.Messages[1].Body;
            // parameters holds the out values in the order of reply.Parts.
            var values = reply.Parts.Select((p, i) => (p, parameters[i]));
            if (reply.ReturnValue != null && reply.ReturnValue.Type != typeof(void))
                values = values.Prepend((reply.ReturnValue, result));
            // MessageVersion.None gives a bare body with no SOAP envelope.
            var message = Message.CreateMessage(MessageVersion.None, null, new JsonObject(values.ToArray()));
            // This property makes the web encoder write the body as JSON.
            message.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            var http = new HttpResponseMessageProperty();
            http.Headers["Content-Type"] = "application/json; charset=utf-8";
            message.Properties.Add(HttpResponseMessageProperty.Name, http);
            return message;
        }

        class JsonObject : BodyWriter
        {
            readonly (MessagePartDescription part, object value)[] values;

            /// <summary>
            /// base(true) marks the body buffered, so it can be written more than once.
            /// </summary>
            public JsonObject((MessagePartDescription, object)[] values) : base(true)
            {
                this.values = values;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement("root");
                // type="object" makes the JSON writer emit an object, with each value as a member
                // named after its part.
                writer.WriteAttributeString("type", "object");
                foreach (var (part, value) in values)
                    new DataContractJsonSerializer(part.Type, part.Name).WriteObject(writer, value);
                writer.WriteEndElement();
            }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
