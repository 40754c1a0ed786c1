/*
 * Serves the player's current ship tech tree. It joins ship templates, buff definitions and the
 * player's saved tech-tree state into TechTreeBuffWrapper objects, checks unlock requirements,
 * computes refunds, and sends level-up, skip, ship purchase and rename messages to the server. Its
 * settings come from the settings section of tech_tree.json at construction. Around each tracked
 * tech_tree change, a before handler snapshots the buffs in progress and the ship ident. The after
 * handler compares the new state against that snapshot to raise onBuffUpdatingComplete,
 * onBuffUpdating, onShipUpdate and a techtree_changes event. isSendNotif keeps per-buff counts of
 * met requirements between calls.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data;
using Data.GameObjects;
using Data.Server.Game.TechTree;
using Game.Auxiliary;
using Game.HeroCollection;
using Game.Requirements;
using Platform.Storage;
using Server;
using UnityEngine;

namespace Game.TechTree
{
	public class TechTreeModel : ServerModel, ITechTreeModel
	{
		private const string SettingsPath = "tech_tree.json";

		private readonly IPlayerState _playerState;
		private readonly ISimpleLibrary<Buff> _buffLibrary;
		private readonly ISimpleLibrary<TechTree> _techTreeLibrary;
        private readonly IHeroCollectionModel _heroCollectionModel;
        private readonly IEventDispatcher _eventDispatcher;
        /// <summary>
        /// Ship ident captured before a state update and compared afterwards to detect a ship
        /// change.
        /// </summary>
        private string _oldTechTreeName;

        public event Action<string> onBuffUpdating;
		public event Action<string> onBuffUpdatingComplete;
		public event Action onShipUpdate;

		public TechTreeUpgradeSettings _settings { get; private set; }
		/// <summary>
		/// Null when the player state or its state object is missing; currentShip then returns an
		/// empty string.
		/// </summary>
		private GOTechTree tech_tree { get { return _playerState != null && _playerState.state != null ? _playerState.state.tech_tree : null; } }
		public string currentShip { get { return tech_tree == null ? string.Empty : tech_tree.ident; } }

		/// <summary>
		/// Names of the buffs that were unlocking or updating before the latest tech_tree change.
		/// </summary>
		private List<string> _oldLevelUpBuffCache = new List<string>();
		
		/// <summary>
		/// For each buff, the count of met requirements seen by the last isSendNotif call.
		/// </summary>
		Dictionary<string, int> _lastCompleteReq = new Dictionary<string, int>();

		private RecompenseParser recompenseParser = new RecompenseParser();

		public TechTreeModel(ILog log, IPlayerState playerState, Server.IServer server, IWritableStorage storage,
            IJsonToDictionary jsonToDict, ISimpleLibrary<TechTree> techTreeLibrary, ISimpleLibrary<Buff> buffLibrary,
            IHeroCollectionModel heroCollectionModel, IEventDispatcher eventDispatcher)
			: base(log, server, false)
		{
			_playerState = playerState;
			_buffLibrary = buffLibrary;
			_techTreeLibrary = techTreeLibrary;
		    _heroCollectionModel = heroCollectionModel;
		    _eventDispatcher = eventDispatcher;

		    string json = storage.readText(SettingsPath);
			// Only the "settings" object of the file is mapped onto TechTreeUpgradeSettings.
			Dictionary<string, object> agentSettings = jsonToDict.parse(json, false)["settings"] as Dictionary<string, object>;
			_settings = MergeObjectUtility.asObject<TechTreeUpgradeSettings>(agentSettings);

			// Registers the before and after handlers for changes to the tech_tree state.
			stateChangeTrack("tech_tree", buffInWorkChangedBefore, buffInWorkChangedAfter);
		}

		public List<string> getCurrentBuffs()
		{
			if (tech_tree == null)
			{
				return new List<string>();
			}
			// Buff names come from the ship template, not from the player's saved buffs, so buffs
			// the player has no record for are included.
			return new List<string>(_techTreeLibrary.itemById(currentShip).buffs.Keys);
		}

		public TechTreeBuffWrapper getBuff(string buffName)
		{
			return getBuff(tech_tree, buffName);
		}

		public TechTreeBuffWrapper getBuff(GOTechTree techTree, string buffName)
		{
			Dictionary<string, GOTechTreeBuff> playerTechBuffs = techTree.buffs;
			TechTree techTreeTemlate = _techTreeLibrary.itemById(techTree.ident);
			// playerBuffData is null when the player has no record for the buff, and template is
			// null when the ship template lacks it; buffData is looked up by name in every case.
			TechTreeBuffWrapper buffWrapper = new TechTreeBuffWrapper(buffName)
			{
				buffData = _buffLibrary.itemById(buffName),
				playerBuffData = playerTechBuffs.ContainsKey(buffName) ? playerTechBuffs[buffName] : null,
				template = techTreeTemlate.buffs != null && techTreeTemlate.buffs.ContainsKey(buffName) ? techTreeTemlate.buffs[buffName] : null
			};
			return buffWrapper;
		}

		public List<string> getAllShipsId()
		{
			return _techTreeLibrary.keys;
		}

		public TechTree getShipById(string shipId)
		{
			return _techTreeLibrary.itemById(shipId);
		}

		public string getUpgradingBuff(out long time)
		{
			// An unlocking buff takes precedence over an updating one; with neither, the result is
			// null and time stays -1.
			string buffName = null;
			time = -1;
			if (tech_tree != null)
			{
				if (tech_tree.unlocking_buff != null && !string.IsNullOrEmpty(tech_tree.unlocking_buff.name))
				{
					buffName = tech_tree.unlocking_buff.name;
					time = tech_tree.unlocking_buff.activate_time;
				}
				else if (tech_tree.updating_buff != null && !string.IsNullOrEmpty(tech_tree.updating_buff.name))
				{
					buffName = tech_tree.updating_buff.name;
					time = tech_tree.updating_buff.activate_time;
				}
			}
			return buffName;
		}

		public List<string> checkBuffRequirements(TechTreeBuffWrapper buffWrapper)
		{
			List<string> completedReqs = new List<string>();

			foreach (Requirement req in buffWrapper.template.reqs)
			{
				// Entities other than the three handled below are checked against 0.
				int entityValue = 0;
				if (req.entity == Requirement.Entity.hero_count)
				{
				    List<PlayerHero> playerHeroes = new List<PlayerHero>(_playerState.state.heroes.by_id.Values);
					// Counts heroes whose status is anything other than open.
					entityValue = playerHeroes.FindAll(hero => hero.status != GOHeroStatus.open).Count;
				}
				if (req.entity == Requirement.Entity.total_hero_weight)
				{
					entityValue = _heroCollectionModel.collectionWeight;
				}
				if (req.entity == Requirement.Entity.cmd_level)
				{
					entityValue = _playerState.state.level;
				}
				if (RequirementsHelper.checkRequirement(req, entityValue))
				{
					// Met requirements are reported by entity name, which the presenter matches
					// against its own requirement list.
					completedReqs.Add(req.entity.ToString());
				}
			}

		    return completedReqs;
        }

        private int playerHeroWeight;

		/// <summary>
		/// Returns true only when, for some buff, the count of met requirements has changed since
		/// the last call, the tech-tree lock flag is off, and all of that buff's requirements are
		/// now met. The first call for a buff only records a baseline (0 while locked), so it never
		/// notifies. Example: a buff with 3 requirements, recorded at 2 and now at 3, gives true.
		/// While locked, stored counts stay as they were.
		/// </summary>
		public bool isSendNotif()
		{
			bool isSendNotif = false;
			bool global_lock = _playerState.state.getGlobalFlag(Quest.GlobalFlags.tech_tree_lock);

			List<string> current_buffs= getCurrentBuffs();
			
			foreach (string buff_name in current_buffs)
			{
				TechTreeBuffWrapper buff = getBuff(buff_name);
				List<string> outOfMinLevel = checkBuffRequirements(buff);

				if (_lastCompleteReq.ContainsKey(buff_name))
				{
					if (_lastCompleteReq[buff_name] != outOfMinLevel.Count && !global_lock)
					{
						_lastCompleteReq[buff_name] = outOfMinLevel.Count;
						if (outOfMinLevel.Count == buff.template.reqs.Count)
						{
							isSendNotif = true;
						}
					}
				}
				else
				{
					_lastCompleteReq.Add(buff_name, global_lock ? 0 : outOfMinLevel.Count );
				}
			}
			
			return isSendNotif;
		}

		public int getRefundPercent()
		{
			// E.g. a refund_coef of 0.5 gives 50.
			return (int)(_settings.refund_coef * 100);
		}

		/// <summary>
		/// Sums the tech_points price of every level each buff has gained above min_level, counting
		/// a level in progress as gained, then scales the sum by refund_coef and rounds up.
		/// Example: min_level 0, current_lvl 2 and this buff upgrading covers levels 1 to 3; 7
		/// points with a coefficient of 0.5 gives ceil(3.5) = 4.
		/// </summary>
		public int getRefundCount()
		{
			int pointCount = 0;

			List<string> currentBuffs = getCurrentBuffs();

			long time;
			string upgradingBuff = getUpgradingBuff(out time);

			foreach(string buffName in currentBuffs)
			{
				TechTreeBuffWrapper buff = getBuff(buffName);
				TechTreeBuff buffTemplate = buff.template;

				int playerBuffCurrentLevel = (upgradingBuff == buffName) ? buff.playerBuffData.current_lvl + 1 : buff.playerBuffData.current_lvl;

				for (int i = buffTemplate.min_level + 1; i <= buffTemplate.max_level; i++)
				{
					if (i <= playerBuffCurrentLevel)
					{
						// Index 1 of a level row is its price; a row that does not parse to a
						// RecompenseHelper adds nothing.
						RecompenseHelper helper = recompenseParser.parse(buffTemplate.levels[i][1]) as RecompenseHelper;
						if (helper != null)
						{
							pointCount += helper.tech_points;
						}
					}
				}
			}
			return (int)System.Math.Ceiling(pointCount * _settings.refund_coef);
		}

		public void buffLevelUp(string buffName, TechTreeBuffWrapper.BuffLevelUpMethod levelUpMethod)
		{
			// Upgrade and unlock are separate server messages; the wrapper's levelUpMethod chooses
			// between them.
			if (levelUpMethod == TechTreeBuffWrapper.BuffLevelUpMethod.upgrade)
			{
				_server.sendMessage(new SMTechTreeLevelUp(buffName));
			}
			else
			{
				_server.sendMessage(new SMTechTreeUnlockBuff(buffName));
			}
		}

		public void buffSkipTime()
		{
			_server.sendMessage(new SMTechTreeSkipTime());
		}

		public void buyNewShip(string shipName)
		{
			_server.sendMessage(new SMTechTreeBuyNewShip(shipName));
		}

		public void changeShipName(string shipName)
		{
			_server.sendMessage(new SMTechTreeChangeShipName(shipName));
		}

		private void buffInWorkChangedBefore(string command, Dictionary<string, object> message)
		{
		    if (_playerState.state.tech_tree != null)
		    {
		        _oldTechTreeName = _playerState.state.tech_tree.ident;
		    }

            // A new list each time, so the after handler sees only the buffs that were in progress
            // just before this update.
            _oldLevelUpBuffCache = new List<string>();
			if (tech_tree != null)
			{
				if (tech_tree.unlocking_buff != null && !string.IsNullOrEmpty(tech_tree.unlocking_buff.name))
				{
					_oldLevelUpBuffCache.Add(tech_tree.unlocking_buff.name);
				}
				if (tech_tree.updating_buff != null && !string.IsNullOrEmpty(tech_tree.updating_buff.name))
				{
					_oldLevelUpBuffCache.Add(tech_tree.updating_buff.name);
				}
			}
		}

		private void buffInWorkChangedAfter(string command, Dictionary<string, object> message)
		{
			// When both in-progress slots are now empty, every buff in the snapshot is reported
			// complete.
			for (int i = 0; i < _oldLevelUpBuffCache.Count; ++i)
			{
				if (tech_tree.unlocking_buff == null && tech_tree.updating_buff == null)
				{
					if (onBuffUpdatingComplete != null)
					{
						onBuffUpdatingComplete(_oldLevelUpBuffCache[i]);
					}
				}
			}
			// Buffs now in progress that are not in the snapshot are announced through
			// onBuffUpdating.
			if (tech_tree.unlocking_buff != null && !_oldLevelUpBuffCache.Contains(tech_tree.unlocking_buff.name))
			{
				if (onBuffUpdating != null)
				{
					onBuffUpdating(tech_tree.unlocking_buff.name);
				}
			}
			if (tech_tree.updating_buff != null && !_oldLevelUpBuffCache.Contains(tech_tree.updating_buff.name))
			{
				if (onBuffUpdating != null)
				{
					onBuffUpdating(tech_tree.updating_buff.name);
				}
			}
            // Raised after every tracked update, whether or not any buff changed.
            if (onShipUpdate != null)
            {
                onShipUpdate();
            }
		    // techtree_changes fires only when the ship ident differs from the one seen before the
		    // update.
		    if (_oldTechTreeName != _playerState.state.tech_tree.ident)
		    {
		        _oldTechTreeName = _playerState.state.tech_tree.ident;
                _eventDispatcher.executeEvent("techtree_changes", null);
		    }
		}
	}
}
