using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    /// <summary>
    /// A request sent by MeinPaketConnector.ExecuteSyncTask: it is sent only when it has content,
    /// and the parsed answer of type T is handed back to it for this shop.
    /// </summary>
    public interface IRequest<T>
    {
        bool HasContent();

        void Handle(T response, UShop shop);
    }
}
