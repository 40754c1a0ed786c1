/*
 * Shows a warning or confirmation message box for a ResourceType and tracks the open boxes in one
 * static stack. show refuses a request when a single-show box is asked for while any box is open,
 * or when the top box has the same type. Otherwise it deactivates the boxes already open, loads a
 * new window, and picks its buttons, title, localized text and optional OK action from the type.
 * Each box is pushed after it is shown and pops the stack top when it closes. The second show
 * overload does the same for a caller-built Custom box without hiding others, and helper methods
 * add extra buttons for hero and chat cases.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Core;
using Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Game.Store;
using Platform;
using TMPro;

namespace GameGUI.Windows
{
    public class SimpleWarningWindow : MessageBoxWindow
    {
        private const string LogTag = "SimpleWarningWindow";

        /// <summary>
        /// Open boxes, newest on top. Every onClosed handler pops the top, so the stack stays in
        /// step only while boxes close in reverse order of opening.
        /// </summary>
        private static Stack<SimpleWarningWindow> _messageStack = new Stack<SimpleWarningWindow>();

        /// <summary>
        /// Enum names double as localization keys, since translateDescriptionAndOk passes
        /// errorType.ToString() to the translator.
        /// </summary>
        public enum ResourceType
        {
            NoHeroes,
            NotMaximumHeroes,
            NoGold,
            NoPremium,
            NoVIP,
            NoTechPoints,
            NoBattlePoints,
            NoAutoBattlePoints,
            NoClanPoints,
            NoStashPoints,
            DeleteClan,
            DeleteClanLead,
            ChangeClanLead,
            NoCurrency,
            NoCurrencyPremium,
            NoCurrencyGold,
            NoPremiumAndGold,
            NoGoldAndPremium,
            NoGoldOrPremium,
            BuyShip,
            LeaveConversation,
            LockUserChat,
            MercStaminaNotFull,
            NoHire,
            MercChangePrice,
            Custom
        };

        /// <summary>
        /// Set by show after the window is displayed; isDuplicateMessageBox compares it on the top
        /// window.
        /// </summary>
        public ResourceType ErrorType;
        public MessageBoxWindow.Params Parameters;

        public override bool hidePrevious
        {
            get { return false; }
        }

        protected override bool _allowAnimation
        {
            get { return false; }
        }

        /// <summary>
        /// Checks only the newest box, so a box of the same type lower in the stack does not count
        /// as a duplicate; an empty stack gives false.
        /// </summary>
        public static bool isDuplicateMessageBox(ResourceType errorType)
        {
            if (!_messageStack.Any())
            {
                return false;
            }
            return _messageStack.Peek().ErrorType == errorType;
        }

        public static MessageBoxWindow show(ResourceType errorType, Params parameters = null)
        {
            // A singleShow request is dropped, returning null, whenever any box is open,
            // regardless of its type.
            if (parameters != null && _messageStack != null && parameters.singleShow && _messageStack.Any())
            {
                return null;
            }

            if (isDuplicateMessageBox(errorType))
            {
                return null;
            }

            // Older boxes are deactivated, not closed, so they stay on the stack under the new
            // one.
            hideStackMessages();
            var guiManager = TheGame.ioc.getClass<IGUIManager>();
            var redirectDialog = guiManager.loadWindow<SimpleWarningWindow>();

            System.Action uiAction = null;
            // Defaults for types that do not override them: OK plus Cancel buttons and an error
            // title.
            ButtonsType buttonsType = ButtonsType.OkCancel;
            TitleType titleType = TitleType.error;

            switch (errorType)
            {
                case ResourceType.NoHeroes:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NotMaximumHeroes:
                    titleType = TitleType.message;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoGold:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.gold);
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                // Unlike the other store actions, this one closes every stacked box before opening
                // the premium store.
                case ResourceType.NoPremium:
                    uiAction = () =>
                    {
                        closeStackMessages();
                        StoreHelper.showStore(ProductCategory.premium);
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoTechPoints:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.tech_points);
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoVIP:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoBattlePoints:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoAutoBattlePoints:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoClanPoints:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoStashPoints:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.DeleteClan:
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.DeleteClanLead:
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.ChangeClanLead:
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoCurrency:
                    uiAction = () =>
                    {
                        StoreHelper.showAnyCategoryStore();
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                // This case and NoCurrencyGold reuse the NoCurrency text but open a specific store
                // category.
                case ResourceType.NoCurrencyPremium:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.premium);
                    };
                    translateDescriptionAndOk(ResourceType.NoCurrency, redirectDialog);
                    break;
                case ResourceType.NoCurrencyGold:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.gold);
                    };
                    translateDescriptionAndOk(ResourceType.NoCurrency, redirectDialog);
                    break;
                case ResourceType.NoPremiumAndGold:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.premium);
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoGoldAndPremium:
                    uiAction = () =>
                    {
                        StoreHelper.showStore(ProductCategory.gold);
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.NoGoldOrPremium:
                    uiAction = () =>
                    {
                        StoreHelper.showAnyCategoryStore();
                    };
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.BuyShip:
                    // BuyShip reads pathinjections from the caller's parameters, so it needs a
                    // non-null Params; the values are formatted into the description.
                    translateDescriptionAndOk(ResourceType.BuyShip, redirectDialog, parameters.pathinjections);
                    break;
                case ResourceType.LeaveConversation:
                    translateDescriptionAndOk(ResourceType.LeaveConversation, redirectDialog);
                    break;
                case ResourceType.LockUserChat:
                    translateDescriptionAndOk(ResourceType.LockUserChat, redirectDialog);
                    break;
                case ResourceType.NoHire:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                case ResourceType.MercChangePrice:
                    buttonsType = ButtonsType.Ok;
                    translateDescriptionAndOk(errorType, redirectDialog);
                    break;
                // Types with no case here, such as Custom and MercStaminaNotFull, log an error but
                // still get a window, with the default buttons, no translation step and no OK
                // action.
                default:
                    TheGame.ioc.getClass<ILog>().LogErrorFormat(LogTag, "uknown resource type '{0}'", errorType);
                    break;
            }

            // Caller-supplied parameters are used as given, so the buttonsType and titleType
            // chosen above apply only when parameters is null; e.g. NoHeroes with the caller's own
            // Params keeps the caller's button type instead of Ok.
            if (parameters == null)
            {
                parameters = new MessageBoxWindow.Params
                {
                    okButtonLocale = null,
                    descriptionLocale = null,
                    titleType = titleType,
                    buttonType = buttonsType
                };
            }

            // uiAction is null for types without a store action, and adding a null delegate leaves
            // onOk unchanged.
            redirectDialog.onOk += uiAction;
            // Pops whatever box is on top, which is not necessarily this one.
            redirectDialog.onClosed += (_) =>
            {
                _messageStack.Pop();
            };
            redirectDialog.show(parameters);

            /// just used for creating specific button
            bool safeCase = errorType == ResourceType.NoHeroes || errorType == ResourceType.NotMaximumHeroes;
            // The hero store button is added only for the two hero types, and only while the
            // current screen is a RegionScreen.
            if (safeCase && guiManager.currentScreen is RegionScreen)
            {
                appendHeroesStoreButton(redirectDialog);
            }
            if (errorType == ResourceType.LockUserChat)
            {
                appendLockChatButton(redirectDialog);
            }

            // ErrorType is set before the push, so the duplicate check sees it as soon as the box
            // is on the stack.
            redirectDialog.Parameters = parameters;
            redirectDialog.ErrorType = errorType;
            _messageStack.Push(redirectDialog);
            return redirectDialog;
        }

        /// <summary>
        /// For a caller-built box only a Custom box already on top blocks the request; there is no
        /// singleShow check, and open boxes are not hidden.
        /// </summary>
        public static MessageBoxWindow show(Params parameters, System.Action onOK)
        {
            if (isDuplicateMessageBox(ResourceType.Custom))
            {
                return null;
            }

            var guiManager = TheGame.ioc.getClass<IGUIManager>();
            var redirectDialog = guiManager.loadWindow<SimpleWarningWindow>();
            redirectDialog.onOk += onOK;
            redirectDialog.onClosed += (_) =>
            {
                _messageStack.Pop();
            };
            redirectDialog.show(parameters);

            redirectDialog.ErrorType = ResourceType.Custom;
            redirectDialog.Parameters = parameters;
            _messageStack.Push(redirectDialog);
            return redirectDialog;
        }

        /// <summary>
        /// Translates the description and the OK caption with the same key, the type name. When
        /// injections are given, the translated description serves as a string.Format pattern, so a
        /// {0} in it is replaced by the first injection.
        /// </summary>
        private static void translateDescriptionAndOk(ResourceType errorType, MessageBoxWindow redirectDialog, object[] injections = null)
        {
            var locComponent = redirectDialog.gameObject.GetComponent<GUILocalized>();
            var label = locComponent.translate(errorType.ToString(), redirectDialog.descriptionLabel);
            if (injections != null)
                redirectDialog.descriptionLabel.text = string.Format(label.text, injections); 

            // The legacy UI Text label is preferred; the TextMeshPro label is used only when the
            // first is null, and neither is touched when both are null.
            if (redirectDialog.okButtonLabel != null)
            {
                locComponent.translate(errorType.ToString(), redirectDialog.okButtonLabel);
            }
            else if (redirectDialog.okButtonLabelTMPro != null)
            {
                locComponent.translate(errorType.ToString(), redirectDialog.okButtonLabelTMPro);
            }
        }

        private static void appendHeroesStoreButton(MessageBoxWindow redirectDialog)
        {
            var caption = redirectDialog.gameObject.GetComponent<GUILocalized>().localized("dialog/heroes_collection/button/get_new");
            var button = GUIUtils.createButton(GUIConstant.ButtonAction, caption);
            button.safeTimer = redirectDialog.safeTimer;
            button.onClick.AddListener(delegate
            {
                redirectDialog.close();
                StoreHelper.showStore(ProductCategory.heroes);
            });
            GUIUtils.defaults(button, redirectDialog.okButton.transform.parent);
            // The new button takes the OK button's sibling index, so it sits just before OK under
            // the same parent.
            button.transform.SetSiblingIndex(redirectDialog.okButton.transform.GetSiblingIndex());
        }

        private static void appendLockChatButton(MessageBoxWindow redirectDialog)
        {
            var caption = redirectDialog.gameObject.GetComponent<GUILocalized>().localized("chat/pm_block/button/long_time");
            var button = GUIUtils.createButton(GUIConstant.ButtonAction, caption);
            // Closes the box first and then invokes OnAdditionalButtonAction; unlike the hero
            // button, no sibling index is set for this one.
            button.onClick.AddListener(() =>
            {
                redirectDialog.close();
                redirectDialog.OnAdditionalButtonAction.Invoke();
            });
            GUIUtils.defaults(button, redirectDialog.okButton.transform.parent);
        }

        /// <summary>
        /// Only deactivates the GameObjects; the windows stay open and stay on the stack.
        /// </summary>
        private static void hideStackMessages()
        {
            if (_messageStack != null)
            {
                foreach (var smw in _messageStack)
                {
                    smw.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Calls close on each stacked box; the NoPremium OK action uses it before opening the
        /// store.
        /// </summary>
        private static void closeStackMessages()
        {
            if (_messageStack != null)
            {
                foreach (var smw in _messageStack)
                {
                    smw.close();
                }
            }
        }
    }
}
