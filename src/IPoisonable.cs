/*
 * Entering poison carries the attacker's match id and exiting carries none; Poison implements
 * both.
 */
namespace balmy
{
    public interface IPoisonable
    {
        void PoisonEnter(int _attackerMatchId);
        void PoisonExit();
    }
}
