/*
 * Times each round and runs the end-of-time block wipe. TimerRoutine counts the elapsed time and,
 * when a time limit is set, counts timeLeft down in the networked state. The server or single
 * player sends the event that starts the wipe once 30 seconds remain, and timelimitOver is set at
 * zero. TimelimitRoutine wipes the block grid one row at a time, and each row that had a block
 * triggers a delayed camera shake and sound. Round end and Decommission stop the coroutines and
 * reset their flags.
 */
using System.Collections;
using UnityEngine;

// View is handled in this script using the event calls
namespace balmy
{
    public class GameManagerTimer : Bolt.EntityEventListener<IGameManagerState>
    {
        [System.NonSerialized] public static GameManagerTimer instance;
        /// <summary>
        /// Seconds since TimerRoutine last started. Reset at each start, and passed by scoring to
        /// the stats tracker.
        /// </summary>
        [System.NonSerialized] public static float timer;
        /// <summary>
        /// True once timeLeft reaches zero; CalculateScore skips scoring while it is set.
        /// </summary>
        [System.NonSerialized] public static bool timelimitOver = false;

        private Coroutine timerRoutine;
        bool isInTimerRoutine;
        /// <summary>
        /// Seconds between wiping one row and the next.
        /// </summary>
        private const float timelimitBlockDestructionDelay = 0.377f;
        /// <summary>
        /// Becomes true after the last row is wiped and stays true until round end or Decommission,
        /// so the 30-second check cannot start the wipe again.
        /// </summary>
        private bool blocksDestroyed = false;
        private Coroutine timelimitRoutine;
        bool isInTimelimitRoutine;
        private Coroutine timelimitViewRoutine;
        bool isInTimelimitViewRoutine;
        CamShakeData TimelimitcamShakeData = new CamShakeData() {strength = 0.1f, decreaseFactor = 0.0f, points = 3, duration = 0.15f};

        private void Awake()
        {
            instance = this;
            EventsAwake();
        }

        private void OnDestroy()
        {
            EventsOnDestroy();
        }

        private void OnRoundEnd()
        {
            TimelimitOnRoundEnd();
        }

        public void Decommission()
        {
            TimerDecommission();
            TimelimitDecommission();
        }

        private void EventsAwake()
        {
            EventManager.RoundEndEvent += OnRoundEnd;
            EventManager.TimelimitStartedEvent += OnTimelimitStart;
        }

        private void EventsOnDestroy()
        {
            EventManager.RoundEndEvent -= OnRoundEnd;
            EventManager.TimelimitStartedEvent -= OnTimelimitStart;
        }

        private void OnTimelimitStart()
        {
            StartTimelimit(true);
        }

        /// <summary>
        /// Stops a running timer coroutine before starting another, so at most one runs at a time;
        /// passing false only stops it.
        /// </summary>
        public void StartTimer(bool _start)
        {
            if(isInTimerRoutine)
            {
                StopCoroutine(timerRoutine);
                isInTimerRoutine = false;
            }

            if(_start)
            {
                timerRoutine = StartCoroutine(TimerRoutine());
            }
        }

        IEnumerator TimerRoutine()
        {
            isInTimerRoutine = true;

            timer = 0.0f;
            timelimitOver = false;

            // A timeLimitSetting of 0 means no countdown: timeLeft is fixed at 60 and never
            // decremented, because the loop only counts down when the setting is non-zero.
            if(GameManager.instance.state.timeLimitSetting == 0)
            {
                GameManager.instance.state.timeLeft = 60;
            }
            else
            {
                GameManager.instance.state.timeLeft = GameManager.instance.state.timeLimit;
            }

            while (GameManager.roundActive)
            {
                if (GameManager.instance.state.timeLimitSetting != 0)
                {
                    GameManager.instance.state.timeLeft -= Time.deltaTime;

                    // Only single-player or server sends the start event. The checks keep it from
                    // being sent again once the wipe is running or has finished.
                    if (NetworkManager.NetworkState == NetworkState.SinglePlayer || NetworkManager.NetworkState == NetworkState.Server)
                    {
                        if (GameManager.instance.state.timeLeft <= 30.0f && !isInTimelimitRoutine && !blocksDestroyed)
                        {
                            GameManagerStartTimeLimitEvent timelimitStartEvent = GameManagerStartTimeLimitEvent.Create();
                            timelimitStartEvent.Send();
                        }
                    }

                    // On every frame in which timeLeft is at or below zero, this sets the flag and
                    // sends the SFX entity event.
                    if (GameManager.instance.state.timeLeft <= 0.0f)
                    {
                        timelimitOver = true;

                        //temp audio
                        PlaySFXEntityEvent gameEvent = PlaySFXEntityEvent.Create(entity);

                        gameEvent.sfxId = "sfx/UI_30SecondsLeft";
                        gameEvent.Send();
                    }
                }

                

                // Counts up whether or not a time limit is set.
                timer += Time.deltaTime;

                yield return null;
            }

            isInTimerRoutine = false;
        }

        private void TimerDecommission()
        {
            StartTimer(false);
            timelimitOver = false;
        }

        private void TimelimitOnRoundEnd()
        {
            StartTimelimit(false);
            // Clearing blocksDestroyed lets the next round's countdown start the wipe again.
            blocksDestroyed = false;
        }

        /// <summary>
        /// Same stop-then-maybe-start pattern as StartTimer, used by round end, Decommission and
        /// the start event.
        /// </summary>
        public void StartTimelimit(bool _start)
        {
            if(isInTimelimitRoutine)
            {
                StopCoroutine(timelimitRoutine);
                isInTimelimitRoutine = false;
            }

            if(_start)
            {
                timelimitRoutine = StartCoroutine(TimelimitRoutine());
            }
        }

        IEnumerator TimelimitRoutine()
        {
            isInTimelimitRoutine = true;

            // The column loop runs i from 0 to 50, so 51 cells per row. r stops after rows 0 to
            // 52, which is 53 rows, taking about 53 × 0.377 ≈ 20 seconds.
            int _columns = 50;
            int _rows = 50;

            int r = 0;                      //row starts at beginning

            while (!blocksDestroyed)
            {
                bool _wasBlockDestroyed = false;

                for (int i = 0; i < _columns + 1; i++)
                {
                    //Wipe every block of the current row
                    if (GameManagerGrid.instance.InstantiatedGrid[r][i] != null)
                    {
                        IBlock _iblock = GameManagerGrid.instance.InstantiatedGrid[r][i].GetComponent<IBlock>();

                        if(_iblock != null)
                        {
                            _iblock.StartWipe();
                            _wasBlockDestroyed = true;
                        }
                    }
                }

                r++;

                if (r == _rows + 3)
                {
                    blocksDestroyed = true;
                }
                
                if(_wasBlockDestroyed)
                {
                    // Only rows that had a block trigger the effects. Each call starts a separate
                    // coroutine, so effects from successive rows overlap.
                    StartTimelimitViewRoutine();
                }

                // Delay in between which is relative to vertical movement down/up
                yield return new WaitForSeconds(timelimitBlockDestructionDelay);
            }

            isInTimelimitRoutine = false;
        }

        private void StartTimelimitViewRoutine()
        {
            timelimitViewRoutine = StartCoroutine(TimelimitViewRoutine());
        }

        IEnumerator TimelimitViewRoutine()
        {
            isInTimelimitViewRoutine = true;

            // The shake and sound come one second after the row's wipe starts.
            yield return new WaitForSeconds(1.0f);

            EventManager.ExplosionEvent(TimelimitcamShakeData);
            AudioManager.instance.PlaySFX("sfx/Sandworm_Blockbreak", gameObject);

            isInTimelimitViewRoutine = false;
        }

        private void TimelimitDecommission()
        {
            StartTimelimit(false);
            blocksDestroyed = false;
        }

        /// <summary>
        /// Plays the sound locally when a peer receives the event.
        /// </summary>
        public override void OnEvent(PlaySFXEntityEvent evnt)
        {
            AudioManager.instance.PlaySFX(evnt.sfxId, gameObject);
        }
    }
}
