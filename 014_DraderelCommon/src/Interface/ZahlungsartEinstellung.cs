/*
 * Holds payment details and derives per-payment-method settings from a Zahlungsart value.
 * ZahlungDaten is a plain serializable container for bank and card fields, and nothing in it
 * validates them. ZahlungsartEinstellung computes a display name, a marketplace description and
 * defaults for an option text and a payment term from Zahlungsart. A stored Option1 or
 * Zahlungsziel overrides the corresponding default.
 */
using System;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
    [Serializable]
    public class ZahlungDaten
    {
        public string Bank { get; set; }
        public string KontoNummer { get; set; }
        public string Blz { get; set; }
        public string IBAN { get; set; }
        public string BIC { get; set; }
        public string Inhaber { get; set; }
        public string KartenTyp { get; set; }
        public string Kartennummer { get; set; }
        public string Gueltigkeit { get; set; }
        public string CVV { get; set; }

        public ZahlungDaten()
        {
        }
    }
    public class ZahlungsartEinstellung
    {
        public Zahlungsart Zahlungsart { get; set; }
        public bool Aktiv { get; set; }

        /// <summary>
        /// Only some members get a hand-written display name. Every other member falls back to its
        /// enum name via ToString, so renaming an enum member changes the text shown.
        /// </summary>
        public string Name
        {
            get
            {
                switch (Zahlungsart)
                {
                    case Zahlungsart.SofortÜberweisung: return "sofortüberweisung.de";
                    case Zahlungsart.SkrillMoneybookers: return "Skrill Moneybookers";
                    case Zahlungsart.BillSafe: return "BillSAFE";
                    case Zahlungsart.SieheAngebotsbeschreibung: return "Siehe Angebotsbeschreibung";
                    case Zahlungsart.MeinPaket: return "Allyouneed";
                    case Zahlungsart.PayPalExpress: return "PayPal Express";
                    case Zahlungsart.BarzahlenDe: return "Barzahlen.de";
                    case Zahlungsart.Hitmeister: return "Real";
                    case Zahlungsart.DaWandaPortemonnaiePayPal: return "DaWanda Portemonnaie PayPal";
                    case Zahlungsart.DaWandaPortemonnaieSofortÜberweisung: return "DaWanda Portemonnaie sofortüberweisung.de";
                    case Zahlungsart.DaWandaPortemonnaieKreditkarte: return "DaWanda Portemonnaie Kreditkarte";
                    case Zahlungsart.DaWandaPortemonnaieIDeal: return "DaWanda Portemonnaie iDeal";
                    case Zahlungsart.DaWandaPortemonnaiePrzelewy24: return "DaWanda Portemonnaie Przelewy24";
                    case Zahlungsart.AmazonPay: return "Amazon Pay";
                    case Zahlungsart.RicardoKreditkarteApplePayViaStripe: return "Ricardo Kreditkarte / Apple Pay";
                    default: return Zahlungsart.ToString();
                }
            }
        }

        /// <summary>
        /// Adds wording for Vorkasse, PayPal and the Ricardo card option, and reuses Name for
        /// everything else.
        /// </summary>
        public string MarktplatzDescription
        {
            get
            {
                switch(Zahlungsart)
                {
                    case Zahlungsart.Vorkasse: return "Überweisung, Vorauszahlung";
                    case Zahlungsart.PayPal: return "PayPal, Vorauszahlung";
                    // The embedded "</li><li>" turns this text into two list items when it is
                    // placed inside an HTML <li>.
                    case Zahlungsart.RicardoKreditkarteApplePayViaStripe: return "Kreditkarte (via Stripe), Vorauszahlung</li><li>Apple Pay (via Stripe), Vorauszahlung";
                    default: return Name;
                }
            }
        }

        /// <summary>
        /// The getter depends only on Zahlungsart and is true for the three PayPal kinds.
        /// </summary>
        public bool Option1Enabled
        {
            get
            {
                switch(Zahlungsart)
                {
                    case Zahlungsart.PayPal:
                    case Zahlungsart.PayPalExpress:
                    case Zahlungsart.DaWandaPortemonnaiePayPal:
                        return true;
                }
                return false;
            }
            set
            {
                option1enabled = value;
            }
        }

        public string Option1
        {
            get
            {
                // A stored value wins. Without one, the three PayPal kinds get a placeholder
                // address text and all others an empty string.
                if (option1.HasContent()) return option1;

                switch (Zahlungsart)
                {
                    case Zahlungsart.PayPal:
                    case Zahlungsart.PayPalExpress:
                    case Zahlungsart.DaWandaPortemonnaiePayPal:
                        return "Ihre_PayPal@E-Mail-hier-eintragen.de";
                }
                return String.Empty;
            }
            set
            {
                option1 = value;
            }
        }
        private bool option1enabled { get; set; }
        private string option1 { get; set; }

        public int Zahlungsziel
        {
            get
            {
                // A stored value overrides the default, 0 included: setting 0 on a Rechnung entry
                // returns 0, not 14. Otherwise Vorkasse and SofortÜberweisung default to 7,
                // Rechnung and Nachnahme to 14, and all others to 0.
                if (zahlungsziel != null)
                    return zahlungsziel ?? 0;

                switch (Zahlungsart)
                {
                    case Zahlungsart.Vorkasse:
                    case Zahlungsart.SofortÜberweisung:
                        return 7;
                    case Zahlungsart.Rechnung:
                    case Zahlungsart.Nachnahme:
                        return 14;
                }
                return 0;
            }
            set
            {
                zahlungsziel = value;
            }
        }
        /// <summary>
        /// Stays null until the setter runs, which is how the getter tells "never set" from an
        /// explicit 0.
        /// </summary>
        private int? zahlungsziel { get; set; }

    }
}
