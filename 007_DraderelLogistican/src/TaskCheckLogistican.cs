/*
 * For each active logistics shop listed in the unicorn database, this task connects to that shop's
 * Wawi database and hands every shipment from VVersand.GetAll to the shop's logistics connector.
 * Failures from the connector are written back to the unicorn label table as readable error texts.
 * SetExportForWorkplace is a separate static setup step for shops that set
 * LogisticanConsiderWorkstation. It creates the export directories, adds export templates to the
 * Wawi and links them to shipping methods of allowed logistics providers. Both paths rewrite a
 * loopback Wawi instance to point at the unicorn server's host before connecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Common.Settings;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using Draderel.Wawi.JTL.Views;
using TLogistik = Draderel.Wawi.JTL.Table.TLogistik;

namespace Draderel.Logistican
{
	/// <summary>
	/// The scheduler base Task runs DoWork, which returns 0 on every path, including aborts and
	/// failures.
	/// </summary>
	public class TaskCheckLogistican : Task
	{
		/// <summary>
		/// The directory setup and the template setup sit in separate try blocks, so a failure
		/// creating or granting directories is logged and the template setup still runs.
		/// </summary>
		public static void SetExportForWorkplace()
		{
			try
			{
				// GetDirectoryName strips the file name from each export path, so only the
				// containing folders are created.
				var pathAdress = System.IO.Path.GetDirectoryName(TAdressExportVorlage.WawiExportPfad);
				var pathWms = System.IO.Path.GetDirectoryName(TExportVorlage.WmsExportPfad);

				if (!System.IO.Directory.Exists(pathAdress))
					System.IO.Directory.CreateDirectory(pathAdress);

				if (!System.IO.Directory.Exists(pathWms))
					System.IO.Directory.CreateDirectory(pathWms);

				// Access is granted on every call, for directories that already existed as well as
				// new ones.
				DirectoryUtils.GrantFullAccessToEveryone(pathAdress);
				DirectoryUtils.GrantFullAccessToEveryone(pathWms);
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}

			try
			{
				DatabaseConnector.DoWith(unicorn =>
				{
                    foreach (var shop in UShop.GetActiveLogistican(unicorn))
					{
						var settings = ShopSettings.Load(unicorn, shop);
						if (!settings.LogisticanConsiderWorkstation) continue;

						if (settings.JtlAccess.Instance.ToLower().Contains("localhost") ||
						    settings.JtlAccess.Instance.ToLower().Contains("127.0.0.1"))
						{
							var unicornHost = new UnicornLogin().Instance;
							if (unicornHost.Contains("\\"))
								unicornHost = unicornHost.Substring(0, unicornHost.IndexOf("\\"));
							settings.JtlAccess.Instance = settings.JtlAccess.Instance.Replace("localhost", unicornHost);
							settings.JtlAccess.Instance = settings.JtlAccess.Instance.Replace("127.0.0.1", unicornHost);
						}

						DatabaseConnector.DoWith(wawi =>
						{
							try
							{
								// Wawi versions below JtlConnector.MinVersion use the older table
								// layout, with separate address and WMS templates. Newer versions
								// use a single shipping-data template on the NewTable shipping
								// methods.
								if (JtlConnector.MinVersion > TVersion.GetVersion(wawi, shop))
								{
									// Templates are only added and assigned when
									// IsVorlageNeedToAdd reports they are needed, so an existing
									// setup is left alone.
									if (TAdressExportVorlage.IsVorlageNeedToAdd(wawi))
									{
										var id = TAdressExportVorlage.AddVorlage(wawi);

										// Configured provider names that LogistikerUtils cannot
										// resolve are dropped. Matching below compares resolved
										// provider Name values, not the raw configured strings.
										var allowedLogistiker = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if (l != null)
												allowedLogistiker.Add(l);
										}
										// For each TLogistik row whose name resolves to an allowed
										// provider, every shipping method linked to it through the
										// Logistik column gets the new address template id.
										foreach (var versand in wawi.Select<TLogistik>().Execute())
										{
											var logistiker = LogistikerUtils.GetLogistiker(shop, versand.Name);
											if (logistiker != null && allowedLogistiker.Any(p => p.Name.Equals(logistiker.Name)))
											{
												foreach (var versandart in wawi.Select<Draderel.Wawi.JTL.Table.TVersandart>()
											                             .Where(Draderel.Wawi.JTL.Table.TVersandart.Columns.Logistik, versand.Id)
											                             .Execute())
												{
													// Convert.ToInt32 throws if the returned id does not
													// fit. The exception is caught at the per-shop
													// handler, and the remaining assignments for that
													// shop are skipped.
													versandart.AdressExportVorlage = Convert.ToInt32(id);
													wawi.Save(versandart);
												}
											}
										}

										// The WMS template is added in the same pass right after
										// the address template, with no separate need check.
										var exportVorlageId = TExportVorlage.AddVorlage(wawi);

										var allowedWmsLogistiker = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if (l != null)
												allowedWmsLogistiker.Add(l);
										}
										foreach (var versand in wawi.Select<TLogistik>().Execute())
										{
											var logistiker = LogistikerUtils.GetLogistiker(shop, versand.Name);
											if (logistiker != null && allowedWmsLogistiker.Any(p => p.Name.Equals(logistiker.Name)))
											{
												versand.ExportVorlage = Convert.ToInt32(exportVorlageId);
												wawi.Save(versand);

												// The WMS XML setting is applied per TLogistik id,
												// only for rows that received the template.
												TExportVorlage.SetWmsExportXmlSetting(versand.Id);
											}
										}
									}
								}
								else
								{
									if (TVersandExportVorlage.IsVorlageNeedToAdd(wawi))
									{
										var id = TVersandExportVorlage.AddVorlage(wawi);

										var allowedLogistiker = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if(l != null)
												allowedLogistiker.Add(l);
										}

										// A null result from the select skips assignment, but the
										// template added above stays in place.
										var versandarten = wawi.Select<Draderel.Wawi.JTL.NewTable.TVersandart>().Execute();
										if (versandarten != null)
										{
											foreach (var versandart in versandarten)
											{
												// In the newer layout each shipping method resolves
												// its own provider; methods with no provider or a
												// disallowed one are skipped.
												var logistiker = versandart.GetLogistiker(shop);
												if (logistiker == null)
													continue;
												if (!allowedLogistiker.Any(p => p.Name.Equals(logistiker.Name)))
													continue;

												versandart.VersanddatenExportVorlage = Convert.ToInt32(id);
											    wawi.Save(versandart);
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								// A failure for one shop is logged as a warning, and the outer
								// loop continues with the next shop.
								Log.Warning(ex);
							}
						}, settings.JtlAccess);
					}
				}, new UnicornLogin());
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadAbortException)
			{
				// ResetAbort cancels the pending thread abort so the scheduler thread survives
				// after setup is interrupted.
				Thread.ResetAbort();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadInterruptedException) { }
			catch (DatabaseException e)
			{
				// DatabaseException is logged as an error; any other exception is logged at the
				// stronger Wtf level.
				Log.Error("Could not connect to unicorn database");
				Log.Error(e);
			}
			catch (Exception e)
			{
				Log.Wtf("Could not connect to unicorn/licence database");
				Log.Wtf(e);
			}
		}

        protected override int DoWork()
		{
			try
			{
				DatabaseConnector.DoWith(
					unicorn =>
					{
                        foreach (var shop in UShop.GetActiveLogistican(unicorn))
						{
							Log.ReleaseVerbose("Handle logistican {0}", shop.Name);
							// HandleLogistican logs its own failures, so one broken shop does not
							// stop the others. Only thread abort and interrupt propagate back to
							// this loop.
							HandleLogistican(unicorn, shop);
						}
					}, new UnicornLogin());
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadAbortException)
			{
				// An abort rethrown from HandleLogistican lands here, so remaining shops are
				// skipped for this run.
				Thread.ResetAbort();
				return 0;
			}
			catch (ThreadInterruptedException) { return 0; }
			catch (DatabaseException e)
			{
				Log.Error("Could not connect to unicorn database");
				Log.Error(e);
			}
			catch (Exception e)
			{
				Log.Wtf("Could not connect to unicorn/licence database");
				Log.Wtf(e);
			}
			return 0;
		}

		/// <summary>
		/// The shop's settings, with the same loopback rewrite as in SetExportForWorkplace, decide
		/// which Wawi database the shipments are read from.
		/// </summary>
		private void HandleLogistican(DatabaseConnector unicorn, UShop shop)
		{
			try
			{
				var pref = ShopSettings.Load(unicorn, shop);
				if (pref.JtlAccess.Instance.ToLower().Contains("localhost") ||
				    pref.JtlAccess.Instance.ToLower().Contains("127.0.0.1"))
				{
					var unicornHost = new UnicornLogin().Instance;
					if (unicornHost.Contains("\\"))
						unicornHost = unicornHost.Substring(0, unicornHost.IndexOf("\\"));
					Log.ReleaseVerbose("logistican is local, unicorn instance is: {0}", unicornHost);
					pref.JtlAccess.Instance = pref.JtlAccess.Instance.Replace("localhost", unicornHost);
					pref.JtlAccess.Instance = pref.JtlAccess.Instance.Replace("127.0.0.1", unicornHost);
					Log.ReleaseVerbose("jtlaccess instance is: {0}", pref.JtlAccess.Instance);
				}

				DatabaseConnector.DoWith(wawi =>
				{
					// A new connector is created and initialised through OnCreate for each shop on
					// each run, before any shipment is passed to it.
					var conn = LogisticanConnectors.Create(shop);
					conn.OnCreate();
					try
					{
						var versaende = VVersand.GetAll(wawi);
						Log.ReleaseVerbose("Found {0} new shippings waiting for label", versaende.Count);
						foreach (var versand in versaende)
						{
							// Called once per shipment, before that shipment reaches the
							// connector.
							CheckForInterruptFlag();
						    // On success the shipment's VChangeCache entry is deleted. On failure
						    // the error callback records the errors and normally deletes the entry
						    // as well.
						    conn.DoWork(versand.Key, o => { VChangeCache.Delete(wawi, versand.Key); }, errors =>
							{
								foreach (var error in errors)
								{
									// Each recognised error sets a fixed German message.
									// Unrecognised errors fall through to their own Message text.
									var handled = false;
									if (error == ItemError.Logistican.BestellungNotFound)
									{
                                        ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Bestellung wurde nicht gefunden.");
										handled = true;
									}
									// Returning here leaves the callback before the VChangeCache
									// delete, so the entry stays and any remaining errors in the
									// list are not recorded.
									if (error == ItemError.Logistican.LabelAlreadyInProcess)
									{
										// just wait for other workstation to finish label printing
										return;
									}
									if (error == ItemError.Logistican.LieferadresseNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Lieferadresse wurde nicht gefunden.");
										handled = true;
									}
									if (error == ItemError.Logistican.LieferscheinNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Lieferschein wurde nicht gefunden.");
										handled = true;
									}
									if (error == ItemError.Logistican.LogistikerNotAllowed)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker ist für diesen Connector nicht freigeschaltet.");
										handled = true;
									}
									if (error == ItemError.Logistican.LogistikerNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker wird von unicorn 2 nicht unterstützt.");
										handled = true;
									}
									if (error == ItemError.Logistican.LogistikerNotSupported)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker wird von diesem Connector nicht unterstützt.");
										handled = true;
									}
									// The unknown-error case passes a null text to SetError.
									if (error == ItemError.Logistican.UnknownLogisticanError)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                null);
										handled = true;
									}
									if (error == ItemError.Logistican.VersandArtNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Versandart wurde nicht gefunden.");
										handled = true;
									}
									if (error == ItemError.Logistican.VersandNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Versand wurde nicht gefunden.");
										handled = true;
									}
									if (error == ItemError.Logistican.ParcelNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Es wurde keine Paketgröße definiert.");
										handled = true;
									}
									// A wrong workstation clears the in-process marker instead of
									// recording an error. It also returns early, so the
									// VChangeCache entry is kept.
									if (error == ItemError.Logistican.WrongWorkstation)
									{
										ULabel.RemoveInProcess(unicorn, shop, versand.Key.WawiId, null);
										return;
									}

									if (!handled)
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                error.Message);
								}

								// The delete runs only after every error was processed without an
								// early return.
								VChangeCache.Delete(wawi, versand.Key);
							});
						}
					}
					catch (Exception e)
					{
						// An exception here stops the remaining shipments of this shop. It is
						// logged as a warning, and the connection block ends normally.
						Log.Warning(e);
					}
				}, pref.JtlAccess);
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadAbortException) { throw; }
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadInterruptedException) { throw; }
			catch (DatabaseException e)
			{
				// This catch runs only for failures outside the inner try, such as loading
				// settings or opening the Wawi connection.
				Log.Error("Could not connect to unicorn database");
				Log.Error(e);
			}
			catch (Exception e)
			{
				Log.Wtf("Could not connect to unicorn/licence database");
				Log.Wtf(e);
			}
		}
	}
}
