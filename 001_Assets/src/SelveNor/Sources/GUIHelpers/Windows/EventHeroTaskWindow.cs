/*
 * Drives an event task dialog through four screens: not started, in progress, expired without
 * reward, and completed with a rarity reward. The owner calls one state method at a time, and each
 * one switches the same set of buttons, panels, the frame color and the two hero slots. Start must
 * run first, because it wires the prepare, skip, claim and continue buttons to the public events.
 * The in-progress state registers a GUI timer that, on each tick, moves the progress bar and
 * reprices the skip button.
 */
using System;
using Game;
using Platform;
using Game.Auxiliary;
using Game.Stat;
using Data.GameObjects;
using GameGUI;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;
using Common;
using StringInject;
using TMPro;
using GameGUI.Windows;
using GameGUI.Windows.Events;
using UnityEngine.Events;

public class EventHeroTaskWindow : GUIDialog
{
    [SerializeField] GUILocalized _localized;
    [SerializeField] Image _frame;
    [SerializeField] Image _backgroundImage;
    [SerializeField] TextMeshProUGUI _name;
    [SerializeField] TextMeshProUGUI _timer;

    /// <summary>
    /// The state methods index slots 0 and 1 directly, so the inspector array needs at least two
    /// entries; defaultState resets every slot it holds.
    /// </summary>
    [SerializeField] HeroRequementEvent[] _heroes;
    [SerializeField] GridLayoutGroup _cardGrid;

    [SerializeField] GameObject _unknownCardGO;
    [SerializeField] Image _unknownCardImg;

    [SerializeField] GameObject _reward;
    [SerializeField] Image[] _rewardImgs;

    [SerializeField] Button _prepareButton;
    [SerializeField] Button _claimButton;
    [SerializeField] Button _continueButton;

    [SerializeField] GameObject _progressGroup; // progress
    [SerializeField] Slider _progressSlider;
    [SerializeField] PayElement _skipProgressButton;
    [SerializeField] Text _progressText;

    [SerializeField] RectTransform headRect; // Header
    [SerializeField] Image headBackImg; // Header

    [SerializeField] GameObject _failGO;

    /// <summary>
    /// Both services are resolved through .instance when they are used, not when the window is
    /// built.
    /// </summary>
    readonly LazyInjection<IGUITimer> _guiTimer = new LazyInjection<IGUITimer>();
    readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

    public event Action onSkipProgress;
    public event Action onPrepareClick;
    public event Action onClaimClick;

    public void Start()
    {
        _backgroundImage.sprite = _resourceManager.instance.getResource<Sprite>("Events/VD/Task_back");

        // Listeners are cleared before being added, so running Start again does not stack
        // duplicate handlers on the same button.
        _prepareButton.onClick.RemoveAllListeners();
        _prepareButton.onClick.AddListener(
            delegate
            {
                onPrepareClick();
            }
        );
        // The skip button opens an OK/Cancel warning first. Only OK raises onSkipProgress, and
        // Cancel makes the skip button clickable again.
        _skipProgressButton.onClickedCheckSuccess += delegate
        {
            MessageBoxWindow.Params paramsMBW = new MessageBoxWindow.Params
            {

                titleType = MessageBoxWindow.TitleType.message,
                descriptionLocale = "dialog/message/description/coupling_skip_warning",
                buttonType = MessageBoxWindow.ButtonsType.OkCancel,
                okButtonLocale = "dialog/general/button/continue",
                onCancel = () => _skipProgressButton.button.interactable = true
            };
            SimpleWarningWindow.show(paramsMBW, () => { if (onSkipProgress != null) onSkipProgress(); });
            // The button is disabled while the warning is open, so a second click cannot open a
            // second warning.
            _skipProgressButton.button.interactable = false;
        };

        _claimButton.onClick.RemoveAllListeners();
        _claimButton.onClick.AddListener(
            delegate
            {
                onClaimClick();
            }
        );

        _continueButton.onClick.RemoveAllListeners();
        // Continue is only shown in the expired state. It raises the same claim event as the claim
        // button and then closes the dialog.
        _continueButton.onClick.AddListener(
            delegate
            {
                onClaimClick();
                close();
            }
        );

        _unknownCardImg.sprite = _resourceManager.instance.getResource<Sprite>("Sprites/HeroesPortraits/Unknown");
    }

    /// <summary>
    /// A positive value starts a short-format countdown in _timer. Zero or a negative value removes
    /// any timer bound to that label and hides it.
    /// </summary>
    public void setTimer(double secondsToStop)
    {
        if (secondsToStop > 0)
        {
            _timer.gameObject.SetActive(true);
            // The cast to long drops the fraction, so 59.9 seconds counts down from 59.
            _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromDuration(_timer, (long)secondsToStop).apply(TimeFormatter.formatTimeShortTimer));
        }
        else
        {
            _guiTimer.instance.tryRemoveTimer(_timer);
            _timer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Idle screen: placeholder hero slots, the unknown card, and only the prepare button.
    /// </summary>
    public void defaultState()
    {
        _localized.translate("run", _name);
        if (headRect != null && _name != null)
        {
            GUIUtils.updateTitleSize(headRect, _name);
        }

        foreach (var h in _heroes)
        {
            h.init();
        }

        _unknownCardGO.gameObject.SetActive(true);
        _reward.gameObject.SetActive(false);

        _reward.gameObject.SetActive(false);
        _prepareButton.gameObject.SetActive(true);
        _claimButton.gameObject.SetActive(false);

        _progressGroup.gameObject.SetActive(false);
        _continueButton.gameObject.SetActive(false);
        _failGO.gameObject.SetActive(false);

        _frame.color = Color.white;
        GUIUtils.updateTitleColor(headBackImg, GUIConstant.ColorTitleInLove);
    }

    /// <summary>
    /// Shows the two assigned heroes and the progress group. The time left is read from endingAt,
    /// and duration is the full length used to scale the bar. skipCoast is the premium price per
    /// remaining second.
    /// </summary>
    public void inProgressState(string hero_1, string hero_2, long endingAt, long duration, float skipCoast)
    {
        _localized.translate("run", _name);
        if (headRect != null && _name != null)
        {
            GUIUtils.updateTitleSize(headRect, _name);
        }

        _heroes[0].init(hero_1);
        _heroes[1].init(hero_2);

        _unknownCardGO.gameObject.SetActive(true);
        _reward.gameObject.SetActive(false);

        _reward.gameObject.SetActive(false);
        _progressGroup.gameObject.SetActive(true);
        _claimButton.gameObject.SetActive(false);
        _prepareButton.gameObject.SetActive(false);
        _continueButton.gameObject.SetActive(false);
        _failGO.gameObject.SetActive(false);

        _frame.color = Color.white;
        GUIUtils.updateTitleColor(headBackImg, GUIConstant.ColorTitleInLove);

        // These locals are captured by the timer callback below and used on every tick.
        var _skipProgressRecompense = Recompense.premium;
        var _secondsCost = skipCoast;
        // On each tick the callback updates the slider and the skip price, then returns the
        // localized text with the time left filled in.
        _guiTimer.instance.createUpdateTimer(GUITimerSettings.fromStop(_progressText, endingAt).apply(value =>
        {
            // Progress is the elapsed fraction. For example, with 30 of 120 seconds left the
            // slider shows 1 - 30/120 = 0.75.
            _progressSlider.value = 1 - (float)value.TotalSeconds / duration;
            updateSkipProgressPrice(_skipProgressRecompense, _secondsCost, (int)value.TotalSeconds);
            return localization.translate(_progressText).format(TimeFormatter.formatTimeLong(value)).text;
        }));

        _cardGrid.cellSize = new Vector2(170f, 244f);
    }

    /// <summary>
    /// Reprices the skip button for the remaining time. It does nothing when no currency applies or
    /// when the button's own GameObject is inactive.
    /// </summary>
    void updateSkipProgressPrice(Recompense skipProgressRecompense, float secondsCost, int secondsToEnd)
    {
        if (skipProgressRecompense == Recompense.none || !_skipProgressButton.gameObject.activeSelf)
        {
            return;
        }
        // Rounds up and never goes below 1. For example, 90 s × 0.05 = 4.5 gives 5, and 0 s still
        // gives 1.
        int prognozeCost = Mathf.Max(1, Mathf.CeilToInt(secondsToEnd * secondsCost));
        // The requirement holder is created the first time it is needed and then reused by byType
        // on later ticks.
        if (_skipProgressButton.required == null)
            _skipProgressButton.required = new RecompenseHelper();
        _skipProgressButton.required.byType(skipProgressRecompense, prognozeCost);
    }

    /// <summary>
    /// Expired screen: warning frame color, placeholder heroes, fail marker, and only the continue
    /// button.
    /// </summary>
    public void completeStateWithoutReward()
    {
        _localized.translate("expire", _name);
        if (headRect != null && _name != null)
        {
            GUIUtils.updateTitleSize(headRect, _name);
        }

        _frame.color = GUIConstant.ColorWarning;

        _heroes[0].init();
        _heroes[1].init();

        _timer.gameObject.SetActive(false);

        _unknownCardGO.gameObject.SetActive(true);
        _reward.gameObject.SetActive(false);

        _failGO.gameObject.SetActive(true);
        _continueButton.gameObject.SetActive(true);

        _prepareButton.gameObject.SetActive(false);
        _claimButton.gameObject.SetActive(false);
        _progressGroup.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reward screen: the two heroes, the reward card in place of the unknown card, and the claim
    /// button.
    /// </summary>
    public void completeState(string hero_1, string hero_2, string rarity)
    {
        _localized.translate("run", _name);
        if (headRect != null && _name != null)
        {
            GUIUtils.updateTitleSize(headRect, _name);
        }

        if (headRect != null && _name != null)
        {
            GUIUtils.updateTitleSize(headRect, _name);
        }
        _heroes[0].init(hero_1);
        _heroes[1].init(hero_2);

        _unknownCardGO.gameObject.SetActive(false);
        _reward.gameObject.SetActive(true);
        // Every reward image gets the same sprite, looked up by the lowercased rarity name in the
        // RarityBack bundle.
        foreach (var rarityImg in _rewardImgs)
            rarityImg.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "RarityBack", rarity.ToLower());

        _cardGrid.cellSize = new Vector2(170f, 244f);

        _claimButton.gameObject.SetActive(true);
        _progressGroup.gameObject.SetActive(false);
        _prepareButton.gameObject.SetActive(false);
        _continueButton.gameObject.SetActive(false);
        _failGO.gameObject.SetActive(false);

        // The frame and the header both switch to the action color. The earlier states use white
        // with the in-love header color.
        _frame.color = GUIConstant.ColorAction;
        GUIUtils.updateTitleColor(headBackImg, GUIConstant.ColorAction);
    }
}
