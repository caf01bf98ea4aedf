/*
 * The common base of the market access classes; it adds nothing to SettingsBase.
 */
using System.Security.Policy;


namespace Draderel.Common.Settings.Access
{
	public class MarketAccess : SettingsBase
	{
	}
}
