// The project's Bolt events, as Bolt generates them from the project's event definitions: entity events
// (X.Create(entity), raised on that entity's listeners) and global events (X.Create(), raised on every GlobalEventListener).
using UnityEngine;

// Entity events
public class PlaySFXEntityEvent : Bolt.EntityEvent<PlaySFXEntityEvent>
{
	/// <summary>
	/// Sound-effect request on one entity: a string id and a start flag, read by whichever listener
	/// overrides OnEvent(PlaySFXEntityEvent), which decides what the id refers to.
	/// </summary>
	public string sfxId { get; set; }
	public bool start { get; set; }
}
/// <summary>
/// Carries a string particle id and a full placement. SpawnBlastJumpParticleEntityEvent below has
/// the same placement but no id, so its type alone selects the effect.
/// </summary>
public class SpawnParticleEntityEvent : Bolt.EntityEvent<SpawnParticleEntityEvent>
{
	public string particleId { get; set; }
	public Vector3 position { get; set; }
	public Quaternion rotation { get; set; }
}
public class SpawnBlastJumpParticleEntityEvent : Bolt.EntityEvent<SpawnBlastJumpParticleEntityEvent>
{
	public Vector3 position { get; set; }
	public Quaternion rotation { get; set; }
}
/// <summary>
/// The item id travels as a plain int. ItemPickupDodgeballEntityEvent below has no payload, so its
/// type is the whole message.
/// </summary>
public class ItemPickupEntityEvent : Bolt.EntityEvent<ItemPickupEntityEvent>
{
	public int itemId { get; set; }
}
public class ItemPickupDodgeballEntityEvent : Bolt.EntityEvent<ItemPickupDodgeballEntityEvent> { }
public class GamePlayerCommotionEntityEvent : Bolt.EntityEvent<GamePlayerCommotionEntityEvent>
{
	public int commotionId { get; set; }
	public bool lastDirection { get; set; }
}
/// <summary>
/// hit and hitPosition are separate fields, so when hit is false, hitPosition holds whatever the
/// sender set.
/// </summary>
public class GamePlayerSwingDrawLineEvent : Bolt.EntityEvent<GamePlayerSwingDrawLineEvent>
{
	public bool hit { get; set; }
	public Vector3 hitPosition { get; set; }
}
/// <summary>
/// Counterpart of IHealthAdjustHealthGlobalEvent that keeps only a damaged flag; the amount, the
/// attacker and the target travel on the global event.
/// </summary>
public class IHealthAdjustHealthViewEntityEvent : Bolt.EntityEvent<IHealthAdjustHealthViewEntityEvent>
{
	public bool damaged { get; set; }
}
/// <summary>
/// Neither view event carries fields; the attacker and the target are on IHittableHitEvent and
/// IStompableStompEvent.
/// </summary>
public class IHittableHitViewEntityEvent : Bolt.EntityEvent<IHittableHitViewEntityEvent> { }
public class IStompableStompViewEntityEvent : Bolt.EntityEvent<IStompableStompViewEntityEvent> { }

// Global events
public class RoundStartEvent : Bolt.GlobalEvent<RoundStartEvent> { }
/// <summary>
/// These round, grid, map, countdown and time-limit events carry no fields, so a receiver learns
/// only that the event was raised.
/// </summary>
public class RoundEndEvent : Bolt.GlobalEvent<RoundEndEvent> { }
public class RoundCleanupEvent : Bolt.GlobalEvent<RoundCleanupEvent> { }
public class RoundStartScreenEvent : Bolt.GlobalEvent<RoundStartScreenEvent> { }
public class DestroyGridEvent : Bolt.GlobalEvent<DestroyGridEvent> { }
public class PrepareForMapChange : Bolt.GlobalEvent<PrepareForMapChange> { }
public class LobbyCountdownEvent : Bolt.GlobalEvent<LobbyCountdownEvent> { }
public class GameManagerStartTimeLimitEvent : Bolt.GlobalEvent<GameManagerStartTimeLimitEvent> { }
/// <summary>
/// One bool covers both showing and hiding, so a single event type serves both.
/// </summary>
public class GameManagerShowClientStatus : Bolt.GlobalEvent<GameManagerShowClientStatus>
{
	public bool show { get; set; }
}
/// <summary>
/// The dead player is named twice, by playerMatchId and by targetEntity, while the attacker is only
/// an int id. ragdollForce is independent of position.
/// </summary>
public class GamePlayerDeathEvent : Bolt.GlobalEvent<GamePlayerDeathEvent>
{
	public int playerMatchId { get; set; }
	public int attackerId { get; set; }
	public int teamId { get; set; }
	public Vector3 position { get; set; }
	public BoltEntity targetEntity { get; set; }
	public Vector3 ragdollForce { get; set; }
}
public class GamePlayerBombExplodedEvent : Bolt.GlobalEvent<GamePlayerBombExplodedEvent>
{
	public int playerMatchId { get; set; }
	public Vector3 position { get; set; }
}
/// <summary>
/// healthDelta is a signed int, so one field can hold a rise or a fall. attackerTeamId travels
/// beside attackerId rather than being looked up by the receiver.
/// </summary>
public class IHealthAdjustHealthGlobalEvent : Bolt.GlobalEvent<IHealthAdjustHealthGlobalEvent>
{
	public int targetMatchId { get; set; }
	public BoltEntity targetEntity { get; set; }
	public int attackerId { get; set; }
	public int attackerTeamId { get; set; }
	public int healthDelta { get; set; }
	public Vector3 blastDirection { get; set; }
	public Vector3 targetPosition { get; set; }
}
public class IHittableHitEvent : Bolt.GlobalEvent<IHittableHitEvent>
{
	public BoltEntity targetEntity { get; set; }
	public int attackerId { get; set; }
}
public class IStompableStompEvent : Bolt.GlobalEvent<IStompableStompEvent>
{
	public BoltEntity targetEntity { get; set; }
	public int attackerId { get; set; }
}
public class IForceableAddForceEvent : Bolt.GlobalEvent<IForceableAddForceEvent>
{
	public BoltEntity entity { get; set; }
	public Vector3 force { get; set; }
	public bool reset { get; set; }
	/// <summary>
	/// forcerId and forcerMatchId are separate ints, and the timed variant below has both too, so
	/// senders fill each one.
	/// </summary>
	public int forcerId { get; set; }
	public int forcerMatchId { get; set; }
	public bool jump { get; set; }
	public bool resetState { get; set; }
}
/// <summary>
/// Timed variant: in place of a force vector it carries a position, a strength, a radius and an int
/// duration, and it keeps the same reset, jump, resetState and forcer fields.
/// </summary>
public class IForceableAddForceTimedEvent : Bolt.GlobalEvent<IForceableAddForceTimedEvent>
{
	public BoltEntity entity { get; set; }
	public Vector3 position { get; set; }
	public float forceStrength { get; set; }
	public int duration { get; set; }
	public float radiusSize { get; set; }
	public bool reset { get; set; }
	public int forcerId { get; set; }
	public int forcerMatchId { get; set; }
	public bool jump { get; set; }
	public bool resetState { get; set; }
}
public class IFreezableStartFreezeEvent : Bolt.GlobalEvent<IFreezableStartFreezeEvent>
{
	public BoltEntity targetEntity { get; set; }
	public int attackerId { get; set; }
}
public class ItemPickupGlobalEvent : Bolt.GlobalEvent<ItemPickupGlobalEvent>
{
	public BoltEntity entity { get; set; }
}
public class Swamp_PoisonPlantBurstEvent : Bolt.GlobalEvent<Swamp_PoisonPlantBurstEvent>
{
	public BoltEntity targetEntity { get; set; }
}
public class SpawnGamePlayerBombEvent : Bolt.GlobalEvent<SpawnGamePlayerBombEvent>
{
	public int playerMatchId { get; set; }
	public BoltEntity entity { get; set; }
	public Vector3 spawnPosition { get; set; }
}
public class ClientSpawnedGamePlayerEvent : Bolt.GlobalEvent<ClientSpawnedGamePlayerEvent>
{
	public int playerMatchId { get; set; }
}
public class LobbyPlayerRegisteredEvent : Bolt.GlobalEvent<LobbyPlayerRegisteredEvent>
{
	public int playerMatchId { get; set; }
	public BoltEntity entity { get; set; }
}
/// <summary>
/// teamId and lobbySlot travel together, the same pair that ILobbyPlayerState stores for each
/// player.
/// </summary>
public class LobbyPlayerSetTeamEvent : Bolt.GlobalEvent<LobbyPlayerSetTeamEvent>
{
	public int playerMatchId { get; set; }
	public int teamId { get; set; }
	public int lobbySlot { get; set; }
}
public class LobbyPlayerRequestTeamSwap : Bolt.GlobalEvent<LobbyPlayerRequestTeamSwap>
{
	public int playerMatchId { get; set; }
}
/// <summary>
/// achievementId is a bare int; nothing in these files maps it to a particular achievement.
/// </summary>
public class GrantPlayerAchievement : Bolt.GlobalEvent<GrantPlayerAchievement>
{
	public int playerMatchId { get; set; }
	public int achievementId { get; set; }
}
