/*
 * Static helpers that read mission and quest timing from the player state and search quest
 * templates for action data. The timing helpers get the player state, quest library and server
 * time through TheGame.ioc and work with timestamps. The findAction overloads walk a template's
 * phases and return the first action of a given type that passes a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.GameObjects;
using Game;
using Game.Mission;
using Game.Quest;
using Game.Requirements;
using Server;

public static class QuestHelper
{
	public const int MissionPreliminaryEndTime = 900; // 15 min
	public const int MiscellaneousPreliminaryEndTime = 300; // 5 min

    public const string FreeCurrencyBoosterQuestId = "quest_free_reward";
    public const string FreeBoosterQuestId = "quest_free_booster";
    public const string CashBackQuest = "quest_cashback";

	public static bool hasPreliminaryEnd(this MissionWrapper missionWrapper, out int remaining)
	{
		// Returns false, with remaining at -1, when there is no mission, no active episode or no
		// initial quest. A true result only means a lookup was made: remaining can still be -1
		// from questMissionRemainTime, or negative once the quest's time has run out.
		remaining = -1;
		if (missionWrapper == null 
		    || missionWrapper.mission == null
		    || missionWrapper.mission.active_episodes == null
		    || missionWrapper.mission.active_episodes.Count == 0
		    || string.IsNullOrEmpty(missionWrapper.missionTemplate.initial_quest))
		{
			return false;
		}

		var playerState = TheGame.ioc.getClass<IPlayerState>();
		GOPlayer gamer = playerState.state;
		remaining = questMissionRemainTime(missionWrapper.missionTemplate, gamer.quests.current);

		return true;
	}

	public static int questMissionRemainTime(GOMissionTemplate missionTemplate, Dictionary<string, GOPlayerQuest> currentQuests)
	{
		if (missionTemplate == null)
		{
			return -1;
		}

		IQuestLibrary questLibrary = TheGame.ioc.getClass<IQuestLibrary>();
		string initialQuest = missionTemplate.initial_quest;
		// Returns -1 unless the initial quest is both among the player's current quests and in the
		// library.
		if (string.IsNullOrEmpty(initialQuest) 
		    || !currentQuests.ContainsKey(initialQuest)
		    || !questLibrary.keys.Contains(initialQuest))
		{
			return -1;
		}

		IServerTime serverTime = TheGame.ioc.getClass<IServerTime>();
		GOPlayerQuest doQuest = currentQuests[initialQuest];
		int duration = questLibrary.itemById(initialQuest).duration;

		// Gives the time left before the quest's duration runs out; for example, start 1000,
		// duration 900 and now 1500 give 400, and after expiry the value is negative.
		long timeLeft = doQuest.start_quest + duration - serverTime.nowTimestamp;
		return (int)timeLeft;
	}

    public static int questMissionCooldownTime(this MissionWrapper missionWrapper, out int cooldownTime)
    {
        // Returns the timestamp at which the initial quest's cooldown ends and sets cooldownTime
        // to the cooldown length; both stay 0 when the quest is not on cooldown. For example,
        // cooldown_at 2000 with duration 600 returns 2600, with cooldownTime set to 600.
        int cooldownAt = 0;
        cooldownTime = 0;
        if (missionWrapper == null || missionWrapper.missionTemplate == null 
            || string.IsNullOrEmpty(missionWrapper.missionTemplate.initial_quest))
        {
            return cooldownAt;
        }
        var playerState = TheGame.ioc.getClass<IPlayerState>();
        if (playerState.state.quests.on_cooldown.ContainsKey(missionWrapper.missionTemplate.initial_quest))
        {
            GOPlayerCooldownQuest cooldownQuest = playerState.state.quests.on_cooldown[missionWrapper.missionTemplate.initial_quest];
            cooldownTime = cooldownQuest.cooldown_duration;
            cooldownAt = (int)(cooldownQuest.cooldown_at + cooldownQuest.cooldown_duration);
        }
        return cooldownAt;
    }

    /// <summary>
    /// Find action in quest by predicate
    /// </summary>
    public static T findAction<T>(this QuestTemplate quest, Func<T, bool> predicate)
        where T : BaseActionData
    {
        List<Requirement> phaseRequirements;
        return findAction(quest, predicate, out phaseRequirements);
    }

    /// <summary>
    /// Find action in quest by predicate and get phase requirements for finded action
    /// </summary>
    public static T findAction<T>(this QuestTemplate quest, Func<T, bool> predicate, out List<Requirement> phaseRequirements)
        where T : BaseActionData
    {
        // Nodes are searched in dictionary order, with init actions before exit actions within
        // each phase. The first match wins and sets phaseRequirements to its phase's reqs;
        // phaseRequirements stays null when nothing matches.
        phaseRequirements = null;
        if (quest == null || quest.nodes == null)
            return null;

        foreach (var node in quest.nodes)
        {
            GOQuestPhase phase = node.Value;

            T action = findAction(phase.init, predicate) 
                        ?? findAction(phase.exit, predicate);

            if (action != null)
            {
                phaseRequirements = phase.reqs;
                return action;
            }
        }
        return null;
    }

    private static T findAction<T>(Dictionary<string, List<GOQuestActionData>> phaseActionsDictionary, Func<T, bool> predicate)
        where T : BaseActionData
    {
        if (phaseActionsDictionary == null)
            return null;

        // Every action-type list in the phase is scanned, and the predicate is called only for
        // actions whose data is of type T.
        foreach (var actionsDictionary in phaseActionsDictionary)
        {
            List<GOQuestActionData> actionsArray = actionsDictionary.Value;
            for (int i = 0, iLen=actionsArray.Count; i < iLen; i++)
            {
                GOQuestActionData actionData = actionsArray[i];

                var action = actionData.actionData as T;
                if (action != null && predicate(action))
                    return action;
            }
        }

        return null;
    }
}
