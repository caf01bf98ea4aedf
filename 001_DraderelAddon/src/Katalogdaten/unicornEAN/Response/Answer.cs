namespace Draderel.Addon.Katalogdaten.unicornEAN.Response
{
    /// <summary>
    /// Full reply: the key and state used by Request.Send, plus product data under "answer".
    /// </summary>
    public class Answer : AnswerState
    {
        /// <summary>
        /// Produktinformationen.
        /// </summary>
        public Answers answer { get; set; }
    }

    /// <summary>
    /// Request.Send URL-decodes every field here except Id.
    /// </summary>
    public class Answers
    {
        public string Id { get; set; }

        public string EAN { get; set; }

        public string MPN { get; set; }

        /// <summary>
        /// Hersteller Name
        /// </summary>
        public string Hersteller { get; set; }

        /// <summary>
        /// Produktbezeichnung
        /// </summary>
        public string Produktbezeichnung { get; set; }

        /// <summary>
        /// Kurzbeschreibung des Artikels
        /// </summary>
        public string Kurzbeschreibung { get; set; }

        /// <summary>
        /// Langbeschreibung des Artikels
        /// </summary>
        public string Langbeschreibung { get; set; }

        /// <summary>
        /// Attribute des Artikels
        /// </summary>
        public string Attribute { get; set; }

        /// <summary>
        /// Artikel Kategorie
        /// </summary>
        public string Kategorie { get; set; }

        /// <summary>
        /// Portal ID des Artikels
        /// </summary>
        public string PortalID { get; set; }

        /// <summary>
        /// Portal Name des Artikels
        /// </summary>
        public string PortalName { get; set; }
    }

    public class AnswerState
    {
        /// <summary>
        /// Compared by Request.Send with MD5(api_key2 + api key). A state of 100 marks success and
        /// 102 refused authentication.
        /// </summary>
        public string key { get; set; }

        public int state { get; set; }

        public string[] error { get; set; }

        public bool stop { get; set; }
    }
}
