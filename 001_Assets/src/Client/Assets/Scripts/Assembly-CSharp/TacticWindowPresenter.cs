/*
 * Opens and drives the tactics window before a battle. init loads the window and groups the
 * player's heroes by tactic name, one group per tactic. It then lists every faction except random,
 * preselects the first one, shows the window and locks it when lockedText is non-empty. Faction
 * picks from the window are resolved to a tactic through the heroes library's faction parameters
 * and the tactics library. lockMe, unlockMe and shutdown do nothing until init has loaded a
 * window.
 */
using System;
using System.Collections.Generic;
using Game;
using Data;
using GameGUI;
using Data.Battle;
using Data.GameObjects;
using GameGUI.Windows;
using Game.Auxiliary;

public class TacticWindowPresenter {

    IGUIManager _guiManager;
    ISimpleLibrary<BattleTactic> _tacticsLibrary;
    IHeroesLibrary _heroesLibrary;

    TacticsWindow _currentWindow;

    public TacticWindowPresenter(IGUIManager guiManager, ISimpleLibrary<BattleTactic> tacticsLibrary,
        IHeroesLibrary heroesLibrary) {
        _guiManager = guiManager;
        _tacticsLibrary = tacticsLibrary;
        _heroesLibrary = heroesLibrary;
    }

    public void init(List<PlayerHero> heroes, bool isAutobattle, bool isAutoBattleVisible, 
        RecompenseHelper battlePrice, RecompenseHelper autobattlePrice, Action toBattle, Action onAutobattle,
            string lockedText, LockReason reason) {
        _currentWindow = _guiManager.loadWindow<TacticsWindow>();

        // Names come from the enum in declaration order with random removed; the first remaining
        // name is preselected, so the enum needs at least one other member.
        List<string> tacticNames = new List<string>(Enum.GetNames(typeof(GOHeroFactionWithRandom)));
        tacticNames.Remove(GOHeroFactionWithRandom.random.ToString());
        updateCurrentTactics(heroes);
        updateAllFactions(tacticNames.ToArray());

        _currentWindow.onFactionSelected += factionSelected;
        factionSelected(tacticNames[0]);

        _currentWindow.init(heroes.Count, isAutobattle, isAutoBattleVisible, battlePrice, autobattlePrice, toBattle, onAutobattle);
        // An empty hero list gives the battle button its replay caption.
        _currentWindow.setBattleButtonText(heroes.Count == 0 ? BattleTypeCapture.replay : BattleTypeCapture.battle);

        // A hidden autobattle hides both its normal and its locked button.
        if (!isAutoBattleVisible) {
            _currentWindow.autobattleButton.gameObject.SetActive(false);
                _currentWindow.autobattleLockButton.gameObject.SetActive(false);
            }

        _currentWindow.show();

        if (!string.IsNullOrEmpty(lockedText)) {
            lockMe(lockedText, reason);
        } else {
            unlockMe();
        }
    }

    public void shutdown() {
        if (_currentWindow != null) {
            _currentWindow.close();
        }
    }

    private void factionSelected(string factionName)
    {
        // Enum.Parse throws if factionName is not also a GOHeroFaction name.
        var tacticId = _heroesLibrary.factionsParams[factionName].tactic;
        var battleTactic = _tacticsLibrary.itemById(tacticId);
        _currentWindow.selectFaction(factionName, GUIConstant.factionColor((GOHeroFaction)Enum.Parse(typeof(GOHeroFaction), factionName)),
            tacticId, battleTactic);
    }

    private void updateCurrentTactics (List<PlayerHero> playerHeroes) {
        // Example: heroes with tactics A, A, B give group A with 2 heroes and group B with 1.
        Dictionary<string, List<GOHero>> heroesByTType = new Dictionary<string, List<GOHero>>();
        for (int i = 0; i < playerHeroes.Count; i++) {
            GOHero item = playerHeroes[i].goHero;
            if (heroesByTType.ContainsKey(item.TacticName)) {
                heroesByTType[item.TacticName].Add(item);
            } else {
                heroesByTType.Add(item.TacticName, new List<GOHero> { item });
            }
        }

        // Set once any tactic has two or more heroes; widths change only when there is also more
        // than one group, so A, A, B widens but A, A alone does not.
        bool wideGroup = false;

        foreach (KeyValuePair<string, List<GOHero>> tacticHeroGroup in heroesByTType) {
            _currentWindow.createTacticGroup(new BattleTacticExtension(tacticHeroGroup.Key, _tacticsLibrary.itemById(tacticHeroGroup.Key), tacticHeroGroup.Value.Count), tacticHeroGroup.Value.ToArray());
            if (tacticHeroGroup.Value.Count > 1) {
                wideGroup = true;
            }
        }

        // Sorting runs after every group has been created.
        _currentWindow.sortTacticGroup();
        if (wideGroup && heroesByTType.Count > 1) {
            _currentWindow.changeGroupWidth();
        }
    }

    private void updateAllFactions (string[] factions) {
        _currentWindow.updateAllFactions(factions);
    }

    public void lockMe (String lockedText, LockReason reason) {
        if (_currentWindow != null) {
            _currentWindow.lockMe(lockedText, reason);
        }
    }

    public void unlockMe () {
        if (_currentWindow != null) {
            _currentWindow.unlockMe();
        }
    }

}
