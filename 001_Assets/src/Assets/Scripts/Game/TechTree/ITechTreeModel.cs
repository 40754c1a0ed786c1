/*
 * Tech tree model that lists current buffs and ship ids and looks up buffs by name on the current
 * tree or on a given GOTechTree. It checks buff requirements into a list of strings and handles
 * buff level-ups, time skips, ship purchase and renaming. Start and complete events carry a buff
 * name, and getUpgradingBuff returns a name together with a time through an out long.
 */
using Data.GameObjects;
using System;
using System.Collections.Generic;

namespace Game.TechTree {
    public interface ITechTreeModel {
        event Action<string> onBuffUpdating;
        event Action<string> onBuffUpdatingComplete;
        event Action onShipUpdate;

        TechTreeUpgradeSettings _settings { get; }
        string currentShip { get; }

        List<string> getCurrentBuffs();
        TechTreeBuffWrapper getBuff(string buffName);
        TechTreeBuffWrapper getBuff(
            Data.GameObjects.GOTechTree techTree, string buffName
        );
        List<string> getAllShipsId();
        TechTree getShipById(string shipId);


        List<string> checkBuffRequirements(TechTreeBuffWrapper buffWrapper);
        bool isSendNotif();

        void buffLevelUp(
            string buffName, TechTreeBuffWrapper.BuffLevelUpMethod levelUpMethod
        );
        void buffSkipTime();
        void buyNewShip(string shipName);
        void changeShipName(string shipName);

        string getUpgradingBuff(out long time);
        int getRefundPercent();
        int getRefundCount();
    }
}
