/*
 * Builds the shop-side article model from wawi database rows: links found in the description,
 * cross-selling entries, and variation combinations (vakos) with per-value stock and surcharge
 * prices. AddChildren and UpdateChild branch the same way. If the article has a property row and a
 * matching child or father row, they hand off to AddVakos or UpdateVako. If it has a property row
 * but no such row, they work from the property values. With no property row they call
 * AddKonfigartikel. Every method changes the passed Common.Artikel or VakoArtikel in place.
 * Generated vakos are merged into artikel.VakoArtikel by VakoHash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	public partial class TArtikel : WawiTable
	{
		/// <summary>
		/// Does nothing unless FindUrlInDesc is set. Any exception is logged as a warning and not
		/// rethrown, so links added before a failure stay in the list.
		/// </summary>
		public void AddLinks(DatabaseConnector wawi, Common.Artikel artikel, ShopSettings shopSettings)
		{
			try
			{
				if (!shopSettings.FindUrlInDesc)
				{
					return;
				}
				// The description is loaded for this row's Id, not artikel.WawiId, and the boolean
				// ArticleDetailsFromShop is passed as 1 or 0.
				TArtikelBeschreibung tArtikelBeschreibung = TArtikelBeschreibung.GetComplete(wawi, new Common.Artikel { WawiId = Id }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
				if (tArtikelBeschreibung.Beschreibung == null || tArtikelBeschreibung.Beschreibung.Length <= 0)
				{
					return;
				}
				List<HtmlLink> links = HtmlUtils.ExtractHtmlLinks(tArtikelBeschreibung.Beschreibung);
				// Counter that names links without text "0", "1", … in order; it only advances for
				// nameless links that passed the online check.
				int n = 0;
				foreach (HtmlLink link in links)
				{
					try
				    {
				        if (!link.Url.HasContent(false))
				        {
				            continue;
				        }
				        bool? online = null;
				        // Checks the unicorn URL cache first, and probes the URL live only on a
				        // cache miss (null). The probe result is then cached, with a null probe
				        // result stored as false.
				        DatabaseConnector.DoWithUnicorn(unicorn =>
				        {
				            online = ULinkCache.IsOnline(unicorn, link.Url);
				            if (online == null)
				            {
				                online = HtmlUtils.checkURL(link.Url, true);
				                ULinkCache.AddUrl(unicorn, link.Url, online ?? false);
				            }
				        });
				        // Skips the link when online is null or false: for null, !online is null
				        // and ?? true yields true.
				        if (!online ?? true)
				        {
				            continue;
				        }
				        ArtikelLink artikelLink = new ArtikelLink
				        {
				            Name = !link.Name.HasContent(false) ? (n++).ToString() : link.Name,
				            Url = link.Url
				        };
				        // A link counts as a duplicate if its name or its URL equals an existing
				        // link's, compared case-sensitively. A generated name such as "0" can
				        // therefore collide with an existing link named "0".
				        bool isDuplicate = false;
				        foreach (ArtikelLink existingLink in artikel.ArtikelLinks)
				        {
				            if (existingLink.Name.Equals(artikelLink.Name))
				            {
				                isDuplicate = true;
				            }
				            if (existingLink.Url.Equals(artikelLink.Url))
				            {
				                isDuplicate = true;
				            }
				            if (!isDuplicate)
				            {
				                continue;
				            }
				            break;
				        }
				        if (isDuplicate)
				        {
				            continue;
				        }
				        artikel.ArtikelLinks.Add(artikelLink);
				    }
				    catch (Exception ex)
				    {
				      // The per-link catch lets the remaining links be processed after one link
				      // fails.
				      Log.Warning(ex);
				    }
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
		}

		/// <summary>
		/// Adds one CrossSelling per TXSell row whose Artikel column is this row's Id, carrying
		/// only the target WawiId. There is no duplicate check, so a second call adds the same
		/// entries again.
		/// </summary>
		public void AddQuerverweise(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
			List<Sprache> supportedLanguages, Common.Artikel artikel, Dictionary<long, Common.Artikel> knownArtikel)
		{
			Log.Verbose("Add crosssellings to {0}", artikel);
			List<TXSell> tXsell = wawi.Select<TXSell>()
				.Where(TXSell.Columns.Artikel, Id)
				.Execute();
			foreach (TXSell txSell in tXsell)
			{
				artikel.ArtikelQuerverkaufe.Add(new CrossSelling
				{
				    WawiId = txSell.XSellArtikel
				});
			}
		}

		/// <summary>
		/// Refreshes an existing vako. A property row plus a father row with ID vako.WawiId
		/// rebuilds it through UpdateVako after clearing its properties. A property row without a
		/// father row only refreshes stock and copied fields. With no property row, the article is
		/// handled by AddKonfigartikel, and vako is then matched by VakoHash.
		/// </summary>
		public void UpdateChild(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
			Dictionary<long, Common.Artikel> knownArtikel, Common.Artikel artikel, VakoArtikel vako, List<Features> supportedFeatures,
			ShopSettings shopSettings, int maxPictures, Land steuerRelevantesLand)
		{
			TEigenschaft tEigenschaft = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, Id).ExecuteFirst();
			if (tEigenschaft != null)
			{
				TArtikel vaterArtikel = wawi.Select<TArtikel>().Where(Columns.ID, vako.WawiId).ExecuteFirst();
				if (vaterArtikel != null)
				{
					// Properties are emptied before UpdateVako runs.
					vako.Eigenschaften.Clear();
					UpdateVako(wawi, unicorn, shop, supportedLanguages, knownArtikel,
						artikel, vako, vaterArtikel, supportedFeatures, maxPictures, steuerRelevantesLand);
					return;
				}
				AddVariationsEigenschaften(unicorn, wawi, shop, artikel, vako);
				return;
			}
			AddKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
			if (artikel.VakoArtikel != null)
			{
				foreach (VakoArtikel vak in artikel.VakoArtikel)
				{
					if (vako.VakoHash.Equals(vak.VakoHash))
					{
						vako = vak;
					}
				}
			}
		}

		/// <summary>
		/// Instance overload used by UpdateChild. For every vako property that has a value, it
		/// re-reads the property and value rows and writes the recomputed stock back into the
		/// vako's value. It then copies fields from a matching existing vako and finally marks
		/// every value active.
		/// </summary>
		private void AddVariationsEigenschaften(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, Common.Artikel artikel,
			VakoArtikel vako)
		{
			// Iterates over a copy of the property list.
			foreach (WertEigenschaft wertEigenschaft in new List<WertEigenschaft>(vako.Eigenschaften))
			{
				if (wertEigenschaft.Wert != null)
				{
					TEigenschaft tEigenschaft = wawi.Select<TEigenschaft>()
						.Where(TEigenschaft.Columns.ID, wertEigenschaft.WawiId)
						.ExecuteFirst();
					if (tEigenschaft != null)
					{
						EigenschaftBase eigenschaftBase = tEigenschaft.Convert(wawi);
						if (eigenschaftBase is WertEigenschaft)
						{
							TEigenschaftwert tEigenschaftwert = wawi.Select<TEigenschaftwert>()
								.Where(TEigenschaftwert.Columns.ID, wertEigenschaft.Wert.WawiId)
								.ExecuteFirst();
							if (tEigenschaftwert != null)
							{
								Eigenschaftswert eigenschaftswert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, shop, eigenschaftBase);
								// The value's own stock is used only when this row has
								// LagerVariation set and LagerKleinerNull unset; otherwise the
								// article stock is used. Example: value stock 5, article stock 20
								// gives 5, but 20 once LagerKleinerNull is set.
								if (LagerVariation && !LagerKleinerNull)
								{
									eigenschaftswert.Lagerbestand = tEigenschaftwert.Lagerbestand;
								}
								else
								{
									eigenschaftswert.Lagerbestand = artikel.Lagerbestand;
								}
								wertEigenschaft.Wert.Lagerbestand = eigenschaftswert.Lagerbestand;
							}
						}
					}
				}
			}
			try
			{
				// Takes the first existing vako whose every name/value pair also appears in
				// vako.Eigenschaften. An existing vako with no properties matches trivially.
				// Exceptions such as a null Wert are logged, and the copy is skipped.
				VakoArtikel matchingVako = null;
				foreach (VakoArtikel existingVako in artikel.VakoArtikel)
				{
					bool allMatch = true;
					foreach (WertEigenschaft eigenschaft in existingVako.Eigenschaften)
					{
						string name = eigenschaft.Name;
						string wert = eigenschaft.Wert.Wert;
						if (!vako.Eigenschaften.Any((WertEigenschaft we) => we.Name == name && we.Wert.Wert == wert))
						{
							allMatch = false;
							break;
						}
					}
					if (!allMatch)
					{
						continue;
					}
					matchingVako = existingVako;
					break;
				}
				if (matchingVako != null)
				{
					// Prices, stock, buffers, categories and name come from the matched vako.
					// References like Kategorien and VakoArtikel are assigned, not rebuilt.
					vako.LagerbestandWawi = matchingVako.LagerbestandWawi;
					vako.Kategorien = matchingVako.Kategorien;
					vako.Preis = matchingVako.Preis;
					vako.OriginalWaehrung = matchingVako.OriginalWaehrung;
					vako.PreisReduziert = matchingVako.PreisReduziert;
					vako.SonderpreisDatum = matchingVako.SonderpreisDatum;
					vako.EigenschaftenNamen = matchingVako.EigenschaftenNamen;
					vako.VakoArtikel = matchingVako.VakoArtikel;
					vako.LagerAktiv = matchingVako.LagerAktiv;
					vako.Name = matchingVako.Name;
					vako.PreisUvp = matchingVako.PreisUvp;
					vako.ArtikelPuffer = matchingVako.ArtikelPuffer;
					vako.GlobalPuffer = matchingVako.GlobalPuffer;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			// Runs whether or not a match was found.
			foreach (WertEigenschaft wertEigenschaft in vako.Eigenschaften)
			{
				if (wertEigenschaft.Wert != null)
				{
					wertEigenschaft.Wert.Aktiv = true;
				}
			}
		}

		/// <summary>
		/// Fills children for a parent article. A property row plus at least one row with
		/// VaterArtikel equal to Id goes to AddVakos. A property row with no such child expands the
		/// property values into combinations. No property row goes to AddKonfigartikel.
		/// </summary>
		public void AddChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
			Dictionary<long, Common.Artikel> knownArtikel, Common.Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings,
			int maxPictures, Land steuerRelevantesLand)
		{
			TEigenschaft tEigenschaft = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, Id).ExecuteFirst();
			if (tEigenschaft != null)
			{
				TArtikel value = wawi.Select<TArtikel>()
					.Where(TArtikel.Columns.VaterArtikel, Id)
					.ExecuteFirst();
				if (value != null)
				{
					AddVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, maxPictures,
						steuerRelevantesLand, shopSettings);
					return;
				}
				// Calls the static overload because supportedFeatures is passed.
				AddVariationsEigenschaften(unicorn, wawi, shop, artikel, supportedFeatures);
				return;
			}
			AddKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
		}

		/// <summary>
		/// Reads the active properties of the row with ID artikel.WawiId and the active values of
		/// each. It adds value properties to EigenschaftenNamen and free-text properties to
		/// FreitextEigenschaften, then merges the generated combinations into artikel.VakoArtikel.
		/// </summary>
		private static void AddVariationsEigenschaften(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop,
			Common.Artikel artikel, List<Features> supportedFeatures)
		{
			TArtikel tArtikel = wawi.Select<TArtikel>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
			if (tArtikel == null)
			{
				return;
			}
			// Holds one inner list per value property that has active values, in query order.
			List<List<Eigenschaftswert>> variationsEigenschaftswerte = new List<List<Eigenschaftswert>>();
			List<TEigenschaft> tEigenschaften = wawi.Select<TEigenschaft>()
				.Where(TEigenschaft.Columns.Artikel, tArtikel.Id)
				.Where(TEigenschaft.Columns.Aktiv, "Y")
				.Execute();
			if (tEigenschaften.Count <= 0)
			{
				return;
			}
			foreach (TEigenschaft tEigenschaft in tEigenschaften)
			{
				EigenschaftBase eigenschaftBase = tEigenschaft.Convert(wawi);
				if (eigenschaftBase is WertEigenschaft)
				{
					List<Eigenschaftswert> eigenschaftswerte = new List<Eigenschaftswert>();
					List<TEigenschaftwert> tEigenschaftwerte = wawi.Select<TEigenschaftwert>()
						.Where(TEigenschaftwert.Columns.Eigenschaft, eigenschaftBase.WawiId)
						.Where(TEigenschaftwert.Columns.Aktiv, "Y")
						.Execute();
					// A value property without active values adds neither a list nor a name.
					if (tEigenschaftwerte.Count > 0)
					{
						foreach (TEigenschaftwert tEigenschaftwert in tEigenschaftwerte)
						{
							Eigenschaftswert eigenschaftswert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, shop, eigenschaftBase);
							// Same stock rule as above, read from the freshly loaded tArtikel row.
							if (tArtikel.LagerVariation && !tArtikel.LagerKleinerNull)
							{
								eigenschaftswert.Lagerbestand = tEigenschaftwert.Lagerbestand;
							}
							else
							{
								eigenschaftswert.Lagerbestand = artikel.Lagerbestand;
							}
							eigenschaftswerte.Add(eigenschaftswert);
						}
						variationsEigenschaftswerte.Add(eigenschaftswerte);
						// Names are deduplicated by Name, so a property already present from an
						// earlier call isn't added twice.
						if (artikel.EigenschaftenNamen.Any((EigenschaftBase x) => x.Name.Equals(eigenschaftBase.Name)))
						{
							continue;
						}
						artikel.EigenschaftenNamen.Add(eigenschaftBase);
					}
				}
				if (eigenschaftBase is FreitextEigenschaft)
				{
					artikel.FreitextEigenschaften.Add((FreitextEigenschaft)eigenschaftBase);
				}
			}
			// A null result leaves artikel.VakoArtikel unchanged.
			List<VakoArtikel> generatedVakos = GenerateVakosFromVariation(unicorn, wawi, shop, artikel, variationsEigenschaftswerte, supportedFeatures);
			if (generatedVakos == null)
			{
				return;
			}
			// A new VakoHash is appended. An existing hash is replaced in place at the index of
			// its first occurrence, which keeps the list order stable.
			foreach (VakoArtikel vakoArtikel in generatedVakos)
			{
				if (!artikel.VakoArtikel.Any((VakoArtikel vako) => vako.VakoHash.Equals(vakoArtikel.VakoHash)))
				{
					artikel.VakoArtikel.Add(vakoArtikel);
					continue;
				}
				VakoArtikel v = artikel.VakoArtikel.First((VakoArtikel vako) => vako.VakoHash.Equals(vakoArtikel.VakoHash));
				int index = artikel.VakoArtikel.IndexOf(v);
				if (index == -1)
				{
					continue;
				}
				artikel.VakoArtikel[index] = vakoArtikel;
			}
		}

		/// <summary>
		/// Like the static overload but for this row's Id. It skips non-value properties entirely
		/// and appends the result with AddRange, so no hash merge happens and repeated calls add
		/// duplicates.
		/// </summary>
		private void AddMinimumVariationsEigenschaften(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, Common.Artikel artikel)
		{
			List<List<Eigenschaftswert>> eigenschaftWerte = new List<List<Eigenschaftswert>>();
			List<TEigenschaft> tEigenschaften = wawi.Select<TEigenschaft>()
				.Where(TEigenschaft.Columns.Artikel, Id)
				.Where(TEigenschaft.Columns.Aktiv, "Y")
				.Execute();
			if (tEigenschaften.Count <= 0)
			{
				return;
			}
			foreach (TEigenschaft tEigenschaft in tEigenschaften)
			{
				EigenschaftBase eigenschaftBase = tEigenschaft.Convert(wawi);
				if (!(eigenschaftBase is WertEigenschaft))
				{
					continue;
				}
				List<Eigenschaftswert> eigenschaftswerte = new List<Eigenschaftswert>();
				List<TEigenschaftwert> tEigenschaftwerte = wawi.Select<TEigenschaftwert>()
					.Where(TEigenschaftwert.Columns.Eigenschaft, eigenschaftBase.WawiId)
					.Where(TEigenschaftwert.Columns.Aktiv, "Y")
					.Execute();
				if (tEigenschaftwerte.Count <= 0)
				{
					continue;
				}
				foreach (TEigenschaftwert tEigenschaftwert in tEigenschaftwerte)
				{
					Eigenschaftswert eigenschaftswert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, shop, eigenschaftBase);
					if (LagerVariation && !LagerKleinerNull)
					{
						eigenschaftswert.Lagerbestand = tEigenschaftwert.Lagerbestand;
					}
					else
					{
						eigenschaftswert.Lagerbestand = artikel.Lagerbestand;
					}
					eigenschaftswerte.Add(eigenschaftswert);
				}
				eigenschaftWerte.Add(eigenschaftswerte);
				if (artikel.EigenschaftenNamen.Any((EigenschaftBase x) => x.Name.Equals(eigenschaftBase.Name)))
				{
					continue;
				}
				artikel.EigenschaftenNamen.Add(eigenschaftBase);
			}
			artikel.VakoArtikel.AddRange(GenerateMinimumVakosFromVariation(wawi, unicorn, shop, artikel, eigenschaftWerte));
		}

		private static List<VakoArtikel> GenerateMinimumVakosFromVariation(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
			Common.Artikel artikel, List<List<Eigenschaftswert>> eigenschaftWerte)
		{
			// Names and value lists are paired by index: name i belongs to list i.
			if (artikel.EigenschaftenNamen.Count != eigenschaftWerte.Count)
			{
				throw new ArgumentException("Eigenschaften count must be equals to EigenschaftWerte count");
			}
			long combinations = eigenschaftWerte.Combinations();
			// Guards against combinatorial growth: more than 10000 combinations throws instead of
			// generating them.
			if (combinations > 10000)
			{
				throw new NotSupportedException($"Artikel has to many variations({combinations})");
			}
			List<VakoArtikel> list = new List<VakoArtikel>();
			TArtikel tArtikel = null;
			ExceptionUtils.DoCatched(delegate
			{
				tArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst();
			});
			ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, shop);
			// With no property names the method returns an empty list.
			if (artikel.EigenschaftenNamen.Count > 0)
			{
				// A single property creates one vako per value, priced as base plus surcharge and
				// clamped to 0. Example: base 10 with Aufpreis 2.50 gives 12.50; base 10 with
				// Aufpreis -12 gives 0; base 0 always gives 0.
				if (artikel.EigenschaftenNamen.Count == 1)
				{
					foreach (Eigenschaftswert eigenschaftswert in eigenschaftWerte[0])
					{
						// Before the first vako is built, the current prices are stored as
						// originals so every value uses the same base. This also changes the
						// source article's OriginalPreis and OriginalPreisReduziert.
						if (artikel.OriginalPreis == null)
						{
							artikel.OriginalPreis = artikel.Preis;
						}
						if (artikel.OriginalPreisReduziert == null)
						{
							artikel.OriginalPreisReduziert = artikel.PreisReduziert;
						}
						VakoArtikel vakoArtikel = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent)
						{
							Preis = ((artikel.OriginalPreis ?? artikel.Preis) <= 0m ||
									 (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftswert.Aufpreis <= 0m)
							? 0m
							: ((artikel.OriginalPreis ?? artikel.Preis) + eigenschaftswert.Aufpreis),
							PreisReduziert = ((artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) <= 0m ||
											  (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftswert.Aufpreis <= 0m)
							? 0m
							: ((artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftswert.Aufpreis),
							OriginalPreis =
								(((artikel.OriginalPreis ?? artikel.Preis) <= 0m ||
								  (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftswert.Aufpreis <= 0m)
								? 0m
								: ((artikel.OriginalPreis ?? artikel.Preis) + eigenschaftswert.Aufpreis)),
							OriginalPreisReduziert =
								(((artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) <= 0m ||
								  (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) +
								  eigenschaftswert.Aufpreis <=
								  0m)
								? 0m
								: ((artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftswert.Aufpreis)),
							OriginalStaffelPreise = artikel.OriginalStaffelPreise,
							MwSt = artikel.MwSt,
							PreisUvp = artikel.PreisUvp,
							OriginalWaehrung = artikel.OriginalWaehrung
						};
						// NoUvp overrides the inherited recommended price for each generated vako.
						if (shopSettings != null && shopSettings.NoUvp)
						{
							vakoArtikel.PreisUvp = 0m;
						}
						list.Add(vakoArtikel);
					}
				}
				else
				{
					// Each combination lists one value per property, in the same order as
					// EigenschaftenNamen. Surcharges are summed onto Preis. PreisReduziert only
					// receives them when it starts above 0, and negative totals become 0. Example:
					// Preis 20, PreisReduziert 0, surcharges 2 and 3 give Preis 25 and
					// PreisReduziert 0. Unlike the single-property branch, base 0 with surcharge 5
					// gives 5 here.
					foreach (List<Eigenschaftswert> eigenschaftWert in eigenschaftWerte.CartesianProduct())
					{
						List<WertEigenschaft> vakoEigenschaften = new List<WertEigenschaft>();
						bool hasPreisReduziert = artikel.PreisReduziert > 0m;
						decimal preisAuf = artikel.Preis;
						decimal preisReduziertAuf = artikel.PreisReduziert;
						for (int i = 0; i < eigenschaftWert.Count; i++)
						{
							Eigenschaftswert eigenschaftswert = eigenschaftWert[i];
							preisAuf += eigenschaftswert.Aufpreis;
							if (hasPreisReduziert)
							{
								preisReduziertAuf += eigenschaftswert.Aufpreis;
							}
							vakoEigenschaften.Add(new WertEigenschaft(artikel.EigenschaftenNamen[i], eigenschaftswert));
						}
						VakoArtikel vakoArtikel = new VakoArtikel(artikel, vakoEigenschaften, shopSettings.InheritAttributeToParent)
						{
							Preis = ((preisAuf >= 0m) ? preisAuf : 0m),
							PreisReduziert = ((preisReduziertAuf >= 0m) ? preisReduziertAuf : 0m),
							OriginalWaehrung = artikel.OriginalWaehrung
						};
						list.Add(vakoArtikel);
					}
				}
			}
			// Vakos are returned unmerged; the caller decides how they are stored.
			return list;
		}
	}
}
