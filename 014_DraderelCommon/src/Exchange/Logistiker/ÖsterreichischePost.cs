/*
 * Recognises Österreichische Post from a free-text carrier name, builds a tracking URL for a
 * shipment and reads that tracking page to judge whether the shipment is out for delivery.
 * IsLogistiker reduces the input name to its leading letters and checks them in turn against a
 * fixed spelling list, the URL's scheme letters and the display name. IsDeliveredToday first calls
 * UrlAufbereiten to fill the URL placeholders from the Sending, then fetches the page and searches
 * the lowercased text for status phrases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Draderel.Utils;

namespace Draderel.Common.Exchange.Logistiker {
/// <summary>
/// Carrier adapter for Österreichische Post; the spelling list covers Ö and OE forms and single or
/// double R.
/// </summary>
public class ÖsterreichischePost :ILogistiker{
   #region Properties
    private string between;
    /// <summary>
    /// Entries are compared with the uppercased leading letters of the input after spaces are
    /// removed, so an entry can only match if it is uppercase and has no spaces or digits.
    /// </summary>
    private readonly List<string> notationScope = new List<string>(new string[]{"POSTAT","POSTÖSTERREICH","POSTÖSTEREICH","POSTOESTERREICH",
                                                        "POSTOESTEREICH","ÖSTERREICHERPOST","ÖSTERREICHISCHEPOST","OESTERREICHERPOST",
                                                        "OESTERREICHISCHEPOST","ÖSTERREICHPOST","OESTERREICHPOST","ÖSTEREICHERPOST",
                                                        "ÖSTEREICHISCHEPOST","OESTEREICHERPOST","OESTEREICHISCHEPOST","ÖSTEREICHPOST",
                                                        "OESTEREICHPOST","ÖP","ÖPOST","OEPOST"});
    #endregion
    #region Interface
    public string  Name { get{ 
        return "Österreichische Post";} }
    public string  TrackingUrl { get {
        return "http://www.post.at/tnt_result.php?pnum0=#IdentCode#&x=9&y=7";}}
    /// <summary>
    /// Any exception, for example from a null name, is caught and reported as false.
    /// </summary>
    public bool IsLogistiker(string name){
            try {
             // The pattern accepts any letters, so spellings beginning with Ö can be matched;
             // a name that does not start with a letter gives an empty match and is rejected. The
             // URL's leading letters ("HTTP") must match as a whole.
             string strLogistiker = System.Text.RegularExpressions.Regex.Match(
                name.Replace(" ","").Trim(),@"(?i)^\p{L}+").ToString().ToUpper();
             if(strLogistiker.Length == 0)
                return false;
             if(notationScope.Contains(strLogistiker))
                return true;
            if (System.Text.RegularExpressions.Regex.Match(
                TrackingUrl.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Equals(strLogistiker))
                return true;
            // Any candidate that occurs inside "ÖSTERREICHISCHEPOST" passes here; for example,
            // "Post 2" gives "POST", which is not in the list but is contained in the name, so the
            // result is true.
            if (System.Text.RegularExpressions.Regex.Match(
                Name.Replace(" ","").Trim(),@"(?i)^\p{L}+").ToString().ToUpper().Contains(strLogistiker))
                return true;
            return false;
            }catch {return false;}
    }
    /// <summary>
    /// Each placeholder is replaced only when its source value is present, so otherwise the token
    /// stays in the URL. TrackingUrl holds only #IdentCode#, so the postcode and date replacements
    /// leave it unchanged; IdentCode "RR123" yields "...pnum0=RR123&amp;x=9&amp;y=7".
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
            // SendDate is nullable, so the cast after the null check extracts the DateTime; day
            // and month come out zero-padded to two digits.
            tmp = tmp.Replace("#Tag#", ((DateTime)sending.SendDate).ToString("dd"));
            tmp = tmp.Replace("#Monat#", ((DateTime)sending.SendDate).ToString("MM"));
            tmp = tmp.Replace("#Jahr#", ((DateTime)sending.SendDate).ToString("yyyy"));
        }
        return tmp;
    }
    /// <summary>
    /// True only for "in zustellung" without any handed-over or delivered wording.
    /// </summary>
    public bool IsDeliveredToday(Sending sending) {        
        string res = Draderel.Utils.HttpUtils.Get(UrlAufbereiten(sending));
        // A null or empty response counts as not delivered today, and lowercasing makes the phrase
        // checks case-insensitive.
        if (res != null && res.HasContent()) {
            res = res.ToLower();
            if (res.Contains("in zustellung")
                 && !res.Contains("zugestellt")
                 && !res.Contains("uebergeben")
                 && !res.Contains("übergeben"))
               return true;
        }
        return false;
    }
    public Bitmap Logo{
        get{
            return Draderel.Common.Properties.Resources.oesterreichischePost;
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
