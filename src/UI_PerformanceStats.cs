/*
 * Drives a performance overlay with three labels: a smoothed frame rate, the local ping to the
 * lobby connection, and the highest ping among lobby players. Awake stores the component in the
 * static instance field, then finds the container and each label by fixed child paths, so those
 * paths must exist under this object. Frame timing is measured every rendered frame in Update but
 * written to the label on the fixed step. The highest-ping label runs on its own five-second
 * coroutine.
 */
using System.Collections; 
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_PerformanceStats : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake, so if more than one overlay exists, the last one to wake is the one stored
        /// here.
        /// </summary>
        [System.NonSerialized] public static UI_PerformanceStats instance;

        /// <summary>
        /// Parent of all three labels. SetEnabled shows or hides it, while this component keeps
        /// updating the labels either way.
        /// </summary>
        private GameObject container;

        #region FPS
        private Text tFPS;
        /// <summary>
        /// Exponentially smoothed seconds per frame. It starts at zero and carries over between
        /// frames.
        /// </summary>
        private float deltaTime = 0f;
        private int fps = 0;
        #endregion

        #region PNG
        private Text tPNG;
        #endregion

        #region HSTPNG
        private Text tHSTPNG;
        /// <summary>
        /// Seconds between refreshes of the highest-ping label.
        /// </summary>
        const float hstpngRefreshRate = 5f;
        const string hstpngStringFormat = "HST PNG: {0}";
        #endregion

        private void Awake()
        {
            UI_PerformanceStats.instance = this;

            this.PerformanceStatsAwake();

            this.FPSAwake();
            this.PNGAwake();
            this.HSTPNGAwake();
        }

        private void Update()
        {
            this.FPSUpdate();
        }

        private void FixedUpdate()
        {
            this.FPSFixedUpdate();
            this.PNGFixedUpdate();
        }

        private void PerformanceStatsAwake()
        {
            this.container = this.transform.Find("Anchor_TopLeft/Container").gameObject;
        }

        public void SetEnabled( bool _enabled )
        {
            this.container.SetActive( _enabled );
        }

        private void FPSAwake()
        {
            tFPS = this.transform.Find( "Anchor_TopLeft/Container/FPS/T_FPS" ).GetComponent<Text>();
        }

        private void FPSUpdate()
        {
            // Each frame moves the average 10% of the way toward the latest frame time. Example:
            // an average of 0.020 s and a 0.030 s frame give 0.021 s, so fps becomes (int)47.6 =
            // 47, because the cast truncates.
            deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
            fps = (int) (1/deltaTime);
        }

        private void FPSFixedUpdate()
        {
            // Runs at the fixed-step rate and shows whatever fps the most recent Update computed.
            string text = "FPS: "+fps;
            tFPS.text = text;
        }

        private void PNGAwake()
        {
            tPNG = this.transform.Find( "Anchor_TopLeft/Container/PNG/T_PNG" ).GetComponent<Text>();
        }

        private void PNGFixedUpdate()
        {
            // With no lobby connection, the label keeps showing its last value.
            if (NetworkManager._connectionToLobby != null)
            {
                int hstpng = (int) (NetworkManager._connectionToLobby.PingNetwork*1000f); // convert to ms
                tPNG.text = string.Format( "PNG: {0}", hstpng );
            }
        }

        private void HSTPNGAwake()
        {
            tHSTPNG = this.transform.Find( "Anchor_TopLeft/Container/HSTPNG/T_HSTPNG" ).GetComponent<Text>();
            // Started once here. Each run of the coroutine schedules the next one.
            this.StartCoroutine( this.SetHSTPNGRoutine() );
        }

        IEnumerator SetHSTPNGRoutine() {
            // The wait comes before the first update, so the label keeps its scene text for the
            // first five seconds.
            yield return new WaitForSeconds( hstpngRefreshRate );

            if (GameManager.instance != null && GameManager.instance.entity.isAttached)
            {
                // One entry per slot. Slots that are empty or have no connection stay at 0, so
                // they never raise the maximum.
                int[] lobbyPlayerPng = new int[LobbyPlayerRegistry.instance.state.lobbyPlayers.Length];
                for (int i = 0; i < LobbyPlayerRegistry.instance.state.lobbyPlayers.Length; i++)
                {
                    if (LobbyPlayerRegistry.instance.state.lobbyPlayers[i].slotFilled && LobbyPlayerRegistry.playerConnections[i] != null)
                    {
                        lobbyPlayerPng[i] = (int) (LobbyPlayerRegistry.playerConnections[i].PingNetwork*1000f); // convert to ms
                    }
                }
                // Only the server computes the maximum and writes it into game state; other
                // network states show the value already held there. Example: pings of 0.045 s and
                // 0.120 s become 45 and 120 ms, so the result is 120.
                if (NetworkManager.NetworkState == NetworkState.Server) GameManager.instance.state.hstpng = Mathf.Max( lobbyPlayerPng );
                tHSTPNG.text = string.Format( hstpngStringFormat, GameManager.instance.state.hstpng );
            }
            else
            {
                // Shows 0 when there is no game manager or its entity is not attached.
                tHSTPNG.text = string.Format( hstpngStringFormat, 0 );
            }
        
            // Starting a fresh copy of this coroutine repeats the five-second wait-and-refresh
            // cycle with no end condition.
            this.StartCoroutine( this.SetHSTPNGRoutine() );
        }
    }
}
