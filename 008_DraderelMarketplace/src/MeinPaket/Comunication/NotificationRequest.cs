/*
 * Builds the XML body of an order notification request that reports shipments (consignments) and
 * cancellations to the marketplace, and routes the reply back to the tasks that produced them. A
 * caller creates the request with access data so the common header is filled, then calls the Add
 * overloads to turn shipping or cancellation tasks into serializable entries. Add also keeps each
 * task in a private list. After sending, the response goes to Handle, which matches each
 * confirmation or error to the kept tasks by consignment id and calls their success or error
 * callbacks. Handle must therefore run on the same instance that the Add calls filled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RestSharp;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings.Access;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
	/// <summary>
	/// Request to send a list of changed orders
	/// </summary>
	[XmlRoot(ElementName = "notificationRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/orders")]
	public class NotificationRequest : IRequest<NotificationResponse>
	{
		/// <summary>
		/// Shipping tasks from both consignment Add overloads, kept so Handle can find them again
		/// by delivery note id; entries accumulate across calls and are never removed.
		/// </summary>
		private readonly List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> versandInfos = new List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>>();

		/// <summary>
		/// Cancellation tasks kept for Handle, which matches them later by the order's shop id.
		/// </summary>
		private readonly List<ResultTask<Storno>> stornoInfos = new List<ResultTask<Storno>>();

		/// <summary>
		/// Public parameterless constructor required by XmlSerializer; Header stays null when this
		/// one is used.
		/// </summary>
		public NotificationRequest()
		{			
		}

		public NotificationRequest(MeinPaketAccess access)
		{
			Header = new Header(access);
		}

		/// <summary>
		/// MeinPaket API common request header
		/// </summary>
		[XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
		public Header Header { get; set; }

		/// <summary>
		/// Consignments (for tracking) of the request
		/// </summary>
		[XmlArray(ElementName = "consignments")]
		public List<Consignment> Consignments { get; set; }

		/// <summary>
		/// Cancellations of the request
		/// </summary>
		[XmlArray(ElementName = "cancellations")]
		public List<Cancellation> Cancellations { get; set; }

		/// <summary>
		/// Request has content?
		/// </summary>
		/// <returns>request has content</returns>
		public bool HasContent()
		{
			// Both lists start null and are created only by the Add overloads, so a fresh request
			// returns false, and so does one whose Add calls received only empty lists.
			return (Consignments != null && Consignments.Count > 0) || (Cancellations != null && Cancellations.Count > 0);
		}

		/// <summary>
		/// Add consignments
		/// </summary>
		/// <param name="infos">VersandInfo</param>
		public void Add(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos)
		{
			// Tasks are kept before any consignment is built, so Handle can still match them even
			// if they produce no entry.
			versandInfos.AddRange(infos);

			if (Consignments == null)
			{
				Consignments = new List<Consignment>();
			}

			foreach (ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>> resultTask in infos)
			{
				var info = resultTask.Item;
				// One consignment per delivery note: an order with two delivery notes yields two
				// consignments with the same OrderId but different ConsignmentIds.
				foreach (var lieferscheinVersandInfo in info.LieferscheinVersandInfos)
				{
					var lieferschein = lieferscheinVersandInfo.GetSomeVersandInfo(lieferscheinVersandInfo);

					var consignment = new Consignment
					{
						OrderId = info.Bestellung.ShopId,
						ConsignmentId = lieferscheinVersandInfo.WawiId.ToString(),
						ConsignmentEntries = new List<ConsignmentEntry>()
					};
					// With no shipping info the consignment is still sent, just without a tracking
					// id.
					if (lieferschein != null)
					{
						if (lieferschein.TrackingNummer.HasContent() == true)
						{
							var vd = lieferschein.TryMapVersandDienstleister();
							// Only tracking numbers whose carrier maps to Dhl are sent; otherwise
							// TrackingId stays null and the element is left out of the XML.
							if (vd == VersandDienstleister.Dhl)
							{
								consignment.TrackingId = lieferschein.TrackingNummer;
							}
						}
					}

					// Entries list the articles of this delivery note, not the whole order.
					foreach (var artikel in lieferscheinVersandInfo.Artikel)
					{
						var entry = new ConsignmentEntry
						{
							ProductId = artikel.ShopId,
							Quantity = artikel.Menge
						};
						consignment.ConsignmentEntries.Add(entry);
					}
					Consignments.Add(consignment);
				}
			}
		}

		/// <summary>
		/// Add consignment
		/// </summary>
		/// <param name="infos">VersandInfo</param>
		public void Add(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos, System.Func<string, Option<Bestellung>> lazyBestellung)
		{
			// Unlike the other overload, this one skips incomplete shipping infos and emits at
			// most one consignment per task. It uses the first delivery note and lists every
			// article of the order looked up through lazyBestellung.
			versandInfos.AddRange(infos);

			if (Consignments == null)
			{
				Consignments = new List<Consignment>();
			}

			foreach (ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>> resultTask in infos)
			{
				var info = resultTask.Item;
				if (info.Complete == false)
				{
					Log.Verbose("Allyouneed.NotificationRequest: BestellVersandInfo is NOT complete!");
					continue;
				}

				Log.Verbose("Allyouneed.NotificationRequest: BestellVersandInfo is complete");

				// First throws if a complete info has no delivery note.
				var lieferscheinVersandInfo = info.LieferscheinVersandInfos.First();

				var versandInfo = lieferscheinVersandInfo.GetSomeVersandInfo(lieferscheinVersandInfo);

				// The consignment is built and added only inside the callback passed to Apply on
				// the looked-up order.
				lazyBestellung(info.Bestellung.ShopId).Apply(bestellung =>
					{
						foreach (var artikel in bestellung.Artikel)
						{
							Log.Verbose("Allyouneed.NotificationRequest: OrderId: {0}, ConsignmentId: {1}, Artikel ShopId {2} ({3})", info.Bestellung.ShopId, lieferscheinVersandInfo.WawiId, artikel.ShopId, artikel.WawiId);
						}

						var consignment = new Consignment
						{
							OrderId = info.Bestellung.ShopId,
							ConsignmentId = lieferscheinVersandInfo.WawiId.ToString(),
							ConsignmentEntries = bestellung.Artikel.Map(artikel => new ConsignmentEntry
							{
								ProductId = artikel.ShopId,
								Quantity = artikel.Menge
							})
						};
						// Same tracking rule as the other overload, but each branch is logged.
						if (versandInfo != null)
						{
							if (versandInfo.TrackingNummer.HasContent() == true)
							{
								var vd = versandInfo.TryMapVersandDienstleister();
								if (vd == VersandDienstleister.Dhl)
								{
									consignment.TrackingId = versandInfo.TrackingNummer;
									Log.Verbose("Allyouneed.NotificationRequest: Logistiker is DHL, TrackingNumber is: {0}", versandInfo.TrackingNummer);
								}
								else
								{
									Log.Verbose("Allyouneed.NotificationRequest: Logistiker is not DHL, hide TrackingNumber");
								}
							}
							else
							{
								Log.Verbose("Allyouneed.NotificationRequest: TrackingNumber is missing");
							}
						}
						else
						{
							Log.Verbose("Allyouneed.NotificationRequest: TrackingNumber is missing");
						}
						Consignments.Add(consignment);
					});
			}
		}


		/// <summary>
		/// Add cancelations
		/// </summary>
		/// <param name="infos">Storno</param>
		public void Add(List<ResultTask<Storno>> infos)
		{
			// Each task becomes one cancellation covering every article of its order.
			stornoInfos.AddRange(infos);

			if (Cancellations == null)
			{
				Cancellations = new List<Cancellation>();
			}

			foreach (var stornoInfo in infos)
			{
				var info = stornoInfo.Item;
				// ConsignmentId repeats the order's shop id, because Handle matches returned
				// cancellations to tasks by comparing their ConsignmentId with that shop id.
				var cancellation = new Cancellation
				{
					OrderId = info.Bestellung.ShopId,
					ConsignmentId = info.Bestellung.ShopId,
					CancellationEnties = new List<CancellationEntry>()
				};
				foreach (var artikel in info.Bestellung.Artikel)
				{
					string productId;
					// With exactly one VakoArtikel entry, that entry's shop id is reported; with
					// zero or several, the article's own shop id is used.
					if (artikel.VakoArtikel.Count == 1)
					{
						productId = artikel.VakoArtikel[0].ShopId;
					}
					else
					{
						productId = artikel.ShopId;
					}

					// Every entry carries the fixed reason DealerRequest and the cancellation's
					// remark as comment.
					var ce = new CancellationEntry
					{
						ProductId = productId,
						Quantity = artikel.Menge,
						Reason = "DealerRequest",
						Comment = info.Bemerkung
					};
					cancellation.CancellationEnties.Add(ce);
				}

				Cancellations.Add(cancellation);
			}
		}

		/// <summary>
		/// Handle response
		/// </summary>
		/// <param name="response">NotificationResponse</param>
		/// <param name="shop">UShop</param>
		public void Handle(NotificationResponse response, UShop shop)
		{
			if (response.Confirmations != null)
			{
				foreach (var confirmation in response.Confirmations)
				{
					if (confirmation.Consignment != null)
					{
						var consignment = confirmation.Consignment;

						// Every kept shipping task that has a delivery note with the confirmed id
						// is notified. The id is compared with the string form of the note's
						// WawiId.
						foreach (var versandInfo in versandInfos)
						{
							var lieferscheinVersandInfo = versandInfo.Item.LieferscheinVersandInfos.Find(lieferschein => Equals(lieferschein.WawiId.ToString(), consignment.ConsignmentId));
							if (lieferscheinVersandInfo != null)
							{
								// Success is reported once for each shipping info of the matched
								// delivery note, with that info as the result.
								lieferscheinVersandInfo.VersandInfos.ForEach(versandInfo.OnSuccess);
							}
						}
					}

					if (confirmation.Cancellation != null)
					{
						var cancellation = confirmation.Cancellation;

						// Only the first cancellation task with a matching shop id is notified;
						// success carries no result.
						var stornoInfo = stornoInfos.Find(stornoTask => Equals(stornoTask.Item.Bestellung.ShopId, cancellation.ConsignmentId));
						if (stornoInfo != null)
						{
							stornoInfo.OnSuccess(null);
						}
					}
				}

				foreach (var error in response.Errors)
				{
					// For example, ErrorCode "E1" and message "Bad item (Code: 42)" give "E1: Bad
					// item (Code: 42)" with ErrorId 42.
					var fullErrorMessage = error.ErrorCode + ": " + error.ErrorMessage;
					// The same one-element list is passed to every task matched by this error.
					var itemError = new ItemError(error.ErrorId, fullErrorMessage, false).ToList();
					if (error.Consignment != null)
					{
						var consignment = error.Consignment;

						foreach (var versandInfo in versandInfos)
						{
							var lieferscheinVersandInfo = versandInfo.Item.LieferscheinVersandInfos.Find(lieferschein => Equals(lieferschein.WawiId.ToString(), consignment.ConsignmentId));
							if (lieferscheinVersandInfo != null)
							{
								versandInfo.OnError(itemError);
							}
						}
					}

					if (error.Cancellation != null)
					{
						var cancellation = error.Cancellation;

						var stornoInfo = stornoInfos.Find(stornoTask => Equals(stornoTask.Item.Bestellung.ShopId, cancellation.ConsignmentId));
						if (stornoInfo != null)
						{
							stornoInfo.OnError(itemError);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// XML shape of one consignment, used both in the request and in the confirmations and errors
	/// of the response, where Handle reads only ConsignmentId.
	/// </summary>
	[XmlType(TypeName = "consignment")]
	public class Consignment
	{
		[XmlElement(ElementName = "orderId")]
		public string OrderId { get; set; }

		[XmlElement(ElementName = "consignmentId")]
		public string ConsignmentId { get; set; }

		[XmlElement(ElementName = "trackingId")]
		public string TrackingId { get; set; }

		/// <summary>
		/// XmlElement on a list writes each entry as a repeated consignmentEntry element with no
		/// wrapping element.
		/// </summary>
		[XmlElement(ElementName = "consignmentEntry")]
		public List<ConsignmentEntry> ConsignmentEntries { get; set; }
	}

	public class ConsignmentEntry
	{
		/// <summary>
		/// productId is written in the common namespace, unlike quantity.
		/// </summary>
		[XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
		public string ProductId { get; set; }

		[XmlElement(ElementName = "quantity")]
		public long Quantity { get; set; }
	}

	[XmlType(TypeName = "cancellation")]
	public class Cancellation
	{
		[XmlElement(ElementName = "orderId")]
		public string OrderId { get; set; }

		[XmlElement(ElementName = "consignmentId")]
		public string ConsignmentId { get; set; }

		[XmlElement(ElementName = "cancellationEntry")]
		public List<CancellationEntry> CancellationEnties { get; set; }
	}

	public class CancellationEntry
	{
		[XmlElement(ElementName = "productId", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
		public string ProductId { get; set; }

		[XmlElement(ElementName = "quantity")]
		public long Quantity { get; set; }

		[XmlElement(ElementName = "reason")]
		public string Reason { get; set; }

		[XmlElement(ElementName = "comment")]
		public string Comment { get; set; }
	}

	/// <summary>
	/// Response of a "notification" request.
	/// </summary>
	[XmlRoot(ElementName = "notificationResponse", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/orders")]
	public class NotificationResponse
	{
		[XmlElement(ElementName = "confirmation")]
		public List<NotificationConfirmation> Confirmations { get; set; }

		[XmlElement(ElementName = "error")]
		public List<NotificationError> Errors { get; set; }
	}

	public class NotificationConfirmation
	{
		[XmlElement(ElementName = "consignment")]
		public Consignment Consignment { get; set; }

		[XmlElement(ElementName = "cancellation")]
		public Cancellation Cancellation { get; set; }
	}

	public class NotificationError
	{
		[XmlElement(ElementName = "errorCode")]
		public string ErrorCode { get; set; }

		[XmlElement(ElementName = "errorMessage")]
		public string ErrorMessage { get; set; }

		[XmlElement(ElementName = "consignment")]
		public Consignment Consignment { get; set; }

		[XmlElement(ElementName = "cancellation")]
		public Cancellation Cancellation { get; set; }

		/// <summary>
		/// Takes the text between "(Code: " and the next ")" in the message and parses it as an
		/// integer; when there is no number to parse, -1 is returned.
		/// </summary>
		public int ErrorId => Option<string>.Create(ErrorMessage)
			.TryMap(s => new System.Text.RegularExpressions.Regex(@"\(Code: (.*?)\)").Match(ErrorMessage).Groups[1].ToString())
			.ParseInt32().GetOrDefault(-1);
	}
}
