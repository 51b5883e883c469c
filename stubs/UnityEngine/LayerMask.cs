// Stand-in for Unity's UnityEngine math type LayerMask (written from the game's calls); the host fills the layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Unlike Unity, there are no built-in layers such as Default.
        /// </summary>
        public static string[] names = new string[32];

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < names.Length; i++) if (names[i] == layerName) return i;
            return -1;
        }
    }
}
