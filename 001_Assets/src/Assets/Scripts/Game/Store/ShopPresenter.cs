/*
 * Opens the store windows and runs purchases made from them. showStore asks a new StoreScreenModel
 * for a category's items and opens a ShopWindow with them; if the store is unavailable, it shows
 * an error message whose extra button opens a help page. While a shop window is open, a
 * "techtree_changes" event closes it and opens it again for the same category. Buy clicks from
 * either window go to buyElement, which purchases through its own model and shows the reward.
 */
using System;
using Game.Auxiliary;
using Game.Store;
using Core;
using Common;
using Game.Stat;
using UnityEngine;
using Helpers;

namespace Game.Store
{
    public class ShopPresenter
    {
        private const string LogTag = "ShopPresenter";

        private const string StoreProblemURL = "https://support.google.com/googleplay/answer/2651410";

        private readonly ILog _log;
        private readonly GameGUI.IGUIManager _guiManager;
        private ShopCategoriesWindow _categoryWindow;
        private ProductCategory _category;
        private ShopWindow _shopWindow;

        private readonly LazyInjection<IEventDispatcher> _eventDispatcher =
            new LazyInjection<IEventDispatcher>();

        private readonly LazyInjection<IStat> _stat =
            new LazyInjection<IStat>();

        public ShopPresenter(ILog log, GameGUI.IGUIManager guiManager)
        {
            _log = log;
            _guiManager = guiManager;
        }

        public void showAnyCategoryStore()
        {
            _categoryWindow = _guiManager.loadWindow<ShopCategoriesWindow>();
            _categoryWindow.onClosing += unsubscribeCategoryWindow;
            _categoryWindow.onBuyClick += buyElement;
            _categoryWindow.show();
        }

        public void showStore(ProductCategory category, Action<ShopWindow> initWindow = null)
        {
            _category = category;
            // Registered before the items are requested; both the unavailable path and the shop
            // window's closing remove it again.
            _eventDispatcher.instance.addEventListener("techtree_changes", reopenWindow);

            StoreScreenModel storeModel = IoCHelper.instantiate<StoreScreenModel>();
            storeModel.getStoreItems(category, items =>
            {
                _shopWindow = _guiManager.loadWindow<ShopWindow>();
                _shopWindow.onClosing += unsubscribeShopWindow;
                // The model stays alive as the window's model and is disposed only once the window
                // has closed.
                _shopWindow.onClosed += _ => storeModel.Dispose();
                _shopWindow.onBuyClick += buyElement;
                _shopWindow.model = storeModel;
                _shopWindow.items = items;
                _shopWindow.show(category);

                if(initWindow != null)
                {
                    initWindow(_shopWindow);
                }
            }, () => // store unavailable
            {
                GameGUI.MessageBoxWindow.showMessage("error/google_play_unavailable", "dialog/button/more_info",
                    () => { Application.OpenURL(StoreProblemURL); }, () => { }, false);
                _eventDispatcher.instance.removeEventListener("techtree_changes", reopenWindow);
                storeModel.Dispose();
            });
        }

        private void unsubscribeCategoryWindow(GameGUI.IGUIView a)
        {
            _categoryWindow.onBuyClick -= buyElement;
        }

        private void reopenWindow(object a)
        {
            tryToReopenWindow(_category);
        }

        private void unsubscribeShopWindow(GameGUI.IGUIView a)
        {
            _shopWindow.onBuyClick -= buyElement;
            _eventDispatcher.instance.removeEventListener("techtree_changes", reopenWindow);
        }

        /// <summary>
        /// Closes the current window when it is a ShopWindow, otherwise the last opened shop
        /// window, then opens the category again. Reopening through showStore registers the event
        /// listener once more.
        /// </summary>
        private void tryToReopenWindow(ProductCategory category, Action<ShopWindow> initWindow = null)
        {
            GameGUI.IGUIManager manager = TheGame.ioc.getClass<GameGUI.IGUIManager>();
            ShopWindow currentWindow = manager.currentWindow as ShopWindow ?? _shopWindow;
            if (currentWindow != null)
                currentWindow.close(true, false);
            showStore(category, initWindow);
        }

        /// <summary>
        /// A new model is created for each purchase. The reward animation starts at the buy
        /// button's position, and onDone runs after the purchase callback whether or not a reward
        /// came back.
        /// </summary>
        private void buyElement(ProductWrapper item, ShopIItem itemGO, Action onDone = null)
        {

            StoreScreenModel model = IoCHelper.instantiate<StoreScreenModel>();
            model.purchase(item, recompense =>
            {
                if (recompense != null)
                {
                    GameGUI.RewardBlender.load().showUI(itemGO.buyButton.transform.position, recompense);
                }
                if (onDone != null)
                    onDone();
            }, null);
        }
    }
}
