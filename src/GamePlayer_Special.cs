/*
 * When the activation button is pressed in Update, consumes the stored special from the networked
 * state by resetting it to None, then starts that ability's coroutine. Each coroutine invokes an
 * enter delegate, waits a fixed number of seconds, then invokes an exit delegate. This file
 * applies no effect itself; subscribers to the delegates do. Activating an ability that is already
 * running stops its coroutine and starts a new one, so the timer restarts and the earlier exit
 * delegate is not invoked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BoltInternal;
using UnityEngine;

namespace balmy
{
    public class GamePlayer_Special : Bolt.EntityEventListener<IGamePlayerState>
    {
		private GamePlayer gamePlayer;
		public delegate void SpecialDelegate();

		//passthrough
		private const float passthroughDuration = 10f;
		private Coroutine passthroughRoutine;
		private bool isInPassthroughRoutine;
		/// <summary>
		/// Unlike the shrink delegates, the passthrough, speedboost, jumpboost and diamond skin
		/// delegates have no empty default, so each needs a subscriber before its ability is
		/// activated.
		/// </summary>
		public SpecialDelegate PassthroughEnterEvent;
		public SpecialDelegate PassthroughExitEvent;

		//speedboost
		[NonSerialized] public float speedboostDuration = 10f;
		[NonSerialized] public float speedboostMultipler = 1.5f;
		private Coroutine speedboostRoutine;
		private bool isInSpeedboostRoutine;
		public SpecialDelegate SpeedboostEnterEvent;
		public SpecialDelegate SpeedboostExitEvent;

		//jumboost
		[NonSerialized] public float jumpNormalMultiplier = 1.5f;
		[NonSerialized] public float wallJumpMultiplier = 1.3f;
		private const float jumpboostDuration = 10f;
		private Coroutine jumpboostRoutine;
		private bool isInJumpboostRoutine;
		public SpecialDelegate JumpboostEnterEvent;
		public SpecialDelegate JumpboostExitEvent;

		//diamond skin
		private const float diamondSkinDuration = 5f;
		private Coroutine diamondSkinRoutine;
		private bool isInDiamondSkinRoutine;
		public SpecialDelegate DiamondSkinEnterEvent;
		public SpecialDelegate DiamondSkinExitEvent;

		//shrink
		private const float shrinkDuration = 5f;
		private Coroutine shrinkRoutine;
		private bool isInShrinkRoutine;
		public SpecialDelegate ShrinkEnterEvent = delegate { };
		public SpecialDelegate ShrinkExitEvent = delegate { };

		private void Awake()
		{
			gamePlayer = GetComponent<GamePlayer>();
		}

		private void Update()
        {
			if (gamePlayer.input.ctrlActivateSpecialButtonDown)
            {
				// The stored special is an int compared against SpecialAbility values; None and
				// any unmatched value do nothing.
				switch (state.specialCurrent)
                {
					case (int)SpecialAbility.None:
						break;

					case (int)SpecialAbility.Passthrough:
						// The special is cleared before its routine starts, so each pickup
						// activates only once.
						state.specialCurrent = (int)SpecialAbility.None; // reset
						StartPassthrough();
						break;

					case (int)SpecialAbility.Speedboost:
						state.specialCurrent = (int)SpecialAbility.None; // reset
						StartSpeedboost();
						break;

					case (int)SpecialAbility.Jumpboost:
						state.specialCurrent = (int)SpecialAbility.None; // reset
						StartJumpboost();
						break;

					case (int)SpecialAbility.DiamondSkin:
						state.specialCurrent = (int)SpecialAbility.None; // reset
						StartDiamondSkin();
						break;

					case (int)SpecialAbility.Shrink:
						state.specialCurrent = (int)SpecialAbility.None; // reset
						StartShrink();
						break;
                }

            }
        }
		#region passthrough
		private void StartPassthrough()
        {
			// Restarting gives a fresh full duration; the stopped routine's exit delegate never
			// runs, so only one exit follows.
			if (isInPassthroughRoutine)
            {
				StopCoroutine(passthroughRoutine);
				isInPassthroughRoutine = false;
			}
			passthroughRoutine = StartCoroutine(PassthroughRoutine());
		}
		private IEnumerator PassthroughRoutine()
        {
			isInPassthroughRoutine = true;
			PassthroughEnterEvent();
			// WaitForSeconds uses scaled time, so changing the time scale stretches or shortens
			// the effect.
			yield return new WaitForSeconds(passthroughDuration);
			PassthroughExitEvent();
			isInPassthroughRoutine = false;
		}
		#endregion
		#region speedboost
		private void StartSpeedboost()
        {
			if (isInSpeedboostRoutine)
            {
				StopCoroutine(speedboostRoutine);
				isInSpeedboostRoutine = false;
			}
			speedboostRoutine = StartCoroutine(SpeedboostRoutine());
        }
		private IEnumerator SpeedboostRoutine()
        {
			isInSpeedboostRoutine = true;
			SpeedboostEnterEvent();
			yield return new WaitForSeconds(speedboostDuration);
			SpeedboostExitEvent();
			isInSpeedboostRoutine = false;
		}
		#endregion
		#region jumpboost
		private void StartJumpboost()
        {
			if (isInJumpboostRoutine)
			{
				StopCoroutine(jumpboostRoutine);
				isInJumpboostRoutine = false;
			}
			jumpboostRoutine = StartCoroutine(JumpboostRoutine());
		}
		private IEnumerator JumpboostRoutine()
        {
			isInJumpboostRoutine = true;
			JumpboostEnterEvent();
			yield return new WaitForSeconds(jumpboostDuration);
			JumpboostExitEvent();
			isInJumpboostRoutine = false;
		}
		#endregion
		#region diamond skin
		private void StartDiamondSkin()
        {
			if (isInDiamondSkinRoutine)
			{
				StopCoroutine(diamondSkinRoutine);
				isInDiamondSkinRoutine = false;
			}
			diamondSkinRoutine = StartCoroutine(DiamondSkinRoutine());
		}
		private IEnumerator DiamondSkinRoutine()
		{
			isInDiamondSkinRoutine = true;

			DiamondSkinEnterEvent();

			yield return new WaitForSeconds(diamondSkinDuration);

			DiamondSkinExitEvent();
			isInDiamondSkinRoutine = false;
		}
		#endregion
		#region shrink
		private void StartShrink()
        {
			StartShrinkRoutine(true);
        }
		/// <summary>
		/// Passing false only cancels a running shrink, without invoking ShrinkExitEvent.
		/// </summary>
		private void StartShrinkRoutine(bool _start)
        {
			if (isInShrinkRoutine)
			{
				StopCoroutine(shrinkRoutine);
				isInShrinkRoutine = false;
			}
			if (_start)
            {
				shrinkRoutine = StartCoroutine(ShrinkRoutine());
			}
		}
		private IEnumerator ShrinkRoutine()
		{
			isInShrinkRoutine = true;
			ShrinkEnterEvent();
			yield return new WaitForSeconds(shrinkDuration);
			ShrinkExitEvent();
			isInShrinkRoutine = false;
		}
        #endregion
    }
}
