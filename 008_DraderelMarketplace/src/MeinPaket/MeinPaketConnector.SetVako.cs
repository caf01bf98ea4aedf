/*
 * Prepares a parent article's variant combinations (VakoArtikel) for upload to the marketplace and
 * sends them in one synchronous upload request. Variants not linked to the configured shop are
 * failed at once. Variants with no stock are passed to DeleteVako before anything is uploaded.
 * Each remaining variant gets missing fields and description texts from the parent. It then goes
 * either into a VakoArtikel upload list or, when CorrectValues rejects it, into an Artikel list
 * under an extended name. Both lists then receive parent images up to the image limit. The call
 * shares two pieces of state: marketplaceSettings is loaded lazily, and artikel.PicturesLoaded
 * makes the parent's image data load only once.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;

namespace Draderel.Marketplace.MeinPaket
{
	public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        public override void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
			// Every input item ends up in exactly one place: the in-stock list, the out-of-stock
			// list, or completed through OnError by the shop check below.
			List<ResultTask<VakoArtikel>> inStockVakoArtikels = new List<ResultTask<VakoArtikel>>();
			List<ResultTask<VakoArtikel>> outOfStockVakoArtikels = new List<ResultTask<VakoArtikel>>();

			foreach (ResultTask<VakoArtikel> item in vakoArtikelList)
			{
				VakoArtikel vakoArtikel = item.Item;
				// In this case the Vako article is not linked to a Shop, so we are not allowed to upload / update.
				if (vakoArtikel.Shops != null && re.ShopInsteadOfTrigger > 0)
				{
					// The check only runs when the variant has a Shops list and
					// ShopInsteadOfTrigger is positive; a null list or a value of 0 lets the item
					// through. Example: ShopInsteadOfTrigger 5 with shops of WawiId 3 and 7 fails
					// the item with ArticleNotActiveForThisShop.
					if (!vakoArtikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
					{
						item.OnError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
						continue;
					}
				}

				// A stock of zero or below counts as out of stock, so the variant is deleted
				// instead of uploaded.
				if (vakoArtikel.Lagerbestand > 0)
					inStockVakoArtikels.Add(item);
				else
					outOfStockVakoArtikels.Add(item);
			}
			// Deletion happens before any field filling or upload, and only when at least one
			// variant is out of stock.
			if (outOfStockVakoArtikels.Count > 0)
				DeleteVako(artikel, outOfStockVakoArtikels);

			List<ResultTask<VakoArtikel>> vakoArtikelUploadList = new List<ResultTask<VakoArtikel>>();
			List<ResultTask<Artikel>> artikelUploadList = new List<ResultTask<Artikel>>();

			foreach (ResultTask<VakoArtikel> item in inStockVakoArtikels)
			{
				// Parent values only fill fields that are empty on the variant, and only when the
				// parent has content. A variant's own value is never overwritten.
				if (!TextUtils.HasContent(item.Item.Ean, false) && TextUtils.HasContent(artikel.Ean, false))
					item.Item.Ean = artikel.Ean;

				if (!TextUtils.HasContent(item.Item.Name, false) && TextUtils.HasContent(artikel.Name, false))
					item.Item.Name = artikel.Name;

				// Mpn is only inherited together with the parent's Hersteller. If the parent has
				// no manufacturer name, an empty variant Mpn stays empty.
				if (item.Item.Hersteller == null || !TextUtils.HasContent(item.Item.Hersteller.Name, false))
				{
					if (artikel.Hersteller != null && TextUtils.HasContent(artikel.Hersteller.Name, false))
					{
						item.Item.Hersteller = artikel.Hersteller;
						if (!TextUtils.HasContent(item.Item.Mpn, false) && TextUtils.HasContent(artikel.Mpn, false))
							item.Item.Mpn = artikel.Mpn;
					}
				}

				// The short description has br tags replaced, HTML stripped, newlines replaced,
				// and is then cut to 200 characters. The long description keeps its HTML and is
				// cut to 4000. Empty texts become the "folgt" placeholders.
				if (TextUtils.HasContent(item.Item.KurzBeschreibung, true))
				{
					item.Item.KurzBeschreibung = TextUtils.Cut(HtmlUtils.ReplaceNewLine(HtmlUtils.StripHtml(HtmlUtils.ReplaceBr(item.Item.KurzBeschreibung))), 200, Points.Char, true);
					item.Item.Beschreibung = TextUtils.Cut(TextUtils.HasContent(item.Item.Beschreibung, true) ? item.Item.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.Char, true);
				}
				else
				{
					// Without its own short description, the variant derives one from its long
					// description using the same cleaning and the 200-character cut.
					item.Item.KurzBeschreibung = TextUtils.HasContent(item.Item.Beschreibung, true) ? TextUtils.Cut(HtmlUtils.ReplaceNewLine(HtmlUtils.StripHtml(HtmlUtils.ReplaceBr(item.Item.Beschreibung))), 200, Points.Char, true) : Constants.KurzBeschreibungFolgt;
					item.Item.Beschreibung = TextUtils.Cut(TextUtils.HasContent(item.Item.Beschreibung, true) ? item.Item.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.Char, true);
				}

				// Both texts equal the placeholders only when the variant had no description of
				// its own. In that case the same derivation is repeated from the parent's texts,
				// which may again end in placeholders.
				if (item.Item.KurzBeschreibung.Equals(Constants.KurzBeschreibungFolgt) && item.Item.Beschreibung.Equals(Constants.BeschreibungFolgt))
				{
					if (TextUtils.HasContent(artikel.KurzBeschreibung, true))
					{
						item.Item.KurzBeschreibung = TextUtils.Cut(HtmlUtils.ReplaceNewLine(HtmlUtils.StripHtml(HtmlUtils.ReplaceBr(artikel.KurzBeschreibung))), 200, Points.Char, true);
						item.Item.Beschreibung = TextUtils.Cut(TextUtils.HasContent(artikel.Beschreibung, true) ? artikel.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.Char, true);
					}
					else
					{
						item.Item.KurzBeschreibung = TextUtils.HasContent(artikel.Beschreibung, true) ? TextUtils.Cut(HtmlUtils.ReplaceNewLine(HtmlUtils.StripHtml(HtmlUtils.ReplaceBr(artikel.Beschreibung))), 200, Points.Char, true) : Constants.KurzBeschreibungFolgt;
						item.Item.Beschreibung = TextUtils.Cut(TextUtils.HasContent(artikel.Beschreibung, true) ? artikel.Beschreibung : Constants.BeschreibungFolgt, 4000, Points.Char, true);
					}
				}

				// Items that pass CorrectValues are uploaded as VakoArtikel; the others are
				// uploaded as standalone Artikel tasks.
				if (CorrectValues(item.Item))
				{
					// Each variant image that has data but no URL gets an ArtikelBildUploadTask
					// created before the request is built.
					foreach (ArtikelBild bild in item.Item.ArtikelBilder)
					{
						if (!TextUtils.HasContent(bild.Url, false) && bild.Image != null)
							new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					vakoArtikelUploadList.Add(item);
				}
				else
				{
					// The property values are appended to the name. Example: "Shirt" with Farbe =
					// Rot and Größe without a Wert becomes "Shirt - Farbe: Rot, Größe".
					item.Item.Name = $"{item.Item.Name} - {item.Item.Eigenschaften.Map(eigenschaft => eigenschaft.Name + (eigenschaft.Wert != null ? ": " + eigenschaft.Wert.Wert : string.Empty)).Implode(", ", false)}";
					// The same variant object is wrapped as an Artikel task. It reuses the
					// original OnSuccess and OnError callbacks, so results still reach the
					// caller's ResultTask.
					ResultTask<Artikel> artikelTask = new ResultTask<Artikel>(item.Item, item.OnSuccess, item.OnError);

					foreach (ArtikelBild bild in item.Item.ArtikelBilder)
					{
						if (!TextUtils.HasContent(bild.Url, false) && bild.Image != null)
							new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
					}

					artikelUploadList.Add(artikelTask);
				}
			}

			// Loading failures are passed on to the caller, as the request built below needs the
			// settings.
			if (marketplaceSettings == null)
			{
				// The settings are loaded at most once and kept in the field. With throwUp set, a
				// loading failure propagates out of SetVako.
				ExceptionUtils.DoCatched(() =>
				{
					marketplaceSettings = SettingsConnector.LoadSettings(this.unicorn, Shop.Marketplace);
				}, throwUp: true);
			}

			foreach (ResultTask<VakoArtikel> item in vakoArtikelUploadList)
			{
				VakoArtikel vakoArtikel = item.Item;
				// A variant that already has the maximum number of images or more keeps only its
				// own images, reordered by VarkombiBildReihenfolge, and marks them child-only. No
				// parent images are merged in.
				if (vakoArtikel.ArtikelBilder != null && vakoArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
				{
					List<ArtikelBild> sortedVakoBilder = new List<ArtikelBild>(ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge));
					vakoArtikel.UseOnlyChildPictures = true;
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
					continue;
				}

				// If the parent has no images, there is nothing to merge, so the variant's own
				// images are only reordered.
				if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
				{
					List<ArtikelBild> sortedVakoBilder = new List<ArtikelBild>(ArtikelBild.SortBy(vakoArtikel.ArtikelBilder, re.VarkombiBildReihenfolge));
					vakoArtikel.UseOnlyChildPictures = true;
					vakoArtikel.ArtikelBilder.Clear();
					vakoArtikel.ArtikelBilder.AddRange(sortedVakoBilder);
					continue;
				}

				// Parent image data is loaded at most once per parent article, across both loops.
				// Each image load is caught separately, so one failing image does not stop the
				// rest. The flag is set even when loads fail.
				if (!artikel.PicturesLoaded)
				{
					ExceptionUtils.DoCatched(() =>
					{
						artikel.ArtikelBilder.ForEach(b =>
						{
							ExceptionUtils.DoCatched(() =>
							{
								TArtikelBildContent.LoadImageData(wawi, Shop, b, true, re.RemoveTransparency);
							});
						});
					});
					artikel.PicturesLoaded = true;
					if (appSettings.SortImages)
					{
						ExceptionUtils.DoCatched(() =>
						{
							// The sorted list replaces artikel.ArtikelBilder. All later merging
							// and sharing uses the new order.
							artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);
						});
					}
				}

				// This runs for each variant that reaches this point, so parent images without a
				// URL get upload tasks before being shared with variants.
				foreach (ArtikelBild bild in artikel.ArtikelBilder)
				{
					if (!TextUtils.HasContent(bild.Url, false) && bild.Image != null)
						new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
				}

				// A variant with no images gets the parent's list object itself, not a copy. Later
				// changes to one list are visible through the other.
				if (vakoArtikel.ArtikelBilder == null || vakoArtikel.ArtikelBilder.Count == 0)
				{
					vakoArtikel.ArtikelBilder = artikel.ArtikelBilder;
				}
				else
				{
					// We only have space for some, not all images left
					if (vakoArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
					{
						// Only as many parent images are imported as the variant has free slots.
						// Example: with 7 own images, MAXIMUMIMAGECOUNT minus 7 parent images can
						// be added.
						int spaceLeft = UploadRequest.MAXIMUMIMAGECOUNT - vakoArtikel.ArtikelBilder.Count;

						List<ArtikelBild> sortedBilder = new List<ArtikelBild>();
						List<ArtikelBild> bilderToImport = new List<ArtikelBild>();

						foreach (ArtikelBild parentBild in artikel.ArtikelBilder)
						{
							if (spaceLeft <= 0)
								break;

							// An image is identified by the hash of its data, or by its URL when
							// it has no data. A parent image with neither is never imported, and
							// variant images with neither never count as duplicates.
							string parentBildHash = string.Empty;
							if (parentBild.Image != null)
								parentBildHash = HashUtils.CalculateUnicornHash(parentBild.Image);
							else if (TextUtils.HasContent(parentBild.Url, false))
								parentBildHash = parentBild.Url;

							if (TextUtils.HasContent(parentBildHash, false))
							{
								bool foundEquivalent = false;
								foreach (ArtikelBild vakoBild in vakoArtikel.ArtikelBilder)
								{
									string vakoBildHash = string.Empty;
									if (vakoBild.Image != null)
										vakoBildHash = HashUtils.CalculateUnicornHash(vakoBild.Image);
									else if (TextUtils.HasContent(vakoBild.Url, false))
										vakoBildHash = vakoBild.Url;

									if (TextUtils.HasContent(vakoBildHash, false) && parentBildHash.Equals(vakoBildHash))
									{
										foundEquivalent = true;
										break;
									}
								}

								// Only parent images not already present on the variant under the
								// same key use up a slot.
								if (!foundEquivalent)
								{
									bilderToImport.Add(parentBild);
									spaceLeft--;
								}
							}
						}

						// With KindVater the variant's own images come first, followed by the
						// imported parent images; any other setting puts the parent images first.
						// Images without a WawiId, URL or data are dropped in both cases.
						if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
						{
							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}

							foreach (ArtikelBild bild in bilderToImport)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}
						}
						else
						{
							foreach (ArtikelBild bild in bilderToImport)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}

							foreach (ArtikelBild bild in vakoArtikel.ArtikelBilder)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}
						}

						// The merged list is marked child-only because it already contains the
						// parent images chosen for this variant.
						vakoArtikel.UseOnlyChildPictures = true;
						vakoArtikel.ArtikelBilder.Clear();
						// Sort (as: change Order) the images so the images are as the customer desires
						vakoArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
					}
				}
			}

			// This loop mirrors the VakoArtikel image merging for the Artikel tasks.
			// UseOnlyChildPictures is not set here.
			foreach (ResultTask<Artikel> item in artikelUploadList)
			{
				Artikel iArtikel = item.Item;
				// At or above the image limit, only the item's own images are reordered.
				if (iArtikel.ArtikelBilder != null && iArtikel.ArtikelBilder.Count >= UploadRequest.MAXIMUMIMAGECOUNT)
				{
					List<ArtikelBild> sortedArtikelBilder = new List<ArtikelBild>(ArtikelBild.SortBy(iArtikel.ArtikelBilder, re.VarkombiBildReihenfolge));
					iArtikel.ArtikelBilder.Clear();
					iArtikel.ArtikelBilder.AddRange(sortedArtikelBilder);
					continue;
				}

				// We have no images, so we cant have any
				if (artikel.ArtikelBilder == null || artikel.ArtikelBilder.Count == 0)
				{
					// The item's own images are only reordered, because the parent has none to
					// add.
					List<ArtikelBild> sortedArtikelBilder = new List<ArtikelBild>(ArtikelBild.SortBy(iArtikel.ArtikelBilder, re.VarkombiBildReihenfolge));
					iArtikel.ArtikelBilder.Clear();
					iArtikel.ArtikelBilder.AddRange(sortedArtikelBilder);
					continue;
				}

				// This shares the PicturesLoaded flag with the loop above, so if a VakoArtikel
				// item already loaded the parent images, they are not loaded again.
				if (!artikel.PicturesLoaded)
				{
					ExceptionUtils.DoCatched(() =>
					{
						artikel.ArtikelBilder.ForEach(b =>
						{
							ExceptionUtils.DoCatched(() =>
							{
								TArtikelBildContent.LoadImageData(wawi, Shop, b, true, re.RemoveTransparency);
							});
						});
					});
					artikel.PicturesLoaded = true;
					if (appSettings.SortImages)
					{
						ExceptionUtils.DoCatched(() =>
						{
							artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);
						});
					}
				}

				foreach (ArtikelBild bild in artikel.ArtikelBilder)
				{
					if (!TextUtils.HasContent(bild.Url, false) && bild.Image != null)
						new ArtikelBildUploadTask(bild, licenceKey).OnCreate();
				}

				// An Artikel item with no images shares the parent's list object directly.
				if (iArtikel.ArtikelBilder == null || iArtikel.ArtikelBilder.Count == 0)
				{
					iArtikel.ArtikelBilder = artikel.ArtikelBilder;
				}
				else
				{
					// We only have space for some, not all images left
					if (iArtikel.ArtikelBilder.Count < UploadRequest.MAXIMUMIMAGECOUNT)
					{
						// Free slots are computed as in the loop above: the limit minus the item's
						// current image count.
						int spaceLeft = UploadRequest.MAXIMUMIMAGECOUNT - iArtikel.ArtikelBilder.Count;

						List<ArtikelBild> sortedBilder = new List<ArtikelBild>();
						List<ArtikelBild> bilderToImport = new List<ArtikelBild>();

						foreach (ArtikelBild parentBild in artikel.ArtikelBilder)
						{
							if (spaceLeft <= 0)
								break;

							// Parent images are deduplicated the same way as above, against this
							// item's images, keyed by data hash or else URL.
							string parentBildHash = string.Empty;
							if (parentBild.Image != null)
								parentBildHash = HashUtils.CalculateUnicornHash(parentBild.Image);
							else if (TextUtils.HasContent(parentBild.Url, false))
								parentBildHash = parentBild.Url;

							if (TextUtils.HasContent(parentBildHash, false))
							{
								bool foundEquivalent = false;
								foreach (ArtikelBild iArtikelBild in iArtikel.ArtikelBilder)
								{
									string parentBildHashTmp = string.Empty;
									if (iArtikelBild.Image != null)
										parentBildHashTmp = HashUtils.CalculateUnicornHash(iArtikelBild.Image);
									else if (TextUtils.HasContent(iArtikelBild.Url, false))
										parentBildHashTmp = iArtikelBild.Url;

									if (TextUtils.HasContent(parentBildHashTmp, false) && parentBildHash.Equals(parentBildHashTmp))
									{
										foundEquivalent = true;
										break;
									}
								}

								if (!foundEquivalent)
								{
									bilderToImport.Add(parentBild);
									spaceLeft--;
								}
							}
						}

						// The same KindVater ordering rule applies: the item's own images first,
						// otherwise the imported parent images first.
						if (re.VarkombiBildReihenfolge == ShopSettings.VarkombiBildReihenfolgeEnum.KindVater)
						{
							foreach (ArtikelBild bild in iArtikel.ArtikelBilder)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}

							foreach (ArtikelBild bild in bilderToImport)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}
						}
						else
						{
							foreach (ArtikelBild bild in bilderToImport)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}

							foreach (ArtikelBild bild in iArtikel.ArtikelBilder)
							{
								if (bild.WawiId <= 0 && !TextUtils.HasContent(bild.Url, false) && bild.Image == null)
									continue;

								ExceptionUtils.DoCatched(() =>
								{
									sortedBilder.Add(bild);
								});
							}
						}

						// The item's list object is cleared and then refilled with the merged
						// images in SortBy order.
						iArtikel.ArtikelBilder.Clear();
						// Sort (as: change Order) the images so the images are as the customer desires
						iArtikel.ArtikelBilder.AddRange(ArtikelBild.SortBy(sortedBilder, re.VarkombiBildReihenfolge));
					}
				}
			}

			// Create new upload request
			UploadRequest request = new UploadRequest(access, UploadType.Set, marketplaceSettings, this, true);
			// Add list of VakoArtikel uploads
			request.Add(this.wawi, this.unicorn, Shop, artikel, vakoArtikelUploadList, marketplaceSettings.VersandKlassenMapping);
			// Add list of Varkombi uploads
			request.Add(this.wawi, this.unicorn, Shop, artikelUploadList, marketplaceSettings.VersandKlassenMapping);
			// Execute request synchronous
			ExecuteSyncTask<UploadResponse>(request, true);
		}
    }
}
