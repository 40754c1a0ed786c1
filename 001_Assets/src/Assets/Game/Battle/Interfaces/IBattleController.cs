/*
 * Defines shared battle enums: difficulty bands, cutscene object kinds, state kinds, finish
 * reasons and battle types. It also defines BattleInfo and the battle controller contract. The
 * controller is built through init from flow parameters, the model, the screen, settings, the info
 * and a result holder, and is then started with startBattle. It drives gestures and damage display
 * and reports progress to the view through its events.
 */
namespace Game.Battle {
    using System;


    using Data.Battle;
    using Data.GameObjects;
    using GameGUI;



    /// <summary>
    /// The existing notes use strict bounds, so 60% left falls into Normal, while exactly 85% or
    /// exactly 50% matches no band as written.
    /// </summary>
    public enum BattleDifficulty {
        /// <summary>
		/// Осталось > 85%
		/// </summary>
		Easy,
        /// <summary>
		/// 85% > Осталось > 50%
		/// </summary>
		Normal,
        /// <summary>
		/// 50% > Осталось
		/// </summary>
		Hard
    }



    public enum CutsceneObjectType {
        None,
        Attack,
        Crit,
        Freeattack,
        Special,
        QTESuccess,
        QTEFail,
        BattleGroundObject
    }



    public enum BattleStateType {
        AlliesPresent,
        Dodge,
        Selector,
        Action,
        Neutral,
        End,
        EndLoop,
        PhaseEnd
    }



    public struct BattleInfo {
        public BattleType type;
        public string eventId;
    }



    public enum BattleReason {
        Finish,
        Suspend
    }



    /// <summary>
    /// All is declared first without a value, so it is 0 and is what default(BattleType) gives.
    /// </summary>
    public enum BattleType {
        All,
        Tutorial,
        MainEncounter,
        SideEncounter,
        HardModeEncounter,
        PvPShip,
        Tournament,
        PVPBuilding,
        Weekly,
        Boss,
        ClanWar,
        TreasureHunt
    }
    
     public interface IBattleController {
        event Action<GOHero[]> onHeroesCreate;
        event Action<CutsceneSequence> onPlayNextSequence;
        event Action<string> onShowGesture;
        event Action<float> onGestureComplete;
        event Action<BattleType> onBattleIsStarted;
        event Action onFreeAttack;
        event Action<bool> onSelector;
        event Action onTacticsShowed;
        event Action onTacticSelected;
        /// <summary>
        /// onTacticSet is a Func event; when it is raised as a multicast delegate, only the last
        /// handler's string array is returned.
        /// </summary>
        event Func<string[]> onTacticSet;
        event Action<int> onPlayerRageChanged;
        event Action onBattleEnd;
        event Action onShowEndDialog;
        event Action onNewBattleStep;

        string currentArena { get; }
        bool isAutoBattle { get; }
        bool isBattleReady { get; }
        bool isTreasureHuntStepIsOver { get; }
        bool isLastTreasureHuntBattle { get; set; }

        void init(
            BattleFlowParameters battleFlowParameters,
            IBattleModel battleModel,
            IBattleScreen battleView,
            BattleSettings battleSettings,
            BattleInfo battleInfo,
            BattleResult battleResult);
        void shutdown();

        void startBattle();



        void generateAutoBattle();
        void generateBattleStepWithResult(float result);

        bool tutorialLockGestureFail { get; set; }
        void showGesture(string gestureName, Data.Battle.GestureChangedMeta meta, bool isLast);
        void changeGestureEnabled(bool enabled);
        object getLastGestureData();

        void showDamage();
        void addRageToSide(HeroSide side, float rageCount);
        void setFatalityChance(float newFatalityChance);

        // changes current SeqeunceSet of Battle(Swamp, Winter etc.). Used with plot Tutorials
        void changeSequenceSet(string setName);

        void sendStat(BattleResult result, bool isBattleStart = false);
	
        string getMaterialSoundGroupName();
    }
}
