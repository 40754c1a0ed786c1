/*
 * Battle-preparation carousel portrait that adds extra callbacks to the base selectable portrait.
 * SetEnvironment stores these callbacks before Init runs. Init tints the portrait by hero status
 * and passes it to the hate-animator and animator-ready callbacks. It then reports through
 * onInited and wires hold and hold-cancel when hold clicks are allowed. Hold events are forwarded
 * with this GameObject and the bound hero data.
 */
using System;
using Data.GameObjects;
using GameGUI.Animations;
using GameGUI.ListView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    public class BattlePrepareCarouselHeroPortrait : HeroCarouselSelectablePortrait
    {
        public Action<PlayerHero, HeroPortrait> onInited;
        
        private Action<GameObject> _checkAddHateAnimator;
        private Action<HeroPortrait> _onAnimatorReady;
        private Action<GameObject, object> _onItemHeld;
        private Action<GameObject, object> _onItemHeldCancel;

        public void SetEnvironment(ItemsListViewModel<PlayerHero> teamViewModel, Action<object> onClicked,
            Action<object> onItemDoubleClicked,
            Action<GameObject, object> onItemHeld,
            Action<GameObject, object> onItemHeldCancel, 
            Action<object, GameObject> addUpgradeNotification,
            Action<GameObject> checkAddHateAnimator, Action<HeroPortrait> onAnimatorReady)
        {
            SetEnvironment(teamViewModel, onClicked, onItemDoubleClicked, addUpgradeNotification);
            _checkAddHateAnimator = checkAddHateAnimator;
            _onAnimatorReady = onAnimatorReady;
            // Hold callbacks are stored only when clickableItem carries the Hold flag; otherwise
            // HoldItem and HoldCancel do nothing.
            if (Common.Utils.checkFlag(clickableItem, ItemsListView.ClickType.Hold))
            {
                _onItemHeld = onItemHeld;
                _onItemHeldCancel = onItemHeldCancel;
            }
        }
        
        public override void Init(PlayerHero data)
        {
            base.Init(data);
            if (heroPortraitBtn != null)
            {
                heroPortraitBtn.customSound = "hero";
            }

            
            // Casted heroes get a white tint scaled by level progress, and on-duty heroes get the
            // freeze color at full strength. Other statuses get no tint here.
            if (Data.status == GOHeroStatus.casted)
            {
                heroPortrait.colorize(Color.white, Data.levelProgressNormalized());
            }
            else if (Data.status == GOHeroStatus.on_duty)
            {                
                heroPortrait.colorize(GUIConstant.ColorFreeze, 1f);
            }

            if (_checkAddHateAnimator != null)
            {
                _checkAddHateAnimator(heroPortrait.gameObject);
            }

            if (_onAnimatorReady != null)
            {
                // The callback waits until the portrait's animator reports it is ready.
                heroPortrait.animator.onReady(() => _onAnimatorReady(heroPortrait));
            }

            if (onInited != null)
            {
                onInited(data, heroPortrait);
            }

            if (Common.Utils.checkFlag(clickableItem, ItemsListView.ClickType.Hold))
            {
                // Unsubscribing first stops repeated Init calls on a reused portrait from stacking
                // handlers.
                heroPortraitBtn.onHold -= HoldItem;
                heroPortraitBtn.onHold += HoldItem;
                heroPortraitBtn.onHoldCancel -= HoldCancel;
                heroPortraitBtn.onHoldCancel += HoldCancel;
            }
        }

        private void HoldItem()
        {
            if (_onItemHeld != null)
            {
                _onItemHeld(gameObject, Data);
            }
        }

        private void HoldCancel()
        {
            if (_onItemHeldCancel != null)
            {
                _onItemHeldCancel(gameObject, Data);
            }
        }
    }
}
