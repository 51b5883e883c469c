/*
 * Shows one lobby slot as a player tag with a kick icon, and turns a click into a confirmation
 * prompt that kicks that player. Init must run first, because it finds the label and icon and
 * wires the click listener. SetEnabled then fills or clears the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace balmy
{
    public class UI_PlayerListing : MonoBehaviour
    {

        private Text tTag;

        private Image imageKick;

        private UI_Button bKick;

        private bool slotFilled;

        /// <summary>
        /// -1 marks an empty slot. Only SetEnabled(true) sets it to a real id.
        /// </summary>
        private int playerMatchId = -1;

        public void Init()
        {
            tTag = transform.Find( "T_Tag" ).GetComponent<Text>();
            imageKick = transform.Find( "Image_Kick" ).GetComponent<Image>();

            bKick = GetComponent<UI_Button>();
            bKick.onClick.AddListener( () => { BKickHandler( bKick ); } );
        }

        public void SetEnabled( bool _enabled, int _playerMatchId, string _playerTag )
        {
            if (_enabled)
            {
                slotFilled = true;

                playerMatchId = _playerMatchId;

                tTag.text = _playerTag;

                imageKick.enabled = true;
            }
            else
            {
                slotFilled = false;

                playerMatchId = -1;

                tTag.text = string.Empty;

                imageKick.enabled = false;
            }
        }

        private void BKickHandler( Button target )
        {
            // A click on an empty slot does nothing, so the -1 id is never used as an index.
            if (slotFilled)
            {
                string promptString = string.Format("ARE YOU SURE YOU WANT TO KICK {0}?", LobbyPlayerRegistry.lobbyPlayers[playerMatchId].state.tag);
                UI_Modal.QueuePrompt( "KICK PLAYER", promptString, true, "CANCEL", null, true, "KICK", ModalPromptKickCallback );
            }
        }

        private void ModalPromptKickCallback()
        {
            // Reads playerMatchId at the moment KICK is confirmed, not when the prompt was queued.
            LobbyPlayerRegistry.KickLobbyPlayer( playerMatchId );
        }
    }
}
