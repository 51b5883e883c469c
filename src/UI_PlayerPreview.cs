/*
 * Renders a posed player model into a render texture for menus and lets a controller spin it.
 * Awake caches the model parts, the camera and six per-slot render textures, and sets the preview
 * outline width. Init then picks the controlling input, the animation trigger, the target texture
 * and a world position for the chosen screen. The Update methods swap meshes and set the outline
 * colour on the second material of each part. FixedUpdate applies rotation only when Init allowed
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace balmy
{
    public class UI_PlayerPreview : MonoBehaviour, IPlayerPreview
    {

        private GameObject visual;

        private Animator anim;

        private SkinnedMeshRenderer bodyRenderer;

        private SkinnedMeshRenderer headgearRenderer;

        private SkinnedMeshRenderer cannonRenderer;

        private Camera previewCamera;

        /// <summary>
        /// Filled in Awake from RT_PlayerOptionsPreview0 to RT_PlayerOptionsPreview5. The
        /// Winnerboard and default cases in Init index this array by match id, so the id must be 0
        /// to 5.
        /// </summary>
        private RenderTexture[] renderTextures = new RenderTexture[6];

        /// <summary>
        /// Index into ControllerManager.rewiredPlayers; that controller's axis drives rotation.
        /// </summary>
        private int playerLocalId;

        private int playerMatchId;

        private const string rtOnlineOptions = "textures/RT_OnlineOptionsPlayerPreview";

        private const string rtProfile = "textures/RT_ProfilePlayerPreview";

        private const float rotationSpeed = 100f;

        private bool canRotate;

        /// <summary>
        /// Property id looked up once, so the colour updates skip a string lookup on each call.
        /// </summary>
        private int hash_OutlineColor;


        private void Awake()
        {
            this.visual = this.transform.Find( "visual" ).gameObject;

            this.anim = this.GetComponentInChildren<Animator>();

            this.bodyRenderer = this.transform.Find( "visual/body" ).GetComponentInChildren<SkinnedMeshRenderer>();
            this.headgearRenderer = this.transform.Find( "visual/headgear" ).GetComponentInChildren<SkinnedMeshRenderer>();
            this.cannonRenderer = this.transform.Find( "visual/cannon" ).GetComponentInChildren<SkinnedMeshRenderer>();

            this.previewCamera = this.GetComponentInChildren<Camera>();

            hash_OutlineColor = Shader.PropertyToID( "_OutlineColor" );

            for (int i = 0; i < this.renderTextures.Length; i++)
            {
                this.renderTextures[i] = (RenderTexture) Resources.Load( "textures/RT_PlayerOptionsPreview"+i );
            }

            // Material index 1 carries the outline on all three parts, and UpdateTeamColor writes
            // to the same index.
            this.bodyRenderer.materials[1].SetFloat( "_OutlineWidth", BomsyData.outlineSizePreview );
            this.headgearRenderer.materials[1].SetFloat( "_OutlineWidth", BomsyData.outlineSizePreview );
            this.cannonRenderer.materials[1].SetFloat( "_OutlineWidth", BomsyData.outlineSizePreview );
        }


        private void FixedUpdate()
        {
            if (this.canRotate)
            {
                // The axis value is negated before scaling. With full deflection and a 0.02 s
                // fixed step, 100 degrees per second turns the model 2 degrees per step.
                this.visual.transform.Rotate( Vector3.up * (-ControllerManager.rewiredPlayers[this.playerLocalId].GetAxis( "PreviewH" ) * UI_PlayerPreview.rotationSpeed) * Time.deltaTime );
            }
        }

        public void Init( PlayerPreviewPosition _renderPosition, int _playerMatchId, bool _canRotate, string _animTrigger )
        {
            // In single player, the match id doubles as the local controller index. Otherwise the
            // preview reads controller 0.
            if (NetworkManager.NetworkState == NetworkState.SinglePlayer)
                this.playerLocalId = _playerMatchId;
            else
                this.playerLocalId = 0;

            this.playerMatchId = _playerMatchId;

            this.canRotate = _canRotate;

            this.anim.SetTrigger( _animTrigger );

            // Each mode gets its own texture and world position. Slot previews are spaced 10 units
            // apart on x, so match id 3 sits at (30, -100, 0). The winner board uses the same
            // spacing at y = -200.
            switch (_renderPosition)
            {
                case PlayerPreviewPosition.OnlineOptions:
                    this.previewCamera.targetTexture = (RenderTexture) Resources.Load( UI_PlayerPreview.rtOnlineOptions );
                    this.transform.position = new Vector3( -20, -100f, 0 );
                    break;
                case PlayerPreviewPosition.Profile:
                    this.previewCamera.targetTexture = (RenderTexture) Resources.Load( UI_PlayerPreview.rtProfile );
                    this.transform.position = new Vector3( -10f, -100f, 0 );
                    break;
                case PlayerPreviewPosition.Winnerboard:
                    this.previewCamera.targetTexture = this.renderTextures[_playerMatchId];
                    this.transform.position = new Vector3( 10f * _playerMatchId, -200f, 0 );
                    break;
                default:
                    this.previewCamera.targetTexture = this.renderTextures[_playerMatchId];
                    this.transform.position = new Vector3( 10f * _playerMatchId, -100f, 0 );
                    break;
            }
        }

        public void UpdateTeamColor( Color _color )
        {
            this.bodyRenderer.materials[1].SetColor( hash_OutlineColor, _color );
            this.headgearRenderer.materials[1].SetColor( hash_OutlineColor, _color );
            this.cannonRenderer.materials[1].SetColor( hash_OutlineColor, _color );
        }

        public void UpdateSkinBody( string _body )
        {
            this.bodyRenderer.sharedMesh = Resources.Load<Mesh>( _body );
        }

        public void UpdateSkinHeadgear( string _headgear )
        {
            this.headgearRenderer.sharedMesh = Resources.Load<Mesh>( _headgear );
        }

        public void UpdateSkinCannon( bool _enabled, string _cannon )
        {
            // The mesh is loaded even when the cannon is hidden, so re-enabling the cannon shows
            // the latest mesh.
            this.cannonRenderer.enabled = _enabled;

            this.cannonRenderer.sharedMesh = Resources.Load<Mesh>( _cannon );
        }

        public GameObject GetGameObject()
        {
            return this.gameObject;
        }
    }
}
