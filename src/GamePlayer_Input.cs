/*
 * Reads one local player's controller each physics step, only on the peer that owns the networked
 * entity, into public fields that other player components read. The player index comes from the
 * attach token, so polling depends on Attached having run first. Fire-with-mouse input follows one
 * of two settings-chosen schemes: scheme 0 drives an on-screen virtual joystick anchored where the
 * button went down, and scheme 1 turns the cursor into a world-space point.
 */
using UnityEngine;

namespace balmy {
	public class GamePlayer_Input : Bolt.EntityEventListener<IGamePlayerState> {
		//declare reference variables
		private Camera cam;

		/// <summary>
		/// Cast from the entity's attach token in Attached; its playerLocalId picks which entry of
		/// ControllerManager.rewiredPlayers is read.
		/// </summary>
		private GamePlayerToken token;

		//declare control input variables
		[System.NonSerialized]
		public bool ctrlJumpButtonDown;
		[System.NonSerialized]
		public bool ctrlJumpButtonUp;
		[System.NonSerialized]
		public bool ctrlFireButtonDown;
		[System.NonSerialized]
		public bool ctrlFireButtonHeld;
		[System.NonSerialized]
		public bool ctrlFireMouseButtonDown;
		[System.NonSerialized]
		public bool ctrlFireMouseButtonUp;
		[System.NonSerialized]
		public bool ctrlFireMouseButtonHeld;
		[System.NonSerialized]
		public bool ctrlBlastJumpButtonDown;
		[System.NonSerialized]
		public bool ctrlCycleConsumablesButtonDown;
		[System.NonSerialized]
		public bool ctrlQuickSwapButtonDown;
		[System.NonSerialized]
		public bool ctrlActivateSpecialButtonDown;
		[System.NonSerialized]
		public bool ctrlRollButtonDown;
		[System.NonSerialized]
		public bool ctrlCommotion0ButtonDown;
		[System.NonSerialized]
		public bool ctrlCommotion1ButtonDown;
		[System.NonSerialized]
		public bool ctrlCommotion2ButtonDown;
		[System.NonSerialized]
		public bool ctrlCommotion3ButtonDown;

		[System.NonSerialized]
		public Vector2 ctrlInputRaw = Vector2.zero;
		/// <summary>
		/// Screen position captured on the press step and kept while held, so the joystick's tether
		/// stays at the press point; only scheme 0 writes it.
		/// </summary>
		[System.NonSerialized]
		public Vector3 ctrlFireMouseButtonDownPosition = Vector3.zero;
		/// <summary>
		/// World-space point written only while the button is held in scheme 1, so it keeps its
		/// last value after release.
		/// </summary>
		[System.NonSerialized]
		public Vector3 ctrlFireMousePosition = Vector3.zero;

		//declare resultant input variables
		[System.NonSerialized]
		public Vector2 resultInputMovement = Vector2.zero;
		[System.NonSerialized]
		public Vector2 resultInputAim = Vector2.zero;
		[System.NonSerialized]
		public Vector2 resultInputRotation = Vector2.zero;

		//initialise reference variables on awake
		private void Awake() {
			// The tagged environment camera is needed only by scheme 1 to turn screen positions
			// into world positions.
			cam = GameObject.FindGameObjectWithTag("EnvironmentCamera").GetComponentInChildren<Camera>();
		}

		//initialise token variables on attach
		public override void Attached() {
			token = (GamePlayerToken)entity.attachToken;
		}

		//update control inputs on fixed update
		private void FixedUpdate() {
			// On non-owning peers nothing polls, so every ctrl field keeps its default value.
			if(entity.isOwner) {
				//handle player input
				PollInput();
			}
		}

		//poll player input
		private void PollInput() {
			// Raw X and Y axes, stored as they are, with no deadzone or normalisation applied
			// here.
			ctrlInputRaw = new Vector2(ControllerManager.rewiredPlayers[token.playerLocalId].GetAxis("X"), ControllerManager.rewiredPlayers[token.playerLocalId].GetAxis("Y"));

			ctrlJumpButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Jump");
			ctrlJumpButtonUp = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonUp("Jump");
			ctrlFireButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Fire");
			ctrlFireButtonHeld = ControllerManager.rewiredPlayers[token.playerLocalId].GetButton("Fire");
			ctrlFireMouseButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("FireMouse");
			ctrlFireMouseButtonUp = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonUp("FireMouse");
			ctrlFireMouseButtonHeld = ControllerManager.rewiredPlayers[token.playerLocalId].GetButton("FireMouse");

			// Any scheme value other than 0 or 1 changes neither the joystick nor the world-space
			// mouse position.
			switch(SettingsManager.mouseControlScheme) {
				//joystick control scheme -  0
				case 0:
				if(ctrlFireMouseButtonDown) {
					ctrlFireMouseButtonDownPosition = Input.mousePosition;
					
					// The anchor is set before the joystick is shown, so it never appears at a
					// stale position.
					UI_MouseJoystick.instance.SetTetherPosition(ctrlFireMouseButtonDownPosition);
					UI_MouseJoystick.instance.SetJoystickEnabled(true);
				}

				// Checking mouseJoystickActive means the disable call runs only once after
				// release, not on every step.
				if(!ctrlFireMouseButtonHeld && UI_MouseJoystick.instance.mouseJoystickActive) {
					UI_MouseJoystick.instance.SetJoystickEnabled(false);
				}

				// On the press step this also runs, so the joystick first appears with its knob at
				// the anchor, then follows the cursor on later steps.
				if(ctrlFireMouseButtonHeld) {
					UI_MouseJoystick.instance.SetTetherPosition(ctrlFireMouseButtonDownPosition);
					UI_MouseJoystick.instance.SetJoystickPosition(Input.mousePosition);
				}
				break;
				
				//precise control scheme - 1
				case 1:
				if(ctrlFireMouseButtonHeld) {
					// The z value is the depth from the camera: for a camera at z = -20 looking
					// along +z, a depth of 20 puts the point on the z = 0 plane.
					ctrlFireMousePosition = cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -cam.transform.position.z));
				}
				break;
			}

			// The remaining actions are press-edge flags only; each field takes the action name
			// given here, so the consumables flag reads "CycleBombs".
			ctrlBlastJumpButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("BlastJump");
			ctrlCycleConsumablesButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("CycleBombs");
			ctrlQuickSwapButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("QuickSwap");
			ctrlActivateSpecialButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("ActivateSpecial");
			ctrlRollButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Roll");
			ctrlCommotion0ButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Commotion0");
			ctrlCommotion1ButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Commotion1");
			ctrlCommotion2ButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Commotion2");
			ctrlCommotion3ButtonDown = ControllerManager.rewiredPlayers[token.playerLocalId].GetButtonDown("Commotion3");
		}
	}
}
