/*
 * Drives the pre-battle window. init loads a BattleWindow, fills it with the battle type, enemies
 * and rewards, and subscribes to its attack and close events. The attack event sets a flag and
 * closes the window. On close, the presenter either raises onNext to continue into the battle, or
 * dispatches an event that ends the zoomed interaction. Either init overload must run before
 * setCaptain, since both use the loaded view.
 */
using System;
using Core;
using Data.GameObjects;
using Game;
using Game.Battle;
using UnityEngine;

namespace GameGUI.Windows
{
	public class BattlePresenter : IGUIMediatorState
	{
		private readonly IEventDispatcher _eventDispatcher;

		private readonly IGUIManager _guiManager;

		private IBattleView _view;

		private bool _isAttacking;

		public event Action onNext;

		public BattlePresenter(IEventDispatcher eventDispatcher, ISceneObjects sceneObjects, Data.ILocalization localization, IGUIManager guiManager)
		{
			_eventDispatcher = eventDispatcher;
			_guiManager = guiManager;
		}

		public void init(PvPShipWrapper ship, GOHero[] enemies)
		{
			init(BattleType.PvPShip, ship.template.ident, enemies, ship.template.battle_rewards, ship.template.battle_price);
			// The general init hides the captain first, so the ship overload shows it again
			// afterwards.
			_view.setCaptainVisible(visible: true);
			_view.setCaptain(ship.shipData.user_id);
		}

		public void init(BattleType type, string battleId, GOHero[] enemies, Game.Auxiliary.RecompenseHelper rewards, Game.Auxiliary.RecompenseHelper price)
		{
			_view = _guiManager.loadWindow<BattleWindow>();
			_view.onAttack += onAttack;
			_view.onClosed += delegate
			{
				onClosing(type);
			};
			_view.battleType(type.ToString(), battleId);
			_view.titleColor = ((type != BattleType.Boss) ? GUIUtils.hexToColor("930F13FF") : GUIUtils.hexToColor("60418AFF"));
			// The fight button appears only when there is at least one enemy.
			_view.fightButtonActive = enemies != null && enemies.Length > 0;
			_view.setCaptainVisible(visible: false);
			_view.setEnemies(enemies);
			_view.setRewards(BonusesHelper.addBonuses(rewards, roundToTen: false));
			// The battle type is added to the window's GameObject name, for example " (Boss)", so
			// instances can be told apart.
			_view.GetComponent<Transform>().name += $" ({type})";
			_view.show();
		}

		public void setCaptain(long userId, string avatarImage, string name, ProfileStatus status, long last_online, bool locked)
		{
			_view.setCaptain(userId, GUIConstant.getAvatar(avatarImage), name, status, last_online, locked);
		}

		public void setCaptain(long userId)
		{
			_view.setCaptain(userId);
		}

		private void onAttack()
		{
			_isAttacking = true;
			_view.close();
		}

		private void onClosing(BattleType type)
		{
			// If the player attacked but nothing is subscribed to onNext, the interaction-stop
			// event is sent as if the window were just closed.
			if (_isAttacking && this.onNext != null)
			{
				this.onNext();
			}
			else
			{
				_eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);
			}
		}
	}
}
