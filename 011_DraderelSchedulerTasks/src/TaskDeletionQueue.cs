/*
 * Processes one entry of a deletion queue for a shop by removing the matching article, variation
 * article or category from the shop's marketplace and then dropping the entry from the queue.
 * OnCreate builds the marketplace connector that DoWork and the three delete helpers share, and
 * OnDestroy releases it. DoWork picks a helper by the entry's Type, and after the helper runs the
 * connector is flushed and finished. Save, SetJob, DeleteJob and Delete persist the task's own
 * status row, keyed by shop, class, the name "TaskDeletionQueue" and the queue entry id.
 */
using Draderel.Addon;
using Draderel.Marketplace;
using Draderel.Utils;

namespace Draderel.Scheduler.Tasks
{
    using System;
    using System.Threading;
    using System.Collections.Generic;

    using Common;
    using Common.Utils;
    using Common.Logging;
    using Common.Settings;
    using Common.Exceptions;

    using Common.Enums;
    using Common.Interface;
    using Common.Database.Unicorn;

    /// <summary>
    /// Each instance is bound to the single queue entry given at construction.
    /// </summary>
    public class TaskDeletionQueue : TaskArtikel
    {
        /// <summary>
        /// Set in OnCreate, and stays null if MarketplaceConnectors.Create fails there.
        /// </summary>
        private MarketplaceConnector marketplace;

        /// <summary>
        /// The queue entry this task works on; its Id also keys the task's status row.
        /// </summary>
        private readonly UDeletionQueue uDeletionQueue;

        public TaskDeletionQueue( UShop shop, ShopSettings shopSettings, ApplicationSettings appSettings, UDeletionQueue uDeletionQueue )
            : base( shop, shopSettings, appSettings, new ModuloSplit( 1, 0 ) )
        {
            // Tasks are grouped by their shop.
            Group = shop;
            this.uDeletionQueue = uDeletionQueue;

            ExceptionUtils.DoCatched( () => Log.Verbose( "Created new instance of TaskDeletionQueue" ) );
            // Combining shop id and entry id gives each entry of a shop its own task name.
            ExceptionUtils.DoCatched( () => TaskIdentifierName = $"TaskDeletionQueue.shop={shop.Id}.id={uDeletionQueue.Id}" );
        }

        /// <summary>
        /// Stores the executor before saving so that a later SetJob writes under the same executor.
        /// The id goes through Convert.ToInt32, so an id outside the int range throws inside the
        /// try and is only logged as a warning.
        /// </summary>
        public override void Save( Common.Database.DatabaseConnector uni, string executor, string status )
        {
            try
            {
                lastExecutor = executor;
                UTask.Save( uni, shop, GetType(), "TaskDeletionQueue", Convert.ToInt32( uDeletionQueue.Id ), executor, status );
            }
            catch ( Exception e )
            {
                Log.Warning( "Could not save task status {0} to database", status );
                Log.Warning( e );
            }
        }

        /// <summary>
        /// Updates the job text of the status row through the task's own unicorn connection,
        /// reusing the executor recorded by the last Save.
        /// </summary>
        public void SetJob( string job )
        {
            try
            {
                UTask.SetJob( unicorn, shop, GetType(), "TaskDeletionQueue", Convert.ToInt32( uDeletionQueue.Id ), lastExecutor, job );
            }
            catch ( Exception e )
            {
                Log.Warning( "Could not save task job {0} to database", job );
                Log.Warning( e );
            }
        }

        /// <summary>
        /// Removes the status row through the task's own connection, whereas Delete below uses the
        /// connection passed in. In both, failures are logged and not thrown.
        /// </summary>
        public override void DeleteJob()
        {
            try
            {
                UTask.Delete( unicorn, shop, GetType(), "TaskDeletionQueue", Convert.ToInt32( uDeletionQueue.Id ) );
            }
            catch ( Exception e )
            {
                Log.Warning( "Could not delete task from database" );
                Log.Warning( e );
            }
        }

        public override void Delete( Common.Database.DatabaseConnector uni )
        {
            try
            {
                UTask.Delete( uni, shop, GetType(), "TaskDeletionQueue", Convert.ToInt32( uDeletionQueue.Id ) );
            }
            catch ( Exception e )
            {
                Log.Warning( "Could not delete task from database" );
                Log.Warning( e );
            }
        }

        public UShop Shop
        {
            get { return shop; }
        }

        public override void OnCreate()
        {
            ExceptionUtils.DoCatched( () => Log.Verbose( "Started OnCreate() of TaskDeletionQueue" ) );

            // Each step has its own try, so a failure in one is logged and the next step still
            // runs.
            try
            {
                base.OnCreate();
            }
            catch ( Exception e )
            {
                Log.Error( "Error on creating base (TaskArtikel)" );
                Log.Error( e );
            }

            try
            {
                marketplace = MarketplaceConnectors.Create( shop );
            }
            catch ( Exception e )
            {
                Log.Error( "Error on creating marketplace connector (step 1)" );
                Log.Error( e );
            }

            // If Create failed, marketplace is null here, and this call throws into the catch
            // below.
            try
            {
                marketplace.OnCreate();
            }
            catch ( Exception e )
            {
                Log.Error( "Error on creating marketplace connector (step 2)" );
                Log.Error( e );
            }
            ExceptionUtils.DoCatched( () => Log.Verbose( "Finished OnCreate() of TaskDeletionQueue" ) );
        }

        public override void OnDestroy()
        {
            // Tears down in reverse order of OnCreate: the connector first, then the base task.
            marketplace.OnDestroy();
            base.OnDestroy();
        }

        /// <summary>
        /// Returns the number of entries handled. A helper that completes gives 1. A failed last
        /// fallback in a helper, or a Type that is none of the three, gives 0. A missing queue
        /// entry gives -1.
        /// </summary>
        protected override int DoWork()
        {
            int count = 0;
            try
            {
                Log.Method();

                // The queue-wide cleanup runs first on every run, even when this task has no
                // entry.
                ExceptionUtils.DoCatched( () => UDeletionQueue.CleanUp( this.unicorn ) );

                if ( this.uDeletionQueue == null )
                {
                    return -1;
                }

                // An unknown Type matches no case, so count stays 0, but the connector is still
                // flushed and finished below.
                switch ( this.uDeletionQueue.Type )
                {
                    case "Artikel":
                        count = this.DeleteArtikel();
                        break;
                    case "VakoArtikel":
                        count = this.DeleteVakoArtikel();
                        break;
                    case "Kategorie":
                        count = this.DeleteKategorie();
                        break;
                }

                // The OnArtikelFinished and Flush pair is issued twice in a row before Finish is
                // called.
                marketplace.OnArtikelFinished();
                marketplace.Flush();
                marketplace.OnArtikelFinished();
                marketplace.Flush();

                Log.Verbose( "Finish()" );
                marketplace.Finish();
            }
            catch ( ThreadInterruptedException )
            {
                throw;
            }
            catch ( ThreadAbortException )
            {
                throw;
            }
            catch ( Exception e )
            {
                Log.Error( e );
            }
            Log.Verbose( "Returning {0}", count );
            return count;
        }

        /// <summary>
        /// Deletes an article by its marketplace id. The queue row is removed in every outcome:
        /// when there is no id, in the success callback, in the error callback, and after a failed
        /// retry. Only the retry failing yields 0.
        /// </summary>
        private int DeleteArtikel()
        {
            if ( this.uDeletionQueue.MarketplaceShopId == null )
            {
                UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                return 1;
            }

            var artikel = new Artikel { ShopId = this.uDeletionQueue.MarketplaceShopId };

            // Connectors with emulated items get the id without the raw prefix. Replace removes
            // every occurrence, not just a leading one.
            if ( marketplace.Supports( Features.ItemsEmulated )
                 && artikel.ShopId.HasContent() )
            {
                artikel.ShopId = artikel.ShopId.Replace( Artikel.RawPrefix, string.Empty );
            }

            try
            {
                marketplace.DeleteeArtikel( artikel, ( string deleted ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                }, ( List<ItemError> errors ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                } );
            }
            catch
            {
                try
                {
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.RawPrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.ArticlePrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.EmulatedPrefix, string.Empty );

                    marketplace.DeleteeArtikel( artikel, ( string deleted ) =>
                    {
                        UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                    }, ( List<ItemError> errors ) =>
                    {
                        UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                    } );
                }
                catch ( Exception e )
                {
                    // Returning 0 marks the marketplace deletion as not done, though the queue row
                    // is still removed.
                    ExceptionUtils.DoCatched( () => UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id ) );
                    Log.Warning( e );
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Follows the same flow as DeleteArtikel for variation articles, passing an empty Artikel
        /// as the parent to DeleteeVako.
        /// </summary>
        private int DeleteVakoArtikel()
        {
            if ( this.uDeletionQueue.MarketplaceShopId == null )
            {
                UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                return 1;
            }


            var artikel = new VakoArtikel { ShopId = this.uDeletionQueue.MarketplaceShopId };

            if ( marketplace.Supports( Features.ItemsEmulated )
                 && artikel.ShopId.HasContent() )
            {
                artikel.ShopId = artikel.ShopId.Replace( Artikel.RawPrefix, string.Empty );
            }

            try
            {
                marketplace.DeleteeVako( new Artikel(), artikel, ( string deleted ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                }, ( List<ItemError> errors ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                } );
            }
            catch
            {
                // The retry strips five prefixes: the three article prefixes plus the two
                // variation prefixes.
                try
                {
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.ArticlePrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.RawPrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( Artikel.EmulatedPrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( VakoArtikel.VakoPrefix, string.Empty );
                    artikel.ShopId = artikel.ShopId.Replace( VakoArtikel.VariantPrefix, string.Empty );

                    marketplace.DeleteeVako( new Artikel(), artikel, ( string deleted ) =>
                    {
                        UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                    }, ( List<ItemError> errors ) =>
                    {
                        UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                    } );
                }
                catch ( Exception e )
                {
                    // Unlike DeleteArtikel, this removal is not wrapped in DoCatched. If it
                    // throws, the exception reaches DoWork's general catch, and the run returns 0.
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                    Log.Warning( e );
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Deletes a category by its marketplace id with no prefix handling and no retry. A thrown
        /// exception removes the queue row, logs a warning and returns 0.
        /// </summary>
        private int DeleteKategorie()
        {
            if ( this.uDeletionQueue.MarketplaceShopId == null )
            {
                UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                return 1;
            }


            var kategorie = new Kategorie { ShopId = this.uDeletionQueue.MarketplaceShopId };

            try
            {
                marketplace.DeleteeKategorie( kategorie, ( string ignore ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                }, ( List<ItemError> errors ) =>
                {
                    UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                } );
            }
            catch ( Exception e )
            {
                UDeletionQueue.Delete( this.unicorn, this.uDeletionQueue.Id );
                Log.Warning( e );
                return 0;
            }

            return 1;
        }
    }
}
