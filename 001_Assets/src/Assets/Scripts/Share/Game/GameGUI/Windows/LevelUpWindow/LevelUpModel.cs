/*
 * Works out which game features open at a given player level, for the level-up window. unlockNames
 * runs a fixed sequence of checkers; each compares a requirement level from the quest, tournament,
 * PvP building or PvP ship library, the chat data or the weekly quest against the level and
 * returns one UnlockItemInfo or null. The list keeps the checkers' order and always ends with the
 * heroes_recovered Restore entry, so it is never empty. The item type decides the icon in
 * Unlock.setIcon and the template in LevelUpWindow.getUnlockPrefab.
 */
using System.Collections.Generic;
using Common;
using Data;
using Data.GameObjects;
using Game;
using Game.PvP.Building;
using Game.PvP.Tournaments;
using Game.Quest;
using Game.Requirements;
using Game.Ship;

namespace GameGUI.Windows.LevelUp {
  #region ViewModels
  /// <summary>
  /// The name is a localization key given to Unlock.unlockName; the type chooses the icon and the
  /// template.
  /// </summary>
  public class UnlockItemInfo {
    public enum ListItemTypes {
      Unlock
      , Restore
      , Ship
      , Chat
    }

    public string name;
    public ListItemTypes type;

    public UnlockItemInfo(string name, ListItemTypes type) {
      this.name = name;
      this.type = type;
    }
  }
  #endregion

  public class LevelUpModel : ILevelUpModel {
    public const string HeroesRecovered = "heroes_recovered";

    private readonly IPlayerState _playerState;
    private readonly IQuestLibrary _questLibrary;
    private readonly ISimpleLibrary<TournamentTemplate> _tournamentLibrary;
    private readonly ISimpleLibrary<PvPBuildingTemplate> _pvpBuildingLibrary;
    private readonly ISimpleLibrary<PvPShipsTemplate> _pvpShipsTemplate;

    #region ILevelUpModel
    public List<UnlockItemInfo> unlockNames(int level) {
      List<UnlockItemInfo> result = new List<UnlockItemInfo>();

      // Example: at a level where only the weekly quest and a tournament unlock, the result is
      // weekly, tournaments, heroes_recovered, in that order.
      result.addNotNull(weeklyUnlocks(level));
      result.addNotNull(shipsUnlocks(level));
      result.addNotNull(pvpShipsUnlocks(level));
      result.addNotNull(tournamentsUnlocks(level));
      result.addNotNull(dailiesUnlocks(level));
      result.addNotNull(pvpBuildingsUnlocks(level));
      result.addNotNull(heroTasksUnlocks(level));
      result.addNotNull(autoBattleUnlocks(level, "quest_autobattle_pve_enabled", "auto_attack"));
      result.addNotNull(clanUnlock(level));
      result.addNotNull(techTreeUnlock(level));
      result.addNotNull(chatUnlock(level));

      result.Add(new UnlockItemInfo(HeroesRecovered, UnlockItemInfo.ListItemTypes.Restore));

      return result;
    }
    #endregion

    public LevelUpModel(IPlayerState playerState,
                        IQuestLibrary questLibrary,
                        ISimpleLibrary<TournamentTemplate> tournamentLibrary,
                        ISimpleLibrary<PvPBuildingTemplate> pvpBuildingLibrary,
                        ISimpleLibrary<PvPShipsTemplate> pvpShipsTemplate) {
      _playerState = playerState;
      _questLibrary = questLibrary;
      _tournamentLibrary = tournamentLibrary;
      _pvpBuildingLibrary = pvpBuildingLibrary;
      _pvpShipsTemplate = pvpShipsTemplate;
    }

    /// <summary>
    /// Exact match only: the entry appears at the level equal to req_level and at no other.
    /// </summary>
    UnlockItemInfo chatUnlock(int level) {
      if (Chat.ChatHelper.chatData.req_level == level) {
        return new UnlockItemInfo("private_message", UnlockItemInfo.ListItemTypes.Chat);
      }

      return null;
    }

    UnlockItemInfo techTreeUnlock(int level) {
      int techLevel = _questLibrary.requirements(GlobalFlags.tech_tree_lock).level();
      if (techLevel == level) {
        // Uses the Ship type, so it gets the ship icon and the hero-recovered template rather than
        // the unlock container.
        return new UnlockItemInfo("tech_tree", UnlockItemInfo.ListItemTypes.Ship);
      }

      return null;
    }

    UnlockItemInfo weeklyUnlocks(int level) {
      QuestTemplate weeklyQuestTemplate = WeeklyQuestHelper.getAnyWeeklyQuest();
      int weekly = weeklyQuestTemplate.reqs.level();
      if (weekly == level) {
        return new UnlockItemInfo("weekly", UnlockItemInfo.ListItemTypes.Unlock);
      }

      return null;
    }

    UnlockItemInfo shipsUnlocks(int level) {
      // Only the first key with the quest_ship_enable prefix, in the library's key order, is
      // examined; its result, match or null, is returned at once.
      foreach (var item in _questLibrary.keys) {
        if (item.StartsWith("quest_ship_enable")) {
          QuestTemplate template = _questLibrary.itemById(item);
          var ships = template.reqs.level();
          if (ships == level) {
            return new UnlockItemInfo("ships", UnlockItemInfo.ListItemTypes.Unlock);
          }

          return null;
        }
      }

      return null;
    }

    UnlockItemInfo pvpShipsUnlocks(int level) {
      List<string> templates = _pvpShipsTemplate.keys;
      // Any PvP ship template whose requirement level equals level yields one ships entry, with
      // the same name as shipsUnlocks, so both can appear.
      for (int i = 0; i < templates.Count; ++i) {
        int shipLevel = _pvpShipsTemplate.itemById(templates[i]).requirements.level();
        if (shipLevel == level) {
          return new UnlockItemInfo("ships", UnlockItemInfo.ListItemTypes.Unlock);
        }
      }

      return null;
    }

    UnlockItemInfo tournamentsUnlocks(int level) {
      foreach (var item in _tournamentLibrary.keys) {
        TournamentTemplate tournamentTemplate = _tournamentLibrary.itemById(item);

        // Tournaments with enable other than 1 are skipped.
        if (tournamentTemplate.enable != 1) {
          continue;
        }

        int tournaments = tournamentTemplate.requirements.level();
        if (tournaments == level) {
          return new UnlockItemInfo("tournaments", UnlockItemInfo.ListItemTypes.Unlock);
        }
      }

      return null;
    }

    UnlockItemInfo dailiesUnlocks(int level) {
      foreach (var item in _questLibrary.keys) {
        QuestTemplate template = _questLibrary.itemById(item);

        // Only quests tagged both daily and interface_show count.
        if (!template.hasTag(QuestTags.daily) ||
          !template.hasTag(QuestTags.interface_show)) {
          continue;
        }

        int dailies = template.reqs.level();
        if (dailies == level) {
          return new UnlockItemInfo("daily_quests", UnlockItemInfo.ListItemTypes.Unlock);
        }
      }

      return null;
    }

    UnlockItemInfo pvpBuildingsUnlocks(int level) {
      //pvp buildings
      foreach (var id in _pvpBuildingLibrary.keys) {
        var template = _pvpBuildingLibrary.itemById(id);
        var reqLvl = template.requirements.level();

        string path = string.Empty;
        // A building counts only with a positive requirement level equal to level, in a region the
        // player has opened, and when find returns null for a template naming it as inheritor.
        if (reqLvl > 0 &&
            reqLvl == level &&
            _playerState.state.regions.regionOpened(template.region) &&
            _pvpBuildingLibrary.find(buildingTemplate => buildingTemplate.inheritor == id, out path) == null) {
          return new UnlockItemInfo("pvp_sites", UnlockItemInfo.ListItemTypes.Unlock);
        }
      }

      return null;
    }

    UnlockItemInfo heroTasksUnlocks(int level) {
      //hero tasks
      int tasks = _questLibrary.requirements(GlobalFlags.hero_tasks_lock).level();
      // A level of 0 or less never matches.
      if (tasks > 0 && tasks == level) {
        return new UnlockItemInfo("hero_tasks", UnlockItemInfo.ListItemTypes.Unlock);
      }

      return null;
    }

    /// <summary>
    /// Called with the PvE auto-battle prefix and auto_attack; like shipsUnlocks it checks only the
    /// first matching key, and a level of 0 or less never matches.
    /// </summary>
    UnlockItemInfo autoBattleUnlocks(int level, string questName, string unlockType) {
      foreach (var item in _questLibrary.keys) {
        if (item.StartsWith(questName)) {
          QuestTemplate template = _questLibrary.itemById(item);
          var pvp = template.reqs.level();
          if (pvp > 0 && pvp == level) {
            return new UnlockItemInfo(unlockType, UnlockItemInfo.ListItemTypes.Unlock);
          }

          return null;
        }
      }

      return null;
    }

    UnlockItemInfo clanUnlock(int level) {
      foreach (var item in _questLibrary.keys) {
        if (item.StartsWith("quest_clan_unlock")) {
          QuestTemplate template = _questLibrary.itemById(item);
          // Reads the level from the goals of node unlock_1 rather than from reqs; that node must
          // exist in the first quest_clan_unlock quest.
          var pvp = template.nodes["unlock_1"].goals.level();
          if (pvp == level) {
            return new UnlockItemInfo("clan", UnlockItemInfo.ListItemTypes.Unlock);
          }

          return null;
        }
      }

      return null;
    }
  }//class
}//namespace
