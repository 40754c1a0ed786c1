/*
 * A single tile in the shop category menu, showing a title, description and background. It
 * switches between open, claim, empty-claim, cooldown and locked presentations. The categories
 * window calls show once, then initCategoryState followed by setAdditiveReward, setCooldownData,
 * or lockMe with updateLockText, and it listens to onOpenButton and onClaimClick. The _openClicked
 * and _claimClicked flags let each event fire once until OnEnable or the next setAdditiveReward
 * resets them.
 */
using System;

using System.Collections.Generic;

using Data;
using Data.GameObjects;

using TMPro;

using GameGUI;
using GameGUI.Other;

using Game.Inventory;
using Game.Auxiliary;
using Game.Requirements;
using Game.Quest;

using UnityEngine;
using UnityEngine.UI;

namespace Game.Store
{
  public class ShopCategory : MonoBehaviour, ILockableView
  {
    [SerializeField] private TextMeshProUGUI _title = null;
    [SerializeField] private TextMeshProUGUI _description = null;
    [SerializeField] private Image _background;

    [SerializeField] GameObject _additiveRewards = null;
    [SerializeField] private Button _coolDownButton = null;
    [SerializeField] private TimerRound _timer = null;
    [SerializeField] private Button _claimBtn = null;
    [SerializeField] private TextMeshProUGUI _lockedText = null;
    [SerializeField] private Button _openButton = null;
    [SerializeField] private Button _claimEmpty = null;
    [SerializeField] private UnityEngine.UI.Text _claimEmptyText = null;
    [SerializeField] private Image _titleImg;
    [SerializeField] private Image _frameImg;
    [SerializeField] private TextMeshProUGUI _rewardPrem = null;
    [SerializeField] private TextMeshProUGUI _rewardGold = null;
    [SerializeField] private GUILocalized _guiLocalized = null;

    /// <summary>
    /// Created on the first lockMe and reused by later locks and by unlockMe.
    /// </summary>
    public LockableContainer locker { get; private set; }
    public event Action onClaimClick;
    public event Action onOpenButton;

    private bool _claimClicked;
    private bool _openClicked;

    List<Button> _backgroundButtons
    {
      get
      {
        return new List<Button>()
        {
          _coolDownButton,
          _claimBtn,
          _openButton,
          _claimEmpty,
        };
      }
    }

    /// <summary>
    /// The categories window starts its reward animation from this position after a cash-back
    /// claim.
    /// </summary>
    public Transform claimTransform
    {
      get
      {
        return _claimBtn.transform;
      }
    }

    public void Start()
    {
      _openButton.onClick.RemoveAllListeners();
      _openButton.onClick.AddListener(() =>
      {
        // Opening fires once per enable; _openClicked blocks repeated clicks until OnEnable clears
        // it.
        if (onOpenButton != null && !_openClicked)
        {
          onOpenButton();
          _openClicked = true;
        }
      });
    }

    public void show(string gameObjectName, string title, string description, Sprite backgroundSprite)
    {
      // Renames the GameObject to the category name the window passes in.
      name = gameObjectName;
      _title.text = title;
      _description.text = description;
      _background.sprite = backgroundSprite;

      gameObject.SetActive(true);
    }

    private void OnEnable()
    {
      _openClicked = false;
    }

    public void initCategoryState(ShopCategoryStatus status)
    {
      // Each status shows its own control and hides the other four; a status outside these five
      // hides them all.
      _openButton.gameObject.SetActive(status == ShopCategoryStatus.Open);
      _claimBtn.gameObject.SetActive(status == ShopCategoryStatus.Available);
      _claimEmpty.gameObject.SetActive(status == ShopCategoryStatus.BuffActive);
      _coolDownButton.gameObject.SetActive(status == ShopCategoryStatus.Cooldown);
      _lockedText.gameObject.SetActive(status == ShopCategoryStatus.Locked);
    }

    public void setAdditiveReward(RecompenseHelper reward, bool showPrem)
    {
      _additiveRewards.SetActive(true);

      // Setting a new reward re-arms the claim button for one more click.
      _claimClicked = false;
      _rewardPrem.text = GUIUtils.formatNumber(reward.premium);
      // The premium row shows when the caller asks for it or premium is positive; premium 0 with
      // showPrem false hides it.
      _rewardPrem.transform.parent.gameObject.SetActive(showPrem || reward.premium > 0);

      // The gold row is only ever switched on here; negative gold leaves the row as it was.
      if (reward.gold >= 0)
      {
        _rewardGold.text = GUIUtils.formatNumber(reward.gold);
        _rewardGold.transform.parent.gameObject.SetActive(true);
      }
      // Zero gold and zero premium turn the tile into the empty-claim look with an info-colored
      // title and frame. Any nonzero amount arms the real claim button and uses the action color.
      if (reward.gold != 0 || reward.premium != 0)
      {
        _claimBtn.onClick.RemoveAllListeners();
        _claimBtn.onClick.AddListener(() =>
        {
          if (onClaimClick != null && !_claimClicked)
          {
            // The flag is set before invoking, so a second click while the claim is in progress is
            // ignored.
            _claimClicked = true;
            onClaimClick();
          }
        });
      }
      else
      {
        claimEmpty();
      }
      _titleImg.color = reward.gold != 0 || reward.premium != 0 ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
      _frameImg.color = reward.gold != 0 || reward.premium != 0 ? GUIConstant.ColorAction : GUIConstant.ColorInfo;
    }

    public void setCooldownData(long end, long duration, bool isEmptyReward)
    {
      if (end > 0)
      {
        // A positive end starts the remaining-time display, and the cooldown button shows its
        // tooltip on click; otherwise both are hidden.
        _timer.showRemaining(end, duration);
        _coolDownButton.gameObject.SetActive(true);
        _coolDownButton.onClick.RemoveAllListeners();
        _coolDownButton.onClick.AddListener(() => { _timer.showTooltip(); });
      }
      else
      {
        _coolDownButton.gameObject.SetActive(false);
        _timer.hide();
      }

      // A cooldown always uses info colors and hides the empty-claim button.
      _titleImg.color = GUIConstant.ColorInfo;
      _frameImg.color = GUIConstant.ColorInfo;
      _claimEmpty.gameObject.SetActive(false);
    }

    public void lockMe(string btnLockedState, LockReason reason)
    {
      locker = locker ?? new LockableContainer();
      // Locking greys the background through the container and paints the title and frame with the
      // paltry color. It then swaps the open button for the empty-claim button, labelled with
      // btnLockedState.
      locker.imageLock(new Image[] { _background });
      _titleImg.color = GUIConstant.ColorPaltry;
      _frameImg.color = GUIConstant.ColorPaltry;
      _guiLocalized.translate(btnLockedState, _claimEmptyText);
      _openButton.gameObject.SetActive(false);
      _claimEmpty.gameObject.SetActive(true);
      _claimEmpty.onClick.RemoveAllListeners();
      _claimEmpty.onClick.AddListener(() =>
      {
        // Every locked tile shows the cashback_unavailable tooltip on click, including a locked
        // ship tile.
        Tooltip.show("cashback_unavailable", _claimEmpty);
      });
    }

    public void updateLockText(string lockedText, object[] pathinjection = null)
    {
      _lockedText.gameObject.SetActive(true);
      TextMeshProUGUI text = _guiLocalized.translate(lockedText, _lockedText);
      // The translated text is used as a format string whose placeholders are filled from
      // pathinjection, such as the required level passed for tech_tree_lock; null supplies no
      // arguments.
      _lockedText.text = string.Format(text.text, pathinjection == null ? new object[] { } : pathinjection);
    }

    public void unlockMe()
    {
      locker.unlockNotNull();
    }

    private void claimEmpty()
    {
      // Used when the reward is empty: the button is labelled claim, but a click only shows the
      // cashback_empty tooltip.
      _guiLocalized.translate("claim", _claimEmptyText);
      _claimEmpty.gameObject.SetActive(true);
      _claimEmpty.onClick.RemoveAllListeners();
      _claimEmpty.onClick.AddListener(() =>
      {
        Tooltip.show("cashback_empty", _claimEmpty);
      });
    }
  }
}
