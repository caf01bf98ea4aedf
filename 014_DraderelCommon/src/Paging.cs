/*
 * Chains pages of WawiObject results by id: GetNext starts the following page one above the
 * highest WawiId on this one and links back through Last.
 */
using System.Collections.Generic;
using Draderel.Common.Interface;

namespace Draderel.Common
{
    public class Paging<T> where T : WawiObject
    {
        public long Offset { get; private set; }

        /// <summary>
        /// Largest WawiId in Results, or 0 when the list is empty or all ids are 0 or less. Ids 3,
        /// 9 and 5 give 9, so GetNext uses offset 10.
        /// </summary>
        public long MaximumId
        {
            get
            {
                long maximumId = 0;
                foreach(var result in this.Results)
                {
                    if(maximumId < result.WawiId)
                    {
                        maximumId = result.WawiId;
                    }
                }
                return maximumId;
            }
        }

        public List<T> Results { get; set; }

        public Paging<T> Last { get; private set; }

        public Paging()
            : this(0, new List<T>())
        {
            this.Last = this;
        }

        public Paging(long offset, List<T> results)
        {
            this.Offset = offset;
            this.Results = results;
        }

        public Paging<T> GetNext(List<T> results)
        {
            return new Paging<T>(this.MaximumId + 1, results)
            {
                Last = this
            };
        }
    }
}
