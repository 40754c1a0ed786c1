/*
 * A message box that shows a title, a text and an optional reward, and offers either a Claim
 * button or an OK button but never both. show fills the base dialog's parameters, then picks which
 * of the two buttons is visible, and for a non-empty reward marks up to two currency types on the
 * serialized currency widget and shows it. Claim clicks go straight to onClaimClick, while OK
 * clicks go through the base okHandle, which is given onOkButtonClick as its onOK callback only
 * when Claim is hidden. animateRecompence later plays the reward animation from the Claim button
 * and disposes the handle it was given.
 */
using System;
using Data;
using Game.Auxiliary;
using Server.Auxiliary;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class DirectMessageWindow : MessageBoxWindow, IDirectMessageWindow
    {
        public event Action onContinueClick;
        public event Action onClaimClick;

        /// <summary>
        /// Caps how many currency types updateCurrencies marks on the widget; once two have
        /// matched, the remaining types in its list are not checked.
        /// </summary>
        private const int MaxCurrencyCount = 2;

        [SerializeField]
        private Currency currency;
        [SerializeField]
        private Button claimButton;

        protected override void Awake()
        {
            GUIUtils.sort(GetComponent<Canvas>(), GUIConstant.Sorting.MessageBoxWindow);
            // Runtime listeners are cleared before adding, so each click runs only the handler
            // attached here and a repeated Awake does not stack duplicates.
            claimButton.onClick.RemoveAllListeners();
            okButton.onClick.RemoveAllListeners();
            claimButton.onClick.AddListener(onClaimButtonClick);
            okButton.onClick.AddListener(okHandle);
        }

        public void show(string title, string msg, RecompenseHelper reward, bool isClaimButtonActive)
        {
            show(new Params
            {
                titleType = TitleType.message,
                titleLocale = title,
                descriptionLocale = msg,
                closeOnOk = true,
                onOK = isClaimButtonActive ? null : onOkButtonClick,
                buttonType = ButtonsType.Ok,
                recompense = reward,
                isSimpleText = isSimpleText()
            });

            // Runs after the base show so this Claim-or-OK choice is the visibility left in place.
            changeButtonState(isClaimButtonActive);

            // For an empty reward the currency widget is neither updated nor activated, so it
            // keeps whatever active state it already had.
            if (!RecompenseHelperInfo.getInfo(reward).isEmpty)
            {
                updateCurrencies(currency, reward);
                currency.gameObject.SetActive(true);
            }
        }

        public void animateRecompence(RecompenseHandle recompense)
        {
            RewardBlender.load().showUI(claimButton.transform.position, recompense.recompense);
            // The handle is disposed right after showUI is called, so the caller must not use it
            // again.
            recompense.Dispose();
        }

        public void changeButtonState(bool isClaimButtonActive)
        {
            claimButton.gameObject.SetActive(isClaimButtonActive);
            okButton.gameObject.SetActive(!isClaimButtonActive);
        }
        
        #region private methods

        private void onOkButtonClick()
        {
            if (onContinueClick != null)
            {
                onContinueClick();
            }
        }

        private void onClaimButtonClick()
        {
            if (onClaimClick != null)
            {
                onClaimClick();
            }
        }

        private bool isSimpleText()
        {
            // Returns true when the current locale appears in any font localization settings
            // entry; the result becomes the dialog's isSimpleText flag.
            var localization = TheGame.ioc.getClass<ILocalization>();
            var fontLocSettings = GUIConstant.settings.fontLocalizationSettings
                .Find(e => e.locals.Contains(localization.currentLocale));

            return fontLocSettings != null;
        }

        /// <summary>
        /// Walks the fixed order gold, premium, tech_points, vip_points and stops after
        /// MaxCurrencyCount hits. Example: a reward with premium, tech_points and vip_points marks
        /// premium and tech_points, and vip_points is never checked.
        /// </summary>
        private void updateCurrencies(Currency currency, RecompenseHelper recompense)
        {
            int currenciesCount = 0;
            var types = new System.Collections.Generic.List<Currency.Type>()
            {
                Currency.Type.gold, Currency.Type.premium, Currency.Type.tech_points, Currency.Type.vip_points
            };

            for (int i = 0; i < types.Count && currenciesCount < MaxCurrencyCount; i++)
            {
                updateCurrency(currency, recompense, types[i], ref currenciesCount);
            }
        }

        private void updateCurrency(Currency currency, RecompenseHelper recompense, Currency.Type type,
            ref int currenciesCount)
        {
            // Types without a matching recompense kind map to Recompense.none and are skipped
            // without counting.
            var currencyType = type.getRecompenceType();

            if (currencyType != Recompense.none)
            {
                var i = recompense.byType(currencyType);
                // A zero amount means the reward does not contain this currency, so it is not
                // marked or counted.
                if (i != 0)
                {
                    var combinedType = currency.type;
                    try
                    {
                        // The type is ORed onto the widget's current value, so Currency.Type is
                        // used as a set of flags; if combining throws, the type is skipped and not
                        // counted.
                        combinedType = combinedType | type;
                    }
                    catch
                    {
                        return;
                    }

                    currency.type = combinedType;
                    currenciesCount++;
                }
            }
        }
        
        #endregion
    }
}
