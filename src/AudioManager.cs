/*
 * Manages the game's sound: pooled sound effects keyed by id, one music channel, and volume
 * settings pushed to audio mixers. Init creates the looping music source and Start builds one
 * fixed-size slot array per SFX id from BomsyData, so both must run before sounds are played.
 * PlaySFX fills a slot with a new AudioSource component and may start volume, pitch and auto-free
 * coroutines that watch that source. FreeChannel destroys the source and empties the slot;
 * StopSFX, StopAllSFX and the auto-free routine all go through it. Music calls share musicCurrent
 * and one play-then-loop coroutine, and any new PlayMusic cancels that coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace balmy
{
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// One playback slot of an SFX id. channelFilled marks the slot as in use, and
        /// callingObject lets StopSFX stop only the sounds a given object started.
        /// </summary>
        struct ActiveSFX
        {
            public bool channelFilled;
            public AudioSource audioSource;
            public GameObject callingObject;
        }

        /// <summary>
        /// Assigned in Init; other classes play sounds through AudioManager.instance.
        /// </summary>
        [NonSerialized] public static AudioManager instance;
        [SerializeField] AudioMixerGroup mixerGroupMaster;
        [SerializeField] AudioMixerGroup mixerGroupSFXMaster;
        [SerializeField] AudioMixerGroup mixerGroupMusic;

        AudioSource musicAudioSource;
        string musicCurrent;

        /// <summary>
        /// Keyed by SFX id. Each array is sized to that id's sourcesMax, which caps how many copies
        /// of one sound can play at once; an id missing from BomsyData.sfxKeys makes the lookups
        /// below throw KeyNotFoundException.
        /// </summary>
        Dictionary<string, ActiveSFX[]> activeSFX = new Dictionary<string, ActiveSFX[]>();

        Coroutine playThenLoopRoutine;
        /// <summary>
        /// Tracks whether playThenLoopRoutine is still running, so StartPlayThenLoopRoutine only
        /// stops a live coroutine.
        /// </summary>
        bool isInPlayThenLoopRoutine;

        private void Awake()
        {
            EventsAwake();
        }

        /// <summary>
        /// Music calls use musicAudioSource, which is created here, so Init has to run before any
        /// of them.
        /// </summary>
        public void Init()
        {
            if (instance == null)
            {
                instance = this;

            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }

            //Music
            musicAudioSource = gameObject.AddComponent<AudioSource>();
            musicAudioSource.loop = true;
            musicAudioSource.outputAudioMixerGroup = mixerGroupMusic;
            // A spatialBlend of 0 makes the source fully 2D, so music plays at the same level
            // wherever the listener is.
            musicAudioSource.spatialBlend = 0.0f;
        }

        /// <summary>
        /// Fills activeSFX with one empty slot array per known SFX id; PlaySFX and StopSFX index
        /// into these arrays.
        /// </summary>
        void Start()
        {
            // Initialize the SFX dictionary
            for (int i = 0; i < BomsyData.sfxKeys.Count; i++)
            {
                var _id = BomsyData.sfxKeys[i];
                int _sourcesMax = BomsyData.sfxData[_id].sourcesMax;
                activeSFX.Add(BomsyData.sfxKeys[i], new ActiveSFX[_sourcesMax]);
            }
        }

        private void EventsAwake()
        {
            EventManager.RoundCleanupEvent += OnRoundCleanup;
            EventManager.BoltShutdownDoneEvent += OnBoltShutdownDone;
        }

        private void OnRoundCleanup()
        {
            StopAllSFX();
        }

        private void OnBoltShutdownDone()
        {
            StopAllSFX();
        }

        public void VolumeSettingsChanged()
        {
            // Each setting is remapped from the 0 to 1 range onto -80 to 0 and written by name to
            // an exposed mixer parameter. The three names must match parameters exposed on the
            // mixers.
            float _volumeMasterMixerScale = SettingsManager.volumeMaster.Remap(0.0f, 1.0f, -80, 0.0f);
            float _volumeSFXGroupMixerScale = SettingsManager.volumeSFX.Remap(0.0f, 1.0f, -80, 0.0f);
            float _volumeMusictGroupMixerScale = SettingsManager.volumeMusic.Remap(0.0f, 1.0f, -80, 0.0f);

            mixerGroupMaster.audioMixer.SetFloat("MasterVolume", _volumeMasterMixerScale);
            mixerGroupSFXMaster.audioMixer.SetFloat("SFXVolume", _volumeSFXGroupMixerScale);
            mixerGroupMusic.audioMixer.SetFloat("MusicVolume", _volumeMusictGroupMixerScale);
        }

        // -- SFX -- //
        public void PlaySFX(string _sfxId, GameObject _callingObject)
        {
            SFXData _data = BomsyData.sfxData[_sfxId];

            bool _foundFreeChannel = false;
            int _freeChannel = 0;

            // find a free channel
            for (int i = 0; i < activeSFX[_sfxId].Length; i++)
            {
                if (activeSFX[_sfxId][i].channelFilled == false)
                {
                    _foundFreeChannel = true;
                    _freeChannel = i;
                    break;
                }
            }

            // No AudioSource free? Free Channel at index 0 (active time wise, oldest)
            if (!_foundFreeChannel)
            {
                // When every slot is filled, slot 0 is released and reused, because _freeChannel
                // is still 0. For example, with sourcesMax 3 and all three playing, slot 0's
                // source is destroyed and the new sound takes its place.
                FreeChannel(_sfxId, 0);
            }

            // Initialize channel
            activeSFX[_sfxId][_freeChannel].channelFilled = true;
            // Every play adds a new AudioSource component to this GameObject; FreeChannel destroys
            // it, so each component lasts for one sound only.
            activeSFX[_sfxId][_freeChannel].audioSource = gameObject.AddComponent<AudioSource>();
            activeSFX[_sfxId][_freeChannel].callingObject = _callingObject;
            // The SFX id is also used as the Resources path of the clip.
            activeSFX[_sfxId][_freeChannel].audioSource.clip = Resources.Load(_sfxId) as AudioClip;
            activeSFX[_sfxId][_freeChannel].audioSource.loop = _data.looping;
            activeSFX[_sfxId][_freeChannel].audioSource.volume = _data.volumeStart;
            activeSFX[_sfxId][_freeChannel].audioSource.outputAudioMixerGroup = mixerGroupSFXMaster;
            activeSFX[_sfxId][_freeChannel].audioSource.spatialBlend = 0.0f;

            // Play
            activeSFX[_sfxId][_freeChannel].audioSource.Play();

            // Volume lerp
            if (_data.volumeLerpEnabled)
            {
                // The coroutine keeps a reference to this AudioSource, not to the slot, and stops
                // once that source has been destroyed.
                StartCoroutine(VolumeLerpRoutine(activeSFX[_sfxId][_freeChannel].audioSource,
                    _data.volumeStart, _data.volumeEnd, _data.volumeLerpTime));
            }

            // Pitch lerp
            if (_data.pitchLerpEnabled)
            {
                StartCoroutine(PitchLerpRoutine(activeSFX[_sfxId][_freeChannel].audioSource,
                    _data.pitchStart, _data.pitchEnd, _data.pitchLerpTime));
            }

            // StartCoroutine has already run PitchLerpRoutine's first step, so this value replaces
            // that step's pitch. If the pitch lerp is enabled, it writes the pitch again from the
            // next frame on.
            if (_data.pitchRndEnabled)
            {
                activeSFX[_sfxId][_freeChannel].audioSource.pitch = UnityEngine.Random.Range(_data.pitchRndMin, _data.pitchRndMax);
            }
            else
            {
                activeSFX[_sfxId][_freeChannel].audioSource.pitch = _data.pitchStart;
            }

            // Auto free if not looping
            if (!_data.looping)
            {
                // Only non-looping sounds are freed automatically, after the clip's length in
                // seconds. Looping sounds stay until StopSFX, StopAllSFX or slot-0 reuse frees
                // them.
                StartCoroutine(AutoFreeChannelRoutine(_sfxId, _freeChannel,
                    activeSFX[_sfxId][_freeChannel].audioSource.clip.length));
            }
        }

        /// <summary>
        /// Frees every filled slot of this id that the given object started, so one object can stop
        /// its own copies without cutting off other objects' copies.
        /// </summary>
        public void StopSFX(string _sfxId, GameObject _callingObject)
        {
            for (int i = 0; i < activeSFX[_sfxId].Length; i++)
            {
                if (activeSFX[_sfxId][i].channelFilled == true &&
                    activeSFX[_sfxId][i].callingObject == _callingObject)
                {
                    FreeChannel(_sfxId, i);
                }
            }
        }

        /// <summary>
        /// Called on round cleanup and on Bolt shutdown to release every playing sound of every id.
        /// </summary>
        public void StopAllSFX()
        {
            for (int i = 0; i < activeSFX.Count; i++)
            {
                string _key = activeSFX.ElementAt(i).Key;

                for (int j = 0; j < activeSFX[_key].Length; j++)
                {
                    if (activeSFX[_key][j].channelFilled == true)
                    {
                        FreeChannel(_key, j);
                    }
                }
            }
        }

        IEnumerator VolumeLerpRoutine(AudioSource _audioSource, float _volumeStart, float _volumeEnd, float _volumeLerpTime)
        {
            float _time = 0.0f;
            float _timeNormalized = 0.0f;

            // Volume is interpolated by elapsed time. For example, with volumeLerpTime 2 the
            // volume is halfway between start and end after 1 second. A lerp time of zero or less
            // skips the loop.
            while (_time < _volumeLerpTime)
            {
                //Audio source might be destroyed if SFX was repooled
                if (_audioSource == null)
                {
                    break;
                }

                _timeNormalized = _time / _volumeLerpTime;
                _audioSource.volume = Mathf.Lerp(_volumeStart, _volumeEnd, _timeNormalized);
                _time += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact end value, because the last frame of the loop stops short of
            // normalized time 1.
            if (_audioSource != null)
            {
                _audioSource.volume = _volumeEnd;
            }
        }

        IEnumerator PitchLerpRoutine(AudioSource _audioSource, float _pitchStart, float _pitchEnd, float _pitchLerpTime)
        {
            float _time = 0.0f;
            float _timeNormalized = 0.0f;

            while (_time < _pitchLerpTime)
            {
                //Audio source might be destroyed if SFX was repooled
                if (_audioSource == null)
                {
                    break;
                }

                _timeNormalized = _time / _pitchLerpTime;
                _audioSource.pitch = Mathf.Lerp(_pitchStart, _pitchEnd, _timeNormalized);
                _time += Time.deltaTime;
                yield return null;
            }

            if (_audioSource != null)
            {
                _audioSource.pitch = _pitchEnd;
            }
        }

        private IEnumerator AutoFreeChannelRoutine(string _sfxId, int _channel, float _delay)
        {
            // The source is captured before waiting. If the slot has since been freed and refilled
            // by another play, the stored source no longer matches and the newer sound is left
            // alone.
            AudioSource _audioSource = activeSFX[_sfxId][_channel].audioSource;
            yield return new WaitForSeconds(_delay);
            if (activeSFX[_sfxId][_channel].audioSource == _audioSource)
                FreeChannel(_sfxId, _channel);
        }

        private void FreeChannel(string _sfxId, int _channel)
        {
            activeSFX[_sfxId][_channel].channelFilled = false;
            // Only the AudioSource component is destroyed; the manager's GameObject stays.
            Destroy(activeSFX[_sfxId][_channel].audioSource);
            activeSFX[_sfxId][_channel].callingObject = null;
        }

        // -- MUSIC -- //
        public void PlayMusic(string _song, bool _fadeOutPreviousSong)
        {
            // Stop any chained/loop music
            StartPlayThenLoopRoutine(false, string.Empty, 0.0f, string.Empty);

            // The play-then-loop chain has already been cancelled by this point, even when the
            // early return keeps the current song playing.
            if (musicCurrent == _song && musicAudioSource.isPlaying)
            {
                return;
            }

            if (_fadeOutPreviousSong)
            {
                // Fades the current song out first, then starts the new one.
                StartCoroutine(TransitionToNewSongRoutine(_song));
            }
            else
            {
                PlayMusicAudioSource(_song);
            }
        }

        IEnumerator TransitionToNewSongRoutine(string _song)
        {
            yield return StartCoroutine(MusicFadeOutRoutine());
            PlayMusicAudioSource(_song);
        }

        private void PlayMusicAudioSource(string _song)
        {
            musicAudioSource.clip = Resources.Load(_song) as AudioClip;
            musicCurrent = _song;
            // Volume and pitch are reset because an earlier fade leaves the volume at 0.
            musicAudioSource.volume = 1.0f;
            musicAudioSource.pitch = 1.0f;
            musicAudioSource.Play();
        }

        public void StopMusic(bool _fadeOut)
        {
            if (_fadeOut)
            {
                StartCoroutine(MusicFadeOutRoutine());
            }
            else
            {
                // Without a fade the song is paused, not stopped, and musicCurrent is kept, so
                // PlayMusic with the same song and a false fade flag restarts it from the start.
                musicAudioSource.Pause();
            }
        }

        IEnumerator MusicFadeOutRoutine()
        {
            float _fadeTime = 0.5f;
            // The fade starts from the current volume and reaches 0 over 0.5 seconds; starting at
            // 1.0, the volume is 0.5 after 0.25 seconds.
            float _volumeStart = musicAudioSource.volume;
            float _time = 0.0f;
            float _timeNormalized = 0.0f;
            string _song = musicCurrent;

            // The fade is abandoned once musicCurrent changes, so a fade that is still running
            // cannot lower or pause a song started after it.
            while (_time < _fadeTime && musicCurrent == _song)
            {
                _timeNormalized = _time / _fadeTime;
                musicAudioSource.volume = Mathf.Lerp(_volumeStart, 0.0f, _timeNormalized);
                _time += Time.deltaTime;
                yield return null;
            }

            if (musicCurrent == _song)
                musicAudioSource.Pause();
        }

        // -- Looping -- //
        public void PlayThenLoop(string _song1, float _song1Length, string _song2)
        {
            StartPlayThenLoopRoutine(true, _song1, _song1Length, _song2);
        }

        /// <summary>
        /// Always stops a running chain first. It then starts a new chain only when _start is true,
        /// so passing false just cancels.
        /// </summary>
        void StartPlayThenLoopRoutine(bool _start, string _song1, float _song1Length, string _song2)
        {
            if (isInPlayThenLoopRoutine)
            {
                StopCoroutine(playThenLoopRoutine);
                isInPlayThenLoopRoutine = false;
            }

            if (_start)
            {
                playThenLoopRoutine = StartCoroutine(PlayThenLoopRoutine(_song1, _song1Length, _song2));
            }
        }

        IEnumerator PlayThenLoopRoutine(string _song1, float _song1Length, string _song2)
        {
            isInPlayThenLoopRoutine = true;

            PlayMusicAudioSource(_song1);
            // Waits the given length in seconds, not the clip's length. musicAudioSource loops, so
            // _song1 repeats if this is longer than its clip, and _song2 loops once it starts.
            yield return new WaitForSeconds(_song1Length);
            PlayMusicAudioSource(_song2);

            isInPlayThenLoopRoutine = false;
        }
    }
}
