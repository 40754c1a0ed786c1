/*
 * Shows a modal message or error dialog whose title, body and button captions are all localization
 * keys. The static helpers only fill a Params object and pass it to showWith. showWith loads the
 * window through the GUI manager, swaps known keys for their localization paths and hands
 * everything to show. show decides which buttons are visible, attaches the OK and cancel
 * callbacks, localizes the labels and fills the reward panel. Clicks reach okHandle or the cancel
 * handler wired in Awake, and okHandle either goes through the base dialog's OK path or only runs
 * the OK event, depending on closeOnOk and the OK lock.
 */
using System;
using System.Collections.Generic;
using Data;
using Game.Auxiliary;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI
{
    public class MessageBoxWindow : GUIDialog
    {
        /// <summary>
        /// Maps short keys to localization paths. showWith applies this map to every description
        /// key, so showError("tournament_is_full") ends up localizing "pvp/tournament_is_full".
        /// Keys not in the table pass through unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> KnownMessage = new Dictionary<string, string>
        {
            {"tournament_is_finished", "pvp/tournament_is_finished"},
            {"tournament_is_full", "pvp/tournament_is_full"},
            {"duplicate_found", "error/duplicate_user_found"},
            {"already_in_game", "error/connection_error"},
            {"name_is_already_use", "dialog/message/description/clanname_is_busy"},
            {"user_is_already_on_clan", "dialog/message/description/user_in_clan"},
            {"user_is_banned", "dialog/message/description/user_is_banned"},
            {"not_in_game", "error/not_in_game"},
            {"connection_error", "error/connection_error"},
        };

        public enum ButtonsType
        {
            Ok,
            OkCancel
        }

        public enum TitleType
        {
            message,
            error
        }

        /// <summary>
        /// Holds everything show needs for one dialog, and any field left unset keeps the default
        /// below. A bare Params with only descriptionLocale gives a message-titled dialog with a
        /// single OK button and closeOnOk set.
        /// </summary>
        public class Params
        {
            public string titleLocale;
            /// <summary>
            /// When non-empty this wins over descriptionLocales, which are used only when this is
            /// null or empty.
            /// </summary>
            public string descriptionLocale;
            public string[] descriptionLocales;
            public object[] pathinjections;
            public ButtonsType buttonType = ButtonsType.Ok;
            public TitleType titleType = TitleType.message;
            /// <summary>
            /// Selects which description label is shown: true uses the legacy Text label, false the
            /// TextMeshPro one.
            /// </summary>
            public bool isSimpleText = false;
            public string okButtonLocale = OkButtonLocale;
            public string payButtonLocale = OkButtonLocale;
            public string cancelButtonLocale = CancelButtonLocale;
            /// <summary>
            /// When false, okHandle calls executeOkEvent instead of the base okHandle, and the OK
            /// lock is not consulted.
            /// </summary>
            public bool closeOnOk = true;
            /// <summary>
            /// A non-empty price replaces the OK button with the pay button, and a non-empty
            /// recompense fills the reward panel.
            /// </summary>
            public RecompenseHelper price;
            public RecompenseHelper recompense;
            public Action onOK;
            public Action onCancel;
            public bool singleShow;
        }

        public const string OkButtonLocale = "dialog/button/ok";
        public const string CancelButtonLocale = "dialog/button/cancel";

        public Text titleLabel;
        public TextMeshProUGUI titleLabelTMPro;
        public Text descriptionLabelText;
        public TextMeshProUGUI descriptionLabel;
        public Text okButtonLabel;
        public TextMeshProUGUI okButtonLabelTMPro;
        public Image okButtonImg;
        public Text payButtonLabel;
        public TextMeshProUGUI payButtonLabelTMPro;
        public Text cancelButtonLabel;
        public TextMeshProUGUI cancelButtonLabelTMPro;
        public Image cancelButtonImg;
        public ButtonExtended okButton;
        public PayElement payButton;
        public ButtonExtended cancelButton;
        public RewardPanel rewardPanel;

        /// <summary>
        /// Copied from Params.closeOnOk in show and read by okHandle.
        /// </summary>
        private bool _closeOnOk = true;
        /// <summary>
        /// Consulted only while _closeOnOk is true; in that case a locked OK button ignores clicks.
        /// </summary>
        private bool _lockedOkBtn;

        public Action OnAdditionalButtonAction;

        /// <summary>
        /// The pay button reports to the same okHandle as the OK button, but only after its own
        /// check succeeds, so paid dialogs follow the same close and lock rules. Both buttons share
        /// the dialog's safeTimer, and the canvas is sorted into the message box layer.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            okButton.onClick.AddListener(okHandle);
            payButton.onClickedCheckSuccess += okHandle;
            cancelButton.onClick.AddListener(cancelHandle);
            okButton.safeTimer = cancelButton.safeTimer = safeTimer;
            GUIUtils.sort(GetComponent<Canvas>(), GUIConstant.Sorting.MessageBoxWindow);
        }

        public static void showMessage(string messageLocale)
        {
            Params parameters = new Params {descriptionLocale = messageLocale};
            showWith(parameters);
        }

        /// <summary>
        /// This write-only switch also swaps the OK sprite between the locked and action looks so
        /// the state is visible. It does not disable the button; the blocking happens in okHandle.
        /// </summary>
        public bool lockedOkBtn
        {
            set
            {
                _lockedOkBtn = value;
                okButtonImg.sprite = _lockedOkBtn ? GUIConstant.ButtonLocked : GUIConstant.ButtonAction;
            }
        }

        /// <summary>
        /// Sets the sprites directly, and a later lockedOkBtn assignment replaces okSprite again.
        /// </summary>
        public void customOkCancelBtn(Sprite okSprite, Sprite cancelSprite)
        {
            okButtonImg.sprite = okSprite;
            cancelButtonImg.sprite = cancelSprite;
        }

        public static void showError(string[] errorLocales)
        {
            var parameters = new Params {titleType = TitleType.error, descriptionLocales = errorLocales};
            showWith(parameters);
        }

        public static void showMessage(string messageLocale, Action onOK, bool showCancel = false)
        {
            Params parameters = new Params {descriptionLocale = messageLocale, onOK = onOK,
              buttonType = showCancel ? ButtonsType.OkCancel : ButtonsType.Ok};
            showWith(parameters);
        }

        public static void showMessage(string messageLocale, Action onOK, Action onCancel)
        {
            Params parameters = new Params {descriptionLocale = messageLocale, onOK = onOK, onCancel = onCancel,
                buttonType = ButtonsType.OkCancel};
            showWith(parameters);
        }

        /// <summary>
        /// The cancel button appears when showCancel is true or when an onCancel callback is
        /// supplied, so passing a callback alone is enough.
        /// </summary>
        public static void showMessage(string messageLocale, string okButtonLocale, Action onOK, Action onCancel,
            bool showCancel = false)
        {
            Params parameters = new Params {descriptionLocale = messageLocale, okButtonLocale = okButtonLocale,
                onOK = onOK, onCancel = onCancel, buttonType = (showCancel || onCancel != null) ? ButtonsType.OkCancel : ButtonsType.Ok};
            showWith(parameters);
        }

        public static void showError(string errorLocale)
        {
            Params parameters = new Params {titleType = TitleType.error, descriptionLocale = errorLocale};
            showWith(parameters);
        }

        /// <summary>
        /// With closeOnOk false, OK clicks go to executeOkEvent rather than the base okHandle (see
        /// okHandle).
        /// </summary>
        public static void showError(string errorLocale, string okButtonLocale, Action onOK,
            bool closeOnOk = true)
        {
            Params parameters = new Params
            {titleType = TitleType.error,
                descriptionLocale = errorLocale, okButtonLocale = okButtonLocale, onOK = onOK,
                closeOnOk = closeOnOk};
            showWith(parameters);
        }

        public static void showError(string[] errorLocales, string okButtonLocale, Action onOK,
            bool closeOnOk = true)
        {
           Params parameters = new Params
                {
                    titleType = TitleType.error,
                    descriptionLocales = errorLocales, okButtonLocale = okButtonLocale, onOK = onOK,
                    closeOnOk = closeOnOk
                };
            showWith(parameters);
        }

        /// <summary>
        /// Returns the window so callers can adjust it further, for example with lockedOkBtn or
        /// customOkCancelBtn.
        /// </summary>
        public static MessageBoxWindow showWith(Params parameters)
        {
            IGUIManager guiManager = TheGame.ioc.getClass<IGUIManager>();
            MessageBoxWindow messageBox = guiManager.loadWindow<MessageBoxWindow>();
            // Known keys are rewritten in the Params object itself. The loop below writes back
            // into the caller's descriptionLocales array, so that array holds the replaced paths
            // afterwards.
            TryReplaceWithKnownMessage(ref parameters.descriptionLocale);
            if (parameters.descriptionLocales != null)
                for (var i = 0; i < parameters.descriptionLocales.Length; i++)
                {
                    var loc = parameters.descriptionLocales[i];
                    TryReplaceWithKnownMessage(ref loc);
                    parameters.descriptionLocales[i] = loc;
                }
            messageBox.show(parameters);

            return messageBox;
        }

        /// <summary>
        /// Null or empty keys are left as they are, because a Dictionary lookup with a null key
        /// would throw.
        /// </summary>
        private static void TryReplaceWithKnownMessage(ref string message)
        {
            if (string.IsNullOrEmpty(message))
                return;
            string replaced;
            if(KnownMessage.TryGetValue(message, out replaced))
                message = replaced;
        }

        /// <summary>
        /// Buttons and callbacks are set up first, then the labels, description, title and reward
        /// panel. Each label kind is optional, and the legacy Text variant is preferred when both
        /// exist.
        /// </summary>
        public virtual void show(Params parameters)
        {
            show();

            if (cancelButton != null)
                cancelButton.gameObject.SetActive(parameters.buttonType == ButtonsType.OkCancel);
            // An empty price, as judged by RecompenseHelperInfo, counts as no price, so the plain
            // OK button is used.
            if (parameters.price != null && !RecompenseHelperInfo.getInfo(parameters.price).isEmpty)
            {
                payButton.gameObject.SetActive(true);
                okButton.gameObject.SetActive(false);
                payButton.required = parameters.price;
            }
            else
            {
                okButton.gameObject.SetActive(true);
                // Gives the OK button a DefaultButton component, adding one only if none is
                // present.
                okButton.gameObject.getOrAddComponent<DefaultButton>();
                if (payButton != null)
                    payButton.gameObject.SetActive(false);
            }
            // Callbacks are added with += rather than assigned, so handlers already attached to
            // the window stay attached.
            onOk += parameters.onOK;
            onCancel += parameters.onCancel;
            _closeOnOk = parameters.closeOnOk;
            if (!string.IsNullOrEmpty(parameters.okButtonLocale))
            {
                // If the legacy label is missing, the TextMeshPro label is used without a null
                // check.
                if(okButtonLabel != null)
                    okButtonLabel.text = localization.localized(parameters.okButtonLocale);
                else
                    okButtonLabelTMPro.text = localization.localized(parameters.okButtonLocale);
            }

            if (!string.IsNullOrEmpty(parameters.payButtonLocale))
            {
                if (payButtonLabel != null)
                {
                    payButtonLabel.text = localization.localized(parameters.payButtonLocale);
                }
                else if(payButtonLabelTMPro != null)
                {
                    payButtonLabelTMPro.text = localization.localized(parameters.payButtonLocale);
                }
            }

            if (!string.IsNullOrEmpty(parameters.cancelButtonLocale))
            {
                if (cancelButtonLabel != null)
                    cancelButtonLabel.text = localization.localized(parameters.cancelButtonLocale);
                else
                    if(cancelButtonLabelTMPro != null)
                        cancelButtonLabelTMPro.text= localization.localized(parameters.cancelButtonLocale);

            }

            // For example, descriptionLocales {"a", "b"} with no descriptionLocale gives the
            // localized "a", then "\n\n", then the localized "b". The blank line separates
            // entries, and none precedes the first.
            var descriptionLocales = parameters.descriptionLocales;
            var locDescriptionText = string.Empty;
            if (!string.IsNullOrEmpty(parameters.descriptionLocale))
            {
                locDescriptionText = localization.localized(parameters.descriptionLocale);
            }
            else if (descriptionLocales != null)
            {
                for (var i = 0; i < descriptionLocales.Length; i++)
                {
                    // Так как это может быть текст класса "ОШИБКА!\n\nМесто занято"
                    if (i != 0) locDescriptionText += "\n\n";
                    locDescriptionText += localization.localized(descriptionLocales[i]);
                }
            }

            if (descriptionLabelText != null)
                descriptionLabelText.gameObject.SetActive(parameters.isSimpleText);
            if (descriptionLabel != null)
                descriptionLabel.gameObject.SetActive(!parameters.isSimpleText);

            // If nothing produced text, the active label keeps whatever it showed before.
            if (!string.IsNullOrEmpty(locDescriptionText))
            {
                if (parameters.isSimpleText)
                    descriptionLabelText.text = locDescriptionText;
                else
                    descriptionLabel.text = locDescriptionText;
            }

            // An explicit titleLocale wins; otherwise the title is translated from the titleType
            // value, message or error.
            if (titleLabel != null)
            {
                if (parameters.titleLocale != null)
                {
                    titleLabel.text = localization.localized(parameters.titleLocale);
                }
                else
                {
                    localization.translate(titleLabel, parameters.titleType);
                }
            }
            else if (titleLabelTMPro != null)
            {
                if (parameters.titleLocale != null)
                {
                    titleLabelTMPro.text = localization.localized(parameters.titleLocale);
                }
                else
                {
                    localization.translate(titleLabelTMPro, parameters.titleType);
                }
            }

            // Without a reward panel on the window, the recompense is ignored.
            if (rewardPanel != null)
            {
                if (parameters.recompense != null && !RecompenseHelperInfo.getInfo(parameters.recompense).isEmpty)
                {
                    rewardPanel.gameObject.SetActive(true);
                    rewardPanel.setRewards(parameters.recompense);
                }
                else
                {
                    rewardPanel.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Acts only when the cancel button is visible, so OK-only dialogs ignore the back button.
        /// When it acts, it goes through the cancel button's own click path.
        /// </summary>
        public override void onBackButton()
        {
            if (cancelButton != null && cancelButton.gameObject.activeInHierarchy)
                cancelButton.onClick.Invoke();
        }

        /// <summary>
        /// There are three outcomes. With closeOnOk set and the button unlocked, the base okHandle
        /// runs. With closeOnOk set and the button locked, nothing happens. With closeOnOk cleared,
        /// executeOkEvent runs regardless of the lock.
        /// </summary>
        public override void okHandle()
        {
            if (_closeOnOk)
            {
                if (false == _lockedOkBtn)
                    base.okHandle();
                return;
            }
            else // !_closeOnOk
            {
                executeOkEvent();
            }
        }
    }
}
