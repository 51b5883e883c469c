/*
 * Spawns and respawns the swamp level's fly enemies and poison plants on the owning peer, driven
 * by round events. At round start, one fly goes on each object tagged FlyMarker and, outside game
 * mode 3, four plants go on shuffled grid cells. Each FlyDestroyed or PoisonPlantDestroyed call
 * adds to a queue, and a looping coroutine per kind spends at most one entry every five seconds on
 * a replacement. Round end stops the fly loop, the time limit stops plant spawning, and cleanup
 * deactivates tracked flies and empties both queues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy
{
    public class Swamp_Manager : Bolt.EntityEventListener<ISwamp_ManagerState>
    {
        /// <summary>
        /// Set in Awake; flies and plants report through this reference, so the most recently
        /// awakened manager receives the calls.
        /// </summary>
        [System.NonSerialized]
        public static Swamp_Manager instance;

        private const float flySpawnDelay = 5f;

        /// <summary>
        /// Collected at round start and reused by the spawner loop for random respawn positions.
        /// </summary>
        private GameObject[] flyMarkers;
        private List<GameObject> flies = new List<GameObject>();
        private int flySpawnQueue = 0;
        private Coroutine flySpawnerRoutine;
        private bool isInFlySpawnerRoutine = false;

        /// <summary>
        /// Plants placed at round start, and the number of grid cells above a candidate that must
        /// hold non-zero values.
        /// </summary>
        private const int poisonPlantsStart = 4;
        private const int poisonPlantRequiredVacancy = 3;
        private const float poisonPlantSpawnDelay = 5f;

        private int poisonPlantSpawnQueue = 0;
        private Coroutine poisonPlantSpawnerRoutine;
        private bool isInPoisonPlantSpawnerRoutine = false;
        private List<Vector3> poisonPlantPossibleSpawnPoints = new List<Vector3>();

        private void Awake()
        {
            instance = this;
        }

        public override void Attached()
        {
            EventsAttached();
        }

        public override void Detached()
        {
            EventsDetached();
        }

        /// <summary>
        /// Only the owner listens to round events, so only that peer spawns networked objects;
        /// EventsDetached removes the same handlers under the same condition.
        /// </summary>
        private void EventsAttached()
        {
            if (entity.isOwner)
            {
                EventManager.RoundStartEvent += new EventManager.RoundStateDelegate(OnRoundStart);
                EventManager.RoundEndEvent += new EventManager.RoundStateDelegate(FlyOnRoundEnd);
                EventManager.RoundCleanupEvent += new EventManager.RoundCleanupDelegate(OnRoundCleanup);
                EventManager.TimelimitStartedEvent += new EventManager.TimelimitDelegate(OnTimelimitStarted);
            }
        }

        private void EventsDetached()
        {
            if (entity.isOwner)
            {
                EventManager.RoundStartEvent -= OnRoundStart;
                EventManager.RoundEndEvent -= FlyOnRoundEnd;
                EventManager.RoundCleanupEvent -= OnRoundCleanup;
                EventManager.TimelimitStartedEvent -= OnTimelimitStarted;
            }
        }

        private void OnRoundStart()
        {
            FlyOnRoundStart();
            PoisonPlantOnRoundStart();
        }
        private void OnRoundEnd()
        {
            FlyOnRoundEnd();
        }
        private void OnRoundCleanup()
        {
            FlyOnRoundCleanup();
            PoisonPlantDecommission();
        }
        private void OnTimelimitStarted()
        {
            PoisonPlantDecommission();
        }

        #region Flies.

        private void FlyOnRoundStart()
        {
            flyMarkers = GameObject.FindGameObjectsWithTag("FlyMarker");

			AudioManager.instance.PlaySFX("sfx/Enemy_Spawn", gameObject);

			// One fly per marker; the list lets cleanup deactivate them later.
			for (int i = 0; i < flyMarkers.Length; i++)
            {
                GameObject _fly = BoltNetwork.Instantiate(BoltPrefabs.Swamp_Fly, flyMarkers[i].transform.position, Quaternion.identity);
                flies.Add(_fly);
            }
            StartFlySpawnerRoutine(true);
        }

        private void FlyOnRoundEnd()
        {
            StartFlySpawnerRoutine(false);
        }

        private void FlyOnRoundCleanup()
        {
            for (int i = 0; i < flies.Count; i++)
            {
                if (flies[i] != null)
                    flies[i].SetActive(false);
            }
            // Queued respawns are dropped together with the list.
            flies = new List<GameObject>();
            flySpawnQueue = 0;
        }

        /// <summary>
        /// Any running loop is stopped first, so at most one runs; passing false only stops it.
        /// </summary>
        private void StartFlySpawnerRoutine(bool _start)
        {
            if (isInFlySpawnerRoutine)
            {
                StopCoroutine(flySpawnerRoutine);
                isInFlySpawnerRoutine = false;
            }

            if (_start)
                flySpawnerRoutine = StartCoroutine(FlySpawnerRoutine());
        }

        /// <summary>
        /// Waits, spawns one fly at a random marker if any are queued, then starts a fresh copy of
        /// itself and stores its handle, so StartFlySpawnerRoutine stops the current cycle. With
        /// three kills queued, replacements appear over the next three 5 s ticks.
        /// </summary>
        IEnumerator FlySpawnerRoutine()
        {
            isInFlySpawnerRoutine = true;

            yield return new WaitForSeconds(flySpawnDelay);
            
            if (flySpawnQueue > 0)
            {
                flySpawnQueue--;
                int _spawnFlyIndex = Random.Range(0, flyMarkers.Length);
                GameObject _fly = BoltNetwork.Instantiate(BoltPrefabs.Swamp_Fly, flyMarkers[_spawnFlyIndex].transform.position, Quaternion.identity);
                flies.Add(_fly);
            }
            
            flySpawnerRoutine = StartCoroutine(FlySpawnerRoutine());
        }

        public void FlyDestroyed()
        {
            flySpawnQueue++;
        }
        #endregion

        #region Poison plants.

        private void PoisonPlantOnRoundStart()
        {
            // Plants spawn in any game mode other than 3.
            if (GameManager.instance.state.gameMode != 3)
            {
                PoisonPlantSpawnInitial();
                StartPoisonPlantSpawnerRoutine(true);
            }
        }

        private void StartPoisonPlantSpawnerRoutine(bool _start)
        {
            if (isInPoisonPlantSpawnerRoutine)
            {
                StopCoroutine(poisonPlantSpawnerRoutine);
                isInPoisonPlantSpawnerRoutine = false;
            }

            if (_start)
                poisonPlantSpawnerRoutine = StartCoroutine(PoisonPlantSpawnerRoutine());
        }

        private void PoisonPlantSpawnInitial()
        {
            PoisonPlantGetPossibleSpawnPoints();
            // Plants spawn only when more than 10 candidate cells exist; the initial four take the
            // first four entries of the shuffled list.
            if (poisonPlantPossibleSpawnPoints.Count > 10)
            {
                for (int i = 0; i < poisonPlantsStart; i++)
                {
					AudioManager.instance.PlaySFX("sfx/PoisonPlant_Grow", gameObject);
					BoltNetwork.Instantiate(BoltPrefabs.Swamp_PoisonPlant, poisonPlantPossibleSpawnPoints[i], Quaternion.identity);
                }
            }
        }

        IEnumerator PoisonPlantSpawnerRoutine()
        {
            isInPoisonPlantSpawnerRoutine = true;

            yield return new WaitForSeconds(poisonPlantSpawnDelay);

            if (poisonPlantSpawnQueue > 0)
            {
                PoisonPlantGetPossibleSpawnPoints();
                // The grid is rescanned on each tick, and the queue entry is spent only when more
                // than 10 candidates exist; otherwise it waits for a later tick. The plant goes on
                // the first shuffled cell.
                if (poisonPlantPossibleSpawnPoints.Count > 10)
                {
                    poisonPlantSpawnQueue--;
					AudioManager.instance.PlaySFX("sfx/PoisonPlant_Grow", gameObject);
					BoltNetwork.Instantiate(BoltPrefabs.Swamp_PoisonPlant, poisonPlantPossibleSpawnPoints[0], Quaternion.identity);
                }
            }

            poisonPlantSpawnerRoutine = StartCoroutine(PoisonPlantSpawnerRoutine());
        }

        /// <summary>
        /// Rebuilds the candidate list from the pathfinding grid. A cell (i, j), with i from 1 to
        /// 49 and j from 0 to 51, qualifies when it holds 0 and each of the cells at j+1 to j+3 is
        /// non-zero; a 0 at j = 5 needs non-zero values at j = 6, 7 and 8. Qualifying cells are
        /// converted to world positions and shuffled.
        /// </summary>
        private void PoisonPlantGetPossibleSpawnPoints()
        {
            poisonPlantPossibleSpawnPoints = new List<Vector3>();

            int _height = 52;
            int _width = 50;
            for (int i = 1; i < _width; i++)
            {
                for (int j = 0; j < _height; j++)
                {
                    if (GameManagerGrid.instance.m_pathfindingMap.mGrid[i, j] == 0)
                    {
                        int _vacancy = 0;
                        for (int k = 1; k <= poisonPlantRequiredVacancy; k++)
                        {
                            if (GameManagerGrid.instance.m_pathfindingMap.mGrid[i, j + k] != 0)
                                _vacancy++;
                        }
                        if (_vacancy == poisonPlantRequiredVacancy)
                            poisonPlantPossibleSpawnPoints.Add(GameManagerGrid.instance.m_pathfindingMap.GetMapTilePosition(new Vector2i(i, j)));
                    }
                }
            }
            poisonPlantPossibleSpawnPoints.Shuffle(new System.Random());
        }

        public void PoisonPlantDestroyed()
        {
            poisonPlantSpawnQueue++;
        }

        /// <summary>
        /// Stops the plant loop and drops queued respawns; plants already placed handle the same
        /// events themselves.
        /// </summary>
        private void PoisonPlantDecommission()
        {
            StartPoisonPlantSpawnerRoutine(false);
            poisonPlantSpawnQueue = 0;
        }
        #endregion
    }
}
