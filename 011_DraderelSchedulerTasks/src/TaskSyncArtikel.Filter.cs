/*
 * Decides whether an article, with its variation children and parents, is active for a
 * marketplace, and keeps cross-selling links and attributes in line with the local store. The
 * static FilterInactive fills in missing parent categories, runs every configured filter and
 * resolves parent categories under the shop's root category. It then derives the active flag, with
 * a reason when inactive, and hands the article to exactly one of two callbacks. The other methods
 * compare local records against the Wawi or the article's current lists, then add or delete on the
 * marketplace. Marketplace success callbacks update or remove the local records, and error
 * callbacks record or log the failure.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Utils;

namespace Draderel.Scheduler.Tasks
{
	public partial class TaskSyncArtikel : TaskArtikel
	{
		public static void FilterInactive<T>(T t, Action<T> onActive, Action<T> onInActive, DatabaseConnector unicorn, DatabaseConnector wawi, MarketplaceConnector marketplace, ShopSettings shopSettings, UShop shop, List<FilterArtikel> filterArtikelList) where T : Artikel
		{
			try
			{
				// Categories are loaded for the parent only when it has none, so later steps that
				// read the parent's categories have data; failures are only logged and filtering
				// continues.
				if (t.Parent != null)
				{
					if (t.Parent.Kategorien == null || t.Parent.Kategorien.Count == 0)
					{
						TKategorie.AddKategorien(wawi, unicorn, t, shop, t.Parent, shopSettings);
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e.Message);
			}

			// Filters run in list order and mutate the article in place before any activity
			// decision below reads it.
			foreach (FilterArtikel filter in filterArtikelList)
			{
				ProcessUtilsSettings.CheckAndThrottleCPU();
				filter.Apply(t);
			}
			long RootCategoryId = shopSettings.RootKategorie;
			// A configured root that no longer exists in the Wawi is reset to 0 and saved, so
			// later runs skip this check. The local value is zeroed even if saving fails, so
			// category resolution below is skipped in this run.
			if (TKategorie.Exists(wawi, RootCategoryId) == false)
			{
				try
				{
					Log.Warning("Removed not existing root category with id: " + RootCategoryId);
					shopSettings.RootKategorie = 0;
					SettingsConnector.SaveSettings(unicorn, "TaskSyncArtikel", shop, shopSettings, true);
				}
				catch (Exception e)
				{
					Log.Warning(e);
				}
				RootCategoryId = 0;
			}

			// With a root set, every category of the article, its parent, each variation child and
			// each child's parent gets its parent category loaded before CheckRoot compares
			// against a category that carries only the root id.
			if (RootCategoryId > 0)
			{
				t.Kategorien.ForEach(delegate (Kategorie kategorie)
				{
					kategorie.OberKategorie = TKategorie.LoadOberkat(wawi, unicorn, shop, kategorie.WawiId, shopSettings);
				});
				if (t.Parent != null && t.Parent.Kategorien != null)
				{
					t.Parent.Kategorien.ForEach(delegate (Kategorie kategorie)
					{
						kategorie.OberKategorie = TKategorie.LoadOberkat(wawi, unicorn, shop, kategorie.WawiId, shopSettings);
					});
				}
				if (t.VakoArtikel != null)
				{
					foreach (VakoArtikel item in t.VakoArtikel)
					{
						if (item.Kategorien != null)
						{
							item.Kategorien.ForEach(delegate (Kategorie kategorie)
							{
								kategorie.OberKategorie = TKategorie.LoadOberkat(wawi, unicorn, shop, kategorie.WawiId, shopSettings);
							});
						}
						if (item.Parent != null && item.Parent.Kategorien != null)
						{
							item.Parent.Kategorien.ForEach(delegate (Kategorie kategorie)
							{
								kategorie.OberKategorie = TKategorie.LoadOberkat(wawi, unicorn, shop, kategorie.WawiId, shopSettings);
							});
						}
					}
				}
				t.CheckRoot(new Kategorie
				{
					WawiId = RootCategoryId
				});
				// Iterates over an array copy of the categories, not the live list.
				foreach (Kategorie kategorie in t.Kategorien.ToArray())
				{
					if (!kategorie.Aktiv && UKategorie.UpdateFromWawiId(unicorn, marketplace.Shop, kategorie))
					{
						Log.Verbose("holla die waldfee!");
					}
				}
			}
			// Runs only for an article already active with at least one category: one active
			// category keeps it active. For example, categories [inactive, active] give true,
			// while [inactive, inactive] give false plus the reason text.
			if (t.Kategorien != null && t.Kategorien.Count > 0 && t.Aktiv)
			{
				t.MultiAktiv.ValueWawi = false;
				foreach (Kategorie kategorie in t.Kategorien)
				{
					if (kategorie.Aktiv)
					{
						t.MultiAktiv.ValueWawi = true;
						break;
					}
				}

				if (!t.MultiAktiv.ValueWawi)
				{
					t.InactiveReason = "Artikel hat nur inaktive Kategorien";
				}
			}
			// The checks from here set ValueFinal to false and overwrite InactiveReason, so when
			// several fail the last one's reason is kept; an article with no active children and a
			// future release date reports the release-date reason.
			if (marketplace != null && t.IsKonfiguratorartikel && !marketplace.Supports(Common.Enums.Features.Konfiguratorartikel) && shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.UnternehmenKindimShop)
			{
				t.MultiAktiv.ValueFinal = false;
				t.InactiveReason = "Marktplatz unterstützt keine Konfiguratorartikel";
			}
			if (t.VakoArtikel.Count > 0)
			{
				if (!t.VakoArtikel.Exists((VakoArtikel v) => v.Aktiv))
				{
					t.MultiAktiv.ValueFinal = false;
					t.InactiveReason = "Artikel ist Vaterartikel, aber hat keine aktive Kinder";
				}
			}
			if (t.ErscheinungsDatum.HasValue && t.ErscheinungsDatum > DateTime.Now && !marketplace.Supports(Common.Enums.Features.Erscheinungsdatum))
			{
				t.MultiAktiv.ValueFinal = false;
				t.InactiveReason = "Marktplatz unterstützt kein zukünftiges Erscheinungsdatum";
			}
			// The callbacks are mutually exclusive, and each article reaches exactly one of them.
			if (t.Aktiv)
			{
				Log.Transaction("Active: artikel {0}", t);
				onActive(t);
			}
			else
			{
				Log.Transaction("Inactive: artikel {0}", t);
				onInActive(t);
			}
		}

		/// <summary>
		/// Instance overload: it takes the connectors and settings from the task's fields and loads
		/// the filter list again on every call.
		/// </summary>
		protected void FilterInactive<T>(T t, Action<T> onActive, Action<T> onInActive) where T : Artikel
		{
			CheckForInterruptFlag();
			
			ProcessUtilsSettings.CheckAndThrottleCPU();

			FilterInactive(t, onActive, onInActive, unicorn, wawi, marketplace, shopSettings, Shop, UFilterArtikel.Get(unicorn, marketplace.Shop));
		}

		protected void CheckDeletedArtikel()
		{
			CheckForInterruptFlag();

			ProcessUtilsSettings.CheckAndThrottleCPU();

			// Only records whose status is Uploaded are checked against the Wawi.
			UArtikel.ForAll(unicorn, marketplace.Shop, delegate(UArtikel uArtikel)
            {
                ProcessUtilsSettings.CheckAndThrottleCPU();

                Artikel artikel = uArtikel.ToArtikel();
				
				// Records missing from the Wawi are deleted on the marketplace. The local record
				// is removed only in the success callback; failures go to CouldNotDelete.
				if (!jtl.Exists(wawi, unicorn, artikel))
				{
					if (marketplace.Supports(Common.Enums.Features.MarktplatzMitPrefixLoeschung))
					{
						// Replace removes every occurrence of the prefix in ShopId, not only a
						// leading one.
						artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
					}

					marketplace.DeleteeArtikel(artikel, delegate (string deleted)
					{
						UArtikel.Delete(unicorn, marketplace.Shop, artikel);
					}, delegate (List<ItemError> error)
					{
						CouldNotDelete(artikel, error);
					});
				}
			}, new StatusValue[1] { StatusValue.Uploaded });
		}

        private void CheckCrossselling(Artikel artikel)
		{
			Log.Verbose("CheckCrossselling({0})", artikel);
			SetJob($"CheckCrossselling({artikel})");

			// The hash stays empty when the marketplace supports ArtikelProPreisHash, and that
			// empty string is what gets stored on success.
			string hashNew = string.Empty;

			if (!marketplace.Supports(Common.Enums.Features.ArtikelProPreisHash))
			{
				hashNew = HashUtils.CalculateUnicornHash(artikel);
			}

			foreach (CrossSelling crossArtikel in artikel.ArtikelQuerverkaufe)
			{
				SetJob($"Check CrossSelling for artikel {artikel} (Cross: {crossArtikel})");

				ProcessUtilsSettings.CheckAndThrottleCPU();

				UArtikel.FilterNew(unicorn, marketplace.Shop, artikel, crossArtikel, delegate (CrossSelling add)
				{
					// Targets not yet uploaded are not sent, so a link to them is only created
					// once the target itself has been uploaded.
					if (add.IsUploaded)
					{
						marketplace.AdddCrossselling(artikel, add, delegate (string ignore)
						{
							UArtikel.Success(unicorn, marketplace.Shop, artikel, crossArtikel, hashNew, true);

							SetJob($"Successfully addet CrossSelling for artikel {artikel} (Cross: {crossArtikel})");

							Log.Verbose("Successfully addet CrossSelling for artikel {0} (Cross: {1})", artikel, crossArtikel);
						}, delegate (List<ItemError> errors)
						{
							UArtikel.Error(unicorn, marketplace.Shop, artikel, crossArtikel, errors, false);

							SetJob($"Error on adding CrossSelling for artikel {artikel} (Cross: {crossArtikel}): {errors.AsString()}");

							Log.Verbose("Error on adding CrossSelling for artikel {0} (Cross: {1}): {2}", artikel, crossArtikel, errors.AsString());
						});
					}
				});
			}

			// Compares stored links against the article's current list and deletes the missing
			// ones on the marketplace, dropping the local record only after the marketplace
			// confirms.
			UArtikel.FilterDeleted(unicorn, marketplace.Shop, artikel, artikel.ArtikelQuerverkaufe, delegate (CrossSelling delete)
			{
				marketplace.DeleteeCrossselling(artikel, delete, delegate (string shopId)
				{
					UArtikel.Delete(unicorn, marketplace.Shop, artikel, delete);

					SetJob($"Successfully deleted crossselling from {artikel} to {delete}: ");
				}, delegate (List<ItemError> error)
				{
					Log.Warning("Could not delete crossselling from {0} to {1}", artikel, delete);
					Log.Warning(error.AsString());

					SetJob($"Could not delete crossselling from {artikel} to {delete}: {error.AsString()}");
				});
			});
		}

		private void CheckAttribute(Artikel artikel)
		{
			Log.Verbose("CheckAttribute({0})", artikel);
			SetJob($"CheckAttribute({artikel})");

			string hashNew = string.Empty;

			if (!marketplace.Supports(Common.Enums.Features.ArtikelProPreisHash))
			{
				hashNew = HashUtils.CalculateUnicornHash(artikel);
			}

			foreach (ArtikelAttribut artikelAttribute in artikel.ArtikelAttribute)
			{
				SetJob($"Check Attribut for artikel {artikel} (Attribut: {artikelAttribute})");

				ProcessUtilsSettings.CheckAndThrottleCPU();

				UArtikel.Filter<ArtikelAttribut>(unicorn, marketplace.Shop, artikel, artikelAttribute, delegate (ArtikelAttribut add)
				{
					marketplace.AdddArtikelAttribut(artikel, add, delegate (string shopId) {
							// A null shop id keeps the attribute's existing ShopId before the
							// success record is written.
							if (shopId != null)
							{
								add.ShopId = shopId;
							}

							SetJob($"Successfully addet Attribut for artikel {artikel} (Attribut: {add})");

							UArtikel.Success(unicorn, marketplace.Shop, artikel, add, hashNew, true);
						},delegate(List<ItemError> errors) 
						{
							// The error is recorded against the loop's attribute, not the filtered
							// add instance.
							UArtikel.Error(unicorn, marketplace.Shop, artikel, artikelAttribute, errors, false);

							Log.Warning("Errors on adding Attribut for artikel {0} (Attribut: {1}): {2}", artikel, artikelAttribute, errors.AsString());
							SetJob(string.Format("Errors on adding Attribut for artikel {0} (Attribut: {1}): {2}", artikel, artikelAttribute, errors.AsString()));
						});
				});
			}

			// Deletion compares against attributes and Merkmale together, so stored Merkmale still
			// on the article are not treated as removed.
			var artikelProperties = new List<ArtikelAttribut>();
			artikelProperties.AddRange(artikel.ArtikelAttribute);
			artikelProperties.AddRange(artikel.ArtikelMerkmale);
			UArtikel.FilterDeleted(unicorn, marketplace.Shop, artikel, artikelProperties, delegate (ArtikelAttribut delete)
			{
				marketplace.DeleteeArtikelAttribut(artikel, delete, delegate (string ignore)
				{
					UArtikel.Delete(unicorn, marketplace.Shop, artikel, delete);
				
					SetJob($"Successfully deleted Attribut for artikel {artikel} (Attribut: {delete})");
				}, delegate (List<ItemError> error)
				{
					Log.Warning("Could not delete attribut from {0} to {1}", artikel, delete);
					Log.Warning(error.AsString());

					SetJob($"Could not delete attribut from {artikel} to {delete}: {error.AsString()}");
				});
			});
		}
	}
}
