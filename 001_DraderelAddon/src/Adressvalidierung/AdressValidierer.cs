/*
 * Validates and corrects an order's delivery address in place against the Google geocoding
 * service. Check first makes sure the order has a customer and a delivery address. It then loads
 * the shop settings and stops if validation is off. Next it snapshots the original address and
 * skips Packstation and Postfiliale addresses. Where the house number is missing it splits it off
 * the street, builds a query, and merges each returned component through Uebernehme. Uebernehme
 * depends on the static differenceLimit, hasChanged and changes, which Check sets or resets at its
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Utils;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Addon.Adressvalidierung
{

	public static class AdressValidierer
    {

        private static bool isAdressvalidiererActive;
        /// <summary>
        /// Minimum similarity score a Google value needs to replace an existing one; Check reads it
        /// from settings and raises it to at least 0.5.
        /// </summary>
        private static double differenceLimit;
        /// <summary>
        /// Set by Uebernehme when a value was replaced at a score below 0.95; together with changes
        /// it decides at the end of Check whether LieferanschriftChanges is written.
        /// </summary>
        private static bool hasChanged = false;
        static string changes = String.Empty;

        /// <summary>
        /// Edits bestellung directly and returns nothing; every early return leaves whatever was
        /// already filled or split in place.
        /// </summary>
        public static void Check(DatabaseConnector unicorn, UShop shop, Bestellung bestellung)
        {
            changes = String.Empty;
            hasChanged = false;
            // Runs before the settings check, so even with validation off the order ends with
            // Kunde, Kunde.Adresse, Lieferanschrift and its Adresse set.
            FillLieferanschriftIfEmpty(bestellung);

            // Wenn Addon in Settings aktiviert
            ShopSettings settings = SettingsConnector.LoadSettings(unicorn, shop, false);
            isAdressvalidiererActive = settings.AdressvalidiererActive;
            if (!isAdressvalidiererActive)
                return;

            // Must happen before any edit, so the comparison with LieferanschriftOriginal after
            // the merge sees the address as it arrived.
            FillLieferanschriftOriginal(bestellung);

            differenceLimit = settings.DifferenceLimit;
            // Example: a setting of 0.3 becomes 0.5, so a score below 0.5 never replaces a value.
            if (differenceLimit < 0.5)
                differenceLimit = 0.5;

			// Falls wir eine Packstationsadresse bekommen, gleich wieder aufhören
			if (bestellung.Lieferanschrift.Adresse.Straße.HasContent() && bestellung.Lieferanschrift.Adresse.Straße.ToLower().Contains("packstation")) 
				return;

			// The markers are matched case-insensitively via ToLower, in both the street and the
			// note field.
			if (bestellung.Lieferanschrift.Adresse.Anmerkung.HasContent() && bestellung.Lieferanschrift.Adresse.Anmerkung.ToLower().Contains("packstation")) 
				return;

			// Falls wir eine Postfilialadresse bekommen, gleich wieder aufhören
			if (bestellung.Lieferanschrift.Adresse.Straße.HasContent() && bestellung.Lieferanschrift.Adresse.Straße.ToLower().Contains("postfiliale")) 
				return;

			if (bestellung.Lieferanschrift.Adresse.Anmerkung.HasContent() && bestellung.Lieferanschrift.Adresse.Anmerkung.ToLower().Contains("postfiliale")) 
				return;

			// Shared by both split blocks; after them it is non-null if a split ran for either the
			// customer or the delivery address, and the query building below relies on that.
			Dictionary<string, string> trenner = null;
			// Any exception ends the block silently; a Straße already assigned before the
			// exception stays changed.
			try
			{
				// Falls Straße < > Hausnummer vertauscht wurden
				if (!bestellung.Kunde.Adresse.Hausnummer.HasContent() && bestellung.Kunde.Adresse.Straße.Any(Char.IsDigit))
				{
					// Example: Straße "Hauptstr. 5" with empty Hausnummer is handed to the
					// splitter, which returns the parts under the keys "Straße" and "Hausnummer".
					trenner = AddressUtils.trenneStrasseHausnummer(bestellung.Kunde.Adresse.Straße);
					if (trenner != null && trenner["Straße"] != null && trenner["Straße"].HasContent())
						bestellung.Kunde.Adresse.Straße = trenner["Straße"];

					if (trenner != null && trenner["Hausnummer"] != null && trenner["Hausnummer"].HasContent())
						bestellung.Kunde.Adresse.Hausnummer = trenner["Hausnummer"];
				}
			}
			catch { }

			try
			{
				// Falls Straße < > Hausnummer vertauscht wurden
				if (!bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent() && bestellung.Lieferanschrift.Adresse.Straße.Any(Char.IsDigit))
				{
					trenner = AddressUtils.trenneStrasseHausnummer(bestellung.Lieferanschrift.Adresse.Straße);
					if (trenner != null && trenner["Straße"] != null && trenner["Straße"].HasContent())
						bestellung.Lieferanschrift.Adresse.Straße = trenner["Straße"];

					if (trenner != null && trenner["Hausnummer"] != null && trenner["Hausnummer"].HasContent())
						bestellung.Lieferanschrift.Adresse.Hausnummer = trenner["Hausnummer"];
				}
			}
			catch { }

			// Example: Hauptstraße, 5, 12345, Berlin and Deutschland give "Hauptstraße 5,12345
			// Berlin,Deutschland", with each part passed through EncodeWhitespaces.
			String searchString = String.Empty;

			// If a split left a number but no street, the note field stands in for the street in
			// the query.
			if (trenner != null && bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent() && !bestellung.Lieferanschrift.Adresse.Straße.HasContent() && bestellung.Lieferanschrift.Adresse.Anmerkung.HasContent())
				searchString += bestellung.Lieferanschrift.Adresse.Anmerkung.EncodeWhitespaces();

			if (bestellung.Lieferanschrift.Adresse.Straße.HasContent())
				searchString += bestellung.Lieferanschrift.Adresse.Straße.EncodeWhitespaces() ;

			if (bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent())
				searchString += (" " + bestellung.Lieferanschrift.Adresse.Hausnummer).EncodeWhitespaces();

			if (bestellung.Lieferanschrift.Adresse.PLZ.HasContent())
				searchString = searchString + "," +  (bestellung.Lieferanschrift.Adresse.PLZ + " ").EncodeWhitespaces();

			if (bestellung.Lieferanschrift.Adresse.Ort.HasContent())
				searchString =searchString + bestellung.Lieferanschrift.Adresse.Ort.EncodeWhitespaces() + ",";

			if (bestellung.Lieferanschrift.Adresse.Bundesland.HasContent())
				searchString =searchString + bestellung.Lieferanschrift.Adresse.Bundesland.EncodeWhitespaces()+ ",";

			if (bestellung.Lieferanschrift.Adresse.Land != null && bestellung.Lieferanschrift.Adresse.Land.Deutsch.HasContent())
				searchString += bestellung.Lieferanschrift.Adresse.Land.Deutsch.EncodeWhitespaces();
			else if (bestellung.Lieferanschrift.Adresse.Land != null && bestellung.Lieferanschrift.Adresse.Land.Englisch.HasContent())
				searchString += bestellung.Lieferanschrift.Adresse.Land.Englisch.EncodeWhitespaces();


			if (!searchString.HasContent())
				return;

			// Drops the comma left by Ort or Bundesland when no country name was appended.
			if (searchString.LastChar().Equals(","))
				searchString = searchString.Remove(searchString.Length -1);

			String url = String.Format("https://maps.googleapis.com/maps/api/geocode/json?address={0}&sensor=false&language=de", searchString);

			String json = String.Empty;
			// A failed request leaves json empty, and Check then returns without changes.
			try
			{
				json = url.Get(Encoding.UTF8, false); 
			}
			catch { }

			if (!json.HasContent())
				return;

			GoogleAnswer gAnswer = Newtonsoft.Json.JsonConvert.DeserializeObject<GoogleAnswer>(json);

			// Only the first result is used, and only its address components.
			if (gAnswer.status.Equals("OK") && gAnswer.results.Length > 0)
			{
				// Once a route or street_number component has been taken, a later street_address
				// component is no longer split into street and number.
				bool hasStreet = false;
				bool hasNumber = false;

				foreach (AddressComponent ac in gAnswer.results[0].address_components)
				{
					if (ac.types.Contains("route"))
					{
						hasStreet = true;
						bestellung.Lieferanschrift.Adresse.Straße = Uebernehme(bestellung.Lieferanschrift.Adresse.Straße, ac.long_name.HasContent() ? ac.long_name : ac.short_name);
					}

					if (ac.types.Contains("street_number"))
					{
						// Google's number only fills an empty Hausnummer; an existing one is never
						// overwritten, and hasNumber is set only here.
						if (bestellung.Lieferanschrift.Adresse.Hausnummer == null || !bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent())
						{
							hasNumber = true;
							bestellung.Lieferanschrift.Adresse.Hausnummer = Uebernehme(bestellung.Lieferanschrift.Adresse.Hausnummer, ac.long_name.HasContent() ? ac.long_name : ac.short_name);
						}
					}

					// Reset per component so a split result never carries over to the next
					// component.
					trenner = null;   // Hier wird <dict> nochmal benutzt

					if (ac.types.Contains("street_address") && !hasStreet && !hasNumber)
					{
						trenner = AddressUtils.trenneStrasseHausnummer(ac.long_name.HasContent() ? ac.long_name : ac.short_name);
						bestellung.Lieferanschrift.Adresse.Straße = Uebernehme(bestellung.Lieferanschrift.Adresse.Straße, trenner["Straße"]);
						bestellung.Lieferanschrift.Adresse.Hausnummer = Uebernehme(bestellung.Lieferanschrift.Adresse.Hausnummer, trenner["Hausnummer"]);
					}

					if (ac.types.Contains("postal_code"))
					{
						bestellung.Lieferanschrift.Adresse.PLZ = Uebernehme(bestellung.Lieferanschrift.Adresse.PLZ, ac.long_name.HasContent() ? ac.long_name : ac.short_name);
					}

					if (ac.types.Contains("locality"))
					{
						bestellung.Lieferanschrift.Adresse.Ort = Uebernehme(bestellung.Lieferanschrift.Adresse.Ort, ac.long_name.HasContent() ? ac.long_name : ac.short_name);
					}

					if (ac.types.Contains("country") && bestellung.Lieferanschrift.Adresse.Land == null)
					{
						// Only fills a missing Land, and always with the fixed German entry,
						// whatever country Google returned.
						bestellung.Lieferanschrift.Adresse.Land = new Land("DE", "Deutschland", "Germany", true, "Europa", "Allemagne", "DEU", String.Empty, String.Empty, "0049");
					}
				}

				// Wenn Anschrift verändert wurde: Änderungen in Händler-Anmerkung schreiben
				if (!hasChanged || bestellung.Lieferanschrift.ToString().Equals(bestellung.LieferanschriftOriginal.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					bestellung.LieferanschriftOriginal = null; // Löschen, da nicht mehr gebraucht;
					return;
				}

				// changes holds each replacing value, joined by " || ".
				bestellung.LieferanschriftChanges = changes;
			}
		}

        /// <summary>
        /// Creates a missing Kunde and customer address (with Land.DE), and fills a missing
        /// delivery address or its Adresse from copies of the customer's data.
        /// </summary>
        static void FillLieferanschriftIfEmpty(Bestellung bestellung)
        {
            if (bestellung.Kunde == null)
				bestellung.Kunde = new Kunde ();

            if (bestellung.Kunde.Adresse == null)
                bestellung.Kunde.Adresse = new Adresse() { Land = Land.DE};

            if (bestellung.Lieferanschrift == null)
            {
                bestellung.Lieferanschrift = new Anschrift();
                bestellung.Lieferanschrift = bestellung.Kunde.DeepCopy<Kunde>();
            }

            if (bestellung.Lieferanschrift.Adresse == null)
            {
				bestellung.Lieferanschrift.Adresse = new Adresse();
                bestellung.Lieferanschrift.Adresse = bestellung.Kunde.Adresse.DeepCopy<Adresse>();
            }
        }

        /// <summary>
        /// LieferanschriftOriginal is set to an empty Anschrift before the copy is tried, and its
        /// Adresse is filled separately if the copy left it null.
        /// </summary>
        private static void FillLieferanschriftOriginal(Bestellung bestellung)
        {
            bestellung.LieferanschriftOriginal = new Anschrift();

            
            Common.Utils.ExceptionUtils.DoCatched(() =>
            {
                    bestellung.LieferanschriftOriginal = bestellung.Lieferanschrift.DeepCopy<Anschrift>();
            });

            if (bestellung.LieferanschriftOriginal.Adresse == null)
            {
                bestellung.LieferanschriftOriginal.Adresse = new Adresse();

                Common.Utils.ExceptionUtils.DoCatched(() =>
                {
                    bestellung.LieferanschriftOriginal.Adresse = bestellung.Lieferanschrift.Adresse.DeepCopy<Adresse>();
                });
            }
        }

        /// <summary>
        /// Returns the value to keep. An empty alt yields neu, and a match ignoring case and outer
        /// spaces yields neu without counting as a change. Otherwise the comparer score decides:
        /// example with limit 0.5, a score of 0.8 returns neu and appends it to changes, 0.97
        /// returns neu silently, and 0.3 keeps alt.
        /// </summary>
        static string Uebernehme(string alt, string neu)
        {
            if (alt == null || !alt.HasContent())
                return neu;


            if (alt.ToLower().Trim().Equals(neu.ToLower().Trim(), StringComparison.OrdinalIgnoreCase))
                return neu;

            MyStringComparer compare = new MyStringComparer();


            float result = compare.IsEqual(alt, neu);
            if (result >= differenceLimit)
			{
				if (result < 0.95)
				{
					hasChanged = true;
					changes += String.Format("{0}{1}", (changes.HasContent() ? " || " : String.Empty), neu);
				}

                return neu;
			}

            return alt;
        }
    }
}
