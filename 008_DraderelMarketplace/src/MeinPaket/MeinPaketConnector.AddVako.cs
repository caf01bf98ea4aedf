/*
 * Uploads a parent article's variants to the marketplace in one batch add request. Each variant is
 * first screened for shop assignment and stock and then gets missing EAN, name, manufacturer and
 * description data from the parent. Variants that pass CorrectValues are sent as variants of the
 * parent; the rest are renamed with their properties and sent as standalone articles. Before the
 * request is built, both groups get an image list that merges their own images with the parent's,
 * up to UploadRequest.MAXIMUMIMAGECOUNT. Failures are reported through each task's OnError
 * callback, so the caller's list is never shortened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Utils;
using Newtonsoft.Json;
namespace Draderel.Marketplace.MeinPaket
{
	public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
		/// <summary>
		/// Every entry in vakoArtikelList ends in exactly one place: OnError here, or one of the
		/// two lists passed to the request at the end.
		/// </summary>
		public override void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
		{
			List<ResultTask<VakoArtikel>> vakoArtikelListWithStock = new List<ResultTask<VakoArtikel>>();

			foreach (ResultTask<VakoArtikel> vakoArtikelTask in vakoArtikelList)
			{
				VakoArtikel vako = vakoArtikelTask.Item;

				// This filter applies only when re.ShopInsteadOfTrigger is positive and the
				// variant has a Shops list. A variant with null Shops passes.
				if (vako.Shops != null && re.ShopInsteadOfTrigger > 0)
				{
					if (!vako.Shops.Any(x => x.WawiId == re.ShopInsteadOfTrigger))
					{
						vakoArtikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
						continue;
					}
				}


				// Variant images are loaded once. PicturesLoaded is set even when loading failed,
				// so later calls don't retry it.
				if (!vako.PicturesLoaded)
				{
					ExceptionUtils.DoCatched(() => LoadImages(vako), false);
					vako.PicturesLoaded = true;
					if (appSettings.SortImages)
						ExceptionUtils.DoCatched(() => SortImages(vako), false);
				}

				// Variants with zero or negative stock fail with ArticleHasNoStock and are left out
				// of the request.
				if (vako.Lagerbestand > 0)
				{
					vakoArtikelListWithStock.Add(vakoArtikelTask);
				}
				else
					vakoArtikelTask.OnError(ItemError.Artikel.Allgemeines.ArticleHasNoStock.ToList());
			}

			// Variants that pass CorrectValues go here and are sent with the parent article.
			var vakoArtikelListWithoutErrors = new List<ResultTask<VakoArtikel>>();

			// Variants that fail CorrectValues go here, wrapped as ResultTask<Artikel>, and are
			// uploaded without a parent.
			var vakoArtikelListWithErrors = new List<ResultTask<Artikel>>();

			foreach (var vakoArtikelTask in vakoArtikelListWithStock)
			{
				// Blank variant fields are inherited from the parent. MPN is copied only together
				// with the parent's manufacturer, so a variant never pairs its own manufacturer
				// with the parent's MPN.
				if (!vakoArtikelTask.Item.Ean.HasContent() && artikel.Ean.HasContent())
					vakoArtikelTask.Item.Ean = artikel.Ean;

				if (!vakoArtikelTask.Item.Name.HasContent() && artikel.Name.HasContent())
					vakoArtikelTask.Item.Name = artikel.Name;

				if (vakoArtikelTask.Item.Hersteller == null || !vakoArtikelTask.Item.Hersteller.Name.HasContent())
				{
					if (artikel.Hersteller != null && artikel.Hersteller.Name.HasContent())
					{
						vakoArtikelTask.Item.Hersteller = artikel.Hersteller;

						if (!vakoArtikelTask.Item.Mpn.HasContent() && artikel.Mpn.HasContent())
							vakoArtikelTask.Item.Mpn = artikel.Mpn;
					}
				}

				// Short text is limited to 200 characters and long text to 4000. With no short
				// text but a 500-character description, the first 200 characters become the short
				// text and the full description stays.
				if (vakoArtikelTask.Item.KurzBeschreibung.HasContent(true))
				{
					vakoArtikelTask.Item.KurzBeschreibung = vakoArtikelTask.Item.KurzBeschreibung.Cut(200);
					vakoArtikelTask.Item.Beschreibung = (vakoArtikelTask.Item.Beschreibung.HasContent(true) ? vakoArtikelTask.Item.Beschreibung : Common.Interface.Constants.BeschreibungFolgt).Cut(4000);
				}
				else
				{
					vakoArtikelTask.Item.KurzBeschreibung = (vakoArtikelTask.Item.Beschreibung.HasContent(true) ? vakoArtikelTask.Item.Beschreibung.Cut(200) : Common.Interface.Constants.KurzBeschreibungFolgt);
					vakoArtikelTask.Item.Beschreibung = (vakoArtikelTask.Item.Beschreibung.HasContent(true) ? vakoArtikelTask.Item.Beschreibung : Common.Interface.Constants.BeschreibungFolgt).Cut(4000);
				}

				// Both texts equal the placeholders only when the variant had neither text, so the
				// parent's texts are tried next under the same 200/4000 rules.
				if (vakoArtikelTask.Item.KurzBeschreibung.Equals(Common.Interface.Constants.KurzBeschreibungFolgt) &&
					vakoArtikelTask.Item.Beschreibung.Equals(Common.Interface.Constants.BeschreibungFolgt))
				{
					if (artikel.KurzBeschreibung.HasContent(true))
					{
						vakoArtikelTask.Item.KurzBeschreibung = artikel.KurzBeschreibung.Cut(200);
						vakoArtikelTask.Item.Beschreibung = (artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung : Common.Interface.Constants.BeschreibungFolgt).Cut(4000);
					}
					else
					{
						vakoArtikelTask.Item.KurzBeschreibung = (artikel.Beschreibung.HasContent(true)
							? artikel.Beschreibung.Cut(200)
							: Common.Interface.Constants.KurzBeschreibungFolgt);
						vakoArtikelTask.Item.Beschreibung = (artikel.Beschreibung.HasContent(true) ? artikel.Beschreibung : Common.Interface.Constants.BeschreibungFolgt).Cut(4000);
					}
				}

				if (CorrectValues(vakoArtikelTask.Item))
				{
					// Images holding bytes but no URL get an upload task here, before the request
					// references them.
					foreach (ArtikelBild bild in vakoArtikelTask.Item.ArtikelBilder)
					{
						if (!bild.Url.HasContent())
							if (bild.Image != null) new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					vakoArtikelListWithoutErrors.Add(vakoArtikelTask);
				}
				else
				{
					// For example, "Shirt" with properties Color=Red and Size=M becomes "Shirt -
					// Color: Red, Size: M". A property without Wert contributes only its name.
					vakoArtikelTask.Item.Name = string.Format("{0} - {1}", vakoArtikelTask.Item.Name,
						vakoArtikelTask.Item.Eigenschaften.Map(eigenschaft =>
							eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", "));

					// The new task reuses the variant task's OnSuccess and OnError, so results for
					// the standalone upload still reach the original variant task.
					ResultTask<Artikel> artikelTask = new ResultTask<Artikel>(vakoArtikelTask.Item, vakoArtikelTask.OnSuccess, vakoArtikelTask.OnError);

					foreach (ArtikelBild bild in vakoArtikelTask.Item.ArtikelBilder)
					{
						if (!bild.Url.HasContent())
							if (bild.Image != null) new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					vakoArtikelListWithErrors.Add(artikelTask);
				}
			}

			// The marketplace settings are loaded only when none are cached; a load failure is
			// swallowed and the request below then carries null settings, with the
			// null-conditional giving a null shipping mapping.
			if (marketplaceSettings == null) ExceptionUtils.DoCatched(() => LoadMarketplaceSettings(), false);

			foreach (ResultTask<VakoArtikel> vakoArtikelTask in vakoArtikelListWithoutErrors)
			{
				VakoArtikel vakoArtikel = vakoArtikelTask.Item;

				// A variant that already fills the image limit keeps only its own images,
				// re-sorted by re.VarkombiBildReihenfolge. The same happens when the parent has no
				// images.
				if (vakoArtikel.ArtikelBilder != null && vakoArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
				{
					vakoArtikel.UseOnlyChildPictures = true;
					List<ArtikelBild> sortedVakoBilder = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
				}
				else if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
				{
					vakoArtikel.UseOnlyChildPictures = true;
					List<ArtikelBild> sortedVakoBilder = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
				}
				else
				{
					// The parent's images are loaded lazily, at most once across all variants. The
					// first variant that reaches this branch triggers it.
					if (!artikel.PicturesLoaded)
					{
						ExceptionUtils.DoCatched(() => LoadImages(artikel), false);
						artikel.PicturesLoaded = true;

						if (appSettings.SortImages)
							ExceptionUtils.DoCatched(() => SortImages(artikel), false);
					}

					foreach (ArtikelBild bild in artikel.ArtikelBilder)
					{
						if (!bild.Url.HasContent())
							if (bild.Image != null) new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					if (vakoArtikel.ArtikelBilder == null || vakoArtikel.ArtikelBilder.Count == 0)
					{
						// A variant with no images takes the parent's image list as a whole.
						vakoArtikel.ArtikelBilder = artikel.ArtikelBilder;
					}
					else if (vakoArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
					{
						// This is the number of free image slots. With a limit of 10 and 7 variant
						// images, at most 3 parent images are added.
						int maxCount = (UploadRequest.MAXIMUMIMAGECOUNT - vakoArtikel.ArtikelBilder.Count);

						List<ArtikelBild> sortedBilder = new List<ArtikelBild>();

						List<ArtikelBild> tempVarkombiBilder = new List<ArtikelBild>();

						foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
						{
							if (maxCount <= 0) break;

							// Images are compared by the hash of their bytes, or else by their
							// URL. A parent image with neither key is never added. A variant image
							// with neither key never matches.
							string artikelBildElementUploadHash = string.Empty;

							if (artikelBild.Image != null)
							{
								artikelBildElementUploadHash = HashUtils.CalculateUnicornHash(artikelBild.Image);
							}
							else if (artikelBild.Url.HasContent())
							{
								artikelBildElementUploadHash = artikelBild.Url;
							}

							if (artikelBildElementUploadHash.HasContent())
							{
								bool found = false;

								foreach (ArtikelBild varkombiBild in vakoArtikel.ArtikelBilder)
								{
									string varkombiBildElementUploadHash = string.Empty;

									if (varkombiBild.Image != null)
									{
										varkombiBildElementUploadHash = HashUtils.CalculateUnicornHash(varkombiBild.Image);
									}
									else if (varkombiBild.Url.HasContent())
									{
										varkombiBildElementUploadHash = varkombiBild.Url;
									}

									if (varkombiBildElementUploadHash.HasContent())
									{
										if (artikelBildElementUploadHash.Equals(varkombiBildElementUploadHash))
										{
											found = true;
											break;
										}
									}
								}

								// Only parent images not already among the variant's images use up
								// a slot.
								if (!found)
								{
									tempVarkombiBilder.Add(artikelBild);

									maxCount--;
								}
							}
						}

						// With KindVater the variant's own images come first and the parent's
						// extras follow. Otherwise the parent's extras lead.
						if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
						{
							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								// Entries with no WawiId, URL or image data are dropped from the
								// merged list.
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}

							foreach (ArtikelBild bild in tempVarkombiBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}
						}
						else
						{
							foreach (ArtikelBild bild in tempVarkombiBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}

							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}
						}

						// Once the parent's images are merged in, the variant is flagged to use
						// only its own (now merged) list.
						vakoArtikel.UseOnlyChildPictures = true;

						vakoArtikel.ArtikelBilder.Clear();
						// The merged list is still passed through SortBy with the same order
						// setting before it replaces the variant's images.
						vakoArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
					}
				}
			}

			// Standalone variants get the same image merge as above. Being Artikel, they have no
			// UseOnlyChildPictures flag to set.
			foreach (ResultTask<Artikel> vakoArtikelTask in vakoArtikelListWithErrors)
			{
				Artikel vakoArtikel = vakoArtikelTask.Item;

				// A full image list is only re-sorted. Nothing from the parent is added.
				if (vakoArtikel.ArtikelBilder != null && vakoArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
				{
					List<ArtikelBild> sortedVakoBilder = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
				}
				else if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
				{
					List<ArtikelBild> sortedVakoBilder = ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge).ToList();
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
				}
				else
				{
					// Same lazy parent-image load as in the first loop, guarded by the shared
					// PicturesLoaded flag.
					if (!artikel.PicturesLoaded)
					{
						ExceptionUtils.DoCatched(() => LoadImages(artikel), false);
						artikel.PicturesLoaded = true;

						if (appSettings.SortImages)
							ExceptionUtils.DoCatched(() => SortImages(artikel), false);
					}

					foreach (ArtikelBild bild in artikel.ArtikelBilder)
					{
						if (!bild.Url.HasContent())
							if (bild.Image != null) new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					if (vakoArtikel.ArtikelBilder == null || vakoArtikel.ArtikelBilder.Count == 0)
					{
						// An imageless standalone variant takes the parent's whole image list.
						vakoArtikel.ArtikelBilder = artikel.ArtikelBilder;
					}
					else if (vakoArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
					{
						// These are the free slots left under the image limit for parent images
						// this standalone variant doesn't already have.
						int maxCount = (UploadRequest.MAXIMUMIMAGECOUNT - vakoArtikel.ArtikelBilder.Count);

						List<ArtikelBild> sortedBilder = new List<ArtikelBild>();

						List<ArtikelBild> tempVarkombiBilder = new List<ArtikelBild>();

						foreach (ArtikelBild artikelBild in artikel.ArtikelBilder)
						{
							if (maxCount <= 0) break;

							// The duplicate key is the byte hash or else the URL. Parent images
							// without either are skipped.
							string artikelBildElementUploadHash = string.Empty;

							if (artikelBild.Image != null)
							{
								artikelBildElementUploadHash = HashUtils.CalculateUnicornHash(artikelBild.Image);
							}
							else if (artikelBild.Url.HasContent())
							{
								artikelBildElementUploadHash = artikelBild.Url;
							}

							if (artikelBildElementUploadHash.HasContent())
							{
								bool found = false;

								foreach (ArtikelBild varkombiBild in vakoArtikel.ArtikelBilder)
								{
									string varkombiBildElementUploadHash = string.Empty;

									if (varkombiBild.Image != null)
									{
										varkombiBildElementUploadHash = HashUtils.CalculateUnicornHash(varkombiBild.Image);
									}
									else if (varkombiBild.Url.HasContent())
									{
										varkombiBildElementUploadHash = varkombiBild.Url;
									}

									if (varkombiBildElementUploadHash.HasContent())
									{
										if (artikelBildElementUploadHash.Equals(varkombiBildElementUploadHash))
										{
											found = true;
											break;
										}
									}
								}

								// Each new parent image uses up one slot. The loop stops once
								// maxCount reaches zero.
								if (!found)
								{
									tempVarkombiBilder.Add(artikelBild);

									maxCount--;
								}
							}
						}

						// The KindVater setting puts the variant's images ahead of the parent's
						// extras.
						if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
						{
							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}

							foreach (ArtikelBild bild in tempVarkombiBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}
						}
						else
						{
							foreach (ArtikelBild bild in tempVarkombiBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}

							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								if (bild.WawiId > 0 || bild.Url.HasContent() || bild.Image != null)
								{
									ExceptionUtils.DoCatched(() => { sortedBilder.Add(bild); }, false);
								}
							}
						}

						// The variant's list is replaced in place with the merged, sorted
						// selection.
						vakoArtikel.ArtikelBilder.Clear();
						vakoArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
					}
				}
			}

			// The request is built only after all image lists are final, because the Add calls
			// read them.
			UploadRequest request = new UploadRequest(access, UploadType.Add, marketplaceSettings, this, true);

			// Variants that passed validation are added together with the parent article.
			request.Add(wawi, unicorn, Shop, artikel, vakoArtikelListWithoutErrors,
				marketplaceSettings?.VersandKlassenMapping, false);

			// Variants that failed validation go through the overload without a parent article, so
			// they are sent as standalone articles.
			request.Add(wawi, unicorn, Shop, vakoArtikelListWithErrors,
				marketplaceSettings?.VersandKlassenMapping, false);

			// Both groups travel in this single request, which ExecuteSyncTask sends.
			ExecuteSyncTask<UploadResponse>(request, true);
		}
    }
}
