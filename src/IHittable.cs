/*
 * Two ways to be hit: a local one with the causer's id, and a global one.
 */
namespace balmy
{
    public interface IHittable
    {
        void HitLocal(int _causerId);
        void HitGlobal();
    }
}
