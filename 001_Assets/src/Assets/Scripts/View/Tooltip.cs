/*
 * Shows a hover tooltip next to a target UI element. The static show calls load a Tooltip panel
 * under the target and hand it a Settings object. The instance show stores those settings and,
 * when no description was given, builds the title and description through localization before it
 * starts showCoroutine. After one frame the coroutine fills the text, attaches any live timers,
 * places the panel in the target's screen quadrant with a matching corner arrow, closes the
 * previously open tooltip and raises the sorting order above any enclosing dialog. Update closes
 * the tooltip on any mouse press or key press.
 */
using System;
using System.Collections;
using Common;
using Data;
using Data.GameObjects;
using Game;
using Game.Inventory;
using Platform;
using StringInject;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameGUI;

namespace GameGUI
{
    public class Tooltip : GUIView
    {
        /// <summary>
        /// Width cap for the description text. Once the text rect grows wider than this,
        /// checkWidthAndPosition turns off horizontal fitting and fixes the panel at 650.
        /// </summary>
        private const float maxTextWidth = 650f;
        /// <summary>
        /// Horizontal gap from the target's corner. setScreenPosition negates it on the right side,
        /// so the panel always moves toward screen center.
        /// </summary>
        private const int OFFSET_X = 20;
        /// <summary>
        /// Vertical gap from the target's edge. It is negated when the panel is placed below the
        /// target.
        /// </summary>
        private const int OFFSET_Y = 40;

        [SerializeField]
        private Text _tooltipTitle;
        [SerializeField]
        private TextMeshProUGUI _tooltipText;
        [SerializeField]
        private Text _tooltipUIText;
        [SerializeField]
        private Image _arrowUpLeft;
        [SerializeField]
        private Image _arrowDownLeft;
        [SerializeField]
        private Image _arrowUpRight;
        [SerializeField]
        private Image _arrowDownRight;

        private readonly SafeTimeCounter _safeTimer = new SafeTimeCounter(500);

        private Settings _settings;

        /// <summary>
        /// The one tooltip that is currently open. showCoroutine closes it before it stores the new
        /// instance, so only the newest tooltip stays up.
        /// </summary>
        private static Tooltip currentTooltip;

        /// <summary>
        /// Picks the text widget that the description and timers write to: the legacy Text when
        /// possibleMultiLanguagesDescription is set, otherwise the TextMeshPro label, which is also
        /// the result while settings are null. It returns Component so GUITimerSettings and layout
        /// code can take either widget.
        /// </summary>
        private Component tooltipText
        {
            get
            {
                return _settings != null && _settings.possibleMultiLanguagesDescription
                    ? (Component) _tooltipUIText
                    : _tooltipText;
            }
        }
        
        /// <summary>
        /// Selects a localization recipe in createText. Each value's name, such as
        /// "hero_requirement", is also the base localization key.
        /// </summary>
        public enum Type
        {
            avatar_requirements = 0, 
            hero_requirement = 1,
            reward_stat = 2,
            reward_item = 3,
            reward_inventory = 4,
            clan_requirement = 5
        }

        /// <summary>
        /// Everything one tooltip needs. A null description makes createText fill title and
        /// description. Each of duration, timeEnd and durationIncrement that is set adds a live
        /// timer that treats description as a format string.
        /// </summary>
        public class Settings
        {
            public string state;
            public string path;
            public object[] injections;
            public string title;
            public string description;
            public string preTimerInjection;
            public int? duration;
            public long? timeEnd;
            public long? durationIncrement;
            public GameObject appendToGO;
            public DateTime startDuration;
            public GUITimerSettings.TimeSpanFormatFunc timerFormat;
            public Type? forData;
            public object data;
            public bool possibleMultiLanguagesDescription;


            public Settings() { }

            public Settings(Type forData, object data, GameObject appendToGO)
            {
                this.forData = forData;
                this.data = data;
                this.appendToGO = appendToGO;
            }

            /// <summary>
            /// Legacy form: state is the localization key, and path and injections are passed
            /// through to translated when createText runs.
            /// </summary>
            public Settings(GameObject appendToGO, string state, string path = null, params object[] injections)
            {
                this.state = state;
                this.path = path;
                this.injections = injections;
                this.appendToGO = appendToGO;
            }
        }


        protected override void Awake()
        {
            base.Awake();
            GUIUtils.sort(GetComponent<Canvas>(), GUIConstant.Sorting.Tooltip);
        }

        /// <summary>
        /// OnDisable also fires when the object deactivates itself, and then activeSelf is already
        /// false, so close runs only when an ancestor was deactivated.
        /// </summary>
        private void OnDisable()
        {
            if (gameObject.activeSelf)
            {
                close();
            }
        }

        void Update()
        {
            // Any click, held button or key press dismisses the tooltip on that frame.
            if (Input.GetMouseButton(0)
                || Input.GetMouseButtonDown(0)
                || Input.anyKeyDown)
            {
                close();
                return;
            }

            // Copies the parent's local rotation with z negated, which is the inverse of a pure z
            // rotation. For example, a parent turned 30° about z gives this object −30°, so the
            // text stays level.
            var originRot = transform.parent.localRotation;
            transform.localRotation = new Quaternion(originRot.x, originRot.y, -originRot.z, originRot.w);
        }

        /// <summary>
        /// The target serves as the parent the panel is loaded under and as the anchor object
        /// stored in the settings.
        /// </summary>
        public static void show(string state, Component target)
        {
            Settings settings = new Settings(target.gameObject, state);

            Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(target.transform);
            tooltip.show(settings);
        }

        public static void show(Settings settings, Component target)
        {
            Tooltip tooltip = TheGame.ioc.getClass<IGUILoader>().loadPanel<Tooltip>(target.transform);
            tooltip.show(settings);
        }

        /// <summary>
        /// The settings must be stored before show() runs, because the override aborts when
        /// _settings is null. A caller-supplied description skips localization entirely.
        /// </summary>
        public void show(Settings settings)
        {
            _settings = settings;
            if (_settings.description == null)
            {
                createText();
            }

            show();
        }

        public override void show()
        {
            if (_settings == null)
            {
                TheGame.ioc.getClass<ILog>().LogError("Tooltip", "tooltip hasn't been set up yet (_settings == null). Aborting...");
                return;
            }
            TheGame.ioc.getClass<IHomeThreadHelper>().executeCoroutine(showCoroutine());
        }

        /// <summary>
        /// Updates the stored title as well as the visible label, so a later showCoroutine pass
        /// keeps the new text.
        /// </summary>
        public void updateTitle(string locKey)
        {
            _settings.title = localization.localized(locKey);
            _tooltipTitle.text = localization.localized(locKey);
        }

        IEnumerator showCoroutine()
        {
            // Waits one frame, then checks for destruction, because Unity's == null reports a
            // destroyed object as null.
            yield return null;
            if (this == null || gameObject == null)
                yield break;

            _tooltipTitle.text = _settings.title;

            if (_settings.possibleMultiLanguagesDescription)
            {
                _tooltipUIText.text = _settings.description;
            }
            else
            {
                _tooltipText.text = _settings.description;
            }
            
            // Exactly one of the two text objects stays active, matching the one that tooltipText
            // returns.
            _tooltipText.gameObject.SetActive(!_settings.possibleMultiLanguagesDescription);
            _tooltipUIText.gameObject.SetActive(_settings.possibleMultiLanguagesDescription);

            // When no formatter is given, spans are formatted with TimeFormatter.formatTimeLong.
            var timerFormat = _settings.timerFormat == null
                ? new GUITimerSettings.TimeSpanFormatFunc(TimeFormatter.formatTimeLong)
                : _settings.timerFormat;

            // Description is the format string. With preTimerInjection, {0} is the injection and
            // {1} is the formatted span; without it, {0} is the span. For example, "Ends in {0}"
            // becomes "Ends in " plus the formatted time on each tick. The three timer blocks are
            // independent, so several set fields start several timers on the same text.
            if (_settings.duration != null)
            {
                IGUITimer timer = TheGame.ioc.getClass<IGUITimer>();
                var settings = GUITimerSettings.fromDuration(tooltipText, _settings.duration.Value);
                
                if (!string.IsNullOrEmpty(_settings.preTimerInjection))
                {
                    settings.apply(span =>
                        string.Format(_settings.description, _settings.preTimerInjection, timerFormat(span)));
                }
                else
                {
                    settings.apply(span =>
                        string.Format(_settings.description, timerFormat(span)));
                }
                
                timer.createUpdateTimer(settings);
            }

            if (_settings.timeEnd != null)
            {
                IGUITimer timer = TheGame.ioc.getClass<IGUITimer>();
                var settings = GUITimerSettings.fromStop(tooltipText, _settings.timeEnd.Value);
                if (!string.IsNullOrEmpty(_settings.preTimerInjection))
                {
                    settings.apply(span =>
                        string.Format(_settings.description, _settings.preTimerInjection, timerFormat(span)));
                }
                else
                {
                    settings.apply(span =>
                        string.Format(_settings.description, timerFormat(span)));
                }
                timer.createUpdateTimer(settings);
            }

            if (_settings.durationIncrement != null)
            {
                IGUITimer timer = TheGame.ioc.getClass<IGUITimer>();
                var settings = GUITimerSettings.fromIncrementDuration(tooltipText,
                    _settings.startDuration,
                    _settings.durationIncrement.Value);

                if (!string.IsNullOrEmpty(_settings.preTimerInjection))
                {
                    settings.apply(span =>
                        string.Format(_settings.description, _settings.preTimerInjection, timerFormat(span)));
                }
                else
                {
                    settings.apply(span =>
                        string.Format(_settings.description, timerFormat(span)));
                }
                
                timer.createUpdateTimer(settings);
            }

            // The quadrant of the target decides every placement step. placeDown is GUIUtils.isUp
            // of that quadrant, and it drives the anchor, the pivot and the text pivot together.
            var appendTo = _settings.appendToGO.GetComponent<RectTransform>();
            var scrPart = GUIUtils.getScreenPart(appendTo);
            var placeDown = GUIUtils.isUp(scrPart);
            setScreenPosition(scrPart, appendTo, placeDown);
            setTextPivot(scrPart, placeDown);
            setCornerArrow(scrPart);

            // Once both rects have a size, checkWidthAndPosition widens the panel for the title or
            // caps it at maxTextWidth.
            GUIUtils.waitSize(tooltipText.GetComponent<RectTransform>(),
                GetComponent<RectTransform>(), checkWidthAndPosition);

            SceneUtils.getOrAddComponent<DefaultButton>(gameObject);
            if (currentTooltip != null)
            {
                currentTooltip.close();
            }
            currentTooltip = this;
            // Runs after setScreenPosition has reparented the panel under the target, because the
            // dialog lookup starts from the new parent.
            setSortingOrder();

            base.show();
        }

        private void checkWidthAndPosition()
        {
            if (this == null || gameObject == null)
                return;
            
            // The panel grows to the title's preferred width when the title would not fit. The
            // sizeDelta height is kept unchanged.
            var rTransf = GetComponent<RectTransform>();
            var titleWidth = _tooltipTitle.preferredWidth;
            if (titleWidth > rTransf.rect.width)
            {
                rTransf.sizeDelta = new Vector2(titleWidth, rTransf.sizeDelta.y);
            }

            if (tooltipText.GetComponent<RectTransform>().rect.width > maxTextWidth)
            {
                // With fitting switched off, the width stays at 650 instead of following the text.
                // The sizeDelta height is set to 0.
                GetComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                GetComponent<RectTransform>().sizeDelta = new Vector2(maxTextWidth, 0);
            }

            _safeTimer.start();
        }

        private void setScreenPosition(GUIUtils.ScreenPart scrPart, RectTransform appendTo, bool placeDown)
        {
            var rect = GetComponent<RectTransform>();
            // Parenting to the root canvas at scale 1 and then to the target with the default
            // world-position-keeping SetParent gives the panel the root canvas's world scale
            // rather than one inherited from the target's chain.
            transform.SetParent(SceneUtils.findRoot<Canvas>(appendTo.gameObject).transform);
            transform.localScale = Vector3.one;
            transform.SetParent(appendTo);
            var isRight = GUIUtils.isRight(scrPart);
            var x = isRight ? (1f) : (0f);
            var y = placeDown ? (0f) : (1f);
            rect.localPosition = Vector3.zero;
            rect.anchorMax = rect.anchorMin = new Vector2(x, y);
            // Example: for a right-side target with placeDown true, anchor (1,0), pivot (1,1) and
            // offset (−20,−40) put the panel's top-right corner 20 left of and 40 below the
            // target's bottom-right corner.
            rect.pivot = new Vector2(isRight ? 1f : 0f, placeDown ? 1f : 0f);
            rect.anchoredPosition = new Vector2(isRight ? -OFFSET_X : OFFSET_X, placeDown ? -OFFSET_Y : OFFSET_Y);
        }

        private void setTextPivot(GUIUtils.ScreenPart scrPart, bool placeDown)
        {
            // When the panel is placed below, the text pivots at its top, so its height grows
            // downward, away from the target.
            var y = placeDown ? (1f) : (0f);
            tooltipText.GetComponent<RectTransform>().pivot = new Vector2(0.5f, y);
        }

        /// <summary>
        /// Enables only the arrow for the quadrant. The others are not touched here, and a part
        /// outside these four cases shows no arrow.
        /// </summary>
        private void setCornerArrow(GUIUtils.ScreenPart scrPart)
        {
            switch (scrPart)
            {
                case GUIUtils.ScreenPart.LeftUp:
                    _arrowUpLeft.gameObject.SetActive(true);
                    break;
                case GUIUtils.ScreenPart.RightUp:
                    _arrowUpRight.gameObject.SetActive(true);
                    break;
                case GUIUtils.ScreenPart.LeftDown:
                    _arrowDownLeft.gameObject.SetActive(true);
                    break;
                case GUIUtils.ScreenPart.RightDown:
                    _arrowDownRight.gameObject.SetActive(true);
                    break;
            }
        }

        private void createText()
        {
            // Without forData, the state key is translated straight into the title and TextMeshPro
            // widgets, and their resulting text becomes the settings strings.
            if (_settings.forData == null)
            {
                _settings.title = translated(_tooltipTitle, _settings);
                _settings.description = translated(_tooltipText, _settings);
                return;
            }
            // The enum name is the key base. hero_requirement later adds a faction suffix, for
            // example "hero_requirement_any-faction".
            var locKey = _settings.forData.ToString();
            switch (_settings.forData)
            {
                case Type.reward_stat:
                {
                    // Each case casts data to the type it expects: a string for stats, items,
                    // inventory, avatars and clans, and a HeroRequirement for heroes.
                    var stat = (string) _settings.data;
                    _settings.title = localization.localized(string.Format("dialog/hover/{0}/name", stat));
                    _settings.description = localization.localized(string.Format("dialog/hover/{0}/description", stat));
                    break;
                }
                case Type.reward_item:
                {
                    var item = (string) _settings.data;
                    _settings.title = localization.localized(Data.LocPath.Item.NameUncolored(item));
                    _settings.description =
                        localization.localized(Data.LocPath.Item.Description(ItemType.booster, item));
                    break;
                }

                case Type.reward_inventory:
                {
                    var invKey = (string) _settings.data;
                    _settings.title = localization.localized(string.Format("item/{0}/name", invKey));
                    
                    var desc = localization.localized(string.Format("item/{0}/description", invKey));
                    if (_settings.injections != null)
                    {
                        // Injections are applied in order, each on the result of the one before.
                        for (var i = 0; i < _settings.injections.Length; i++)
                            desc = desc.Inject(_settings.injections[i]);
                    }
                    
                    _settings.description = desc;
                    break;
                }

                case Type.avatar_requirements:
                {
                    var avatar = (string) _settings.data;
                    _settings.title = localization.localized(locKey, _tooltipTitle, avatar).injectAllKeys();
                    _settings.description = localization.localized(locKey, tooltipText, avatar).injectAllKeys();
                    break;
                }

                case Type.hero_requirement:
                    var reqHero = (HeroRequirement) _settings.data;
                    locKey += reqHero.anyFaction() ? "_any-faction" : "_with-faction";

                    _settings.title = localization.translate(locKey, _tooltipTitle).text;

                    // The translation is written into whichever description widget will be shown,
                    // so its formatting applies to that widget.
                    if (_settings.possibleMultiLanguagesDescription)
                    {
                        _settings.description = localization.translate(locKey, _tooltipUIText).text.Inject(reqHero);
                    }
                    else
                    {
                        _settings.description = localization.translate(locKey, _tooltipText).text.Inject(reqHero);
                    }
                    // Replacing with null removes the epic tags and keeps the text between them.
                    _settings.description = _settings.description.Replace("<epic>", null).Replace("</epic>", null);
                    break;

                case Type.clan_requirement:
                    var oFFair = (string) _settings.data;
                    // Data is a ';'-separated list, so "a;b" becomes the two injection values "a"
                    // and "b".
                    var values = oFFair.Split(';');
                    _settings.title = localization.translate(locKey, _tooltipTitle).text;

                    if (_settings.possibleMultiLanguagesDescription)
                    {
                        _settings.description = localization.translate(locKey, _tooltipUIText).text.Inject(values);
                    }
                    else
                    {
                        _settings.description = localization.translate(locKey, _tooltipText).text.Inject(values);
                    }
                    break;

                default:
                    // Reached only for a forData value outside the six named members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The translation is written into the widget itself, then injections are formatted in
        /// place, and the widget's final text is returned. The label therefore already shows this
        /// text before showCoroutine assigns it again.
        /// </summary>
        private string translated(Text text, Settings settings)
        {
            localization.translate(settings.state, text, settings.path);
            if (settings.injections != null && settings.injections.Length > 0)
            {
                text.format(settings.injections);
            }

            return text.text;
        }

        private string translated(TextMeshProUGUI text, Settings settings)
        {
            localization.translate(settings.state, text, settings.path);
            if (settings.injections != null && settings.injections.Length > 0)
            {
                text.format(settings.injections);
            }

            return text.text;
        }

        /// <summary>
        /// Keeps the tooltip above an enclosing GUIDialog by raising its order to the dialog's plus
        /// one, and never lowers it. With a dialog at 10 and the tooltip at 5 the tooltip becomes
        /// 11, while a tooltip at 20 stays at 20.
        /// </summary>
        private void setSortingOrder()
        {
            if (transform.parent != null)
            {
                GUIDialog dialog = transform.parent.GetComponentInParent<GUIDialog>();
                if (dialog != null)
                {
                    var sortingDialog = dialog.GetComponent<Canvas>();
                    var sortingMe = GetComponent<Canvas>();
                    if (sortingDialog != null)
                    {
                        if ((sortingDialog.sortingOrder + 1) > sortingMe.sortingOrder)
                        {
                            sortingMe.sortingOrder = sortingDialog.sortingOrder + 1;
                        }
                    }
                }
            }
        }
    }
}
