/*
 * Pickup request that names a carrier, a date and the shipments, referenced by id, to be
 * collected.
 */
using System;
using System.Collections.Generic;

namespace Draderel.Logistican.shipcloud
{
    public class Pickup
    {
        public Carrier carrier { get; set; }

        public DateTime pickup_date { get; set; }

        public List<Shipment> shipments { get; set; }
    }
}
