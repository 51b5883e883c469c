/*
 * Keeps the rows in step with Bolt's session list. OnEnable builds them from the current list, and
 * each SessionListUpdated callback rebuilds them from scratch. The B_Session template stays in
 * place as the source of every clone. Back is read only while no menu overlay is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UdpKit;

namespace balmy
{
    // The lobby browser of a client session: a row per session that Bolt reports (a copy of the inactive B_Session),
    // which joins it; T_NoLobbies when there is none. Back or Nav_Back shuts networking down, back to the main menu.
    public class UI_LobbyBrowser : Bolt.GlobalEventListener
    {
        private UI_Button bNavBack;
        private UI_Button bSession;
        private GameObject tNoLobbies;

        private void Awake()
        {
            bNavBack = transform.Find("Navigation/Anchor/Nav_Back").GetComponent<UI_Button>();
            bNavBack.onClick.AddListener(() => { NavBack(); });
            bSession = transform.Find("Panel_Main/Sessions/B_Session").GetComponent<UI_Button>();
            tNoLobbies = transform.Find("Panel_Main/T_NoLobbies").gameObject;
        }

        private void OnEnable()
        {
            SessionListUpdated(BoltNetwork.SessionList);
        }

        private void FixedUpdate()
        {
            if (MenuManager.overlayState == MenuOverlayState.None && ControllerManager.rewiredPlayers[0].GetButtonDown("Back"))
                NavBack();
        }

        public override void SessionListUpdated(Dictionary<Guid, UdpSession> _sessionList)
        {
            // Every child except the template is destroyed. Destroy takes effect at the end of the
            // frame, so iterating the children while destroying them does not skip any.
            foreach (Transform _row in bSession.transform.parent)
            {
                if (_row != bSession.transform)
                    Destroy(_row.gameObject);
            }
            foreach (UdpSession _session in _sessionList.Values)
            {
                UI_Button _bRow = Instantiate(bSession);
                // With worldPositionStays false, the clone keeps its local layout values under the
                // list parent.
                _bRow.transform.SetParent(bSession.transform.parent, false);
                // The clone copies the template's inactive state, so it must be switched on
                // explicitly.
                _bRow.gameObject.SetActive(true);
                _bRow.transform.Find("Text").GetComponent<Text>().text = _session.HostName;
                // In C# each foreach iteration has its own _session, so each row connects to the
                // session it was built for.
                _bRow.onClick.AddListener(() => { BoltNetwork.Connect(_session); });
            }
            // Shown only when the list is empty, as with no sessions reported.
            tNoLobbies.SetActive(_sessionList.Count == 0);
        }

        private void NavBack()
        {
            AudioManager.instance.PlaySFX("sfx/UI_Back", gameObject);
            NetworkManager.NetworkingShutdown();
        }
    }
}
