/*
 * Shows level-up results one level at a time from a queue of LevelUpHandle. show keeps the queue,
 * creates a model and displays the first entry; close is overridden to take the next handle, and
 * the dialog only really closes once the queue is empty. For each handle, update rebuilds the
 * unlock list from template objects, fills the rewards, arms the claim button and sets the
 * animator's appearance flags. A handle with rewards is disposed when claimed; one without rewards
 * is disposed as soon as it is shown.
 */
using GameGUI.Animations;
using Common;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Server.Auxiliary;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace GameGUI.Windows.LevelUp {
  public class LevelUpWindow : GUIDialog {
    private const string UnlocksAppeared = "LevelUnlocksAppeared";

    [SerializeField]
    private Text _levelText;
    [SerializeField]
    private GameObject _rewards;
    [SerializeField]
    private RewardPanel _rewardsPanel;
    [SerializeField]
    private LayoutGroup _unlocks;
    [SerializeField]
    private GameObject _heroRecoveredPrefab;
    [SerializeField]
    private GameObject _unlockContainerPrefab;
    [SerializeField]
    private AnimatorController _animatorController;
    [SerializeField]
    private Button _claimButton;

    private Queue<LevelUpHandle> _handlesList;
    private ILevelUpModel _levelModel;
    private UnityAction _claimAction;

    private LazyInjection<ISmartFactory<ILevelUpModel>> _levelModelFactory
      = new LazyInjection<ISmartFactory<ILevelUpModel>>();

    public override UIMode uiMode {
      get {
        return UIMode.NOT_ESCAPE
            | UIMode.MINIMIZE;
      }
    }

    protected override void Awake() {
      base.Awake();
      // Both templates sit inside the unlocks layout and stay hidden; update duplicates them.
      _heroRecoveredPrefab.SetActive(false);
      _unlockContainerPrefab.SetActive(false);

      // Permanent listener: after a claim the claim button gives way to the close button, whose
      // close call moves on to the next handle.
      _claimButton.onClick.AddListener(() => {
        _closeButton.gameObject.SetActive(true);
        _claimButton.gameObject.SetActive(false);
      });
    }

    public void show(Queue<LevelUpHandle> handlesList) {
      _handlesList = handlesList;
      _levelModel = _levelModelFactory.instance.create() as ILevelUpModel;
      base.show(true);
      showNextOrClose();
    }

    public override void close() {
      showNextOrClose();
    }

    void showNextOrClose() {
      if (_handlesList == null ||
          _handlesList.Count == 0) {
        close(true, true);
        return;
      }

      // Turning the object off and on around clearSavedParameters restarts its animations for each
      // handle.
      gameObject.SetActive(false);
      _animatorController.clearSavedParameters();
      gameObject.SetActive(true);
      update(_handlesList.Dequeue());
    }

    void update(LevelUpHandle handle) {
      Platform.SceneUtils.destroyChildren(
        _unlocks.transform, true,
        go => go != _unlockContainerPrefab &&
        go != _heroRecoveredPrefab);

      _levelText.text = handle.playerLevelReceived.ToString();

      bool hasRewards = !RecompenseHelperInfo.getInfo(handle.recompense).isEmpty;

      List<UnlockItemInfo> listNames = _levelModel.unlockNames(handle.playerLevelReceived);
      // With LevelUpModel this is always true, since its list ends with heroes_recovered.
      bool hasUnlocks = listNames.Count > 0;

      _unlocks.gameObject.SetActive(hasUnlocks);
      if (hasUnlocks) {
        foreach (var unlockItem in listNames) {
          GameObject go = getUnlockPrefab(unlockItem);
          Unlock unlockScript = go.GetComponentInChildren<Unlock>();
          unlockScript.unlockName = unlockItem.name;
          unlockScript.setIcon(unlockItem);
          go.transform.SetParent(_unlocks.transform);
          go.gameObject.SetActive(true);
        }
      }

      // The previous handle's claim action is removed so a click pays out only the current
      // recompense.
      if (_claimAction != null) {
        _claimButton.onClick.RemoveListener(_claimAction);
        _claimAction = null;
      }
      if (hasRewards) {
        _rewardsPanel.setRewards(handle.recompense);
        _claimAction = () => {
          RewardBlender blender = RewardBlender.load();

          blender.showUI(_claimButton.transform.position, handle.recompense);
          handle.Dispose();
        };
        _claimButton.onClick.AddListener(_claimAction);
      } else {
        handle.Dispose();
      }

      _rewards.gameObject.SetActive(hasRewards);
      _claimButton.gameObject.SetActive(hasRewards);
      _closeButton.gameObject.SetActive(!hasRewards);

      // Both flags are negated: UnlocksAppeared is true when there are no unlocks, RewardsAppeared
      // when there are no rewards.
      _animatorController.setParameter(AnimatorParameter.booling(UnlocksAppeared, !hasUnlocks), true);
      _animatorController.setParameter(AnimatorParameter.booling("RewardsAppeared", !hasRewards), true);
    }

    /// <summary>
    /// Only Unlock items use the container template; Restore, Ship and Chat use the hero-recovered
    /// template.
    /// </summary>
    GameObject getUnlockPrefab(UnlockItemInfo unlockItem) {
      switch (unlockItem.type) {
        case UnlockItemInfo.ListItemTypes.Unlock:
          return GUIUtils.dupe(_unlockContainerPrefab);
        default:
          return GUIUtils.dupe(_heroRecoveredPrefab);
      }
    }
  }
}
