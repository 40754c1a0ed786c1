/*
 * Keeps the full product list given at construction and a filtered, sorted visible subset, which
 * count and getItem index into. setCategory rebuilds that subset by category and by canShow, then
 * sorts it with compareById. From construction until Dispose it listens on the event dispatcher
 * for global flag changes. It raises onStateChanged only while a one-time item is visible. It
 * never re-filters by itself, so a listener has to call setCategory again for canShow to see the
 * new flags.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;

namespace Game.Store
{
    public class StoreScreenItemsViewModel : IDisposable
    {
        private const string GlobalFlagsChangedEvent = "global_flags_changed";

        private IList<ProductWrapper> _items;
        private IList<ProductWrapper> _visibleItems;
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();

        public StoreScreenItemsViewModel(IList<ProductWrapper> items)
        {
            _items = items;
            // Both fields start as the same list reference, so until setCategory runs, every item
            // is visible, unfiltered and in input order.
            _visibleItems = items;
            // The listener is added here and removed only in Dispose, so every instance must be
            // disposed or the handler stays registered.
            _eventDispatcher.instance.addEventListener(GlobalFlagsChangedEvent, onGlobalFlagsChanged);
        }

        public event Action onStateChanged;
            
        public void Dispose()
        {
            _eventDispatcher.instance.removeEventListener(GlobalFlagsChangedEvent, onGlobalFlagsChanged);
        }

        public int count
        {
            get { return _visibleItems.Count; }
        }

        /// <summary>
        /// An item survives only if its client category is one of the given categories and canShow
        /// accepts it; an empty categories list therefore yields an empty visible list.
        /// </summary>
        public void setCategory(List<string> categories, bool invertSort)
        {
            var newVisibleList = new List<ProductWrapper>();
            foreach (var item in _items)
            {
                if (!categories.Exists(x => x == item.client.category))
                {
                    continue;
                }
                if (!canShow(item))
                {
                    continue;
                }
                newVisibleList.Add(item);
            }
            // Sort key order is the category's position in the given list, then order, then id;
            // for example with categories ["gold","ship"] every gold item precedes every ship item
            // regardless of order.
            newVisibleList.Sort((one, two) => compareById(one, two, categories, invertSort));
            _visibleItems = newVisibleList;
        }

        public ProductWrapper getItem(int index)
        {
            return _visibleItems[index];
        }
        
        private void onGlobalFlagsChanged(object a)
        {
            // Only one-time items depend on a global flag in canShow, so other flag changes need
            // no refresh.
            if(Common.Utils.has(_visibleItems, item => item.oneTime) && onStateChanged != null)
                onStateChanged();
        }

        private bool canShow(ProductWrapper wrapper)
        {
            // A ship-category product is hidden when its id equals the player's tech_tree.ident.
            if (wrapper.client.category == ProductCategory.ship.ToString() && wrapper.id == _playerState.instance.state.tech_tree.ident)
            {
                return false;
            }
            // One-time items hide once the flag "pack_one_of_" plus the id is set; for id
            // "starter" the flag checked is "pack_one_of_starter".
            if (wrapper.oneTime && _playerState.instance.state.getGlobalFlag("pack_one_of_"+wrapper.id))
            {
                return false;
            }
            return true;
        }

        private static int compareById(ProductWrapper one, ProductWrapper two, List<string> categories, bool invertSort)
        {
            // A non-empty client.imitate replaces the id for sorting, so an item can sort as if it
            // were another product.
            var oneId = one.client != null && !string.IsNullOrEmpty(one.client.imitate) ? one.client.imitate : one.id;
            var twoId = two.client != null && !string.IsNullOrEmpty(two.client.imitate) ? two.client.imitate : two.id;
            var categoryCompareResult = categories.IndexOf(one.client.category).CompareTo(categories.IndexOf(two.client.category));
            if (categoryCompareResult != 0)
            {
                return categoryCompareResult;
            }
            var orderCompareResult = one.order.CompareTo(two.order);
            if (orderCompareResult != 0)
            {
                return orderCompareResult;
            }
            // invertSort flips only this last tie-break: ids "a" and "b" with equal category and
            // order give -1, or 1 when inverted, putting "b" first.
            return oneId.CompareTo(twoId) * (invertSort ? -1 : 1);
        }
    }
}
