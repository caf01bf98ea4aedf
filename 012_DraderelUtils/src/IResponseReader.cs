using System;

namespace Draderel.Utils
{
    /// <summary>
    /// Receives the outcome of a request to url; the shown code does not use the bool results.
    /// </summary>
    public interface IResponseReader
    {
        bool Read(string url, string response, object uShop);

        bool Error(string url, Exception e);
    }
}
