using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Core.Service
{
    /// <summary>
    /// A DatabaseConnector already connected to the unicorn database (login from UnicornLogin), for
    /// use in a using block.
    /// </summary>
    public class UnicornConnector : DatabaseConnector
    {
        public UnicornConnector()
        {
            Connect(new UnicornLogin());
        }
    }
}
