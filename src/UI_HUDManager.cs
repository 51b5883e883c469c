/*
 * Keeps one shared instance and a static array of every player's UI_HUD, filled in Awake from
 * children named HUD plus the player index (HUD0, HUD1, ...). UI_HUD reads the sprite arrays and
 * pickup curves from this instance, and per-player calls reach a HUD by its match index.
 */
using UnityEngine;

namespace balmy
{
    public class UI_HUDManager : MonoBehaviour
    {
        [System.NonSerialized]
        public static UI_HUD[] huds = new UI_HUD[GameManager.maxPlayers];
        [System.NonSerialized]
        public static UI_HUDManager instance = null;






        public Sprite[] bombIcons = new Sprite[0];
        public Sprite[] specialIcons = new Sprite[0];

        public AnimationCurve itemPickupScaleCurve;
        [Header("ItemPickup")]
        public Sprite[] itemPickupIcons = new Sprite[0];
        public AnimationCurve itemPickupAlphaCurve;
        public AnimationCurve itemPickupPositionCurve;
        /// <summary>
        /// Not serialized, so it stays at 1 second unless code changes it; UI_HUD runs the pickup
        /// curves over this span.
        /// </summary>
        [System.NonSerialized]
        public float itemPickupAnimationTime = 1f;

        public Sprite[] commotionSprites = new Sprite[0];
        





        // Awake
        //
        void Awake()
        {
            instance = this;
            HUDAwake();
        }






        /// <summary>
        /// Turn off the player HUD when a player dies.
        /// </summary>
        public void OnGamePlayerDeath(int _playerMatchId)
        {
            huds[_playerMatchId].EnableHUD(false);
        }




        /// <summary>
        /// Get a reference to each players' PlayerHUD object.
        /// </summary>
        void HUDAwake()
        {
            for (int hud = 0; hud < GameManager.maxPlayers; hud++)
            {
                huds[hud] = transform.Find("HUD" + hud).GetComponent<UI_HUD>();
            }
        }
    }
}
