/*
 * Plain data holder pairing an expiry date with allowed marketplaces; the empty constructor leaves
 * ValidTo at DateTime.MinValue and the list null.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Interface;

namespace Draderel.Licence
{
    public class AusnahmeLizenz
    {
        #region Public

        #region Properties

        public DateTime ValidTo { get; set; }
        public List<Marketplaces> AllowedMarketplaces { get; set; }
        #endregion

        public AusnahmeLizenz()
        {

        }
        #endregion
    }
}
