/*
 * Holds a host and port for one market connection, plus a user and password that are both passed
 * with the true flag.
 */
using System.Security.Policy;


namespace Draderel.Common.Settings.Access
{
	public class Check24Access : MarketAccess
	{
		public string Host
		{
			// The second argument supplies the host to use when none is stored.
			get { return GetSetting("host", "partnerftp.testsieger.de"); }
			set { SetSetting("host", value); }
		}

		public long Port
		{
			// The value is a long because GetIntSetting returns one. The second argument is the
			// port to use when none is set.
			get { return GetIntSetting("port", 44021); }
			set { SetSetting("port", value); }
		}

		public string User
		{
			get { return GetSetting("user", true); }
			set { SetSetting("user", value, true); }
		}

		public string Password
		{
			get { return GetSetting("password", true); }
			set { SetSetting("password", value, true); }
		}
	}
}
