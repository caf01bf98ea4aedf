/*
 * Identifies the TNT carrier from a free-form name and tests its tracking page for a pending
 * delivery, following the same steps as the Swiss Post class. IsLogistiker reduces the name to its
 * leading letters and checks a spelling list, the URL prefix and the display name.
 * IsDeliveredToday builds the URL with UrlAufbereiten, downloads it and searches it for German
 * phrases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Draderel.Utils;

namespace Draderel.Common.Exchange.Logistiker {
public class TNT :ILogistiker{
   #region Properties
    private string between;
    /// <summary>
    /// Compared against the upper-cased leading letters of the input, so "TNT Express" becomes
    /// "TNTEXPRESS" and matches.
    /// </summary>
    private readonly List<string> notationScope = new List<string>(new string[]{"TNT","TNTEXPRESS","TNTEXPRES"});
    #endregion
    #region Interface
    public string  Name { get{ 
        return "TNT";} }
    public string  TrackingUrl { get {
        return "http://www.tnt.de/servlet/Tracking?respCountry=de&respLang=de&navigation=1&page=1&sourceID=1&sourceCountry=ww&plazaKey=&refs=&requesttype=GEN&genericSiteIdent=&searchType=CON&cons=#IdentCode#";}}
    public bool IsLogistiker(string name){
            try {
             // A name that starts with a digit or umlaut yields an empty match and is rejected.
             string strLogistiker = System.Text.RegularExpressions.Regex.Match(
                name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper();
             if(notationScope.Contains(strLogistiker))
                return true;
            if (!strLogistiker.HasContent())
                return false;
            // The URL's leading letters ("HTTP") must match as a whole, so partial inputs like
            // "H" or "TT" do not count as TNT.
            if (System.Text.RegularExpressions.Regex.Match(
                TrackingUrl.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Equals(strLogistiker))
                return true;
            // Because "TNT" is short, this substring match also accepts any input that reduces to
            // "T", "N", "TN" or "NT".
            if (System.Text.RegularExpressions.Regex.Match(
                Name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Contains(strLogistiker))
                return true;
            return false;
            }catch {return false;}
    }
    /// <summary>
    /// Substitutes placeholders into the template. Only #IdentCode# is present here, so the PLZ and
    /// date replacements leave it unchanged. Day and month are padded to two digits, so day 5
    /// becomes "05".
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
            // The page must say "wird zugestellt" and must not also contain "wurde zugestellt",
            // "abholung" or "angetroffen". Lowercasing makes these checks case-insensitive, and a
            // null or empty page gives false.
            res = res.ToLower();
            if (res.Contains("wird zugestellt")
                 && !res.Contains("wurde zugestellt")
                 && !res.Contains("abholung")
                 && !res.Contains("angetroffen"))
                    return true;
        }
        return false;
    }
    public Bitmap Logo{
        get{
            return Draderel.Common.Properties.Resources.tnt;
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
