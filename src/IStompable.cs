/*
 * A stomp target reports whether it can be stomped now and takes local or global stomps.
 */
namespace balmy
{
    public interface IStompable
    {
        bool IsCurrentlyStompable();
        void StompLocal(int _attackerId, int _teamId);
        void StompGlobal(int _attackerId, int _teamId);
        BoltEntity GetEntity();
    }
}
