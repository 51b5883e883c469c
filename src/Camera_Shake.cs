/*
 * Shakes its object when an explosion event arrives. Random x, y and z offset curves are built
 * from the event's strength, decay, point count and duration. A coroutine then samples them into
 * the local position each frame and resets it to zero at the end. A new explosion rebuilds the
 * curves and restarts the coroutine.
 */
using UnityEngine;
using System.Collections;

namespace balmy {
	public class Camera_Shake : MonoBehaviour {

		private float duration;

		[SerializeField]
		private AnimationCurve curveX;
		[SerializeField]
		private AnimationCurve curveY;
		[SerializeField]
		private AnimationCurve curveZ;
		
		private Coroutine cameraShakeRoutine;
		private bool isInCameraShakeRoutine;
		
		void OnEnable () {
			EventManager.ExplosionEvent += OnExplosion;
		}

		void OnDisable () {
			EventManager.ExplosionEvent -= OnExplosion;
		}

		public void OnExplosion(CamShakeData _camShakeData) {
			StartClientCamShake(_camShakeData.strength, _camShakeData.decreaseFactor, _camShakeData.points, _camShakeData.duration);
		}

		void StartClientCamShake(float _strength, float _decreaseFactor, int _points, float _duration) {
			// Each curve gets points + 2 keys: zero at both ends, with the random keys evenly
			// spaced between them. Example: duration 1 and 4 points give a spacing of 0.2 and keys
			// at 0, 0.2, 0.4, 0.6, 0.8 and 1.0.
			Keyframe[] _keysX = new Keyframe[_points + 2];
			Keyframe[] _keysY = new Keyframe[_points + 2];
			Keyframe[] _keysZ = new Keyframe[_points + 2];
		
			float _durationBetweenPoints = 0;
		
			_durationBetweenPoints = _duration / (_points + 1);
		
			_keysX[0] = new Keyframe(0.0f, 0);
			_keysY[0] = new Keyframe(0.0f, 0);
			_keysZ[0] = new Keyframe(0.0f, 0);
		
			_keysX[_points + 1] = new Keyframe((_points + 1) * _durationBetweenPoints, 0);
			_keysY[_points + 1] = new Keyframe((_points + 1) * _durationBetweenPoints, 0);
			_keysZ[_points + 1] = new Keyframe((_points + 1) * _durationBetweenPoints, 0);
		
			for (int i = 1; i <= _points; i++) {
				_keysX[i] = new Keyframe(i * _durationBetweenPoints, Random.Range(-_strength, _strength));
				_keysY[i] = new Keyframe(i * _durationBetweenPoints, Random.Range(-_strength, _strength));
				_keysZ[i] = new Keyframe(i * _durationBetweenPoints, Random.Range(-_strength, _strength));
				// Strength drops by decreaseFactor after each key and is clamped between 0 and its
				// current value, so it never goes negative or grows.
				_strength = Mathf.Clamp(_strength - _decreaseFactor, 0, _strength);
			}

			this.duration = _duration;
			
			this.curveX.keys = _keysX;
			this.curveY.keys = _keysY;
			this.curveZ.keys = _keysZ;
			
			// A shake already running is stopped so the new curves are sampled from time zero.
			if(isInCameraShakeRoutine) {
				StopCoroutine(cameraShakeRoutine);
				isInCameraShakeRoutine = false;
			}
			cameraShakeRoutine = StartCoroutine(CameraShakeRoutine());
		}

		IEnumerator CameraShakeRoutine () {
			isInCameraShakeRoutine = true;

			float _timer = 0;
			while (_timer < duration) {
				// The offsets are local, so the object moves relative to its parent and returns to
				// the parent's origin when the timer passes duration.
				transform.localPosition = new Vector3(curveX.Evaluate(_timer), curveY.Evaluate(_timer), curveZ.Evaluate(_timer));
				_timer += Time.deltaTime;
				yield return null;
			}
			transform.localPosition = Vector3.zero;
			isInCameraShakeRoutine = false;
		}
	}
}
