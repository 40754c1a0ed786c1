/*
 * Runs a tutorial battle entirely on the client, with heroes built from their names. init stores
 * the arena and player hero names, builds the enemy pack, and opens the prepare screen at once
 * without a preview request. battlePrepared copies the player heroes and calls
 * battleServerPrepared with an empty dictionary. onBattleEnd marks the result as received without
 * any server call. The battle costs nothing, and the end dialog, when shown, offers only Continue.
 */
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.Battle;
using GameGUI;
using GameGUI.Windows;

/// <summary>
/// Обучающий бой из квеста (start_tutorial_battle): герои игрока и врагов заданы по именам, бой идёт без сервера
/// </summary>
public class GUITutorialBattleMediator : GUIBaseBattleMediator
{
	private string _arena;
	private string[] _playerHeroes;

	public GUITutorialBattleMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory) : base(log, gameModel, guiManager, heroFactory)
	{
	}

	protected override BattleType battleType
	{
		get { return BattleType.Tutorial; }
	}

	protected override string getArena()
	{
		return _arena;
	}

	public void init(BattleFlowParameters battleParameters, string arena, string[] playerHeroes, string[] enemyHeroes)
	{
		_parameters = battleParameters;
		_arena = arena;
		_playerHeroes = playerHeroes;

		_enemies = new List<HeroesPack>
		{
			new HeroesPack
			{
				heroes = getHeroes(enemyHeroes, HeroSide.Enemy)
			}
		};

		showPrepareScreen();
	}

	protected override GOHero[] getPlayerHeroes()
	{
		return getHeroes(_playerHeroes, HeroSide.Player);
	}

	protected override RecompenseHelper getBattlePrice()
	{
		return new RecompenseHelper();
	}

	protected override void battlePrepared()
	{
		// heroesCopy receives the tutorial hero names, not the player's real team.
		_battleResult.heroesBeforeBattle = heroesCopy(new List<string>(_playerHeroes));

		battleServerPrepared(new Dictionary<string, object>());
	}

	protected override void onBattleEnd()
	{
		_battleResult.resultDataReceived = true;

		onBattleEndReceived?.Invoke();
	}

	protected override void showBattleEndDialogInner()
	{
		base.showBattleEndDialogInner();

		// Without the end sequence, the dialog is closed at once so the battle flow still
		// finishes.
		if (_parameters.isShowEndSequence)
		{
			var end = IoCHelper.instantiate<BattleEndPresenter>();
			end.show(_parameters, _battleResult, BattleEndMode.Continue, null);
			end.onClose += dialogClosed;
		}
		else
		{
			dialogClosed();
		}
	}

	private GOHero[] getHeroes(string[] heroNames, HeroSide side)
	{
		// Each call builds fresh factory heroes and stamps them with the given side; an empty name
		// array gives an empty side.
		var res = new List<GOHero>();

		for (var i = 0; i < heroNames.Length; i++)
		{
			var goHero = _heroFactory.getHero(heroNames[i], 1, 0);
			goHero.Side = side;
			res.Add(goHero);
		}
		return res.ToArray();
	}
}
