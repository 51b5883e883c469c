// Bolt's generated listener bases: one virtual OnEvent overload per event of the project, over the stand-in's bases.
namespace Bolt
{
	/// <summary>
	/// Each entity event in Events.cs has one empty virtual overload here. A subclass overrides
	/// only the ones it handles, and every other event lands on a no-op. The overload is picked by
	/// the argument's compile-time type, so a new entity event needs its own overload before it can
	/// be handled through this class.
	/// </summary>
	public abstract class EntityEventListener<TState> : BoltInternal.EntityEventListenerBase<TState>
	{
		public virtual void OnEvent(PlaySFXEntityEvent evnt) { }
		public virtual void OnEvent(SpawnParticleEntityEvent evnt) { }
		public virtual void OnEvent(SpawnBlastJumpParticleEntityEvent evnt) { }
		public virtual void OnEvent(ItemPickupEntityEvent evnt) { }
		public virtual void OnEvent(ItemPickupDodgeballEntityEvent evnt) { }
		public virtual void OnEvent(GamePlayerCommotionEntityEvent evnt) { }
		public virtual void OnEvent(GamePlayerSwingDrawLineEvent evnt) { }
		public virtual void OnEvent(IHealthAdjustHealthViewEntityEvent evnt) { }
		public virtual void OnEvent(IHittableHitViewEntityEvent evnt) { }
		/// <summary>
		/// The IHittable and IStompable view overloads receive events with no fields, so overriding
		/// them only tells the listener that the event occurred.
		/// </summary>
		public virtual void OnEvent(IStompableStompViewEntityEvent evnt) { }
	}

	/// <summary>
	/// Same scheme for every global event class in Events.cs. Unlike
	/// EntityEventListener&lt;TState&gt;, this base takes no state type, and a listener that
	/// overrides nothing still compiles and ignores every event.
	/// </summary>
	public abstract class GlobalEventListener : BoltInternal.GlobalEventListenerBase
	{
		public virtual void OnEvent(RoundStartEvent evnt) { }
		public virtual void OnEvent(RoundEndEvent evnt) { }
		public virtual void OnEvent(RoundCleanupEvent evnt) { }
		public virtual void OnEvent(RoundStartScreenEvent evnt) { }
		public virtual void OnEvent(DestroyGridEvent evnt) { }
		public virtual void OnEvent(PrepareForMapChange evnt) { }
		public virtual void OnEvent(LobbyCountdownEvent evnt) { }
		public virtual void OnEvent(GameManagerStartTimeLimitEvent evnt) { }
		public virtual void OnEvent(GameManagerShowClientStatus evnt) { }
		public virtual void OnEvent(GamePlayerDeathEvent evnt) { }
		public virtual void OnEvent(GamePlayerBombExplodedEvent evnt) { }
		public virtual void OnEvent(IHealthAdjustHealthGlobalEvent evnt) { }
		public virtual void OnEvent(IHittableHitEvent evnt) { }
		public virtual void OnEvent(IStompableStompEvent evnt) { }
		public virtual void OnEvent(IForceableAddForceEvent evnt) { }
		public virtual void OnEvent(IForceableAddForceTimedEvent evnt) { }
		public virtual void OnEvent(IFreezableStartFreezeEvent evnt) { }
		public virtual void OnEvent(ItemPickupGlobalEvent evnt) { }
		public virtual void OnEvent(Swamp_PoisonPlantBurstEvent evnt) { }
		public virtual void OnEvent(SpawnGamePlayerBombEvent evnt) { }
		public virtual void OnEvent(ClientSpawnedGamePlayerEvent evnt) { }
		public virtual void OnEvent(LobbyPlayerRegisteredEvent evnt) { }
		public virtual void OnEvent(LobbyPlayerSetTeamEvent evnt) { }
		public virtual void OnEvent(LobbyPlayerRequestTeamSwap evnt) { }
		public virtual void OnEvent(GrantPlayerAchievement evnt) { }
	}
}
