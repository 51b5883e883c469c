// Stand-in for Unity's UnityEngine math type Random (written from the game's calls): one generator, seeded by the host.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed) { generator = new System.Random(seed); }

        // max included
        public static float Range(float min, float max) => min + (max - min) * (generator.Next(0x1000001) / (float)0x1000000);

        // max excluded; with min > max the result lies in (max, min]
        public static int Range(int min, int max)
        {
            if (min < max) return min + generator.Next(max - min);
            if (min > max) return min - generator.Next(min - max);
            return min;
        }
    }
}
