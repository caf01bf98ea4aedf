/*
 * Pushes shipment and logistics state of one shop's orders from the wawi database to the
 * marketplace, and records the results in the unicorn database. OnCreate and OnDestroy raise and
 * lower a shared running counter in the application settings around the task's life. DoWork opens
 * a unicorn connection and, inside it, a wawi connection, then runs three passes in order: shipped
 * orders, orders in logistics, and orders whose tracking was set afterwards. Every pass hands
 * orders to the marketplace with success and error callbacks, and those callbacks write local
 * flags back through UBestellung and UVersand. SetJob writes progress text to the task record
 * throughout, so the current step can be read from the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Marketplace;
using Draderel.Marketplace.Enums;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using THintergrundDienst = Draderel.Wawi.JTL.NewTable.THintergrundDienst;

namespace Draderel.Scheduler.Tasks
{
	/// <summary>
	/// Task to send ready orders to marketplace
	/// </summary>
	public class TaskSyncBestellungSent : SyncTask
	{
		#region Constructors

		/// <summary>
		/// Ctor.
		/// </summary>
		public TaskSyncBestellungSent(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
		{
			ExceptionUtils.DoCatched(delegate
			{
				// Identifier includes the shop id, e.g. shop 5 gives
				// "TaskSyncBestellungSent.shop=5".
				TaskIdentifierName = string.Format("TaskSyncBestellungSent.shop={0}", shop.Id);
			});
		}

		/// <summary>
		/// Ctor.
		/// </summary>
		public TaskSyncBestellungSent(UShop shop, ShopSettings shopSettings, ModuloSplit split) : base(shop, shopSettings, split)
		{
			ExceptionUtils.DoCatched(delegate 
			{
				// The split is appended so several split instances for one shop get distinct
				// identifiers, e.g. "TaskSyncBestellungSent.shop=5.split=" followed by the split's
				// string form.
				TaskIdentifierName = string.Format("TaskSyncBestellungSent.shop={0}.split={1}", shop.Id, split);
			});
		}

		#endregion

		/// <summary>
		/// On task create.
		/// </summary>
		public override void OnCreate()
		{
			base.OnCreate();

			// Increment running counter
			DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
			{
				ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
				// OrderSyncActive counts running instances of this task; a zero or negative stored
				// value restarts the count at 1 instead of adding to it.
				settings.OrderSyncActive = settings.OrderSyncActive > 0 ? settings.OrderSyncActive + 1 : 1;
				SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings);
			}, new UnicornLogin());
		}

		/// <summary>
		/// On task destroy.
		/// </summary>
		public override void OnDestroy()
		{
			// Waits five seconds before lowering the counter, so the count stays raised a little
			// past the end of the work.
			Thread.Sleep(5000);

			// Decrement running counter
			DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
			{
				ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
				// Decrement is floored at 0, so an extra destroy cannot drive the shared counter
				// negative.
				settings.OrderSyncActive = settings.OrderSyncActive > 0 ? settings.OrderSyncActive - 1 : 0;
				SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings);
			}, new UnicornLogin());
		}

		/// <summary>
		/// Stores a progress text for this task and shop in the task table; a database failure is
		/// only logged, so progress reporting never interrupts the sync.
		/// </summary>
		public void SetJob(string job)
		{
			try
			{
				UTask.SetJob(unicorn, marketplace.Shop, GetType(), null, 0, this.lastExecutor, job);
			}
			catch(Exception ex)
			{
				Log.Warning("Could not save task job {0} to database", job);
				Log.Warning(ex);
			}
		}

		/// <summary>
		/// Removes this task's record for the shop; like SetJob, failures are logged and swallowed.
		/// </summary>
		public override void DeleteJob()
		{
			try
			{
				UTask.Delete(unicorn, marketplace.Shop, GetType(), null, 0);
			}
			catch(Exception ex)
			{
				Log.Warning("Could not delete task from database");
				Log.Warning(ex);
			}
		}
		/// <summary>
		/// Do the work.
		/// </summary>
		protected override int DoWork()
		{
			// Marketplaces with the Logistiker feature are skipped entirely and report 0 processed
			// orders.
			if(this.marketplace.Supports(Features.Logistiker))
				return 0;

			try
			{
				SetJob(string.Format("Process TaskSyncBestellungSent for shop {0}", marketplace.Shop));
				
				Log.Method();

				CheckForInterruptFlag();
				// Licence key and mail are read once up front because the cancellation calls
				// inside the callbacks need them.
				string licenceKey = Lic.GetLicence(licence);
				string licenceMail = Lic.GetEMail(licence);
				return DatabaseConnector.DoWith<int>(delegate(DatabaseConnector unicorn)
				{
					// Shop settings are reloaded from the database here rather than using the
					// constructor's copy; their JtlAccess selects the wawi connection opened
					// below.
					ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, marketplace.Shop, false);
					return DatabaseConnector.DoWith(delegate(DatabaseConnector wawi)
					{
						// A wawi version mismatch ends the run with -1 before any order is
						// touched.
						if(!TVersion.CheckWawiVersion(unicorn, wawi))
							return -1;

						SetJob(string.Format("Check wawi worker state for shop {0}", marketplace.Shop));

						if(THintergrundDienst.IsEnabled(wawi, marketplace.Shop))
						{
							// Bestellungen in Wawi bereits gesetzt, DB (Zahlung, Versandkosten, etc.) ist aber noch nicht in Jtl-View
							int waitTime = TWorkerInfo.GetWaitTime(wawi);
							// The wait is capped at 45 seconds and polled every 2.5 seconds, e.g.
							// a wait time of 120 gives an end 45 seconds out, about 18 sleeps,
							// with an interrupt check after each.
							if(waitTime > 0)
							{
								DateTime end = DateTime.Now.AddSeconds(waitTime);
								if(end > DateTime.Now.AddSeconds(45))
									end = DateTime.Now.AddSeconds(45);

								SetJob(string.Format("Wait till {1} for shop {0}", marketplace.Shop, end.ToString()));

								while(DateTime.Now < end)
								{
									Thread.Sleep(2500);

									CheckForInterruptFlag();
								}
							}
						}

						// count is raised only inside the marketplace success callbacks of the
						// first and third passes, and is the value DoWork returns.
						int count = 0;

						SetJob(string.Format("Check sent orders for shop {0}", marketplace.Shop));

						// First pass: shipped orders; unlike the later passes it has no
						// surrounding try, so an exception here leaves this lambda.
						List<BestellVersandInfo> sends = this.jtl.GetVersand(wawi, unicorn, true, marketplace.SteuerRelevantesLand, false);
						Log.ReleaseVerbose("Got {0} shipped Bestellungen from wawi", sends.Count);

						SetJob(string.Format("Got {1} shipped Bestellungen from wawi for shop {0}", marketplace.Shop, sends.Count));

						foreach(BestellVersandInfo sendOrder in sends)
						{
							ProcessUtilsSettings.CheckAndThrottleCPU();

							bool hasSend = false;
							// trackingIdFound is not reset between delivery notes, so once one
							// shipment carries a tracking number, every later shipment of the
							// order counts as sent.
							bool trackingIdFound = false;
							foreach(LieferscheinVersandInfo deliveryNote in sendOrder.LieferscheinVersandInfos)
							{
								foreach(VersandInfo sendInfo in deliveryNote.VersandInfos)
								{
									if(sendInfo.TrackingNummer.HasContent())
										trackingIdFound = true;

									// A shipment is held back only while no tracking number has
									// been seen, the carrier requires one, and it is younger than
									// 16 hours; e.g. created 10 hours ago it is skipped, created
									// 20 hours ago it sets hasSend.
									if(!trackingIdFound && sendInfo.TrackingIDPflicht && !(sendInfo.Erstelldatum <= DateTime.Now.AddHours(-16)))
										continue;

									hasSend = true;
								}
							}

							if(hasSend)
							{
								// Auftragsbestätigung setzen (falls durch Händler, nicht automatisch)
								try
								{
									// Confirmation is sent only when the marketplace lets the
									// merchant confirm and a confirmation method is configured;
									// its errors are ignored and exceptions only logged, so
									// shipping below always proceeds.
									if(this.marketplace.Supports(Features.AuftragsbestätigungDurchHändler) && !(this.marketplace.OrderBestätigungsMethode == OrderBestätigung.KeineAuftragsbestätigung))
									{
										Log.ReleaseVerbose("SettAuftragsbestätigunDurchHändler({0})", sendOrder.Bestellung);
										SetJob(string.Format("SettAuftragsbestätigunDurchHändler({0})", sendOrder.Bestellung));

										marketplace.SettAuftragsbestätigung(sendOrder, delegate(Bestellung success)
										{
											ExceptionUtils.DoCatched(delegate
											{
												UBestellung.SetOrderConfirmation(unicorn, marketplace.Shop, sendOrder.Bestellung, true);
											});
										},
										delegate(List<ItemError> err)
										{
										});
									}
								}
								catch(Exception ex)
								{
									Log.Warning(ex);
								}

								// Versand für Bestellung setzen
								Log.ReleaseVerbose("SettVersendet({0})", sendOrder.Bestellung);
								SetJob(string.Format("SettVersendet({0})", sendOrder.Bestellung));

								// On success, a returned VersandInfo is stored alone; on null,
								// every shipment of every delivery note of the order is stored
								// instead.
								marketplace.SettVersendet(sendOrder, delegate(VersandInfo versandInfo)
								{
									try
									{
										count++;

										if(versandInfo != null)
											UVersand.Add(unicorn, marketplace.Shop, sendOrder.Bestellung, versandInfo);
										else
										{
											foreach(LieferscheinVersandInfo deliveryNote in sendOrder.LieferscheinVersandInfos)
											{
												foreach(VersandInfo sendInfo in deliveryNote.VersandInfos)
												{
													UVersand.Add(unicorn, marketplace.Shop, sendOrder.Bestellung, sendInfo);
												}
											}
										}

										Log.ReleaseVerbose("{0} Complete = {1}", sendOrder.Bestellung, sendOrder.Complete);
										SetJob(string.Format("{0} Complete = {1}", sendOrder.Bestellung, sendOrder.Complete));

										// With partial shipping supported, an incomplete order
										// keeps its sent flag unset; otherwise it is marked sent
										// with the tracking state found above.
										if(!this.marketplace.Supports(Features.TeilVersand) || sendOrder.Complete)
											UBestellung.SetSend(unicorn, marketplace.Shop, sendOrder.Bestellung, true, trackingIdFound);
									}
									catch
									{
										// Any failure while recording the success still marks the
										// order sent, so a marketplace-accepted shipment is not
										// left unflagged locally.
										UBestellung.SetSend(unicorn, marketplace.Shop, sendOrder.Bestellung, true, trackingIdFound);
									}
								},
								delegate(List<ItemError> errors)
								{
									// Errors meaning the order is already sent, cancelled, locked,
									// in that state, or tracked count as done: the order is marked
									// sent with tracking set to true.
									if(errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Bestellungen.OrderAlreadyCancelled.Code;
									}) || errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Bestellungen.OrderAlreadySent.Code;
									}) ||  errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Bestellungen.OrderIsntEditable.Code;
									}) || errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Bestellungen.OrderStateAlreadySet.Code;
									}) || errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Logistican.TrackingAlreadySet.Code;
									}))
									{
										UBestellung.SetSend(unicorn, marketplace.Shop, sendOrder.Bestellung, true, true);
									}
									else if(errors.Any(delegate(ItemError error)
									{
										return error.Code == ItemError.Bestellungen.SentNotPossibleBecauseOrderCancelled.Code;
									}) || errors.Any(delegate(ItemError error)
									{
										return error.Message.Contains("cancelled");
									}))
									{
										try
										{
											Storno storno = new Storno(sendOrder.Bestellung, StornoReason.CancelledByCustomer);
											this.jtl.SetStorno(wawi, unicorn, storno, licenceKey, shopSettings, licenceMail);
										}
										catch(Exception ex)
										{
											Log.Warning(ex);
										}
									}
									else
									{
										// Any other error leaves the local flag unset and only
										// logs the errors.
										Log.Warning("Could not set {0} Send: {1}", sendOrder.Bestellung, errors.AsString());
									}
								});
							}
							else
							{
								try
								{
									// Orders without a reportable shipment are announced as in
									// logistics once; the local flag is set on success or when the
									// marketplace says it is already in logistics or already
									// tracked, and other errors leave it unset for a later run.
									if(!UBestellung.GetInLogistics(unicorn, marketplace.Shop, sendOrder.Bestellung))
									{
										marketplace.SetInLogistics(sendOrder, onSuccess => 
										{
											UBestellung.SetInLogistics(unicorn, marketplace.Shop, sendOrder.Bestellung, true);
										},
										errors => 
										{
											if(errors.Any(error => error.Code == ItemError.Logistican.AlreadyInLogistics.Code) || errors.Any(error => error.Code == ItemError.Logistican.TrackingAlreadySet.Code))
											{
												UBestellung.SetInLogistics(unicorn, marketplace.Shop, sendOrder.Bestellung, true);
											}
										});
									}
								}
								catch(Exception ex)
								{
									Log.Warning(ex);
								}

								Log.ReleaseVerbose("Order {0} was sent, but hasn't yet a required tracking id", sendOrder.Bestellung);
							}
						}

						Log.ReleaseVerbose("Finished {0} shipped Bestellungen from wawi", sends.Count);
						SetJob(string.Format("Finished {0} shipped Bestellungen from wawi for shop {1}", sends.Count, marketplace.Shop));

						CheckForInterruptFlag();

						// Initialised empty so the final log line has a count even when GetVersand
						// throws.
						List<BestellVersandInfo> logistics = new List<BestellVersandInfo>();
						try
						{
							// Second pass: orders in logistics, each announced only if not yet
							// flagged; failures per order and for the whole pass are logged and
							// the run continues.
							logistics = this.jtl.GetVersand(wawi, unicorn, false, marketplace.SteuerRelevantesLand, false);
							Log.ReleaseVerbose("Got {0} Bestellungen in logistics from wawi", logistics.Count);
							SetJob(string.Format("Got {1} Bestellungen in logistics from wawi for shop {0}", marketplace.Shop, logistics.Count));

							foreach(BestellVersandInfo jtlSendOrder in logistics)
							{
								try
								{
									if(!UBestellung.GetInLogistics(unicorn, marketplace.Shop, jtlSendOrder.Bestellung))
									{
										marketplace.SetInLogistics(jtlSendOrder, onSuccess => 
										{
											UBestellung.SetInLogistics(unicorn, marketplace.Shop, jtlSendOrder.Bestellung, true);
										},
										errors => 
										{
											if(errors.Any(error => error.Code == ItemError.Logistican.AlreadyInLogistics.Code) || errors.Any(error => error.Code == ItemError.Logistican.TrackingAlreadySet.Code))
											{
												UBestellung.SetInLogistics(unicorn, marketplace.Shop, jtlSendOrder.Bestellung, true);
											}
										});
									}
								}
								catch(Exception ex)
								{
									Log.Warning(ex);
								}
							}
						}
						catch(Exception ex)
						{
							Log.Warning(ex);
						}

						Log.ReleaseVerbose("Finished {0} Bestellungen in logistics from wawi", logistics.Count);
						SetJob(string.Format("Finished {0} Bestellungen in logistics from wawi for shop {1}", logistics.Count, marketplace.Shop));

						CheckForInterruptFlag();

						List<BestellVersandInfo> versended = new List<BestellVersandInfo>();

						try
						{
							// Third pass, for orders whose tracking was set afterwards; only
							// orders with at least one tracking number are sent, regardless of
							// shipment age.
							versended = this.jtl.GetVersand(wawi, unicorn, true, marketplace.SteuerRelevantesLand, true);
							Log.ReleaseVerbose("Got {0} Bestellungen set tracking afterwards from wawi", versended.Count);
							SetJob(string.Format("Got {1} Bestellungen set tracking afterwards from wawi for shop {0}", marketplace.Shop, versended.Count));

							foreach(BestellVersandInfo versendetOrder in versended)
							{
								ProcessUtilsSettings.CheckAndThrottleCPU();

								bool trackingIdFound = false;
								foreach(LieferscheinVersandInfo deliveryNote in versendetOrder.LieferscheinVersandInfos)
								{
									foreach(VersandInfo sendInfo in deliveryNote.VersandInfos)
									{
										if(sendInfo.TrackingNummer.HasContent())
											trackingIdFound = true;
									}
								}

								if(trackingIdFound)
								{
									// Auftragsbestätigung setzen (falls durch Händler, nicht automatisch)
									try
									{
										if(this.marketplace.Supports(Features.AuftragsbestätigungDurchHändler) && !(this.marketplace.OrderBestätigungsMethode == OrderBestätigung.KeineAuftragsbestätigung))
										{
											Log.ReleaseVerbose("SettAuftragsbestätigunDurchHändler({0})", versendetOrder.Bestellung);
											SetJob(string.Format("SettAuftragsbestätigunDurchHändler({0})", versendetOrder.Bestellung));

											marketplace.SettAuftragsbestätigung(versendetOrder, delegate(Bestellung success)
											{
												ExceptionUtils.DoCatched(delegate
												{
													UBestellung.SetOrderConfirmation(unicorn, marketplace.Shop, versendetOrder.Bestellung, true);
												});
											},
											delegate(List<ItemError> err)
											{
											});
										}
									}
									catch(Exception ex)
									{
										Log.Warning(ex);
									}

									// Versand für Bestellung setzen
									Log.ReleaseVerbose("SettVersendet({0})", versendetOrder.Bestellung);
									SetJob(string.Format("SettVersendet({0})", versendetOrder.Bestellung));

									marketplace.SettVersendet(versendetOrder, delegate(VersandInfo versandInfo)
									{
										try
										{
											count++;

											if(versandInfo != null)
												UVersand.Add(unicorn, marketplace.Shop, versendetOrder.Bestellung, versandInfo);
											else
											{
												foreach(LieferscheinVersandInfo deliveryNote in versendetOrder.LieferscheinVersandInfos)
												{
													foreach(VersandInfo sendInfo in deliveryNote.VersandInfos)
													{
														UVersand.Add(unicorn, marketplace.Shop, versendetOrder.Bestellung, sendInfo);
													}
												}
											}

											Log.ReleaseVerbose("{0} Complete = {1}", versendetOrder.Bestellung, versendetOrder.Complete);
											SetJob(string.Format("{0} Complete = {1}", versendetOrder.Bestellung, versendetOrder.Complete));

											if(!this.marketplace.Supports(Features.TeilVersand) || versendetOrder.Complete)
												UBestellung.SetSend(unicorn, marketplace.Shop, versendetOrder.Bestellung, true, trackingIdFound);
										}
										catch
										{
											UBestellung.SetSend(unicorn, marketplace.Shop, versendetOrder.Bestellung, true, trackingIdFound);
										}
									},
									delegate(List<ItemError> errors)
									{
										// Error handling is narrower than in the first pass: only
										// the explicit cancellation code books a cancellation, and
										// every other error still marks the order sent.
										if(errors.Any(delegate(ItemError error)
										{
											return error.Code == ItemError.Bestellungen.SentNotPossibleBecauseOrderCancelled.Code;
										}))
										{
											try
											{
												Storno storno = new Storno(versendetOrder.Bestellung, StornoReason.CancelledByCustomer);
												this.jtl.SetStorno(wawi, unicorn, storno, licenceKey, shopSettings, licenceMail);
											}
											catch(Exception ex)
											{
												Log.Warning(ex);
											}
										}
										else
										{
											UBestellung.SetSend(unicorn, marketplace.Shop, versendetOrder.Bestellung, true, trackingIdFound);
										}
									});
								}
							}
						}
						catch(Exception ex)
						{
							Log.Warning(ex);
						}

						Log.ReleaseVerbose("Finished {0} Bestellungen set tracking afterwards from wawi", versended.Count);
						SetJob(string.Format("Finished {0} Bestellungen set tracking afterwards from wawi for shop {1}", versended.Count, marketplace.Shop));

						CheckForInterruptFlag();

						// Flush and Finish are called once, after all three passes have handed
						// their orders to the marketplace.
						marketplace.Flush();
						marketplace.Finish();

						return count;
					}, shopSettings.JtlAccess);

				}, new UnicornLogin());
			}
			catch(ThreadAbortException)
			{
				// An aborted thread has its abort reset and reports 0 processed orders instead of
				// ending the thread.
				Thread.ResetAbort();
				return 0;
			}
		}
	}
}
