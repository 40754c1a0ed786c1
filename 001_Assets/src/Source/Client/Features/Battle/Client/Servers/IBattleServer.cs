/*
 * Contract for a battle's server exchange: request a battle, start it, send steps, then finish or
 * cancel. currentBattleId names the battle in progress.
 */
using System.Collections.Generic;
using Data.Server.Battle;
using Game.Battle;
using Server.Auxiliary;

public interface IBattleServer
{
    string currentBattleId { get; }

    void requestBattle(string type, SMBattlePreviewParams battleData, System.Action<Dictionary<string, object>> onDone);
    void requestBattleASYNC(string type, SMBattlePreviewParams battleData, System.Action<Dictionary<string, object>> onDone);
    void sendStartBattle(bool isAutobattle, System.Action<Dictionary<string, object>> onDone, System.Action<string> onError);
    /// <summary>
    /// The finish call sends the battle result and hands back a recompense handle through onDone.
    /// </summary>
    void sendFinishBattle(BattleResult battleResult, System.Action<RecompenseHandle> onDone);
    void sendBattleStep(BattleResult battleResult);
    void sendCancelBattle();
    void cancelWarBattle();
}
