/*
 * Moves the camera each LateUpdate. In game mode it follows the bounding box of players and
 * lifeline docks, zooming out as they spread apart. In menu mode it eases toward a position sent
 * by event. EventManager events set the mode, toggle the colour effect, set the menu target and
 * rebuild the target list after a delay. The pan range allowed around the origin widens as the
 * camera zooms in, and the zoom is read back each frame from the camera's own z position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace balmy {
	public class Camera_Movement : MonoBehaviour {
		//Camera_Movement is a singleton
		[System.NonSerialized]
		public static Camera_Movement instance;

		private AmplifyColorEffect amplifyColorEffect;
		private List<Transform> targets = new List<Transform>();
		private float distanceBetweenTargetsX;
		private float distanceBetweenTargetsY;
		private Vector3 destination = new Vector3(0f, 0f, -75f);

		private CameraMovementMode movementMode;
		
		// Movement
		private const float movementLerpSpeed = 4f;
		/// <summary>
		/// These are the pan limits around the origin at full zoom-in; at full zoom-out the camera
		/// cannot pan at all.
		/// </summary>
		private float movementClampXZoomIn = 5f;
		private const float movementClampXZoomOut = 0f;
		private float movementClampYZoomIn = 2.6f;
		private const float movementClampYZoomOut = 0f;

		private float zoomRatioDesired;
		
		[System.NonSerialized]
		public float zoomRatioActual;

		/// <summary>
		/// This is the game depth range: zoomRatioActual is 0 at -75 and 1 at -55.
		/// </summary>
		private const float zoomOutGame = -75f;
		private const float zoomInGame = -55f;
		private float zoomDestination = -75f;
		
		private const float zoomOutDistanceX = 20f;
		private const float zoomInDistanceX = 4f;
		
		private const float zoomOutDistanceY = 12f;
		private const float zoomInDistanceY = 3f;

		///////////
		// Unity //
		///////////

		void Awake () {
			instance = this;

			amplifyColorEffect = GetComponentInChildren<AmplifyColorEffect>();

			transform.position = destination;

			EventManager.CameraSetModeEvent += OnCameraSetMode;
			EventManager.CameraMovementEvent += OnCameraMoveEvent;
			EventManager.CameraSetLUTEnabledEvent += OnCameraSetLUTEnabledEvent;
			EventManager.CameraUpdateTargetsEvent += OnCameraUpdateTargetsEvent;
		}

		void LateUpdate () {
			// The ratio is read before movement so the pan clamp matches this frame's depth; any
			// other mode value leaves the camera still.
			CalculateZoomRatioActual();

			switch(movementMode) {
				case CameraMovementMode.Game:     
					CalculateDestination();
					CalculateZoomGame();
					Movement();
					break;	
				case CameraMovementMode.Menu:    
					Movement();	
					break;
			}
		}
		
		void OnDestroy() {
			EventManager.CameraSetModeEvent -= OnCameraSetMode;
			EventManager.CameraMovementEvent -= OnCameraMoveEvent;
			EventManager.CameraSetLUTEnabledEvent -= OnCameraSetLUTEnabledEvent;
			EventManager.CameraUpdateTargetsEvent -= OnCameraUpdateTargetsEvent;
		}

		//////////
		// Core //
		//////////

		void OnCameraSetMode(int _mode) {
			movementMode = (CameraMovementMode) _mode;
		}

		void OnCameraSetLUTEnabledEvent(bool _enabled) {
			amplifyColorEffect.enabled = _enabled;
		}

		void OnCameraUpdateTargetsEvent(float _delay) {
			StartCoroutine( UpdateTargetsRoutine(_delay));
		}

		IEnumerator UpdateTargetsRoutine(float _delay) {
			// The list is replaced, not appended, with objects found by tag once the delay ends;
			// ones destroyed later are removed in CalculateDestination.
			yield return new WaitForSeconds(_delay);
			targets = new List<Transform>();
			GameObject[] _playerTargets = GameObject.FindGameObjectsWithTag("Player");
			GameObject[] _lifelineTargets = GameObject.FindGameObjectsWithTag("LifelineDock");
			foreach(GameObject _playerTarget in _playerTargets) {
				targets.Add( _playerTarget.transform);
			}
			foreach(GameObject _lifelineTarget in _lifelineTargets) {
				targets.Add( _lifelineTarget.transform );
			}
		}

		void OnCameraMoveEvent(Vector3 _position, float _speed) {
			// The event's z becomes the depth and its x and y the pan target; in Game mode both
			// are overwritten each frame.
			zoomDestination = _position.z;
			destination = new Vector3(_position.x, _position.y, 0f);
		}
		
		void CalculateDestination () {
			// Destroyed Unity objects compare equal to null, so they are dropped before the arrays
			// are sized.
			targets.RemoveAll( _target => _target == null );
			float[] _allXPositionOfTargetsInARound = new float[targets.Count];
			float[] _allZPositionOfTargetsInARound = new float[targets.Count];

			for( int _i = 0; _i < targets.Count; _i++ ) {
				if(targets[ _i] != null) {
					_allXPositionOfTargetsInARound[ _i] = targets[ _i].position.x;
					_allZPositionOfTargetsInARound[ _i] = targets[ _i].position.y;
				}
			}

			float _minX = Mathf.Min(_allXPositionOfTargetsInARound);
			float _maxX = Mathf.Max(_allXPositionOfTargetsInARound);
			
			float _minZ = Mathf.Min(_allZPositionOfTargetsInARound);
			float _maxZ = Mathf.Max(_allZPositionOfTargetsInARound);

			// The Z-named values hold y positions. Example: targets at x -6 and 10 give a spread
			// of 16 and a centre of 2.
			distanceBetweenTargetsX = Mathf.Abs(_minX - _maxX);
			distanceBetweenTargetsY = Mathf.Abs(_minZ - _maxZ);

			var _centerPointX = ( _minX + _maxX ) * .5f;
			var _centerPointZ = ( _minZ + _maxZ ) * .5f;
			
			destination = new Vector3(_centerPointX, _centerPointZ, zoomOutGame);
		}
		
		void Movement() {
			// Example: at zoomRatioActual 0.5 the camera may pan ±2.5 on x and ±1.3 on y.
			var _clampedDestinationX = Mathf.Lerp(movementClampXZoomOut, movementClampXZoomIn, zoomRatioActual);
			var _clampedDestinationY = Mathf.Lerp(movementClampYZoomOut, movementClampYZoomIn, zoomRatioActual);

			float _destinationX = Mathf.Clamp(destination.x, -_clampedDestinationX, _clampedDestinationX);
			float _destinationY = Mathf.Clamp(destination.y, -_clampedDestinationY, _clampedDestinationY);

			Vector3 _lerpDestination = new Vector3(
				_destinationX,
				_destinationY,
				zoomDestination
			);
			
			// Clamping the current position too makes the camera snap inside a shrinking pan area
			// rather than ease back into it.
			float _currentPositionX = Mathf.Clamp(transform.position.x, -_clampedDestinationX, _clampedDestinationX);
			float _currentPositionY = Mathf.Clamp(transform.position.y, -_clampedDestinationY, _clampedDestinationY);
			float _currentDestinationZ = transform.position.z;
			
			// Each frame covers 4·deltaTime of the remaining gap, about 0.067 at 60 frames per
			// second, which gives an eased approach.
			transform.position = Vector3.Lerp( new Vector3(_currentPositionX, _currentPositionY, _currentDestinationZ), _lerpDestination, movementLerpSpeed * Time.deltaTime );
		}
		
		void CalculateZoomGame () {
			var _clampedDistanceX = Mathf.Clamp(distanceBetweenTargetsX, zoomInDistanceX, zoomOutDistanceX);
			var _clampedDistanceY = Mathf.Clamp(distanceBetweenTargetsY, zoomInDistanceY, zoomOutDistanceY);
			
			// On each axis, after clamping, Remap is called with the inner limit as ratio 1 and
			// the outer limit as ratio 0.
			var _remappedZoomedX = _clampedDistanceX.Remap(zoomInDistanceX, zoomOutDistanceX, 1f ,0f);
			var _remappedZoomedY = _clampedDistanceY.Remap(zoomInDistanceY, zoomOutDistanceY, 1f ,0f);

			// The smaller ratio wins, so the axis whose spread is relatively wider decides how far
			// out the camera stays.
			var _cameraZoomRatio = _remappedZoomedX > _remappedZoomedY ? _remappedZoomedY : _remappedZoomedX;
			
			// Example: a ratio of 0.5 gives a depth of lerp(-75, -55, 0.5) = -65.
			zoomRatioDesired = _cameraZoomRatio;
			
			//Zoom
			zoomDestination = Mathf.Lerp( zoomOutGame, zoomInGame, zoomRatioDesired );
		}

		void CalculateZoomRatioActual() {
			// The local variable shadows the field; clamping keeps the ratio within 0..1 when a
			// menu move puts the camera outside the game depth range.
			var zoomRatioActual = transform.position.z.Remap(zoomOutGame, zoomInGame, 0f ,1f);
			
			this.zoomRatioActual = Mathf.Clamp(zoomRatioActual, 0f, 1f);
		}

	}
}
