/*
 * Entry points that open booster presentations. showBoosterItems calls onDone at once for a null
 * or empty queue. If any opened booster holds a positive inventory amount, it sends the whole
 * queue through chained GearBooster widgets. Otherwise it opens BoosterScreen with a new
 * BoosterScreenPresenter and calls onDone when that screen is destroyed. openCardBooster opens the
 * same screen for the card flow.
 */
using System.Collections.Generic;
using UnityEngine;
using Data;
using Game.Store;
using System;

namespace GameGUI.Screens
{
    public static class BoosterScreenPresenterHelper
    {
        public static void showBoosterItems(Queue<BoosterWrapper> boosters, Action onDone = null)
        {
            if (boosters == null || boosters.Count == 0)
            {
                if (onDone != null)
                    onDone();

                return;
            }

            var guiManager = TheGame.ioc.getClass<IGUIManager>();

            //check if any opened booster contains gears
            var hasGearItems = false;
            // Only opened boosters are scanned, since their handle carries the recompense; the
            // first positive inventory amount ends both loops.
            foreach (var booster in boosters)
            {
                if (booster.isOpened)
                {
                    foreach (var item in booster.handle.recompense.inventory)
                    {
                        if (item.Value > 0)
                        {
                            hasGearItems = true;
                            break;
                        } 
                    } 
                }
            
                if (hasGearItems)
                    break;
            }

			//if any opened booster contains gear items
			if (hasGearItems)
            {
                // Gear widgets go under the parent of the current window, or under the global
                // canvas when no window is open.
                var parent = guiManager.currentWindow != null ? 
                    guiManager.currentWindow.GetComponent<Transform>().parent : 
                    GUICanvasGlobalContainer.globalCanvas.GetComponent<Transform>();
                openGearBooster(boosters, parent, onDone);
            }
            else
            {
                guiManager.openScreen<BoosterScreen>(string.Empty, (screen) =>
                {
                    var presenter = TheGame.ioc.instantiateWithDependencies<BoosterScreenPresenter>(screen);
                    presenter.showBoosterItems(boosters);
                    if (onDone != null)
                    {
                        // onDone is tied to the screen's destruction, so it runs however the
                        // screen is closed.
                        screen.onDestroy += x => onDone();
                    }
                });
            }
        }

        public static void openCardBooster(List<string> heroCards, int countRes)
        {
            var guiManager = TheGame.ioc.getClass<IGUIManager>();

            guiManager.openScreen<BoosterScreen>(string.Empty, (screen) =>
            {
                var presenter = TheGame.ioc.instantiateWithDependencies<BoosterScreenPresenter>(screen);
                // showCardItems wires the close and continue handlers before the cards are passed
                // to the screen.
                presenter.showCardItems();
                screen.showCards(heroCards, countRes);
            });
        }

        /// <summary>
        /// Shows one booster per widget. Each widget's completion callback calls this method again
        /// with the same queue, so boosters play in order and onDone fires once the queue is empty.
        /// </summary>
        static void openGearBooster(Queue<BoosterWrapper> boosters, Transform parent, Action onDone)
        {
            if (boosters.Count == 0)
            {
                if (onDone != null) 
                    onDone();

                return;
            }

            var log = TheGame.ioc.getClass<ILog>();
            log.Log("BoosterScreenPresenter", "Open gear booster!");

            var booster = boosters.Dequeue();
            var guiLoader = TheGame.ioc.getClass<IGUILoader>();
            var wd = guiLoader.loadWidget<GearBooster>();
            wd.defaults(parent);

            var wdRectTransform = wd.GetComponent<RectTransform>();
            var parentRectTransform = parent.GetComponent<RectTransform>();
            var rect = wdRectTransform.rect;

            rect.Set(0f, 0f, parentRectTransform.rect.width, parentRectTransform.rect.height);

            wd.init(booster, true, () => openGearBooster(boosters, parent, onDone));
        }
    }
}
