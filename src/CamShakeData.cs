/*
 * Parameters of one camera shake, carried by EventManager's explosion events.
 */
namespace balmy
{
    public struct CamShakeData
    {
        public float strength;
        public float decreaseFactor;
        public int points;
        public float duration;
    }
}
