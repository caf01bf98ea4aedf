using System;
using System.Collections.Generic;


namespace Draderel.Common.Settings.Access
{
	/// <summary>
	/// Data for a local plugin. Only the variables are stored in protected form.
	/// </summary>
	public class ApiLokalAccess : MarketAccess
	{
		public string Pluginname
		{
			get { return GetSetting("pluginName"); }
			set { SetSetting("pluginName", value); }
		}

		public string LicenceKey
		{
			get { return GetSetting("licenceKey"); }
			set { SetSetting("licenceKey", value); }
		}

		public string Herausgeber
		{
			get { return GetSetting("author"); }
			set { SetSetting("author", value); }
		}

		public string Version
		{
			get { return GetSetting("version"); }
			set { SetSetting("version", value); }
		}

		/// <summary>
		/// Variables are stored under the keys "1", "2", ... as "key|$uni2$|value".
		/// </summary>
		public Dictionary<string, string> Variables
		{
			get
			{
				Dictionary<string, string> rval = new Dictionary<string, string>();

				// Reading stops at the first missing or empty number, so a gap hides every entry after it.
				for (int idx = 1; ; ++idx)
				{
					string value = GetSetting(idx + "", true);

					if (string.IsNullOrEmpty(value))
						break;

					string[] parts = value.Split(new[] {"|$uni2$|"}, StringSplitOptions.None);

					// A duplicate key throws here.
					rval.Add(parts[0], parts[1]);
				}

				return rval;
			}

			set
			{
				// Numbering starts at 1 so that the getter finds the first entry.
				int idx = 1;

				foreach (var kvp in value)
				{
					SetSetting(idx++ + "", $"{kvp.Key}|$uni2$|{kvp.Value}", true);
				}

				// An empty entry ends the list so that older numbers above it are not read again.
				if (GetSetting(idx + "", true) != null)
					SetSetting(idx + "", "", true);
			}
		}
	}
}
