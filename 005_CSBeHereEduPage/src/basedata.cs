/*
 * XML shape of the EduPage base data reply, read by XmlSerializer in ReadBaseData. The root
 * element is basedata, with wrapper elements for classes, teachers and students. Every field is an
 * XML attribute, and only the attributes listed here are bound.
 */
using System.Net.Http;
using System.Data.Entity;
using System.Xml.Serialization;
using static ImportExportLib.Import;
using System.Data.Common;
using ImportExportLib;
using System.Xml;
using CSBeHereEFModel;

namespace CSBeHereEduPage
{
    [XmlRoot]
    public class basedata
    {
        /// <summary>
        /// The @ lets the C# keyword class be used as the type name.
        /// </summary>
        public class @class
        {
            [XmlAttribute]
            public string id { get; set; }
            [XmlAttribute]
            public string name { get; set; }
        }
        public class teacher
        {
            [XmlAttribute]
            public string id { get; set; }
            [XmlAttribute]
            public string firstname { get; set; }
            [XmlAttribute]
            public string lastname { get; set; }
            [XmlAttribute]
            public string ekarty_t1 { get; set; }
            [XmlAttribute]
            public string ekarty_t6 { get; set; }
        }
        public class student
        {
            [XmlAttribute]
            public string id { get; set; }
            [XmlAttribute]
            public string firstname { get; set; }
            [XmlAttribute]
            public string lastname { get; set; }
            [XmlAttribute]
            public string classid { get; set; }
            [XmlAttribute]
            public string ekarty_t1 { get; set; }
            [XmlAttribute]
            public string ekarty_t6 { get; set; }
        }
        /// <summary>
        /// Arrays with no XmlElement attribute are read as wrapper elements that hold one child per
        /// item.
        /// </summary>
        public @class[] classes { get; set; }
        public teacher[] teachers { get; set; }
        public student[] students { get; set; }
    }
}
