/*
 * Checks a shop's articles and article images and reports problems by reason. Main opens one
 * database connection and runs CheckShop on the shop whose numeric id is the first argument, or on
 * every active shop if there is none. CheckShop prints the counts that TaskDetectGhosts.CheckShop
 * returns, then asks two console questions: whether to list each error, and whether to pass that
 * same result to TaskDetectGhosts.Delete. MainOld does the check itself: it walks the shop
 * connector's articles and their images, compares each with the database, tallies errors by
 * reason, and deletes them only when the second argument is "DELETE".
 */
using System;
using System.Collections.Generic;
using System.IO;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Marketplace;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;

namespace ShopComparer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			DatabaseConnector.DoWith(unicorn =>
			{
				var shops = UShop.GetActiveShops(unicorn, false);

				// When the parsed value is not Some<int>, every shop from GetActiveShops is
				// checked instead.
				var shopId = Option<string>.First(args).ParseInt32();
				if (shopId is Some<int>)
				{
					// Get is only called after the Some<int> check above.
					var shop = UShop.GetShop(unicorn, shopId.Get());
					if (shop != null)
					{
						CheckShop(unicorn, shop);
					}
					else
					{
						Log.Verbose("Shop with id {0} does not exist!", shopId.Get());
					}
				}
				else
				{
					foreach (var shop in shops)
					{
						CheckShop(unicorn, shop);
					}
				}

			}, new UnicornLogin());
		}

		private static void CheckShop(DatabaseConnector unicorn, UShop shop)
		{
			var settings = ShopSettings.Load(unicorn, shop);
			// Shops whose settings have SyncArtikel off are skipped without any output.
			if (settings.SyncArtikel)
			{
				// The result carries a total, per-reason error counts and the individual errors
				// for three groups: Artikel, ArtikelBild and UArtikelBild.
				var result = TaskDetectGhosts.CheckShop(unicorn, shop);
				Log.Verbose(string.Empty);
				Log.Verbose("---Artikel---");
				Log.Verbose(string.Format("{0}: {1}", "Count", result.ArtikelCount));
				foreach (var kvp in result.ArtikelErrorCount)
				{
					Log.Verbose(string.Format("{0}: {1}", kvp.Key, kvp.Value));
				}
				Log.Verbose(string.Empty);
				Log.Verbose("---ArtikelBild---");
				Log.Verbose(string.Format("{0}: {1}", "Count", result.ArtikelBildCount));
				foreach (var kvp in result.ArtikelBildErrorCount)
				{
					Log.Verbose(string.Format("{0}: {1}", kvp.Key, kvp.Value));
				}
				Log.Verbose(string.Empty);
				Log.Verbose("---UArtikelBild---");
				Log.Verbose(string.Format("{0}: {1}", "Count", result.UArtikelBildCount));
				foreach (var kvp in result.UArtikelBildErrorCount)
				{
					Log.Verbose(string.Format("{0}: {1}", kvp.Key, kvp.Value));
				}

				Log.Verbose(string.Empty);
				Log.Verbose("Show? y/n");
				var input = Console.ReadLine();
				// The answer is matched with Contains("y"), so "yes" or "okay" also count;
				// anything else skips the listing.
				if (input.Contains("y"))
				{
					foreach (var kvp in result.ArtikelErrors)
					{
						var artikel = kvp.Key;
						var error = kvp.Value;

						Log.Verbose("{0}: {1}", artikel, error);
					}
					foreach (var kvp in result.ArtikelBildErrors)
					{
						var artikel = kvp.Key.Item1;
						var artikelbild = kvp.Key.Item2;
						var error = kvp.Value;

						Log.Verbose("{0}/{1}: {2}", artikel, artikelbild, error);
					}
					foreach (var kvp in result.UArtikelBildErrors)
					{
						var artikel = kvp.Key.Item1;
						// UArtikelBild keys hold a second item that is converted with
						// ToSubArtikel<ArtikelBild> before printing, unlike the ArtikelBild pairs
						// above.
						var artikelbild = kvp.Key.Item2.ToSubArtikel<ArtikelBild>();
						var error = kvp.Value;

						Log.Verbose("{0}/{1}: {2}", artikel, artikelbild, error);
					}
				}

				Log.Verbose(string.Empty);
				Log.Verbose("Delete? y/n");
				input = Console.ReadLine();
				if (input.Contains("y"))
				{
					// Delete receives the same result whose counts were shown, whether or not the
					// listing step ran.
					TaskDetectGhosts.Delete(unicorn, shop, result);
				}
			}
		}

		public static void MainOld(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("ShopComparer [ShopId]");
				return;
			}

			var delete = false;
			if (args.Length > 1)
			{
				// Equals(object, object) on two strings is an exact, case-sensitive match, so
				// "delete" leaves delete false.
				delete = Equals(args[1], "DELETE");
			}

			long artikelCount = 0;
			long artikelBildCount = 0;
			var artikelErrors = new Dictionary<string, long>();
			var artikelBildErrors = new Dictionary<string, long>();

			using (StreamWriter writer = new StreamWriter("errors.log"))
			{
				// This local Log hides the Log class inside the using block. Flushing after each
				// line keeps errors.log current even if the run stops early.
				Action<string> Log = (msg) =>
				{
					Console.WriteLine(msg);
					writer.WriteLine(msg);
					writer.Flush();
				};

				DatabaseConnector.DoWith(unicorn =>
				{
					// An id that cannot be parsed becomes -1 before the lookup.
					var shop = UShop.GetShop(unicorn, TextUtils.CatchParseErrors(args[0], long.Parse, -1));
					if (shop != null)
					{
						Log("Using " + shop);
						var connector = MarketplaceConnectors.Create(shop);
						connector.OnCreate();
						connector.GetArtikel(artikel =>
						{
							artikelCount++;
							var deleted = false;

							// Progress is logged at 100, 200, 300 and so on.
							if (artikelCount % 100 == 0)
							{
								Log("Count: " + artikelCount);
							}
							String error = null;
							if (UArtikel.UpdateFromShopId(unicorn, shop, artikel))
							{
								// The error applies when the status is neither Uploaded nor
								// Ignored, or when it is not Uploaded and the action is Del. For
								// example, Ignored with Del gives the error "Ignored/Del".
								if (artikel.Status != StatusValue.Uploaded && artikel.Status != StatusValue.Ignored
								    || (artikel.Status != StatusValue.Uploaded && artikel.Action == ActionValue.Del))
								{
									error = artikel.Status + "/" + artikel.Action;
								}
							} else
							{
								error = "missing";
							}
							if (error != null)
							{
								Log(string.Format("{0} is not uploaded in database ({1})", artikel, error));
								// Each distinct error string gets its own counter, starting from
								// 0.
								artikelErrors[error] = artikelErrors.Get(error, 0) + 1;
								if (delete)
								{
									try
									{
										connector.DeleteeArtikel(artikel, s => { Log(string.Format("Deleted {0} from shop", artikel)); }, errors => { Log(string.Format("Could not delete {0} from shop: {1}", artikel, errors.ToArray().Implode("; "))); });
										UArtikel.Delete(unicorn, shop, artikel);
										// deleted is set only if both deletions return without
										// throwing. It stops the image loop from calling
										// DeleteeArtikelBild for this article, but the image rows
										// are still removed from the database.
										deleted = true;
									}
									catch (Exception e)
									{
										Log(string.Format("Could not delete {0}: {1}", artikel, e.Message));
									}
								}
							}
							foreach (ArtikelBild bild in artikel.ArtikelBilder)
							{
								error = null;
								artikelBildCount++;
								// There are three outcomes. If the image maps to this article, the
								// status rule above applies. If it is found without the article,
								// the error is "not mapped correctly". Otherwise the error is
								// "missing".
								if (UArtikel.UpdateFromShopId(unicorn, shop, artikel, bild))
								{
									if (bild.Status != StatusValue.Uploaded && bild.Status != StatusValue.Ignored
										|| (bild.Status != StatusValue.Uploaded && bild.Action == ActionValue.Del))
									{
										error = bild.Status + "/" + bild.Action;
									}
								}
								else if (UArtikel.UpdateFromShopId(unicorn, shop, bild))
								{
									error = "not mapped correctly";
								}
								else
								{
									error = "missing";
								}
								if (error != null)
								{
									Log(string.Format("{0} is not uploaded in database ({1})", bild, error));
									artikelBildErrors[error] = artikelBildErrors.Get(error, 0) + 1;

									// A failed image deletion is logged and the loop moves on to
									// the next image.
									try
									{
										if (delete)
										{
											if (!deleted)
											{
												connector.DeleteeArtikelBild(artikel, bild, s => { Log(string.Format("Deleted {0} from shop", artikel)); }, errors => { Log(string.Format("Could not delete {0} from shop: {1}", artikel, errors.ToArray().Implode("; "))); });
											}
											UArtikel.DeleteWithShopId(unicorn, shop, bild);
										}
									}
									catch (Exception e)
									{
										Log(string.Format("Could not delete {0}: {1}", bild, e.Message));
									}
								}
							}
						}, false);
					}
					else
					{
						Log(string.Format("Shop {0} not found", args[0]));
					}
				}, new UnicornLogin());

				// The summary runs after DoWith returns, so its totals cover every article the
				// connector delivered.
				Log(string.Empty);
				Log("---Artikel---");
				Log(string.Format("{0}: {1}", "Count", artikelCount));
				foreach (var kvp in artikelErrors)
				{
					Log(string.Format("{0}: {1}", kvp.Key, kvp.Value));
				}
				Log(string.Empty);
				Log("---ArtikelBild---");
				Log(string.Format("{0}: {1}", "Count", artikelBildCount));
				foreach (var kvp in artikelBildErrors)
				{
					Log(string.Format("{0}: {1}", kvp.Key, kvp.Value));
				}

			}
			// Waits for Enter after errors.log has been closed.
			Console.ReadLine();
		}
	}
}
