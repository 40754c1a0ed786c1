/*
 * Runs a tournament battle against one opponent, on top of a timer-based battle mediator. The
 * constructor wraps the player's tournament data and requests a battle preview. The preview
 * callback records both players' places and opens the prepare screen. While that screen is open,
 * tournament changes lock or unlock the battle button and cancel the battle if the tournament has
 * finished. Once the battle starts, only the finish check stays subscribed. After the battle,
 * `onBattleEndReceived` waits for the next tournament update, because the attacker's new place is
 * read from it. Repeat builds a new mediator with the same tournament and opponent.
 */
using Core;
using Data.GameObjects;
using Data.GameObjects.Tournament;
using Data.Server.Battle;
using Game;
using Game.Battle;
using Game.PvP.Tournaments;
using GameGUI;
using GameGUI.Windows;
using GameGUI.Windows.Tournament;
using Server;
using Server.Auxiliary;
using System;
using Game.Auxiliary;
using Game.Stat;


public class GUIPVPMediator : GUITimerBattleMediator
{
	private const String LogTag = "GUIPVPMediator";

	private readonly ISimpleLibrary<TournamentTemplate> _tournamentsLibrary;

	private readonly ITournamentModel _tournamentModel;
	private readonly IPlayerState _playerState;
	private readonly IServer _server;

	private readonly String _tourId;
	private readonly String _userId;
	private readonly String _tournamentIdent;

	private Boolean _waitForTournamentUpdate;
	private Int32 _defenderPlace;

	private Action _onBattleStarted;

	private TournamentWrapper _tournamentWrapper;

	/// <summary>
	/// Returns 0 without a wrapper; otherwise the wrapper's end time goes through the base helper
	/// for server time.
	/// </summary>
	protected override Int32 _timeLeft
	{
		get
		{
			if (_tournamentWrapper == null)
			{
				return 0;
			}

			var endTime = (Int32) _tournamentWrapper.timeEnd;
			return getTimeLeftForServerTime(endTime);
		}
	}

	protected override String _timeConfirmLocalization
	{
		get { return ("pvp/tournament/time_warning"); }
	}

	protected override BattleType battleType
	{
		get { return BattleType.Tournament; }
	}

	protected override String serverBattleType
	{
		get { return "tour"; }
	}

	public GUIPVPMediator(ILog log,
		IGameModel gameModel,
		IGUIManager guiManager,
		IGOHeroFactory heroFactory,
		ISimpleLibrary<TournamentTemplate> tournamentsLibrary,
		ITournamentModel tournamentModel,
		IPlayerState playerState,
		IServer server,
		String tourId, String encounterId, String tournamentIdent,
		BattleFlowParameters battleParameters) : base(log, gameModel, guiManager, heroFactory)
	{
		_tourId = tourId;
		// The `encounterId` argument is stored as the opponent's user id, which is sent as
		// `enemy_id` and used for place lookups.
		_userId = encounterId;
		_tournamentIdent = tournamentIdent;
		_parameters = battleParameters;
		_tournamentsLibrary = tournamentsLibrary;
		_tournamentModel = tournamentModel;
		_playerState = playerState;
		_server = server;

		var tourList = _playerState.state.tournaments;
		var tour = tourList.getAllData(_tourId);

		_tournamentWrapper = new TournamentWrapper(_tourId, tour, _tournamentsLibrary.itemById(_tourId));

		battleStarted();
	}

	public void init(Action onBattleStarted)
	{
		_onBattleStarted = onBattleStarted;
	}

	protected override String getArena()
	{
		var battleArenas = Enum.GetNames(typeof(BattleArena));
		// Drops `Intro`, `GoldCave` and any arena name containing "Landmark" or "All", then picks
		// one of the rest at random.
		var battleArenasForPlayer = Array.FindAll(battleArenas, arena => arena != nameof(BattleArena.Intro) && arena != nameof(BattleArena.GoldCave) && !arena.Contains("Landmark") && !arena.Contains("All"));
		return battleArenasForPlayer[new Random(DateTime.Now.Millisecond).Next(battleArenasForPlayer.Length)];
	}

	private void battleStarted()
	{
		requestBattle(
			new SMBattlePreviewParams
			{
				ident = _tourId,
				enemy_id = _userId
			},
			(userMessage) =>
			{
				if (_tournamentWrapper == null)
				{
					_log.LogErrorFormat(LogTag, "Can't find tournament {0}!", _tourId);
					return;
				}

				UserWrapper attacker = getUserById(_server.userId);
				UserWrapper defender = getUserById(_userId);

				// The defender's place is kept for after the battle, when a win gives it to the
				// attacker.
				_defenderPlace = defender.place;

				_battleResult.tournamentResult = new TournamentResult
				{
					attackerPlaceBeforeBattle = attacker.place,
					defenderPlaceBeforeBattle = defender.place
				};
                
                showPrepareScreen();
			}
		);
	}

	protected override void showPrepareScreen()
	{
		base.showPrepareScreen();
		// Both handlers are added on each prepare screen; `onPrepareClosed` or `battlePrepared`
		// removes them again.
		_tournamentModel.onTournamentChange += updateStatus;
        _tournamentModel.onTournamentChange += checkTournamentFinished;
		// Calling this once here sets the button state at once instead of waiting for the first
		// tournament change.
		updateStatus();
	}

	protected override void onPrepareClosed()
	{
		base.onPrepareClosed();
		_tournamentModel.onTournamentChange -= updateStatus;
		_tournamentModel.onTournamentChange -= checkTournamentFinished;
	}

	protected override void startBattle(BattleScreen screen)
	{
		base.startBattle(screen);
		_onBattleStarted?.Invoke();
	}

	protected override void autoBattle(bool isDebug)
	{
		// With no enemy heroes, a message is shown instead of running the auto battle.
		if (_enemies == null || _enemies.Count == 0)
		{
			MessageBoxWindow.showMessage(String.Format("Enemy {0} doesn't have heroes in team!", _userId));
		}
		else
		{
			base.autoBattle(isDebug);
		}
	}

	protected override void battlePrepared()
	{
		// A tournament that is no longer active stops the start here, with a message and no server
		// request.
		if (_playerState.state.tournaments.tournamentActive(_tourId) == false)
		{
			MessageBoxWindow.showMessage("pvp/tournament/message/over_message");
			return;
		}

		if (_enemies == null || _enemies.Count == 0)
		{
			MessageBoxWindow.showError(String.Format("Enemy {0} doesn't have heroes in team!", _userId));
			return;
		}

		_battleResult.heroesBeforeBattle = heroesCopy(_playerState.state.heroes.team);
		_battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
		// `updateStatus` is no longer needed once the battle starts. Removing
		// `checkTournamentFinished` before re-adding it avoids doubling the copy added by
		// `showPrepareScreen`.
		_tournamentModel.onTournamentChange -= updateStatus;
		_tournamentModel.onTournamentChange -= checkTournamentFinished;
		_tournamentModel.onTournamentChange += checkTournamentFinished;
	}

	protected override void onBattleEnd()
	{
		base.onBattleEnd();
		_tournamentModel.onTournamentChange -= checkTournamentFinished;
		_tournamentModel.onTournamentChange -= tournamentUpdated;
		// The same remove-then-add pattern keeps a single `tournamentUpdated` handler waiting for
		// the post-battle update.
		_tournamentModel.onTournamentChange += tournamentUpdated;
		_waitForTournamentUpdate = true;
		// This callback does not raise `onBattleEndReceived`; `tournamentUpdated` does that once
		// the tournament data changes.
		_battleServer.sendFinishBattle(_battleResult,
			(result) =>
			{
				_battleResult.rewards = result.recompense;
				_battleResult.resultRecompense = result;
               
				_battleResult.resultDataReceived = true;
			}
		);
	}

	private void tournamentUpdated()
	{
		// The handler removes itself, so only the first tournament change after the battle
		// finalises the result.
		_tournamentModel.onTournamentChange -= tournamentUpdated;

		var me = getUserById(_server.userId);

		// On a win, the attacker takes the defender's pre-battle place: attacker 10 beating
		// defender 4 gives 4. On a loss, the attacker's current place is read from the updated
		// tournament.
		_battleResult.tournamentResult.attackerPlaceAfterBattle = _battleResult.isWin ? _defenderPlace : me.place;

		onBattleEndReceived?.Invoke();
	}

	protected override void showBattleEndDialogInner()
	{
		base.showBattleEndDialogInner();
		var end = IoCHelper.instantiate<BattleEndPresenter>();

		end.show(_parameters, _battleResult, getBattleEndMode(_battleResult), _battleResult.resultRecompense);
		end.onClose += dialogClosed;
		end.onRepeat += () =>
		{
			end.onClose -= dialogClosed;
			end.close();
			// Repeat opens a new mediator with the same tournament, opponent, ident and parameters
			// after detaching the close handler.
			IoCUtility.instantiateWithDependencies<GUIPVPMediator>(TheGame.ioc, _tourId, _userId, _tournamentIdent, _parameters);
		};
	}

	private BattleEndMode getBattleEndMode(BattleResult battleResult)
	{
		return BattleEndMode.Continue;
	}

	protected override RecompenseHelper getBattlePrice()
	{
		return new RecompenseHelper();
	}

	private UserWrapper getUserById(String userId)
	{
		var tourList = _playerState.state.tournaments;
		var tour = tourList.getAllData(_tourId);
		// Returns null when the player state holds no data for this tournament.
		if (tour != null)
		{
			return tour.userWrapped(_server.userId, userId);
		}

		return null;
	}

	private void updateStatus()
	{
		// When the prepare presenter is gone or not loaded, the handler unsubscribes itself and
		// does nothing more.
		if (_preparePresenter == null || _preparePresenter.loaded == false)
		{
			_tournamentModel.onTournamentChange -= updateStatus;
			return;
		}

		UserWrapper enemy = getUserById(_userId);
		// The battle button is locked when the opponent is missing or not attackable, and unlocked
		// otherwise.
		if (enemy == null || enemy.isAttackable == false)
		{
			_preparePresenter.lockMe("dialog/general/button/battle_unavailable", LockReason.Error);
		}
		else
		{
			_preparePresenter.unlockMe();
		}
	}

	private void checkTournamentFinished()
	{
		// Once the tournament reads as `Finished`, the handler unsubscribes and cancels the battle
		// with the over message.
		if (_playerState.state.tournaments != null && _playerState.state.tournaments.statused(_tourId) == TournamentStatus.Finished)
		{
			_tournamentModel.onTournamentChange -= checkTournamentFinished;
			cancelBattle("pvp/tournament/message/over_message");
		}
	}

    protected override void initStatData()
    {
        base.initStatData();
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvP, "battle_reason", EventFieldType.td, () => "pvp_tour");
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvP, "tour_type", EventFieldType.td16, () => _tournamentsLibrary.itemById(_tourId).ident);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvP, "tour_id", EventFieldType.s, () => _tourId);
        // These lambdas read `tournamentResult` when evaluated; it is set in the preview callback.
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvP, "attacker_place", EventFieldType.td16, () => _battleResult.tournamentResult.attackerPlaceBeforeBattle);
        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvP, "defender_place", EventFieldType.td16, () => _battleResult.tournamentResult.defenderPlaceBeforeBattle);

        _statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattleHeroStamina, "tournament_type", EventFieldType.pd16, () => _tournamentsLibrary.itemById(_tourId).ident);
    }
}
