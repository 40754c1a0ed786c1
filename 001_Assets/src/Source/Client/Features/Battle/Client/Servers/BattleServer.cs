/*
 * Sends client-side battle messages: it requests a battle preview, keeps the battle id from the
 * answer, and uses that id for start, step, finish and cancel messages, so a preview answer must
 * arrive before any of those are sent. The preview can be sent with a UI block and an immediate
 * callback, or asynchronously; in the asynchronous case the callback is held until the
 * clan_war_get_enemy handler receives the answer. Finishing goes through the recompense accruer,
 * and on success, rewards from opened gear boosters are merged into the battle's reward before the
 * caller sees it.
 */
using System.Collections.Generic;
using Data.Server;
using Data.Server.Battle;
using Data.Server.Clan;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Inventory;
using Server;
using Server.Auxiliary;
using Core;
using GameGUI;
using GameGUI.Screens;

public class BattleServer : ServerModel, IBattleServer
{
    protected readonly ILog _log;
    protected readonly IClientWithUI _clientWithUI;
    protected readonly IRecompenseAccruer _recompenseAccruer;

    /// <summary>
    /// Set by each preview answer and shared by every later message; empty when the answer held no
    /// nested dictionary.
    /// </summary>
    private string _battleId;
    /// <summary>
    /// Callback for the asynchronous request. Only one is held, so a second request sent before the
    /// answer replaces the first.
    /// </summary>
    private System.Action<Dictionary<string, object>> _nextOnDone;

    public BattleServer(ILog log,
                        IServer server,
                        IClientWithUI clientWithUI,
                        IRecompenseAccruer recompenseAccruer)
        : base(log, server, false)
    {
        _log = log;
        _clientWithUI = clientWithUI;
        _recompenseAccruer = recompenseAccruer;
    }

    public string currentBattleId
    {
        get { return _battleId; }
    }

    public virtual void requestBattle(string type, SMBattlePreviewParams battleData, System.Action<Dictionary<string, object>> onDone)
    {
        _clientWithUI.sendWithUIBlock(new SMBattlePreview(type, battleData),
            (command, userMessage) =>
            {
                // The id is stored before onDone runs, so a callback that sends start already uses
                // this battle's id.
                _battleId = getBattleId(userMessage);

                if (onDone != null) onDone(userMessage);
            }, null);
    }

    public virtual void requestBattleASYNC(string type, SMBattlePreviewParams battleData, System.Action<Dictionary<string, object>> onDone)
    {
        // No UI block here; battlePreview handles the answer.
        _nextOnDone = onDone;
        _server.sendMessage(new SMBattlePreview(type, battleData));
    }

    public virtual void sendStartBattle(bool isAutobattle, System.Action<Dictionary<string, object>> onDone, System.Action<string> onError)
    {
        _clientWithUI.sendWithUIBlock(new SMBattleStart(_battleId, isAutobattle),
                    (command, userMessage) =>
        {
            if (onDone != null) onDone(userMessage);
        }, onError);
    }

    public virtual void sendFinishBattle(BattleResult battleResult, System.Action<RecompenseHandle> onDone)
    {
        // The win flag is sent as 1 or 0, and the reason as its lowercased enum name. On error, no
        // callback reaches the caller; a connection error event is raised instead.
        _recompenseAccruer.sendWithDeferredAccrue(
            new SMBattleFinish(_battleId, battleResult.isWin ? 1 : 0,
                new SMBattleFinishParams
                {
                    qte_count = battleResult.qteWinCount,
                    free_attacks_count = battleResult.qteFreeAttackCount,
                    dmg = battleResult.dmg,
                    dmg_taken = battleResult.dmg_taken,
                    heal = battleResult.heal,
                    enemy_killed = battleResult.enemy_killed,
                    team_killed = battleResult.team_killed,
                    is_flawless_victory = battleResult.flawless_victory,
                    enemy_set_killed = battleResult.enemySetKilled,
                    turn_count = battleResult.turn_count,
                    reason = battleResult.reason.ToString().ToLower()
                }),

            recompense => {
                addGearFromBoosters(recompense);
                onDone(recompense);
            },
            (error) =>
            {
                TheGame.ioc.getClass<IEventDispatcher>().executeEvent("PiratesServer.ConnectionError");
            });
    }

    public virtual void sendBattleStep(BattleResult battleResult)
    {
        // Progress update with the same counters as the finish message but without the win flag or
        // reason; no answer is handled.
        _server.sendMessage(new SMBattleStepUpdate(_battleId,
            new SMBattleFinishParams
            {
                qte_count = battleResult.qteWinCount,
                free_attacks_count = battleResult.qteFreeAttackCount,
                dmg = battleResult.dmg,
                dmg_taken = battleResult.dmg_taken,
                heal = battleResult.heal,
                enemy_killed = battleResult.enemy_killed,
                team_killed = battleResult.team_killed,
                is_flawless_victory = battleResult.flawless_victory,
                enemy_set_killed = battleResult.enemySetKilled,
                turn_count = battleResult.turn_count
            }));
    }

    public virtual void sendCancelBattle()
    {
        _server.sendMessage(new SMBattleCancel(_battleId));
    }

    public virtual void cancelWarBattle()
    {
        _server.sendMessage(new SMClanWarCancelBattle(_battleId));
    }

    void addGearFromBoosters(RecompenseHandle recompense)
    {
        List<BoosterWrapper> boosterHandlers = _recompenseAccruer.boosterHandlers;
        if (boosterHandlers == null)
            return;

        // Walks backwards because matching entries are removed from the shared list during the
        // loop, which would shift later indices in a forward walk. A booster is merged only when
        // it is opened, has a handle and has gear in its inventory; its handle is then disposed
        // and it leaves the accruer's list.
        for (int i = boosterHandlers.Count - 1; i >= 0; i--)
        {
            BoosterWrapper wrapper = boosterHandlers[i];

            if (!wrapper.isOpened || wrapper.handle == null)
                continue;

            var inventory = wrapper.handle.recompense.inventory;
            if (inventory == null)
                continue;

            var typedInventory = RecompenseParser.inventoryByType(inventory);
            
            Dictionary<string, int> gear;
            if (!typedInventory.TryGetValue(Inventory.Gear, out gear)) continue;
           
            recompense.appendRecompense(wrapper.handle.recompense);
            wrapper.handle.Dispose();

            boosterHandlers.Remove(wrapper);
        }
    }

    protected Dictionary<string, System.Object> findEvent(ServerAnswer answer, string commandName)
    {
        // Returns the first event whose name matches, or null when the answer is an error or
        // nothing matches.
        if (!answer.error)
        {
            for (int i = 0; i < answer.eventList.Count; i++)
            {
                Dictionary<string, System.Object> eventData = answer.eventList[i] as Dictionary<string, System.Object>;

                if (checkRequestBattleEvent(eventData, commandName))
                {
                    return eventData;
                }
            }
        }

        return null;
    }

    protected bool checkRequestBattleEvent(Dictionary<string, System.Object> eventData, string findEventName)
    {
        if (eventData == null || eventData.Count == 0)
        {
            return false;
        }

        System.Object type = null;
        eventData.TryGetValue("name", out type);

        // The name must be a string object; any other type counts as no match.
        if (type == null || type.GetType() != typeof(string))
        {
            return false;
        }

        return (type as string) == findEventName;
    }

    protected string getBattleId(Dictionary<string, object> data)
    {
        // Takes the first enumerated top-level value that is a dictionary and returns the key of
        // its first enumerated entry; a value holding an entry keyed b1 yields b1. With no such
        // value, the result is empty.
        string battleId = string.Empty;

        foreach (KeyValuePair<string, object> entry in data)
        {
            var enemyInfo = entry.Value as Dictionary<string, object>;

            if (enemyInfo != null)
            {
                foreach (KeyValuePair<string, object> enemyData in enemyInfo)
                {
                    battleId = enemyData.Key;
                    break;
                }

                break;
            }
        }

        return battleId;
    }
    
    [ServerMessageHandler("clan_war_get_enemy")]
    public void battlePreview(Dictionary<string, object> message)
    {
        Dictionary<string, object> data = ServerMessageUtility.getUserFromEvent(message);

        // The callback is cleared after use, so a later answer with no pending request only
        // updates the id.
        _battleId = getBattleId(data);

        if (_nextOnDone != null)
        {
            _nextOnDone(data);
        }
        _nextOnDone = null;
    }
}
