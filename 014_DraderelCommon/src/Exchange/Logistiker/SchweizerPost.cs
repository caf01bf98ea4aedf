/*
 * Identifies the Swiss Post carrier from a free-form name and reads a shipment's tracking page to
 * decide whether delivery is pending. IsLogistiker reduces the name to its leading letters, then
 * tries a spelling list, the tracking URL's prefix and the display name in turn. IsDeliveredToday
 * has UrlAufbereiten fill the URL template, downloads the page and decides from German keywords.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Draderel.Utils;

namespace Draderel.Common.Exchange.Logistiker {
public class SchweizerPost :ILogistiker{
   #region Properties
    private string between;
    private readonly List<string> notationScope = new List<string>(new string[]{"POSTCH","POSTSCHWEIZ","POSTSWISS","SCHWEIZERPOST","SCHWEIZERISCHEPOST","SCHWEIZPOST","SWISSPOST","SP","SPOST"});
    #endregion
    #region Interface
    public string  Name { get{ 
        return "Schweizer Post";} }
    public string  TrackingUrl { get {
        return "http://www.post.ch/swisspost-tracking?formattedParcelCodes=#IdentCode#;&p_language=de";}}
    public bool IsLogistiker(string name){
            try {
             // Only the run of ASCII letters at the start counts, so "Post.ch" reduces to "POST".
             // A null name throws inside the try and yields false.
             string strLogistiker = System.Text.RegularExpressions.Regex.Match(
                name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper();
             if(notationScope.Contains(strLogistiker))
                return true;
            // Falls back to an exact test against the URL's leading letters ("HTTP"). An input
            // with no leading letter gives an empty string, so such names return false.
            if (!strLogistiker.HasContent())
                return false;
            if (System.Text.RegularExpressions.Regex.Match(
                TrackingUrl.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Equals(strLogistiker))
                return true;
            // The last test asks whether the reduced input is a substring of "SCHWEIZERPOST". So
            // "Schweiz" or "Post" is accepted, while "DHL" falls through to false.
            if (System.Text.RegularExpressions.Regex.Match(
                Name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Contains(strLogistiker))
                return true;
            return false;
            }catch {return false;}
    }
    /// <summary>
    /// Fills the template placeholders from the sending. Only #IdentCode# occurs in this URL, and a
    /// missing code leaves the placeholder in place.
    /// </summary>
    private string UrlAufbereiten(Sending sending) {
        string tmp = this.TrackingUrl;
        if (sending.IdentCode != null && sending.IdentCode.HasContent())
            tmp = tmp.Replace("#IdentCode#", sending.IdentCode);
        if (sending.Kunde != null &&
            sending.Kunde.Adresse != null &&
            sending.Kunde.Adresse.PLZ != null &&
            sending.Kunde.Adresse.PLZ.HasContent())
            tmp = tmp.Replace("#PLZ#", sending.Kunde.Adresse.PLZ);
        if (sending.SendDate != null) {
            tmp = tmp.Replace("#Tag#", ((DateTime)sending.SendDate).ToString("dd"));
            tmp = tmp.Replace("#Monat#", ((DateTime)sending.SendDate).ToString("MM"));
            tmp = tmp.Replace("#Jahr#", ((DateTime)sending.SendDate).ToString("yyyy"));
        }
        return tmp;
    }
    public bool IsDeliveredToday(Sending sending) {        
        string res = Draderel.Utils.HttpUtils.Get(UrlAufbereiten(sending));
        if (res != null && res.HasContent()) {
            res = res.ToLower();
            if (res.Contains("zustellstelle") || res.Contains("die zustellung")
                 || res.Contains("feldpost")) {
                // A delivery-point phrase alone is not enough. Words for delivered, a delivery
                // attempt, unsuccessful, pickup, refusal, post-office box or poste restante each
                // veto the result, and lowercasing first makes all checks case-insensitive.
                if (!res.Contains("zugestellt") 
                       && !res.Contains("zustellversuch") 
                       && !res.Contains("nicht erfolgreich") 
                       && !res.Contains("abhol")
                       && !res.Contains("verweigert")                       
                       && !res.Contains("postfach")
                       && !res.Contains("postlagernd"))
                    return true;
            }
        }
        return false;
    }
    public Bitmap Logo{
        get{
            return Draderel.Common.Properties.Resources.schweizerPost;
        }
    }
    public string Between{
        get{
            return this.between;
        }
    }
    #endregion
}
}
