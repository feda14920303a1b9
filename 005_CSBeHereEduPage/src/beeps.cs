/*
 * Root element of the posted pass XML.
 */
using System.Xml.Serialization;

namespace CSBeHereEduPage
{
	[XmlRoot]
    public class beeps
    {
        /// <summary>
        /// Items appear as repeated beep children with no wrapper element.
        /// </summary>
        [XmlElement("beep")]
        public beep[] items { get; set; }
    }
}
