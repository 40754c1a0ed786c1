/*
 * Registers a replacement of one shop item id by another in the shop window's swapItems map, and
 * removes that entry again at shutdown. The window is located by object name each time. The first
 * mapping for a source id wins, and later requests for the same id are only logged.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Game.Store;
using GameGUI;
using GameGUI.Windows;
using UnityEngine;

namespace Game.Quest
{
    [ActionData("swap_shop_items", "Swap/Shop Items")]
    public class SwapShopItemActionData : BaseActionData
    {
        [ActionField("From id:", 0, 75)] public string from;

        [ActionField("To id:", 1, 75)] public string to;

        public override QuestActionType actionType { get { return QuestActionType.client; } }

        public override bool isActionAutoEnd { get { return false; } }
    }

    [Action("swap_shop_items")]
    public class SwapShopItemAction : BaseAction
    {
        public SwapShopItemAction(ILog log) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            var data = actionData as SwapShopItemActionData;

            var window = findShop();
            if (window == null)
            {
                _log.LogErrorFormat(SubTag, "couldn't find shop window");
                // With no shop window, the error is logged and Execute returns here.
                return;
            }

            // The map is created on first use when the window has none.
            window.swapItems = window.swapItems ?? new Dictionary<string, string>();
            var swap = window.swapItems;
            var from = data.from;
            var to = data.to;
            if (!swap.ContainsKey(from))
            {
                swap.Add(from, to);
                _log.LogFormat(LogTag, "item '{0}' swapped to '{1}'", from, to);
            }
            else
            {
                // Example: with "a" already mapped to "b", a request for "a" to "c" keeps "b" and
                // logs all three ids.
                _log.LogFormat(LogTag,
                    "item '{0}' is already swapped to '{1}'; was trying to swap for '{2}'",
                    from, swap[from], to);
            }

            actionEnd();
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            // Shutdown removes the source id even if another action created that mapping, and it
            // does so before base.shutdownActions runs.
            var window = findShop();
            if (window != null)
            {
                var data = _actionData as SwapShopItemActionData;
                if (window.swapItems != null && window.swapItems.ContainsKey(data.from))
                {
                    window.swapItems.Remove(data.from);
                }
            }

            base.shutdownActions(isHardShutdown);
        }

        ShopWindow findShop()
        {
            // The window is found by the object name "ShopWindow"; a missing object or component
            // yields null.
            var go = Platform.SceneUtils.objectByNameFromAll("ShopWindow");
            if (go == null) return null;
            return go.GetComponent<ShopWindow>();
        }
    }
}
