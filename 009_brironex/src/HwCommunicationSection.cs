/*
 * Maps the section's XML to typed objects: EndPoints yields the endPoint elements, keyed by port,
 * and each element gives a port number and an address string.
 */
using System.Configuration;

namespace brironex
{
    /// <summary>
    /// Section hwCommunication of App.config: one UDP endPoint per port the door controllers send
    /// to.
    /// </summary>
    public class HwCommunicationSection : ConfigurationSection
    {
        [ConfigurationProperty("endPoints")]
        [ConfigurationCollection(typeof(EndPointElement), AddItemName = "endPoint")]
        public EndPointCollection EndPoints => (EndPointCollection)this["endPoints"];

        public class EndPointCollection : ConfigurationElementCollection
        {
            protected override ConfigurationElement CreateNewElement() => new EndPointElement();

            /// <summary>
            /// Because the key is the port, two endPoint elements with the same port are a
            /// duplicate entry, which the configuration system refuses.
            /// </summary>
            protected override object GetElementKey(ConfigurationElement element) => ((EndPointElement)element).Port;
        }

        public class EndPointElement : ConfigurationElement
        {
            /// <summary>
            /// An endPoint without a port is a configuration error, and the value must fit 0 to
            /// 65535.
            /// </summary>
            [ConfigurationProperty("port", IsRequired = true)]
            public ushort Port => (ushort)this["port"];

            [ConfigurationProperty("address", DefaultValue = "0.0.0.0")]
            public string Address => (string)this["address"];
        }
    }
}
