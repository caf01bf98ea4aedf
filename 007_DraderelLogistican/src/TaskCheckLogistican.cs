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
	public class TaskCheckLogistican : Task
	{
		public static void SetExportForWorkplace()
		{
			try
			{
				var pathAdress = System.IO.Path.GetDirectoryName(TAdressExportVorlage.WawiExportPfad);
				var pathWms = System.IO.Path.GetDirectoryName(TExportVorlage.WmsExportPfad);

				if (!System.IO.Directory.Exists(pathAdress))
					System.IO.Directory.CreateDirectory(pathAdress);

				if (!System.IO.Directory.Exists(pathWms))
					System.IO.Directory.CreateDirectory(pathWms);

				DirectoryUtils.GrandFullAccessToEveryone(pathAdress);
				DirectoryUtils.GrandFullAccessToEveryone(pathWms);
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
							var uni = new UnicornLogin().Instance;
							if (uni.Contains("\\"))
								uni = uni.Substring(0, uni.IndexOf("\\"));
							settings.JtlAccess.Instance = settings.JtlAccess.Instance.Replace("localhost", uni);
							settings.JtlAccess.Instance = settings.JtlAccess.Instance.Replace("127.0.0.1", uni);
						}

						DatabaseConnector.DoWith(wawi =>
						{
							try
							{
								if (JtlConnector.MinVersion > TVersion.GetVersion(wawi, shop))
								{
									if (TAdressExportVorlage.IsVorlageNeedToAdd(wawi))
									{
										var id = TAdressExportVorlage.AddVorlage(wawi);

										var logs = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if (l != null)
												logs.Add(l);
										}
										foreach (var versand in wawi.Select<TLogistik>().Execute())
										{
											var logistiker = LogistikerUtils.GetLogistiker(shop, versand.Name);
											if (logistiker != null && logs.Any(p => p.Name.Equals(logistiker.Name)))
											{
												foreach (var dsp_art in wawi.Select<Draderel.Wawi.JTL.Table.TVersandart>()
											                             .Where(Draderel.Wawi.JTL.Table.TVersandart.Columns.Id, versand.Id)
											                             .Execute())
												{
													dsp_art.AdressExportVorlage = Convert.ToInt32(id);
													wawi.Save(dsp_art);
												}
											}
										}

										var l_id = TExportVorlage.AddVorlage(wawi);

										var logsd = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if (l != null)
												logsd.Add(l);
										}
										foreach (var versand in wawi.Select<TLogistik>().Execute())
										{
											var logistiker = LogistikerUtils.GetLogistiker(shop, versand.Name);
											if (logistiker != null && logsd.Any(p => p.Name.Equals(logistiker.Name)))
											{
												versand.ExportVorlage = Convert.ToInt32(l_id);
												wawi.Save(versand);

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

										var logs = new List<ILogistiker>();
										foreach (var logistiker in settings.LogisticanAllowedLogistiker)
										{
											var l = LogistikerUtils.GetLogistiker(shop, logistiker);
											if(l != null)
												logs.Add(l);
										}

										var dsp_arts = wawi.Select<Draderel.Wawi.JTL.NewTable.TVersandart>().Execute();
										if (dsp_arts != null)
										{
											foreach (var dsp_art in dsp_arts)
											{
												var logistiker = dsp_art.GetLogistiker(shop);
												if (logistiker == null)
													continue;
												if (!logs.Any(p => p.Name.Equals(logistiker.Name)))
													continue;

												dsp_art.VersanddatenExportVorlage = Convert.ToInt32(id);
											    wawi.Save(dsp_art);
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
						}, settings.JtlAccess);
					}
				}, new UnicornLogin());
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadAbortException)
			{
				Thread.ResetAbort();
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadInterruptedException) { }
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
							HandleLogistican(unicorn, shop);
						}
					}, new UnicornLogin());
			}
			// ReSharper disable once EmptyGeneralCatchClause
			catch (ThreadAbortException)
			{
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

		private void HandleLogistican(DatabaseConnector unicorn, UShop shop)
		{
			try
			{
				var pref = ShopSettings.Load(unicorn, shop);
				if (pref.JtlAccess.Instance.ToLower().Contains("localhost") ||
				    pref.JtlAccess.Instance.ToLower().Contains("127.0.0.1"))
				{
					var uni = new UnicornLogin().Instance;
					if (uni.Contains("\\"))
						uni = uni.Substring(0, uni.IndexOf("\\"));
					Log.ReleaseVerbose("logistican is local, unicorn instance is: {0}", uni);
					pref.JtlAccess.Instance = pref.JtlAccess.Instance.Replace("localhost", uni);
					pref.JtlAccess.Instance = pref.JtlAccess.Instance.Replace("127.0.0.1", uni);
					Log.ReleaseVerbose("jtlaccess instance is: {0}", pref.JtlAccess.Instance);
				}

				DatabaseConnector.DoWith(wawi =>
				{
					var conn = LogisticanConnectors.Create(shop);
					conn.OnCreate();
					try
					{
						var versaende = VVersand.GetAll(wawi);
						Log.ReleaseVerbose("Found {0} new shippings waiting for label", versaende.Count);
						foreach (var versand in versaende)
						{
							CheckForInterruptFlag();
						    conn.DoWork(versand.Key, o => { VChangeCache.Delete(wawi, versand.Key); }, errors =>
							{
								foreach (var e in errors)
								{
									var handled = false;
									if (e == ItemError.Logistican.BestellungNotFound)
									{
                                        ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Bestellung wurde nicht gefunden.");
										handled = true;
									}
									if (e == ItemError.Logistican.LabelAlreadyInProcess)
									{
										// just wait for other workstation to finish label printing
										return;
									}
									if (e == ItemError.Logistican.LieferadresseNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Lieferadresse wurde nicht gefunden.");
										handled = true;
									}
									if (e == ItemError.Logistican.LieferscheinNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Lieferschein wurde nicht gefunden.");
										handled = true;
									}
									if (e == ItemError.Logistican.LogistikerNotAllowed)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker ist für diesen Connector nicht freigeschaltet.");
										handled = true;
									}
									if (e == ItemError.Logistican.LogistikerNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker wird von unicorn 2 nicht unterstützt.");
										handled = true;
									}
									if (e == ItemError.Logistican.LogistikerNotSupported)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Logistiker wird von diesem Connector nicht unterstützt.");
										handled = true;
									}
									if (e == ItemError.Logistican.UnknownLogisticanError)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                null);
										handled = true;
									}
									if (e == ItemError.Logistican.VersandArtNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Die Versandart wurde nicht gefunden.");
										handled = true;
									}
									if (e == ItemError.Logistican.VersandNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Der Versand wurde nicht gefunden.");
										handled = true;
									}
									if (e == ItemError.Logistican.ParcelNotFound)
									{
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                "Es wurde keine Paketgröße definiert.");
										handled = true;
									}
									if (e == ItemError.Logistican.WrongWorkstation)
									{
										ULabel.RemoveInProcess(unicorn, shop, versand.Key.WawiId, null);
										return;
									}

									if (!handled)
										ULabel.SetError(unicorn, shop, versand.Key.WawiId,
										                e.Message);
								}

								VChangeCache.Delete(wawi, versand.Key);
							});
						}
					}
					catch (Exception e)
					{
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
