/*
 * Displays one ship cabin buff: its localized name, description, level and bonus, a list of
 * upgrade requirements and the buttons for the current upgrade state. Callers fill it through one
 * of the two public update overloads, which choose between a single percentage bonus with an icon
 * and a set of card bonuses. They then call setRequements, setUpgStatus and the price and timer
 * setters. The pre-upgrade button previews the next level's values wrapped in the active colour
 * and shows the paying upgrade button; cancel restores the current values. Upgrade and skip
 * presses reach callers as onUpgradeClick and onSkipClick with the current buff id.
 */
using System;
using System.Collections.Generic;
using Game;
using Data;
using UnityEngine;
using UnityEngine.UI;
using GameGUI.Windows.Chat;
using GameGUI.Notification;
using Game.TechTree;
using Game.Auxiliary;

namespace GameGUI.Windows.TechTree
{
    public class ShipUpgradeWindow : GameplayWindow, IShipUpgradeWindow
    {
        /// <summary>
        /// Picks which bonus view is visible and which stored values setCurrentValuesWindow and
        /// setNextValuesWindow write.
        /// </summary>
        public enum BuffModes
        {
            Percent,
            Cards
        }

        private const string CabinNameLoc = "player_tech_tree/cabin/{0}/name";
        private const string CabinDescLoc = "player_tech_tree/cabin/{0}/description";
        private const string LvlLoc = "player_tech_tree/cabin/level";
        private const string ReqNameLoc = "player_tech_tree/cabin/requirements/{0}";
        /// <summary>
        /// Rich-text colour wrapper applied to previewed values while an upgrade is being
        /// considered.
        /// </summary>
        private const string ActiveStringFormat = "<color=#06B1E0FF>{0}</color>";
        public event Action<string> onUpgradeClick;
        public event Action<string> onSkipClick;

        [SerializeField]
        private TMPro.TextMeshProUGUI shipName;
        [SerializeField]
        private TMPro.TextMeshProUGUI level;
        [SerializeField]
        private TMPro.TextMeshProUGUI description;
        [SerializeField]
        private Image buffIcon;
        [SerializeField]
        private TMPro.TextMeshProUGUI buffNum;
        [SerializeField]
        private TimerRound upgradeTimer;
        [SerializeField]
        private GameObject requirementsObj;
        [SerializeField]
        private RectTransform requementsRect;
        [SerializeField]
        private RequementElement requement;
        [SerializeField]
        private Text full;
        [SerializeField]
        private Text upgradeText;
        [SerializeField]
        private GameObject actionsRoot;
        [SerializeField]
        private GameObject requirementsRoot;
        [SerializeField]
        private Button preUpgrade;
        [SerializeField]
        private Button cancelUpgrade;
        [SerializeField]
        private PayElement skipUpgrade;
        [SerializeField]
        private PayElement upgrade;
        [SerializeField]
        private Button upgradeProgress;
        [SerializeField]
        private Button requementFailed;
        [SerializeField]
        private GUILocalized localized;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private ButtonExtended _toolTipButton;
        [SerializeField]
        private CardBonuses _cardBonuses;
        [SerializeField]
        private VerticalLayoutGroup _buffsContent;

        /// <summary>
        /// Cached tooltip texts; attachPopup clears them and showTooltip fills them from the buff
        /// library on first use.
        /// </summary>
        private string _tooltipTitle;
        private string _tooltipDescription;
        private string _currentBuffId;
        /// <summary>
        /// Current level; the preview shows _lvl + 1.
        /// </summary>
        private int _lvl;
        /// <summary>
        /// Used only in Percent mode.
        /// </summary>
        private int _buffBonus;
        private int _nextBuffBonus;

        private BuffModes _buffMode;
        /// <summary>
        /// Used only in Cards mode; either may be null, and then null is passed to the card view.
        /// </summary>
        private Game.BonusesHelper.CardBonuses _cardBonusesValues;
        private Game.BonusesHelper.CardBonuses _cardNextBonusesValues;

        protected readonly LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        
        protected readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();

        protected readonly LazyInjection<Game.ISimpleLibrary<Buff>> _buffsLibrary = new LazyInjection<Game.ISimpleLibrary<Buff>>();

        /// <summary>
        /// Write-only: true hides both the action buttons and the requirement block.
        /// </summary>
        public bool isLocked
        {
            set
            {
                actionsRoot.gameObject.SetActive(!value);
                requirementsRoot.gameObject.SetActive(!value);
            }
        }

        /// <summary>
        /// Pre-upgrade and cancel only toggle the preview; existing listeners are cleared so each
        /// button has just this handler.
        /// </summary>
        private void Start()
        {
            upgrade.onClickedCheckSuccess += clickUpgrade;
            skipUpgrade.onClickedCheckSuccess += clickSkip;

            preUpgrade.onClick.RemoveAllListeners();
            preUpgrade.onClick.AddListener(() => { setUpgradeActive(true); });

            cancelUpgrade.onClick.RemoveAllListeners();
            cancelUpgrade.onClick.AddListener(() => { setUpgradeActive(false); });
        }

        /// <summary>
        /// Shows level _lvl + 1 and the next bonuses of the active mode, then updates the bonus
        /// layout since the content may change size.
        /// </summary>
        public void setNextValuesWindow()
        {
            level.text = string.Format(_localization.instance.localizedOrKey(LvlLoc), _lvl + 1);

            switch (_buffMode)
            {
                case BuffModes.Percent:
                    buffNum.text = string.Format("+{0} %", _nextBuffBonus);
                    break;
                case BuffModes.Cards:
                    _cardBonuses.updateBonuses(_cardNextBonusesValues == null ? null : _cardNextBonusesValues.getValuesList());
                    break;
            }

            GUIUtils.updateLayout(_buffsContent);
        }

        /// <summary>
        /// Same as setNextValuesWindow but with the current level and bonuses.
        /// </summary>
        public void setCurrentValuesWindow()
        {
            level.text = string.Format(_localization.instance.localizedOrKey(LvlLoc), _lvl);

            switch (_buffMode)
            {
                case BuffModes.Percent:
                    buffNum.text = string.Format("+{0} %", _buffBonus);
                    break;
                case BuffModes.Cards:
                    _cardBonuses.updateBonuses(_cardBonusesValues == null ? null : _cardBonusesValues.getValuesList());
                    break;
            }

            GUIUtils.updateLayout(_buffsContent);
        }

        /// <summary>
        /// Only one of the icon and the card view is visible at a time.
        /// </summary>
        private void setBuffMode(BuffModes mode)
        {
            _buffMode = mode;

            buffIcon.gameObject.SetActive(_buffMode == BuffModes.Percent);
            _cardBonuses.gameObject.SetActive(_buffMode == BuffModes.Cards);
        }

        /// <summary>
        /// Shared by both overloads, e.g. buffId "hull" localizes
        /// "player_tech_tree/cabin/hull/name" and "player_tech_tree/cabin/hull/description".
        /// </summary>
        private void update(string buffId, int lvl)
        {
            _currentBuffId = buffId;
            _lvl = lvl;

            shipName.text = _localization.instance.localizedOrKey(string.Format(CabinNameLoc, buffId));
            description.text = _localization.instance.localizedOrKey(string.Format(CabinDescLoc, buffId));
        }

        /// <summary>
        /// Mode is set before the values are shown so setCurrentValuesWindow writes buffNum, e.g.
        /// buffBonus 5 shows "+5 %". Only this overload sets the icon (null when no sprite is named
        /// buffId) and resets the tooltip.
        /// </summary>
        public void update(string buffId, int lvl, int buffBonus, int nextBuffBonus)
        {
            update(buffId, lvl);
            setBuffMode(BuffModes.Percent);

            _buffBonus = buffBonus;
            _nextBuffBonus = nextBuffBonus;

            setCurrentValuesWindow();

            buffIcon.sprite = BuffIconHelper.getSprite(buffId);

            attachPopup();
        }

        public void update(string buffId, int lvl, Dictionary<string, int> cardBonuses, Dictionary<string, int> nextCardBonuses)
        {
            update(buffId, lvl);
            setBuffMode(BuffModes.Cards);

            // Each dictionary is wrapped in a new CardBonuses; a null dictionary leaves the
            // matching field null.
            _cardBonusesValues = cardBonuses == null ? null : new Game.BonusesHelper.CardBonuses(cardBonuses);
            _cardNextBonusesValues = nextCardBonuses == null ? null : new Game.BonusesHelper.CardBonuses(nextCardBonuses);

            setCurrentValuesWindow();
        }

        /// <summary>
        /// Adds one row per requirement by cloning the template under requementsRect. Values are
        /// taken by position in the dictionary's enumeration order, so requirementsValues[i] must
        /// belong to the i-th entry and the list needs at least as many items. A second call adds
        /// more rows beside the existing ones.
        /// </summary>
        public void setRequements(Dictionary<string, bool> requements, List<int> requirementsValues)
        {
            // Either argument null hides the whole requirement block.
            if ((requements == null) || (requirementsValues == null))
            {
                requirementsObj.SetActive(false);
                return;
            }

            int index = 0;
            foreach (var item in requements)
            {
                var go = Instantiate(requement.gameObject, requementsRect) as GameObject;
                go.transform.localScale = Vector3.one;
                go.SetActive(true);

                var reqObj = go.GetComponent<RequementElement>();
                // Example: key "gold" with value 1500 localizes
                // "player_tech_tree/cabin/requirements/gold" and fills its {0} with 1500 as
                // formatted by GUIUtils.formatNumber.
                reqObj.requementText.text = string.Format(_localization.instance.localizedOrKey(string.Format(ReqNameLoc, item.Key)), GUIUtils.formatNumber(requirementsValues[index++]));
                reqObj.pass.gameObject.SetActive(item.Value);
                reqObj.fail.gameObject.SetActive(!item.Value);
            }
        }

        /// <summary>
        /// Full and AnotherUpgrade show the full label, Progress shows skip and progress,
        /// RequementsFail shows the failed button, Upgrade the pre-upgrade button, and Lock the
        /// paying button directly. Lock and RequementsFail also show requirements and hide the
        /// level.
        /// </summary>
        public void setUpgStatus(UpgradeStatus status)
        {
            full.gameObject.SetActive(status == UpgradeStatus.Full
                || status == UpgradeStatus.AnotherUpgrade);
            skipUpgrade.gameObject.SetActive(status == UpgradeStatus.Progress);
            upgradeProgress.gameObject.SetActive(status == UpgradeStatus.Progress);
            requementFailed.gameObject.SetActive(status == UpgradeStatus.RequementsFail);
            preUpgrade.gameObject.SetActive(status == UpgradeStatus.Upgrade);
            upgrade.gameObject.SetActive(status == UpgradeStatus.Lock);
            cancelUpgrade.gameObject.SetActive(false);

            requirementsObj.SetActive(status == UpgradeStatus.Lock
                || status == UpgradeStatus.RequementsFail);

            level.gameObject.SetActive(status != UpgradeStatus.Lock && status != UpgradeStatus.RequementsFail);

            // The localization key is the lower-cased status name, e.g. Upgrade becomes "upgrade".
            if (status == UpgradeStatus.Upgrade || status == UpgradeStatus.Lock)
                upgradeText.text = localized.localized(status.ToString().ToLower(), upgradeText);
            if (status == UpgradeStatus.Full || status == UpgradeStatus.AnotherUpgrade)
                full.text = localized.localized(status.ToString().ToLower(), full);

            // The animator's UpdatedWindow flag is true only while in Progress.
            animator.SetBool("UpdatedWindow", status == UpgradeStatus.Progress);
        }

        /// <summary>
        /// True swaps in the paying and cancel buttons and previews next values; false restores
        /// current values. setNextValuesWindow runs before the colour wrapping so the fresh text is
        /// wrapped rather than text that was already wrapped.
        /// </summary>
        private void setUpgradeActive(bool isActive)
        {
            upgrade.gameObject.SetActive(isActive);
            cancelUpgrade.gameObject.SetActive(isActive);
            preUpgrade.gameObject.SetActive(!isActive);

            if (isActive)
            {
                setNextValuesWindow();

                level.text = string.Format(ActiveStringFormat, level.text);
                switch (_buffMode)
                {
                    case BuffModes.Percent:
                        buffNum.text = string.Format(ActiveStringFormat, buffNum.text);
                        break;
                    case BuffModes.Cards:
                        // Card values are drawn by child Text components, so every one of them is
                        // wrapped.
                        var bonuses = _cardBonuses.GetComponentsInChildren<Text>();
                        for (int i = 0; i < bonuses.Length; i++)
                        {
                            setActiveColor(bonuses[i]);
                        }
                        break;
                }
            }
            else
            {
                setCurrentValuesWindow();
            }

            animator.SetBool("PreUpdated", isActive);
        }

        private void setActiveColor(Text text)
        {
            text.text = string.Format(ActiveStringFormat, text.text);
        }

        public void setUpgradePrice(RecompenseHelper price)
        {
            upgrade.required = price;
        }

        /// <summary>
        /// Re-enables the skip button that clickSkip disables, so a new price makes skipping
        /// possible again.
        /// </summary>
        public void setSkipPrice(RecompenseHelper price)
        {
            skipUpgrade.required = price;
            skipUpgrade.button.interactable = true;
        }

        /// <summary>
        /// remain and duration are passed to the timer unchanged.
        /// </summary>
        public void setUpgradeTime(long remain, long duration, Action<TimeSpan> onUpdate)
        {
            upgradeTimer.showRemaining(remain, duration, onUpdate);
        }

        private void clickUpgrade()
        {
            if (onUpgradeClick != null)
                onUpgradeClick(_currentBuffId);
        }

        /// <summary>
        /// Skip stays disabled after reporting, blocking repeated presses until setSkipPrice runs
        /// again.
        /// </summary>
        private void clickSkip()
        {
            if (onSkipClick != null)
                onSkipClick(_currentBuffId);

            skipUpgrade.button.interactable = false;
        }

        /// <summary>
        /// The buff found by _currentBuffId supplies the folder and id under which the "name" and
        /// "description" entries are read.
        /// </summary>
        private void initTextToolTip()
        {
            var buff = _buffsLibrary.instance.itemById(_currentBuffId);
            var tooltipFolder = buff.getBuffLocalizationFolderID();
            var tooltipID = buff.getBuffLocalizationID();

            _tooltipTitle = _localization.instance.localizedOrKey(tooltipFolder, tooltipID, "name");
            _tooltipDescription = _localization.instance.localizedOrKey(tooltipFolder, tooltipID, "description");
        }

        /// <summary>
        /// Removing before adding leaves one showTooltip handler from this window however often
        /// update runs.
        /// </summary>
        private void attachPopup()
        {
            _tooltipTitle = null;
            _tooltipDescription = null;

            _toolTipButton.onClickSingle -= showTooltip;
            _toolTipButton.onClickSingle += showTooltip;
        }

        /// <summary>
        /// Texts are built lazily on the first show after an update; the tooltip is placed against
        /// the buff icon.
        /// </summary>
        private void showTooltip()
        {
            if (_tooltipDescription == null)
                initTextToolTip();

            var tooltip = _guiLoader.instance.loadPanel<Tooltip>(transform);

            var ts = new Tooltip.Settings
            {
                title = _tooltipTitle,
                description = _tooltipDescription,
                appendToGO = buffIcon.gameObject
            };

            tooltip.show(ts);
        }
    }
}
