/*
 * A rendered player model: Init places it at a PlayerPreviewPosition for one match id, and the
 * Update calls change its team color and its body, headgear and cannon skins by name.
 */
using UnityEngine;

namespace balmy
{
    public interface IPlayerPreview
    {
        void Init(PlayerPreviewPosition _renderPosition, int _playerMatchId, bool _canRotate, string _animTrigger);
        void UpdateTeamColor(Color _color);
        void UpdateSkinBody(string _body);
        void UpdateSkinHeadgear(string _headgear);
        void UpdateSkinCannon(bool _enabled, string _cannon);
    }
}
