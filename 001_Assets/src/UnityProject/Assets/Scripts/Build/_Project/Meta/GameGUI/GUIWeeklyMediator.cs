/*
 * Starts the weekly event battle for today's faction from within the constructor. If today's
 * battle is already completed, it only opens the weekly presenter with three unknown heroes.
 * Otherwise it finds the started weekly mission for the faction, takes that mission's first
 * initial episode and requests a preview. battleRequested then shows the weekly presenter or goes
 * straight to the prepare screen.
 */
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.Server.Battle;
using Game;
using Game.Battle;
using Game.MapObjects.Data;
using Game.Mission;
using Game.Quest;
using GameGUI;
using GameGUI.Windows;

/// <summary>
/// Бой еженедельного события: бой миссии текущего дня недели (weekly_<фракция>), с окном еженедельного события вместо окна боя
/// </summary>
public class GUIWeeklyMediator : GUIBattleMediator
{
	private const string LogTag = "GUIWeeklyMediator";

	private readonly MapObjectWeekly _data;

	public GUIWeeklyMediator(ILog log, IGameModel gameModel, IGUIManager guiManager, IGOHeroFactory heroFactory, IMissionHelper missionHelper,
		MapObjectWeekly data, BattleFlowParameters battleParameters) : base(log, gameModel, guiManager, heroFactory, missionHelper)
	{
		_data = data;
		_parameters = battleParameters;
		_type = BattleType.Weekly;

		bool dayCompleted;
		GOHeroFactionWithRandom? faction = WeeklyQuestHelper.getCurrentWeeklyFaction(WeeklyQuestHelper.getOrderedWeeklyFactions(), out dayCompleted);
		if (dayCompleted)
		{
			// бой дня уже выигран: окно без боя
			IoCHelper.instantiate<WeeklyPresenter>().init(_data, GOHeroUnknown.getThree());
			return;
		}

		// Matches a weekly-day mission whose id contains the faction's name.
		_missionWrapper = _missionHelper.getMission(id => WeeklyQuestHelper.isWeeklyDay(id) && id.Contains(faction.Value.ToString()));
		if (_missionWrapper == null)
		{
			// When no mission matches, the error is logged and no battle is requested.
			_log.LogErrorFormat(LogTag, "Weekly mission for '{0}' hasn't been started!", faction);
			return;
		}

		_missionId = _missionWrapper.mission.id;
		// The battle uses the first entry of initial_episodes as its episode.
		_battleId = _missionWrapper.missionTemplate.initial_episodes[0];

		requestBattle(new SMBattlePreviewParams {mission = _missionId, episode = _battleId}, battleRequested);
	}

	private void battleRequested(Dictionary<string, object> data)
	{
		if (_parameters.isPreviewWindowAvailable)
		{
			var presenter = IoCHelper.instantiate<WeeklyPresenter>();
			presenter.init(_data, _enemies[0].heroes);
			presenter.onNext += () => showPrepareScreen();

			_guiManager.currentWindow.isModal |= _parameters.isOpenDialogsModal;
		}
		else
		{
			showPrepareScreen();
		}
	}
}
