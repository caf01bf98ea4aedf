/*
 * Holds one token row for a merchant (ids, expiry, token type and the token strings), and
 * ParseTokenType turns the stored type text into the enum.
 */
using System;

namespace Draderel.Common
{
    public class WishTokenEntry
    {
        public String MerchantId { get; set; }

        public String MerchantUserId { get; set; }

        public DateTime ExpiryTime { get; set; }

        public WishTokenType TokenType { get; set; }

        public String AccessToken { get; set; }

        public String RefreshToken { get; set; }

        /// <summary>
        /// Compares case-insensitively, and only "refresh_token" maps to RefreshToken. Any other
        /// text, including empty, gives AccessToken, and a null raw throws.
        /// </summary>
        public static WishTokenType ParseTokenType(string raw)
        {
            string temp = raw.ToLower();
             
            if (temp == "refresh_token")
            {
                return WishTokenType.RefreshToken ;
            }

            return WishTokenType.AccessToken ;

             
        }

    }
}
