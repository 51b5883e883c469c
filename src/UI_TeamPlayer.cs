/*
 * Fills one player's card on a team results screen with a character preview, the player's tag and
 * three match stat lines. Awake looks up child UI elements by fixed hierarchy paths and loads six
 * preview render textures from Resources, so Init must run after Awake. Init then uses the
 * player's match id as an index into both those textures and the lobby player list. The stats are
 * written once in Init and are not refreshed later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_TeamPlayer : MonoBehaviour
    {
        private RawImage riPlayer;

        private Text tagPlayer;

        // Tracking stats, destructible block things, that sorta thing
        private Text tDamage;
        private Text tBlocks;
        private Text tItems;

        /// <summary>
        /// Indexed by match id, so valid ids run 0 to 5; id 2 shows the texture loaded from
        /// "textures/RT_PlayerOptionsPreview2".
        /// </summary>
        private RenderTexture[] rtAssets = new RenderTexture[6];

        private void Awake()
        {
            riPlayer = transform.Find("RawImage_Player").GetComponent<RawImage>();

            tagPlayer = transform.Find("Panel_Tag/Text").GetComponent<Text>();

            // Load the character textures
            for (int i = 0; i < rtAssets.Length; i++)
            {
                // Because of the `as` cast, a slot stays null if the asset is missing or is not a
                // RenderTexture.
                rtAssets[i] = Resources.Load("textures/RT_PlayerOptionsPreview" + i) as RenderTexture;
            }

            MatchStatsAwake();
        }

        /// <summary>
        /// Store the correct character render texture, and set the player tag text
        /// </summary>
        public void Init(int _playerMatchId)
        {
            riPlayer.texture = rtAssets[_playerMatchId];
            tagPlayer.text = LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.GetComponent<LobbyPlayer>().state.tag;

            MatchStatsInit(_playerMatchId);
        }

        // Match Stat Functions //
        private void MatchStatsAwake()
        {
            tDamage = transform.Find("Panel_Stats/T_Dmg").GetComponent<Text>();
            tBlocks = transform.Find("Panel_Stats/T_Blocks").GetComponent<Text>();
            tItems = transform.Find("Panel_Stats/T_Items").GetComponent<Text>();
        }

        private void MatchStatsInit(int _playerMatchId)
        {
            // Each line gets a fixed prefix, so a damage total of 120 reads "DMG: 120".
            tDamage.text = string.Format("DMG: {0}",LobbyPlayerRegistry.lobbyPlayers[_playerMatchId].state.matchStats.playerDamage);
            tBlocks.text = string.Format("BLOCKS: {0}", LobbyPlayerRegistry.lobbyPlayers[_playerMatchId].state.matchStats.blocksDestroyed);
            tItems.text = string.Format("ITEMS: {0}", LobbyPlayerRegistry.lobbyPlayers[_playerMatchId].state.matchStats.itemsPickedUp);
        }
    }
}
