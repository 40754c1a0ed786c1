/*
 * Sets up test battles. It loads saved BattleSettings, or fresh defaults, binds the screen's
 * controls to them, and launches a single battle or a chain of automatic ones, saving the settings
 * before each launch. Each HeroSettings entry is paired by index with the HeroData at the same
 * position in allies or enemies, so those lists must be at least as long as the arrays. Edits
 * write straight into that shared HeroData and then recompute the side weights. Gear rows are
 * GearSettingItem objects under each hero's scroll content, and any change rebuilds that hero's
 * gear, gems and skillbooks lists from the rows.
 */
using System;
using Game.Gear;
using System.Collections.Generic;
using System.Linq;
using Common;
using Game;
using Game.Battle;
using Game.Battle.Modification;
using UnityEngine;
using UnityEngine.UI;
using Data.GameObjects;
using GameGUI;
using Core;
using HeroData = Game.Battle.TestBattle.HeroData;

namespace Test
{
	public class TestBattleScene : GUIScreen
	{
		/// <summary>
		/// Key used for both localLoad and localSave, so the next visit restores the last launched
		/// setup.
		/// </summary>
		const string BattleSettingsFileName = "TestBattleSettings";

		public TestBattle testBattle;

		public Dropdown arenaDropDown;
		public Dropdown modificationDropDown;
		public Slider attackProbabilitySlider;
		public InputField attackProbabilityValue;
		public InputField turnsLimit;

		public Text alliesWeight;
		public Text enemiesWeight;

		public HeroSettings[] playerHeroes;
		public HeroSettings[] enemyHeroes;

		public Slider autobattleProgress;
		public InputField attemptCountText;
		public Text battleCountText;
		public Text winCountText;

		public Toggle hardMode;

		public Button swapPartiesButton;
		public Button fightButton;
		public Button autoFightButton;

		private LazyInjection<IGameModel> _gameModel = new LazyInjection<IGameModel>();
		private LazyInjection<IGOHeroFactory> _goHeroFactory = new LazyInjection<IGOHeroFactory>();

		List<string> _heroesName;

		protected override void Start()
		{
			base.Start();
			// A null result means nothing was saved yet, so defaults are created.
			testBattle.battleSettings = _gameModel.instance.localLoad<TestBattle.BattleSettings>(BattleSettingsFileName);
			if (testBattle.battleSettings == null)
			{
				testBattle.battleSettings = new TestBattle.BattleSettings();
			}

			_heroesName = getHeroesName();

			arenaDropDown.AddOptions(new List<string>(System.Enum.GetNames(typeof(BattleArena))));
			// FindIndex gives -1 when the saved arena text matches no BattleArena name.
			arenaDropDown.value = arenaDropDown.options.FindIndex(option => option.text == testBattle.battleSettings.arena);
			arenaDropDown.onValueChanged.AddListener(value =>
				testBattle.battleSettings.arena = arenaDropDown.options[value].text
			);

			ModificationLibrary library = IoCUtility.instantiateWithDependencies<ModificationLibrary>(TheGame.ioc);
			library.update();
			var modificationNames = new List<string>(library.keys);
			// "none" takes index 0, so a saved modification of "none" maps back to the first
			// entry.
			modificationNames.Insert(0, "none");
			this.modificationDropDown.AddOptions(modificationNames);
			this.modificationDropDown.value = modificationDropDown.options.FindIndex(option => option.text == testBattle.battleSettings.modification);
			this.modificationDropDown.onValueChanged.AddListener(value => {
				this.testBattle.battleSettings.modification = modificationDropDown.options[value].text;
			});
			
			attackProbabilitySlider.value = testBattle.battleSettings.attackProbability;
			attackProbabilityValue.text = attackProbabilitySlider.value.ToString();
			attackProbabilitySlider.onValueChanged.AddListener(value =>
			{
				attackProbabilityValue.text = value.ToString();
				// The slider's float is truncated when stored, e.g. 42.7 becomes 42.
				testBattle.battleSettings.attackProbability = (int)value;
			});
			// Text that does not parse becomes 0. Setting the slider fires its own listener, which
			// rewrites the text and the settings, so both stay in step.
			attackProbabilityValue.onEndEdit.AddListener(value => {
				int newValue = 0;
				int.TryParse(value, out newValue);
				attackProbabilitySlider.value = newValue;
			});

			turnsLimit.onEndEdit.AddListener(value => {
				int newValue = 0;
				int.TryParse(value, out newValue);
				testBattle.battleSettings.turnsLimit = newValue;
			});

			prepareHeroes();

			this.fightButton.onClick.AddListener(() => {
				GUIEditorMediator mediator = Core.IoCHelper.instantiate<GUIEditorMediator>();
				mediator.init(new Game.Battle.BattleFlowParameters() { isShowEndSequence = true, isShowStartSequence = true, battleArena = testBattle.battleSettings.arena, isReturnOnPreviousScreen = true}, testBattle.battleSettings);
				// Settings are saved only after the mediator has been set up with them.
				this._gameModel.instance.localSave(testBattle.battleSettings, BattleSettingsFileName);
			});
			this.autoFightButton.onClick.AddListener(() => {
				attempt = 0;
				// int.Parse throws on a non-numeric count, and then no battle starts.
				attemptCount = int.Parse(attemptCountText.text);
				winCount = 0;
				this._gameModel.instance.localSave(testBattle.battleSettings, BattleSettingsFileName);

				autoBattle();
			});

			swapPartiesButton.onClick.AddListener(swapParties);

			hardMode.isOn = testBattle.battleSettings.isHardMode;
			hardMode.onValueChanged.AddListener(val => testBattle.battleSettings.isHardMode = val);
		}

		void swapParties()
		{
			// Only the list references are swapped. prepareHeroes then rebinds every control,
			// because the old listeners captured the previous HeroData objects.
			var temp = testBattle.battleSettings.allies;
			testBattle.battleSettings.allies = testBattle.battleSettings.enemies;
			testBattle.battleSettings.enemies = temp;
			prepareHeroes();
		}

		void prepareHeroes()
		{
			prepareHeroes(playerHeroes, this.testBattle.battleSettings.allies);
			prepareHeroes(enemyHeroes, this.testBattle.battleSettings.enemies);
			updateWeights();
		}

		/// <summary>
		/// Progress counters for an auto-fight run; the auto-fight button resets them before the
		/// first battle.
		/// </summary>
		int attempt = 0;
		int attemptCount = 0;
		int winCount = 0;

		void autoBattle()
		{
			// The chain stops when attempt reaches attemptCount; a count of 0 starts nothing.
			if (attempt >= attemptCount)
			{
				return;
			}
				

			GUIEditorMediator mediator = Core.IoCHelper.instantiate<GUIEditorMediator>();
			mediator.init(new Game.Battle.BattleFlowParameters() { isShowEndSequence = true, isShowStartSequence = true, battleArena = testBattle.battleSettings.arena, isReturnOnPreviousScreen = true}, testBattle.battleSettings);
			// Removing before adding keeps battleEnd from being attached twice.
			mediator.onBattleEnded -= battleEnd;
			mediator.onBattleEnded += battleEnd;
			mediator.startAutoBattle();

		}

		void battleEnd(bool isWin)
		{
			// The coroutine starts the next battle a frame later instead of inside the ending
			// battle's callback.
			StartCoroutine(battleEndEnumerator(isWin));
		}

		System.Collections.IEnumerator battleEndEnumerator(bool isWin)
		{
			attempt++;

			if (isWin)
			{
				winCount++;
			}

			battleCountText.text = attempt.ToString();
			winCountText.text = winCount.ToString();
			// E.g. 3 finished of 10 shows 0.3. attemptCount cannot be 0 here, because autoBattle
			// returns before any battle starts in that case.
			autobattleProgress.value = (float)attempt / attemptCount;

			yield return null;
			autoBattle();
		}

		void prepareHeroes(HeroSettings[] heroesSettings, List<HeroData> heroesData)
		{
			for (int i = 0; i < heroesSettings.Length; i++)
			{
				HeroSettings heroSettings = heroesSettings[i];
				// Throws if heroesData has fewer entries than heroesSettings.
				HeroData heroData = heroesData[i];

				heroSettings.heroesList.onValueChanged.RemoveAllListeners();
				// Option 0 is kept as the "none" entry and the rest is replaced by hero names, so
				// repeated calls do not duplicate them; at least one option must exist.
				heroSettings.heroesList.options.RemoveRange(1, heroSettings.heroesList.options.Count - 1);
				heroSettings.heroesList.AddOptions(_heroesName);
				// FindIndex gives -1 if the saved name is not in the list.
				heroSettings.heroesList.value = heroSettings.heroesList.options.FindIndex(option => option.text == heroData.heroName);
				heroSettings.heroesList.onValueChanged.AddListener(value => {
					heroData.heroName = heroSettings.heroesList.options[value].text;
					updateWeights();
				});

				heroSettings.level.onEndEdit.RemoveAllListeners();
				heroSettings.level.text = heroData.heroLevel.ToString();
				heroSettings.level.onEndEdit.AddListener(value => { 
					// int.Parse throws on non-numeric text, leaving heroLevel unchanged.
					heroData.heroLevel = int.Parse(value);
					updateWeights();
				});

				heroSettings.enhance.onValueChanged.RemoveAllListeners();
				heroSettings.enhance.value = heroData.heroEnhanceLevel;
				heroSettings.enhanceText.text = heroData.heroEnhanceLevel.ToString();
				heroSettings.enhance.onValueChanged.AddListener(value => {
					// The slider float is truncated to the stored enhance level.
					heroData.heroEnhanceLevel = (int)value;
					heroSettings.enhanceText.text = value.ToString();
					updateWeights();
				});

				updateGearSettings(heroSettings, heroData);
			}
		}

		[Serializable]
		public class HeroSettings
		{
			public Dropdown heroesList;
			public InputField level;
			public Slider enhance;
			public Text enhanceText;
			public InputField gearLevel;
			public Dropdown gearSelectDropdown;
			public Button addGearButton;
			public ScrollRect gearScroll;

			[NonSerialized]
			public List<GameObject> gearObjects = new List<GameObject>();
		}

		List<string> getHeroesName()
		{
			var heroLibrary = TheGame.ioc.getClass<IHeroesLibrary>();
			heroLibrary.update();
			// The `as` cast yields null if heroKeys is not a List<string>.
			return heroLibrary.heroKeys as List<string>;
		}

		void updateWeights()
		{
			alliesWeight.text = string.Format("({0})", getHeroesWeight(playerHeroes, testBattle.battleSettings.allies));
			enemiesWeight.text = string.Format("({0})", getHeroesWeight(enemyHeroes, testBattle.battleSettings.enemies));
		}

		int getHeroesWeight(HeroSettings[] heroesSettings, List<HeroData> heroesData)
		{
			double weight = 0;
			// Heroes whose dropdown is on index 0 add nothing; every other entry builds a hero
			// from its data and adds that hero's Weight.
			for (int i = 0; i < heroesSettings.Length; i++)
			{
				// first entry is "none", so if it's picked - skip;
				if (heroesSettings[i].heroesList.value == 0)
				{
					continue;
				}
				HeroData heroData = heroesData[i];
				weight += _goHeroFactory.instance.getHero(heroData.heroName, heroData.heroLevel, heroData.heroEnhanceLevel,
					heroData.gearLevel, heroData.gear, heroData.gems, heroData.skillbooks).Weight;
			}
			// The total is rounded up, so a sum of 12.3 shows as "(13)".
			return Mathf.CeilToInt(Utils.roundDoubleToFloat(weight));
		}

		void updateGearSettings(HeroSettings heroSettings, HeroData heroData)
		{
			heroSettings.gearLevel.onEndEdit.RemoveAllListeners();
			heroSettings.gearLevel.text = heroData.gearLevel.ToString();
			heroSettings.gearLevel.onEndEdit.AddListener(value => { 
				heroData.gearLevel = int.Parse(value);
				updateWeights();
			});

			// Without a gear dropdown only the gear level is bound; no gear rows are built.
			if (heroSettings.gearSelectDropdown == null)
			{
				return;
			}

			heroSettings.addGearButton.onClick.RemoveAllListeners();

			heroSettings.gearSelectDropdown.ClearOptions();
			// Adds one option per GOInventoryType member, in declaration order.
			heroSettings.gearSelectDropdown.options.AddRange((System.Enum.GetValues(typeof(GOInventoryType)) as GOInventoryType[]).Select(e => new Dropdown.OptionData() { text = e.ToString() }));
			heroSettings.gearSelectDropdown.value = 0;
			// The caption is written directly so it shows option 0 after the option list was
			// replaced.
			heroSettings.gearSelectDropdown.captionText.text = heroSettings.gearSelectDropdown.options[heroSettings.gearSelectDropdown.value].text;

			// Old rows are destroyed before they are rebuilt from heroData, so a rebind does not
			// show duplicates.
			for (int i = 0; i < heroSettings.gearObjects.Count; i++)
			{
				Destroy(heroSettings.gearObjects[i]);
			}
			heroSettings.gearObjects.Clear();
		
			updateGearItems(heroSettings, heroData, heroData.gear, GOInventoryType.gear_item);
			updateGearItems(heroSettings, heroData, heroData.gems, GOInventoryType.gear_gem);
			updateGearItems(heroSettings, heroData, heroData.skillbooks, GOInventoryType.gear_skillbook);

			heroSettings.addGearButton.onClick.AddListener(() => {
				if (heroSettings.gearSelectDropdown.value < 0) {
					return;
				} 

				var gearType = heroSettings.gearSelectDropdown.options[heroSettings.gearSelectDropdown.value].text;
				// A new row has an empty id, and updateHeroGear skips empty ids, so it adds
				// nothing to HeroData until an id is picked.
				this.initGearSettingItem(heroSettings, heroData, gearType, string.Empty, 1);
				updateWeights();
			});
		}

		public GearSettingItem gearSettingItemPrefab;

		void initGearSettingItem(HeroSettings heroSettings, HeroData heroData, string type, string id = "", int count = 1)
		{
			var gearSettingItem = gearSettingItemPrefab.dupe();
			// Rows must sit under the scroll content, because updateHeroGear finds them there.
			gearSettingItem.transform.parent = heroSettings.gearScroll.content.transform;

			// DestroyImmediate removes the row at once, so the updateHeroGear call that follows no
			// longer finds it among the children.
			gearSettingItem.init(type, () => { updateHeroGear(heroSettings, heroData); }, () => {
				heroSettings.gearObjects.Remove(gearSettingItem.gameObject);
				DestroyImmediate(gearSettingItem.gameObject);
			}, id, count);
			gearSettingItem.gameObject.SetActive(true);

			heroSettings.gearObjects.Add(gearSettingItem.gameObject);
		}

		void updateGearItems(HeroSettings heroSettings, HeroData heroData, List<GearData> items, GOInventoryType type)
		{
			for (int i = 0; i < items.Count; i++)
			{
				// Rebuilds the id as "item_id:tier" and uses the equipped count as the row count,
				// the reverse of the parsing in updateHeroGear.
				initGearSettingItem(heroSettings, heroData, type.ToString(), string.Format("{0}:{1}", items[i].item_id, items[i].tier), items[i].equipped);
			}
		}

		void updateHeroGear(HeroSettings heroSettings, HeroData heroData)
		{
			heroData.gear.Clear();
			heroData.gems.Clear();
			heroData.skillbooks.Clear();
			// Rows are activated in initGearSettingItem; this lookup finds active rows only.
			var gearItems = heroSettings.gearScroll.content.GetComponentsInChildren<GearSettingItem>().ToList();
			for (int i = 0; i < gearItems.Count; i++)
			{
				var gearItem = gearItems[i];
				if (string.IsNullOrEmpty(gearItem.id))
				{
					continue;
				}

				// "sword:3" gives item "sword" with tier 3; "sword" alone keeps tier 1; "sword:x"
				// fails TryParse, which sets tier to 0.
				var temp = gearItem.id.Split(':');
				int tier = 1;
				if (temp.Length > 1)
				{
					int.TryParse(temp[1], out tier);
				}
				GearData itemData = new GearData() { tier = tier, equipped = gearItem.count, item_id = temp[0] };
				// Rows of any other type are not added to HeroData.
				switch (gearItem.type)
				{
					case GOInventoryType.gear_item:
						heroData.gear.Add(itemData);
						break;
					case GOInventoryType.gear_gem:
						heroData.gems.Add(itemData);
						break;
					case GOInventoryType.gear_skillbook:
						heroData.skillbooks.Add(itemData);
						break;
				}
			}
			updateWeights();
		}
	}
}
