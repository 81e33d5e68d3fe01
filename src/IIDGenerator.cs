/*
 * Contract for a generator returning a new ID each call.
 */
namespace Garretor.Distributed.ID
{
    public interface IIDGenerator<T>
    {
        T NextId();
    }
}
