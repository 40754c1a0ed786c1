/*
 * Limits the store screen to a list of item ids for the length of the quest step: Execute hands
 * the configured list to StoreScreenModel.availableOnly, and shutdown sets it back to null.
 */
using Core;
using Data;
using Game.Store;
using System.Collections.Generic;

namespace Game.Quest
{
    
    [ActionData("swap_shop_available_items", "Swap/Shop Items Availability")]
    public class SwapShopItemsAvailableActionData : BaseActionData
    {
        [ActionField("Only available ids:", 0, 75)]
        public List<string> available;
        
        public override QuestActionType actionType { get { return QuestActionType.client; } }

        public override bool isActionAutoEnd { get { return false; } }
    }

    
    [Action("swap_shop_available_items")]
    public class SwapShopItemsAvailableAction : BaseAction<SwapShopItemsAvailableActionData>
    {
        public SwapShopItemsAvailableAction(ILog log) : base(log)
        {
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            var storeModel = IoCHelper.instantiate<StoreScreenModel>();
            // The configured list is assigned by reference, not copied.
            storeModel.availableOnly = data.available;
            
            actionEnd();
        }

        protected override void shutdownActions(bool isHardShutdown = false)
        {
            var storeModel = IoCHelper.instantiate<StoreScreenModel>();
            // Shutdown writes null whatever list was set, including one set by another action.
            storeModel.availableOnly = null;
            
            base.shutdownActions(isHardShutdown);
        }
    }
}
