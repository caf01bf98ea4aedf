/*
 * Exposes stored access settings for one marketplace: login data, a token key and expiry times for
 * the token and the session. Each property reads or writes a named entry through the MarketAccess
 * GetSetting/SetSetting methods. Expiry times are stored as Unix seconds in UTC and returned in
 * local time. The TokenKey setter checks TokenExpirationDate, so once a future expiry has been
 * stored, further TokenKey writes are ignored until it passes, unless TokenKeyForce is used.
 */
using System;

using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Settings.Access
{
	public class RicardoAccess : MarketAccess
	{
		public Guid TokenKey
		{
			get
			{
				try
				{
					string raw = GetSetting("TokenKey", true);
					// An empty stored value, or one that cannot be parsed as a Guid, yields the
					// all-zero Guid instead of throwing. Parse failures are also logged as a
					// warning.
					return new Guid(TextUtils.HasContent(raw) ? raw : "00000000-0000-0000-0000-000000000000");
				}
				catch (Exception e)
				{
					Log.Warning(e);
					return new Guid("00000000-0000-0000-0000-000000000000");
				}
			}
			// Stores the value only when it is non-empty, not the all-zero Guid, and the current
			// token expiry lies in the past. Otherwise the assignment is silently dropped.
			set { if (TextUtils.HasContent(value) && !value.ToString().Equals("00000000-0000-0000-0000-000000000000") && (TokenExpirationDate < DateTime.Now)) SetSetting("TokenKey", value, true); }
		}

		public Guid TokenKeyForce
		{
			get { return TokenKey; }
			// Same checks as the TokenKey setter except the expiry check, so it can replace a
			// token that has not expired yet.
			set { if (TextUtils.HasContent(value) && !value.ToString().Equals("00000000-0000-0000-0000-000000000000")) SetSetting("TokenKey", value, true); }
		}

		public string Username
		{
			get { return GetSetting("Username", true); }
			// Empty values are ignored, so assigning an empty string never clears a stored
			// username or password.
			set { if (TextUtils.HasContent(value)) SetSetting("Username", value, true); }
		}

		public string Password
		{
			get { return GetSetting("Password", true); }
			set { if (TextUtils.HasContent(value)) SetSetting("Password", value, true); }
		}

		public DateTime SessionExpirationDate
		{
			get
			{
				// Defaults to the current time, so a missing value reads as already expired at the
				// moment of reading.
				DateTime sessionExpirationDate = DateTime.Now;
				DateTime utcDate = DateTime.UtcNow;
				string rawTime = GetSetting("SessionExpirationDate");

				if (!TextUtils.HasContent(rawTime)) return sessionExpirationDate;

				try
				{
					// Convert.ToInt32 handles only values in int range. Anything else, such as
					// plain date text, goes to the catch and is handed to CatchParseErrors with
					// DateTime.Parse and DateTime.Now as fallback.
					utcDate = TimeUtils.UnixToDateTime(Convert.ToInt32(rawTime));
					sessionExpirationDate = utcDate.ToLocalTime();
				}
				catch
				{
					sessionExpirationDate = TextUtils.CatchParseErrors(rawTime, DateTime.Parse, DateTime.Now);
				}

				return sessionExpirationDate;
			}
			set
			{
				DateTime newDate = value;

				while (newDate < DateTime.Now) newDate = newDate.AddHours(1);

				DateTime utcDate = newDate.ToUniversalTime();

				try
				{
					SetSetting("SessionExpirationDate", TimeUtils.DateTimeToUnix(utcDate));
				}
				catch (Exception e)
				{
					Log.Warning(e);
					// If the Unix conversion throws, the UTC DateTime itself is stored. The getter
					// then reads it back through the parse fallback.
					SetSetting("SessionExpirationDate", utcDate);
				}
			}
		}

		/// <summary>
		/// Same storage scheme as SessionExpirationDate. Its value gates whether the TokenKey
		/// setter accepts a new key.
		/// </summary>
		public DateTime TokenExpirationDate
		{
			get
			{
				DateTime tokenExpirationDate = DateTime.Now;
				DateTime utcDate = DateTime.UtcNow;
				string rawTime = GetSetting("TokenExpirationDate");

				if (!TextUtils.HasContent(rawTime)) return tokenExpirationDate;

				try
				{
					utcDate = TimeUtils.UnixToDateTime(Convert.ToInt32(rawTime));
					tokenExpirationDate = utcDate.ToLocalTime();
				}
				catch
				{
					tokenExpirationDate = TextUtils.CatchParseErrors(rawTime, DateTime.Parse, DateTime.Now);
				}

				return tokenExpirationDate;
			}
			set
			{
				DateTime newDate = value;

				while (newDate < DateTime.Now) newDate = newDate.AddHours(1);

				DateTime utcDate = newDate.ToUniversalTime();

				try
				{
					SetSetting("TokenExpirationDate", TimeUtils.DateTimeToUnix(utcDate));
				}
				catch (Exception e)
				{
					Log.Warning(e);
					SetSetting("TokenExpirationDate", utcDate);
				}
			}
		}

		public long SessionDuration
		{
			// Read through the int accessor with 30 as the default when no value is stored.
			get { return GetIntSetting("SessionDuration", 30); }
			set { SetSetting("SessionDuration", value); }
		}
	}
}
