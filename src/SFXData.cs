/*
 * A plain data holder whose defaults play one non-looping source at full volume and normal pitch;
 * each volume lerp, pitch lerp and random pitch stays off until its enabled flag is set.
 */
namespace balmy
{
    // Playback settings of one SFX id (read by AudioManager.PlaySFX)
    public class SFXData
    {
        public int sourcesMax = 1;
        public bool looping = false;

        public float volumeStart = 1.0f;
        public float volumeEnd = 1.0f;
        public float volumeLerpTime = 0.0f;
        public bool volumeLerpEnabled = false;

        public float pitchStart = 1.0f;
        public float pitchEnd = 1.0f;
        public float pitchLerpTime = 0.0f;
        public bool pitchLerpEnabled = false;

        public bool pitchRndEnabled = false;
        public float pitchRndMin = 1.0f;
        public float pitchRndMax = 1.0f;
    }
}
