/*
 * Drives the pre-battle window. init creates a fresh model from the factory, loads the window,
 * pushes prices, buffs, modifier and difficulty into it, and subscribes to its events. Each team
 * edit coming from the window goes to the model and is followed by a difficulty refresh. An attack
 * saves the model first, then asks the optional confirmer, then raises onAutoBattle or onNext
 * depending on the window's auto flag. Closing unsubscribes and disposes the model, and raises
 * onClose only if no battle was started. Lock state is mirrored into the tactics presenter
 * whenever one exists.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Battle;
using Game.TechTree;

namespace GameGUI.Windows
{
	/// <summary>
	/// Подготовка к бою: окно выбора команды против врагов боя, сложность по весу команд, баффы, модификатор,
	/// цена боя и автобоя, тактики. Состав команды сохраняется на сервере (SMSetTeam) перед атакой.
	/// </summary>
	public class BattlePreparePresenter
	{
		/// <summary>
		/// Input for init; enemies must not be null, because its Length decides whether enemy buffs
		/// are shown.
		/// </summary>
		public class BattlePrepareParameters
		{
			public GOHero[] enemies;
			public RecompenseHelper price;
			public bool isAutoBattleActive;
			public bool isAutoBattleEnabled;
			public RecompenseHelper autobattlePrice;
			public string modifier;
			public Dictionary<string, float> enemyBuffs;
			public bool isHardMode;
			public string _enemyId;
			public string activityId;
			public BattleType battleType;
		}

		private readonly IGUIManager _guiManager;
		private readonly ISmartFactory<IBattlePrepareModel> _modelFactory;
		private readonly ITechTreeModel _techTreeModel;

		/// <summary>
		/// Created anew on every init and disposed in closed.
		/// </summary>
		private IBattlePrepareModel _model;

		private BattlePrepareParameters _parameters;
		private IBattlePrepareView _view;
		private TacticWindowPresenter _tacticsPresenter;
		private IGUIBattleAttackConfirm _attackConfirmer;

		/// <summary>
		/// Set once a battle starts, so that the window closing afterwards does not raise onClose.
		/// </summary>
		private bool _isAttacking;
		/// <summary>
		/// Kept so that a tactics window opened later starts with the same lock as the main window.
		/// </summary>
		private string _lockedText;
		private LockReason _lockReason;

		public event Action onNext;
		public event Action<bool> onAutoBattle;
		public event Action onClose;

		public BattlePreparePresenter(IGUIManager guiManager, ISmartFactory<IBattlePrepareModel> modelFactory, ITechTreeModel techTreeModel)
		{
			_guiManager = guiManager;
			_modelFactory = modelFactory;
			_techTreeModel = techTreeModel;
		}

		public bool loaded { get; private set; }

		/// <summary>
		/// Must run before the methods that forward to _view, since they all use the window it
		/// loads.
		/// </summary>
		public void init(BattlePrepareParameters parameters)
		{
			_parameters = parameters;
			_model = _modelFactory.create() as IBattlePrepareModel;
			_model.updateEnemies(parameters.enemies);

			_view = _guiManager.loadWindow<BattlePrepareWindow>();
			_view.setSpecWindow(parameters.battleType);
			if (parameters.isHardMode)
			{
				_view.setHardModeView();
			}
			_view.setModels(_model.teamHeroesModel, _model.inventoryHeroesModel, _model.enemiesHeroesModel);
			_view.currentTab = BattlePrepareWindow.Tabs.Effective;
			_view.battlePrice = parameters.price;
			_view.autobattlePrice = parameters.autobattlePrice;
			_view.setAutoBattleButton(parameters.autobattlePrice, parameters.isAutoBattleActive, parameters.isAutoBattleEnabled);
			_view.setModifier(parameters.modifier);
			_view.setBuffs(getPlayerBuffs(), parameters.enemyBuffs, parameters.enemies.Length > 0);
			_view.setBattleButtonText(BattleTypeCapture.battle);
			_view.setUserTitle(parameters._enemyId, parameters.activityId);
			_view.tacticsButtonVisibility = _model.isTacticsEnabled;
			_view.battleButtonVisibility = _model.isBattleEnabled;
			// The first difficulty is shown instantly; later updates after team changes pass
			// false.
			updateDifficulty(true);

			_view.onHeroesSwap += heroesSwap;
			_view.onHeroRemove += heroRemove;
			_view.onAttack += attack;
			_view.onOpenTactics += openTactics;
			_view.onClosed += closed;
			_model.onHeroesChanged += heroesChanged;

			loaded = true;
			_view.show();
		}

		public void setBossWeight(string bossIdent)
		{
			_view.setBossDifficulty(bossIdent);
		}

		public void hideAutoButton()
		{
			_view.hideAutoButton();
		}

		public void setTimer(int duration)
		{
			_view.setTimer(duration);
		}

		public void showTurnsCount(int turnsCount)
		{
			_view.showTurnsCount(turnsCount);
		}

		public void setBattleAttackConfirmer(IGUIBattleAttackConfirm attackConfirmer)
		{
			_attackConfirmer = attackConfirmer;
		}

		/// <summary>
		/// Locks both windows and remembers the text and reason for a tactics window opened later.
		/// </summary>
		public void lockMe(string lockedText, LockReason reason)
		{
			_lockedText = lockedText;
			_lockReason = reason;
			_view.lockMe(lockedText, reason);
			if (_tacticsPresenter != null)
			{
				_tacticsPresenter.lockMe(lockedText, reason);
			}
		}

		public void unlockMe()
		{
			// Only the text is cleared, so a tactics window opened afterwards gets null text
			// together with the last reason.
			_lockedText = null;
			_view.unlockMe();
			if (_tacticsPresenter != null)
			{
				_tacticsPresenter.unlockMe();
			}
		}

		public void closeWithWarningBox(string message)
		{
			_view.close(true);
			MessageBoxWindow.showMessage(message);
		}

		/// <summary>
		/// Maps buff type to its value at the player's current level and skips locked buffs; e.g.
		/// levels [0.05, 0.1] with current_lvl 1 gives 0.1. Dictionary.Add throws if two current
		/// buffs share a type.
		/// </summary>
		private Dictionary<string, float> getPlayerBuffs()
		{
			var buffs = new Dictionary<string, float>();
			foreach (string buffName in _techTreeModel.getCurrentBuffs())
			{
				var buff = _techTreeModel.getBuff(buffName);
				if (buff.playerBuffData.status == TechTreeBuffStatus.locked)
				{
					continue;
				}
				buffs.Add(buff.buffData.type, buff.buffData.levels[buff.playerBuffData.current_lvl]);
			}
			return buffs;
		}

		private void updateDifficulty(bool instant)
		{
			BattleDifficultyResult difficulty = _model.getDifficulty();
			// The player's weight is truncated to int for display.
			_view.setDifficulty(difficulty.battleDifficulty, (int)difficulty.playerWeight, instant);
		}

		private void heroesSwap(string inTeamHeroId, string inAvailableHeroId)
		{
			_model.swapHeroes(inTeamHeroId, inAvailableHeroId);
			updateDifficulty(false);
		}

		private void heroRemove(string inTeamHeroId)
		{
			_model.removeTeamHero(inTeamHeroId);
			updateDifficulty(false);
		}

		private void heroesChanged()
		{
			updateDifficulty(false);
		}

		private void openTactics()
		{
			// Creates a new tactics presenter on each open. It is given attack and autoAttack so
			// that a battle can also start from the tactics window.
			_tacticsPresenter = IoCHelper.instantiate<TacticWindowPresenter>();
			_tacticsPresenter.init(_model.teamHeroesModel.current, _view.isAutoBattle, _parameters.isAutoBattleEnabled,
				_parameters.price, _parameters.autobattlePrice, attack, autoAttack, _lockedText, _lockReason);
		}

		private void autoAttack()
		{
			// Sets the window's auto flag first so that startBattle takes the auto-battle branch.
			_view.isAutoBattle = true;
			attack();
		}

		// Сохранить команду, спросить подтверждение (если задано) и начать бой
		private void attack()
		{
			// The confirmation and the battle start run only in the save callback, after the team
			// is stored on the server.
			_model.saveChanges(() =>
			{
				if (_attackConfirmer != null)
				{
					_attackConfirmer.confirmAttack(startBattle);
				}
				else
				{
					startBattle();
				}
			});
		}

		private void startBattle()
		{
			// Marked before any window closes, so that closed skips onClose.
			_isAttacking = true;
			if (_tacticsPresenter != null)
			{
				_tacticsPresenter.shutdown();
			}

			if (_view.isAutoBattle)
			{
				if (onAutoBattle != null) onAutoBattle(_view.isAutoBattleDebug);
			}
			else
			{
				if (onNext != null) onNext();
			}
		}

		/// <summary>
		/// Runs on every close of the window, whether it was cancelled or a battle started.
		/// </summary>
		private void closed(IGUIView view)
		{
			loaded = false;
			_model.onHeroesChanged -= heroesChanged;
			_model.Dispose();
			if (_tacticsPresenter != null)
			{
				_tacticsPresenter.shutdown();
			}

			if (!_isAttacking && onClose != null)
			{
				onClose();
			}
		}
	}
}
