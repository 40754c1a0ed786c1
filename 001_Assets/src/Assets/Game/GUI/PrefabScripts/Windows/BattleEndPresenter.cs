/*
 * Builds and shows the battle end window from a battle result. It sets the title key from win or
 * loss, before/after hero pairs, one kind of progress, rewards and the buttons for the mode.
 * Window button events are forwarded to the presenter's own events. Claiming or closing first
 * accrues the deferred reward by disposing its handle, and closing also dispatches BattleEndClosed
 * with the win flag. show must run before claimButtonPosition or close, because both read the
 * window it loads.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Battle;
using Game.Quest;
using Server.Auxiliary;
using UnityEngine;

namespace GameGUI.Windows
{
	/// <summary>
	/// Окно итогов боя: заголовок победа/поражение, герои до и после боя, прогресс по типу боя, награда и кнопки.
	/// Награда боя (отложенная) зачисляется, когда игрок её забирает или закрывает окно.
	/// </summary>
	public class BattleEndPresenter
	{
		private const string TitleFormat = "dialog/battle_end/title/{0}";

		private readonly IGUIManager _guiManager;
		private readonly IEventDispatcher _eventDispatcher;

		private IBattleEndWindow _view;
		/// <summary>
		/// Set by show; a null handle means there is nothing to accrue.
		/// </summary>
		private RecompenseHandle _recompense;

		public event Action onClose;
		public event Action onRepeat;
		public event Action onNextBattle;
		public event Action onClaim;

		public BattleEndPresenter(IGUIManager guiManager, IEventDispatcher eventDispatcher)
		{
			_guiManager = guiManager;
			_eventDispatcher = eventDispatcher;
		}

		public Vector3 claimButtonPosition
		{
			get { return _view.claimButtonPosition; }
		}

		public void show(BattleFlowParameters parameters, BattleResult battleResult, BattleEndMode mode, RecompenseHandle recompense)
		{
			_recompense = recompense;

			_view = _guiManager.loadWindow<BattleEndWindow>();
			// For example, a win gives "dialog/battle_end/title/victory".
			_view.title = string.Format(TitleFormat, battleResult.isWin ? "victory" : "defeat");
			_view.setSpecWindow(battleResult.battleType);
			_view.setPlayerHeroes(getHeroChanges(battleResult));
			setProgress(battleResult);
			// Missing reward sets are replaced by empty helpers, so the window always receives
			// objects.
			_view.setRewards(battleResult.rewards ?? new RecompenseHelper(), battleResult.rewardsAdditional ?? new RecompenseHelper());
			_view.setButtons(mode);

			// Presenter events are null-checked when fired, so subscribers may attach after show.
			_view.onNextBattle += () =>
			{
				if (onNextBattle != null) onNextBattle();
			};
			_view.onRepeat += () =>
			{
				if (onRepeat != null) onRepeat();
			};
			_view.onClaimButton += () =>
			{
				// The reward is accrued before onClaim subscribers run.
				accrue();
				if (onClaim != null) onClaim();
			};
			_view.onClosed += view =>
			{
				// Closing without claiming still accrues the reward; claiming and then closing
				// disposes the handle only once, thanks to the guard in accrue.
				accrue();
				_eventDispatcher.executeEvent(ActionCommands.BattleEndClosed, battleResult.isWin);
				if (onClose != null) onClose();
			};

			// The |= can only turn modality on, never clear a modal flag the window already has.
			_view.isModal |= parameters.isOpenDialogsModal;
			_view.show();
		}

		public void close()
		{
			_view.close();
		}

		private void accrue()
		{
			if (_recompense != null && !_recompense.disposed)
			{
				_recompense.Dispose();
			}
		}

		private void setProgress(BattleResult battleResult)
		{
			// The first non-null result wins, in the order tournament, building, boss, encounter.
			// For example, place 10 before and 7 after gives a change of 3.
			if (battleResult.tournamentResult != null)
			{
				var tournament = battleResult.tournamentResult;
				_view.setTournamentProgress(tournament.attackerPlaceBeforeBattle, tournament.attackerPlaceAfterBattle,
					tournament.attackerPlaceBeforeBattle - tournament.attackerPlaceAfterBattle);
			}
			else if (battleResult.buildingResult != null)
			{
				var building = battleResult.buildingResult;
				// Passes the overall time, the time before, and the added time, for example 2400 -
				// 1800 = 600.
				_view.setBuildingProgress(building.buildingOverallTime, building.buildingTimeBeforeBattle,
					building.buildingTimeAfterBattle - building.buildingTimeBeforeBattle);
			}
			else if (battleResult.bossResult != null)
			{
				var boss = battleResult.bossResult;
				_view.setBossProgress(boss.initialValue, boss.currentValue, boss.maxValue);
			}
			else if (battleResult.progress != null)
			{
				var progress = battleResult.progress;
				_view.setEncounterProgress(progress.previous, progress.current, progress.max);
			}
			else
			{
				_view.setNoProgress();
			}
		}

		private static List<PlayerHeroChange> getHeroChanges(BattleResult battleResult)
		{
			var result = new List<PlayerHeroChange>();
			// A null before list yields no hero rows, even if after data exists.
			if (battleResult.heroesBeforeBattle == null)
			{
				return result;
			}

			foreach (PlayerHero before in battleResult.heroesBeforeBattle)
			{
				// Heroes are matched by id; a hero absent from the after list, or a null after
				// list, pairs with itself and shows no change.
				PlayerHero after = battleResult.heroesAfterBattle != null
					? battleResult.heroesAfterBattle.Find(hero => hero.id == before.id)
					: null;
				result.Add(new PlayerHeroChange { heroBefore = before, heroAfter = after ?? before });
			}
			return result;
		}
	}
}
