/*
 * Tracks a pool of API keys as setting names. Each value is null while the key is usable, or holds
 * the local time it was marked invalid. GetValidKey returns the first usable key.
 */
using System;using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Exceptions;

namespace Draderel.Common.Settings.Access
{
	public class RakutenAccess : MarketAccess
	{
		public List<string> Keys { get { return GetSettings().Keys.ToList(); } }


		public void Add(string key)
		{
			SetSetting(key, null);
		}

		public void Remove(string key)
		{
			RemoveSetting(key);
		}

		public void SetValid(string key, bool valid)
		{
			// Stores the time as text for GetValidKey to parse later.
			SetSetting(key, (valid ? null : DateTime.Now.ToString()));
		}

		public string GetValidKey()
		{
			foreach (var k in GetSettings())
			{
				if (k.Value == null)
					return k.Key;

				try
				{
					var exhausted = DateTime.Parse(k.Value);
					// Example: a key marked at 09:00 yesterday and checked at 10:00 today is 25
					// hours old, so it is cleared and returned.
					if ((DateTime.Now - exhausted).TotalHours > 24)
					{
						SetValid(k.Key, true);
						return k.Key;
					}
				}
				catch (FormatException)
				{
					// A value that cannot be parsed as a date counts as usable.
					return k.Key;
				}
			}

			// This is reached when there are no keys or every key was marked within the last 24
			// hours.
			throw new ItemException(ItemError.Sonstiges.Authentifizierung.ApiKeyExhaustedToday);
		}
	}
}
