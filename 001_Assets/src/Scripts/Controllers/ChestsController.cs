/*
 * Limits how many chests in a region are playable by elapsed mission time. Settings load from
 * chest_settings.json at construction. updateChestsData derives the current period from the
 * quest's remaining time, computes the allowed total, keeps collected and lost counts per region
 * in remote storage, and marks surplus active or locked chests as Waited. The stored record resets
 * when the initial quest's start time changes.
 */
using System.Collections.Generic;
using Common;
using Game;
using Game.Mission;
using Game.MapObjects.Data;
using GameGUI.Windows.Clan;
using UnityEngine;

public class ChestsSettings
{
    public int                               period;
    public int                               chestsPerPeriod;
    /// <summary>
    /// Every regionId passed to updateChestsData must be a key here, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, int>           maxChestsPerRegion = new Dictionary<string, int>();
    
    public ChestsSettings()
    {
    }
}

public class ChestsData
{
    public int   collectedChests;
    public int   lostChests;
    public long  questStartTime;
    
    public ChestsData()
    {
    }
}

public class ChestsController : IChestsController
{
    private const string ChestsSettingsFileName = "chest_settings.json";
    private const string ChestsRemoteKey = "region_{0}_chest";
    
    private ChestsSettings _chestsSettings = new ChestsSettings();
    
    private readonly IGameModel _gameModel;

    public ChestsController(IGameModel gameModel, IWritableStorage storage, IJsonToDictionary jsonToDict)
    {
        _gameModel = gameModel;
        
        var dataStr = storage.readText(ChestsSettingsFileName);
        _chestsSettings = MergeObjectUtility.asObject<ChestsSettings>(jsonToDict.parse(dataStr));
    }

    private int questRemainTime(MissionWrapper mission)
    {
        int remainTime = -1;
        QuestHelper.hasPreliminaryEnd(mission, out remainTime);
        return remainTime;
    }
    
    private int currentPeriod(MissionWrapper mission)
    {
        // Integer math over a 24-hour window in seconds. E.g. period 6 with 10 h left: 24 - 10 - 1
        // = 13, 13 / 6 = 2, plus 1 gives period 3.
        return (24 - questRemainTime(mission) / 3600 - 1) / _chestsSettings.period + 1;
    }
    
    public bool updateChestsData(MapObjectPooled<MapObjectChest> objects, string regionId, MissionWrapper missionWrapper)
    {
        int curPeriod = currentPeriod(missionWrapper);
        int allChestsCount = curPeriod * _chestsSettings.chestsPerPeriod;

        int collectedChestsCount = objects.pooled.FindAll(chest => chest.state == MapObjectChest.State.Finished).Count;

        long questStartTime = -1;
        
        // Returns false, leaving chests untouched, when the initial quest is not current; with no
        // initial quest the start time stays -1.
        if (!string.IsNullOrEmpty(missionWrapper.missionTemplate.initial_quest))
        {
            if (!_gameModel.player.quests.current.ContainsKey(missionWrapper.missionTemplate.initial_quest))
            {
                return false;
            }
            
            var mainQuest = _gameModel.player.quests.current[missionWrapper.missionTemplate.initial_quest];

            if (mainQuest != null)
            {
                questStartTime = mainQuest.start_quest;
            }
        }
        
        var key = string.Format(ChestsRemoteKey, regionId);

        var chestsData = _gameModel.remoteLoad<ChestsData>(key);
        
        // A missing record or a new quest start time starts a fresh record with zero lost chests.
        if (chestsData == null || chestsData.questStartTime != questStartTime)
        {        
            chestsData = new ChestsData()
            {
                questStartTime = questStartTime 
            };
        }
        
        chestsData.collectedChests = collectedChestsCount;

        // E.g. 6 allowed, 2 collected, 0 lost, region cap 3: 6 - 2 - 0 - 3 = 1 chest is added to
        // lost, leaving 3 still allowed.
        var diffChests = allChestsCount - chestsData.collectedChests - chestsData.lostChests
                                       - _chestsSettings.maxChestsPerRegion[regionId];

        if (diffChests > 0)
            chestsData.lostChests += diffChests;

        // Reloads the stored record so the save is skipped when nothing changed.
        saveChests(key, _gameModel.remoteLoad<ChestsData>(key), chestsData);

        var remaingChestsAllowed = allChestsCount - chestsData.collectedChests - chestsData.lostChests;
        
        var chestsPerPeriodCount = 0;
        // Active or Locked chests keep their state in list order until the allowance is used; the
        // rest become Waited, all of them when the allowance is 0 or less.
        foreach (var chest in objects.pooled)
        {
            if (chest.state != MapObjectChest.State.Active && chest.state != MapObjectChest.State.Locked)
                continue;

            if (chestsPerPeriodCount >= remaingChestsAllowed)
            {
                chest.state = MapObjectChest.State.Waited;
            }
            else
            {
                chestsPerPeriodCount++;
            }
        }
        return true;
    }

    private void saveChests(string regionKey, ChestsData oldData, ChestsData newData)
    {
        if (oldData != null &&
            oldData.lostChests == newData.lostChests &&
            oldData.questStartTime == newData.questStartTime &&
            oldData.collectedChests == newData.collectedChests)
            return;
        
        _gameModel.remoteSave(regionKey, newData);
    }
}
