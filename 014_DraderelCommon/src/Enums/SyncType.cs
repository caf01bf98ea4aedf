using System.Linq;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Enums
{
    /// <summary>
    /// LazyAdd and LazyRest come from database-based requests, the Quick variants from the process
    /// itself. Only QuickDelete always sets delete.
    /// </summary>
    public enum SyncType
    {
        /// <summary>
        /// Request sent from web server DB based processes
        /// Add if no existing mod
        /// Set mod in any other case
        /// </summary>
        LazyAdd,
        /// <summary>
        /// Request sent from web server DB based processes
        /// Never overwrites mod to delete
        /// </summary>
        LazyRest,
        /// <summary>
        /// Request sent from Draderel process
        /// Sets mod to delete in any case
        /// </summary>
        QuickDelete,
        /// <summary>
        /// Request sent from Draderel process
        /// Sets mod to mod_quick in any case and director artikel process as mod_quick_prio
        /// </summary>
        QuickRestPrio,
        /// <summary>
        /// Request sent from Draderel process
        /// Sets mod to mod_quick in any case
        /// </summary>
        QuickRest,
        Full,
        Stock,
        Price,
        StockAndPrice,
        Properties,
        Action,
        Unassign,
        Filter,
        ArtikelErstellenUndAendern,
    }
}
