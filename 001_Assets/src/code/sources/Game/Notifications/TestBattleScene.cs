/*
 * A debug screen for setting up and running test battles. Start loads the saved battle settings,
 * or fresh defaults when none are saved. It fills the arena, modification and hero controls from
 * those settings and wires each control to write back into the same settings object. Fight starts
 * one battle through a new GUIEditorMediator. Auto fight runs a chain of auto battles: each battle
 * end updates the counters and, one frame later, starts the next battle until the attempt count is
 * reached. Both buttons save the settings locally. The team weight labels are recomputed whenever
 * a hero control changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using Game.Battle;
using Game;
using Game.Battle.Modification;
using Core;
using GameGUI;

public class TestBattleScene : GUIScreen
{
    /// <summary>
    /// Controls for one hero slot; prepareHeroes pairs element i with entry i of the matching hero
    /// data list.
    /// </summary>
    [System.Serializable]
    public class HeroSettings
    {
        public Dropdown heroesList;
        public InputField level;
        public Slider enhance;
        public Text enhanceText;
    }

    const string BattleSettingsFileName = "TestBattleSettings";
    public TestBattle testBattle;
    public Dropdown arenaDropDown;
    public Dropdown modificationDropDown;

    public Slider attackProbabilitySlider;
    public InputField attackProbabilityValue;
    public Text alliesWeight;
    public Text enemiesWeight;
    public HeroSettings[] playerHeroes;
    public HeroSettings[] enemyHeroes;
    public Slider autobattleProgress;
    public InputField attemptCountText;
    public Text battleCountText;
    public Text winCountText;
    public Button fightButton;
    public Button autoFightButton;

    LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();
    LazyInjection<IGUIManager> _guiManager = new LazyInjection<IGUIManager>();
    LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();
    /// <summary>
    /// State of the current auto fight series: battles finished, battles requested, and wins so
    /// far.
    /// </summary>
    int attempt = 0;
    int attemptCount = 0;
    int winCount = 0;

    private List<string> _heroesName;

    protected override void Start()
    {
        base.Start();

        testBattle.battleSettings = _gameModel.instance.localLoad<TestBattle.BattleSettings>(BattleSettingsFileName);
        // A null load means nothing was saved yet, so default settings are used.
        if (testBattle.battleSettings == null)
        {
            testBattle.battleSettings = new TestBattle.BattleSettings();
        }

        _heroesName = getHeroesName();

        arenaDropDown.AddOptions(new List<string>(Enum.GetNames(typeof(BattleArena))));
        // FindIndex gives -1 when the saved arena name is not among the enum names.
        arenaDropDown.value = arenaDropDown.options.FindIndex(option => option.text == testBattle.battleSettings.arena);
        arenaDropDown.onValueChanged.AddListener(value => {
            testBattle.battleSettings.arena = arenaDropDown.options[value].text;
        });

        var modificationLibrary = IoCUtility.instantiateWithDependencies<ModificationLibrary>(TheGame.ioc);
        modificationLibrary.update();
        List<string> modificationKeys = new List<string>(modificationLibrary.keys);
        // "none" is put first in the list, and the chosen text is stored as is, so "none" itself
        // ends up in the settings.
        modificationKeys.Insert(0, "none");
        modificationDropDown.AddOptions(modificationKeys);
        modificationDropDown.value = modificationDropDown.options.FindIndex(option => option.text == testBattle.battleSettings.modification);
        modificationDropDown.onValueChanged.AddListener(value => {
            testBattle.battleSettings.modification = modificationDropDown.options[value].text;
        });

        attackProbabilitySlider.value = testBattle.battleSettings.attackProbability;
        attackProbabilityValue.text = attackProbabilitySlider.value.ToString();
        attackProbabilitySlider.onValueChanged.AddListener(value => {
            attackProbabilityValue.text = value.ToString();
            // The slider's float value is stored truncated to int.
            testBattle.battleSettings.attackProbability = (int)value;
        });

        // Typed text is parsed, with 0 used when parsing fails, and pushed into the slider. A
        // changed slider value then runs the slider listener, which rewrites the text and the
        // settings.
        attackProbabilityValue.onEndEdit.AddListener(value => {
            int intValue = 0;
            int.TryParse(value, out intValue);
            attackProbabilitySlider.value = intValue;
        });

        prepareHeroes(playerHeroes, testBattle.battleSettings.allies);
        prepareHeroes(enemyHeroes, testBattle.battleSettings.enemies);
        // Called after both teams are filled in, so the labels reflect the loaded settings.
        updateWeights();
        fightButton.onClick.AddListener(() => {
            GUIEditorMediator battle = IoCHelper.instantiate<GUIEditorMediator>();
            battle.init(new BattleFlowParameters
            {
                isShowEndSequence = true,
                isShowStartSequence = true,
                battleArena = testBattle.battleSettings.arena,
                isReturnOnPreviousScreen = true

            }, testBattle.battleSettings, testBattle.battleSettings.modification);

            // Settings are saved after the single battle is set up; the auto fight button saves
            // before its first battle.
            _gameModel.instance.localSave(testBattle.battleSettings, BattleSettingsFileName);
        });

        autoFightButton.onClick.AddListener(() => {
            attempt = 0;
            attemptCount = int.Parse(attemptCountText.text);
            winCount = 0;
            _gameModel.instance.localSave(testBattle.battleSettings, BattleSettingsFileName);
            autoBattle();
        });
    }

    void autoBattle()
    {
        // Ends the series once the number of finished battles reaches the requested count. A count
        // of 0 runs no battle.
        if (attempt >= attemptCount)
        {
            return;
        }

        GUIEditorMediator battle = IoCHelper.instantiate<GUIEditorMediator>();
        battle.init(new BattleFlowParameters
        {
            isShowEndSequence = true,
            isShowStartSequence = true,
            battleArena = testBattle.battleSettings.arena,
            isReturnOnPreviousScreen = true

        }, testBattle.battleSettings, testBattle.battleSettings.modification);

        // Removing before adding attaches battleEnd exactly once to this mediator.
        battle.onBattleEnded -= battleEnd;
        battle.onBattleEnded += battleEnd;

        battle.startAutoBattle();
    }

    void battleEnd(bool isWin)
    {
        StartCoroutine(battleEndEnumerator(isWin));
    }

    IEnumerator battleEndEnumerator(bool isWin)
    {
        attempt++;
        if (isWin)
        {
            winCount++;
        }

        battleCountText.text = attempt.ToString();
        winCountText.text = winCount.ToString();
        // The ratio of finished to requested battles; for example, 3 of 10 sets the bar to 0.3.
        autobattleProgress.value = (float)attempt / (float)attemptCount;

        // Waits one frame so that the next battle starts from the coroutine rather than inside the
        // end callback of the previous one.
        yield return null;

        autoBattle();
    }

    void prepareHeroes(HeroSettings[] heroesSettings, List<TestBattle.HeroData> heroesData)
    {
        for (int i = 0; i < heroesSettings.Length; ++i)
        {
            // Each listener captures its own copy of the index; capturing i would leave every
            // listener with the loop's final value.
            int id = i;
            // The hero data list must have at least as many entries as there are slots, since
            // entry i is read for each slot.
            heroesSettings[i].heroesList.AddOptions(_heroesName);
            heroesSettings[i].heroesList.value = heroesSettings[i].heroesList.options.FindIndex(option => option.text == heroesData[i].heroName);
            heroesSettings[i].heroesList.onValueChanged.AddListener(value => 
            {
                heroesData[id].heroName = heroesSettings[id].heroesList.options[value].text;
                updateWeights();
            }); 

            heroesSettings[i].level.text = heroesData[i].heroLevel.ToString();
            heroesSettings[i].level.onEndEdit.AddListener(value => 
            {
                heroesData[id].heroLevel = int.Parse(value);
                updateWeights();
            });

            heroesSettings[i].enhance.value = heroesData[i].heroEnhanceLevel;
            heroesSettings[i].enhanceText.text = heroesData[i].heroEnhanceLevel.ToString();
            heroesSettings[i].enhance.onValueChanged.AddListener(value => 
            {
                heroesData[id].heroEnhanceLevel = (int)value;
                heroesSettings[id].enhanceText.text = value.ToString();
                updateWeights();
            }); 
        }
    }

    List<string> getHeroesName()
    {
        var heroes = TheGame.ioc.getClass<IHeroesLibrary>();
        heroes.update();
        // Refreshes the library before reading its hero keys, which fill every hero dropdown.
        return heroes.heroKeys as List<string>;
    }

    void updateWeights()
    {
        alliesWeight.text = string.Format("({0})", getHeroesWeight(playerHeroes));
        enemiesWeight.text = string.Format("({0})", getHeroesWeight(enemyHeroes));
    }

    int getHeroesWeight(HeroSettings[] heroesSettings)
    {
        double weight = 0;
        for (int i = 0; i < heroesSettings.Length; ++i)
        {
            // Slots whose dropdown is on the first option are left out of the sum.
            if (heroesSettings[i].heroesList.value == 0)
            {
                continue;
            }

            int level = 0;
            // A level that cannot be parsed counts as 0.
            int.TryParse(heroesSettings[i].level.text, out level);
            string heroId = heroesSettings[i].heroesList.options[heroesSettings[i].heroesList.value].text;
            var heroData = _goHeroFactory.instance.getHero(heroId, level, (int)heroesSettings[i].enhance.value);
            weight += heroData.Weight;
        }

        // Sums the factory weights, rounds through roundDoubleToFloat, then takes the ceiling. For
        // example, weights 12.2 and 30.5 give 42.7, which is shown as 43.
        return Mathf.CeilToInt(Common.Utils.roundDoubleToFloat(weight));
    }
}
