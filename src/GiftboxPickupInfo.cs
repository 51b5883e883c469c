/*
 * Two strings about a giftbox pickup: a type name and a skin name.
 */
namespace balmy
{
    public class GiftboxPickupInfo
    {
        public string typeName;
        public string skinName;
    }
}
