/*
 * Supplies fixed German texts that stand in for missing article data, such as descriptions, names,
 * manufacturer and price. Several of them contain HTML line breaks, so they are meant to be
 * inserted into HTML content. Each property returns the same literal on every call.
 */
namespace Draderel.Common.Interface
{
	public static class Constants
	{
		public static string BeschreibungFolgt { get { return "Beschreibung folgt."; } }
		public static string KurzBeschreibungFolgt { get { return "Kurzbeschreibung folgt."; } }

		/// <summary>
		/// This and the next text use &lt;br&gt; tags for line breaks, so they only render
		/// correctly where HTML is interpreted.
		/// </summary>
		public static string BeschreibungFolgtMiddle { get { return "Weitere Informationen zum Artikel erhalten Sie von uns persönlich.<br>Unsere Kontaktinformationen finden Sie im Impressum.<br><br>Vielen Dank für Ihr Verständnis."; } }
		public static string BeschreibungFolgtLong { get { return "Sehr geehrter Interessent,<br><br>dieser Artikel wurde automatisch mit unicorn 2 angelegt.<br><br>Leider war zum Zeitpunkt des Erstellens noch keine Beschreibung hinterlegt, wir holen dies aber schnellstmöglich nach.<br>Bis dahin können Sie uns auch gerne persönlich kontaktieren.<br>Unsere Kontaktinformationen finden Sie im Impressum.<br><br>Vielen Dank für Ihr Verständnis."; } }
		public static string ManufacturerUnknown { get { return "unbekannter Hersteller"; } }
		public static string Folgt { get { return "folgt"; } }
		public static string DummyImage { get { return "Dummy Image"; } }
		public static string NameFolgt { get { return "Name folgt..."; } }
		public static string NotNamed { get { return "Unbenannt"; } }
		public static string Price { get { return "Preis"; } }
		public static string AufAnfrage { get { return "auf Anfrage."; } }
		public static string NoMapping { get { return "Kein Mapping"; } }
		/// <summary>
		/// Contains a {0} placeholder, which the age is formatted into, for example "Freigegeben ab
		/// 16 Jahren".
		/// </summary>
		public static string FreigegebenAbFormat { get { return "Freigegeben ab {0} Jahren"; } }
		/// <summary>
		/// Ends with a colon and a &lt;br /&gt;, so a list of the variations can be appended
		/// directly after it.
		/// </summary>
		public static string ArtikelHatVarianten { get { return "Dieser Artikel existiert in verschiedenen Variationen. <br />Bitte teilen Sie uns nach dem Kauf umgehend mit, welche Variation Sie wünschen:"; } }
		public static string Aufpreis { get { return "Aufpreis"; } }
	}
}
