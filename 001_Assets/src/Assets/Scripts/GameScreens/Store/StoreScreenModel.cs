/*
 * Builds product lists for the store screen and carries out purchases. Lists come from the booster
 * library, packs.json on disk, the player's clan store or an offer, each wrapped in a
 * ProductWrapper. requestProducts then swaps in wrappers that carry the platform store product
 * with the matching product id. purchase routes a wrapper either to the purchase processor and
 * platform store, for real money, or to a server message for a price-paid booster, clan item or
 * pack. Input is blocked under BlockSender.ShopModel while a request runs. It is unblocked in
 * server callbacks, in the store event handlers subscribed by the constructor, and in Dispose.
 * Cash-back status, stash and buff checks read the player state directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Data.Server;
using Data.Server.Clan;
using Data.Server.Game;
using Game.Auxiliary;
using Game.Quest;
using GameGUI;
using GameGUI.Windows.Clan;
using Plugins.StoreCommon;
using Platform.Storage;
using Platform.Store;
using Server;

namespace Game.Store
{
    public class StoreScreenModel : IDisposable
    {
        private const string LogTag = "StoreScreenModel";
        private const string NoProductsError = "No products info!";
        public const string BoostersFileName = "boosters.json";
        private const string PacksFileName = "packs.json";
        private const string StashGold = "buff_stash_gold";
        private const string StashPremium = "buff_stash_premium";
        private const string CashBackQuest = "quest_cashback";
        private const string PlayerBuffGold = "ship_gold_buff";
        private const string PlayerBuffPrem = "ship_prem_buff";
        
        private readonly IStoreBinding _store;
        private readonly IPlayerState _playerState;
        private readonly ISimpleDiskStorage _simpleStorage;
        private readonly IGameEffects _gameEffects;
        private readonly IServer _server;
        private readonly ILog _log;
        private readonly IPurchaseProcessor _purchaseProcessor;
        private readonly IGameController _gameController;
        private readonly IQuestsModel _questsModel;
        private readonly ILeagueModel _leagueModel;
        /// <summary>
        /// Holds the completion callback of the latest purchase; a later purchase overwrites it,
        /// and onPurchaseInStoreComplete invokes it without clearing it.
        /// </summary>
        private Action _purchaseComplete;
        public Action availableOnlyUpdated;

        public StoreScreenModel(IStoreBinding store
            , IPlayerState playerState
            , ISimpleDiskStorage simpleStorage
            , ILeagueModel leagueModel
            , IServer server
            , IGameEffects gameEffects
            , IQuestsModel questsModel
            , ILog log
            , IPurchaseProcessor purchaseProcessor
            , IGameController gameController)
        {
            _store = store;
            _playerState = playerState;
            _simpleStorage = simpleStorage;
            _server = server;
            _gameEffects = gameEffects;
            _log = log;
            _purchaseProcessor = purchaseProcessor;
            _gameController = gameController;
            _questsModel = questsModel;
            _leagueModel = leagueModel;
            
            // Every one of these handlers unblocks input, which is how a platform purchase or
            // restore ends its input block; Dispose removes them.
            _store.onProductPurchased += onPurchaseInStoreComplete;
            _store.onPurchaseError += onPurchaseInStoreError;
            _store.onRestoreComplete += onRestoreComplete;
        }

        public void Dispose()
        {
            // Unblocking here too keeps input from staying blocked if the screen is closed while a
            // purchase is still pending.
            _gameEffects.unblockInput(BlockSender.ShopModel);
            _store.onProductPurchased -= onPurchaseInStoreComplete;
            _store.onPurchaseError -= onPurchaseInStoreError;
            _store.onRestoreComplete -= onRestoreComplete;
        }

        private List<string> _availableOnly;
        public List<string> availableOnly
        {
            get { return _availableOnly; }
            set
            {
                _availableOnly = value;
                // availableOnlyUpdated is raised on every assignment, even when the same list is
                // assigned again.
                availableOnlyUpdated();
            }
        }
        
        /// <summary>
        /// A pack offer yields one wrapper per option, keyed by the option key and priced by that
        /// option's product id; any other offer yields one wrapper with an empty option and the
        /// offer's own product id.
        /// </summary>
        public void getOffer(OfferData offerData, Action<IList<ProductWrapper>> onDone, Action onError)
        {
            _gameEffects.blockInput(false, null, BlockSender.ShopModel);
            
            var wrappers = new List<ProductWrapper>();
            var productIds = new List<string>();

            if (offerData.is_pack)
            {
                foreach (var option in offerData.options)
                {
                    wrappers.Add(new ProductWrapper(offerData.id, option.Key, null, null, offerData, new StoreProduct(),
                        null, null, null));
                    productIds.Add(option.Value.product_id);
                }
            }
            else
            {
                wrappers.Add(new ProductWrapper(offerData.id, string.Empty, null, null, offerData, new StoreProduct(),
                    null, null, null));
                productIds.Add(offerData.product_id);
            }
            
            // requestProducts runs synchronously, so input can be unblocked right after it;
            // isError is set only when the store has no product list at all.
            var isError = false;
            var resultWrappers = requestProducts(wrappers, productIds, out isError);
            _gameEffects.unblockInput(BlockSender.ShopModel);
            if (!isError)
            {
                if(onDone != null)
                    onDone(resultWrappers);
            }
            else
            {
                if(onError != null)
                    onError();
            }
        }

        /// <summary>
        /// Returns nothing unless the holidays global flag is set; otherwise it lists boosters and
        /// packs whose event_id list is non-empty, each as a StoreEntry available on start with
        /// zero spacing.
        /// </summary>
        public List<StoreEntry> getSpecialSubCategory()
        {
            if (!_playerState.state.getGlobalFlag(Game.Quest.GlobalFlags.holidays))
            {
                return new List<StoreEntry>();
            }
            var packsAllowed = _playerState.state.allowed_packs;
            
            var boosters =  readBoosters();
            var boostersWithEvent = boosters.Where(x => x.booster.event_id != null && x.booster.event_id.Count > 0);
            
            var packs =  readPacks();
            var packsWithEvent = packs.Where(x => x.pack.event_id != null && x.pack.event_id.Count > 0);
            
            List<ProductWrapper> allSpecialOffers = new List<ProductWrapper>();
            
            // Event packs are added only when the player state has allowed_packs and the store
            // returned products; event boosters are added either way and are never priced through
            // the store.
            if (packsAllowed != null && packsWithEvent != null)
            {
                var productId = new List<string>();
                foreach (var pack in packsWithEvent)
                {
                    productId.Add(pack.productId);
                }
    
                var isError = false;
                // ToList is needed because requestProducts takes a List and writes priced wrappers
                // back into it.
                packsWithEvent = requestProducts(packsWithEvent.ToList(), productId, out isError);
                if (!isError)
                {
                    // Keeps only packs whose id appears in allowed_packs.
                    allSpecialOffers.AddRange(packsWithEvent.Where(x => packsAllowed.Any(y => y == x.id)));
                }
            }

            allSpecialOffers.AddRange(boostersWithEvent);

            var specialOffers = new List<StoreEntry>();
            foreach (var wrapper in allSpecialOffers)
            {
                // Enum.Parse throws if the client category string is not a ProductCategory name.
                var category = (ProductCategory)Enum.Parse(typeof(ProductCategory), wrapper.client.category);
                var storeEntry = new StoreEntry
                {
                    itemId = wrapper.id,
                    wrapper = wrapper,
                    category = category,
                    isAvailableOnStart = true,
                    layoutSpacing = 0
                };
                
                specialOffers.Add(storeEntry);
            }

            return specialOffers;
        }

        /// <summary>
        /// Checks run in priority order: cooldown, then quest in progress, then an unlocked gold or
        /// premium cash-back buff. It returns Locked when none match, and also when quests is null,
        /// even with a buff active.
        /// </summary>
        public ShopCategoryStatus getCashBackStatus()
        {
            GOPlayerQuests quests = _playerState.state.quests;
            if (quests != null)
            {
                if (quests.on_cooldown != null && quests.on_cooldown.ContainsKey(CashBackQuest))
                {
                    return ShopCategoryStatus.Cooldown;
                }
                
                if (quests.current != null && quests.current.ContainsKey(CashBackQuest))
                {
                    return ShopCategoryStatus.Available;
                }
                
                if (isCashBackBuffActive(PlayerBuffGold) || isCashBackBuffActive(PlayerBuffPrem))
                {
                    return ShopCategoryStatus.BuffActive;                    
                }
                
            }
            return ShopCategoryStatus.Locked;
        }

        public bool isPremBuffActive()
        {
            return isCashBackBuffActive(PlayerBuffPrem);
        }
        
        /// <summary>
        /// Starts from null and adds the gold and premium stash entries through RecompenseHelper's
        /// + operator; when neither entry exists the result stays null.
        /// </summary>
        public RecompenseHelper getCashBack()
        {
            RecompenseHelper recompense = null;
            PlayerStash stash = _playerState.state.stash;
            if (stash != null && stash.by_name != null)
            {
                if (stash.by_name.ContainsKey(StashGold))
                {
                    recompense += stash.by_name[StashGold];
                }

                if (stash.by_name.ContainsKey(StashPremium))
                {
                    recompense += stash.by_name[StashPremium];
                }
            }
            return recompense;
        }

        /// <summary>
        /// Returns the cooldown record of the cash-back quest, or null when there is none.
        /// </summary>
        public GOPlayerCooldownQuest getCahBackCooldownDuration()
        {
            GOPlayerQuests quests = _playerState.state.quests;
            if (quests != null)
            {
                var cashbackQuest = quests.on_cooldown;
                if (cashbackQuest != null && quests.on_cooldown.ContainsKey(CashBackQuest))
                {
                    return quests.on_cooldown[CashBackQuest];
                }
            }
            return null;
        }
        
        public void claimCashBack(Action<RecompenseHelper> onDone)
        {
            // Claim failures are only logged through onError; onDone is not called for them.
            _questsModel.onClaim(CashBackQuest, onDone, onError);
        }

        private void onError(string error)
        {
            _log.LogError(LogTag, error);
        }

        /// <summary>
        /// Only the premium branch checks store availability and asks the platform store for
        /// prices. The other branches pass local data to onDone at once. gold, tech_points and ship
        /// all receive the full readPacks list, so narrowing by category is left to the caller. An
        /// unlisted category throws ArgumentOutOfRangeException.
        /// </summary>
        public void getStoreItems(ProductCategory category, Action<IList<ProductWrapper>> onDone, Action onError = null)
        {
            switch (category)
            {
                case ProductCategory.heroes:
                    onDone(readBoosters());
                    break;
                case ProductCategory.premium:
                    if (!_store.isAvailable())
                    {
                        if(onError != null)
                            onError();
                        break;
                    }
                    _gameEffects.blockInput(false, null, BlockSender.ShopModel);
                    var productIds = new List<string>();
                    var result = new List<ProductWrapper>();
                    result.AddRange(readBoosters());
                    result.AddRange(readPacks());
                    foreach (var item in result)
                    {
                        var productId = item.productId;
                        // Entries without a product id are not bought with real money, so they are
                        // not requested from the store but stay in the result list.
                        if (string.IsNullOrEmpty(productId))
                        {
                            continue;
                        }
                        productIds.Add(productId);
                    }

                    var isError = false;
                    var resultWrappers = requestProducts(result, productIds, out isError);
                    _gameEffects.unblockInput(BlockSender.ShopModel);
                    if (!isError)
                    {
                        if(onDone != null)
                            onDone(resultWrappers);
                    }
                    else
                    {
                        if(onError != null)
                            onError();
                    }
                    break;
                case ProductCategory.clan:
                    onDone(getClanPacks());
                    break;
                case ProductCategory.gold:
                    onDone(readPacks());
                    break;
                case ProductCategory.tech_points:
                    onDone(readPacks());
                    break;
                case ProductCategory.auto_battle:
                    onDone(getAutobattlePacks());
                    break;
                case ProductCategory.ship:
                    onDone(readPacks());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For each wrapper it scans the store's product list and, on the first productId match,
        /// writes a new wrapper into the same index with that product and a subscription lookup.
        /// The passed list is therefore changed in place and also returned. A wrapper with no match
        /// keeps its empty StoreProduct; for example, ids ["p1","p2"] against store products ["p2"]
        /// prices only the second entry.
        /// </summary>
        private List<ProductWrapper> requestProducts(List<ProductWrapper> result, IList<string> productIds, out bool isError)
        {
            isError = false;
            _log.LogFormat(LogTag, "Getting products: {0}", productIds.enumerableToString());
            if (_store.getProducts() != null)
            {
                for (var i = 0; i < result.Count; i++)
                {
                    var wrapper = result[i];
                    foreach (var product in _store.getProducts())
                    {
                        UnityEngine.Debug.LogError("product.productId = " + product.productId);
                        // A debug subscription pack is skipped for every product while
                        // subscriptions are unavailable, so it never matches and stays unpriced.
                        if (wrapper.isSubscription && wrapper.pack.client.is_debug && !_gameController.subscriptionAvailable)
                        {
                            continue;
                        }
                        if (product.productId == wrapper.productId)
                        {
                            // The replacement passes null for the clan product and claim reason,
                            // so those values are not carried over from the old wrapper.
                            result[i] = new ProductWrapper(
                                wrapper.id,
                                wrapper.option,
                                wrapper.booster,
                                wrapper.pack,
                                wrapper.offer,
                                product,
                                null,
                                findSubscription(wrapper.pack),
                                null);
                            _log.LogFormat(LogTag, "Product {0} for item {1}", product.title, wrapper.id);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Without a product list the wrappers are returned unchanged and the caller sees
                // isError.
                Flogs.SendErrorToFlog("PurchaseError", new string[] {"Error", NoProductsError});
                isError = true;
            }
            return result;
        }
        
        public void purchase(ProductWrapper itemWrapper, Action<RecompenseHelper> onRecompense = null, Action onPurchaseCopmplete = null)
        {
            _purchaseProcessor.isSilentMode = false;
            // A real-money purchase is refused when the game talks to the production server while
            // the processor reports sandbox; this happens before input is blocked, so nothing
            // needs unblocking.
            if (!string.IsNullOrEmpty(itemWrapper.productId) && _gameController.isProdServer() && _purchaseProcessor.isSandbox())
            {
                MessageBoxWindow.showError("Error 14508");
                Flogs.SendErrorToFlog("PurchaseError", new string[] {"Error", "Error 14508 with product " + itemWrapper.productId});
                return;
            }
            // The callback is stored before the request so the store's purchased event can find
            // it.
            _purchaseComplete = onPurchaseCopmplete;
            _gameEffects.blockInput(false, null, BlockSender.ShopModel);
            if (!string.IsNullOrEmpty(itemWrapper.productId))
            {
                // The first callback builds the purchase payload and starts the platform purchase,
                // whose outcome arrives through the store events; the second callback only
                // unblocks input.
                _purchaseProcessor.sendRequest(itemWrapper.productId,
                    itemWrapper.itemType,
                    itemWrapper.id,
                    itemWrapper.option,
                    itemWrapper.itemIdent,
                    itemWrapper.product.currency,
                    itemWrapper.product.price,
                    itemWrapper.product.product,
                    itemWrapper.product.priceTier,
                    () => {
                        var data = new Dictionary<string, object>
                        {
                            {"item_type", itemWrapper.itemType},
                            {"item_id", itemWrapper.id},
                            {"item_ident", itemWrapper.itemIdent},
                            {"option", itemWrapper.option},
                            {"localprice", itemWrapper.product.androidPrice},
                            {"localcurrency", itemWrapper.product.currency},
                            {"stat_extra", new Dictionary<string, string>
                                {
                                    {"item_id/s", itemWrapper.id}
                                }
                            }
                        };
                        // The item fields are nested under a "data" key, and the whole dictionary
                        // is serialised to a string through IJsonToDictionary.
                        var answer = new Dictionary<string, object> {{"data", data}};
                        _store.purchaseProduct(itemWrapper.productId, TheGame.ioc.getClass<IJsonToDictionary>().serialize(answer));
                    }, () => {
                        _gameEffects.unblockInput(BlockSender.ShopModel);
                    } );
            }
            else if (itemWrapper.price != null)
            {
                // If the player cannot pay, only the input block is lifted. Otherwise the first
                // non-null of booster, clan product and pack decides which server message is sent.
                if (_playerState.state.canPayWithNotify(itemWrapper.price))
                {
                    if (itemWrapper.booster != null)
                    {
                        _server.sendMessage(new SMBoosterBuy(itemWrapper.id), x =>
                        {
                            _gameEffects.unblockInput(BlockSender.ShopModel);
                        });
                    }
                    else if(itemWrapper.clanProduct != null)
                    {
                        _server.sendMessage(new SMClanStoreBuy(itemWrapper.id), x =>
                        {
                            _gameEffects.unblockInput(BlockSender.ShopModel);
                        });
                    }
                    else if (itemWrapper.pack != null)
                    {
                        // Only pack buys report rewards, taken from the user in the "pack_buy"
                        // event of the server answer.
                        _server.sendMessage(new SMPackBuy(itemWrapper.id), answer =>
                        {
                            if (onRecompense != null)
                            {
                                var user = ServerMessageUtility.getUserFromEvents(answer.eventList, "pack_buy");
                                var reward = ServerMessageUtility.rewardFromUser(user);
                                onRecompense(reward);
                            }
                            
                            _gameEffects.unblockInput(BlockSender.ShopModel);
                        });
                    }
                    else
                    {
                        _log.LogErrorFormat(LogTag, "don't know how to buy item '{0}'", itemWrapper.id);
                        _gameEffects.unblockInput(BlockSender.ShopModel);
                    }
                }
                else
                {
                    _gameEffects.unblockInput(BlockSender.ShopModel);
                }
            }
            else
            {
                _log.LogErrorFormat(LogTag, "don't know how to buy item '{0}'", itemWrapper.id);
                _gameEffects.unblockInput(BlockSender.ShopModel);
            }
        }

        /// <summary>
        /// The arguments are ignored; any completed platform purchase unblocks input and runs the
        /// last stored callback.
        /// </summary>
        private void onPurchaseInStoreComplete(string arg1, string arg2, string arg3)
        {
            _gameEffects.unblockInput(BlockSender.ShopModel);
            if (_purchaseComplete != null)
            {
                _purchaseComplete();
            }
        }

        private void onPurchaseInStoreError(string arg1, string arg2, string arg3)
        {
            _gameEffects.unblockInput(BlockSender.ShopModel);
        }

        private void onRestoreComplete()
        {
            _gameEffects.unblockInput(BlockSender.ShopModel);
        }

        /// <summary>
        /// Needs itemWrapper.subscription to be set, which findSubscription does only for an active
        /// subscription. Input is not blocked, and the reward comes from the user message in the
        /// answer.
        /// </summary>
        public void claimSubscription(ProductWrapper itemWrapper, Action<RecompenseHelper> onRecompense = null)
        {
            _server.sendMessage(new SMSubscriptionClaim(itemWrapper.subscription.id), (command, userMessage) =>
            {
                if (onRecompense != null)
                {
                    var reward = ServerMessageUtility.rewardFromUser(userMessage);
                    onRecompense(reward);
                }
            }, onError);
        }

        public void restore(Action<RecompenseHelper> onComplete = null)
        {
            // The block is lifted by onRestoreComplete, by another store event or by Dispose.
            _gameEffects.blockInput(false, null, BlockSender.ShopModel);
            _store.restore();
        }

        /// <summary>
        /// Makes one wrapper per booster library key, each with an empty StoreProduct and no store
        /// request.
        /// </summary>
        private IList<ProductWrapper> readBoosters()
        {
            var res = new List<ProductWrapper>();
            var lib = TheGame.ioc.getClass<ISimpleLibrary<Booster>>();
            foreach (var id in lib.keys)
            {
                var booster = lib.itemById(id);
                var product = new ProductWrapper(id, string.Empty, booster, null, null, new StoreProduct(), null, null, null);
                res.Add(product);
            }
            return res;
        }

        private IList<ProductWrapper> readPacks()
        {
            var res = new List<ProductWrapper>();
            // packs.json is read from disk on every call, so each list is built from the current
            // file contents.
            var packs = _simpleStorage.readObject<Packs>(PacksFileName);
            foreach (var kv in packs.objects)
            {
                // Debug subscription packs are left out while subscriptions are unavailable; every
                // other pack also gets its subscription lookup.
                if (kv.Value.is_subscription && kv.Value.client.is_debug && !_gameController.subscriptionAvailable )
                {
                    continue;
                }
                var product = new ProductWrapper(kv.Key, string.Empty, null, kv.Value, null, new StoreProduct(), null, findSubscription(kv.Value), null);
                res.Add(product);
            }

            return res;
        }
        
        /// <summary>
        /// Wrapper ids are the product indexes as strings. All slots are on sale unless the
        /// player's league is known, in which case its store_slots limits them. Products past the
        /// limit get the claim reason "league_store_slots"; with 5 products and 3 slots, indexes 3
        /// and 4 carry it.
        /// </summary>
        private IList<ProductWrapper> getClanPacks()
        {
            var res = new List<ProductWrapper>();
            
            var products = _playerState.state.clan.store.products;
            string league = _leagueModel.myLeague;
            var slotsForSale = products.Count;
            if(!string.IsNullOrEmpty(league) && ClanGOHelper.playerClanData.league.leagues.ContainsKey(league))
                slotsForSale = ClanGOHelper.playerClanData.league.leagues[league].store_slots;

            for (int i = 0; i < products.Count; i++)
            {
                string key = i.ToString();
                ClanStoreProduct product = products[i];
                var claimReason = i < slotsForSale ? null : "league_store_slots";
                var wrapper = new ProductWrapper(key, string.Empty, null, null, null, new StoreProduct(), product, null, claimReason);
                res.Add(wrapper);
            }

            return res;
        }
        
        /// <summary>
        /// Keeps only packs whose client category is auto_battle; unlike readPacks it attaches no
        /// subscription and skips no debug packs.
        /// </summary>
        private IList<ProductWrapper> getAutobattlePacks()
        {
            var res = new List<ProductWrapper>();
            var packs = _simpleStorage.readObject<Packs>(PacksFileName);
            foreach (var kv in packs.objects)
            {
                var pack = kv.Value;
                var product = new ProductWrapper(kv.Key, string.Empty, null, pack, null, new StoreProduct(), null, null, null);
                if (product.client.category == ProductCategory.auto_battle.ToString())
                {
                    res.Add(product);
                }
            }

            return res;
        }
        
        /// <summary>
        /// Returns null for a null or non-subscription pack. A subscription pack always gets a
        /// wrapper, whose id and product stay null if no library entry shares its product id. The
        /// scan does not stop early, so the last matching key wins. The player's active
        /// subscription with that key is attached when present.
        /// </summary>
        private SubscriptionWrapper findSubscription(Pack pack)
        {
            if (pack == null)
            {
                return null;
            }
            var lib = TheGame.ioc.getClass<ISimpleLibrary<Subscription>>();
            SubscriptionWrapper wrapper = null;
            
            if (pack.is_subscription)
            {
                wrapper = new SubscriptionWrapper();
                for (var i = 0; i < lib.keys.Count; i++)
                {
                    if (lib.itemById(lib.keys[i]).product_id == pack.product_id)
                    {
                        wrapper.id = lib.keys[i];
                        wrapper.subscriptionProduct = lib.itemById(lib.keys[i]);
                    }
                }

                if (wrapper.subscriptionProduct != null && _playerState.state.subscriptions != null)
                {
                    if (_playerState.state.subscriptions.active != null)
                        foreach (var subscription in _playerState.state.subscriptions.active)
                        {
                            if (subscription.Key == wrapper.id)
                            {
                                wrapper.subscription = subscription.Value;
                            }
                        }
                }
            }

            return wrapper;
        }
        
        private bool isCashBackBuffActive(string buffName)
        {
            // A buff counts as active only when it exists and its status is unlocked; a missing
            // buffs map means inactive.
            Dictionary<string, GOTechTreeBuff> buffs = _playerState.state.tech_tree.buffs;
            if (buffs != null)
            {
                if (buffs.ContainsKey(buffName) && buffs[buffName].status == TechTreeBuffStatus.unlocked)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
