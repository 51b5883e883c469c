/*
 * Copies one player's replicated state into that player's HUD slot, chosen by playerMatchId from
 * the attach token. Attached registers Bolt property callbacks, so HUD values are pushed only when
 * the matching state property changes. For bomb cooldown and bomb type, an initial value is also
 * written at attach. LateUpdate keeps the HUD following the render transform. The HUD is
 * re-enabled at each round start, and OnDisable unsubscribes from that event and decommissions the
 * slot.
 */
using Bolt;
using UnityEngine;

namespace balmy
{
		public class GamePlayer_HUD : EntityEventListener<IGamePlayerState>
		{
				private GamePlayerToken token;
				private Transform renderTransform;

				private void Awake()
				{
						HUDAwake();

						EventManager.RoundStartEvent += HUDOnRoundStart;
				}

				public override void Attached()
				{
						// The token has to be read first, because every later call uses its
						// playerMatchId to pick the HUD slot.
						token = entity.attachToken as GamePlayerToken;

						HUDAttached();
						HealthAttached();

						ChargeAttached();
						BlastJumpCooldownAttached();
						BombCountAttached();
						BombCooldownAttached();
						BombTypeAttached();
						SpecialAttached();

						TagAttached();
				}

				private void LateUpdate()
				{
						HUDLateUpdate();
				}

				public override void Detached()
				{
						HUDDetached();
				}

				private void OnDisable()
				{
						EventManager.RoundStartEvent -= HUDOnRoundStart;
						UI_HUDManager.huds[token.playerMatchId].Decommission();
				}

				#region HUD
				private void HUDAwake()
				{
						renderTransform = transform.Find("RenderTransform");
				}

				private void HUDAttached()
				{
						// The HUD needs a camera and a target transform to place itself over the
						// player before it is enabled.
						UI_HUDManager.huds[token.playerMatchId].cam = GameObject.FindGameObjectWithTag("EnvironmentCamera").GetComponentInChildren<Camera>();
						UI_HUDManager.huds[token.playerMatchId].targetTransform = renderTransform;
						UI_HUDManager.huds[token.playerMatchId].EnableHUD(true);
				}

				private void HUDDetached()
				{
						UI_HUDManager.huds[token.playerMatchId].EnableHUD(false);
				}

				/// <summary>
				/// This runs in LateUpdate so the HUD follows the player's final position for the
				/// frame.
				/// </summary>
				private void HUDLateUpdate()
				{
						UI_HUDManager.huds[token.playerMatchId].UpdatePosition();
				}

				/// <summary>
				/// The HUD is enabled again each round, even if it was turned off on detach.
				/// </summary>
				private void HUDOnRoundStart()
				{
						UI_HUDManager.huds[token.playerMatchId].EnableHUD(true);
				}

				#endregion

				#region Health
				private void HealthAttached()
				{
						state.AddCallback("health", HealthChanged);
				}

				private void HealthChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetHealth(state.health);
				}
				#endregion

				private void ChargeAttached()
				{
						state.AddCallback("chargeRatio", ChargeChanged);
				}

				private void ChargeChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetCharge(state.chargeRatio);
				}

				private void BlastJumpCooldownAttached()
				{
						state.AddCallback("blastJumpCooldown", BlastJumpCooldownChanged);
				}

				private void BlastJumpCooldownChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetBlastJumpCooldown(state.blastJumpCooldown);
				}

				#region Bomb				
				private void BombCountAttached()
				{
						state.AddCallback("hudBombCount", HUDBombCountChanged);
				}

				private void HUDBombCountChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetBombCount(state.hudBombCount);
				}

				/// <summary>
				/// The slot starts with the cooldown shown as complete, because the callback only
				/// fires on a later change.
				/// </summary>
				private void BombCooldownAttached()
				{
						state.AddCallback("hudBombCooldown", HUDBombCooldownChanged);
						UI_HUDManager.huds[token.playerMatchId].SetHUDBombCooldown(1);
				}

				private void HUDBombCooldownChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetHUDBombCooldown(state.hudBombCooldown);
				}
				#endregion

				/// <summary>
				/// The current type is pushed once here, since the callback only covers later
				/// changes.
				/// </summary>
				private void BombTypeAttached()
				{
						state.AddCallback("bombTypeCurrent", BombTypeCurrentChanged);
						UI_HUDManager.huds[token.playerMatchId].SetBombTypeCurrent(state.bombTypeCurrent);
				}

				private void BombTypeCurrentChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetBombTypeCurrent(state.bombTypeCurrent);
				}

				private void SpecialAttached()
				{
						state.AddCallback("specialCurrent", SpecialCurrentChanged);
				}

				private void SpecialCurrentChanged()
				{
						UI_HUDManager.huds[token.playerMatchId].SetSpecial(state.specialCurrent);
				}

				private void TagAttached()
				{
						// The tag takes its color from the player's team, looked up by teamId in
						// the token.
						UI_HUDManager.huds[token.playerMatchId].SetTag(token.playerTag, BomsyData.teamData[token.teamId].teamColor);
				}

				public override void OnEvent(ItemPickupEntityEvent evnt)
				{
						UI_HUDManager.huds[token.playerMatchId].ItemPickup(evnt.itemId);
				}

				public override void OnEvent(GamePlayerCommotionEntityEvent evnt)
				{
						UI_HUDManager.huds[token.playerMatchId].ShowCommotion(evnt.commotionId, evnt.lastDirection);
				}
		}
}
