/*
 * Contract for objects that run their own cleanup when called during disposal.
 */
namespace TallaNix
{
    public interface IOnDisposing
    {
        void OnDisposing();
    }
}
