/*
 * One pass record sent to EduPage. Each property is written as an attribute of a beep element, and
 * properties left null are omitted.
 */
using System.Xml.Serialization;
using static ImportExportLib.Import;
using ImportExportLib;
using CSBeHereEFModel;


namespace CSBeHereEduPage
{
    [XmlRoot]
    public class beep
    {
        [XmlAttribute]
        public string time { get; set; }
        [XmlAttribute]
        public string device { get; set; }
        [XmlAttribute]
        public string ecard { get; set; }
        [XmlAttribute]
        public string studentid { get; set; }
        [XmlAttribute]
        public string teacherid { get; set; }
        [XmlAttribute]
        public string type { get; set; }

    }
}
