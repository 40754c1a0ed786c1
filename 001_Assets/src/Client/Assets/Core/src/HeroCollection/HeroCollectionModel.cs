/*
 * Keeps a client-side list of every hero the library defines, paired with the player's copies,
 * plus a wider list that adds hired mercenaries, and keeps both current as server state changes.
 * Both lists are built lazily and rebuilt whenever they are empty. Server updates to
 * "heroes.by_id" and "mercs" replace entries in place and raise onHeroUpdated with the old and new
 * objects. The model also works out upgrade, enhancement and stamina-skip eligibility and prices,
 * sends the matching server messages, and reports each upgrade or enhancement as a stat event.
 */
namespace Game.HeroCollection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Data.GameObjects;
    using Data.Server.Game;
    using Data.Server;
    using Game.Auxiliary;
    using Game.Mercenary;
    using Game.Quest;
    using Game.Stat;
    using Server;
    using Server.Auxiliary;

    public class HeroCollectionModel : ServerModel, IHeroCollectionModel
    {
        private const string LogTag = "HeroCollectionModel";

        private readonly ILog _log;
        private readonly IStat _stat;
        private readonly IServerTime _serverTime;
        private readonly IPlayerState _playerState;
        private readonly IClientWithUI _clientWithUI;
        private readonly IHeroesLibrary _heroesLibrary;
        private readonly IGOHeroFactory _goHeroesFactory;

        /// <summary>
        /// Mercenary model used for the hired heroes, reached through its instance property
        /// wherever it is needed.
        /// </summary>
        private readonly LazyInjection<IMercenaryModel> _mercModel = new LazyInjection<IMercenaryModel>();

        /// <summary>
        /// The owned entries in _allHeroes are the same objects as in _heroes, so an edit made in
        /// place through one list shows in the other.
        /// </summary>
        private List<PlayerHero> _allHeroes, _heroes;

        public HeroCollectionModel(IPlayerState playerState, ILog log, IServer server, IStat stat, IServerTime serverTime, IClientWithUI clientWithUI, IHeroesLibrary heroesLibrary, IGOHeroFactory goHeroesFactory) : base(log, server, false)
        {
            _log = log;
            _stat = stat;
            _serverTime = serverTime;
            _playerState = playerState;
            _clientWithUI = clientWithUI;
            _heroesLibrary = heroesLibrary;
            _goHeroesFactory = goHeroesFactory;

            // Both trackers registered here are cancelled in Dispose, and the two lists must be
            // kept in step.
            stateChangeTrack("heroes.by_id", onHeroesUpdated);

            stateChangeTrack("mercs", onMercsUpdated);
        }

        public override void Dispose()
        {
            stateChangeTrackCancel("heroes.by_id", onHeroesUpdated);
            stateChangeTrackCancel("mercs", onMercsUpdated);

            base.Dispose();
        }

        /// <summary>
        /// The first argument is the hero object before the update and the second is the one after;
        /// for a mercenary the server no longer lists, the second is null.
        /// </summary>
        public event Action<PlayerHero, PlayerHero> onHeroUpdated;

        public List<PlayerHero> allHeroes
        {
            get
            {
                // An empty list counts as not built, so after clearHeroCollection the next read
                // rebuilds it from heroes and the current hire list.
                if (_allHeroes == null || _allHeroes.Count == 0)
                {
                    _allHeroes = new List<PlayerHero>();
                    _allHeroes.AddRange(heroes);
                    var hireHeroes = _mercModel.instance.getHireHeroes();
                    foreach (var hero in hireHeroes)
                    {
                        // Each hired entry is copied under its own hire id and hero id, so it does
                        // not share an object with the player's copy of that hero.
                        var newHero = hero.hero.copyMerc(hero.id,hero.heroId);
                        _allHeroes.Add(newHero);
                    }
                }

                return _allHeroes;
            }
            
        }

        public List<PlayerHero> heroes
        {
            get
            {
                // Built by collectAllHeroes in library key order; the update handlers depend on
                // this order staying stable between rebuilds.
                if (_heroes == null || _heroes.Count == 0)
                {
                    _heroes = collectAllHeroes();
                }

                return _heroes;
            }
            
        }

        public int collectionWeight
        {
            get
            {
                return _playerState.state.heroes.total_hero_weight;
            }
        }

        private IEnumerable<PlayerHero> _heroesList
        {
            get
            {
                // Where is lazy, so minimumParams and maximumParams run this filter again for each
                // of their four aggregates.
                return heroes.Where(h => !h.isLocked() && !h.isHire());
            }
        }

        public GOHeroTemplateParams minimumParams
        {
            get
            {
                // Lower bounds of damage, health, crit and initiative among unlocked, non-hired
                // heroes; initiative is cast to int.
                var hs = _heroesList;
                return new GOHeroTemplateParams
                {
                    d = hs.Min(h => h.goHero.BaseDamage),
                    hp = hs.Min(h => h.goHero.BaseMaxHealth),
                    crit = hs.Min(h => h.goHero.BaseCritChance),
                    pr = (int)hs.Min(h => h.goHero.BaseInitiative)
                };
            }
        }

        public GOHeroTemplateParams maximumParams
        {
            get
            {
                var heroesList = _heroesList;
                return new GOHeroTemplateParams
                {
                    d = heroesList.Max(h => h.goHero.BaseDamage),
                    hp = heroesList.Max(h => h.goHero.BaseMaxHealth),
                    crit = heroesList.Max(h => h.goHero.BaseCritChance),
                    pr = (int)heroesList.Max(h => h.goHero.BaseInitiative)
                };
            }
        }

        public void clearHeroCollection()
        {
            // Empties both lists rather than dropping them, so the next read of heroes or
            // allHeroes rebuilds them.
            if (_heroes != null)
            {
                _heroes.Clear();
            }
            if (_allHeroes != null)
            {
                _allHeroes.Clear();
            }
        }

        private bool hasFreeSkip
        {
            get
            {
                // A free skip is available while the not_free_skip_stamina flag is unset.
                return !_playerState.state.getGlobalFlag(GlobalFlags.not_free_skip_stamina);
            }
        }

        public void heroChangeable(PlayerHero hero,
            out bool isUpgradable, 
            out bool isEnhanceable, 
            out int enhanceNeedLevel, 
            out bool isSkippable)
        {
            // for hiring heroes
            isUpgradable = hero.isUpgradable(_heroesLibrary) && !hero.isHire();
            // Skipping also needs the stamina_recharge global flag, and the hero must be below max
            // stamina, not locked, on duty, hired or in love.
            isSkippable = !hero.isLocked() && !hero.isOnDuty() && !hero.isHire() && !hero.inLove() &&
                        hero.stamina < hero.goHero.MaxStamina && _playerState.state.getGlobalFlag(GlobalFlags.stamina_recharge);

            // The requirement for the next enhancement step is at index enhancement + 1; with four
            // entries and enhancement 1 that is index 2, and once enhancement reaches the last
            // index the value falls back to index 0.
            var levelReq = _heroesLibrary.enhanceLevelRequirement[0];
            if (hero.enhancement < _heroesLibrary.enhanceLevelRequirement.Count - 1)
            {
                levelReq = _heroesLibrary.enhanceLevelRequirement[hero.enhancement + 1];
            }

            isEnhanceable = !hero.isLocked() && !hero.isHire() && hero.enhancement < _heroesLibrary.maxEnhanceLevel && hero.level >= levelReq &&
                            !_playerState.state.getGlobalFlag(GlobalFlags.enhance_lock);

            // Stays -1 when the hero's level already meets the requirement; otherwise it holds the
            // level the hero must reach.
            enhanceNeedLevel = -1;
            if (hero.level < levelReq)
            {
                enhanceNeedLevel = levelReq;
            }
        }

        public void upgrade(string heroId)
        {
            var player = _playerState.state;
            
            // Gold and hero experience are read before sending, so the callback can report how
            // much each changed once the server has applied the upgrade.
            var goldBeforeUpgrade = player.wealth.gold;
            var heroExpBeforeUpgrade = player.heroes.by_id[heroId].exp;
            
            _clientWithUI.sendWithUIBlock(new SMHeroUpgrade(heroId, false), (command, userMessage) =>
            {
                var heroTemplate = _heroesLibrary.heroById(heroId);
                var playerHero = player.heroes.by_id[heroId];
                
                //reason — "lvl_up"
                //hero_value —, hero_exp before upgrade - hero_exp after upgrade
                //gold_value — gold after upgrade, gold before upgrade
                
                sendHeroUpgrade(heroId, heroTemplate.rarity.ToString(), playerHero.l, "lvl_up",
                    heroExpBeforeUpgrade - playerHero.exp,
                    goldBeforeUpgrade - player.wealth.gold);
                
            }, null);
        }

        public void enhance(string heroId, Recompense currency)
        {
            var player = _playerState.state;
            // Premium is read before sending so the callback can report how much the enhancement
            // cost.
            var premBeforeUpgrade = player.wealth.premium;
            
            _clientWithUI.sendWithUIBlock(new SMHeroEnhance(heroId, currency.ToString()), (command, userMessage) =>
            {
                var heroTemplate = _heroesLibrary.heroById(heroId);
                var playerHero = player.heroes.by_id[heroId];
                
                //reason — "enhance"
                //premium_value — premium after upgrade, premium before upgrade
                
                sendHeroUpgrade(heroId, heroTemplate.rarity.ToString(), playerHero.l, "enhance",
                    premium: premBeforeUpgrade - player.wealth.premium);
                
            }, null);
        }

        public void skipRecover(string heroId)
        {
            if (hasFreeSkip)
            {
                // Sends the free restore message while the free skip is available, and the paid
                // one otherwise.
                _server.sendImportantMessage(new SMHeroSkipRestoreFree(heroId));
            }
            else
            {
                _server.sendImportantMessage(new SMHeroSkipRestore(heroId));
            }
        }

        public long timeUntilFullStamina(PlayerHero playerHero)
        {
            // Time until the next stamina part: on duty this is the hero's stamina_left, otherwise
            // it comes from the hero and the server clock.
            var restoreTime = playerHero.isOnDuty() ? playerHero.stamina_left : playerHero.timeUntilNextStamina(_serverTime);

            // With max stamina 100, stamina 40 and a battle cost of 20, parts is 3, so the result
            // is the time to the next part plus two further part restore times.
            var parts = (playerHero.goHero.MaxStamina - playerHero.stamina) / _heroesLibrary.battleStaminaCost;

            return restoreTime + (parts - 1) * _heroesLibrary.staminaPartRestoreTime;
        }

        public RecompenseHelper skipRecoverPrice(PlayerHero playerHero)
        {
            var stamRestoreTime = timeUntilFullStamina(playerHero);

            // No price is returned, meaning the skip costs nothing, when a free skip is available
            // or the remaining restore time is within the free threshold.
            if (hasFreeSkip ||
                stamRestoreTime <= _heroesLibrary.staminaFreeRestoreTime)
            {
                return null;
            }
            
            // Time a full restore from zero stamina would take: the number of stamina parts in max
            // stamina times the time per part.
            var full = playerHero.goHero.MaxStamina / _heroesLibrary.battleStaminaCost *
                       _heroesLibrary.staminaPartRestoreTime;
            
            var maxP = (float) _heroesLibrary.maxRestorePrice; 
            var minP = (float) _heroesLibrary.minRestorePrice;

            // Full-restore price for this hero: the span between maximum and minimum price,
            // divided by the shrink coefficient and scaled by the hero's weight above the minimum
            // weight raised to the increase coefficient, added to the minimum price.
            var d = (maxP - minP) / _heroesLibrary.hero_w_shrink_coef *
                       UnityEngine.Mathf.Pow(playerHero.goHero.BaseWeight - _heroesLibrary.hero_min_weight, _heroesLibrary.hero_w_increases_coef) + minP;

            // The price is scaled by the share of a full restore still left, then clamped to the
            // minimum and maximum: with min 10, max 50 and a full price of 30, half the time left
            // gives 15, which rounds up to 15 premium.
            var price = d * stamRestoreTime / full;
            price = Math.Min(maxP, price);
            price = Math.Max(minP, price);

            return new RecompenseHelper {premium = UnityEngine.Mathf.CeilToInt(price)};
        }

        private void onHeroesUpdated(string command, Dictionary<string, object> message)
        {
            // Ids already handled in this message; any later key for the same hero is skipped.
            var counted = new List<string>(message.Count);
            foreach (var keyValue in message)
            {
                var heroId = ObjectUtils.getFieldName(keyValue.Key);

                // sometimes we get multiple update messages for one hero
                if (counted.Contains(heroId))
                {
                    continue;
                }

                counted.Add(heroId);

                // Both indexes are taken before any edit, and the new copy goes in at the same
                // positions so list order stays unchanged.
                var i = heroes.FindIndex(hero => hero.id == heroId);
                var iAll = allHeroes.FindIndex(hero => hero.id == heroId);

                var presented = heroes[i];
                if (_playerState.state.heroes.by_id.ContainsKey(heroId))
                {
                    // A copy of the server object, put into both lists, so later edits to state do
                    // not change entries that listeners already hold.
                    var upgraded = _playerState.state.heroes.by_id[heroId].copy();
                    
                    _heroes.RemoveAt(i);
                    _heroes.Insert(i, upgraded);

                    _allHeroes.RemoveAt(iAll);
                    _allHeroes.Insert(iAll, upgraded);
                    
                    if (onHeroUpdated != null)
                    {
                        onHeroUpdated(presented, upgraded);
                        // The update is logged only when onHeroUpdated has a subscriber.
                        _log.LogFormat(LogTag, "hero '{0}' updated during '{1}'", heroId, command);
                    }
                }
                else // server has forgotten the hero
                {
                    // When the hero is no longer in server state, the entry is reset in place to
                    // level 0, 0 experience and open status instead of being removed.
                    var hero = heroes.Find(hero1 => hero1.id == heroId);
                    hero.l = 0;
                    hero.exp = 0;
                    hero.status = GOHeroStatus.open;

                    var all = allHeroes.Find(hero1 => hero1.id == heroId);
                    all.l = 0;
                    all.exp = 0;
                    // A hired copy keeps the hire status; every other entry becomes open.
                    all.status = all.isHire() ? GOHeroStatus.hire : GOHeroStatus.open;
                }
            }
        }

        private void onMercsUpdated(string command, Dictionary<string, object> message)
        {
            foreach (var keyValue in message)
            {
                var heroId = ObjectUtils.getFieldName(keyValue.Key);

                // Index in allHeroes of this mercenary; -1 means it is not in the list yet.
                var i = allHeroes.FindIndex(hero => hero.id == heroId);

                PlayerHero presented = null;
                if (i != -1)
                {
                    presented = allHeroes[i];
                }

                var hires = _mercModel.instance.getHireHeroes();
                var mHero = hires.FirstOrDefault(x => x.id == heroId);
                
                PlayerHero upgraded = null;
                if (mHero != null)
                {
                    // A fresh copy of the server mercenary under the hire list's ids, which either
                    // replaces the existing entry or is appended as new.
                    upgraded = 
                        _playerState.state.mercs[heroId].copyMerc(mHero.id,mHero.heroId);
                    
                    if (i != -1)
                    {
                        _allHeroes.RemoveAt(i);
                        _allHeroes.Insert(i, upgraded);
                    }
                    else
                    {
                        _allHeroes.Add(upgraded);
                        // For a newly added mercenary, both event arguments are the same new
                        // object.
                        presented = upgraded;    
                    }
                }
                else // server has forgotten the hero
                {
                    // If the mercenary is gone from the hire list, its entry is kept but marked
                    // with no status and zero stamina, and the event gets null as the new value;
                    // an id not in the list is skipped with no event.
                    var all = allHeroes.Find(hero1 => hero1.id == heroId);
                    if (all == null)
                    {
                        continue;
                    }
                    all.status = GOHeroStatus.none;
                    all.stamina = 0;
                }

                if (onHeroUpdated != null)
                {
                    onHeroUpdated(presented, upgraded);
                    _log.LogFormat(LogTag, "hero '{0}' updated during '{1}'", heroId, command);
                }
            }
        }

        private List<PlayerHero> collectAllHeroes()
        {
            var heroesList = new List<PlayerHero>();
            var playerHeroes = _playerState.state.heroes.by_id;
            // One entry per library hero key in library order; heroes the player lacks get a
            // placeholder whose game hero comes from the factory with zero level values and null
            // arguments.
            foreach (var heroKey in _heroesLibrary.heroKeys)
            {
                PlayerHero playerHero;
                if (!playerHeroes.TryGetValue(heroKey, out playerHero))
                {
                    playerHero = new PlayerHero
                    {
                        id = heroKey,
                        goHero = _goHeroesFactory.getHero(heroKey, 0, 0, 0, null, null, null)
                    };
                }
                else
                {
                    // The player's hero is copied so that edits made through the lists do not
                    // reach server state.
                    playerHero = playerHero.copy();
                }

                heroesList.Add(playerHero);
            }

            return heroesList;
        }

        private void sendHeroUpgrade(string heroId, string heroRarity, int heroLvl, string reason,
            int? heroValue = null, int? gold = null, int? premium = null)
        {
            // Hero id, rarity, level and reason are always sent; each optional value is added only
            // when a caller supplies it, so an enhance event has no hero or gold fields.
            var ev = new StatEvent(StatEventType.hero_upgrade, null);
            
            ev.customFields.Add(new EventField("hero_id", EventFieldType.pd16, heroId));
            ev.customFields.Add(new EventField("hero_rarity", EventFieldType.pd, heroRarity));
            ev.customFields.Add(new EventField("hero_lvl", EventFieldType.ui8, heroLvl));
            ev.customFields.Add(new EventField("reason", EventFieldType.pd16, reason));
            
            if (heroValue.HasValue)
            {
                ev.customFields.Add(new EventField("hero_value", EventFieldType.ui8, heroValue.Value));
            }
            
            if (gold.HasValue)
            {
                ev.customFields.Add(new EventField("gold_value", EventFieldType.ui16, gold.Value));
            }
            
            if (premium.HasValue)
            {
                ev.customFields.Add(new EventField("premium_value", EventFieldType.ui16, premium.Value));
            }
            
            _stat.sendEvent(ev, StatFieldsName.FieldGroups.Targeted);
        }
    }
}
