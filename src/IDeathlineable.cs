/*
 * Declares the single callback for an object that reaches the deathline.
 */
namespace balmy
{
    public interface IDeathlineable
    {
        void HitDeathline();
    }
}
