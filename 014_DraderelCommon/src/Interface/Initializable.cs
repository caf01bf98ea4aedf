/*
 * Generic contract for an Init call that receives a value of T.
 */
namespace Draderel.Common.Interface
{
    public interface Initializable<T>
    {
        void Init(T t);
    }
}
