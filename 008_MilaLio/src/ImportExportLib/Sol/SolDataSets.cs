using System;
using System.IO;
using System.Xml.Serialization;

namespace CSBeHereSOL.SolServiceReference
{
	/// <summary>
	/// One OSOBA row of the DSExportOsoby data set.
	/// </summary>
	public class SOLPersonDTO
	{
		public string JMENO { get; set; }
		public string PRIJMENI { get; set; }
		public string TRIDA { get; set; }
		public string KARTA { get; set; }
		public string KATEG_DOCH { get; set; }
		public string BLOKACE { get; set; }
		public string OSOBA_ID { get; set; }
		public string OSOBA_TYP { get; set; }
	}

	/// <summary>
	/// One PRICHOD_ODCHOD row: the person's OSOBA_ID, the time, entry (true) or exit, and the reader.
	/// </summary>
	[XmlType(Namespace = DSImportPrichodyOdchody.Namespace)]
	public class SOLAuthenticationDTO
	{
		public string ID { get; set; }

		[XmlElement("DATUM_CAS")]
		public DateTime dateTime { get; set; }

		[XmlElement("PRICHOD")]
		public bool entry { get; set; }

		public string SNIMAC { get; set; }
	}

	[XmlRoot(Namespace = Namespace)]
	[XmlType(Namespace = Namespace)]
	public class DSImportPrichodyOdchody
	{
		public const string Namespace = "http://tempuri.org/DSImportPrichodyOdchody.xsd";

		[XmlElement("PRICHOD_ODCHOD")]
		public SOLAuthenticationDTO[] Authentications { get; set; }
	}

	/// <summary>
	/// The answer of ImportPrichodyOdchody: counts of saved and refused passages, KOD "0" when all
	/// were saved, and a text.
	/// </summary>
	[XmlRoot(Namespace = Namespace)]
	[XmlType(Namespace = Namespace)]
	public class DSImportPrichodyOdchodyResult
	{
		public const string Namespace = "http://tempuri.org/DSImportPrichodyOdchodyResult.xsd";

		public ResultRow Result { get; set; }

		public static DSImportPrichodyOdchodyResult FromXml(string xml)
		{
			using (var reader = new StringReader(xml))
			{
				return (DSImportPrichodyOdchodyResult)new XmlSerializer(typeof(DSImportPrichodyOdchodyResult)).Deserialize(reader);
			}
		}

		[XmlType(Namespace = Namespace)]
		public class ResultRow
		{
			public int ULOZENO { get; set; }
			public int NEULOZENO { get; set; }
			public string KOD { get; set; }
			public string TEXT { get; set; }
		}
	}
}
