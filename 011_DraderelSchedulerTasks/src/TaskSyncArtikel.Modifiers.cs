/*
 * Prepares articles for a marketplace sync and decides whether they may be sent. ApplyModifier
 * caps stock and cleans descriptions, may prepend a summary of the variants, and then either
 * renders the shop template with licence HTML and returns, or converts the description to plain
 * text. ApplyAddons fills the article's languages and currencies and runs the configured addons.
 * Assert runs the marketplace's base checks and then its article checks, and either calls onValid
 * or records the errors against the article or variant. ErrorsHandled reads the stored error codes
 * to decide whether a failed item may be retried. Equals, GetHashCode and Collides let tasks for
 * the same shop and split match when their sync types collide.
 */
using System;
using System.Linq;
using Draderel.Marketplace;
using Draderel.Common.Enums;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common;
using Draderel.Common.Interface;
using Draderel.Utils;
using System.Collections.Generic;
using Draderel.Common.Utils;
using Draderel.Common.Exceptions;
using Draderel.Licence;
using Draderel.Addon;

namespace Draderel.Scheduler.Tasks
{
	public partial class TaskSyncArtikel : TaskArtikel
	{
		/// <summary>
		/// The quick flag is only used in the log and job text here. The steps run in a fixed
		/// order: stock capping, description cleanup, variant summary, and then either the HTML
		/// path or the plain-text path.
		/// </summary>
		protected void ApplyModifier(Artikel artikel, bool quick = false) {
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			Log.Verbose("ApplyModifier({0}, {1})", artikel, quick);
			SetJob(string.Format("ApplyModifier({0}, {1})", artikel, quick));
			// A per-article MaxMenge of 0 means no article cap, so the shop-wide MaximumStock is
			// used instead.
			long maxMenge = SettingsConnector.LoadSettings(this.unicorn, marketplace.Shop, artikel).MaxMenge;
			// Example: MaximumStock 50, Lagerbestand 80, GlobalPuffer 5, ArtikelPuffer null gives
			// LagerbestandWawi = 50 + 5 + 0 = 55. The buffers are added on top of the cap.
			if(maxMenge == 0 && shopSettings.MaximumStock > 0 && artikel.Lagerbestand > shopSettings.MaximumStock) {
				artikel.LagerbestandWawi = shopSettings.MaximumStock + artikel.GlobalPuffer + (artikel.ArtikelPuffer ?? 0);
			}
			// Only one of the two caps can apply, because the first one needs maxMenge to be 0.
			if(maxMenge > 0 && artikel.Lagerbestand > maxMenge) {
				artikel.LagerbestandWawi = maxMenge + artikel.GlobalPuffer + (artikel.ArtikelPuffer ?? 0);
			}
			// Newlines are removed only when markup is still present after tidying, so plain-text
			// descriptions keep their line breaks.
			artikel.Beschreibung = HtmlUtils.TidyHtml(artikel.Beschreibung, true);
			if(HtmlUtils.ContainsHtml(artikel.Beschreibung)) {
				artikel.Beschreibung = TextUtils.RemoveNewLines(artikel.Beschreibung);
			}
			if(artikel.Beschreibungen != null) {
				// The result goes into a new dictionary instead of changing the one being
				// enumerated. Null values are kept so that every language key survives.
				Dictionary<Sprache, string> beschreibungen = new Dictionary<Sprache, string>();
				foreach(var desc in artikel.Beschreibungen) {
					if(desc.Value == null) {
						beschreibungen.Add(desc.Key, null);
						continue;
					}
					var temp = HtmlUtils.TidyHtml(desc.Value, true);
					beschreibungen.Add(desc.Key, (HtmlUtils.ContainsHtml(temp) ? TextUtils.RemoveNewLines(temp) : temp));
				}
				artikel.Beschreibungen = beschreibungen;
			}
			bool novakoChildListing = false;
			// A missing, empty or unparsable flag leaves this false. Parse errors are logged and
			// are not thrown.
			if(artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("novakochildlisting")) {
				try {
					if(artikel.FunktionsAttribute["novakochildlisting"].HasContent()) {
						novakoChildListing = artikel.FunktionsAttribute["novakochildlisting"].DecodeBool(false);
					}
				}
				catch(Exception ex) {
					Log.Warning(ex);
				}
			}
			if(artikel.IsVako) {
				// The summary is added only when variants can be listed as their own articles,
				// child listing is turned off for the shop or for this article, and
				// NoVakoChildListingDescAdd is set.
				if(marketplace.Supports(Features.variante_mit_eigener_artikelnummer) || (marketplace.Supports(Features.ManualEmulatedVakos) && shopSettings.ForceEmulatedVakos)) {
					if((shopSettings.NoVakoChildListing && shopSettings.NoVakoChildListingDescAdd) || (novakoChildListing && shopSettings.NoVakoChildListingDescAdd)) {
						string variantText = string.Empty;
						if(artikel.VakoArtikel != null) {
							foreach(var variant in artikel.VakoArtikel) {
								bool firstProperty = true;
								var info = string.Empty;
								// Builds a line like "Name: Wert | Name: Wert". Properties with a
								// blank name or value are skipped, and an exception on one
								// property is ignored.
								foreach(var eigenschaft in variant.Eigenschaften) {
									try {
										if(eigenschaft.Name.Trim().HasContent() && eigenschaft.Wert != null && eigenschaft.Wert.Wert.Trim().HasContent()) {
											info += (string.Format("{0}{1}: {2}", (!firstProperty ? " | " : string.Empty), eigenschaft.Name, eigenschaft.Wert.Wert));
											firstProperty = false;
										}
									}
									catch { }
								}
								try {
									if(!info.Trim().HasContent()) {
										continue;
									}
								}
								catch { }
								try {
									// A surcharge is appended only when the variant costs more
									// than 0.01 above the parent. Example: parent 10.00, variant
									// 12.50 appends " (label: 2.50 currency)".
									if(info.Trim().HasContent() && variant.FinalPreis > (artikel.FinalPreis + 0.01M)) {
										info += string.Format(" ({0}: {1} {2})", Constants.Aufpreis, (variant.FinalPreis - artikel.FinalPreis).ToString("F"), artikel.OriginalWaehrung);
									}
								}
								catch { }
								try {
									if(info.Trim().HasContent()) {
										// Each variant starts on its own HTML line, and variants
										// without any info text add nothing.
										variantText += "<br />";
										variantText += info.Trim();
									}
								}
								catch { }
							}
						}
						try {
							if(variantText.Trim().HasContent()) {
								// The German entry is prefixed only when it already has content,
								// so an empty translation is not filled with the variant list
								// alone.
								artikel.Beschreibung = Constants.ArtikelHatVarianten + variantText + "<br /><br />" + artikel.Beschreibung;
								if(artikel.Beschreibungen != null && artikel.Beschreibungen.ContainsKey(Sprache.Deutsch) && artikel.Beschreibungen[Sprache.Deutsch].HasContent()) {
									artikel.Beschreibungen[Sprache.Deutsch] = Constants.ArtikelHatVarianten + variantText + "<br /><br />" + artikel.Beschreibungen[Sprache.Deutsch];
								}
							}
						}
						catch { }
					}
				}
			}
			// This path ends with the return below, so HTML descriptions never reach the
			// plain-text conversion at the end of the method.
			if(marketplace.Supports(Features.SupportsHtml) || marketplace.Supports(Features.only_allowed_html_tags)) {
				if(!shopSettings.NoHtml) {
					template = UTemplate.GetTemplate(unicorn, marketplace.Shop);
					if(template != null) {
						// Allowed is false when the marketplace only accepts a restricted tag list
						// rather than general HTML.
						template.Allowed = marketplace.Supports(Features.SupportsHtml);
						try {
							// If rendering fails, the tidied description from above is kept.
							artikel.Beschreibung = template.GetDescription(artikel).ExtractBody().StripTagsExtension(marketplace.DisallowedTags, marketplace.OnlyAllowedTags).Trim();
						}
						catch(Exception ex) {
							Log.Warning(ex);
						}
					}
					if(!marketplace.Supports(Features.url_ohne_html)) {
						// The licence comment is added unless the marketplace has url_ohne_html.
						artikel.Beschreibung = Lic.PrepareCommentHtml(licence, artikel.Beschreibung, Sprache.Deutsch);
						try {
							if(artikel.Beschreibungen != null && artikel.Beschreibungen.Count > 0) {
								Dictionary<Sprache, string> beschreibungen = new Dictionary<Sprache, string>();
								foreach(var desc in artikel.Beschreibungen) {
									try {
										beschreibungen[desc.Key] = Lic.PrepareCommentHtml(licence, desc.Value, desc.Key);
									}
									catch(Exception ex) {
										Log.Warning(ex);
									}
								}
								// The translated set replaces the original only if every language
								// succeeded. One failure keeps all the old texts.
								if(beschreibungen.Count > 0 && beschreibungen.Count == artikel.Beschreibungen.Count) {
									artikel.Beschreibungen = beschreibungen;
								}
							}
						}
						catch(Exception ex) {
							Log.Warning(ex);
						}
					}
					return;
				}
			}
			// Reached when HTML is unsupported or disabled for the shop, and uses the plain
			// licence comment.
			if(!marketplace.Supports(Features.url_ohne_html)) {
				artikel.Beschreibung = Lic.PrepareCommentPlain(licence, artikel.Beschreibung, Sprache.Deutsch);
				try {
					if(artikel.Beschreibungen != null && artikel.Beschreibungen.Count > 0) {
						Dictionary<Sprache, string> beschreibungen = new Dictionary<Sprache, string>();
						foreach(var desc in artikel.Beschreibungen) {
							try {
								beschreibungen[desc.Key] = Lic.PrepareCommentPlain(licence, desc.Value, desc.Key);
							}
							catch(Exception ex) {
								Log.Warning(ex);
							}
						}
						if(beschreibungen.Count > 0 && beschreibungen.Count == artikel.Beschreibungen.Count) {
							artikel.Beschreibungen = beschreibungen;
						}
					}
				}
				catch(Exception ex) {
					Log.Warning(ex);
				}
			}
			// All the spellings of br become CRLF and each closing p is followed by CRLF, so
			// paragraph breaks survive when the remaining tags are stripped.
			artikel.Beschreibung = artikel.Beschreibung.Replace("<br>", "\r\n").Replace("< br>", "\r\n").Replace("<br >", "\r\n").Replace(" <br >", "\r\n").Replace("<br/>", "\r\n").Replace("<br/ >", "\r\n").Replace("<br />", "\r\n").Replace("<br / >", "\r\n").Replace("</p>", "</p>\r\n").Replace("< /p>", "</p>\r\n").StripHtmlExtension(false);
		}

		/// <summary>
		/// Allowed languages are the marketplace's languages minus the shop's disallowed ones. If
		/// building that list throws, the full marketplace list is used instead.
		/// </summary>
		protected void ApplyAddons(Artikel artikel, bool quick) {
			// we need to get the supported languages on base of the selected language, the disallowed ones and the supported ones by the marketplace
			List<Sprache> allowedLanguages = new List<Sprache>();
			try {
				foreach(var language in marketplace.SupportedLanguages) {
					allowedLanguages.Add(language);
				}
				try {
					foreach(var disallowedLanguage in shopSettings.DisallowedLanguages) {
						if(allowedLanguages.Contains(disallowedLanguage)) {
							allowedLanguages.Remove(disallowedLanguage);
						}
					}
				}
				catch(Exception ex) {
					Log.Warning(ex);
					allowedLanguages = marketplace.SupportedLanguages;
				}
			}
			catch(Exception ex) {
				Log.Warning(ex);
				allowedLanguages = marketplace.SupportedLanguages;
			}
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			Log.Verbose("ApplyAddons({0}, {1})", artikel, quick);
			SetJob(string.Format("ApplyAddons({0}, {1})", artikel, quick));
			// The languages and currencies are appended to whatever the article already holds.
			artikel.SupportedLanguages.AddRange(allowedLanguages);
			artikel.SupportedWaehrungen.AddRange(marketplace.SupportedWaehrungen);
			try {
				// The catalogue, EAN portal, text-spinning and translator addons are skipped here.
				// In quick mode only addons marked Quick run. A failing addon is logged and the
				// loop moves on to the next one.
				foreach(var addon in addons) {
					ProcessUtilsSettings.CheckAndThrottleCPU();
					if(addon is Addon.Katalogdaten.unicornEAN.EanPortalCollector) {
						continue;
					}
					if(addon is Addon.Katalogdaten.KatalogDatenConnector) {
						continue;
					}
					if(addon is Addon.TextSpinning.ASW2.TextSpinner) {
						continue;
					}
					if(addon is Addon.Translator.GoogleTranslator) {
						continue;
					}
					if(quick && !addon.Quick) {
						continue;
					}
					try {
						Log.Verbose("{0}.Apply({1})", addon.GetType().Name, artikel);
						SetJob(string.Format("{0}.Apply({1})", addon.GetType().Name, artikel));
						addon.Apply(wawi, unicorn, artikel);
					}
					catch(Exception ex) {
						Log.Error(ex);
					}
				}
			}
			catch(Exception ex) {
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Returns whether the condition behind a stored error code looks resolved, so the article
		/// may be retried. Codes 14024, 52012 and 52013, and any code not listed, always return
		/// true.
		/// </summary>
		private bool HandleError(Artikel artikel, long errorCode) {
			if(errorCode == 14024) {
				return true;
			}
			if(errorCode == 52012) {
				return true;
			}
			if(errorCode == 52013) {
				return true;
			}
			if(errorCode == 11017) {
				return artikel.Ean.HasContent();
			}
			if(errorCode == 13012) {
				// Example: UVP 20 and Preis 15 returns true, and UVP 0 returns true. UVP 12 with
				// Preis 15 returns false.
				return artikel.PreisUvp <= 0M || artikel.PreisUvp > artikel.Preis;
			}
			if(errorCode == 11012) {
				return artikel.PortalId.HasContent();
			}
			if(errorCode == 11020) {
				// True only if at least one assigned category is active.
				return artikel.Kategorien != null && artikel.Kategorien.Count((k) => { return k.Aktiv; }) > 0;
			}
			if(errorCode == 11021) {
				return !UArtikel.EanExists(unicorn, Shop, artikel);
			}
			if(errorCode == 11051) {
				return artikel.ArtikelGewicht > 0;
			}
			if(errorCode == 11052) {
				return artikel.Isbn.HasContent();
			}
			return true;
		}

		/// <summary>
		/// Items with two or fewer stored errors are always retried. Above that, every stored code
		/// must pass both the marketplace check and the local check, and the first failing code
		/// returns false.
		/// </summary>
		private bool ErrorsHandled(DatabaseConnector unicorn, Draderel.Common.Database.Unicorn.UShop shop, Artikel artikel) {
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			var uDbArtikel = UArtikel.GetOrCreate(unicorn, shop, artikel);
			if(uDbArtikel.ErrorCount <= 2) {
				return true;
			}
			foreach(long errorCode in uDbArtikel.ErrorCodes) {
				if(!(marketplace.HandleError(artikel, errorCode))) {
					return false;
				}
				if(!(HandleError(artikel, errorCode))) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// For variants only the marketplace's check is consulted, with the same threshold of two
		/// errors.
		/// </summary>
		private bool ErrorsHandled(DatabaseConnector unicorn, Draderel.Common.Database.Unicorn.UShop shop, VakoArtikel vako) {
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			var uDbVariant = UVariant.GetOrCreate(unicorn, shop, vako);
			if(uDbVariant.ErrorCount <= 2) {
				return true;
			}
			foreach(long errorCode in uDbVariant.ErrorCodes) {
				if(!(marketplace.HandleError(vako, errorCode))) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Always true, so for categories only the marketplace's check decides.
		/// </summary>
		private bool HandleError(Draderel.Common.Interface.Kategorie kategorie, long errorCode) {
			return true;
		}

		/// <summary>
		/// Categories have no error-count threshold. Every stored code is checked even after a
		/// single failure.
		/// </summary>
		private bool ErrorsHandled(DatabaseConnector unicorn, Draderel.Common.Database.Unicorn.UShop shop, Draderel.Common.Interface.Kategorie kategorie) {
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			var uDbKategorie = UKategorie.GetOrCreate(unicorn, shop, kategorie);
			foreach(long errorCode in uDbKategorie.ErrorCodes) {
				if(!(marketplace.HandleError(kategorie, errorCode))) {
					return false;
				}
				if(!(HandleError(kategorie, errorCode))) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checking happens in two stages. The article checks run only after the base checks pass
		/// with no errors, and the failures of either stage are stored through UVariant or
		/// UArtikel.
		/// </summary>
		protected void Assert<T>(DatabaseConnector unicorn, T t, Action<T> onValid) where T : Artikel {
			bool novakoChildListing = false;
			if(t.FunktionsAttribute != null && t.FunktionsAttribute.ContainsKey("novakochildlisting")) {
				try {
					if(t.FunktionsAttribute["novakochildlisting"].HasContent()) {
						novakoChildListing = t.FunktionsAttribute["novakochildlisting"].DecodeBool(false);
					}
				}
				catch(Exception ex) {
					Log.Warning(ex);
				}
			}
			// A parent with variants whose children are listed separately is handed to onValid
			// here and skips the checks below.
			if(t.VakoArtikel.Count > 0 && !(t is VakoArtikel)) {
				if(marketplace.Supports(Features.variante_mit_eigener_artikelnummer) || (marketplace.Supports(Features.ManualEmulatedVakos) && shopSettings.ForceEmulatedVakos)) {
					if(!shopSettings.NoVakoChildListing && !novakoChildListing) {
						onValid(t);
						return;
					}
				}
			}
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			bool ok;
			List<ItemError> errors = new List<ItemError>();
			string errorString = string.Empty;
			List<long> errorCodes = new List<long>();
			// An exception while checking counts as a failure and is stored as ErrorOnAsserting,
			// with the exception text as the message.
			try {
				errors = t.Assert(marketplace.AssertBase());
				errorString = errors.Map(err => { return err.Message; }).Implode("; ");
				errorCodes = errors.Map(err => { return err.Code; });
				ok = true;
			}
			catch(Exception ex) {
				Log.Warning(ex);
				ok = false;
				errorString = ex.ToString();
				errorCodes.Add(ItemError.Sonstiges.ErrorOnAsserting.Code);
			}
			if(ok && errors.Count == 0) {
				if(!t.PortalId.HasContent()) {
					// The fallback id is made only when no PortalId exists. A failure is logged as
					// a warning and does not stop the check.
					ExceptionUtils.DoCatched(() => { t.PortalFallbackId = marketplace.CreateShopId(t); }, false, Draderel.Common.Logging.Log.LogLevel.Warning);
				}
				try {
					errors = t.Assert(marketplace.AssertArtikel());
					errorString = errors.Map(err => { return err.Message; }).Implode("; ");
					errorCodes = errors.Map(err => { return err.Code; });
				}
				catch(Exception ex) {
					Log.Warning(ex);
					errorString = ex.ToString();
					errorCodes.Add(ItemError.Sonstiges.ErrorOnAsserting.Code);
				}
				if(errors.Count == 0) {
					onValid(t);
				}
				else {
					// The test uses the generic type T rather than the runtime type, so a
					// VakoArtikel passed as Artikel is recorded through UArtikel.
					if(typeof(VakoArtikel).IsAssignableFrom(typeof(T))) {
						UVariant.Error(unicorn, marketplace.Shop, t as VakoArtikel, ErrorValue.AssertError, errorString, errorCodes);
						Log.Transaction("Assert error: variant/vako {0}", t);
					}
					else {
						UArtikel.Error(unicorn, marketplace.Shop, t, ErrorValue.AssertError, errorString, errorCodes);
						Log.Transaction("Assert error: artikel {0}", t);
					}
				}
			}
			else {

				if(typeof(VakoArtikel).IsAssignableFrom(typeof(T))) {
					UVariant.Error(unicorn, marketplace.Shop, t as VakoArtikel, ErrorValue.AssertError, errorString, errorCodes);
					Log.Transaction("Assert error: variant/vako {0}", t);
				}
				else {
					UArtikel.Error(unicorn, marketplace.Shop, t, ErrorValue.AssertError, errorString, errorCodes);
					Log.Transaction("Assert error: artikel {0}", t);
				}
			}
		}

		/// <summary>
		/// The variant overload runs only the base checks. It has no exception handling, so a
		/// throwing check reaches the caller.
		/// </summary>
		protected void Assert(DatabaseConnector unicorn, Artikel artikel, VakoArtikel vakoArtikel, Action<VakoArtikel> onValid) {
			CheckForInterruptFlag();
			ProcessUtilsSettings.CheckAndThrottleCPU();
			var errors = vakoArtikel.Assert(marketplace.AssertBase());
			var errorString = errors.Map(err => { return err.Message; }).Implode("; ");
			var errorCodes = errors.Map(err => { return err.Code; });
			if(errors.Count == 0) {
				onValid(vakoArtikel);
			}
			else {
				UVariant.Error(unicorn, marketplace.Shop, vakoArtikel, ErrorValue.AssertError, errorString, errorCodes);
				Log.Transaction("Assert error on {0}: {1}", vakoArtikel, errorString);
			}
		}

		/// <summary>
		/// Two tasks match only if the base comparison holds and their sync types collide. A
		/// different sync type alone does not make them unequal.
		/// </summary>
		public override bool Equals(object obj) {
			TaskSyncArtikel other = obj as TaskSyncArtikel;
			if(other == null) {
				return false;
			}
			if(!(base.Equals(obj))) {
				return false;
			}
			if(!(Collides(this.syncType, other.SyncType))) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// The check is run both ways so that the result is symmetric. Example:
		/// ArtikelErstellenUndAendern collides with every type, while two other distinct types
		/// never collide.
		/// </summary>
		private bool Collides(Draderel.Common.Enums.SyncType a, Draderel.Common.Enums.SyncType b) {
			return (CollidesWith(a, b) || CollidesWith(b, a));
		}

		private bool CollidesWith(Draderel.Common.Enums.SyncType a, Draderel.Common.Enums.SyncType b) {
			return (a == b || a == Draderel.Common.Enums.SyncType.ArtikelErstellenUndAendern || b == Draderel.Common.Enums.SyncType.ArtikelErstellenUndAendern);
		}

		/// <summary>
		/// The sync type is left out of the hash, so tasks that match through colliding types still
		/// get the same hash.
		/// </summary>
		public override int GetHashCode() {
			return new List<object>(new object[] {
				this.GetType().Name, 
				this.shop.Marketplace,
				this.shop.Id, 
				this.split.Modulo, 
				this.split.Id
			}).Implode(":").GetHashCode();
		}

		/// <summary>
		/// Example output: "TaskSyncArtikel [ArtikelErstellenUndAendern] (id % 4 = 1)".
		/// </summary>
		public override string ToString() {
			return string.Format("{0} [{1}] (id % {2} = {3})", this.GetType().Name, this.syncType, this.split.Modulo, this.split.Id);
		}
	}
}
