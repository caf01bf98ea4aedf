/*
 * Each class gives one parcel carrier the ILogistiker members: a display Name, a TrackingUrl
 * template, a Logo from the LRS resources and a guess whether a shipment arrives today.
 * IsLogistiker maps free text to a carrier in three steps. It strips spaces and uppercases the
 * leading letters, then compares them with a spelling list, then with the letters of TrackingUrl,
 * then with those of Name. Seven classes answer IsDeliveredToday by filling TrackingUrl from a
 * Sending through UrlAufbereiten, fetching the page with HttpUtils.Get and searching its
 * lowercased text for status phrases; the other three always return false. Only one class stores a
 * parsed delivery window in between.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

using LRS = Draderel.Common.Properties.Resources;
using System.Drawing;

#endregion

namespace Draderel.Common.Exchange.Logistiker
{
	/// <summary>
	/// Recognised by IsLogistiker; its IsDeliveredToday answers false without sending a request.
	/// </summary>
	public class ParcelOne : ILogistiker
	{
		/// <summary>
		/// Never assigned in this class, so Between returns null.
		/// </summary>
		private string between;
		/// <summary>
		/// Spellings compared with the uppercased letter prefix of the input, so each entry is
		/// written without spaces.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "PARCELONE", "PARCEL.ONE" };

		public string Name { get { return "PARCEL.ONE"; } }
		public string TrackingUrl { get { return @"https://parcel.one/tracking"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				// Removes all spaces, keeps the run of ASCII letters at the start and uppercases
				// it: "Parcel One 24" becomes "ParcelOne24" and then "PARCELONE". A null name
				// throws in Replace and ends in the catch below.
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				// An empty name, or one starting with a digit or punctuation, has no letter prefix
				// and matches nothing.
				if (string.IsNullOrEmpty(logLevel))
					return false;
				// Exact match against the known spellings. Below, the letter prefix of TrackingUrl
				// must match as a whole, and any key contained in the letter prefix of Name matches.
				if (notationScope.Contains(logLevel))
					return true;
				// The colon after the scheme ends the letter run, so this step compares the input
				// with the scheme letters of TrackingUrl.
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name PARCEL.ONE reduces to PARCEL, since the dot ends the letter run. An input
				// of "Parcel.One" also reduces to PARCEL, misses the list above and matches here
				// because PARCEL contains itself.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				// Any exception, such as the one from a null name, is reported as no match.
				return false;
			}
		}

		/// <summary>
		/// Replaces each #...# placeholder of TrackingUrl with data from the sending; a placeholder
		/// whose value is missing stays in the URL as literal text, and Replace leaves text without
		/// that placeholder unchanged.
		/// </summary>
		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			// Every link of Kunde.Adresse.PLZ is tested, so a sending without customer or address
			// skips this step instead of throwing.
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			// SendDate is nullable; day and month are written with two digits and the year with
			// four, so a day of 5 becomes "05".
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		/// <summary>
		/// Always false for this carrier, without any request.
		/// </summary>
		public bool IsDeliveredToday(Sending sending)
		{
			return false;
		}

		/// <summary>
		/// Image taken from the LRS resource class.
		/// </summary>
		public Bitmap Logo { get { return LRS.parcelOne; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Checks delivery through a tracking page whose template takes the ident code and the send
	/// date.
	/// </summary>
	public class DeutschePost : ILogistiker
	{
		/// <summary>
		/// Never assigned in this class, so Between returns null.
		/// </summary>
		private string between;
		/// <summary>
		/// Short forms work through the prefix reduction: "DP 123" becomes "DP123" and then DP,
		/// which is listed.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "POST", "POSTDE", "POSTDEUTSCHLAND", "DEUTSCHEPOST", "DP", "DPOST", "INTERNETMARKE" };

		public string Name { get { return "Deutsche Post"; } }
		/// <summary>
		/// Besides #IdentCode#, this template holds #Tag#, #Monat# and #Jahr#, which UrlAufbereiten
		/// fills from SendDate.
		/// </summary>
		public string TrackingUrl { get { return @"https://www.deutschepost.de/sendung/simpleQueryResult.html?form.sendungsnummer=#IdentCode#&form.einlieferungsdatum_tag=#Tag#&form.einlieferungsdatum_monat=#Monat#&form.einlieferungsdatum_jahr=#Jahr#"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name reduces to DEUTSCHEPOST, so an input such as "Deutsche" matches here by
				// containment even though it is not listed.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			// Fetches the filled tracking page; a null or empty response means false.
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				// Lowercased once so that every phrase below, all written in lower case, matches
				// regardless of the page's casing.
				homepageSource = homepageSource.ToLower();
				// True only while "in der zustellung" appears and "zugestellt" does not, so a page
				// that also reports delivery gives false.
				if (homepageSource.Contains("in der zustellung") && !homepageSource.Contains("zugestellt"))
					return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.deutschePost; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Checks delivery through a tracking page addressed by the ident code alone.
	/// </summary>
	public class DHL : ILogistiker
	{
		private string between;
		/// <summary>
		/// Spellings with suffixes, compared whole: "DHL Express" loses its space and reduces to
		/// DHLEXPRESS.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "DHL", "DHLINTERNATIONAL", "DHLNATIONAL", "DHLGMBH", "DHLAG", "DHLINTRASHIP", "DHLEXPRESS", "DHLVERSENDEN", "DHLEXPRESSGWS" };

		public string Name { get { return "DHL"; } }
		/// <summary>
		/// Only #IdentCode# occurs here, so UrlAufbereiten changes nothing else in this template.
		/// </summary>
		public string TrackingUrl { get { return @"https://nolp.dhl.de/nextt-online-public/set_identcodes.do?idc=#IdentCode#&lang=de"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name reduces to DHL, so shorter inputs such as "DH" also match by containment.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			// A null or empty response means false.
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// Needs "zustellfahrzeug" on the page and no "zugestellt"; the lowercasing above
				// makes both tests case-insensitive.
				if (homepageSource.Contains("zustellfahrzeug") && !homepageSource.Contains("zugestellt"))
					return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.dhl; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Besides answering IsDeliveredToday, this class parses the expected delivery window into
	/// between.
	/// </summary>
	public class DPD : ILogistiker
	{
		/// <summary>
		/// Written only by IsDeliveredToday and never cleared, so Between shows the window from the
		/// latest page that had one, or null before any such page.
		/// </summary>
		private string between;
		/// <summary>
		/// Long forms compared whole after spaces are removed: "DPD Cloud" becomes DPDCLOUD, which
		/// is listed.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "DPD", "DEUTSCHERPAKETDIENST", "DYNAMICPARCELDISTRIBUTION", "DPDCLOUDSERVICE", "DPDCLOUD" };

		public string Name { get { return "DPD"; } }
		public string TrackingUrl { get { return @"http://extranet.dpd.de/cgi-bin/delistrack?typ=1&lang=de&pknr=#IdentCode#"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name DPD does not contain DPDILOXX, so an input of "DPD iloxx" fails every step
				// here and is matched by the ILoxx list instead.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		/// <summary>
		/// Read Between only after this call, because the window is stored as a side effect before
		/// the yes or no is decided.
		/// </summary>
		public bool IsDeliveredToday(Sending sending)
		{
			// A null or empty response means false and leaves between as it was.
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// This marker only drives the window parsing; the answer itself is decided by the
				// status tests further down.
				if (homepageSource.Contains(@"erwartete zustellung: heute,"))
				{
					var timeString = string.Empty;
					// Takes 80 characters from the marker on. Substring throws when fewer remain,
					// and the assignment to timeString then does not run.
					ExceptionUtils.DoCatched(() => { timeString = homepageSource.Substring(homepageSource.IndexOf(@"erwartete zustellung: heute,"), 80); }, false);
					// Removing the marker, HTML fragments and "uhr" leaves the digits. For
					// example, "erwartete zustellung: heute, 10:30&nbsp;-&nbsp;12:30 uhr</td>"
					// becomes "10:30 - 12:30" once the regex and Trim have run.
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"erwartete zustellung: heute,", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"&nbsp;", " "); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"uhr", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"</td>", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"</tr>", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"</table>", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"</div>", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"<br>", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Replace(@"<div>", string.Empty); }, false);
					// Drops every character except digits, colon, hyphen and space, removing
					// whatever word or markup survived the replacements above.
					ExceptionUtils.DoCatched(() => { timeString = Regex.Replace(timeString, @"[^0-9:\- ]", string.Empty); }, false);
					ExceptionUtils.DoCatched(() => { timeString = timeString.Trim(); }, false);
					// An empty result leaves between unchanged.
					if (timeString.HasContent())
					{
						// Adds the unit back after "uhr" was stripped, giving "10:30 - 12:30 Uhr"
						// for the example above.
						timeString = timeString + " Uhr";
						this.between = timeString;
					}
				}
				// "ausrollung" must appear and none of the nine excluded phrases may; any one of
				// them makes the result false.
				if (homepageSource.Contains("ausrollung") && !homepageSource.Contains("zustellbenachrichtigung") && !homepageSource.Contains("abstellung") && !homepageSource.Contains("abteilungsbelieferung") && !homepageSource.Contains("verweigert") && !homepageSource.Contains("ausrollretoure") && !homepageSource.Contains("2nd time")
						&& !homepageSource.Contains("nicht erfolgreich") && !homepageSource.Contains("urlaub") && !homepageSource.Contains("zeitmangel"))
				{
					// If the page mentions "zustellung" anywhere, both "erwartete zustellung" and
					// "heute" are required. A page carrying the marker parsed above holds both, so
					// it returns true here.
					if (homepageSource.Contains("zustellung"))
					{
						if (homepageSource.Contains("erwartete zustellung") && homepageSource.Contains("heute"))
							return true;
						return false;
					}
					else
					{
						// Without any "zustellung" text, "ausrollung" alone counts as today.
						return true;
					}
				}
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.dpd; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Checks delivery through a tracking page addressed by the ident code alone.
	/// </summary>
	public class FedEx : ILogistiker
	{
		private string between;
		/// <summary>
		/// Short forms FED and FDX are matched whole; "FedEx Corporation" loses its space and
		/// reduces to FEDEXCORPORATION.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "FEDEX", "FEDERALEXPRESS", "FEDEXCORPORATION", "FED", "FDX" };

		public string Name { get { return "FedEx"; } }
		public string TrackingUrl { get { return @"https://www.fedex.com/fedextrack/?tracknumbers=#IdentCode#&locale=de_DE&cntry_code=de"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			// A null or empty response means false.
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// Any "zustellung" text without "zugestellt" counts as today.
				if (homepageSource.Contains("zustellung") && !homepageSource.Contains("zugestellt"))
					return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.fedEx; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Requires one opening phrase and rejects the page on any of nine exclusions.
	/// </summary>
	public class GLS : ILogistiker
	{
		private string between;
		private readonly List<string> notationScope = new List<string>() { "GLS", "GENERALLOGISTICSSYSTEMS", "GENERALLOGISTICSYSTEM" };

		public string Name { get { return "GLS"; } }
		public string TrackingUrl { get { return @"https://gls-group.eu/DE/de/paketverfolgung?match=#IdentCode#&txtAction=71000"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			// A null or empty response means false.
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// The "nicht in zustellung" exclusion matters because "nicht in zustellung auf"
				// contains the required "in zustellung auf"; each of the other eight phrases also
				// turns the answer to false.
				if (homepageSource.Contains("in zustellung auf") && !homepageSource.Contains("nicht in zustellung") && !homepageSource.Contains("zugestellt") && !homepageSource.Contains("verweigert") && !homepageSource.Contains("aufbewahrung")
				&& !homepageSource.Contains("urlaub") && !homepageSource.Contains("benachrichtigungskarte") && !homepageSource.Contains("fehlleitung") && !homepageSource.Contains("zeitmangel") && !homepageSource.Contains("retourniert"))
					return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.gls; } }
		public string Between { get { return this.between; } }
	}

	/// <summary>
	/// Accepts either of two opening phrases before applying its exclusions.
	/// </summary>
	public class Hermes : ILogistiker
	{
		private string between;
		/// <summary>
		/// Compound spellings compared whole: "Hermes Versand" loses its space and reduces to
		/// HERMESVERSAND.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "HERMES", "HERMESEUROPE", "HERMESEUROPA", "HERMESVERSAND", "HERMESLOGISTIKGRUPPE", "HERMESB2C", "HERMESHSI" };

		public string Name { get { return "Hermes"; } }
		public string TrackingUrl { get { return @"http://tracking.hlg.de/Tracking.jsp?TrackID=#IdentCode#"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// Either "zustellung" or "tour" must appear, and then none of the seven phrases in
				// the inner test may; any one of them gives false.
				if (homepageSource.Contains("zustellung") || homepageSource.Contains("tour"))
					if (!homepageSource.Contains("zugestellt") && !homepageSource.Contains("angetroffen") && !homepageSource.Contains("verweigert") && !homepageSource.Contains("zur abholung") && !homepageSource.Contains("aufbewahrt")
						&& !homepageSource.Contains("zurückgeführt") && !homepageSource.Contains("zustellversuch"))
						return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.hermes; } }
		public string Between { get { return this.between; } }
	}

	public class ILoxx : ILogistiker
	{
		private string between;
		/// <summary>
		/// Because spaces are removed first, "DPD iloxx" reduces to DPDILOXX and is matched here by
		/// this list.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "ILOXX", "ILOX", "DPDILOXX", "DPDILOX", "DPDMYBUSINESS", "MYBUSINESS" };

		public string Name { get { return "Iloxx"; } }
		public string TrackingUrl { get { return @"http://www.iloxx.de/net/einzelversand/tracking.aspx?ix=#IdentCode#"; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		private string UrlAufbereiten(Sending sending)
		{
			var url = this.TrackingUrl;
			if (sending.IdentCode != null && sending.IdentCode.HasContent())
				url = url.Replace(@"#IdentCode#", sending.IdentCode);
			if (sending.Kunde != null && sending.Kunde.Adresse != null && sending.Kunde.Adresse.PLZ != null && sending.Kunde.Adresse.PLZ.HasContent())
				url = url.Replace(@"#PLZ#", sending.Kunde.Adresse.PLZ);
			if (sending.SendDate != null)
			{
				url = url.Replace(@"#Tag#", sending.SendDate.Value.ToString("dd"));
				url = url.Replace(@"#Monat#", sending.SendDate.Value.ToString("MM"));
				url = url.Replace(@"#Jahr#", sending.SendDate.Value.ToString("yyyy"));
			}
			return url;
		}

		public bool IsDeliveredToday(Sending sending)
		{
			var homepageSource = HttpUtils.Get(this.UrlAufbereiten(sending));
			if (homepageSource != null && homepageSource.HasContent())
			{
				homepageSource = homepageSource.ToLower();
				// "in zustellung" without "zugestellt" counts as today.
				if (homepageSource.Contains("in zustellung") && !homepageSource.Contains("zugestellt"))
					return true;
			}
			return false;
		}

		public Bitmap Logo { get { return LRS.iloxx; } }
		public string Between { get { return this.between; } }
	}

	public class TransOFlex : ILogistiker
	{
		private string between;
		/// <summary>
		/// Short parts such as TRANS and FLEX also match whole: "Trans 24" reduces to TRANS.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "TOF", "TRANS-O-FLEX", "TRANSOFLEX", "TRANSO", "TRANS", "TOFLEX", "FLEX", "TRANSOF", "T-O-F" };

		public string Name { get { return "trans-o-flex"; } }
		/// <summary>
		/// Empty template: the TrackingUrl step in IsLogistiker reduces it to an empty string,
		/// which never equals the non-empty logLevel, so only the list and Name steps can match.
		/// </summary>
		public string TrackingUrl { get { return string.Empty; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name trans-o-flex reduces to TRANS, as the hyphen ends the letter run, so inputs
				// such as "TRA" match here by containment.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Always false, without any request; between stays null.
		/// </summary>
		public bool IsDeliveredToday(Sending sending)
		{
			return false;
		}

		public Bitmap Logo { get { return LRS.transOFlex; } }
		public string Between { get { return this.between; } }
	}

	public class Liefery : ILogistiker
	{
		private string between;
		/// <summary>
		/// Company-form spellings compared whole: "Lieferfactory GmbH" reduces to
		/// LIEFERFACTORYGMBH.
		/// </summary>
		private readonly List<string> notationScope = new List<string>() { "LIEFERY", "LIEFERFACTORY", "LIEFERFACTORYGMBH" };

		public string Name { get { return "Liefery"; } }
		/// <summary>
		/// Empty template, so the TrackingUrl step in IsLogistiker never matches; the list and Name
		/// steps decide.
		/// </summary>
		public string TrackingUrl { get { return string.Empty; } }

		public bool IsLogistiker(string name)
		{
			try
			{
				var logLevel = Regex.Match(name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper();
				if (string.IsNullOrEmpty(logLevel))
					return false;
				if (notationScope.Contains(logLevel))
					return true;
				if (Regex.Match(this.TrackingUrl.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Equals(logLevel))
					return true;
				// Name reduces to LIEFERY; an input such as "Liefer" matches here by containment.
				if (Regex.Match(this.Name.Replace(" ", string.Empty).Trim(), @"(?i)^[a-z]+").ToString().ToUpper().Contains(logLevel))
					return true;
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Always false, without any request; between stays null.
		/// </summary>
		public bool IsDeliveredToday(Sending sending)
		{
			return false;
		}

		public Bitmap Logo { get { return LRS.liefery; } }
		public string Between { get { return this.between; } }
	}

}
