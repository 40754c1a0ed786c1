/*
 * Drives the clan-war ship scene: it scatters random battle points (POBs), gives each war
 * participant a pooled ship, and reacts to model events for matches, battle ends and cancels by
 * sailing ships to a shared point or ending their fight. A player-state machine in
 * changeCurrentState feeds an Animator and the battle screen, and decides whether clicks work. A
 * click moves the player from waiting to an opponent search run through a static mediator. That
 * mediator and the static timeout task persist across controller instances, so a new controller
 * can replay a battle that finished meanwhile; clear resets them. Awake picks the war in battle
 * status before Start builds fleets from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using DarkTonic.MasterAudio;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Battle;
using Game.Clan.ClanWar;
using Game.ShipsBattle;
using GameGUI.Notification;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class ShipsBattleController : MonoBehaviour
{
	/// <summary>
	/// The player's own phase on this screen; changeCurrentState maps each value to Animator
	/// parameters, click availability and the screen's state string via ToString, so renaming a
	/// value changes what the screen receives.
	/// </summary>
	public enum ClanWarPlayerState
	{
		die,
		waiting,
		search_opponent,
		opponent_found,
		opponent_not_found,
		waiting_for_start_battle,
		under_attack,
		under_attack_in_battle
	}

	/// <summary>
	/// Match announced for the local attacker, held back until opponent_found so the ships only
	/// sail once the search result is shown.
	/// </summary>
	private class MatchData
	{
		public string friendId;
		public string foeId;
		public string attackerId;
	}
	
	private const string LogTag = "ShipsBattleController";
	
	private const string FriendsShipPoolName = "FriendsShips_Pool";
	private const string FoeShipPoolName = "FoesShips_Pool";

	/// <summary>
	/// Static so a mediator created by a search survives this controller being destroyed and
	/// recreated; Start and updateWarState read its battleResult and rivalId to restore the
	/// finished fight.
	/// </summary>
	private static GUIClanWarMediator _clanWarMediator;
    
	[SerializeField]
	private ShipRegionPresenter _shipRegionPresenter;
    
	private const string IsLiveParam = "IsLive";
	private const string IsUnderAttackParam = "IsUnderAttack";
	private const string IsUnderAttackInBattleParam = "IsUnderAttackInBattle";
    
	private const string SearchOpponentParam = "SearchOpponent";
	private const string OpponentFoundParam = "OpponentFound";
	private const string OpponentNotFoundParam = "OpponentNotFound";
	private const string WaitForBattleStartParam = "WaitForBattleStart";
	private const string WaitCompleteParam = "WaitComplete";

	private const float SearchTimeMin = 1.5f;
	private const float SearchTimeMax = 3.0f;
	
	/// <summary>
	/// Number of battle points generated in Start; each match takes one unused point.
	/// </summary>
	public int maximumPOBs = 60;
	[Range(0, 500)]
	public float POBsRange = 400;
	[Range(0, 500)]
	public float startPositionsRange = 150;
	/// <summary>
	/// Fraction of the half-range used as minimum spacing: with POBsRange 400 the half-range is
	/// 200, so a new point must sit at least 200 * 0.25 = 50 units from the existing ones.
	/// </summary>
	[Range(0, 1)]
	public float minimumRange = .25f;
	public Vector3 POBsStartCenter;
	public Vector3 friendsStartCenter;
	public Vector3 foesStartCenter;
	/// <summary>
	/// Distance from a battle point at which each of the two matched ships stops, on opposite
	/// sides.
	/// </summary>
	[Range(0, 30)] public float twoPointsRadius = 15;
	
	public Animator stateAnim;
	public GameGUI.ShipBattle shipBattleScreen;
	private Dictionary<string, Transform> _POBs = new Dictionary<string, Transform>();
	private Dictionary<string, Transform> _friendsFleet = new Dictionary<string, Transform>();
	private Dictionary<string, Transform> _foesFleet = new Dictionary<string, Transform>();
	private GameObject _friendsShipsPool;
	private GameObject _foesShipsPool;
	
	/// <summary>
	/// Keys of battle points already given to a match; entries are only added, so points stay taken
	/// for this controller's lifetime.
	/// </summary>
	private List<string> _usedPOBs = new List<string>();
	private ISchedulerTask _searchTask;
	private DateTime _lastSearchOponnentStarted;
	/// <summary>
	/// Forces at least one extra polling delay in onSearchComplete, even when the first reply
	/// arrives at once.
	/// </summary>
	private bool _isFirstSearch;
	
	private ClanWarPlayerState _currentState;
	/// <summary>
	/// Set by changeCurrentState; click ignores input while it is false.
	/// </summary>
	private bool _isClickActive;

	/// <summary>
	/// Static attack-time timeout that cancels a prepared battle; battleStarted and battleCancel
	/// remove it.
	/// </summary>
	private static ISchedulerTask _schedulerTask;
	private MatchData _matchData;
	private LazyInjection<ILog> _log = new LazyInjection<ILog>();
	private LazyInjection<IUsersLibrary> _usersLibrary = new LazyInjection<IUsersLibrary>();
	private LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();
	private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
	private LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
	private LazyInjection<IClanWarModel> _clanWarModel = new LazyInjection<IClanWarModel>();
	private string _warId;
	private BattleShip _playerShip;

	/// <summary>
	/// Takes the first war whose status is battle; if there is none, _warId stays null and is
	/// passed to initBattle as it is.
	/// </summary>
	private void Awake()
	{
		foreach (var war in _playerState.instance.state.clan.wars)
		{
			if (war.Value.status == ClanWarStatus.battle)
			{
				_warId = war.Key;
				break;
			}
		}
	}

	private void Start()
	{
		_friendsShipsPool = GameObject.Find(FriendsShipPoolName);
		_foesShipsPool = GameObject.Find(FoeShipPoolName);
		generatePOBs();
		
		_eventDispatcher.instance.addEventListener("profile_update", userUpdate);

		_clanWarModel.instance.onPlayersMatches += playersMatched;
		_clanWarModel.instance.onPlayerInBattle += playerInBattle;
		_clanWarModel.instance.onBattleEnd += battleFinished;
		_clanWarModel.instance.onBattleCancel += battleCancel;
		_clanWarModel.instance.onPlayersChange += playersCountChange;
		
		shipBattleScreen.onClick += click;
		_eventDispatcher.instance.addEventListener("open_prev_screen", onOpenPrevScreen);

		var usersData = _clanWarModel.instance.getPlayersData();
		// If the player's clan is the attacker, friends are the attacker clan's players and foes
		// the defender's, otherwise the reverse; the bool values decide which players get a
		// visible ship.
		var friends = _clanWarModel.instance.getPlayers(_playerState.instance.state.clan.id == _clanWarModel.instance.attackerClan ? _clanWarModel.instance.attackerClan : _clanWarModel.instance.defenderClan);
		var foes = _clanWarModel.instance.getPlayers(_playerState.instance.state.clan.id != _clanWarModel.instance.attackerClan ? _clanWarModel.instance.attackerClan : _clanWarModel.instance.defenderClan);
		// When a fought battle has a result, both fighters are forced visible so the finish
		// replayed in updateWarState has ships to act on.
		if (_clanWarMediator != null && _clanWarMediator.battleResult.HasValue)
		{
			if (friends.ContainsKey(_playerState.instance.id))
			{
				friends[_playerState.instance.id] = true;
			}

			if (foes.ContainsKey(_clanWarMediator.rivalId))
			{
				foes[_clanWarMediator.rivalId] = true;
			}
		}
		createFleets(_friendsShipsPool, _friendsFleet, friends, friendsStartCenter, 15);
		createFleets(_foesShipsPool, _foesFleet, foes, foesStartCenter, 15);
		
		_shipRegionPresenter.initLables(_friendsFleet, false);
		_shipRegionPresenter.initLables(_foesFleet, true);

		// Removing before adding keeps a single subscription if the handler is still attached;
		// clanWarDataReceived detaches itself after the first reply.
		_clanWarModel.instance.onClanDataReceived -= clanWarDataReceived;
		_clanWarModel.instance.onClanDataReceived += clanWarDataReceived;
		
		_clanWarModel.instance.getClanData();
		
		_shipRegionPresenter.init(_clanWarModel.instance.attackerClan == _playerState.instance.state.clan.id, () => _clanWarModel.instance.timeLeft);
		
		// The indexer throws if the model has no data for the local player.
		var currentUserData = usersData[_playerState.instance.id];
		
		// Initial state from server data: live 0 means die; an empty or "0" target means waiting;
		// otherwise the player is paired, either as the attacker waiting to start or as a defender
		// in battle or just under attack. isInitialState skips arming the attack timeout.
		changeCurrentState(currentUserData.live == 0 
			? ClanWarPlayerState.die 
			: string.IsNullOrEmpty(currentUserData.target) || currentUserData.target == "0"
				? ClanWarPlayerState.waiting
				: currentUserData.is_attacker == 1 
					? ClanWarPlayerState.waiting_for_start_battle 
					: currentUserData.on_battle == 1 
						? ClanWarPlayerState.under_attack_in_battle 
						: ClanWarPlayerState.under_attack, true);
		
		// The Initialized trigger is set one frame later, after the state parameters above.
		StartCoroutine(initState());
		
		updateWarState();
		playersCountChange(_clanWarModel.instance.friendPlayersCount, _clanWarModel.instance.foePlayersCount);

		// The camera starts 10 units left of and 30 units behind the player's ship, or the
		// friends' start center when the player got no ship.
		var position = _playerShip != null
			? new Data.Position4D(_playerShip.transform.position.x - 10,
				_playerShip.transform.position.y,
				_playerShip.transform.position.z - 30, 25)
			: new Data.Position4D(friendsStartCenter.x - 10, friendsStartCenter.y, friendsStartCenter.z - 30, 25);
		TheGame.ioc.getClass<ISceneObjects>().playerCamera.setPosition(position);
		TheGame.ioc.getClass<IGUINotificationAggregator>().seenNotifications(NotificationType.ClanWar);
	}

	private void clanWarDataReceived()
	{
		_clanWarModel.instance.onClanDataReceived -= clanWarDataReceived;
		_shipRegionPresenter.updateClanInfo(_clanWarModel.instance.attackerClan == _clanWarModel.instance.friendClanInfo.id, _clanWarModel.instance.friendClanInfo, _clanWarModel.instance.foeClanInfo);
	}

	private IEnumerator initState()
	{
		yield return null;
		stateAnim.SetTrigger("Initialized");
	}

	/// <summary>
	/// Detaches the model, dispatcher and ship handlers and cancels a pending search; the static
	/// mediator and timeout task are not touched here.
	/// </summary>
	private void OnDestroy()
	{
		_eventDispatcher.instance.removeEventListener("profile_update", userUpdate);
		_clanWarModel.instance.onPlayersMatches -= playersMatched;
		_clanWarModel.instance.onBattleEnd -= battleFinished;
		_clanWarModel.instance.onBattleCancel -= battleCancel;
		_clanWarModel.instance.onPlayersChange -= playersCountChange;
		_clanWarModel.instance.onPlayerInBattle -= playerInBattle;
		_eventDispatcher.instance.removeEventListener("open_prev_screen", onOpenPrevScreen);

		unsubscribeShips(_foesFleet);
		unsubscribeShips(_friendsFleet);
		if (_searchTask != null)
		{
			_scheduler.instance.remove(_searchTask);
			_searchTask = null;
		}
	}

	/// <summary>
	/// Clears the static mediator and timeout references that otherwise persist across controller
	/// instances; the scheduled task itself is not removed here.
	/// </summary>
	public static void clear()
	{
		_clanWarMediator = null;
		_schedulerTask = null;
	}

	/// <summary>
	/// Skips entries whose Transform compares as null, as Unity objects do once destroyed.
	/// </summary>
	private void unsubscribeShips(Dictionary<string, Transform> fleet)
	{
		if (fleet == null)
		{
			return;
		}
		foreach (var ship in fleet)
		{
			if (ship.Value != null)
			{
				ship.Value.GetComponent<BattleShip>().onShipStopped -= shipStoped;
				ship.Value.GetComponent<BattleShip>().onDestroyed -= shipDestroyed;
			}
		}
	}

	private void playersCountChange(int friendsCount, int foeCounts)
	{
		_shipRegionPresenter.updateUsersCount(friendsCount, foeCounts);
	}

	/// <summary>
	/// With a pending result, replays the match without animation and, half a second later, the
	/// finish; battleResult true makes the player the winner. Dropping the mediator afterwards
	/// makes this run once.
	/// </summary>
	private void updateWarState()
	{
		if (_clanWarMediator != null && _clanWarMediator.battleResult.HasValue)
		{
			playersMatched(_playerState.instance.id, _clanWarMediator.rivalId, _playerState.instance.id, false);
			StartCoroutine(initialFinished(_clanWarMediator.battleResult.Value ? _playerState.instance.id : _clanWarMediator.rivalId,
				_clanWarMediator.battleResult.Value ? _clanWarMediator.rivalId : _playerState.instance.id));
			_clanWarMediator = null;
		}
		_clanWarModel.instance.updateBattles();
	}

	private IEnumerator initialFinished(string winnerId, string looserId)
	{
		yield return new WaitForSecondsRealtime(.5f);
		battleFinished(winnerId, looserId, false);
	}
	
	/// <summary>
	/// When the local player attacks with animation, the match is stored and shown later by
	/// changeCurrentState(opponent_found); a local defender moves to under_attack.
	/// </summary>
	private void playersMatched(string friendID, string foeID, string attackerId, bool animate)
	{
		if (attackerId == _playerState.instance.id && animate)
		{
			_matchData = new MatchData {friendId = friendID, foeId = foeID, attackerId = attackerId};
			return;
		}
		matchTwoShips(friendID, foeID, attackerId, animate);
		if (friendID == _playerState.instance.id && animate)
		{
			changeCurrentState(ClanWarPlayerState.under_attack);
		}
	}

	private void playerInBattle()
	{
		changeCurrentState(ClanWarPlayerState.under_attack_in_battle);
	}

	/// <summary>
	/// Either id may be in either fleet, and only the attacker's side gets click as the region
	/// callback. Missing ships end the call silently, and a missing free point ends it after a log
	/// entry.
	/// </summary>
	private void matchTwoShips(string friendID, string foeID, string attackerId, bool animate)
	{
		Transform friend;
		if ((_friendsFleet.TryGetValue(friendID, out friend)
		     || _foesFleet.TryGetValue(friendID, out friend)))
		{
			Transform foe;
			if ((_friendsFleet.TryGetValue(foeID, out foe)
			     || _foesFleet.TryGetValue(foeID, out foe)))
			{
				var POB = getPOB(friend, foe);
				if(POB == null)
				{
					_log.instance.LogError(LogTag, "Can't find unoccupied POB");
					return;
				}

				BattleShip friendShip = friend.GetComponent<BattleShip>();
				friendShip.isAttacker = friendID == attackerId;
				BattleShip foeShip = foe.GetComponent<BattleShip>();
				foeShip.isAttacker = foeID == attackerId;
				
				if(friendID == attackerId)
				{
					_shipRegionPresenter.changeStateOnMatch(friendID, friend, foeID, foe, attackerId, POB, click);
				}
				else
				{
					_shipRegionPresenter.changeStateOnMatch(friendID, friend, foeID, foe, attackerId, POB, null);
				}
				
				sailToPOB(POB, friendShip, foeShip, animate);
			}
		}
	}

	/// <summary>
	/// friendAngle is 170 to 190 degrees, so the friend stops west of the point and the foe 180
	/// degrees opposite; at 180 with radius 15 they stop at x-15 and x+15, then z is pushed apart
	/// by another 3 to 6 units.
	/// </summary>
	private void sailToPOB(Transform POB, BattleShip friendShip, BattleShip foeShip, bool animate)
	{
		float radius = twoPointsRadius;
		var friendAngle = Random.Range(170f, 190f);
		var foeAngle = friendAngle - 180;
		var friendX = POB.position.x + radius * Mathf.Cos(friendAngle * Mathf.Deg2Rad);
		var friendZ = POB.position.z + radius * Mathf.Sin(friendAngle * Mathf.Deg2Rad);
		var foeX = POB.position.x + radius * Mathf.Cos(foeAngle * Mathf.Deg2Rad);
		var foeZ = POB.position.z + radius * Mathf.Sin(foeAngle * Mathf.Deg2Rad);
		
		var friendShipDestination = new Vector3(friendX, 0, friendZ - Random.Range(3f, 6f));
		var foeShipDestination = new Vector3(foeX, 0, foeZ + Random.Range(3f, 6f));
		
		// Look targets are vectors from a random spot near each start center to the point, with
		// the x offset mirrored for the two sides.
		var randomMovementPosition = Random.Range(-100f, 100f);
		var foeShipDestination1 = foesStartCenter + new Vector3(randomMovementPosition, 0, 0);
		var friendShipDestination1 = friendsStartCenter + new Vector3(-randomMovementPosition, 0, 0);
		var friendStartShipView = POB.position - friendShipDestination1;
		var foeStarShipView = POB.position - foeShipDestination1;
		// Animated ships steer to the spot and report onShipStopped on arrival; otherwise they are
		// placed directly, and the stop handling runs at once for the friend with isInitial true,
		// so no state change happens.
		if (animate)
		{
			friendShip.setDestination(friendShipDestination);
			foeShip.setDestination(foeShipDestination);
			friendShip.lookTarget = friendStartShipView;
			foeShip.lookTarget = foeStarShipView;
		}
		else
		{
			friendShip.setInitState(friendShipDestination, friendStartShipView);
			foeShip.setInitState(foeShipDestination, foeStarShipView);
			shipStopedWithInitial(friendShip, true);
		}
	}

	/// <summary>
	/// Both ships get the same first setBattleEnd flag that the winner gets in battleFinished. Only
	/// animated cancels that involve the local player return it to waiting, and every cancel stops
	/// all clan-war sounds.
	/// </summary>
	private void battleCancel(string attackerId, string defenderId, bool animate)
	{
		Transform attacker;
		if ((_friendsFleet.TryGetValue(attackerId, out attacker)
		     || _foesFleet.TryGetValue(attackerId, out attacker)))
		{
			attacker.GetComponent<BattleShip>().setBattleEnd(true, animate);
		}
		
		Transform defender;
		if ((_friendsFleet.TryGetValue(defenderId, out defender)
		     || _foesFleet.TryGetValue(defenderId, out defender)))
		{
			defender.GetComponent<BattleShip>().setBattleEnd(true, animate);
		}
		
		_shipRegionPresenter.afterShipBattleCancel(attackerId, defenderId);
		if (animate)
		{
			if (attackerId == _playerState.instance.id || defenderId == _playerState.instance.id)
			{
				changeCurrentState(ClanWarPlayerState.waiting);
			}
		}
		MasterAudio.StopAllOfSound("ClanWarSounds");
	}

	/// <summary>
	/// changeState is false for the finish replayed at startup, whose state already comes from
	/// server data.
	/// </summary>
	private void battleFinished(string winnerID, string looserID, bool changeState)
	{
		Transform winner;
		if ((_friendsFleet.TryGetValue(winnerID, out winner)
		     || _foesFleet.TryGetValue(winnerID, out winner)))
		{
			winner.GetComponent<BattleShip>().setBattleEnd(true, true);
		}
		
		Transform looser;
		if ((_friendsFleet.TryGetValue(looserID, out looser)
		     || _foesFleet.TryGetValue(looserID, out looser)))
		{
			looser.GetComponent<BattleShip>().setBattleEnd(false, true);
			AudioHelper.play3DSounds("ClanWarSounds","ship_drown", looser);
		}
		
		_shipRegionPresenter.afterShipBattleFinished(looserID);
		if (changeState)
		{
			if (winnerID == _playerState.instance.id)
			{
				changeCurrentState(ClanWarPlayerState.waiting);
			}
			if (looserID == _playerState.instance.id)
			{
				changeCurrentState(ClanWarPlayerState.die);
			}
		}
	}
	
	/// <summary>
	/// Takes the first unused point whose friend-to-foe distance ratio is within 0.75 to 1.25:
	/// distances 100 and 90 give 1.11 and pass, while 100 and 70 give 1.43 and are skipped. The
	/// last point in iteration is taken whenever unused, whatever its ratio. With no free point, a
	/// random key is picked and not marked used; null comes back when that indexing throws, as with
	/// no points at all.
	/// </summary>
	private Transform getPOB(Transform friend, Transform foe, bool withCondition = true)
	{
		int i = 0;
		foreach (var POB in _POBs)
		{
			i++;
			if (!_usedPOBs.Contains(POB.Key))
			{
				var friendDistance = Vector3.Distance(friend.position, POB.Value.position);
				var foeDistance = Vector3.Distance(foe.position, POB.Value.position);

				var ratio = friendDistance / foeDistance;
				if (i != _POBs.Count)
				{
					if (ratio > 1.25f || ratio < 0.75f)
					{
						continue;
					}
				}
				_usedPOBs.Add(POB.Key);
				return POB.Value;
			}
		}

		var keys = new List<string>(_POBs.Keys);
		try
		{
			return _POBs[keys[Random.Range(0, keys.Count - 1)]];
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Ships pair with users by enumeration order: users beyond the pool size get no ship, and a
	/// false value hides the pooled ship at that index. Only the first placed ship skips the
	/// spacing check. Each ship snaps to the nearest NavMesh point within 10 units, faces the POB
	/// center jittered on x and z by randomRotation, and its agent is warped there so it does not
	/// path from its old spot.
	/// </summary>
	private void createFleets(GameObject shipsPool, Dictionary<string, Transform> fleet, Dictionary<string, bool> users, Vector3 startCenter,
		float randomRotation)
	{
		BattleShip[] ships = shipsPool.GetComponentsInChildren<BattleShip>(true);
		var userIndex = -1;
		bool initial = true;
		foreach (var user in users)
		{
			userIndex++;
			if (ships.Length <= userIndex)
			{
				continue;
			}
			
			var ship = ships[userIndex].transform;
			if (!user.Value)
			{
				ship.gameObject.SetActive(false);
				continue;
			}
			string userID = user.Key;
			Vector3 newPersonalPosition = findNewPosition(startPositionsRange/2, startCenter, fleet, initial);
			
			NavMeshHit closestHit;
			NavMesh.SamplePosition(newPersonalPosition, out closestHit, 10, NavMesh.AllAreas);
			ship.position = closestHit.position;
			ship.GetComponent<GameGraphics.Buoyancy>().TargetOceanPos = new Vector2(ship.position.x, ship.position.z);
			Vector3 randomRotationVector = new Vector3(Random.Range(-randomRotation, randomRotation), 0, Random.Range(-randomRotation, randomRotation));
			ship.LookAt(randomRotationVector+POBsStartCenter);
			ship.gameObject.SetActive(true);
			NavMeshAgent shipAgent = ship.GetComponent<NavMeshAgent>();
			if (shipAgent != null)
			{
				shipAgent.Warp(ship.position);
			}
			
			ships[userIndex].shipID = userID;
			// Removing before adding keeps a reused pool ship to one subscription per handler.
			ships[userIndex].onShipStopped -= shipStoped;
			ships[userIndex].onShipStopped += shipStoped;
			ships[userIndex].onDestroyed -= shipDestroyed;
			ships[userIndex].onDestroyed += shipDestroyed;
			if (userID == _playerState.instance.id)
			{
				_playerShip = ships[userIndex];
			}

			fleet.Add(userID, ship);
			
			userUpdate(userID);

			initial = false;
		}
	}

	/// <summary>
	/// Names POB_1 to POB_n serve as the keys stored in _usedPOBs; the points are parented to this
	/// object.
	/// </summary>
	private void generatePOBs()
	{
		for (int i = 0; i < maximumPOBs; i++)
		{
			GameObject POB = new GameObject("POB_"+(i+1));
			POB.AddComponent<SceneObject>();
			POB.transform.position = findNewPosition(POBsRange/2, POBsStartCenter, _POBs);
			POB.transform.SetParent(transform);
			_POBs.Add(POB.gameObject.name, POB.transform);
		}
	}

	/// <summary>
	/// Makes up to 1000 random tries in a square of half-width range around the center, at height
	/// 5.3. A try is returned at once when initial, or when the scan reaches the last entry without
	/// finding one closer than range * minimumRange; after 1000 rejected tries Vector3.zero is
	/// returned.
	/// </summary>
	private Vector3 findNewPosition(float range, Vector3 initialPosition, Dictionary<string, Transform> dict, bool initial = false)
	{
		Vector3 newPosition = Vector3.zero;
		for (int i = 0; i < 1000; i++)
		{
			newPosition = new Vector3(Random.Range(-range, range) + initialPosition.x, 5.3f,
				Random.Range(-range, range) + initialPosition.z);
			if (initial)
			{
				return newPosition;
			}
			var j = 0;
			foreach (var POB in dict.Values)
			{
				var distance = Vector3.Distance(POB.position, newPosition);
				if (distance < range * minimumRange)
				{
					j = 0;
					break;
				}
				j++;
				if (j == dict.Count)
				{
					return newPosition;
				}
			}
		}		
		return Vector3.zero;
	}

	private void shipDestroyed(BattleShip ship)
	{
		ship.gameObject.SetActive(false);
	}

	private void shipStoped(BattleShip ship)
	{
		shipStopedWithInitial(ship);
	}
	
	/// <summary>
	/// Only the local attacker's ship gets a countdown label, built from the mediator's remaining
	/// prepare time and the war's attack time; other ships get -1 for both values.
	/// </summary>
	private void shipStopedWithInitial(BattleShip ship, bool isInitial = false)
	{
		AudioHelper.play3DSounds("ClanWarSounds", "battle", ship.transform);

		if (ship.shipID == _playerState.instance.id && ship.isAttacker)
		{
			if (!isInitial)
			{
				changeCurrentState(ClanWarPlayerState.waiting_for_start_battle);
			}

			_shipRegionPresenter.activateMatchLabel(ship.shipID, _clanWarMediator.prepareRemainTime,
				ClanGOHelper.playerClanData.war.attack_time);
		}
		else
		{
			_shipRegionPresenter.activateMatchLabel(ship.shipID, -1, -1);
		}
	}
	
	/// <summary>
	/// The dispatcher payload is the user id, and ToString turns it back into the string overload.
	/// </summary>
	private void userUpdate(object obj)
	{
		userUpdate(obj.ToString());
	}

	/// <summary>
	/// The local player always shows online; other users are updated only when the users library
	/// knows them.
	/// </summary>
	private void userUpdate(string userId)
	{
		if (userId == _playerState.instance.id)
		{
			changeShipOnline(userId, true);
		}
		else if (_usersLibrary.instance.users.users_info.ContainsKey(userId))
		{
			changeShipOnline(userId, 
				_usersLibrary.instance.getUserOnlineStatus(userId) == ProfileStatus.online);
		}
	}

	private void changeShipOnline(string userID, bool isOnline)
	{
		Transform ship;
		if ((_friendsFleet.TryGetValue(userID, out ship)
		     || _foesFleet.TryGetValue(userID, out ship)))
		{
			if (ship != null && ship.GetComponent<BattleShip>() != null)
			{
				ship.GetComponent<BattleShip>().setOnline(isOnline);
			}
		}
	}

 	private void searchBattle(object obj)
	{
		searchBattle();
	}
	
	/// <summary>
	/// Runs after the additionalTime delay set in changeCurrentState; creates a fresh mediator,
	/// stores it statically and starts matchmaking with onSearchComplete as the callback.
	/// </summary>
	private void searchBattle()
	{
		_lastSearchOponnentStarted = DateTime.Now;
		_isFirstSearch = true;
		_clanWarMediator = Core.IoCUtility.instantiateWithDependencies<GUIClanWarMediator>(TheGame.ioc);
		_clanWarMediator.initBattle(_warId, new BattleFlowParameters(), onSearchComplete);
		
		_clanWarMediator.onBattleStarted += battleStarted;
		_clanWarMediator.onPrepareClose += battleCancel;
	}

	/// <summary>
	/// this != null uses Unity's overloaded comparison, so the callback does nothing once the
	/// controller is destroyed.
	/// </summary>
	private void onSearchComplete(object a)
	{
		if (this != null)
		{
			onSearchComplete();
		}
	}

	/// <summary>
	/// Stops the attack-time timeout once the fight starts and resets the extra search delay set
	/// after a found opponent.
	/// </summary>
	private void battleStarted()
	{
		_clanWarMediator.onBattleStarted -= battleStarted;
		if (_schedulerTask != null)
		{
			TheGame.ioc.getClass<IScheduler>().remove(_schedulerTask);
		}

		_clanWarModel.instance.additionalTime = 0;
	}

	/// <summary>
	/// Runs on prepare-close and when the previous screen opens; drops the timeout and the
	/// mediator's battle subscription.
	/// </summary>
	private void battleCancel()
	{
		if (_schedulerTask != null)
		{
			TheGame.ioc.getClass<IScheduler>().remove(_schedulerTask);
			_schedulerTask = null;
		}

		if (_clanWarMediator != null)
		{
			_clanWarMediator.unsubscribeBattle();
		}
	}

	/// <summary>
	/// Keeps the search animation running for a while: the first reply, and any reply while the
	/// seconds part of the elapsed time is below SearchTimeMax, reschedules this check, and only a
	/// later one shows the result. A found opponent sets additionalTime to 10, which delays the
	/// next search.
	/// </summary>
	private void onSearchComplete()
	{
		if ((DateTime.Now - _lastSearchOponnentStarted).Seconds < SearchTimeMax || _isFirstSearch)
		{
			_scheduler.instance.schedule((int)Random.Range(SearchTimeMin, SearchTimeMax) * 1000, onSearchComplete);
			_isFirstSearch = false;
		}
		else
		{
			changeCurrentState(_clanWarMediator != null && _clanWarMediator.isBattleFound ? ClanWarPlayerState.opponent_found : ClanWarPlayerState.opponent_not_found);
			if (_clanWarMediator.isBattleFound)
			{
				_clanWarModel.instance.additionalTime = 10;
			}
		}
	}
	
	/// <summary>
	/// Branches set Animator parameters, click availability and timers for the new state. The state
	/// name goes to the battle screen and is stored last, so the branches still see the previous
	/// _currentState.
	/// </summary>
	private void changeCurrentState(ClanWarPlayerState newState, bool isInitialState = false)
	{
		if (newState == ClanWarPlayerState.die)
		{
			stateAnim.SetBool(IsLiveParam, false);
			stateAnim.SetBool(IsUnderAttackParam, false);
		}

		if (newState == ClanWarPlayerState.waiting)
		{
			_isClickActive = true;
			stateAnim.SetTrigger(WaitCompleteParam);
			stateAnim.SetBool(IsUnderAttackParam, false);
		}
        
		if (newState == ClanWarPlayerState.search_opponent)
		{
			_isClickActive = false;
			if (_searchTask != null)
			{
				_scheduler.instance.remove(_searchTask);
				_searchTask = null;
			}

			// The search starts after additionalTime seconds: 0 unless an opponent was found
			// before and no battle has started since.
			_searchTask = _scheduler.instance.schedule(_clanWarModel.instance.additionalTime * 1000, searchBattle);
			stateAnim.SetTrigger(SearchOpponentParam);
		}
		
		if (newState == ClanWarPlayerState.opponent_found)
		{
			_isClickActive = false;
			// Releases the match held back by playersMatched, so ships sail while the found
			// animation plays.
			if (_matchData != null)
			{
				matchTwoShips(_matchData.friendId, _matchData.foeId, _matchData.attackerId, true);
				_matchData = null;
			}
			// Unless restoring, arms a static timeout of the war's attack time that cancels the
			// battle through the mediator.
			if (!isInitialState)
			{
				_clanWarMediator.prepareEndTime =
					DateTime.Now.AddSeconds(ClanGOHelper.playerClanData.war.attack_time);
				if (_schedulerTask != null)
				{
					_scheduler.instance.remove(_schedulerTask);
					_schedulerTask = null;
				}

				_schedulerTask = _scheduler.instance.schedule(ClanGOHelper.playerClanData.war.attack_time * 1000,
					o =>
					{
						if (_clanWarMediator != null)
						{
							_clanWarMediator.cancelBattle();
						}
					});
			}

			stateAnim.SetTrigger(OpponentFoundParam);
		}

		if (newState == ClanWarPlayerState.opponent_not_found)
		{
			_isClickActive = false;
			// Returns to waiting after 3 seconds; this task is not stored, so nothing here removes
			// it.
			_scheduler.instance.schedule(3000, o => { changeCurrentState(ClanWarPlayerState.waiting); });
			stateAnim.SetTrigger(OpponentNotFoundParam);
		}
		
		if (newState == ClanWarPlayerState.waiting_for_start_battle)
		{
			_isClickActive = true;

			if (!isInitialState)
			{
				_clanWarMediator.prepareEndTime =
					DateTime.Now.AddSeconds(ClanGOHelper.playerClanData.war.attack_time);
				if (_schedulerTask != null)
				{
					_scheduler.instance.remove(_schedulerTask);
					_schedulerTask = null;
				}

				_schedulerTask = _scheduler.instance.schedule(ClanGOHelper.playerClanData.war.attack_time * 1000,
					o =>
					{
						if (_clanWarMediator != null)
						{
							_clanWarMediator.cancelBattle();
						}
					});
			}

			// Resetting WaitComplete clears that trigger if it is still set and not yet consumed,
			// so it cannot fire after this state's trigger.
			stateAnim.ResetTrigger(WaitCompleteParam);
			stateAnim.SetTrigger(WaitForBattleStartParam);

		}
		if (newState == ClanWarPlayerState.under_attack)
		{
			_isClickActive = false;
			if (_searchTask != null)
			{
				_scheduler.instance.remove(_searchTask);
				_searchTask = null;
			}

			stateAnim.SetBool(IsUnderAttackParam, true);
		}

		if (newState == ClanWarPlayerState.under_attack_in_battle)
		{
			_isClickActive = false;
			stateAnim.SetBool(IsUnderAttackParam, true);
			stateAnim.SetTrigger(IsUnderAttackInBattleParam);
		}

		shipBattleScreen.changeCurrentState(newState.ToString());
		
		_log.instance.LogFormat(LogTag, "Current state: {0}", newState);
		_currentState = newState;
	}
	
	/// <summary>
	/// The two checks run in sequence after the first may change _currentState; the new
	/// search_opponent state matches neither check, so one click does only one thing.
	/// </summary>
	private void click()
	{
		if (!_isClickActive)
		{
			return;
		}
		
		if (_currentState == ClanWarPlayerState.waiting)
		{
			changeCurrentState(ClanWarPlayerState.search_opponent);
		}
		
		if (_currentState == ClanWarPlayerState.waiting_for_start_battle && _clanWarMediator != null)
		{
			_clanWarMediator.showPrepare();
		}
	}

    private void OnDrawGizmos () {
	}

	private void onOpenPrevScreen(object a)
	{
		battleCancel();
	}
}
