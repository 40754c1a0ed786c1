/*
 * Runs a battle from editor-supplied settings with no server round trip. `init` stores the
 * settings, builds the single enemy pack and then calls `battlePrepared`, which goes straight to
 * `battleServerPrepared` with an empty data dictionary. At the end, `onBattleEnd` marks the result
 * as received locally, and the controller's end callback reports the win flag through
 * `onBattleEnded`. `init` must run before the base flow reads `_battleSettings` for the arena,
 * attack probability, hard mode and player heroes.
 */
using Data.Server.Battle;
using Game;
using Game.Battle;
using static Game.Battle.TestBattle;
using BattleSettings = Game.Battle.TestBattle.BattleSettings;
using Game.Mission;
using GameGUI;
using System;
using System.Collections.Generic;
using Game.Auxiliary;
using Game.Quest;
using Game.Stat;
using Server.Auxiliary;
using Data.GameObjects;
using Core;

public class GUIEditorMediator : GUIBaseBattleMediator
{
	public event Action<bool> onBattleEnded;

	protected override int currentAttackProbability
	{
		get { return _battleSettings.attackProbability; }
	}

	protected override bool isHardMode
	{
		get { return _battleSettings.isHardMode; }
	}

	protected override bool isUseFatality()
	{
		return true;
	}

	protected override bool isUseTactic()
	{
		return true;
	}

	private BattleSettings _battleSettings;

	public GUIEditorMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory, Game.Mission.IMissionHelper missionHelper, IHeroesLibrary heroesLibrary) : base(log, gameModel, guiManager, heroFactory)
	{
		// update heroes lib to be sure that we have all heroes
		heroesLibrary.update();
	}
	protected override string getArena()
	{
		return _battleSettings.arena.ToString();
	}

	public void init(BattleFlowParameters battleParameters, BattleSettings battleSettings)
	{
		// The literal "none" becomes an empty modifier; any other value is passed through
		// unchanged.
		_modifier = battleSettings.modification == "none" ? string.Empty : battleSettings.modification;
		_parameters = battleParameters;
		_limitTurnLimit = battleSettings.turnsLimit;
		_battleSettings = battleSettings;
		
		// Builds exactly one enemy pack from the settings' enemy list; entries named "none" are
		// dropped by `getHeroes`.
		_enemies = new List<HeroesPack>
		{
			new HeroesPack
			{
				heroes = getHeroes(_battleSettings.enemies.ToArray(), HeroSide.Enemy)
			}
		};
		var boosterSwitch = _gameModel.player.getGlobalFlag(GlobalFlags.booster_screen_portrait_interactive);
		// Starts the prepared flow at the end of `init`, so every settings field above must
		// already be assigned.
		battlePrepared();
	}

	public void startAutoBattle()
	{
		// Overrides the turn limit copied from the settings in `init` with 0 before running the
		// auto battle.
		_limitTurnLimit = 0;
		autoBattle(true);
	}

	protected override IBattleController initBattle(IBattleScreen screen)
	{
		var battleController = base.initBattle(screen);

		// The end-dialog hook, which returns to the previous screen, is wired only for manual
		// battles.
		if (_isAutoBattle == false)
		{
			battleController.onShowEndDialog += _guiManager.openPreviousScreen;
		}

		// Forwards the result's win flag to `onBattleEnded` subscribers when the controller
		// reports the battle's end.
		battleController.onBattleEnd += () =>
		{
			onBattleEnded?.Invoke(_battleResult.isWin);
		};

		return battleController;
	}

	protected override GOHero[] getPlayerHeroes()
	{
		return getHeroes(_battleSettings.allies.ToArray(), HeroSide.Player);
	}

	protected override RecompenseHelper getBattlePrice()
	{
		return new RecompenseHelper();
	}


	protected override void battlePrepared()
	{
		// Snapshots the player's current team, even though the heroes fighting here come from the
		// settings.
		_battleResult.heroesBeforeBattle = heroesCopy(_gameModel.player.heroes.team);

		// Skips the server start request and passes an empty dictionary as the server's data.
		battleServerPrepared(new Dictionary<string, object>());
	}

	protected override void onBattleEnd()
	{
		// No finish request is sent, so the result is flagged as received at once and the base
		// flow can continue.
		_battleResult.resultDataReceived = true;

		onBattleEndReceived?.Invoke();
	}

	private GOHero[] getHeroes(HeroData[] heroes, HeroSide side)
	{
		var res = new List<GOHero>();

		for (var i = 0; i < heroes.Length; i++)
		{
			// The comparison ignores case: allies ["A", "None", "b"] yield two heroes, "A" and
			// "b".
			if (heroes[i].heroName.ToLower() == "none")
				continue;

			var goHero = _heroFactory.getHero(
				heroes[i].heroName,
				heroes[i].heroLevel,
				heroes[i].heroEnhanceLevel,
				heroes[i].gearLevel,
				heroes[i].gear,
				heroes[i].gems,
				heroes[i].skillbooks
			);

			// The side is set after the factory call, so the same factory serves both the player
			// list and the enemy list.
			goHero.Side = side;

			res.Add(goHero);
		}
		return res.ToArray();
	}
}
