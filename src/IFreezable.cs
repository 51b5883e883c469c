/*
 * An object that can be frozen is reached through its Bolt entity.
 */
namespace balmy
{
    public interface IFreezable
    {
        BoltEntity GetEntity();
    }
}
