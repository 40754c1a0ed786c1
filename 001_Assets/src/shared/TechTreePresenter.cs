/*
 * Drives the ship upgrade window for one buff. It loads and shows the window on construction,
 * fills it from TechTreeModel data, and sends upgrade or skip clicks back to the model. Each model
 * onShipUpdate refreshes the window for the last buff shown, unless the window was opened in
 * locked mode. Locked mode shows a buff of a passed-in GOTechTree with status and bonus values
 * only. The shown status is derived from the level, the buff in progress and the met requirements,
 * and it decides the price row, timer and requirement list. Closing unhooks the model update and
 * the click handlers and fires interact_with_zoomed_stop.
 */
using Core;
using Data;
using System;
using System.Collections.Generic;
using GameGUI;
using GameGUI.Windows.TechTree;
using UnityEngine;
using Data.GameObjects;
using Game.HeroCollection;
using Game.Auxiliary;
using Game.Requirements;
using Server;

namespace Game.TechTree
{
	public class TechTreePresenter : ITechTreePresenter
	{
		private readonly ITechTreeModel _techTreeModel;
		private readonly IGUIManager _guiManager;
		private ShipUpgradeWindow _shipUpgradeWindow;
		private string _currentBuff;
		private readonly ITechTreePresenter _techTreePresenterImplementation;
		private readonly IServerTime _serverTime;
		private readonly IEventDispatcher _eventDispatcher;
		/// <summary>
		/// Set by the public update call; while true, model ship updates do not refresh the window.
		/// </summary>
		private bool _isLocked;
		private RecompenseParser recompenseParser = new RecompenseParser();

		public TechTreePresenter(IGUIManager guiManager, ITechTreeModel techTreeModel, IServerTime serverTime, IEventDispatcher eventDispatcher)
		{
			_techTreeModel = techTreeModel;
			_guiManager = guiManager;
			_serverTime = serverTime;
			_eventDispatcher = eventDispatcher;

			_shipUpgradeWindow = _guiManager.loadWindow<ShipUpgradeWindow>();
			_shipUpgradeWindow.show();
			_techTreeModel.onShipUpdate += updateUpgradeWindow;
			_shipUpgradeWindow.onClosed += close;
			_shipUpgradeWindow.onUpgradeClick += upgradeClick;
			_shipUpgradeWindow.onSkipClick += skipUpgradeClick;
		}

		private void close(IGUIView a)
		{
			_techTreeModel.onShipUpdate -= updateUpgradeWindow;
			_shipUpgradeWindow.onSkipClick -= skipUpgradeClick;
			_shipUpgradeWindow.onUpgradeClick -= upgradeClick;
			_eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);
		}

		private void updateUpgradeWindow()
		{
			if (!_isLocked)
			{
				updateUpgradeWindow(_currentBuff);
			}
		}

		public void updateUpgradeWindow(string buff_name, GOTechTree techTree, bool isLocked)
		{
			_isLocked = isLocked;

			if (_isLocked)
			{
				updateUpgradeLockedWindow(techTree, buff_name);
			}
			else
			{
				updateUpgradeWindow(buff_name);
			}
		}

		private void updateUpgradeWindow(string buff_name, TechTreeBuffWrapper buff, UpgradeStatus status)
		{
			// Clamped at max level, so at level 5 of 5 the current and next values are the same.
			int nextLvl = buff.playerBuffData.current_lvl >= buff.playerBuffData.max_level ? buff.playerBuffData.current_lvl : buff.playerBuffData.current_lvl + 1;
			if (buff.buffData.hasCardBonus())
			{
				var currentBonus = buff.buffData.getHeroExp(buff.playerBuffData.current_lvl);
                var nextBonus  = buff.buffData.getHeroExp(nextLvl);
				_shipUpgradeWindow.update(buff_name, buff.playerBuffData.current_lvl, currentBonus, nextBonus);
			}
			else
			{
				// Level values are fractions shown as whole percents, e.g. 0.125 becomes 12 after
				// the int cast.
				float current = buff.buffData.levels[buff.playerBuffData.current_lvl] * 100;
				float next = buff.buffData.levels[nextLvl] * 100;
				_shipUpgradeWindow.update(buff_name, buff.playerBuffData.current_lvl, (int)current, (int)next);
			}
		}

		private void updateUpgradeLockedWindow(GOTechTree techTree, string buff_name)
		{
			TechTreeBuffWrapper buff = _techTreeModel.getBuff(techTree, buff_name);
			// In locked mode a locked buff shows as Next and any other buff as Available, without
			// checking requirements.
			UpgradeStatus status = buff.playerBuffData.status == TechTreeBuffStatus.locked ? UpgradeStatus.Next : UpgradeStatus.Available;
			_shipUpgradeWindow.setUpgStatus(status);
			updateUpgradeWindow(buff_name, buff, status);
			_shipUpgradeWindow.isLocked = true;
		}

		private void updateUpgradeWindow(string buff_name)
		{
			_currentBuff = buff_name;
			TechTreeBuffWrapper buff = _techTreeModel.getBuff(buff_name);
			long serverEndTime = 0;
			string upgradigBuff = _techTreeModel.getUpgradingBuff(out serverEndTime);

			List<string> completedReqs = _techTreeModel.checkBuffRequirements(buff);

			// Checked in order: Full at max level; NotAvaible while a different buff is in
			// progress; for a locked buff, Locked until every requirement is met and Next after
			// that; otherwise InWork if this buff is in progress, else Available.
			UpgradeStatus status = (buff.playerBuffData.current_lvl == buff.playerBuffData.max_level)
									? UpgradeStatus.Full
									: (!string.IsNullOrEmpty(upgradigBuff) && upgradigBuff != buff_name)
									 ? UpgradeStatus.NotAvaible
									 : (buff.playerBuffData.status == TechTreeBuffStatus.locked)
									  ? completedReqs.Count < buff.template.reqs.Count ? UpgradeStatus.Locked : UpgradeStatus.Next
									  : (upgradigBuff == buff_name) ? UpgradeStatus.InWork : UpgradeStatus.Available;

			_shipUpgradeWindow.setUpgStatus(status);

			updateUpgradeWindow(buff_name, buff, status);

			// A locked buff is priced from row 0 for its unlock; other buffs use the row after
			// their current level, e.g. level 2 reads row 3.
			int upgradeIndex = buff.playerBuffData.status == TechTreeBuffStatus.locked ? 0 : buff.playerBuffData.current_lvl + 1;
			// When the index is past the last row, as at max level, no price is set.
			if (buff.template != null && buff.template.levels != null && buff.template.levels.Count > upgradeIndex)
			{
				_shipUpgradeWindow.setUpgradePrice(recompenseParser.parse(buff.template.levels[upgradeIndex][1]) as RecompenseHelper);
			}

			if (upgradigBuff == buff_name)
			{
				// Remaining time is the server end time minus the server's current time, and row
				// index 0 gives the level's duration. The callback prices the skip from the time
				// it receives: at 2 premium per minute with 90 seconds left, 2 / 60 * 90 = 3.
				_shipUpgradeWindow.setUpgradeTime(serverEndTime - _serverTime.nowTimestamp, (int)buff.template.levels[upgradeIndex][0],
					time =>
					{
						_shipUpgradeWindow.setSkipPrice(new RecompenseHelper
						{
							premium = Mathf.CeilToInt(_techTreeModel._settings.time_skip_minute_price_prem / 60f * (float)time.TotalSeconds)
						});
					});
			}

			if (buff.playerBuffData.status == TechTreeBuffStatus.locked)
			{
				// A hide_reqs of 1 clears the requirement list; otherwise each requirement is
				// listed in template order by entity name, with whether it is met and its target
				// value.
				if (buff.template.hide_reqs == 1)
				{
					_shipUpgradeWindow.setRequements(null, null);
				}
				else
				{
					Dictionary<string, bool> reqsIsEnough = new Dictionary<string, bool>();
					List<int> reqsValue = new List<int>();

					foreach (Requirement buffReq in buff.template.reqs)
					{
						// Keys are entity names, so a second requirement with the same entity
						// makes Add throw.
						reqsIsEnough.Add(buffReq.entity.ToString(), completedReqs.Contains(buffReq.entity.ToString()));
						reqsValue.Add(buffReq.value);
					}

					_shipUpgradeWindow.setRequements(reqsIsEnough, reqsValue);
				}
			}
		}

		private void upgradeClick(string buffId)
		{
			TechTreeBuffWrapper buff = _techTreeModel.getBuff(buffId);
			// The model sends an unlock or an upgrade message depending on the buff's current
			// status.
			_techTreeModel.buffLevelUp(buffId, buff.levelUpMethod);
		}

		private void skipUpgradeClick(string buffId)
		{
			_techTreeModel.buffSkipTime();
		}
	}
}
