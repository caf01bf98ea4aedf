/*
 * Builds configurator variations for an article and supplies its tax rate, special-price data and
 * barcode check digits. For an article that has configuration groups, each group with a language
 * entry becomes one variation property, and each active item article in that group, taken in Sort
 * order, becomes one value priced gross with an optional customer-group surcharge. The per-group
 * value lists go to a variation generator, and the combinations it returns are merged into
 * artikel.VakoArtikel by VakoHash. The tax and special-price methods hand off to TArtikel2 when
 * TVersion reports a database older than JtlConnector.MinVersion. The remaining private helpers
 * strip input to digits and compute EAN, UPC and ISBN check digits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Common.Exceptions;
using Draderel.Wawi.JTL.Table;


namespace Draderel.Wawi.JTL.NewTable
{
	public partial class TArtikel : WawiTable
	{
		#region Helpers

		/// <summary>
		/// Works from this instance's Id and Steuerklasse fields, not from artikel.WawiId, so the
		/// TArtikel row must already be loaded. It writes into artikel and uses
		/// GenerateMinimumVakosFromVariation to build the combinations.
		/// </summary>
		private void AddMinimumKonfigartikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings)
		{
			// Gets one inner list per configuration group that yields at least one value, in group
			// order, and is the input to the variation generator.
			List<List<Eigenschaftswert>> eigenschaftsvariationen = new List<List<Eigenschaftswert>>();
			List<TArtikelkonfiggruppe> artikelkonfiggruppen = wawi.Select<TArtikelkonfiggruppe>()
				.Where(TArtikelkonfiggruppe.Columns.Artikel, Id)
				.Execute();
			if(artikelkonfiggruppen != null && artikelkonfiggruppen.Count > 0)
			{
				// NotSupported aborts the whole article sync; OnlyFather leaves the article
				// as a plain article without variations.
				if(artikel != null && shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.NotSupported)
				{
					throw new ArgumentException("Konfigartikel not supported");
				}
				if(artikel != null && shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.OnlyFather)
				{
					// Returns before IsKonfiguratorartikel is set, so in OnlyFather mode the
					// article keeps no configurator flag and gets no properties or combinations
					// from here.
					return;
				}

				artikel.IsKonfiguratorartikel = true;

				foreach(TArtikelkonfiggruppe artikelkonfiggruppe in artikelkonfiggruppen)
				{
					TKonfiggruppesprache spracheKonfigurerGruppe = TKonfiggruppesprache.GetLanguage(wawi, unicorn, shop, artikelkonfiggruppe);
					// A group without a language entry is skipped entirely, so it adds no property
					// name and no values.
					if(spracheKonfigurerGruppe != null)
					{
						List<Eigenschaftswert> eigenschaftswerte = new List<Eigenschaftswert>();
						List<TKonfigitem> konfigitems = wawi.Select<TKonfigitem>()
							.Where(TKonfigitem.Columns.Konfiggruppe, artikelkonfiggruppe.Konfiggruppe)
							.OrderBy(TKonfigitem.Columns.Sort)
							.Execute();
						foreach(TKonfigitem konfigitem in konfigitems)
						{
							// Looks up the item's article only when it is active ("Y"), so
							// inactive or missing item articles give no value.
							TArtikel konfigitemArtikel = wawi.Select<TArtikel>()
								.Where(TArtikel.Columns.ID, konfigitem.Artikel)
								.Where(TArtikel.Columns.Aktiv, "Y")
								.ExecuteFirst();
							if(konfigitemArtikel != null)
							{
								// Takes the value's display name from the item article's
								// description, which the language-specific item name may replace
								// below.
								TArtikelBeschreibung beschreibung = TArtikelBeschreibung.GetComplete(wawi, new Artikel() { WawiId = konfigitemArtikel.Id }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), null);
								// Takes the tax rate from the first TSteuersatz row for the
								// configurator article's own tax class, with no tax-zone filter.
								// The surcharge lookup below does filter on Steuerzone 1.
								TSteuersatz steuersatz = wawi.Select<TSteuersatz>()
									.Where(TSteuersatz.Columns.Steuerklasse, Steuerklasse)
									.ExecuteFirst();
								decimal brutto = JtlConnector.CalcBrutto(konfigitemArtikel.VKNetto, Steuer.GetSteuer(steuersatz.Steuersatz));

								// When the item's Name flag is false, a non-empty
								// language-specific item name replaces the description name. An
								// empty one keeps the description name.
								if(!konfigitem.Name)
								{
									TKonfigitemsprache konfigitemsprache = TKonfigitemsprache.GetLanguage(wawi, unicorn, shop, konfigitem);
									if(konfigitemsprache != null)
									{
										if(konfigitemsprache.Name.HasContent())
										{
											beschreibung.Name = konfigitemsprache.Name;
										}
									}
								}

								// When the item's Preis flag is set, it adds the net surcharge
								// stored for the article's customer group, grossed up with that
								// price row's own tax class. A missing customer group, price row
								// or tax row leaves brutto unchanged.
								if(konfigitem.Preis)
								{
									TKundenGruppe tKundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
									if(tKundenGruppe != null)
									{
										TKonfigitempreis kp = wawi.Select<TKonfigitempreis>()
											.Where(TKonfigitempreis.Columns.Konfigitem, konfigitem.Id)
											.Where(TKonfigitempreis.Columns.Kundengruppe, tKundenGruppe.Id)
											.ExecuteFirst();
										if( kp != null)
										{
											TSteuersatz kpsteuersatz = wawi.Select<TSteuersatz>()
												.Where(TSteuersatz.Columns.Steuerzone, 1)
												.Where(TSteuersatz.Columns.Steuerklasse, kp.Steuerklasse)
												.ExecuteFirst();
											if(kpsteuersatz != null)
											{
												// The surcharge is the net price times one plus the
												// rate divided by 100, and it is added on top of the
												// item article's gross price.
												decimal aufpreis = kp.Preis * (Decimal.One + kpsteuersatz.Steuersatz / 100);
												brutto += aufpreis;
											}
										}
									}
								}

								// Each value carries the item's id and gross price. Its article
								// number is the parent number with the item's number appended, so
								// "100" and "A5" give "100A5".
								eigenschaftswerte.Add(new Eigenschaftswert() {
									WawiId = konfigitem.Id,
									Wert = beschreibung.Name,
									Aktiv = konfigitemArtikel.Aktiv,
									Aufpreis = brutto,
									ArtNr = artikel.ArtikelNummer +konfigitemArtikel.ArtNr
								});
							}
						}
						// A group whose items all drop out adds neither a variation list nor a
						// property name, which keeps the variation lists and property names
						// aligned per group.
						if(eigenschaftswerte.Count > 0)
						{
							eigenschaftsvariationen.Add(eigenschaftswerte);

							// Creates the property-name list when the article has none yet.
							if(artikel.EigenschaftenNamen == null)
							{
								artikel.EigenschaftenNamen = new List<EigenschaftBase>();
							}
							// Builds the property from a TEigenschaft with Id -1 for this article
							// and then overwrites its name with the group's language-specific
							// name.
							EigenschaftBase eigenschaftBase = (new TEigenschaft(){
								Artikel = Convert.ToInt32(artikel.WawiId),
								Id = -1,
							}).Convert(wawi);
							eigenschaftBase.Name = spracheKonfigurerGruppe.Name;

							//eigenschaften are not in the right order
							if(!artikel.EigenschaftenNamen.Any(x => x.Name.Equals(eigenschaftBase.Name)))
							{
								artikel.EigenschaftenNamen.Add(eigenschaftBase);
							}
						}
					}
				}
				// With two or more properties, the final order is alphabetical by name. The list
				// is replaced only when the sorted result has the same count, so entries are never
				// dropped.
				if(artikel.EigenschaftenNamen.Count > 1)
				{
					List<EigenschaftBase> sortiert = artikel.EigenschaftenNamen.SortByProperty(e => e.Name);
					if(sortiert.Count == artikel.EigenschaftenNamen.Count)
					{
						artikel.EigenschaftenNamen.Clear();
						artikel.EigenschaftenNamen.AddRange(sortiert);
					}
				}

				//generate vakos
				List<VakoArtikel> vakos = GenerateMinimumVakosFromVariation(wawi, unicorn, shop, artikel, eigenschaftsvariationen);
				// All values in each returned combination are marked active. A combination whose
				// VakoHash already exists on the article is skipped, so the existing one is kept.
				if(vakos != null)
				{
					foreach(VakoArtikel vakoArtikel in vakos)
					{
						//alle Eigenschaften aktiv setzen
						foreach(WertEigenschaft wertEigenschaft in vakoArtikel.Eigenschaften)
						{
							wertEigenschaft.Wert.Aktiv = true;
						}

						if(!artikel.VakoArtikel.Any(vako => vako.VakoHash.Equals(vakoArtikel.VakoHash)))
						{
							artikel.VakoArtikel.Add(vakoArtikel);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a Konfiguratorartikel with it's variations.
		/// </summary>
		/// <param name="wawi">Waw.</param>
		/// <param name="unicorn">Unicorn.</param>
		/// <param name="shop">Shop.</param>
		/// <param name="artikel">Artikel.</param>
		/// <param name="supportedFeatures">Supported features.</param>
		/// <param name="shopSettings">Shop settings.</param>
		private static void AddKonfigartikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings)
		{
			// Static variant that reloads the article row by artikel.WawiId. If no row is found,
			// the article is left unchanged.
			TArtikel tArtikel = wawi.Select<TArtikel>()
				.Where(TArtikel.Columns.ID, artikel.WawiId)
				.ExecuteFirst();

			if(tArtikel != null)
			{
				// Gets one inner list of values per configuration group that yields at least one
				// value.
				List<List<Eigenschaftswert>> eigenschaftsvariationen = new List<List<Eigenschaftswert>>();

				//konfiggruppen kann es auch ohne konfigartikel geben
				List<TArtikelkonfiggruppe> artikelkonfiggruppen = wawi.Select<TArtikelkonfiggruppe>()
					.Where(TArtikelkonfiggruppe.Columns.Artikel, tArtikel.Id)
					.Execute();
				if(artikelkonfiggruppen != null && artikelkonfiggruppen.Count > 0)
				{
					if(artikel != null && shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.NotSupported)
					{
						throw new ArgumentException("Konfigartikel not supported");
					}
					if(artikel != null && shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.OnlyFather)
					{
						return;
					}

					artikel.IsKonfiguratorartikel = true;

					foreach(TArtikelkonfiggruppe artikelkonfiggruppe in artikelkonfiggruppen)
					{
						TKonfiggruppesprache spracheKonfigurerGruppe = TKonfiggruppesprache.GetLanguage(wawi, unicorn, shop, artikelkonfiggruppe);
						if(spracheKonfigurerGruppe != null)
						{
							// Uses a WertEigenschaft whose WawiId is the article-group link id as
							// the property. The group's language-specific name is its display
							// name.
							WertEigenschaft eigenschaft = new WertEigenschaft(){
								WawiId = artikelkonfiggruppe.Id,
								Name = spracheKonfigurerGruppe.Name
							};
								
							List<Eigenschaftswert> eigenschaftswerte = new List<Eigenschaftswert>();
							List<TKonfigitem> konfigitems = wawi.Select<TKonfigitem>()
								.Where(TKonfigitem.Columns.Konfiggruppe, artikelkonfiggruppe.Konfiggruppe)
								.OrderBy(TKonfigitem.Columns.Sort)
								.Execute();
							// Item handling matches AddMinimumKonfigartikel, except that the tax
							// class comes from the loaded tArtikel row instead of instance fields.
							foreach(TKonfigitem konfigitem in konfigitems)
							{
								TArtikel konfigitemArtikel = wawi.Select<TArtikel>()
									.Where(TArtikel.Columns.ID, konfigitem.Artikel)
									.Where(TArtikel.Columns.Aktiv, "Y")
									.ExecuteFirst();
								if(konfigitemArtikel != null)
								{
									TArtikelBeschreibung beschreibung = TArtikelBeschreibung.GetComplete(wawi, new Artikel(){ WawiId = konfigitemArtikel.Id }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), null);
									TSteuersatz steuersatz = wawi.Select<TSteuersatz>()
										.Where(TSteuersatz.Columns.Steuerklasse, tArtikel.Steuerklasse)
										.ExecuteFirst();
									decimal brutto = JtlConnector.CalcBrutto(konfigitemArtikel.VKNetto, Steuer.GetSteuer(steuersatz.Steuersatz));

									if(!konfigitem.Name)
									{
										TKonfigitemsprache konfigitemsprache = TKonfigitemsprache.GetLanguage(wawi, unicorn, shop, konfigitem);
										if(konfigitemsprache != null)
										{
											if(konfigitemsprache.Name.HasContent())
											{
												beschreibung.Name = konfigitemsprache.Name;
											}
										}
									}

									if(konfigitem.Preis)
									{
										TKundenGruppe tKundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
										if(tKundenGruppe != null)
										{
											TKonfigitempreis kp = wawi.Select<TKonfigitempreis>()
												.Where(TKonfigitempreis.Columns.Konfigitem, konfigitem.Id)
												.Where(TKonfigitempreis.Columns.Kundengruppe, tKundenGruppe.Id)
												.ExecuteFirst();
											if( kp != null)
											{
												TSteuersatz kpsteuersatz = wawi.Select<TSteuersatz>()
													.Where(TSteuersatz.Columns.Steuerzone, 1)
													.Where(TSteuersatz.Columns.Steuerklasse, kp.Steuerklasse)
													.ExecuteFirst();
												if(kpsteuersatz != null)
												{
													decimal aufpreis = kp.Preis * (Decimal.One + kpsteuersatz.Steuersatz / 100);
													brutto += aufpreis;

												}
											}
										}
									}

										
									eigenschaftswerte.Add(new Eigenschaftswert() {
										WawiId = konfigitem.Id,
										Wert = beschreibung.Name,
										Aktiv = konfigitemArtikel.Aktiv,
										Aufpreis = brutto,
										ArtNr = artikel.ArtikelNummer +konfigitemArtikel.ArtNr
									});
								}
							}
							// A property name is added only once. When two groups share a name,
							// the first group's property stays and the later group still
							// contributes its own value list.
							if(eigenschaftswerte.Count > 0)
							{
								eigenschaftsvariationen.Add(eigenschaftswerte);
								//eigenschaften in order of konfigurationguppen
								if(!artikel.EigenschaftenNamen.Any(x => x.Name.Equals(eigenschaft.Name)))
								{
									artikel.EigenschaftenNamen.Add(eigenschaft);
								}
							}
						}
					}
					if(artikel.EigenschaftenNamen.Count > 1)
					{
						List<EigenschaftBase> sortiert = artikel.EigenschaftenNamen.SortByProperty(e => e.Name);
						if(sortiert.Count == artikel.EigenschaftenNamen.Count)
						{
							artikel.EigenschaftenNamen.Clear();
							artikel.EigenschaftenNamen.AddRange(sortiert);
						}
					}

					//generate vakos
					List<VakoArtikel> vakos = GenerateVakosFromVariation(unicorn, wawi, shop, artikel, eigenschaftsvariationen, supportedFeatures);
					if(vakos != null)
					{
						foreach(VakoArtikel vakoArtikel in vakos)
						{
							//alle Eigenschaften aktiv setzen
							foreach(WertEigenschaft wertEigenschaft in vakoArtikel.Eigenschaften)
							{
								wertEigenschaft.Wert.Aktiv = true;
							}

							// Unlike the minimum variant, a combination whose VakoHash already
							// exists replaces the existing entry at the same index, so the values
							// computed last win.
							if(!artikel.VakoArtikel.Any(vako => vako.VakoHash.Equals(vakoArtikel.VakoHash)))
							{
								artikel.VakoArtikel.Add(vakoArtikel);
							}
							else
							{
								VakoArtikel vakoBereitsVorhanden = artikel.VakoArtikel.First(vako => vako.VakoHash.Equals(vakoArtikel.VakoHash));
								int index = artikel.VakoArtikel.IndexOf(vakoBereitsVorhanden);
								if(index != -1)
								{
									artikel.VakoArtikel[index] = vakoArtikel;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the default steuer.
		/// </summary>
		/// <returns>The default steuer.</returns>
		/// <param name="wawi">Waw.</param>
		/// <param name="shop">Shop.</param>
		/// <param name="artikel">Artikel.</param>
		public static Steuer GetDefaultSteuer(DatabaseConnector wawi, UShop shop, Artikel artikel)
		{
			// Databases older than JtlConnector.MinVersion use the TArtikel2 lookup. Newer ones
			// read the tax class from the article row.
			if(TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
			{
				return TArtikel2.GetDefaultSteuer(wawi, artikel);
			}
			else
			{
				try
				{
					// Any exception from the lookups is swallowed. Both an exception and a missing
					// article row fall through to Steuer.MwSt19.
					TArtikel tArtikel =wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, artikel.WawiId).ExecuteFirst();
					if(tArtikel != null)
					{
						TSteuersatz tSteuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerklasse, tArtikel.Steuerklasse).ExecuteFirst();
						// An article whose tax class has no rate row is treated as 19 percent.
						if(tSteuersatz == null)
						{
							tSteuersatz = new TSteuersatz(){Steuersatz = 19};
						}
						return Steuer.GetSteuer(tSteuersatz.Steuersatz);
					}
				}
				catch
				{
				}

				return Steuer.MwSt19;
			}
		}

		/// <summary>
		/// Extracts the number of a string
		/// </summary>
		/// <returns>The numbers.</returns>
		/// <param name="strValue">String val.</param>
		private static string ExtractNumbers(string strValue)
		{
			// Keeps every character for which char.IsNumber holds and drops everything else, so
			// "AB-12 3" gives "123". Null, empty input and input without digits all give an empty
			// string.
			string funcReturnValue = String.Empty;
			if(strValue == null)
			{
				return string.Empty;
			}

			if(strValue.Length == 0)
			{
				return string.Empty;
			}

			foreach(char c in strValue.ToCharArray())
			{
				if (char.IsNumber(c))
				{
					funcReturnValue += c.ToString();
				}
			}

			if(funcReturnValue == string.Empty)
			{
				return string.Empty;
			}
			else
			{
				return funcReturnValue;
			}
		}
		
		/// <summary>
		/// Extracts the numbers and X of a string
		/// </summary>
		/// <returns>The numbers.</returns>
		/// <param name="strValue">String val.</param>
		private static string ExtractNumbersAndX(string strValue)
		{
			string funcReturnValue = String.Empty;
			if(strValue == null)
			{
				return string.Empty;
			}
			// Upper-cases first, so a lower-case x is kept as 'X': "3-86680-192-x" gives
			// "386680192X".
			strValue = strValue.ToUpper();
			if(strValue.Length == 0)
			{
				return string.Empty;
			}

			foreach(char c in strValue.ToCharArray())
			{
				if (char.IsNumber(c) || c == 'X')
				{
					funcReturnValue += c.ToString();
				}
			}

			if(funcReturnValue == string.Empty)
			{
				return string.Empty;
			}
			else
			{
				return funcReturnValue;
			}
		}
		
		/// <summary>
		/// Builds the ean8 checksum.
		/// </summary>
		/// <returns>The sum.</returns>
		/// <param name="ean">Ean.</param>
		private static int BuildEan8Checksum(string ean)
		{
			// Expects exactly the seven data digits and returns 99 for any other count, a value
			// that can never equal a single check digit. The weights run 3,1,3,... from the left,
			// and the result is the amount that brings the sum up to a multiple of ten. For
			// example, "9638507" gives 27+6+9+8+15+0+21=86, so the check digit is 4.
			string digits = ExtractNumbers(ean);
			if(digits.Length != 7)
			{
				return 99;
			}
			int sum = 0;
			for(int i = 0; i < 7; i++)
			{
				sum = sum + (i%2 == 0 ? 3 : 1) * (int)Char.GetNumericValue(digits[i]);
			}
			sum = (10 - sum % 10) % 10;

			return sum;
		}
		
		/// <summary>
		/// Builds the upc12 checksum.
		/// </summary>
		/// <returns>The sum.</returns>
		/// <param name="upc">Upc.</param>
		private static int BuildUpc12Checksum(string upc)
		{
			// Uses the same weighting as the EAN-8 checksum, 3,1,3,... from the left, over eleven
			// digits. Any other digit count gives 99.
			string digits = ExtractNumbers(upc);
			if(digits.Length != 11)
			{
				return 99;
			}
			int sum = 0;
			for(int i = 0; i < 11; i++)
			{
				sum = sum + (i%2 == 0 ? 3 : 1) * (int)Char.GetNumericValue(digits[i]);
			}
			sum = (10 - sum % 10) % 10;

			return sum;
		}

		/// <summary>
		/// Builds the ean13 checksum.
		/// </summary>
		/// <returns>The sum.</returns>
		/// <param name="ean">Ean.</param>
		private static int BuildEan13Checksum(string ean)
		{
			// Here the weights start with 1 (i%2*2+1 gives 1,3,1,3,...). For "400638133393" the
			// sum is 89, so the check digit is 1.
			string digits = ExtractNumbers(ean);
			if(digits.Length != 12)
			{
				return 99;
			}
			int sum = 0;
			for(int i = 0; i < 12; i++)
			{
				sum = sum + (i%2*2 + 1) * (int)Char.GetNumericValue(digits[i]);
			}
			sum = (10 - sum % 10) % 10;

			return sum;
		}

		/// <summary>
		/// Builds the ean14 checksum.
		/// </summary>
		/// <returns>The sum.</returns>
		/// <param name="ean">Ean.</param>
		private static int BuildEan14Checksum(string ean)
		{
			// Uses weights 3,1,... over thirteen digits. Any other digit count gives 99.
			string digits = ExtractNumbers(ean);
			if(digits.Length != 13)
			{
				return 99;
			}
			int sum = 0;
			for(int i = 0; i < 13; i++)
			{
				sum = sum + (i%2 == 0 ? 3 : 1) * (int)Char.GetNumericValue(digits[i]);
			}
			sum = (10 - sum % 10) % 10;

			return sum;
		}

		/// <summary>
		/// Checks for valid ean.
		/// </summary>
		/// <returns><c>true</c>, if ean was checked, <c>false</c> otherwise.</returns>
		/// <param name="ean">Ean.</param>
		private static bool CheckEan(string ean)
		{
			// Null or empty input is invalid. Otherwise the code is stripped to digits, and the
			// digit count picks the scheme: 8, 12, 13 or 14 digits. Any other count is invalid.
			if(!ean.HasContent())
			{
				return false;
			}
			string digits = ExtractNumbers(ean);
			switch(digits.Length)
			{
				case 8:
					// Recomputes the check digit from all but the last digit and compares it with
					// the last digit. "96385074" is valid because its computed check digit is 4.
					return (BuildEan8Checksum(digits.Substring(0,7)) == Char.GetNumericValue(digits[7]));
				case 12:
					return (BuildUpc12Checksum(digits.Substring(0,11)) == Char.GetNumericValue(digits[11]));
				case 13:
					return (BuildEan13Checksum(digits.Substring(0,12)) == Char.GetNumericValue(digits[12]));
				case 14:
					return (BuildEan14Checksum(digits.Substring(0,13)) == Char.GetNumericValue(digits[13]));
				default: return false;					
			}
		}

		/// <summary>
		/// Builds the ISBN13 checksum.
		/// </summary>
		/// <returns>The ISB n13 checksum.</returns>
		/// <param name="isbn">Isbn.</param>
		private static string BuildIsbn13Checksum(string isbn)
		{
			// Uses the same 1,3,... weighting as the EAN-13 checksum but returns a string. Any
			// digit count other than 12 gives an empty string.
			string digits = ExtractNumbers(isbn).ToUpper();
			if(digits.Length != 12)
			{
				return string.Empty;
			}
			int sum = 0;
			for(int i = 0; i < 12; i++)
			{
				sum = sum + (i%2*2 + 1) * (int)Char.GetNumericValue(digits[i]);
			}

			// Takes ten minus the last decimal digit of the sum and maps 10 to "0". For
			// "978030640615" the sum is 93, so the check digit is "7".
			string sumstr = sum.ToString();
			int lastDigit = (int)Char.GetNumericValue(sumstr[sumstr.Length - 1]);
			int checksum = 10 - lastDigit;
			if(checksum != 10)
			{
				return checksum.ToString();
			}
			else
			{
				return "0";
			}
		}

		/// <summary>
		/// Builds the ISBN10 checksum.
		/// </summary>
		/// <returns>The ISB n10 checksum.</returns>
		/// <param name="isbn">Isbn.</param>
		private static string BuildIsbn10Checksum(string isbn)
		{
			// Expects nine characters after stripping. The weights are 1 to 9 from the left, and
			// the remainder modulo 11 is the check character, with 10 written as "X". For
			// "030640615" the sum is 145, and 145 mod 11 gives "2".
			string digits = ExtractNumbersAndX(isbn).ToUpper();
			if(digits.Length != 9)
			{
				return string.Empty;
			}
			int sum = 0;
			for(int i = 0; i < 9; i++)
			{
				sum = sum + (i+1) * (int)Char.GetNumericValue(digits[i]);
			}

			int checksum = sum % 11;
			if(checksum != 10)
			{
				return checksum.ToString();
			}
			else
			{
				return "X";
			}
		}

		#endregion

		/// <summary>
		/// Returns the date until when the special price is available
		/// </summary>
		/// <returns>The sonderpreis datum.</returns>
		/// <param name="wawi">Connection to the Wawi</param>
		/// <param name="shop">Shop to get Configuration out of</param>
		/// <param name="artikel">Article to get the special price date of</param>
		public static DateTime? GetSonderpreisDatum(DatabaseConnector wawi, UShop shop, Artikel artikel)
		{
			// Databases older than JtlConnector.MinVersion use the TArtikel2 implementation.
			if(TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
			{
				return TArtikel2.GetSonderpreisDatum(wawi, artikel);
			}

			// Reads only the first special-price row for the article. It gives a date only when
			// that row is active, has a start that is not in the future, is date-based and has an
			// end. Every other case returns null.
			TArtikelSonderpreis artikelAkuellerSonderpreis = wawi.Select<TArtikelSonderpreis>()
				.Where(TArtikelSonderpreis.Columns.Artikel, artikel.WawiId)
				.ExecuteFirst();

			if(artikelAkuellerSonderpreis == null)
			{
				return null;
			}

			//Sonderpreis aktiv
			if(!artikelAkuellerSonderpreis.Aktiv)
			{
				return null;
			}

			//Sonderpreis vorhanden
			if(!artikelAkuellerSonderpreis.Start.HasValue)
			{
				return null;
			}

			//Sonderpreis bereits bis heute aktiv?
			if(artikelAkuellerSonderpreis.Start.HasValue && artikelAkuellerSonderpreis.Start.GetValueOrDefault() > DateTime.Now)
			{
				return null;
			}

			//Sonderpreis auf Datumsbasis
			if(!artikelAkuellerSonderpreis.IstDatum)
			{
				return null;
			}

			//if no ende is set
			if(!artikelAkuellerSonderpreis.Ende.HasValue)
			{
				return null;
			}


			//Set Ende Datum to the End of the day
			DateTime tmp = artikelAkuellerSonderpreis.Ende.Value;
			tmp = tmp.AddDays(1);
			return tmp.AddSeconds(-1);
		}

		/// <summary>
		/// Returns the Netto Sonderpreis for a given Article when active otherwise returns 0
		/// </summary>
		/// <returns>The netto sonderpreis.</returns>
		/// <param name="wawi">Wawi.</param>
		/// <param name="unicorn">Unicorn.</param>
		/// <param name="shop">Shop.</param>
		/// <param name="artikel">Artikel.</param>
		/// <param name="shopId">Shop ID.</param>
		public static decimal GetNettoSonderpreis(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, int shopId)
		{
			if(TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
			{
				return TArtikel2.GetNettoSonderpreis(wawi, unicorn, shop, artikel);
			}

			// The flag starts true and each failed condition clears it. A zero result means no
			// special price applies, not a price of zero.
			bool isSonderpreisActive = true;

			TArtikelSonderpreis artikelAkuellerSonderpreis = wawi.Select<TArtikelSonderpreis>()
				.Where(TArtikelSonderpreis.Columns.Artikel, artikel.WawiId)
				.ExecuteFirst();

			if(artikelAkuellerSonderpreis == null)
			{
				return Decimal.Zero;
			}

			//Sonderpreis aktiv
			if(artikelAkuellerSonderpreis.Aktiv)
			{
				//Sonderpreis vorhanden
				if(!artikelAkuellerSonderpreis.Start.HasValue || artikelAkuellerSonderpreis.Start.GetValueOrDefault() > DateTime.Now)
				{
					isSonderpreisActive = false;
				}
				else
				{
					//Sonderpreis auf Datumsbasis
					if(artikelAkuellerSonderpreis.IstDatum && artikelAkuellerSonderpreis.Ende.HasValue && artikelAkuellerSonderpreis.Ende.GetValueOrDefault().AddDays(1).AddSeconds(-1) < DateTime.Now)
					{
						isSonderpreisActive = false;
					}

					//Sonderpreis auf Anzahlbasis
					if(artikelAkuellerSonderpreis.IstAnzahl)
					{
						int anzahl = artikelAkuellerSonderpreis.Anzahl;
						if(artikel.LagerbestandWawi < anzahl)
						{
							isSonderpreisActive = false;
						}
					}
				}
			}
			else
			{
				isSonderpreisActive = false;
			}
			
			if(isSonderpreisActive)
			{
				TKundenGruppe tKundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);

				// If no tKundenGruppe would return 0
				if(tKundenGruppe == null)
				{
					return Decimal.Zero;
				}

				// Reads the net price for the special-price row, the given shopId and the
				// article's customer group. A missing group or price row also gives zero.
				TSonderpreise sonderpreise = wawi.Select<TSonderpreise>()
					.Where(TSonderpreise.Columns.ID, artikelAkuellerSonderpreis.Id)
					.Where(TSonderpreise.Columns.Shop, shopId)
					.Where(TSonderpreise.Columns.KundenGruppe, tKundenGruppe.Id)
					.ExecuteFirst();

				if(sonderpreise == null)
				{
					return Decimal.Zero;
				}

				return sonderpreise.NettoPreis;
			}

			return Decimal.Zero;
		}

		/// <summary>
		/// Multiplies the net amount by one plus the rate divided by 100. The configurator methods
		/// above call JtlConnector.CalcBrutto, not this method.
		/// </summary>
		private static decimal CalcBrutto(decimal netto, Steuer steuer)
		{
			decimal steuerFactor = (steuer.Satz / 100) + 1;
			decimal brutto = netto * steuerFactor;
			return brutto;
		}
	}
}
