/*
 * Runs a battle against another player's PvP ship on a region map. initBattle stores the ship and
 * region, takes the rewards from the ship template and requests a battle preview. battleRequested
 * then either shows a preview presenter whose Next opens the prepare screen, or goes straight to
 * that screen. After preparation the battle is started on the battle server. At the end the finish
 * is sent, and the returned recompense is stored before onBattleEndReceived fires. The end dialog
 * offers Claim only for a won battle with claimable rewards.
 */
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Mission;
using Game.Stat;
using GameGUI;
using GameGUI.Windows;

/// <summary>
/// Бой с PvP-кораблём другого игрока на карте региона
/// </summary>
public class GUIPvPShipBattleMediator : GUIBaseBattleMediator
{
	private readonly IMissionHelper _missionHelper;

	private PvPShipWrapper _ship;
	private string _regionId;

	public GUIPvPShipBattleMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory, IMissionHelper missionHelper) : base(log, gameModel, guiManager, heroFactory)
	{
		_missionHelper = missionHelper;
	}

	protected override BattleType battleType
	{
		get { return BattleType.PvPShip; }
	}

	protected override string serverBattleType
	{
		get { return "pvp_ship"; }
	}

	/// <summary>
	/// Reads _regionId, so this is valid only after initBattle.
	/// </summary>
	protected override string getArena()
	{
		// корабль стоит на карте региона: арена региона
		return _missionHelper.getMission(_regionId).missionTemplate.battle_arena;
	}

	public void initBattle(PvPShipWrapper ship, string regionId, BattleFlowParameters battleParameters)
	{
		_ship = ship;
		_regionId = regionId;
		_parameters = battleParameters;
		_reward = ship.template.battle_rewards;

		// The preview request names the ship ident, the ship owner's user id as the enemy, and the
		// region as the mission.
		requestBattle(new SMBattlePreviewParams
		{
			ident = ship.template.ident,
			enemy_id = ship.shipData.user_id.ToString(),
			mission = regionId
		}, battleRequested);
	}

	private void battleRequested(Dictionary<string, object> data)
	{
		if (_parameters.isPreviewWindowAvailable)
		{
			var presenter = IoCHelper.instantiate<BattlePresenter>();
			// Uses the heroes of the first enemy pack, so _enemies must already be filled when the
			// preview response arrives.
			presenter.init(_ship, _enemies[0].heroes);
			presenter.onNext += () => showPrepareScreen();

			// The |= operator can only turn modality on; it never clears a modal flag already set
			// on the current window.
			_guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
		}
		else
		{
			showPrepareScreen();
		}
	}

	protected override void battlePrepared()
	{
		// The team is copied before the start request so the result keeps the heroes as they were
		// before the battle.
		_battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);
		_battleServer.sendStartBattle(_isAutoBattle, battleServerPrepared, battleServerPrepareError);
	}

	protected override void onBattleEnd()
	{
		_battleServer.sendFinishBattle(_battleResult, result =>
		{
			_battleResult.resultRecompense = result;
			_battleResult.rewards = result.recompense;
			// resultDataReceived is set only after both recompense fields are filled.
			_battleResult.resultDataReceived = true;

			onBattleEndReceived?.Invoke();
		});
	}

	protected override void showBattleEndDialogInner()
	{
		base.showBattleEndDialogInner();

		var end = IoCHelper.instantiate<BattleEndPresenter>();
		end.show(_parameters, _battleResult, getBattleEndMode(), _battleResult.resultRecompense);
		end.onClose += dialogClosed;
	}

	private BattleEndMode getBattleEndMode()
	{
		// Example: a loss, or a win with null rewards or nothing claimable, gives Continue.
		if (_battleResult.isWin && _battleResult.rewards != null && RecompenseHelperInfo.getInfo(_battleResult.rewards).hasClaimable)
		{
			return BattleEndMode.Claim;
		}
		return BattleEndMode.Continue;
	}

	protected override RecompenseHelper getBattlePrice()
	{
		return _ship.template.battle_price;
	}

	protected override void initStatData()
	{
		base.initStatData();
		_statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvPShip, "battle_reason", EventFieldType.td, () => "pvp_ship");
		_statDataAggregator.registerFieldValue(StatFieldsName.FieldGroups.BattlePvPShip, "pvp_ship_type", EventFieldType.td16, () => _ship.template.ship_type);
	}
}
