/*
 * A single callback, raised on an item when it is picked up.
 */
namespace balmy
{
    public interface IItem
    {
        void ItemPickedUp();
    }
}
