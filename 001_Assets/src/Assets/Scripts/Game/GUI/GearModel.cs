/*
 * Turns a hero's gear, gem and skill-book slots and the player's gear inventory into GearWrapper
 * view models with a status, and sends gear commands (equip, destroy, extract, craft, fuse) to the
 * server. Wrapping looks up each item's template in the gear library and, when a status is wanted,
 * reads counts from the player-state gear inventory through getGearInventory. Crafting feasibility
 * walks recipes recursively with a shared reservation map, so one stock is not counted twice. A
 * state-change subscription made in the constructor and cancelled in Dispose reports inventory
 * changes through two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Data.GameObjects;
using Data.Server;
using Data.Server.Game;
using Game;
using Game.Auxiliary;
using Game.Gear;
using Game.Inventory;
using Server;


namespace GameGUI.Windows.Gear {
    /// <summary>
    /// Binds IGearModel to GearModel in the container.
    /// </summary>
    public class GearModelServiceInitializer : Core.IServiceInitializer {
        public void registerServices(Core.IIoC ioc) {
            ioc.register<IGearModel, GearModel>();
        }
    }

    public class GearModel : Game.ServerModel, IGearModel {
        /// <summary>
        /// State path watched for gear inventory changes; the subscription and its cancellation in
        /// Dispose must use the same path and listener.
        /// </summary>
        private const string GearInventoryPath = "inventory.by_type.gear";

        private readonly IPlayerState    _playerState;
        private readonly IHeroesLibrary  _heroesLibrary;
        private readonly IGOHeroFactory  _goHeroesFactory;
        private readonly ISimpleLibrary<GearTemplate> _gearLibrary;
        private readonly ISimpleLibrary<HeroGearTemplate> _heroGearLibrary;

        public GearModel(
                ILog                        log,
                Server.IServer              server,
                IPlayerState                playerState,
                IHeroesLibrary              heroesLibrary,
                IGOHeroFactory              goHeroesFactory,
                ISimpleLibrary<GearTemplate> gearLibrary,
                ISimpleLibrary<HeroGearTemplate> heroGearLibrary
        ) : base(log, server, useTransactions:true) {
            _playerState     = playerState;
            _heroesLibrary   = heroesLibrary;
            _goHeroesFactory = goHeroesFactory;
            _gearLibrary     = gearLibrary;
            _heroGearLibrary = heroGearLibrary;

            stateChangeTrack(path:GearInventoryPath, onGearInventoryChangedListener);
        }

        public event Action                 onGearInventoryChanged;
        public event Action<GearWrapper>    onGearChanged;

        public int  maxGearLevel => _heroesLibrary.maxGearLevel;

        public override void Dispose() {
            stateChangeTrackCancel(GearInventoryPath, onGearInventoryChangedListener);
            base.Dispose();
        }

        /// <summary>
        /// Wraps each entry of hero.Gear with its list index as slot and with a status, and copies
        /// the hero's base crit chance onto each. The list is cached on hero.GearWrapped; a null
        /// Gear list caches an empty list.
        /// </summary>
        public List<GearWrapper> wrapHeroGear(GOHero hero) {
            var wrappedList = new List<GearWrapper>();

            var dataList = hero.Gear;
            if (dataList != null) {
                for (var i = 0; i < dataList.Count; i++) {
                    var data = dataList[i];
                    var wrap = wrapGear(data, i, withStatus:true);
                    wrap.heroCritChance = hero.BaseCritChance;
                    wrappedList.Add(wrap);
                }
            }

            hero.GearWrapped = wrappedList;

            return hero.GearWrapped;
        }

        public List<GearWrapper> wrapHeroGems(GOHero hero) {
            hero.GemsWrapped = getSpecialGearList(hero.Gems, GOInventoryType.gear_gem, hero.BaseCritChance);
            return hero.GemsWrapped;
        }

        public List<GearWrapper> wrapHeroSkillBooks(GOHero hero) {
            // The passive ability name makes the book count for empty slots leave out books
            // teaching an ability the hero already has. excludeExistAbility then drops filled
            // slots whose book teaches it.
            var skills = getSpecialGearList(hero.Skillbooks, GOInventoryType.gear_skillbook, hero.BaseCritChance, hero.PassiveAbility != null ? hero.PassiveAbility.AbilityName : string.Empty);

            excludeExistAbility(ref skills, hero);

            hero.SkillbooksWrapped = skills;
            return hero.SkillbooksWrapped;
        }

        /// <summary>
        /// Walks backwards so removing an element does not shift entries still to visit. A book's
        /// first skill key is compared with the passive ability name, ignoring case.
        /// </summary>
        public void excludeExistAbility(ref List<GearWrapper> books, GOHero playerHero) {
            for (int i = books.Count - 1; i >= 0; i--) {
                var skillBook = books[i];
                if (skillBook.templateTier != null && skillBook.templateTier.skill != null && playerHero.PassiveAbility != null) {
                    if (skillBook.templateTier.skill.First().Key.ToLower() == playerHero.PassiveAbility.AbilityName.ToLower()) {
                        books.Remove(books[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The slot stays the list position even when entries are skipped. Example: ids ["gem_a",
        /// "none", ""] give two wrappers: slot 0 holds the gem and slot 2 is an empty placeholder.
        /// "none" gets no wrapper at all.
        /// </summary>
        private List<GearWrapper> getSpecialGearList(List<GearData> dataList, GOInventoryType type, float baseCritChance, string excludeAbility = "") {
            var equippedList = new List<GearWrapper>();

            if (dataList != null) {
                for (var i = 0; i < dataList.Count; i++) {
                    var data  = dataList[i];
                    var empty = data.item_id == "none";

                    if (empty) {
                        continue;
                    }
                    GearWrapper wrapper;
                    var        isEmpty = string.IsNullOrEmpty(data.item_id);
                    if (!isEmpty) {
                        wrapper             = wrapGear(data, i, withStatus:true);
                        wrapper.heroCritChance = baseCritChance;
                    } else {
                        // The placeholder has no data or id, only a template carrying the slot
                        // type, so getStatus totals all inventory items of that kind.
                        wrapper          = new GearWrapper(null, i) {
                            template = new GearTemplate() {
                                type = type
                            },
                            slot = i
                        };
                        wrapper.status   = getStatus(wrapper, excludeAbility);
                    }
                    equippedList.Add(wrapper);
                }
            }

            return equippedList;
        }

        /// <summary>
        /// Any exception from the wrapper constructor is printed and rethrown unchanged. On
        /// success, update fills the template, the slot and, optionally, the status.
        /// </summary>
        public GearWrapper wrapGear(GearData data, int slot, bool withStatus) {
            GearWrapper wrapper;
            try {
                wrapper = new GearWrapper(data);
            } catch (Exception e) {
                Console.WriteLine(e);
                throw;
            }
            update(wrapper, slot, withStatus);
            return wrapper;
        }

        /// <summary>
        /// withStatus false skips the inventory lookup; the recursive craft check uses this for
        /// material wrappers.
        /// </summary>
        private void update(GearWrapper wrapper, int slot, bool withStatus) {
            var template = _gearLibrary.itemById(wrapper.id);
            wrapper.template = template;
            wrapper.slot     = slot;
            if (withStatus) {
                wrapper.status = getStatus(wrapper, string.Empty);
            }
        }

        /// <summary>
        /// Merges item statuses by priority. Example: [Equipped, Obtained, CraftableNow] gives
        /// Obtained. All Equipped gives Equipped below the max gear level, but None at the max
        /// level.
        /// </summary>
        public GearStatus gearStatus(List<GearWrapper> gear, int gearLevel) {
            if (gear.Count == 0) {
                return GearStatus.None;
            }

            if (gearLevel != maxGearLevel && !gear.has(item => item.status != GearStatus.Equipped)) {
                return GearStatus.Equipped;
            }

            if (gear.has(item => item.status == GearStatus.Obtained)) {
                return GearStatus.Obtained;
            }

            if (gear.has(item => item.status == GearStatus.CraftableNow)) {
                return GearStatus.CraftableNow;
            }

            return GearStatus.None;
        }

        /// <summary>
        /// Skips entries with a count below one and items without a template. Slot -1 marks items
        /// not in a hero slot. gear_type is tested as a flag set, so several kinds can be asked for
        /// at once. Results are sorted by type, then id, then tier descending.
        /// </summary>
        public List<GearWrapper> inventory(GOInventoryType gear_type) {
            var ret_gear = new List<GearWrapper>();
            var gear     = getGearInventory();

            foreach (var kv in gear) {
                if(kv.Value < 1) continue;
                var id      = kv.Key;
                var wrapper = new GearWrapper(id);
                update(wrapper, -1, withStatus:true);
                if (wrapper.template != null && (gear_type).checkFlag(wrapper.template.type)) {
                    ret_gear.Add(wrapper);
                }
            }

            return ret_gear.OrderBy(x => x.template.type).ThenBy(x => x.id).ThenByDescending(x => x.tier).ToList();
        }

        /// <summary>
        /// Collects heroes whose tier slots name this item at this exact tier. Owned heroes come
        /// from player state; others are built by the factory with zeros. A hero is added once per
        /// matching tier, so it can appear more than once.
        /// </summary>
        public List<GOHero> suitableHeroes(GearWrapper wrapper) {
            var heroesIds    = _heroGearLibrary.keys;
            var playerHeroes = _playerState.state.heroes.by_id;
            var ret          = new List<GOHero>();
            for (int k = 0; k < heroesIds.Count; k++) {
                var heroId   = heroesIds[k];
                var template = _heroGearLibrary.itemById(heroId);
                foreach (var e in template.tier) {
                    var slots = e.Value.slots;
                    if (!hasItem(slots, wrapper)) {
                        continue;
                    }

                    GOHero hero;
                    if (playerHeroes.ContainsKey(heroId)) {
                        hero = playerHeroes[heroId].goHero;
                    } else {
                        hero = _goHeroesFactory.getHero(heroId, 0, 0, 0);
                    }

                    ret.Add(hero);
                }
            }

            return ret;
        }

        private static bool hasItem(List<GearData> slots, GearWrapper wrapper) {
            return slots.has(item => item.item_id == wrapper.id && item.tier == wrapper.tier);
        }

        public void heroAddGear(string hero, int slot, GOInventoryType gear_type, string gear_id) {
            _server.sendMessage(new SMHeroAddGear(hero, slot, gear_type, gear_id));
        }

        /// <summary>
        /// The extra ability is removed locally before the request is sent; extract differs from
        /// destroy only in the mode it sends.
        /// </summary>
        public void heroDestroyGear(string hero, int slot, GOInventoryType gear_type) {
            removeHeroExtraAbility(hero);
            _server.sendMessage(new SMHeroRemoveGear(hero, slot, gear_type, destoryGearType.gear_destroy));
        }

        public void heroExtractGear(string hero, int slot, GOInventoryType gear_type) {
            removeHeroExtraAbility(hero);
            _server.sendMessage(new SMHeroRemoveGear(hero, slot, gear_type, destoryGearType.gear_extract));
        }

        private void removeHeroExtraAbility(string heroId) {
            GOHero hero;
            var heros = _playerState.state.heroes.by_id;
            // Prefers the player's own hero, so the removal by reference acts on that instance
            // when one exists.
            hero = heros.ContainsKey(heroId) ? heros[heroId].goHero : _goHeroesFactory.getHero(heroId, 0, 0, 0);
            _goHeroesFactory.removeExtraAbility(ref hero);
        }

        public void gearCraft(GearWrapper wrapper, Action<GearWrapper> onDone) {
            var itemId = wrapper.id;
            var tier   = wrapper.tier;
            // For gems and books, if the next tier's first ingredient is this same item at this
            // tier, the request targets the next tier. Example: a tier 2 gem whose tier 3 recipe
            // starts with that tier 2 gem is sent as a craft of tier 3.
            if (wrapper.template.type != GOInventoryType.gear_item) {
                var td = wrapper.templateNextTier;
                if (td != null) {
                    var firstRecipe = getFirstRecipe(td);
                    if (firstRecipe.item_id == wrapper.id && firstRecipe.tier == tier) {
                        tier++;
                    }
                }
            }

            if (onDone != null) {
                // The answer is not read. The callback gets a freshly wrapped item of the crafted
                // id and tier, in the original wrapper's slot.
                _server.sendMessage(new SMGearCraft(itemId, tier),
                        (ServerAnswer answer) => {
                            var newWrapper = wrapGear(new GearData { item_id = itemId, tier = tier }, wrapper.slot, withStatus: true);
                            onDone(newWrapper);
                        });
            } else {
                _server.sendMessage(new SMGearCraft(itemId, tier));
            }
        }

        /// <summary>
        /// Writes the next tier's price into craftPrice and tests whether the owned count covers
        /// the first ingredient's count. Example: the recipe needs 3 and the count is 4, so it
        /// returns true. With no next tier it returns false and leaves craftPrice untouched.
        /// </summary>
        public bool canCraftGems(GearWrapper wrapper, ref RecompenseHelper craftPrice) {
            var nextTier = wrapper.templateNextTier;
            if (nextTier != null) {
                var craft = nextTier.craft;
                craftPrice = craft.price;
                return getFirstRecipe(nextTier).count <= wrapper.count;
            }
            return false;
        }

        private GearDataWithCount getFirstRecipe(TierData tierData) {
            var craft      = tierData.craft;
            var craftItems = craft.reciped();
            return craftItems[0];
        }

        public void heroFuse(string hero) {
            _server.sendMessage(new SMHeroFuse(hero));
        }

        public bool canFuse(int heroGearLevel, List<GearWrapper> gear) {
            bool hasGear = (gear.Count > 0 && !gear.has(item => item.status != GearStatus.Equipped));

            return hasGear && heroGearLevel < maxGearLevel;
        }

        /// <summary>
        /// Starts the recursive check with a fresh reservation map. With forceCraftOne, the item's
        /// own stock is zeroed and one unit is asked for, so the answer reflects crafting rather
        /// than owning. Otherwise the wrapper's required count is used. craftPrice accumulates onto
        /// the value passed in.
        /// </summary>
        public bool canCraftOrHas(GearWrapper wrapper, ref RecompenseHelper craftPrice, bool forceCraftOne = false) {
            var gear = getGearInventory();

            var reserved = new Dictionary<string, int>();

            var back   = 0;
            var removed = forceCraftOne && gear.ContainsKey(wrapper.inventoryId);
            if (removed) {
                back                   = gear[wrapper.inventoryId];
                gear[wrapper.inventoryId] = 0;
            }

            var craftQuantity = forceCraftOne ? 1 : wrapper.required;

            var result = canCraftOrHas(wrapper, craftQuantity, gear, reserved, ref craftPrice);

            wrapper.craftPrice = craftPrice;

            // The dictionary can be the player-state inventory itself, so the zeroed count must be
            // restored.
            if (removed) {
                gear[wrapper.inventoryId] = back;
            }

            return result;
        }

        private void onGearInventoryChangedListener(string command, Dictionary<string, object> message) {
            if (onGearInventoryChanged != null) {
                onGearInventoryChanged();
            }

            SearchSimilarHero(message);
            
        }
        
        /// <summary>
        /// Raises onGearChanged for each inventory key found as a substring of a changed message
        /// key. The wrapper carries no template or status. One key fires once per message key it
        /// matches.
        /// </summary>
        private void SearchSimilarHero(Dictionary<string, object> message) {
            var gear = getGearInventory();
            foreach (var messageKey in message.keys()) {
                foreach (var key in gear.keys()) {
                    if (messageKey.Contains(key)) {
                        var newWrapper = new GearWrapper(key);
                        if (onGearChanged != null) {
                            onGearChanged(newWrapper);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills count and required, then picks a status in this order: Equipped, then Obtained
        /// when the count covers required, then None if the item is not craftable, and otherwise
        /// CraftableNow only if the recursive check passes. Example: count 2, required 3, enough
        /// materials gives CraftableNow with its price stored.
        /// </summary>
        private GearStatus getStatus(GearWrapper wrapper, string excludeAbility = "") {
            var inventory = getGearInventory();
            if (inventory.ContainsKey(wrapper.inventoryId)) {
                wrapper.count = inventory[wrapper.inventoryId];
            }

            // An empty gem slot counts every inventory entry whose key contains "gem".
            if (wrapper.id == null && wrapper.template.type == GOInventoryType.gear_gem) {
                var val = inventory.Where(x => x.Key.Contains("gem")).Sum(gr => gr.Value);
                wrapper.count = val;
            }
            // An empty book slot totals the "book" entries, skipping books teaching excludeAbility
            // (ignoring case) and books without tier data.
            if (wrapper.id == null && wrapper.template.type == GOInventoryType.gear_skillbook) {
                var val = 0;
                foreach (var wp in inventory.Where(x => x.Key.Contains("book"))) {
                    var wpWrapper = new GearWrapper(wp.Key);
                    var template = _gearLibrary.itemById(wpWrapper.id);
                    if (template != null && template.tier != null && template.tier.Count > 0) {
                        var skill = template.tier[wpWrapper.tier.ToString()].skill.Keys.FirstOrDefault();
                        if (!string.IsNullOrEmpty(excludeAbility) && skill.ToLower() == excludeAbility.ToLower()) {
                            continue;
                        }

                        val += wp.Value;
                    }
                }
                wrapper.count = val;
            }
            var gearDataWithCount = wrapper.data as GearDataWithCount;
            wrapper.required = gearDataWithCount != null ? gearDataWithCount.count : 1;

            if (wrapper.data != null && wrapper.data.equipped == 1) return GearStatus.Equipped;         
            if (wrapper.count >= wrapper.required) return GearStatus.Obtained;
            if (!wrapper.craftable) return GearStatus.None;

            var rewardhelper = new RecompenseHelper();
            if (canCraftOrHas(wrapper, ref rewardhelper)) {
                wrapper.craftPrice = rewardhelper;
                return GearStatus.CraftableNow;
            }
            return GearStatus.None;

        }

        /// <summary>
        /// The reservation map is shared across the whole recipe tree, so recipes needing the same
        /// material compete for one stock. A non-craftable item reserves the full quantity and
        /// passes only while the total reserved stays within stock. Example: with 5 owned, a first
        /// need of 3 passes and a second need of 3 fails at 6.
        /// </summary>
        private bool
            canCraftOrHas(GearWrapper target, int   quantity, Dictionary<string, int> gear
                        , Dictionary<string, int> reserved, ref RecompenseHelper craftPrice) {
            var inventoryId = target.inventoryId;
            if (!target.craftable) {
                reserved.AddNotContains(inventoryId, 0);
                reserved[inventoryId] += quantity;
                var available = gear.ContainsKey(inventoryId) ? gear[inventoryId] : 0;
                return reserved[inventoryId] <= available;
            }

            // Craftable items use unreserved stock first. Example: 4 owned, 1 reserved and a
            // quantity of 5 give left 3, so 3 are reserved and 2 must be crafted.
            if (gear.ContainsKey(inventoryId)) {
                reserved.AddNotContains(inventoryId, 0);
                var availabe  = gear[inventoryId];
                var didReserv = reserved[inventoryId];
                var left      = availabe - didReserv;
                if (left > 0) {
                    left     = Math.Min(left, quantity);
                    quantity -= left;
                    reserved[inventoryId] += left;
                }
            }

            var craft      = target.templateTier.craft;
            var craftItems = craft.reciped();
            // Each unit still to craft adds the price once and checks every ingredient
            // recursively. The first missing ingredient returns false and leaves a partial price
            // behind.
            for (int n = 0; n < quantity; ++n) {
                craftPrice = (craftPrice + craft.price);
                var count = craftItems.Count;
                for (int k = 0; k < count; ++k) {
                    var material = craftItems[k];
                    var matRap   = wrapGear(material, -1, false);
                    if (!canCraftOrHas(matRap, material.count, gear, reserved, ref craftPrice)) {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reserves stock like canCraftOrHas, but decides only by whether the target's count covers
        /// its first ingredient's count, without recursing.
        /// </summary>
        private bool
            canCraftOrHasGems(GearWrapper target, int quantity, Dictionary<string, int> gear
                            , Dictionary<string, int> reserved, ref RecompenseHelper craftPrice) {
            var inventoryId = target.inventoryId;

            if (gear.ContainsKey(inventoryId)) {
                reserved.AddNotContains(inventoryId, 0);
                var availabe  = gear[inventoryId];
                var didReserv = reserved[inventoryId];
                var left      = availabe - didReserv;
                if (left > 0) {
                    left     = Math.Min(left, quantity);
                    quantity -= left;
                    reserved[inventoryId] += left;
                }
            }

            var craft      = target.templateTier.craft;
            var craftItems = craft.reciped();

            for (int n = 0; n < quantity; ++n) {
                craftPrice = (craftPrice + craft.price);
            }
            return craftItems[0].count <= target.count;
        }

        /// <summary>
        /// Falls back to a new empty dictionary, so callers can look up keys without null checks.
        /// </summary>
        private Dictionary<string, int> getGearInventory() {
            var by_type = _playerState.state.inventory.by_type;
            return by_type != null && by_type.ContainsKey(Game.Inventory.Inventory.Gear)
                    ? by_type[Game.Inventory.Inventory.Gear]
                    : new Dictionary<string, int>();
        }
    }
}
