/*
 * Declares the one call that tells a block to begin its wipe.
 */
namespace balmy
{
    public interface IBlock
    {
        void StartWipe();
    }
}
