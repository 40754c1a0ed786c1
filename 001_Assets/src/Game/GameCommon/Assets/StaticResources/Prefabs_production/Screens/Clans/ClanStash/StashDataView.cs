/*
 * Main clan stash window that shows the whole stash and the player's share as clan points. Clicks
 * on its manage, log, claim and continue buttons are forwarded through events to a presenter.
 * setStashData picks the look from the active claim: normal when there is no claim, filled when
 * the claim has points, or empty when it has zero. changeStashState recolors the frame and title,
 * swaps the localized subtitle and shows the matching button. Continue also returns the window to
 * normal and restarts the countdown.
 */
using Game.Auxiliary;
using Game.Clan;
using GameGUI.Notification;
using GameGUI.Windows.Clan;
using Platform;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class StashDataView : ClanStashWindow
    {
        [SerializeField]
        private TextMeshProUGUI subName;
        [SerializeField]
        private RectTransform headBackRect;
        [SerializeField]
        private Image backImg;
        [SerializeField]
        private Button manage;
        [SerializeField]
        private Button claim;
        [SerializeField]
        private Button log;
        [SerializeField]
        private Image titleBack;
        [SerializeField]
        private Image frameImage;
        [SerializeField]
        private Button continueBtn;
        [SerializeField]
        private RewardPanel fillAmount;
        [SerializeField]
        private RewardPanel currentShare;
        [SerializeField]
        private GUILocalized guiLocalized;
        [SerializeField]
        private GameObject allReawardGO;

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private RecompenseHelper recompense;

        public event Action onManageClick;
        public event Action onClaimClick;
        public event Action onLogClick;

        public bool isClaimActive
        {
            set
            {
                claim.gameObject.SetActive(value);
            }
        }

        protected override void Start()
        {
            base.Start();
            backImg.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, "Stash", "Stash_bkg");
            manage.onClick.RemoveAllListeners();
            manage.onClick.AddListener(() =>
            {
                if (onManageClick != null) onManageClick();
            });
            log.onClick.RemoveAllListeners();
            log.onClick.AddListener(() =>
            {
                if (onLogClick != null) onLogClick();
            });
            claim.onClick.RemoveAllListeners();
            claim.onClick.AddListener(() =>
            {
                // Clicking Claim does nothing until setStashData has stored a non-null claim. A
                // click notifies the presenter, marks stash notifications as seen and plays the
                // reward animation from the button's position using that claim.
                if (onClaimClick != null && recompense != null)
                {
                    onClaimClick();
                    TheGame.ioc.getClass<IGUINotificationAggregator>(false).seenNotifications(NotificationType.ClanStash);
                    RewardBlender.load().showUI(claim.transform.position, recompense);
                }
            });

            continueBtn.onClick.RemoveAllListeners();
            continueBtn.onClick.AddListener(() =>
            {
                // Continue appears for an empty claim. It still raises onClaimClick so the
                // presenter claims it, then returns to the normal look and restarts the countdown.
                if (onClaimClick != null)
                {
                    onClaimClick();
                    TheGame.ioc.getClass<IGUINotificationAggregator>(false).seenNotifications(NotificationType.ClanStash);
                    changeStashState(StashState.normal);
                    setTimer();
                }
            });

            if (headBackRect != null)
            {
                GUIUtils.updateTitleSize(headBackRect, subName, 0);
            }
        }

        /// <summary>
        /// Normal is applied first to reset the buttons and colors; then at most one of the three
        /// branches below applies. For example, clan_points = 50 gives filled and clan_points = 0
        /// gives empty, and in both cases the totals and the timer are hidden. A null claim keeps
        /// normal, with the totals and the timer shown and both buttons hidden.
        /// </summary>
        public void setStashData(int allStash, int myStash, RecompenseHelper activeClaim)
        {
            changeStashState(StashState.normal);
            if (activeClaim != null && activeClaim.clan_points > 0)
            {
                changeStashState(StashState.filled);
                allReawardGO.SetActive(false);
                isTimerActive = false;
            }

            if (activeClaim != null && activeClaim.clan_points == 0)
            {
                changeStashState(StashState.empty);
                allReawardGO.SetActive(false);
                isTimerActive = false;
            }

            if (activeClaim == null)
            {
                allReawardGO.SetActive(true);
                isTimerActive = true;
                claim.gameObject.SetActive(false);
                continueBtn.gameObject.SetActive(false);
            }

            // Kept for the claim button, which needs a non-null claim to act and animate.
            recompense = activeClaim;

            // Both panels show a single clan_points value, colored with the action color.
            fillAmount.setRewards(new RecompenseHelper { clan_points = allStash }, item =>
            {
                item.additionalTextColor = GUIConstant.ColorAction;
            });

            currentShare.setRewards(new RecompenseHelper { clan_points = myStash }, item =>
            {
                item.additionalTextColor = GUIConstant.ColorAction;
            });
        }

        /// <summary>
        /// Both action buttons are hidden first; empty then re-enables Continue with the warning
        /// color, and filled re-enables Claim with the action color. Normal keeps the info color
        /// and shows neither button. The subtitle key is the state's enum name, and the title size
        /// is recomputed after the text changes.
        /// </summary>
        private void changeStashState(StashState stashState)
        {
            var color = GUIConstant.ColorInfo;
            continueBtn.gameObject.SetActive(false);
            claim.gameObject.SetActive(false);
            if (stashState == StashState.empty)
            {
                color = GUIConstant.ColorWarning;
                continueBtn.gameObject.SetActive(true);
            }
            if (stashState == StashState.filled)
            {
                color = GUIConstant.ColorAction;
                claim.gameObject.SetActive(true);
            }
            if (frameImage != null)
            {
                frameImage.color = color;
            }
            if (titleBack != null)
            {
                titleBack.updateTitleColor(color);
            }

            guiLocalized.translate(stashState.ToString(), subName);

            if (headBackRect != null)
            {
                GUIUtils.updateTitleSize(headBackRect, subName, 0);
            }
        }
    }
}
