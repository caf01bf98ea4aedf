using System.Collections.Generic;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Logistican
{
    /// <summary>
    /// Everything one label request needs: filled from the wawi shipment by the connector,
    /// completed by the wizard (articles, parcel, weight) and by the carrier's answer.
    /// </summary>
    public class LabelInfo
    {
        public List<LabelArticle> Articles { get; set; }
        public Parcel[] Parcels { get; set; }
        public Anschrift Lieferanschrift { get; set; }
        public ILogistiker Logistiker { get; set; }

        public string Versandart { get; set; }
        public bool Verwiegepflicht { get; set; }
        public bool Express { get; set; }

        /// <summary>
        /// Extra weight of the shipping method in kg.
        /// </summary>
        public double Zusatzgewicht { get; set; }

        /// <summary>
        /// Total weight in grams.
        /// </summary>
        public int Weight { get; set; }
        public decimal Warenwert { get; set; }
        public Waehrung Währung { get; set; }

        public bool IsNachnahme { get; set; }
        public double NachnahmeWert { get; set; }
        public Waehrung NachnahmeWaehrung { get; set; }

        public string ReferenzNummer { get; set; }
        public string HinweisLieferschein { get; set; }
        public string HinweisPaket { get; set; }

        /// <summary>
        /// Wizard pages to show, and whether the weight field starts empty.
        /// </summary>
        public bool ShowArticle { get; set; }
        public bool ShowParcel { get; set; }
        public bool ShowWeight { get; set; }
        public bool ClearWeight { get; set; }

        public bool WizardCompleted { get; set; }
        public bool Aborted { get; set; }

        /// <summary>
        /// Set from the carrier's answer: shipment id, tracking number and label address.
        /// </summary>
        public string ShopId { get; set; }
        public string TrackingId { get; set; }
        public string LabelUrl { get; set; }
    }
}
