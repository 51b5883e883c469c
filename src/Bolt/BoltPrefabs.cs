// Bolt's generated prefab ids of the project. Each id is tied to the path (the prefab's name) under which the host
// builds the prefab and registers it with BoltNetwork.RegisterPrefab(id, prefab). The items follow ItemId's order (ItemId.cs).
using System.Collections.Generic;
using Bolt;

/// <summary>
/// Each field initializer below calls Id, so paths is filled in declaration order by the time the
/// class's fields are first read.
/// </summary>
public static class BoltPrefabs
{
	/// <summary>
	/// Declared before the ids because static initializers run in text order. Placed after them, it
	/// would still be null when Id first writes to it.
	/// </summary>
	public static readonly Dictionary<PrefabId, string> paths = new Dictionary<PrefabId, string>();

	/// <summary>
	/// Values run from 1 upward. Each path is the name a prefab root must have in its layout for
	/// Builder.Prefabs to register it under this id.
	/// </summary>
	public static readonly PrefabId GameManager = Id(1, "GameManager");
	public static readonly PrefabId LobbyPlayerRegistry = Id(2, "LobbyPlayerRegistry");
	public static readonly PrefabId LobbyPlayer = Id(3, "LobbyPlayer");
	public static readonly PrefabId GamePlayer = Id(4, "GamePlayer");
	public static readonly PrefabId GamePlayer_Target = Id(5, "GamePlayer_Target");
	public static readonly PrefabId GamePlayer_Bomb = Id(6, "GamePlayer_Bomb");
	/// <summary>
	/// Scenes.Register builds the Drone layout and gives each of its roots the behaviour tree from
	/// DroneTree.Build.
	/// </summary>
	public static readonly PrefabId Drone = Id(7, "Drone");
	public static readonly PrefabId Bomb_Default = Id(8, "Bomb_Default");
	public static readonly PrefabId Bomb_BigBom = Id(9, "Bomb_BigBom");
	public static readonly PrefabId Bomb_Bouncy = Id(10, "Bomb_Bouncy");
	public static readonly PrefabId Bomb_Freeze = Id(11, "Bomb_Freeze");
	public static readonly PrefabId Bomb_Poison = Id(12, "Bomb_Poison");
	public static readonly PrefabId Bomb_Push = Id(13, "Bomb_Push");
	public static readonly PrefabId Bomb_Teleport = Id(14, "Bomb_Teleport");
	public static readonly PrefabId Bomb_Vortex = Id(15, "Bomb_Vortex");
	public static readonly PrefabId Bomb_AirstrikeMissile = Id(16, "Bomb_AirstrikeMissile");
	public static readonly PrefabId Bomb_Airstrike = Id(17, "Bomb_Airstrike");
	public static readonly PrefabId Bomb_Homing = Id(18, "Bomb_Homing");
	public static readonly PrefabId Bomb_Turret = Id(19, "Bomb_Turret");
	public static readonly PrefabId Bomb_Dodgeball = Id(20, "Bomb_Dodgeball");
	public static readonly PrefabId Swamp_Fly = Id(21, "Swamp_Fly");
	public static readonly PrefabId Swamp_PoisonPlant = Id(22, "Swamp_PoisonPlant");
	public static readonly PrefabId Item_BombStandard = Id(23, "Item_BombStandard");
	public static readonly PrefabId Item_BombStickyStandard = Id(24, "Item_BombStickyStandard");
	public static readonly PrefabId Item_BombStickySuper = Id(25, "Item_BombStickySuper");
	public static readonly PrefabId Item_BombWormhole = Id(26, "Item_BombWormhole");
	public static readonly PrefabId Item_BonusRolling = Id(27, "Item_BonusRolling");
	public static readonly PrefabId Item_BonusBlastbilize = Id(28, "Item_BonusBlastbilize");
	public static readonly PrefabId Item_BlastRadiusIncrease = Id(29, "Item_BlastRadiusIncrease");
	public static readonly PrefabId Item_BonusFullSend = Id(30, "Item_BonusFullSend");
	public static readonly PrefabId Item_BombStandardSuper = Id(31, "Item_BombStandardSuper");
	public static readonly PrefabId Item_BonusLifeline = Id(32, "Item_BonusLifeline");
	public static readonly PrefabId Item_BombLifesteal = Id(33, "Item_BombLifesteal");
	public static readonly PrefabId Item_BonusLockOn = Id(34, "Item_BonusLockOn");
	public static readonly PrefabId Item_ItemLifeup = Id(35, "Item_ItemLifeup");
	public static readonly PrefabId Item_BombNemesis = Id(36, "Item_BombNemesis");
	public static readonly PrefabId Item_BombMirage = Id(37, "Item_BombMirage");
	public static readonly PrefabId Item_BombSinker = Id(38, "Item_BombSinker");
	public static readonly PrefabId Item_BonusWallstomp = Id(39, "Item_BonusWallstomp");
	public static readonly PrefabId Item_BombShrink = Id(40, "Item_BombShrink");
	public static readonly PrefabId Item_BonusDiamondskin = Id(41, "Item_BonusDiamondskin");
	public static readonly PrefabId Item_Giftbox = Id(42, "Item_Giftbox");

	/// <summary>
	/// Makes the id from its number and records its path through the indexer, so an id equal to an
	/// earlier one replaces that path rather than throwing.
	/// </summary>
	static PrefabId Id(int _value, string _path)
	{
		PrefabId id = new PrefabId(_value);
		paths[id] = _path;
		// Returned so each field holds the same id that keys its path.
		return id;
	}
}
