/*
 * Reads tWorkerInfo, one row holding a PID, start time, end time and option value for each of
 * three workers (eBay, Amazon, shop), and derives how long a caller should wait. GetWaitTime reads
 * the first row and returns WaitTime (15) when any worker's start is later than its end and lies
 * within the last WaitTime seconds. Otherwise, and when the row is missing, it returns 0. All
 * properties are read-only.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using Draderel.Common.Database;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TWorkerInfo : WawiTable
    {
        public TWorkerInfo()
         : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tWorkerInfo";
            }
        }

        public override bool HasId
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Serves both as the look-back window in seconds and as the value GetWaitTime returns, so
        /// changing it changes both.
        /// </summary>
        private const int WaitTime = 15;


        public int EbayPID
        {
            get
            {
                return GetInt32(0);
            }
        }

        /// <summary>
        /// Nullable; GetWaitTime treats a worker with either time missing as not matching.
        /// </summary>
        public DateTime? EbayStart
        {
            get
            {
                return (DateTime?)this[1];
            }
        }

        public DateTime? EbayEnde
        {
            get
            {
                return (DateTime?)this[2];
            }
        }

        public int EbayOption
        {
            get
            {
                return GetInt32(3);
            }
        }

        public int AmazonPID
        {
            get
            {
                return GetInt32(4);
            }
        }

        public DateTime? AmazonStart
        {
            get
            {
                return (DateTime?)this[5];
            }
        }

        public DateTime? AmazonEnde
        {
            get
            {
                return (DateTime?)this[6];
            }
        }

        public int AmazonOption
        {
            get
            {
                return GetInt32(7);
            }
        }

        public int ShopPID
        {
            get
            {
                return GetInt32(8);
            }
        }

        public DateTime? ShopStart
        {
            get
            {
                return (DateTime?)this[9];
            }
        }

        public DateTime? ShopEnde
        {
            get
            {
                return (DateTime?)this[10];
            }
        }

        public int ShopOption
        {
            get
            {
                return GetInt32(11);
            }
        }

        protected override void RegisterColumns()
        {
            this.RegisterColumn(0, "nEbayPID");
            this.RegisterColumn(1, "dEbayStart");
            this.RegisterColumn(2, "dEbayEnde");
            this.RegisterColumn(3, "nEbayOption");
            this.RegisterColumn(4, "nAmazonPID");
            this.RegisterColumn(5, "dAmazonStart");
            this.RegisterColumn(6, "dAmazonEnde");
            this.RegisterColumn(7, "nAmazonOption");
            this.RegisterColumn(8, "nShopPID");
            this.RegisterColumn(9, "dShopStart");
            this.RegisterColumn(10, "dShopEnde");
            this.RegisterColumn(11, "nShopOption");
        }

        /// <summary>
        /// Example: now is T, ShopStart is T-10s and ShopEnde is T-70s. The start is after the end
        /// and after T-15s, so 15 is returned. With ShopStart at T-20s the start falls outside the
        /// window and, unless another worker matches, the result is 0.
        /// </summary>
        public static int GetWaitTime(DatabaseConnector wawi)
        {
            var record = wawi
                .Select<TWorkerInfo>()
                .ExecuteFirst();

            // Without a row there are no times to compare, so no wait is reported.
            if (record == null)
            {
                return 0;
            }

            if (
                (
                    record.AmazonStart != null &&
                    record.AmazonEnde != null &&
                    record.AmazonStart > record.AmazonEnde &&
                    record.AmazonStart > DateTime.Now.AddSeconds(-WaitTime)
                )
                ||
                (
                    record.EbayStart != null &&
                    record.EbayEnde != null &&
                    record.EbayStart > record.EbayEnde &&
                    record.EbayStart > DateTime.Now.AddSeconds(-WaitTime)
                )
                ||
                (
                    record.ShopStart != null &&
                    record.ShopEnde != null &&
                    record.ShopStart > record.ShopEnde &&
                    record.ShopStart > DateTime.Now.AddSeconds(-WaitTime)
                )
            )
            {
                // These checks repeat the outer tests only to choose the log line. Only the first
                // matching worker, in the order Amazon, eBay, shop, is logged, even if several
                // match.
                if (record.AmazonStart != null &&
                    record.AmazonEnde != null &&
                    record.AmazonStart > record.AmazonEnde &&
                    record.AmazonStart > DateTime.Now.AddSeconds(-WaitTime))
                {
                    Log.Info("Wait {0} for amazon worker (PID: {1})", new object[]
                    {
                    WaitTime,
                    record.AmazonPID
                    });
                }
                else
                {
                    if (record.EbayStart != null &&
                    record.EbayEnde != null &&
                    record.EbayStart > record.EbayEnde &&
                    record.EbayStart > DateTime.Now.AddSeconds(-WaitTime))
                    {
                        Log.Info("Wait {0} for ebay worker (PID: {1})", new object[]
                        {
                        WaitTime,
                        record.EbayPID
                        });
                    }
                    else
                    {
                        if (record.ShopStart != null &&
                        record.ShopEnde != null &&
                        record.ShopStart > record.ShopEnde &&
                        record.ShopStart > DateTime.Now.AddSeconds(-WaitTime))
                        {
                            Log.Info("Wait {0} for shop worker (PID: {1})", new object[]
                            {
                            WaitTime,
                            record.ShopPID
                            });
                        }
                    }
                }

                // The result is WaitTime no matter which worker matched or how many did.
                return WaitTime;
            }
            else
            {
                return 0;
            }
        }

        public enum Columns
        {
            EbayPID,
            EbayStart,
            EbayEnde,
            EbayOption,
            AmazonPID,
            AmazonStart,
            AmazonEnde,
            AmazonOption,
            ShopPID,
            ShopStart,
            ShopEnde,
            ShopOption
        }
    }
}
