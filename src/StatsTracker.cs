/*
 * Watches gameplay events and timers to decide when the local player earns Steam achievements or a
 * kill stat. Other code reports events by calling the public methods through the singleton
 * instance. Most checks unlock at once when Steam is initialized. Some keep state across calls: a
 * list of recently frozen players, a restartable ten-second airborne timer, a rolling count of
 * direct hits, and a per-round counter that is reset from the round end event.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace balmy
{
public class StatsTracker : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently woken component; callers reach the tracker only through
	/// it.
	/// </summary>
	[System.NonSerialized]
    public static StatsTracker instance;

	/// <summary>
	/// Match ids frozen within the last freezeDuration seconds; a player frozen twice appears
	/// twice, and each entry is removed by its own timer.
	/// </summary>
	List<int> frozenPlayers = new List<int>();
	const float freezeDuration = 1.75f;

	Coroutine airborneTimerRoutine;
	bool isInAirborneTimerRoutine;

	const float achAimbotTimelimit = 5f;
	const int achAimbotHitRequirement = 3;
	int achAimbotDirectHits;
	int achAlivenKickinCount;

	void Awake ()
	{
		instance = this;
	}
	void Start () 
	{
		EventManager.RoundEndEvent += OnRoundEnd;
	}

	void OnRoundEnd () 
	{
		AchAlivenKickinOnRoundEnd();
		AchAirborneOnRoundEnd();
	}

	/// <summary>
	/// Counts the kill and checks the ice breaker and ghost achievements for the attacker; an
	/// attacker id of -1 skips all of it.
	/// </summary>
	public void OnGamePlayerDeath (int _targetMatchId, int _attackerMatchId)
	{
		if (_attackerMatchId == -1) return; // in case of suicide deaths

		LobbyPlayer _lobbyPlayerAttacker 	= LobbyPlayerRegistry.instance.state.lobbyPlayers[_attackerMatchId].entity.GetComponent<LobbyPlayer>();
		int _attackerLocalId 				= _lobbyPlayerAttacker.token.playerLocalId;

		// this check is to prevent multiple clients of a local player that committed the kill entry adding kills 
		if (_lobbyPlayerAttacker.entity.isControllerOrOwner && _attackerLocalId == 0)
		{
			SteamStatsAndAchievements.instance.statPlayerKills++;
		}

		AchIceBreakerOnPlayerDeath(_targetMatchId, _attackerMatchId, _attackerLocalId);

		AchSpookyGhostDetection(_attackerMatchId, _lobbyPlayerAttacker);
	}

	public void AchSpookyGhostDetection (int _attackerMatchId, LobbyPlayer _attackerLobbyPlayer)
	{
		if (SteamManager.Initialized)
		{
			// spooky ghost achievement check
			if (LobbyPlayerRegistry.instance.state.lobbyPlayers[_attackerMatchId].gamePlayerState == (int)GamePlayerState.Bomb &&
				_attackerLobbyPlayer.entity.isControllerOrOwner &&
				_attackerLobbyPlayer.token.playerLocalId == 0)
			{
				SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_SPOOKYGHOST);
			}
		}
	}

	public void AchLickitySplitDetection (float _roundTime, int _playerMatchId)
	{
		LobbyPlayer _lobbyPlayer 	= LobbyPlayerRegistry.instance.state.lobbyPlayers[_playerMatchId].entity.GetComponent<LobbyPlayer>();
		int _playerLocalId 			= _lobbyPlayer.state.playerLocalId;

		// check for winning at under 10 seconds: Lickity Split
		// this is checked on the local client cause it is pre calculated already
		if (_roundTime <= 10 &&
		    _playerLocalId == 0 &&
		    SteamManager.Initialized)
		{
			// Instead of unlocking directly, sends a GrantPlayerAchievement event carrying the
			// player and achievement ids.
			GrantPlayerAchievement _event 	= GrantPlayerAchievement.Create();
			_event.playerMatchId 			= _playerMatchId;
			_event.achievementId 			= (int)Achievement.ACH_LICKITYSPLIT;
			_event.Send();
		}

	}

	public void AchTwoBirdsOneGiganticBombDetection ()
	{
		if (SteamManager.Initialized)
		{
			SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_TWOBIRDSONEGIGANTICBOMB);
		}
	}

	public void AchLuckyDrawDetection ()
	{
		if (SteamManager.Initialized)
		{
			SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_LUCKYDRAW);
		}
	}

	public void FrozePlayer (int _playerMatchId)
	{
		StartCoroutine(FreezeTimer(_playerMatchId));
	}

	void AchIceBreakerOnPlayerDeath (int _targetMatchId, int _attackerMatchId, int _attackerLocalId)
	{
		if (SteamManager.Initialized)
		{
			// Counts only if the target is still in frozenPlayers, meaning the kill came within
			// 1.75 seconds of FrozePlayer.
			if (_attackerLocalId == 0 && frozenPlayers.Contains(_targetMatchId))
			{
				SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_ICEBREAKER);
			}
		}
	}

	IEnumerator FreezeTimer (int _playerMatchId)
	{
		frozenPlayers.Add(_playerMatchId);

		float _time = 0f;
		// Adds up frame deltas, so the window follows scaled game time.
		while (_time < freezeDuration)
		{
			_time += Time.deltaTime;
			yield return null;
		}

		frozenPlayers.Remove(_playerMatchId);
	}

	void AchAirborneOnRoundEnd ()
	{
		StartAirborneTimer(false);
	}
	/// <summary>
	/// Any running timer is stopped first, so passing true restarts the ten seconds and false only
	/// cancels; round end calls this with false.
	/// </summary>
	public void StartAirborneTimer (bool _start)
	{
		if (isInAirborneTimerRoutine)
		{
			StopCoroutine(airborneTimerRoutine);
			isInAirborneTimerRoutine = false;
		}
		if (_start)
		{
			airborneTimerRoutine = StartCoroutine(AirborneTimerRoutine());
		}
	}
	IEnumerator AirborneTimerRoutine ()
	{
		isInAirborneTimerRoutine = true;
		yield return new WaitForSeconds (10f);
		if (SteamManager.Initialized)
		{
			SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_AIRBORNE);
		}
		isInAirborneTimerRoutine = false;
	}

	public void AchHoleIn1Detection ()
	{
		if (SteamManager.Initialized)
		{
			SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_HOLEIN1);
		}
	}

	public void AchCantDropThisDetection ()
	{
		if (SteamManager.Initialized)
		{
			SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_CANTDROPTHIS);
		}
	}

	/// <summary>
	/// Each hit adds one and schedules a removal five seconds later, so the count is the number of
	/// hits in the last five seconds. Hits at 0, 2 and 4 s give 3 and unlock the achievement; by 6
	/// s the first hit has expired.
	/// </summary>
	public void AchAimbotDirectHit ()
	{
		achAimbotDirectHits ++;
		StartCoroutine(AchAimbotRoutine());
		if (SteamManager.Initialized)
		{
			if (achAimbotDirectHits >= achAimbotHitRequirement)
			{
				SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_AIMBOT);
			}
		}
	}
	IEnumerator AchAimbotRoutine ()
	{
		yield return new WaitForSeconds(achAimbotTimelimit);
		achAimbotDirectHits --;
	}

	void AchAlivenKickinOnRoundEnd ()
	{
		achAlivenKickinCount = 0;
	}
	/// <summary>
	/// The count resets at each round end, so the second call within one round unlocks the
	/// achievement.
	/// </summary>
	public void AchAlivenKickinDetection ()
	{
		achAlivenKickinCount ++;
		if (SteamManager.Initialized)
		{
			if (achAlivenKickinCount >= 2)
			{
				SteamStatsAndAchievements.instance.UnlockAchievementId(Achievement.ACH_ALIVENKICKIN);
			}
		}
	}
}
}
