// The project's Bolt states, as Bolt generates them from the project's state definitions: an interface per state
// and a class that keeps its values on the stand-in's NetworkState (changes fire the AddCallback callbacks, X() fires OnX).
// Object properties and array elements are NetworkObjects; IBomb_*State extend IBombState (Bolt state inheritance).
using System;
using Bolt;
using UnityEngine;

// a teamScore element
public class TeamScore : NetworkObject
{
	/// <summary>
	/// Per-team score pair. scoreRound and scoreTotal are stored independently and nothing here
	/// adds one to the other, so code that awards points must write each value it means to change.
	/// </summary>
	public int scoreRound { get { return Get<int>(); } set { Set(value); } }
	public int scoreTotal { get { return Get<int>(); } set { Set(value); } }
}

// IGameManagerState.TeamSelectionObject
public class TeamSelection : NetworkObject
{
	/// <summary>
	/// The trigger method hands Fire a lambda, not the handler itself. The lambda reads
	/// OnTeamSelectionEnterTrigger when it runs, so the handler assigned at that moment is used,
	/// and the lambda yields null if none is assigned.
	/// </summary>
	public Action OnTeamSelectionEnterTrigger { get; set; } public void TeamSelectionEnterTrigger() { Fire(() => OnTeamSelectionEnterTrigger); }
	public Action OnTeamSelectionExitTrigger { get; set; } public void TeamSelectionExitTrigger() { Fire(() => OnTeamSelectionExitTrigger); }
}

// a lobbyPlayers element
public class LobbyPlayerSlot : NetworkObject
{
	/// <summary>
	/// One slot of the registry's six. slotFilled, isAlive, entity and gamePlayerState are
	/// independent values, so clearing or filling a slot means writing each of them.
	/// </summary>
	public BoltEntity entity { get { return Get<BoltEntity>(); } set { Set(value); } }
	public bool slotFilled { get { return Get<bool>(); } set { Set(value); } }
	public bool isAlive { get { return Get<bool>(); } set { Set(value); } }
	public int gamePlayerState { get { return Get<int>(); } set { Set(value); } }
}

// ILobbyPlayerState.matchStats
public class MatchStats : NetworkObject
{
	/// <summary>
	/// Per-player counters, reached as a child object through ILobbyPlayerState.matchStats. Each is
	/// a plain int that the caller writes; nothing here accumulates them.
	/// </summary>
	public int playerDamage { get { return Get<int>(); } set { Set(value); } }
	public int blocksDestroyed { get { return Get<int>(); } set { Set(value); } }
	public int itemsPickedUp { get { return Get<int>(); } set { Set(value); } }
}

/// <summary>
/// Several settings come in pairs: an int ...Setting beside a companion value (minPlayers,
/// maxPlayers, medalsForVictory, timeLimit, itemModifier, comebackSystemEnabled,
/// friendlyFireEnabled). Nothing in this state converts one into the other, so writers must keep
/// each pair consistent.
/// </summary>
public interface IGameManagerState : IState
{
	int gameState { get; set; }
	int gameMode { get; set; }
	int teamSetting { get; set; }
	int minPlayersSetting { get; set; }
	int minPlayers { get; set; }
	int maxPlayersSetting { get; set; }
	int maxPlayers { get; set; }
	int medalsForVictorySetting { get; set; }
	int medalsForVictory { get; set; }
	int timeLimitSetting { get; set; }
	/// <summary>
	/// timeLimit and timeLeft are floats while timeLimitSetting is an int. Nothing here counts
	/// timeLeft down; that is left to the code that writes it.
	/// </summary>
	float timeLimit { get; set; }
	float timeLeft { get; set; }
	int itemModifierSetting { get; set; }
	float itemModifier { get; set; }
	int itemSetSetting { get; set; }
	/// <summary>
	/// The [19] describes the 19 passed to Integers in GameManagerNetworkState, so valid indices
	/// run from 0 to 18.
	/// </summary>
	NetworkArray_Integer itemCountBase { get; } // [19]
	int environment { get; set; }
	int comebackSystemSetting { get; set; }
	bool comebackSystemEnabled { get; set; }
	int friendlyFireSetting { get; set; }
	bool friendlyFireEnabled { get; set; }
	string lobbyName { get; set; }
	int lobbyTypeSetting { get; set; }
	int hstpng { get; set; }
	/// <summary>
	/// Six TeamScore elements, indices 0 to 5, matching Objects&lt;TeamScore&gt;(6) below.
	/// </summary>
	NetworkArray_Objects<TeamScore> teamScore { get; } // [6]
	/// <summary>
	/// Get-only: the child object is reached, never replaced, and its triggers are fired on the
	/// returned object.
	/// </summary>
	TeamSelection TeamSelectionObject { get; }
}

/// <summary>
/// Each scalar property keeps no field of its own and goes through the base's Get&lt;T&gt; and Set.
/// The array and child properties call Integers, Objects or Child on every read rather than caching
/// a reference.
/// </summary>
public class GameManagerNetworkState : NetworkState, IGameManagerState
{
	public int gameState { get { return Get<int>(); } set { Set(value); } }
	public int gameMode { get { return Get<int>(); } set { Set(value); } }
	public int teamSetting { get { return Get<int>(); } set { Set(value); } }
	public int minPlayersSetting { get { return Get<int>(); } set { Set(value); } }
	public int minPlayers { get { return Get<int>(); } set { Set(value); } }
	public int maxPlayersSetting { get { return Get<int>(); } set { Set(value); } }
	public int maxPlayers { get { return Get<int>(); } set { Set(value); } }
	public int medalsForVictorySetting { get { return Get<int>(); } set { Set(value); } }
	public int medalsForVictory { get { return Get<int>(); } set { Set(value); } }
	public int timeLimitSetting { get { return Get<int>(); } set { Set(value); } }
	public float timeLimit { get { return Get<float>(); } set { Set(value); } }
	public float timeLeft { get { return Get<float>(); } set { Set(value); } }
	public int itemModifierSetting { get { return Get<int>(); } set { Set(value); } }
	public float itemModifier { get { return Get<float>(); } set { Set(value); } }
	public int itemSetSetting { get { return Get<int>(); } set { Set(value); } }
	/// <summary>
	/// A new count has to be written here, in the [19] note of IGameManagerState and at every index
	/// used against itemCountBase, since nothing ties these together.
	/// </summary>
	public NetworkArray_Integer itemCountBase { get { return Integers(19); } }
	public int environment { get { return Get<int>(); } set { Set(value); } }
	public int comebackSystemSetting { get { return Get<int>(); } set { Set(value); } }
	public bool comebackSystemEnabled { get { return Get<bool>(); } set { Set(value); } }
	public int friendlyFireSetting { get { return Get<int>(); } set { Set(value); } }
	public bool friendlyFireEnabled { get { return Get<bool>(); } set { Set(value); } }
	public string lobbyName { get { return Get<string>(); } set { Set(value); } }
	public int lobbyTypeSetting { get { return Get<int>(); } set { Set(value); } }
	public int hstpng { get { return Get<int>(); } set { Set(value); } }
	/// <summary>
	/// Fixed at six entries, the same size as the registry's lobbyPlayers array.
	/// </summary>
	public NetworkArray_Objects<TeamScore> teamScore { get { return Objects<TeamScore>(6); } }
	public TeamSelection TeamSelectionObject { get { return Child<TeamSelection>(); } }
}

public interface ILobbyPlayerRegistryState : IState
{
	/// <summary>
	/// Six slots. lobbyPlayerCount is stored separately and nothing here recounts the slots that
	/// have slotFilled set, so adding or removing a player means writing both the slot and the
	/// count.
	/// </summary>
	NetworkArray_Objects<LobbyPlayerSlot> lobbyPlayers { get; } // [6]
	int lobbyPlayerCount { get; set; }
}

public class LobbyPlayerRegistryNetworkState : NetworkState, ILobbyPlayerRegistryState
{
	/// <summary>
	/// Size 6, as the interface note states; indices 0 to 5.
	/// </summary>
	public NetworkArray_Objects<LobbyPlayerSlot> lobbyPlayers { get { return Objects<LobbyPlayerSlot>(6); } }
	public int lobbyPlayerCount { get { return Get<int>(); } set { Set(value); } }
}

/// <summary>
/// Holds two player ids, playerMatchId and playerLocalId, as separate ints, plus lobbySlot and
/// teamId, the pair that LobbyPlayerSetTeamEvent also carries.
/// </summary>
public interface ILobbyPlayerState : IState
{
	int playerMatchId { get; set; }
	int playerLocalId { get; set; }
	int lobbySlot { get; set; }
	int teamId { get; set; }
	string tag { get; set; }
	int clientGameState { get; set; }
	/// <summary>
	/// Each of the three skin parts is described three ways, by path, index and name. These nine
	/// values are independent, so changing a part means writing its path, index and name together.
	/// </summary>
	string skinBodyPath { get; set; }
	string skinHeadgearPath { get; set; }
	string skinCannonPath { get; set; }
	int skinBodyIndex { get; set; }
	int skinHeadgearIndex { get; set; }
	int skinCannonIndex { get; set; }
	string skinBodyName { get; set; }
	string skinHeadgearName { get; set; }
	string skinCannonName { get; set; }
	MatchStats matchStats { get; }
}

/// <summary>
/// Scalar values go through Get and Set. matchStats is the only child object and is fetched with
/// Child&lt;MatchStats&gt;() on each read.
/// </summary>
public class LobbyPlayerNetworkState : NetworkState, ILobbyPlayerState
{
	public int playerMatchId { get { return Get<int>(); } set { Set(value); } }
	public int playerLocalId { get { return Get<int>(); } set { Set(value); } }
	public int lobbySlot { get { return Get<int>(); } set { Set(value); } }
	public int teamId { get { return Get<int>(); } set { Set(value); } }
	public string tag { get { return Get<string>(); } set { Set(value); } }
	public int clientGameState { get { return Get<int>(); } set { Set(value); } }
	public string skinBodyPath { get { return Get<string>(); } set { Set(value); } }
	public string skinHeadgearPath { get { return Get<string>(); } set { Set(value); } }
	public string skinCannonPath { get { return Get<string>(); } set { Set(value); } }
	public int skinBodyIndex { get { return Get<int>(); } set { Set(value); } }
	public int skinHeadgearIndex { get { return Get<int>(); } set { Set(value); } }
	public int skinCannonIndex { get { return Get<int>(); } set { Set(value); } }
	public string skinBodyName { get { return Get<string>(); } set { Set(value); } }
	public string skinHeadgearName { get { return Get<string>(); } set { Set(value); } }
	public string skinCannonName { get { return Get<string>(); } set { Set(value); } }
	public MatchStats matchStats { get { return Child<MatchStats>(); } }
}

/// <summary>
/// Besides values, this state declares trigger pairs: a void method that fires, and an Action
/// property OnX that receives the call. The lowercase ones such as jump and roll follow the same
/// pattern as the ...Trigger ones.
/// </summary>
public interface IGamePlayerState : IState
{
	/// <summary>
	/// Both NetworkTransforms are get-only, so a state keeps the instances it was built with.
	/// position below is a separate Vector3 value and is not read from either transform.
	/// </summary>
	NetworkTransform transform { get; }
	NetworkTransform rotationTransform { get; }
	int playerMatchId { get; set; }
	int teamId { get; set; }
	int health { get; set; }
	float chargeRatio { get; set; }
	int dir { get; set; }
	bool directionFacing { get; set; }
	/// <summary>
	/// isAiming and aimDirection are stored independently, so clearing isAiming leaves aimDirection
	/// at its last written value.
	/// </summary>
	Vector3 aimDirection { get; set; }
	bool isAiming { get; set; }
	Vector3 position { get; set; }
	float h { get; set; }
	float v { get; set; }
	float rawXAbs { get; set; }
	float distanceToGround { get; set; }
	int bombTypeCurrent { get; set; }
	int hudBombCount { get; set; }
	float hudBombCooldown { get; set; }
	float blastJumpCooldown { get; set; }
	int specialCurrent { get; set; }
	float swingRatio { get; set; }
	/// <summary>
	/// diamondSkinIsActive is a stored flag, separate from the DiamondSkinEnterTrigger and
	/// DiamondSkinExitTrigger triggers. Firing a trigger does not change it here, so each is
	/// written on its own.
	/// </summary>
	bool diamondSkinIsActive { get; set; }
	/// <summary>
	/// Each trigger method only calls Fire on its own OnX handler; no trigger here changes a stored
	/// value.
	/// </summary>
	void AirborneEnterTrigger(); Action OnAirborneEnterTrigger { get; set; }
	void IdleRunEnterTrigger(); Action OnIdleRunEnterTrigger { get; set; }
	void WallSlideEnterTrigger(); Action OnWallSlideEnterTrigger { get; set; }
	void WallSlideExitTrigger(); Action OnWallSlideExitTrigger { get; set; }
	void DiamondSkinEnterTrigger(); Action OnDiamondSkinEnterTrigger { get; set; }
	void DiamondSkinExitTrigger(); Action OnDiamondSkinExitTrigger { get; set; }
	void ShrinkEnterTrigger(); Action OnShrinkEnterTrigger { get; set; }
	void ShrinkExitTrigger(); Action OnShrinkExitTrigger { get; set; }
	void FreezeEnterTrigger(); Action OnFreezeEnterTrigger { get; set; }
	void FreezeExitTrigger(); Action OnFreezeExitTrigger { get; set; }
	void FreezeStartEffectTrigger(); Action OnFreezeStartEffectTrigger { get; set; }
	void FreezeStopEffectTrigger(); Action OnFreezeStopEffectTrigger { get; set; }
	void PoisonEnterTrigger(); Action OnPoisonEnterTrigger { get; set; }
	void PoisonExitTrigger(); Action OnPoisonExitTrigger { get; set; }
	void PoisonDamageTrigger(); Action OnPoisonDamageTrigger { get; set; }
	void PassthroughEnterTrigger(); Action OnPassthroughEnterTrigger { get; set; }
	void PassthroughExitTrigger(); Action OnPassthroughExitTrigger { get; set; }
	void SpeedboostEnterTrigger(); Action OnSpeedboostEnterTrigger { get; set; }
	void SpeedboostExitTrigger(); Action OnSpeedboostExitTrigger { get; set; }
	void JumpboostEnterTrigger(); Action OnJumpboostEnterTrigger { get; set; }
	void JumpboostExitTrigger(); Action OnJumpboostExitTrigger { get; set; }
	void TeleportViewTrigger(); Action OnTeleportViewTrigger { get; set; }
	void ExplodeTrigger(); Action OnExplodeTrigger { get; set; }
	void LifelineEnterTrigger(); Action OnLifelineEnterTrigger { get; set; }
	void LifelineExitTrigger(); Action OnLifelineExitTrigger { get; set; }
	void LifelineSlamTrigger(); Action OnLifelineSlamTrigger { get; set; }
	void LifelineStartDockTrigger(); Action OnLifelineStartDockTrigger { get; set; }
	void LifelineStopDockTrigger(); Action OnLifelineStopDockTrigger { get; set; }
	void jump(); Action Onjump { get; set; }
	void roll(); Action Onroll { get; set; }
	void swing(); Action Onswing { get; set; }
	void wallJump(); Action OnwallJump { get; set; }
	void aimStart(); Action OnaimStart { get; set; }
	void aimEnd(); Action OnaimEnd { get; set; }
	void lifeline(); Action Onlifeline { get; set; }
	void swingJump(); Action OnswingJump { get; set; }
	void wallSlideStart(); Action OnwallSlideStart { get; set; }
	void wallSlideEnd(); Action OnwallSlideEnd { get; set; }
	void wormhole(); Action Onwormhole { get; set; }
	void wormholeEnd(); Action OnwormholeEnd { get; set; }
}

/// <summary>
/// The two transforms are created once per state object by their initializers and bypass Get/Set;
/// every other value is stored through the base. Each handler is a plain auto-property, so
/// assigning with = replaces the previous handler, while += combines delegates.
/// </summary>
public class GamePlayerNetworkState : NetworkState, IGamePlayerState
{
	public NetworkTransform transform { get; } = new NetworkTransform();
	public NetworkTransform rotationTransform { get; } = new NetworkTransform();
	public int playerMatchId { get { return Get<int>(); } set { Set(value); } }
	public int teamId { get { return Get<int>(); } set { Set(value); } }
	public int health { get { return Get<int>(); } set { Set(value); } }
	public float chargeRatio { get { return Get<float>(); } set { Set(value); } }
	public int dir { get { return Get<int>(); } set { Set(value); } }
	public bool directionFacing { get { return Get<bool>(); } set { Set(value); } }
	public Vector3 aimDirection { get { return Get<Vector3>(); } set { Set(value); } }
	public bool isAiming { get { return Get<bool>(); } set { Set(value); } }
	public Vector3 position { get { return Get<Vector3>(); } set { Set(value); } }
	public float h { get { return Get<float>(); } set { Set(value); } }
	public float v { get { return Get<float>(); } set { Set(value); } }
	public float rawXAbs { get { return Get<float>(); } set { Set(value); } }
	public float distanceToGround { get { return Get<float>(); } set { Set(value); } }
	public int bombTypeCurrent { get { return Get<int>(); } set { Set(value); } }
	public int hudBombCount { get { return Get<int>(); } set { Set(value); } }
	public float hudBombCooldown { get { return Get<float>(); } set { Set(value); } }
	public float blastJumpCooldown { get { return Get<float>(); } set { Set(value); } }
	public int specialCurrent { get { return Get<int>(); } set { Set(value); } }
	public float swingRatio { get { return Get<float>(); } set { Set(value); } }
	public bool diamondSkinIsActive { get { return Get<bool>(); } set { Set(value); } }
	/// <summary>
	/// Every trigger below repeats this shape: the On property stores the handler and the method
	/// passes Fire a lambda that reads it. Both halves implement interface members, so renaming one
	/// means renaming the matching member in IGamePlayerState.
	/// </summary>
	public Action OnAirborneEnterTrigger { get; set; } public void AirborneEnterTrigger() { Fire(() => OnAirborneEnterTrigger); }
	public Action OnIdleRunEnterTrigger { get; set; } public void IdleRunEnterTrigger() { Fire(() => OnIdleRunEnterTrigger); }
	public Action OnWallSlideEnterTrigger { get; set; } public void WallSlideEnterTrigger() { Fire(() => OnWallSlideEnterTrigger); }
	public Action OnWallSlideExitTrigger { get; set; } public void WallSlideExitTrigger() { Fire(() => OnWallSlideExitTrigger); }
	public Action OnDiamondSkinEnterTrigger { get; set; } public void DiamondSkinEnterTrigger() { Fire(() => OnDiamondSkinEnterTrigger); }
	public Action OnDiamondSkinExitTrigger { get; set; } public void DiamondSkinExitTrigger() { Fire(() => OnDiamondSkinExitTrigger); }
	public Action OnShrinkEnterTrigger { get; set; } public void ShrinkEnterTrigger() { Fire(() => OnShrinkEnterTrigger); }
	public Action OnShrinkExitTrigger { get; set; } public void ShrinkExitTrigger() { Fire(() => OnShrinkExitTrigger); }
	public Action OnFreezeEnterTrigger { get; set; } public void FreezeEnterTrigger() { Fire(() => OnFreezeEnterTrigger); }
	public Action OnFreezeExitTrigger { get; set; } public void FreezeExitTrigger() { Fire(() => OnFreezeExitTrigger); }
	public Action OnFreezeStartEffectTrigger { get; set; } public void FreezeStartEffectTrigger() { Fire(() => OnFreezeStartEffectTrigger); }
	public Action OnFreezeStopEffectTrigger { get; set; } public void FreezeStopEffectTrigger() { Fire(() => OnFreezeStopEffectTrigger); }
	public Action OnPoisonEnterTrigger { get; set; } public void PoisonEnterTrigger() { Fire(() => OnPoisonEnterTrigger); }
	public Action OnPoisonExitTrigger { get; set; } public void PoisonExitTrigger() { Fire(() => OnPoisonExitTrigger); }
	public Action OnPoisonDamageTrigger { get; set; } public void PoisonDamageTrigger() { Fire(() => OnPoisonDamageTrigger); }
	public Action OnPassthroughEnterTrigger { get; set; } public void PassthroughEnterTrigger() { Fire(() => OnPassthroughEnterTrigger); }
	public Action OnPassthroughExitTrigger { get; set; } public void PassthroughExitTrigger() { Fire(() => OnPassthroughExitTrigger); }
	public Action OnSpeedboostEnterTrigger { get; set; } public void SpeedboostEnterTrigger() { Fire(() => OnSpeedboostEnterTrigger); }
	public Action OnSpeedboostExitTrigger { get; set; } public void SpeedboostExitTrigger() { Fire(() => OnSpeedboostExitTrigger); }
	public Action OnJumpboostEnterTrigger { get; set; } public void JumpboostEnterTrigger() { Fire(() => OnJumpboostEnterTrigger); }
	public Action OnJumpboostExitTrigger { get; set; } public void JumpboostExitTrigger() { Fire(() => OnJumpboostExitTrigger); }
	public Action OnTeleportViewTrigger { get; set; } public void TeleportViewTrigger() { Fire(() => OnTeleportViewTrigger); }
	public Action OnExplodeTrigger { get; set; } public void ExplodeTrigger() { Fire(() => OnExplodeTrigger); }
	public Action OnLifelineEnterTrigger { get; set; } public void LifelineEnterTrigger() { Fire(() => OnLifelineEnterTrigger); }
	public Action OnLifelineExitTrigger { get; set; } public void LifelineExitTrigger() { Fire(() => OnLifelineExitTrigger); }
	public Action OnLifelineSlamTrigger { get; set; } public void LifelineSlamTrigger() { Fire(() => OnLifelineSlamTrigger); }
	public Action OnLifelineStartDockTrigger { get; set; } public void LifelineStartDockTrigger() { Fire(() => OnLifelineStartDockTrigger); }
	public Action OnLifelineStopDockTrigger { get; set; } public void LifelineStopDockTrigger() { Fire(() => OnLifelineStopDockTrigger); }
	/// <summary>
	/// The lowercase triggers differ from the ...Trigger ones only in naming. Each pairs a method x
	/// with a handler Onx, for example jump with Onjump.
	/// </summary>
	public Action Onjump { get; set; } public void jump() { Fire(() => Onjump); }
	public Action Onroll { get; set; } public void roll() { Fire(() => Onroll); }
	public Action Onswing { get; set; } public void swing() { Fire(() => Onswing); }
	public Action OnwallJump { get; set; } public void wallJump() { Fire(() => OnwallJump); }
	public Action OnaimStart { get; set; } public void aimStart() { Fire(() => OnaimStart); }
	public Action OnaimEnd { get; set; } public void aimEnd() { Fire(() => OnaimEnd); }
	public Action Onlifeline { get; set; } public void lifeline() { Fire(() => Onlifeline); }
	public Action OnswingJump { get; set; } public void swingJump() { Fire(() => OnswingJump); }
	public Action OnwallSlideStart { get; set; } public void wallSlideStart() { Fire(() => OnwallSlideStart); }
	public Action OnwallSlideEnd { get; set; } public void wallSlideEnd() { Fire(() => OnwallSlideEnd); }
	public Action Onwormhole { get; set; } public void wormhole() { Fire(() => Onwormhole); }
	public Action OnwormholeEnd { get; set; } public void wormholeEnd() { Fire(() => OnwormholeEnd); }
}

/// <summary>
/// Shares eight value names and types with IGamePlayerState (playerMatchId, teamId, health,
/// chargeRatio, hudBombCount, hudBombCooldown, bombTypeCurrent, specialCurrent), but it does not
/// extend it and has no transform or triggers. Code that reads these values from both kinds of
/// state must go through each interface separately.
/// </summary>
public interface IDroneState : IState
{
	int playerMatchId { get; set; }
	int teamId { get; set; }
	int health { get; set; }
	float chargeRatio { get; set; }
	int hudBombCount { get; set; }
	float hudBombCooldown { get; set; }
	int bombTypeCurrent { get; set; }
	int specialCurrent { get; set; }
}

public class DroneNetworkState : NetworkState, IDroneState
{
	public int playerMatchId { get { return Get<int>(); } set { Set(value); } }
	public int teamId { get { return Get<int>(); } set { Set(value); } }
	public int health { get { return Get<int>(); } set { Set(value); } }
	public float chargeRatio { get { return Get<float>(); } set { Set(value); } }
	public int hudBombCount { get { return Get<int>(); } set { Set(value); } }
	public float hudBombCooldown { get { return Get<float>(); } set { Set(value); } }
	public int bombTypeCurrent { get { return Get<int>(); } set { Set(value); } }
	public int specialCurrent { get { return Get<int>(); } set { Set(value); } }
}

/// <summary>
/// Base for the bomb states. Its transform and three triggers are inherited by every IBomb_*State,
/// so a handler written against IBombState works with each of them.
/// </summary>
public interface IBombState : IState
{
	NetworkTransform transform { get; }
	void ExplodeTrigger(); Action OnExplodeTrigger { get; set; }
	void WormholeEnterTrigger(); Action OnWormholeEnterTrigger { get; set; }
	void WormholeExitTrigger(); Action OnWormholeExitTrigger { get; set; }
}

/// <summary>
/// Unsealed; the four Bomb_*NetworkState classes below inherit its transform and trigger handlers,
/// and each adds only its own members.
/// </summary>
public class BombNetworkState : NetworkState, IBombState
{
	public NetworkTransform transform { get; } = new NetworkTransform();
	public Action OnExplodeTrigger { get; set; } public void ExplodeTrigger() { Fire(() => OnExplodeTrigger); }
	public Action OnWormholeEnterTrigger { get; set; } public void WormholeEnterTrigger() { Fire(() => OnWormholeEnterTrigger); }
	public Action OnWormholeExitTrigger { get; set; } public void WormholeExitTrigger() { Fire(() => OnWormholeExitTrigger); }
}

public interface IBomb_AirstrikeState : IBombState
{
	/// <summary>
	/// bombRotator is declared here and again in IBomb_HomingState, not in IBombState, so code that
	/// needs it must know which of the two interfaces it holds.
	/// </summary>
	NetworkTransform bombRotator { get; }
	void ImpactTrigger(); Action OnImpactTrigger { get; set; }
}

public class Bomb_AirstrikeNetworkState : BombNetworkState, IBomb_AirstrikeState
{
	/// <summary>
	/// Each airstrike state owns one more NetworkTransform beyond the inherited transform.
	/// </summary>
	public NetworkTransform bombRotator { get; } = new NetworkTransform();
	public Action OnImpactTrigger { get; set; } public void ImpactTrigger() { Fire(() => OnImpactTrigger); }
}

public interface IBomb_HomingState : IBombState
{
	NetworkTransform bombRotator { get; }
}

public class Bomb_HomingNetworkState : BombNetworkState, IBomb_HomingState
{
	/// <summary>
	/// Adds only a second transform, with no triggers or values.
	/// </summary>
	public NetworkTransform bombRotator { get; } = new NetworkTransform();
}

public interface IBomb_TurretState : IBombState
{
	/// <summary>
	/// Adds a LandTrigger on top of the inherited Explode and Wormhole triggers.
	/// </summary>
	void LandTrigger(); Action OnLandTrigger { get; set; }
}

public class Bomb_TurretNetworkState : BombNetworkState, IBomb_TurretState
{
	public Action OnLandTrigger { get; set; } public void LandTrigger() { Fire(() => OnLandTrigger); }
}

public interface IBomb_DodgeballState : IBombState
{
	/// <summary>
	/// bombState is a plain int with no enum attached here; its values are set by the code that
	/// uses it.
	/// </summary>
	int bombState { get; set; }
}

public class Bomb_DodgeballNetworkState : BombNetworkState, IBomb_DodgeballState
{
	public int bombState { get { return Get<int>(); } set { Set(value); } }
}

public interface IItemState : IState
{
	/// <summary>
	/// Item states declare only a transform.
	/// </summary>
	NetworkTransform transform { get; }
}

public class ItemNetworkState : NetworkState, IItemState
{
	public NetworkTransform transform { get; } = new NetworkTransform();
}

public interface IDesert_SandWormState : IState
{
	NetworkTransform transform { get; }
	NetworkTransform rotationTransform { get; }
	/// <summary>
	/// isLunging is a stored flag, independent of LungeEnterTrigger, LungeExitTrigger and lunge.
	/// Firing those changes no value here, so the flag is written separately.
	/// </summary>
	bool isAlive { get; set; }
	bool isLunging { get; set; }
	float distanceToGround { get; set; }
	/// <summary>
	/// velocityY and distanceToGround are plain floats stored beside the transforms rather than
	/// computed from them.
	/// </summary>
	float velocityY { get; set; }
	void LungeEnterTrigger(); Action OnLungeEnterTrigger { get; set; }
	void LungeExitTrigger(); Action OnLungeExitTrigger { get; set; }
	void LungeDamageViewTrigger(); Action OnLungeDamageViewTrigger { get; set; }
	void lunge(); Action Onlunge { get; set; }
}

public class Desert_SandWormNetworkState : NetworkState, IDesert_SandWormState
{
	/// <summary>
	/// Both transforms are fixed per state object, as in GamePlayerNetworkState.
	/// </summary>
	public NetworkTransform transform { get; } = new NetworkTransform();
	public NetworkTransform rotationTransform { get; } = new NetworkTransform();
	public bool isAlive { get { return Get<bool>(); } set { Set(value); } }
	public bool isLunging { get { return Get<bool>(); } set { Set(value); } }
	public float distanceToGround { get { return Get<float>(); } set { Set(value); } }
	public float velocityY { get { return Get<float>(); } set { Set(value); } }
	public Action OnLungeEnterTrigger { get; set; } public void LungeEnterTrigger() { Fire(() => OnLungeEnterTrigger); }
	public Action OnLungeExitTrigger { get; set; } public void LungeExitTrigger() { Fire(() => OnLungeExitTrigger); }
	public Action OnLungeDamageViewTrigger { get; set; } public void LungeDamageViewTrigger() { Fire(() => OnLungeDamageViewTrigger); }
	public Action Onlunge { get; set; } public void lunge() { Fire(() => Onlunge); }
}

public interface ISwamp_FlyState : IState
{
	/// <summary>
	/// Transforms only; a fly's state carries no values or triggers.
	/// </summary>
	NetworkTransform transform { get; }
	NetworkTransform rotationTransform { get; }
}

public class Swamp_FlyNetworkState : NetworkState, ISwamp_FlyState
{
	public NetworkTransform transform { get; } = new NetworkTransform();
	public NetworkTransform rotationTransform { get; } = new NetworkTransform();
}

/// <summary>
/// Declares no members of its own, and the class below is empty too, so this state offers only what
/// IState itself declares.
/// </summary>
public interface ISwamp_ManagerState : IState
{
}

public class Swamp_ManagerNetworkState : NetworkState, ISwamp_ManagerState
{
}

/// <summary>
/// Empty, like ISwamp_ManagerState.
/// </summary>
public interface ISwamp_PoisonPlantState : IState
{
}

public class Swamp_PoisonPlantNetworkState : NetworkState, ISwamp_PoisonPlantState
{
}

public interface IVolcano_VolcanoState : IState
{
	/// <summary>
	/// A single trigger with no stored values, so an eruption is signalled only through
	/// OnEruptEnterTrigger.
	/// </summary>
	void EruptEnterTrigger(); Action OnEruptEnterTrigger { get; set; }
}

public class Volcano_VolcanoNetworkState : NetworkState, IVolcano_VolcanoState
{
	public Action OnEruptEnterTrigger { get; set; } public void EruptEnterTrigger() { Fire(() => OnEruptEnterTrigger); }
}
