/*
 * Locks and unlocks a UI container. Locking marks the container's name, desaturates the given
 * images, swaps which GameObjects are shown and can create a button carrying the lock text.
 * Unlocking reverses these steps and removes that button. init supplies the show-when-locked and
 * show-when-active lists, and unlockMe does nothing unless lockMe ran first. Extension methods
 * check or unlock a container reference that may be null.
 */
using System;
using Data;
using Game;
using Game.Quest;
using Platform;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI.Other
{
  public partial class LockableContainer
  {
    public GlobalFlags? lockingFlag;
    private GameObject[] _ifLocked;
    private GameObject[] _ifActive;
    private Button _lockButton;
    private Image[] _desaturate;
    private NameChanger _containerName;

    public bool locked { get; private set;}

    public Button lockButton { get { return this._lockButton; } }

    public LockableContainer init(GameObject[] ifLocked = null, GameObject[] ifActive = null)
    {
      this._ifLocked = ifLocked;
      this._ifActive = ifActive;
      return this;
    }

    public void lockMe(Component nameChangeTarget = null, Transform lockedButtonParent = null, string lockedText = null, Image[] desaturate = null, LockReason reason = LockReason.Error)
    {
      ILocalization localization = TheGame.ioc.getClass<ILocalization>(false);
      // Text with a slash is treated as a localization key: a found translation replaces it in
      // upper case, otherwise the raw text is kept.
      if (lockedText != null && lockedText.Contains("/"))
      {
        string result;
        if (localization.tryLocalize(lockedText, out result))
          lockedText = result.ToUpper();
      }
      this.locked = true;
      this.lockMeInner(nameChangeTarget, lockedButtonParent, lockedText, desaturate, reason);
    }

    public void imageLock(Image[] desaturate = null)
    {
      // Stored so that imageUnlock later resets exactly these images; a null array also clears
      // that record.
      this._desaturate = desaturate;
      if (desaturate == null)
        return;
      for (int index = 0; index < desaturate.Length; ++index)
        desaturate[index].material = GUIConstant.Materials.desaturated;
    }

    public void imageUnlock()
    {
      if (this._desaturate == null)
        return;
      for (int index = 0; index < this._desaturate.Length; ++index)
        this._desaturate[index].material = (Material) null;
    }

    public void unlockMe()
    {
      if (!this.locked)
        return;
      this.locked = false;
      if (this._containerName != null)
        this._containerName.clearAppend();
      this.imageUnlock();
      this.toggleLockingGameobjects(false);
      SceneUtils.disableDestroy<Button>(ref this._lockButton);
    }

    public void onButtonClicked(System.Action action)
    {
      // Replaces any earlier handler so only one action runs per click. It needs a lock button,
      // which exists only if lockMe received a button parent.
      this._lockButton.onClick.RemoveAllListeners();
      this._lockButton.onClick.AddListener((UnityAction) (() => action()));
    }

    private void lockMeInner(Component nameChangeTarget, Transform lockedButtonParent, string lockedText, Image[] desaturate, LockReason reason)
    {
      if ((UnityEngine.Object) nameChangeTarget != (UnityEngine.Object) null)
        this._containerName = this._containerName ?? new NameChanger(nameChangeTarget);
      if (this._containerName != null)
        this._containerName.appendToBase("_locked");
      this.imageLock(desaturate);
      this.toggleLockingGameobjects(true);
      this.refreshLockedButton(lockedButtonParent, lockedText, reason);
    }

    private void toggleLockingGameobjects(bool locked)
    {
      if (this._ifActive != null)
      {
        foreach (GameObject gameObject in this._ifActive)
          gameObject.SetActive(!locked);
      }
      if (this._ifLocked == null)
        return;
      foreach (GameObject gameObject in this._ifLocked)
        gameObject.SetActive(locked);
    }

    private void refreshLockedButton(Transform lockedButtonParent, string lockedText, LockReason reason)
    {
      // Clears the previous lock button before building a new one; without a parent, no new button
      // is created.
      SceneUtils.disableDestroy<Button>(ref this._lockButton);
      if ((UnityEngine.Object) lockedButtonParent == (UnityEngine.Object) null)
        return;
      // The Error reason picks the locked style, Temporary picks the recharge style, and any other
      // reason picks the warning style.
      this._lockButton = GUIUtils.createButton(reason != LockReason.Error ? (reason != LockReason.Temporary ? GUIConstant.ButtonWarning : GUIConstant.ButtonRecharge) : GUIConstant.ButtonLocked, lockedText);
      GUIUtils.defaults(this._lockButton, lockedButtonParent, null);
    }
  }

  public static class LazyLockableContainerExtension
  {
    public static bool lockedNotNull(this LockableContainer container)
    {
      // Treats a null container as unlocked.
      return container != null && container.locked;
    }

    public static void unlockNotNull(this LockableContainer container)
    {
      if (container == null)
        return;
      container.unlockMe();
    }
  }
}
