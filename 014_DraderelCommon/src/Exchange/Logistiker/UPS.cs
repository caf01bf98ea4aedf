/*
 * Identifies the UPS carrier from a free-form name and checks its tracking page for a parcel that
 * is on its way. IsLogistiker reduces the name to its leading letters and compares it with a
 * spelling list, the URL prefix and the display name. IsDeliveredToday fills the tracking URL
 * through UrlAufbereiten, fetches the page and matches English and German phrases.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Draderel.Utils;

namespace Draderel.Common.Exchange.Logistiker {
public class UPS :ILogistiker{
   #region Properties
    private string between;
    /// <summary>
    /// Matched against the input with spaces removed and cut at its first non-letter, so "United
    /// Parcel Service" becomes "UNITEDPARCELSERVICE".
    /// </summary>
    private readonly List<string> notationScope = new List<string>(new string[]{"UPS","UNITEDPARCELSERVICE","UNITEDPARCELSERVICEOFAMERICA"});
    #endregion
    #region Interface
    public string  Name { get{ 
        return "UPS";} }
    public string  TrackingUrl { get {
        return "http://wwwapps.ups.com/WebTracking/track?loc=de_DE&track.x=Track&trackNums=#IdentCode#";}}
    /// <summary>
    /// An input with no leading ASCII letter produces an empty string and is rejected; the URL's
    /// leading letters must match as a whole.
    /// </summary>
    public bool IsLogistiker(string name){
            try {
             // A null name makes Replace throw, and the catch turns that, like any other
             // exception, into false.
             string strLogistiker = System.Text.RegularExpressions.Regex.Match(
                name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper();
             if(notationScope.Contains(strLogistiker))
                return true;
            if (!strLogistiker.HasContent())
                return false;
            if (System.Text.RegularExpressions.Regex.Match(
                TrackingUrl.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Equals(strLogistiker))
                return true;
            // Substring test against "UPS": inputs reducing to "U", "UP" or "PS" are also
            // accepted, while "DHL" fails.
            if (System.Text.RegularExpressions.Regex.Match(
                Name.Replace(" ","").Trim(),"(?i)^[a-z]+").ToString().ToUpper().Contains(strLogistiker))
                return true;
            return false;
            }catch {return false;}
    }
    /// <summary>
    /// Only #IdentCode# occurs in the UPS URL. Without an ident code the literal placeholder stays
    /// in the query string.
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
    /// <summary>
    /// True for an out-for-delivery phrase unless the page also reports the parcel as delivered.
    /// </summary>
    public bool IsDeliveredToday(Sending sending) {        
        string res = Draderel.Utils.HttpUtils.Get(UrlAufbereiten(sending));
        if (res != null && res.HasContent()) {
            res = res.ToLower();
            // Any of three phrases, English or German, counts as pending. "delivered", "wurde
            // zugestellt" or "zugestellt am" anywhere in the lowercased page overrides it, and a
            // null or empty page gives false.
            if ((res.Contains("out for delivery")
                 || res.Contains("vehicle for delivery")
                 || res.Contains("wird zugestellt"))
                 && !res.Contains("delivered")
                 && !res.Contains("wurde zugestellt")
                 && !res.Contains("zugestellt am"))
               return true;
        }
        return false;
    }
    public Bitmap Logo{
        get{
            return Draderel.Common.Properties.Resources.ups;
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
