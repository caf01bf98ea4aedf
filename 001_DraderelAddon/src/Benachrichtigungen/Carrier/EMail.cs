using System.Net;
using System.Net.Mail;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Addon.Benachrichtigungen.Carrier
{
	/// <summary>
	/// Sends the "delivered today" notice by e-mail, with the shop's own text, sender and mail server.
	/// </summary>
	public static class EMail
	{
		public static bool Send(Sending sending, Common.Database.Unicorn.UShop shop)
		{
			ShopSettings settings = null;
			string firmaName = string.Empty;
			string firmaUrl = string.Empty;

			DatabaseConnector.DoWith(unicorn =>
			{
				settings = SettingsConnector.LoadSettings(unicorn, shop);

				DatabaseConnector.DoWith(wawi =>
				{
					var firma = wawi.Select<TFirma>()
						.Where(TFirma.Columns.kFirma, settings.JtlAccess.Company)
						.ExecuteFirst();

					if (firma != null)
					{
						firmaName = firma.Name;
						firmaUrl = firma.WWW;
					}
				},
				settings.JtlAccess as ILogin);
			},
			new UnicornLogin() as ILogin);

			// The placeholders are those of the SMS texts ([%ANREDE%], [%BESTELLNR%], ...).
			string text = settings.BenachrichtigungEMailUseHtml ? settings.BenachrichtigungEMailMessageHtml : settings.BenachrichtigungEMailMessagePlain;

			if (!TextUtils.HasContent(text) || !TextUtils.HasContent(settings.BenachrichtigungEMailFrom))
			{
				Log.Warning("E-mail notification has no text or sender.");
				return false;
			}

			using (var message = new MailMessage(settings.BenachrichtigungEMailFrom, sending.Kunde.Email))
			{
				message.Subject = SMS.generateText(settings.BenachrichtigungEMailMessageSubject ?? string.Empty, sending, firmaName, firmaUrl).Trim();
				message.Body = SMS.generateText(text, sending, firmaName, firmaUrl);
				message.IsBodyHtml = settings.BenachrichtigungEMailUseHtml;

				int port = settings.BenachrichtigungEMailMailPort > 0 ? (int)settings.BenachrichtigungEMailMailPort : 25;

				using (var smtp = new SmtpClient(settings.BenachrichtigungEMailMailServer, port))
				{
					smtp.EnableSsl = port != 25;

					if (TextUtils.HasContent(settings.BenachrichtigungEMailMailLogin))
					{
						smtp.Credentials = new NetworkCredential(settings.BenachrichtigungEMailMailLogin, settings.BenachrichtigungEMailMailPass);
					}

					smtp.Send(message);
				}
			}

			return true;
		}
	}
}
