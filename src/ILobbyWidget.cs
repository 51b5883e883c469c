/*
 * A lobby slot widget is bound to a LobbyPlayer, set up by its ids, shows a preview and can be
 * selected.
 */
namespace balmy
{
    public interface ILobbyWidget
    {
        void SetLobbyPlayer(LobbyPlayer _lobbyPlayer);
        void SetupWidget(int _playerLocalId, int _playerMatchId);
        void SetupPlayerPreview(int _playerMatchId);
        void SelectWidget(bool _select);
    }
}
