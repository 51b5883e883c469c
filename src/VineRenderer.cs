/*
 * Draws a vine as a line through a set of physics-driven points, and jolts those points whenever
 * an explosion event fires.
 */
using UnityEngine;
using balmy;

namespace balmy {
	public class VineRenderer : MonoBehaviour {

		private LineRenderer lineRenderer;
		public GameObject[] vinePoints;

		private Rigidbody[] rigidbodys;
		private Vector3 shakeForceMin = new Vector3(-100.0f, -500.0f, 0.0f);
		private Vector3 shakeForceMax = new Vector3(100.0f, 500.0f, 0.0f);
		private Camera_Shake camShakeScript;

		void Awake () {
			lineRenderer = GetComponent<LineRenderer>();
			// Caches the Rigidbody of each vine point, index for index, so VineShake can push all
			// of them.
			rigidbodys = new Rigidbody[vinePoints.Length];
			for (int i = 0; i < vinePoints.Length; i++) {
				rigidbodys[i] = vinePoints[i].GetComponent<Rigidbody>();
			}

			EventManager.ExplosionEvent += VineShake;
		}

		private void OnDestroy() {
			EventManager.ExplosionEvent -= VineShake;
		}

		// Update is called once per frame
		void Update () {
			UpdateLineRendererPositions();
		}

		void UpdateLineRendererPositions() {
			// Rebuilt every frame from the points' current world positions, so the drawn line
			// follows wherever physics has moved them.
			Vector3[] positions = new Vector3[vinePoints.Length];
			for (int i = 0; i < vinePoints.Length; i++) {
				positions[i] = vinePoints[i].transform.position;
			}
			lineRenderer.SetPositions(positions);
		}

		void ApplyForce(){
			foreach (Rigidbody r in rigidbodys) {
				r.AddForce(new Vector3(150.0f,0.0f,0.0f));
			}
		}

		public void VineShake(CamShakeData _camShakeData) {
			float rForx = Random.Range(shakeForceMin.x,shakeForceMax.x);
			float rFory = Random.Range(shakeForceMin.y,shakeForceMax.y);
			// One random force is drawn per event and applied identically to every point, for
			// example (40, -320, 0), with x in [-100, 100] and y in [-500, 500].
			Vector3 force = new Vector3(rForx, rFory, 0);
			foreach (Rigidbody r in rigidbodys) {
				r.AddForce(force);
			}
		}
	}
}
