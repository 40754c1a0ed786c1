/*
 * A dialog for filling a hero task's requirement slots with heroes, showing the task's rewards and
 * success chance, and gating the start button. Call update first to set the wrapper, then
 * setModels, because setModels computes chances from wrapper.data.req_weight. Clicks on inventory
 * portraits only raise onHeroAdd or onHeroRemove with a hero id. The window's own team view
 * changes only when the team model raises onAdded or onRemoving; those handlers place or remove
 * slot portraits and recompute chances and the lock. Filled slots are tracked in
 * _requirementsFilled, which decides which inventory heroes are darkened, and shutdown undoes
 * every subscription when the window closes.
 */
using System.Collections.Generic;
using Common;
using Core;
using Data.GameObjects;
using GameGUI.ListView;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using GameGUI.Widgets;
using Platform;
using StringInject;

namespace GameGUI.Windows.HeroTask {
    /// <summary>
    /// Window for preparing heroes for a task.
    /// </summary>
    public class HeroTaskPrepareWindow : GUIDialog, IHeroTaskPrepare, IItemClickedListener, IItemDoubleClickedListener {
        #region ILog interface
        private const string LogTag = "HeroTaskPrepare";
        #endregion
        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();

        private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

        /// <summary>
        /// Maps a portrait object to its pending scheduler task that finishes a scale animation.
        /// clearCurrentAnimation must drop the entry before a new Add, since Dictionary.Add throws
        /// when the key already exists.
        /// </summary>
        private readonly Dictionary<GameObject, ISchedulerTask> _animationTasks = new Dictionary<GameObject, ISchedulerTask>();
        /// <summary>
        /// Requirement data of slots that currently hold a portrait. appendPortrait adds an entry
        /// and removePortrait removes one, and refreshInventoryUnavailable only tests heroes
        /// against requirements that are not in this list.
        /// </summary>
        private List<HeroRequirement> _requirementsFilled = new List<HeroRequirement>();

        [SerializeField] private Text _title;
        [SerializeField] private Text _duration;

        [SerializeField] private ItemsListView _inventoryList;
        [SerializeField] private ItemsListView _heroRequirementList;
        [SerializeField] private Text _noHeroesText;

        [SerializeField] private RewardPanel _reward;
        [SerializeField] private RewardPanel _rewardAdditional;

        [SerializeField] private GameObject _rewards;

        [SerializeField] private Text _rewardChance;
        [SerializeField] private Text _rewardAdditionalChance;

        [SerializeField] private Button _startButton;
        [SerializeField] private Text _startButtonText;
        [SerializeField] private Image _startButtonImg;

        /// <summary>
        /// Null until lockMe first runs; after that the same container is reused.
        /// </summary>
        public LockableContainer locker { get; private set; }

        TabPanel<BattlePrepareWindow.Tabs> _tabPanel;
        public BattlePrepareWindow.Tabs currentTab {
            get {
                return _tabPanel.currentTab;
            }
            set {
                _tabPanel.currentTab = value;
            }
        }

        /// <summary>
        /// Both events carry only a hero id. The handler is expected to change the team model,
        /// whose events then update this window.
        /// </summary>
        public event System.Action<string> onHeroAdd;
        public event System.Action<string> onHeroRemove;
        public event System.Action onAttack;

        /// <summary>
        /// Set by update and read by the tab predicate and refreshChancesInner, so it must be set
        /// before either of them runs.
        /// </summary>
        public HeroTaskWrapper wrapper { get; private set; }

        HeroPortraitStamina _portraitStaminaPrefab;

        /// <summary>
        /// The requirement model holds one entry per slot, the team model holds the heroes already
        /// assigned, and the inventory model holds the candidate heroes.
        /// </summary>
        ItemsListViewModel<HeroRequirement> _requirementModel;
        ItemsListViewEventModel<PlayerHero> _inventoryModel;
        ItemsListViewEventModel<PlayerHero> _teamModel;

        protected override void Awake() {
            base.Awake();
            _duration.color = GUIConstant.ColorAttention;

            _portraitStaminaPrefab = HeroPortraitStamina.prefab();
            // Each inventory item gets a stamina widget, cloned once from the prefab if it lacks
            // one. It is then bound to its hero and marked as selected when the team model holds
            // that hero's id.
            _inventoryList.onSetData += (data, go) => {
                var portrait = go.GetComponent<HeroPortrait>();
                if (portrait.stamina == null) {
                    portrait.stamina = GUIUtils.dupe(_portraitStaminaPrefab);
                }
                portrait.stamina.init(portrait, false, 4f);

                portrait.initFromCast((PlayerHero)data, HeroPortrait.HeroPortraitSize.Small);

                setHeroSelected((PlayerHero)data, go);
            };
            _heroRequirementList.onSetData += (dataObj, go) => {
                var data = (HeroRequirement)dataObj;
                var portrait = go.GetComponentInChildren<HeroRequirementItem>();
                go.SetActive(true);
                portrait.show(data);
            };

            // The button sprite switches to the locked look before onAttack is raised.
            _startButton.onClick.AddListener(() => {
                _startButtonImg.sprite = GUIConstant.ButtonLocked;
                onAttack();
            });

            // A tab is enabled only when the inventory holds a hero that meets both the tab and
            // the task requirement, is not hired and does not have the serve status. Because the
            // predicate also requires tab != Mercs, the Mercs tab never passes.
            _tabPanel = TabPanel.createAfterDivider(gameObject).init<BattlePrepareWindow.Tabs>(tab =>
                _inventoryModel.has(hero => HeroTasksPresenter.meetsTabAndRequirement(tab, hero, wrapper.data) && !hero.isHire() && hero.status != GOHeroStatus.serve &&
                    tab != BattlePrepareWindow.Tabs.Mercs));
            _tabPanel.currentTab = BattlePrepareWindow.Tabs.Effective;

            // Changing tabs refreshes the inventory model, so the onSetData binding above runs
            // again for the visible heroes.
            _tabPanel.onSelected += tab => {
                _inventoryModel.refresh(true);
                TryReady();
            };
        }

        /// <summary>
        /// Registered on onClosing by setModels. It removes exactly the handlers setModels added,
        /// so the two methods must be kept in step.
        /// </summary>
        void shutdown(IGUIView view) {
            _inventoryList.viewModel = null;
            _heroRequirementList.viewModel = null;

            _inventoryModel.onRefresh -= _tabPanel.refresh;
            _inventoryModel.onRefresh -= refreshInventoryUnavailable;

            _teamModel.onRefresh -= refreshTeamPortraits;
            _teamModel.onRefresh -= refreshChancesInner;
            _teamModel.onAdded -= appendPortrait;
            _teamModel.onAdded -= refreshChances;
            _teamModel.onRemoving -= removePortrait;
            _teamModel.onRemoving -= refreshChances;
        }

        /// <summary>
        /// Fills the title, duration and start-button text from the task data. The bonus reward
        /// panel and its chance text are hidden when bonus_rewards is null or empty.
        /// </summary>
        public void update(HeroTaskWrapper wrapper) {
            this.wrapper = wrapper;
            var data = wrapper.data;
            _title.translate(wrapper.data.l10n.title);
            _duration.translate().format(TimeFormatter.formatTimeLong(data.duration));
            _startButtonText.translate().format(TimeFormatter.formatTimeVerbose(data.duration).ToUpper());

            _reward.setRewards(Game.BonusesHelper.addBonuses(data.base_rewards, false));

            bool showBonus = wrapper.data.bonus_rewards != null && !wrapper.data.bonus_rewards.isListEmpty;
            _rewardAdditional.gameObject.SetActive(showBonus);
            _rewardAdditionalChance.gameObject.SetActive(showBonus);

            if (showBonus) {
                _rewardAdditional.setRewards(Game.BonusesHelper.addBonuses(data.bonus_rewards, false));
            } else {
                // With no bonus, the rewards container is resized to half its current width, for
                // example 600 becomes 300.
                var rect = _rewards.RectTransform();
                rect.setWidth(rect.rect.width / 2);
            }
        }

        /// <summary>
        /// The handler order matters. On onAdded, appendPortrait runs before refreshChances. On
        /// onRemoving, removePortrait runs first, and then refreshChances receives the leaving hero
        /// so it can be excluded from the counts.
        /// </summary>
        public void setModels(ItemsListViewModel<HeroRequirement> requirementViewModel, ItemsListViewEventModel<PlayerHero> team, ItemsListViewEventModel<PlayerHero> inventory) {
            _requirementModel = requirementViewModel;
            _inventoryModel = inventory;
            _teamModel = team;


            _heroRequirementList.viewModel = _requirementModel;
            _inventoryList.viewModel = _inventoryModel;

            _inventoryModel.onRefresh += _tabPanel.refresh;
            _inventoryModel.onRefresh += refreshInventoryUnavailable;

            _teamModel.onRefresh += refreshTeamPortraits;
            _teamModel.onRefresh += refreshChancesInner;
            _teamModel.onAdded += appendPortrait;
            _teamModel.onAdded += refreshChances;
            _teamModel.onRemoving += removePortrait;
            _teamModel.onRemoving += refreshChances;

            onClosing += shutdown;

            _tabPanel.refresh();
            // The no-heroes text reflects the inventory only at bind time; later inventory
            // refreshes do not update it.
            _noHeroesText.gameObject.SetActive(inventory.currentList.Count == 0);
            // Sets the initial chance texts and the start-button lock state.
            refreshChancesInner();
        }

        /// <summary>
        /// On a team refresh, each portrait inside a requirement slot is re-bound to the team
        /// model's current item that has the same hero id, so matching is by id rather than by
        /// instance.
        /// </summary>
        void refreshTeamPortraits() {
            var requirementPortraits = _heroRequirementList.GetComponentsInChildren<HeroPortrait>();
            foreach (var portrait in requirementPortraits) {
                var portraitHero = (PlayerHero)portrait.hero;
                var hero = _teamModel.getItem(item => item.id == portraitHero.id);
                if (portrait.stamina == null) {
                    portrait.stamina = GUIUtils.dupe(_portraitStaminaPrefab);
                }
                portrait.stamina.init(portrait, false, 4f);
                portrait.initFromCast(hero, HeroPortrait.HeroPortraitSize.Small);
            }
        }

        // adds hero to first suitable HeroRequirementItem
        void appendPortrait(object dataObj, int index) {
            PlayerHero hero = (PlayerHero)dataObj;

            // select first available HeroRequirementItem
            var heroReqItems = _heroRequirementList.GetComponentsInChildren<HeroRequirementItem>();
            HeroRequirementItem reqItem = null;
            foreach (var heroReq in heroReqItems) {
                // A slot counts as free when it has no HeroPortrait child, and the first free slot
                // in hierarchy order whose requirement the hero meets is chosen. For example, if
                // slots A and B both fit and A is empty, A is used.
                if (hero.meets(heroReq.data) && heroReq.GetComponentInChildren<HeroPortrait>() == null) {
                    reqItem = heroReq;
                    break;
                }
            }

            // When no slot fits, nothing is created and _requirementsFilled is left as it is, but
            // the separately registered refreshChances handler still runs for this add.
            if (reqItem == null) {
                _log.instance.LogErrorFormat(LogTag, "failed to find slot for '{0}'", hero.id);
                return;
            }

            // create and init portrait
            var go = guiLoader.instance.loadWidget<HeroPortrait>(reqItem.transform, false).gameObject;
            var portrait = go.GetComponent<HeroPortrait>();
            if (portrait.stamina == null) {
                portrait.stamina = GUIUtils.dupe(_portraitStaminaPrefab);
            }
            portrait.stamina.init(portrait, false, 10f);
            // Clicking a portrait inside a slot asks for that hero's removal.
            portrait.GetComponent<Button>().onClick.AddListener(() => onHeroRemove(hero.id));
            portrait.initFromCast(hero, HeroPortrait.HeroPortraitSize.Small);

            // unblock raycast on portrait area for click
            GUIUtils.fillParent(go.GetComponent<RectTransform>());

            // animate
            go.GetComponent<Animator>().enabled = false;
            go.transform.localScale = Vector3.zero;
            clearCurrentAnimation(go);
            float time = GUIConstant.animationDuration(0.4f);
            var task = _scheduler.instance.schedule((int)(time * 1000), _ => {
                go.transform.localScale = Vector3.one;
                go.GetComponent<Animator>().enabled = true;
            });
            _animationTasks.Add(go, task);
            iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one, "time", time, "easeType", "easeOutBack", "ignoreTimeScale", true));

            // Records the filled requirement before darkening is recomputed.
            _requirementsFilled.Add(reqItem.data);

            refreshInventoryUnavailable();
        }

        // removes hero from HeroRequirementItem
        void removePortrait(object dataObj) {
            // Finds the slot whose portrait shows this hero's id, checking only slots whose
            // requirement the hero meets.
            PlayerHero hero = (PlayerHero)dataObj;

            // find RequirementItem with this hero
            var heroReqItems = _heroRequirementList.GetComponentsInChildren<HeroRequirementItem>();
            HeroRequirementItem reqItem = null;
            foreach (var heroReq in heroReqItems) {
                if (hero.meets(heroReq.data)) {
                    var portraitTmp = heroReq.GetComponentInChildren<HeroPortrait>();
                    if (portraitTmp != null
                        && ((PlayerHero)portraitTmp.hero).id == hero.id) {
                        reqItem = heroReq;
                        break;
                    }
                }
            }

            if (reqItem == null) {
                _log.instance.LogErrorFormat(LogTag, "failed to find slot for '{0}'", hero.id);
                return;

            }

            // remove portrait from RequirementItem and destroy it
            var go = reqItem.GetComponentInChildren<HeroPortrait>().gameObject;
            // Reparenting to the window empties the slot at once, so later free-slot lookups
            // succeed during the fade-out. Disabling the button stops a second remove click, and
            // the Animator is turned off so the tween controls the scale.
            go.transform.SetParent(transform);
            go.GetComponent<Button>().enabled = false;
            go.GetComponent<Animator>().enabled = false;

            clearCurrentAnimation(go);

            float time = GUIConstant.animationDuration(0.3f);
            // The scheduled task destroys the portrait after the shrink duration, as it shrinks
            // toward 0.1 scale.
            var task = _scheduler.instance.schedule((int)(time * 1000), _ => SceneUtils.disableDestroy(ref go));
            _animationTasks.Add(go, task);
            iTween.ScaleTo(go, iTween.Hash("scale", new Vector3(0.1f, 0.1f, 0.1f), "time", time, "ignoreTimeScale", true));

            // List.Remove drops only the first equal entry, so when two slots share equal
            // requirement data, one filled entry remains for the other slot.
            _requirementsFilled.Remove(reqItem.data);

            refreshInventoryUnavailable();
        }

        /// <summary>
        /// This overload matches onRemoving and passes along the hero that is leaving.
        /// </summary>
        void refreshChances(object dataObj) {
            refreshChancesInner(dataObj);
        }

        /// <summary>
        /// This overload matches onAdded, where the added hero is already counted in the team
        /// model.
        /// </summary>
        void refreshChances(object dataObj, int index) {
            refreshChancesInner();
        }

        void refreshChancesInner() {
            refreshChancesInner(null);
        }

        /// <summary>
        /// When a removing hero is given, it is treated as still present in the team model, so one
        /// is subtracted from the count and that same instance is skipped in the weight sum. For
        /// example, team count 3 with a removing hero and 4 slots shows "2/4" in
        /// DifficultyColors[2].
        /// </summary>
        void refreshChancesInner(object removingHero) {
            int filledSlots = removingHero != null ? _teamModel.count - 1 : _teamModel.count;
            int totalSlots = _requirementModel.count;

            bool finalSlotsFilled = filledSlots == totalSlots;
            var baseChancesText = string.Format("{0}/{1}", filledSlots, totalSlots);
            _rewardChance.text = baseChancesText;
            _rewardChance.color = finalSlotsFilled ? GUIConstant.DifficultyColors[0] : GUIConstant.DifficultyColors[2];

            double weight = 0;
            for (var i = 0; i < _teamModel.count; i++) {
                var hero = _teamModel.getItemG(i);
                if(ReferenceEquals(hero, removingHero))
                    continue;
                weight += hero.goHero.Weight;
            }
            // The chance is the summed hero weight over the task's req_weight, capped at 1. For
            // example, weights 30 and 20 against 100 give 0.5, which selects DifficultyColors[1];
            // below 0.5 gives [2], and only a full 1 gives [0].
            var chance = Mathf.Min(Utils.roundDoubleToFloat(weight / wrapper.data.req_weight), 1f);

            _rewardAdditionalChance.text = Utils.floatToPercentString(chance);
            _rewardAdditionalChance.color = chance < 0.5f ? GUIConstant.DifficultyColors[2] : (chance < 1f ? GUIConstant.DifficultyColors[1] : GUIConstant.DifficultyColors[0]);

            // Only when every slot is filled is the start button unlocked and "Task.Filled"
            // dispatched. Otherwise the button is locked with the not-ready text, formatted with
            // the same "filled/total" string.
            if (finalSlotsFilled) {
                unlockMe();
                _eventDispatcher.instance.executeEvent("Task.Filled");
            } else {
                lockMe("dialog/tasks/button/not_ready", LockReason.Error);
                var lockButtonText = locker.lockButton.GetComponentInChildren<Text>();
                lockButtonText.format(baseChancesText);
            }

            _log.instance.LogFormat(LogTag, "chances refreshed");
        }

        /// <summary>
        /// Data that is not a PlayerHero is ignored. A selected hero is removed and the view
        /// switches back to the Effective tab. On the Recovering tab, an unselected hero cannot be
        /// added, and that early return also skips the interact event.
        /// </summary>
        public void onItemClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView) {
            var data = itemData as PlayerHero;
            if(data == null)
                return;

            if (isHeroSelected((PlayerHero)itemData)) {
                onHeroRemove?.Invoke(data.id);
                currentTab = BattlePrepareWindow.Tabs.Effective;
            } else {
                if (currentTab == BattlePrepareWindow.Tabs.Recovering)
                    return;
                // try adding hero to a free HeroRequirement spot
                if (_teamModel.currentList.Count < _requirementModel.count) {
                    var heroReqItems = _heroRequirementList.GetComponentsInChildren<HeroRequirementItem>();
                    foreach (var heroReq in heroReqItems) {
                        if (data.meets(heroReq.data) && heroReq.GetComponentInChildren<HeroPortrait>() == null) {
                            onHeroAdd(data.id);
                            break;
                        }
                    }
                }
            }
            _eventDispatcher.instance.executeEvent("hero_portrait_interact", ItemsListView.ClickType.Click);
        }

        public void onItemDoubleClicked(GameObject itemGameObject, object itemData, ItemsListView handlerListView) {
            // Double-clicking opens hero info with the full current list of whichever list view
            // was clicked.
            HeroInfoScreen.onHeroInfo(handlerListView.viewModel.currentList, itemData);
        }

        public void lockMe(string lockedText, LockReason reason) {
            locker = locker ?? new LockableContainer();
            // The locker is re-initialised on every call, with the start button as the object to
            // lock.
            locker.init(null, new[] { _startButton.gameObject });
            locker.lockMe(this, _startButton.transform.parent, lockedText, null, reason);
        }

        public void unlockMe() {
            locker.unlockNotNull();
        }

        void setHeroSelected(PlayerHero data, GameObject go) {
            bool selected = isHeroSelected(data);
            go.toggleSuccess(selected);
        }

        /// <summary>
        /// Darkening is passed as true for heroes that meet none of the still-unfilled
        /// requirements, so only heroes that could fill an open slot stay normal.
        /// </summary>
        void refreshInventoryUnavailable() {
            var portraits = _inventoryList.GetComponentsInChildren<HeroPortrait>();
            var reqList = _requirementModel.getItems(item => !_requirementsFilled.Contains(item));
            foreach (var portrait in portraits) {
                var show = true;
                var hero = (PlayerHero)portrait.hero;
                foreach (var req in reqList) {
                    if (hero.meets(req)) {
                        show = false;
                        break;
                    }
                }
                portrait.setDarkened(show);
            }
        }

        bool isHeroSelected(PlayerHero data) {
            // Selection is decided by hero id in the team model, not by object identity.
            var showed = _teamModel.has(hero => hero.id == data.id);
            return showed;
        }

        /// <summary>
        /// Cancels any pending finishing task for the object and stops its running iTween, so an
        /// earlier animation cannot overwrite the new one.
        /// </summary>
        void clearCurrentAnimation(GameObject item) {
            if (_animationTasks.ContainsKey(item)) {
                _scheduler.instance.remove(_animationTasks[item]);
                _animationTasks.Remove(item);
            }
            iTween.Stop(item);
        }
    }
}
