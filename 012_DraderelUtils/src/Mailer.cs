/*
 * Builds and sends one e-mail over SMTP from values set on a Mailer instance. The caller fills the
 * mail and server properties, can call a GenerateHtmlFromTemplate overload to wrap a salutation
 * and message into a fixed German HTML layout stored in textHtml, and then calls Send. Send turns
 * the HTML into an alternate view, downloads the images whose sources it lists into temp files,
 * and embeds them as linked resources addressed by cid: references. It then sends the message and
 * deletes the temp files. Send writes its changes back into textHtml and reports a failure only
 * through its false result.
 */
namespace Draderel.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Holds every mail and server setting as a public settable property, with no checks when a
    /// value is set. The values are read only when Send runs, so a bad address or a missing server
    /// shows up then as a false result. Send rewrites textHtml, so a second Send on the same
    /// instance works on HTML that has already been converted and rewritten.
    /// </summary>
    public class Mailer
    {
        // Mail

        public string from { get; set; }

        /// <summary>
        /// Every entry is handed to MailMessage.To.Add in Send; the list itself must not be null,
        /// and one unparsable entry makes the whole send fail rather than skipping that recipient.
        /// </summary>
        public List<string> to { get; set; }

        public string subject { get; set; }

        /// <summary>
        /// Always used as the plain Body of the message. It is also the input of the parameterless
        /// template overload, and when attachments is set but there is no HTML, it becomes the
        /// content of the text/html view.
        /// </summary>
        public string textPlain { get; set; }

        /// <summary>
        /// Replaced completely by each template overload, and rewritten by Send: converted, then
        /// with downloaded image URLs swapped for cid: references.
        /// </summary>
        public string textHtml { get; set; }

        /// <summary>
        /// When not null, these are added as linked resources of the HTML view, not as ordinary
        /// message attachments. A non-null list forces an HTML view even without textHtml. Send
        /// never disposes them, so they stay owned by the caller.
        /// </summary>
        public List<System.Net.Mail.LinkedResource> attachments { get; set; }

        // SMTP-Server

        public string server { get; set; }

        /// <summary>
        /// Passed with server to the SmtpClient constructor in Send; nothing here supplies a
        /// default, so the caller must set it.
        /// </summary>
        public int port { get; set; }

        /// <summary>
        /// Always wrapped with pass into a NetworkCredential for the SmtpClient, even when both are
        /// empty or null.
        /// </summary>
        public string login { get; set; }

        public string pass { get; set; }

        /// <summary>
        /// Builds the HTML from textPlain with the fixed German salutation. textPlain must be set,
        /// because a null value makes the Replace call below throw NullReferenceException.
        /// </summary>
        public void GenerateHtmlFromTemplate()
        {

            // Only the platform line separator is converted. On Windows "Hallo\r\nWelt" becomes
            // "Hallo<br>Welt", while a lone \n is left in place and HTML shows it as a space.
            GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin", textPlain.Replace(Environment.NewLine, "<br>"));

        }

        /// <summary>
        /// Uses the same fixed salutation but inserts message unchanged, so its line breaks are not
        /// turned into &lt;br&gt; and any markup in it is kept.
        /// </summary>
        public void GenerateHtmlFromTemplate(string message)
        {

            GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin", message);

        }

        /// <summary>
        /// Writes a complete HTML document line by line into a StringBuilder and places salutation
        /// and message in the content block. All other text, the links and the company data are
        /// fixed here or come from CompanyConstants. The result goes into textHtml for Send to use.
        /// </summary>
        public void GenerateHtmlFromTemplate(string salutation, string message)
        {
            var d = new StringBuilder();
            // The head declares iso-8859-1, but every umlaut and ß in the fixed text is written as
            // an HTML entity such as &uuml;. Those characters are therefore plain ASCII in the
            // markup and do not depend on the encoding of the sent view.
            d.AppendLine(string.Format("<HTML><HEAD><meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\">"));
            d.AppendLine(string.Format("<META name=\"Generator\" content=\"9.10\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format("<META http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"> "));
            d.AppendLine(string.Format("<META name=\"viewport\" content=\"width=device-width, initial-scale=1, minimum-scale=1, maximum-scale=1\"> "));
            d.AppendLine(string.Format("<STYLE>"));
            // Every line goes through string.Format, even without arguments, so each literal CSS
            // brace is doubled: {{ comes out as {. A single brace here would make Format throw
            // FormatException.
            d.AppendLine(string.Format(".ReadMsgBody {{ width: 100%; background-color: #ffffff; }}"));
            d.AppendLine(string.Format(".ExternalClass {{ width: 100%; background-color: #ffffff; }}"));
            d.AppendLine(string.Format(".ExternalClass, .ExternalClass p, .ExternalClass span, .ExternalClass font, .ExternalClass td, .ExternalClass div {{ line-height: 100%; }}"));
            d.AppendLine(string.Format("html {{ width: 100%; }}"));
            d.AppendLine(string.Format("body {{ -webkit-text-size-adjust: none; -ms-text-size-adjust: none; margin: 0; padding: 0; }}"));
            d.AppendLine(string.Format("table {{ border-spacing: 0; border-collapse: collapse; table-layout: fixed; margin: 0 auto; }}"));
            d.AppendLine(string.Format("table table table {{ table-layout: auto; }}"));
            d.AppendLine(string.Format("img {{ display: block !important; over-flow: hidden !important; }}"));
            d.AppendLine(string.Format("table td {{ border-collapse: collapse; }}"));
            d.AppendLine(string.Format(".yshortcuts a {{ border-bottom: none !important; }}"));
            d.AppendLine(string.Format("a {{ color: #ee8009; text-decoration: none; }}"));
            d.AppendLine(string.Format(".textbutton a {{ font-family: 'open sans', arial, sans-serif !important; color: #ffffff !important; }}"));
            d.AppendLine(string.Format(".footer-link a {{ color: #FFFFFF !important; }}"));
            d.AppendLine(string.Format("/*Responsive*/"));
            // For screens up to 640px wide the layout tables shrink: table600 to 450px,
            // table-inner to 90%, and the two halves marked table2-2 to 47% each.
            d.AppendLine(string.Format("@media only screen and (max-width: 640px) {{"));
            d.AppendLine(string.Format("body {{ width: auto !important; }}"));
            d.AppendLine(string.Format("table.table600 {{ width: 450px !important; }}"));
            d.AppendLine(string.Format("table.table-inner {{ width: 90% !important; }}"));
            d.AppendLine(string.Format("table.table2-2 {{ width: 47% !important; text-align: center !important; }}"));
            d.AppendLine(string.Format("table.table1-3 {{ width: 29% !important; }}"));
            d.AppendLine(string.Format("table.table3-1 {{ width: 64% !important; text-align: left !important; }}"));
            d.AppendLine(string.Format("table.title-bar {{ width: 100% !important; text-align: center !important; background: none !important; }}"));
            d.AppendLine(string.Format("table.table-full {{ width: 100% !important; text-align: center !important; }}"));
            d.AppendLine(string.Format("/* Image */"));
            d.AppendLine(string.Format("img.img1 {{ width: 100% !important; height: auto !important; }}"));
            d.AppendLine(string.Format("img.img2 {{ display: block; margin-left: auto; margin-right: auto ; important; height: auto !important; }}"));
            d.AppendLine(string.Format("/* ETC */"));
            d.AppendLine(string.Format("td.hide {{ max-height: 0px !important; height: 0px !important; }}"));
            d.AppendLine(string.Format("table.fade {{ background: none !important; }}"));
            d.AppendLine(string.Format("}}"));
            // Same rules for screens up to 479px: table600 drops to 290px and the split column
            // classes table2-2, table1-3 and table3-1 grow to 100%, so blocks that stood side by
            // side are laid out one under another.
            d.AppendLine(string.Format("@media only screen and (max-width: 479px) {{"));
            d.AppendLine(string.Format("body {{ width: auto !important; }}"));
            d.AppendLine(string.Format("table.table600 {{ width: 290px !important; }}"));
            d.AppendLine(string.Format("table.table-inner {{ width: 90% !important; }}"));
            d.AppendLine(string.Format("table.table2-2 {{ width: 100% !important; text-align: center !important; }}"));
            d.AppendLine(string.Format("table.table1-3 {{ width: 100% !important; }}"));
            d.AppendLine(string.Format("table.table3-1 {{ width: 100% !important; text-align: center !important; }}"));
            d.AppendLine(string.Format("table.title-bar {{ width: 100% !important; text-align: center !important; background: none !important; }}"));
            d.AppendLine(string.Format("table.table-full {{ width: 100% !important; text-align: center !important; }}"));
            d.AppendLine(string.Format("/* image */"));
            d.AppendLine(string.Format("img.img1 {{ width: 100% !important; height: auto !important; }}"));
            d.AppendLine(string.Format("img.img2 {{ display: block; margin-left: auto; margin-right: auto ; important; height: auto !important; }}"));
            d.AppendLine(string.Format("/* ETC */"));
            d.AppendLine(string.Format("td.hide {{ max-height: 0px !important; height: 0px !important; }}"));
            d.AppendLine(string.Format("table.fade {{ background: none !important; }}"));
            d.AppendLine(string.Format("}}"));
            d.AppendLine(string.Format("</STYLE>"));
            d.AppendLine(string.Format(" <TITLE></TITLE></HEAD> "));
            // The body is built from nested tables of fixed pixel width: full-width outer tables,
            // each holding a 600px table-inner that the media queries above narrow.
            d.AppendLine(string.Format("<BODY>"));
            d.AppendLine(string.Format("<DIV class=\"parentOfBg\"></DIV>"));
            // Header band: a full-width table with a remote background image and bgcolor #ee8009,
            // the plain colour used where the image does not load.
            d.AppendLine(string.Format("<TABLE width=\"100%\" align=\"center\" "));
            d.AppendLine(string.Format("background=\"http://assets.example/mail/head.jpg\" style=\"background-position: 50% 0%; position: relative; z-index: 0; opacity: 1; background-size: cover;\" "));
            d.AppendLine(string.Format("bgcolor=\"#ee8009\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" data-bg=\"Header 5 BG\" "));
            d.AppendLine(string.Format("data-bgcolor=\"Header 5 BG\" data-thumb=\"http://assets.example/mail/head.jpg\" "));
            d.AppendLine(string.Format("data-module=\"header 5\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"60\"></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            // Logo on the left, a 1px spacer table, and a 70px social block on the right. The logo
            // and social tables carry table-full, so on narrow screens they widen to 100% and
            // stack.
            d.AppendLine(string.Format(" <TD><!--Header Logo--> "));
            d.AppendLine(string.Format(" <TABLE align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><IMG width=\"350\" "));
            d.AppendLine(string.Format(" height=\"44\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            // Absolute http image sources like this one are what Send later downloads and replaces
            // with cid: references, so each has to be reachable when the mail is sent.
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/logo-2.png\" "));
            d.AppendLine(string.Format(" label=\"logo\" editable=\"\" "));
            d.AppendLine(string.Format("data-crop=\"false\"></TD></TR></TABLE><!--end Header Logo--> <!--Space--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TABLE width=\"1\" align=\"left\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"15\" style=\"line-height: 0px; font-size: 0px; border-collapse: collapse;\">"));
            d.AppendLine(string.Format(" <P style=\"padding-left: 24px;\">&nbsp;</P></TD></TR></TABLE><!--End Space--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TABLE width=\"70\" align=\"right\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\"><!--social--> "));
            d.AppendLine(string.Format(" <TABLE width=\"70\" align=\"center\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            // Three small social icons, each wrapped in a link, with 10px spacer cells between
            // them.
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/facebook\" target=\"_blank\"><IMG "));
            d.AppendLine(string.Format(" width=\"5\" height=\"11\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/facebook-1.png\" "));
            d.AppendLine(string.Format(" label=\"social 1\" editable=\"\" data-crop=\"false\"></A></TD>"));
            d.AppendLine(string.Format(" <TD width=\"10\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/twitter\" target=\"_blank\"><IMG "));
            d.AppendLine(string.Format(" width=\"14\" height=\"11\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/twitter-1.png\" "));
            d.AppendLine(string.Format(" label=\"social 2\" editable=\"\" data-crop=\"false\"></A></TD>"));
            d.AppendLine(string.Format(" <TD width=\"10\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/linkedin\" target=\"_blank\"><IMG "));
            d.AppendLine(string.Format(" width=\"11\" height=\"11\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/linkedin-1.png\" "));
            d.AppendLine(string.Format(" label=\"social 3\" editable=\"\" "));
            d.AppendLine(string.Format(" data-crop=\"false\"></A></TD></TR></TABLE><!--end social--></TD></TR></TABLE></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"65\"></TD></TR></TABLE></TD></TR></TABLE>"));
            // First content block: a white full-width table around a 600px inner table, with a
            // 382px left column for the salutation and the message.
            d.AppendLine(string.Format("<TABLE width=\"100%\" align=\"center\" "));
            d.AppendLine(string.Format("bgcolor=\"#ffffff\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" data-bgcolor=\"Main BG 2\" "));
            d.AppendLine(string.Format("data-module=\"feature2 1/2 left\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"45\"></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE width=\"382\" align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!--title--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\" style='color: rgb(0, 0, 0); line-height: 22px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 14px; font-weight: bold;' "));
            d.AppendLine(string.Format(" data-size=\"Content\" data-color=\"Content\" data-link-style=\"text-decoration:none; color:#6ec8c7;\">   "));
            d.AppendLine(string.Format("    "));
            // The salutation is inserted as given, with no HTML encoding, so characters such as <
            // or & in it are read as markup.
            d.AppendLine(string.Format("    {0}", salutation));
            d.AppendLine(string.Format("    <BR></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\" style='color: rgb(0, 0, 0); line-height: 22px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 14px;' "));
            d.AppendLine(string.Format(" data-size=\"Content\" data-color=\"Content\" data-link-style=\"text-decoration:none; color:#6ec8c7;\">   "));
            // The message is also inserted verbatim. The parameterless overload has already turned
            // its line breaks into <br>; with the other overloads the caller supplies any markup.
            d.AppendLine(string.Format(" {0}", message));
            d.AppendLine(string.Format("</TD></TR><!--end regards--> "));
            d.AppendLine(string.Format(" </TABLE></TD></TR></TABLE></TD></TR></TABLE>"));
            // Second block of the same layout, holding the fixed closing greeting and sender line;
            // no argument or property appears here.
            d.AppendLine(string.Format("<TABLE width=\"100%\" align=\"center\" "));
            d.AppendLine(string.Format("bgcolor=\"#ffffff\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" data-bgcolor=\"Main BG 2\" "));
            d.AppendLine(string.Format("data-module=\"feature2 1/2 left\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"45\"></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE width=\"382\" align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!--title--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\" style='color: rgb(0, 0, 0); line-height: 22px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 14px; font-weight: bold;' "));
            d.AppendLine(string.Format(" data-size=\"Content\" data-color=\"Content\" data-link-style=\"text-decoration:none; color:#6ec8c7;\">Mit "));
            d.AppendLine(string.Format(" freundlichen Gr&uuml;&szlig;en<BR>und den besten W&uuml;nschen<BR><br />telmevik software"));
            d.AppendLine(string.Format(" <BR></TD></TR><!--end regards--> "));
            d.AppendLine(string.Format(" </TABLE></TD></TR></TABLE></TD></TR>"));
            // Confidentiality notice in small 9px grey text, in a 600px-wide column inside the
            // same outer table as the greeting.
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!--title--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\" style='color: rgb(160, 160, 160); line-height: 12px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 9px;' "));
            d.AppendLine(string.Format(" data-size=\"Content\" data-color=\"Content\" data-link-style=\"text-decoration:none; color:#6ec8c7;\">Dies "));
            d.AppendLine(string.Format(" ist eine vertrauliche Nachricht, die inklusive etwaiger "));
            d.AppendLine(string.Format(" Anlagen ausschlie&szlig;lich f&uuml;r den Adressaten bestimmt ist. Jede "));
            d.AppendLine(string.Format(" unberechtigte Nutzung und ungefragte Verbreitung oder "));
            d.AppendLine(string.Format(" Vervielf&auml;ltigung ist untersagt. Sollten Sie nicht der "));
            d.AppendLine(string.Format(" berechtigte Empf&auml;nger sein, fordern wir Sie auf, diese E-Mail "));
            d.AppendLine(string.Format(" nebst Anlagen umgehend zu l&ouml;schen.<BR><BR></TD></TR><!--end regards--> "));
            d.AppendLine(string.Format(" </TABLE></TD></TR></TABLE></TD></TR></TABLE>"));
            // Dark footer (#414a51) with two columns: contact details at 208px on the left and
            // feedback text at 351px, separated by a 1px spacer table.
            d.AppendLine(string.Format("<TABLE width=\"100%\" align=\"center\" "));
            d.AppendLine(string.Format("border=\"0\" cellspacing=\"0\" cellpadding=\"0\" data-module=\"footer 4\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\" bgcolor=\"#414a51\" data-bgcolor=\"Footer 4 BG\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" style=\"margin-right: 20px; margin-left: 20px;\" border=\"0\" cellspacing=\"0\" "));
            d.AppendLine(string.Format(" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\"></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE width=\"208\" align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!-- title --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE width=\"100%\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD width=\"20\" align=\"center\" "));
            d.AppendLine(string.Format(" style=\"line-height: 0;\"><IMG width=\"16\" height=\"16\" "));
            d.AppendLine(string.Format(" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/location.png\" "));
            d.AppendLine(string.Format(" data-crop=\"false\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"left\" style='color: rgb(255, 255, 255); line-height: 26px; padding-left: 10px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 16px; font-weight: bold;' "));
            d.AppendLine(string.Format(" data-size=\"Footer Title\" data-color=\"Footer Title\" "));
            d.AppendLine(string.Format(" data-link-style=\"text-decoration:none; color:#FFFFFF;\"><singleline "));
            d.AppendLine(string.Format(" label=\"title\">Kontakt</singleline></TD></TR></TABLE></TD></TR><!-- end title --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"5\"></TD></TR><!--content-->"));
            d.AppendLine(string.Format(" <tr> "));
            // Fills the contact cell from CompanyConstants. Placeholders {0} to {10} take, in this
            // order, CompanyName, Street, HouseNumber, ZipCode, City, Country, Telephone, Fax,
            // Geschäftsführer, UstIdNr and HRB. Reordering the arguments shifts the fields, and
            // dropping one makes Format throw.
            d.AppendLine(string.Format(" <td data - link - style = 'text-decoration:none; color:#6ec8c7;' data - color = 'Footer Content' data - size = 'Footer Content' align = 'left' class='footer-link' style='font-family: Arial, sans-serif;color:#a7aeb3;font-size:11px;line-height:15px;border-collapse:collapse;' ><multiline label = 'content' >{0}<br>{1} {2}<br>{3} {4}<br>{5}<br><br>Fon: {6}<br>Fax: {7}<br><br>Gesch&auml;ftsf&uuml;hrer: {8}<br>UstIdNr: {9}<br>{10}</multiline></td>", CompanyConstants.marcossoftwareCompanyName, CompanyConstants.marcossoftwareStreet, CompanyConstants.marcossoftwareHouseNumber, CompanyConstants.marcossoftwareZipCode, CompanyConstants.marcossoftwareCity, CompanyConstants.marcossoftwareCountry, CompanyConstants.marcossoftwareTelephone, CompanyConstants.marcossoftwareFax, CompanyConstants.marcossoftwareGeschäftsführer, CompanyConstants.marcossoftwareUstIdNr, CompanyConstants.marcossoftwareHRB));
            d.AppendLine(string.Format(" </tr>"));
            d.AppendLine(string.Format(" <!--end content--> "));
            d.AppendLine(string.Format(" </TABLE><!--Space--> "));
            d.AppendLine(string.Format(" <TABLE width=\"1\" align=\"left\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"25\" style=\"line-height: 0px; font-size: 0px; border-collapse: collapse;\">"));
            d.AppendLine(string.Format(" <P style=\"padding-left: 24px;\">&nbsp;</P></TD></TR></TABLE><!--End Space--> "));
            d.AppendLine(string.Format(" "));
            // Feedback column: a title with an icon, then a fixed request text ending in a
            // feedback link.
            d.AppendLine(string.Format(" <TABLE width=\"351\" align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!-- title --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"100%\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD width=\"20\" align=\"center\" "));
            d.AppendLine(string.Format(" style=\"line-height: 0;\"><IMG width=\"16\" height=\"16\" "));
            d.AppendLine(string.Format(" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/chat.png\" "));
            d.AppendLine(string.Format(" data-crop=\"false\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"left\" style='color: rgb(255, 255, 255); line-height: 26px; padding-left: 10px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 16px; font-weight: bold;' "));
            d.AppendLine(string.Format(" data-color=\"Footer Title\" data-link-style=\"text-decoration:none; color:#FFFFFF;\"><singleline "));
            d.AppendLine(string.Format(" label=\"title\">Feedback</singleline></TD></TR></TABLE></TD></TR><!-- end title --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"5\"></TD></TR><!--content--> "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"left\" class=\"footer-link\" style='color: rgb(167, 174, 179); line-height: 22px; font-family: \"Open sans\", Arial, sans-serif; font-size: 12px;' "));
            d.AppendLine(string.Format(" data-size=\"Footer Content\" data-color=\"Footer Content\" "));
            d.AppendLine(string.Format(" data-link-style=\"text-decoration:none; color:#ee8009;\"><multiline "));
            d.AppendLine(string.Format(" label=\"content\"> Wir hoffen, Sie sind mit den von uns "));
            d.AppendLine(string.Format(" erbrachten Leistungen zufrieden und wir d&uuml;rfen Sie auch in "));
            d.AppendLine(string.Format(" Zukunft zu unseren Kunden z&auml;hlen. Da wir gerne unsere "));
            d.AppendLine(string.Format(" Produkt- und Servicequalit&auml;t, sowohl qualitativ als auch "));
            d.AppendLine(string.Format(" menschlich hoch halten m&ouml;chten, freuen wir uns, wenn Sie uns "));
            d.AppendLine(string.Format(" ein kleines Feedback geben k&ouml;nnen: <A href=\"http://go.example/feedback\" "));
            d.AppendLine(string.Format(" target=\"_blank\">go.example/feedback</A></multiline></TD></TR><!--end content--> "));
            d.AppendLine(string.Format(" </TABLE></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"40\"></TD></TR></TABLE></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            // Orange bar (#ee8009) under the footer, with the company mail link on the right and
            // the web link on the left.
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"background-color: rgb(238, 128, 9);\" bgcolor=\"#ee8009\" "));
            d.AppendLine(string.Format(" data-bgcolor=\"Footer 4 Bar\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" style=\"margin-right: 20px; margin-left: 20px;\" border=\"0\" cellspacing=\"0\" "));
            d.AppendLine(string.Format(" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"15\"></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD>"));
            d.AppendLine(string.Format(" <TABLE align=\"right\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!-- email option --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\" class=\"textbutton\" style='color: rgb(255, 255, 255); line-height: 28px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 13px;' "));
            d.AppendLine(string.Format(" data-size=\"Footer 4 Bar\" data-color=\"Footer 4 Bar\" "));
            d.AppendLine(string.Format(" data-link-style=\"text-decoration:none; color:#ffffff;\"><A "));
            // {0} appears twice, so the same CompanyConstants mail value fills both the mailto:
            // target and the visible link text.
            d.AppendLine(string.Format(" href=\"mailto:{0}\">{0}</A></TD></TR><!-- email option --> ", CompanyConstants.marcossoftwareMail));
            d.AppendLine(string.Format(" </TABLE><!--Space--> "));
            d.AppendLine(string.Format(" <TABLE width=\"1\" align=\"right\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"10\" style=\"line-height: 0px; font-size: 0px; border-collapse: collapse;\">"));
            d.AppendLine(string.Format(" <P style=\"padding-left: 24px;\">&nbsp;</P></TD></TR></TABLE><!--End Space--> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TABLE align=\"left\" class=\"table-full\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\"><!-- Copyright --> "));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD class=\"textbutton\" style='color: rgb(255, 255, 255); line-height: 28px; font-family: \"Open Sans\", Arial, sans-serif; font-size: 13px;' "));
            d.AppendLine(string.Format(" data-size=\"Footer 4 Bar\" data-color=\"Footer 4 Bar\" "));
            d.AppendLine(string.Format(" data-link-style=\"text-decoration:none; color:#ffffff;\"><singleline "));
            d.AppendLine(string.Format(" label=\"copyright\"><A href=\"http://www.company.example\" "));
            // Only the visible link text comes from CompanyConstants; the href stays the fixed URL
            // on the previous line.
            d.AppendLine(string.Format(" target=\"_blank\">{0}</A></singleline></TD></TR><!-- Copyright --> ", CompanyConstants.marcossoftwareWeb));
            d.AppendLine(string.Format(" </TABLE></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"15\"></TD></TR></TABLE></TD></TR></TABLE>"));
            // Last light-grey band with a centred 120px row of four social icons, each of them
            // another remote image for Send to download.
            d.AppendLine(string.Format("<TABLE width=\"100%\" align=\"center\" "));
            d.AppendLine(string.Format("bgcolor=\"#eceff3\" border=\"0\" cellspacing=\"0\" cellpadding=\"0\" data-bgcolor=\"Main BG\" "));
            d.AppendLine(string.Format("data-module=\"footer 5\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"600\" align=\"center\" class=\"table-inner\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"10\"></TD></TR><!--preference--> <!--end preference--> "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD height=\"15\"></TD></TR><!--social--> "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\">"));
            d.AppendLine(string.Format(" <TABLE width=\"120\" align=\"center\" "));
            d.AppendLine(string.Format(" border=\"0\" cellspacing=\"0\" cellpadding=\"0\">"));
            d.AppendLine(string.Format(" "));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/facebook\" target=\"_blank\"><IMG width=\"8\" "));
            d.AppendLine(string.Format(" height=\"16\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/facebook-2.png\" "));
            d.AppendLine(string.Format(" label=\"social 1\" editable=\"\" data-crop=\"false\"></A></TD>"));
            d.AppendLine(string.Format(" <TD width=\"10\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/twitter\" target=\"_blank\"><IMG width=\"16\" "));
            d.AppendLine(string.Format(" height=\"13\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/twitter-2.png\" "));
            d.AppendLine(string.Format(" label=\"social 2\" editable=\"\" data-crop=\"false\"></A></TD>"));
            d.AppendLine(string.Format(" <TD width=\"10\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/google\" target=\"_blank\"><IMG width=\"15\" "));
            d.AppendLine(string.Format(" height=\"16\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/google-2.png\" "));
            d.AppendLine(string.Format(" label=\"social 3\" editable=\"\" data-crop=\"false\"></A></TD>"));
            d.AppendLine(string.Format(" <TD width=\"10\"></TD>"));
            d.AppendLine(string.Format(" <TD align=\"center\" style=\"line-height: 0px;\"><A style=\"color: rgb(238, 128, 9);\" "));
            d.AppendLine(string.Format(" href=\"http://go.example/linkedin\" target=\"_blank\"><IMG width=\"15\" "));
            d.AppendLine(string.Format(" height=\"15\" style=\"border: 0px currentColor; border-image: none; line-height: 0px; font-size: 0px; display: block;\" "));
            d.AppendLine(string.Format(" alt=\"img\" src=\"http://assets.example/mail/linkedin-2.png\" "));
            d.AppendLine(string.Format(" label=\"social 4\" editable=\"\" data-crop=\"false\"></A></TD></TR><!--end social--> "));
            d.AppendLine(string.Format(" </TABLE></TD></TR>"));
            d.AppendLine(string.Format(" <TR>"));
            d.AppendLine(string.Format(" <TD "));
            // Closes every open table along with the body and the document, so the string ends as
            // a complete HTML page.
            d.AppendLine(string.Format("height=\"40\"></TD></TR></TABLE></TD></TR></TABLE></BODY></HTML>"));

            // Replaces any earlier textHtml with the finished markup; nothing is sent until Send
            // is called.
            this.textHtml = d.ToString();
        }

        /// <summary>
        /// Assembles a MailMessage from the properties, embeds the remote images of textHtml, and
        /// sends it with a single SmtpClient call. Returns true only when that call completes
        /// without an exception. Failures while building or sending end in false instead of
        /// propagating to the caller.
        /// </summary>
        public bool Send()
        {

            // Paths of the temp files created for images. It is declared outside the try so that
            // every catch block can delete them.
            List<string> tempfilenames = new List<string>();
            try
            {
                // The MailAddress constructor throws on a null or malformed sender, which lands in
                // the outer catch. textPlain is always the Body, even when an HTML view is added
                // later.
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage()
                {
                    From = new System.Net.Mail.MailAddress(this.from),
                    Subject = this.subject,
                    Body = this.textPlain,
                };

                // To.Add parses each entry. A null list or one invalid address ends the whole send
                // with false.
                foreach (string recipient in this.to)
                {
                    message.To.Add(recipient);
                }

                // Image resources built by the download loop. They are attached to whichever HTML
                // view is created and disposed once sending is over.
                List<System.Net.Mail.LinkedResource> bildlinks = new List<System.Net.Mail.LinkedResource>();

                // Image handling runs only when textHtml passes HasContent; otherwise nothing is
                // downloaded and bildlinks stays empty.
                if (this.textHtml.HasContent())
                {

                    // The converted text is stored back into textHtml, so the image scan below and
                    // the caller after Send both see the converted version.
                    this.textHtml = this.textHtml.convertSonderzeichen();

                    // ToLower makes the tag check case-insensitive, so the template's upper-case
                    // <IMG tags match.
                    if (this.textHtml.ToLower().Contains("<img"))
                    {

                        // Starts empty, so if the extraction below does not assign a list, the
                        // loop has nothing to process.
                        List<string> imgLinks = new List<string>();

                        TryUtils.DoCatched(
                        () =>
                        {
                            imgLinks = this.textHtml.ExtractImgSources();
                        }
                        );

                        // Each source gets its own try. A failing image is skipped without
                        // affecting the others and keeps its original src in the HTML.
                        foreach (string imgLink in imgLinks)
                        {
                            try
                            {
                                // GetTempFileName creates an empty file with a .tmp name and
                                // returns its full path, for example one ending in tmpA1B2.tmp.
                                string tempFileName = Path.GetTempFileName();

                                // The path is recorded before the download, so the file is deleted
                                // later even if the download throws.
                                tempfilenames.Add(tempFileName);

                                // The temp path is already rooted, so Path.Combine returns it
                                // unchanged. The download therefore writes into the file just
                                // created, and the later deletes, which combine the same way,
                                // target that same path.
                                string filenameWithExtension = Path.Combine(UnicornEnvironment.TempDirPath, tempFileName);

                                System.Net.WebClient contextWebClient = new System.Net.WebClient();
                                // new Uri needs an absolute address, so a relative src throws here
                                // and the image is skipped by the catch.
                                contextWebClient.DownloadFile(new Uri(imgLink), filenameWithExtension);

                                // Every image is attached with media type image/jpeg, whatever
                                // format was downloaded. The resource holds an open stream on the
                                // temp file until it is disposed.
                                System.Net.Mail.LinkedResource resource = new System.Net.Mail.LinkedResource(filenameWithExtension, "image/jpeg");
                                // The content id is the temp path with .tmp removed, so a path
                                // ending in tmpA1B2.tmp gives one ending in tmpA1B2. The cid:
                                // value below is built the same way, and the two must stay
                                // identical for the link to resolve.
                                resource.ContentId = tempFileName.Replace(".tmp", string.Empty);
                                // Base64 carries the binary image bytes unchanged inside the MIME
                                // part.
                                resource.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
                                bildlinks.Add(resource);
                                // Replaces every occurrence of the URL with cid:<content id>, so
                                // the mail client finds the image among the linked resources. If
                                // the list held the same URL twice, the second pass would find
                                // nothing left to replace, and its resource would go out
                                // unreferenced.
                                this.textHtml = this.textHtml.Replace(imgLink, String.Format("cid:{0}", tempFileName.Replace(".tmp", string.Empty)));
                            }
                            catch
                            {

                            }
                        }


                    }

                }

                // A non-null attachments list always leads to an HTML view, whether or not
                // textHtml has content.
                if (this.attachments != null)
                {
                    // Falls back to textPlain as the view content, still labelled text/html, so
                    // plain line breaks in it are not shown as breaks.
                    System.Net.Mail.AlternateView view = System.Net.Mail.AlternateView.CreateAlternateViewFromString(this.textHtml.HasContent() ? this.textHtml : this.textPlain,
                        new System.Net.Mime.ContentType("text/html"));
                    // The caller's resources join the view as linked parts, not as ordinary
                    // attachments, and are not disposed here.
                    foreach (System.Net.Mail.LinkedResource lr in this.attachments)
                    {
                        view.LinkedResources.Add(lr);
                    }

                    // Downloaded images go into the same view so that their cid: references
                    // resolve.
                    if (bildlinks.Count > 0)
                    {
                        foreach (System.Net.Mail.LinkedResource imglink in bildlinks)
                        {
                            view.LinkedResources.Add(imglink);
                        }
                    }

                    // Once a view is added, the plain Body and this HTML view are sent as
                    // alternative versions of the same message.
                    message.AlternateViews.Add(view);
                }
                else
                {
                    // Without attachments, a view is built only when there is HTML; otherwise the
                    // message carries just the plain Body.
                    if (this.textHtml.HasContent())
                    {

                        System.Net.Mail.AlternateView view = System.Net.Mail.AlternateView.CreateAlternateViewFromString(this.textHtml,
                            new System.Net.Mime.ContentType("text/html"));

                        if (bildlinks.Count > 0)
                        {
                            foreach (System.Net.Mail.LinkedResource imglink in bildlinks)
                            {
                                view.LinkedResources.Add(imglink);
                            }
                        }

                        message.AlternateViews.Add(view);

                    }
                }

                // The server settings are used only here. The credential is always set, whatever
                // login and pass contain.
                System.Net.Mail.SmtpClient smtp = new System.Net.Mail.SmtpClient(this.server, this.port)
                {
                    Credentials = new System.Net.NetworkCredential(this.login, this.pass),
                };

                // A failure while sending lands in the inner catch below, which releases the image
                // resources and deletes the temp files before false is returned.
                try
                {
                    // Sends synchronously; the method returns only after the server has accepted
                    // the message or the call has thrown.
                    smtp.Send(message);

                    // Disposing closes the streams the resources hold on the temp files. Without
                    // this step the deletes below could fail on Windows, where open files cannot
                    // be removed.
                    foreach (System.Net.Mail.LinkedResource imglink in bildlinks)
                    {
                        imglink.Dispose();
                    }

                    // Each delete has its own try, so a file that cannot be removed neither stops
                    // the others nor changes the true result.
                    foreach (string filename in tempfilenames)
                    {
                        try
                        {
                            System.IO.File.Delete(Path.Combine(UnicornEnvironment.TempDirPath, filename));
                        }
                        catch
                        {

                        }
                    }

                    // Reached only when smtp.Send returned without throwing; the cleanup steps
                    // before it cannot turn this into false.
                    return true;

                }
                catch
                {
                    // Same cleanup as after a successful send, after which control falls through
                    // to return false.
                    foreach (System.Net.Mail.LinkedResource imglink in bildlinks)
                    {
                        imglink.Dispose();
                    }

                    foreach (string filename in tempfilenames)
                    {
                        try
                        {
                            System.IO.File.Delete(Path.Combine(UnicornEnvironment.TempDirPath, filename));
                        }
                        catch
                        {

                        }
                    }


                }

            }
            catch
            {
                // Reached for failures before sending, such as a bad sender or recipient address
                // or an error while building the view. Only the temp files recorded so far are
                // removed here.
                foreach (string filename in tempfilenames)
                {
                    try
                    {
                        System.IO.File.Delete(Path.Combine(UnicornEnvironment.TempDirPath, filename));
                    }
                    catch
                    {

                    }
                }


            }
            // Reached only after one of the catch blocks has run.
            return false;


        }

    }
}
