/*
 * Drives the news feed window: it fetches the feed if the player state has none, opens the window,
 * and keeps it in sync with the news, quest and offer models until the window closes. The news and
 * quest model events funnel into updateView, which reloads the news list, requests clan data for a
 * leader-change entry and schedules a refresh for the next expiring item. Clicks from the view
 * come back through onOpenClick, which opens a store, article, hero, offer, weekly or booster
 * screen. They also come through onClaimClick, which asks the matching model to claim and then
 * shows the reward on the item. shutDown undoes the subscriptions and cancels the pending refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.HeroCollection;
using Game.Mercenary;
using Game.MapObjects.Data;
using Game.Mission;
using Game.Offers;
using Game.Quest;
using Game.Requirements;
using Game.Store;
using GameGUI.Notification;
using GameGUI.Screens;
using GameGUI.Windows.Clan;
using GameGUI.Windows.TreasureHunt;
using GameGUI.Windows.Tournament;
using Platform;


namespace GameGUI.Windows.NewsFeed
{
    public class NewsFeedPresenter
    {
        private readonly IGameModel _gameModel;
        private readonly IGUIManager _guiManager;
        private readonly INewsFeedModel _model;
        private readonly IPlayerState _playerState;
        private readonly IOfferModel _offerModel;
        private readonly IQuestsModel _questsModel;

        /// <summary>
        /// Null until showView runs, and updateView skips all work while it is null.
        /// </summary>
        private INewsFeedView _view;
        /// <summary>
        /// The single pending refresh: updateCleanUp replaces it on each refresh and shutDown
        /// removes it.
        /// </summary>
        private ISchedulerTask _cleanUpTask;

        /// <summary>
        /// These services are resolved only on first use, unlike the constructor-injected ones
        /// above.
        /// </summary>
        private readonly LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
        private readonly LazyInjection<Server.IServerTime> _serverTime = new LazyInjection<Server.IServerTime>();
        private readonly LazyInjection<IGUINotificationAggregator> _guiNotificationAggregator =
            new LazyInjection<IGUINotificationAggregator>();
        private readonly LazyInjection<ITournamentModel> _tournamentModel =
            new LazyInjection<ITournamentModel>();
        private readonly LazyInjection<ITreasureHuntModel> _treasureHuntModel =
            new LazyInjection<ITreasureHuntModel>();
        private readonly LazyInjection<IClanStashModel> _clanStashModel =
            new LazyInjection<IClanStashModel>();
        private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel =
            new LazyInjection<IHeroCollectionModel>();
        private readonly LazyInjection<IMercenaryModel> _mercenaryModel =
            new LazyInjection<IMercenaryModel>();
        private readonly LazyInjection<IMissionHelper> _missionHelper =
            new LazyInjection<IMissionHelper>();
        private readonly LazyInjection<IClansLibrary> _clansLibrary =
            new LazyInjection<IClansLibrary>();
        private readonly LazyInjection<IGameEffects> _gameEffects =
            new LazyInjection<IGameEffects>();
        private readonly LazyInjection<IBoosterScreenModel> _boosterScreenModel =
            new LazyInjection<IBoosterScreenModel>();

        /// <summary>
        /// Set while an offer popup opened from the feed is alive and cleared by its onShutdown, so
        /// that onOffersChanged only closes a live popup.
        /// </summary>
        private OfferPresenter _offerPresenter;

        /// <summary>
        /// The window opens at once when the player state already holds a feed list; otherwise it
        /// opens only after callServerForNews calls back.
        /// </summary>
        public NewsFeedPresenter(IGameModel gameModel, IGUIManager guiManager, INewsFeedModel model,
            IPlayerState playerState, IOfferModel offerModel, IQuestsModel questsModel)
        {
            _gameModel = gameModel;
            _playerState = playerState;
            _model = model;
            _guiManager = guiManager;
            _offerModel = offerModel;
            _questsModel = questsModel;
            if (null == news_feed || null == news_feed.list)
            {
                _model.callServerForNews(showView);
            }
            else
            {
                showView();
            }
        }

        /// <summary>
        /// Null when the state has no feed; otherwise the feed's event dictionary.
        /// </summary>
        Dictionary<string, GONewsFeedEvent> news => _playerState.state.news_feed == null
            ? null
            : _playerState.state.news_feed.list;

        GONewsFeed news_feed => _playerState.state.news_feed;

        /// <summary>
        /// Opening the feed counts as seeing it, so the feed notification is removed and the
        /// current server time is saved locally as lastSeen. Model events are subscribed only after
        /// _view is loaded, and the final updateView call fills the window straight away.
        /// </summary>
        void showView()
        {
            _guiNotificationAggregator.instance.removeNotifications(NotificationType.NewsFeed);
            _gameModel.localSave(new NewsFeedStoreInfo
            {
                lastSeen = _serverTime.instance.nowTimestamp
            }, "news_feed_store.json");

            _view = _guiManager.loadWindow<NewsFeedWindow>();
            _view.onClosed += shutDown;
            _view.onClaimClick += onClaimClick;
            _view.onOpenClick += onOpenClick;
            // Only the treasure hunt event subtype gets requirements for the view.
            _view.requirements = new Dictionary<GONewsSubtype, List<Requirement>>
            {
                {
                    GONewsSubtype.event_treasure_hunt, _treasureHuntModel.instance.getRequirements()
                }
            };
            _view.setOfferData(_offerModel.getOfferData());
            _view.show();

            _model.onDataUpdate += updateView;
            _questsModel.onQuestsChanged += updateView;
            _offerModel.onOffersChanged += onOffersChanged;
            updateView();
        }

        /// <summary>
        /// The refresh task is removed only when both it and the scheduler's safeInstance are
        /// non-null.
        /// </summary>
        private void shutDown(IGUIView _)
        {
            _model.onDataUpdate -= updateView;
            _offerModel.onOffersChanged -= onOffersChanged;
            _questsModel.onQuestsChanged -= updateView;
            if (null != _cleanUpTask && null != _scheduler.safeInstance)
            {
                _scheduler.safeInstance.remove(_cleanUpTask);
            }
        }

        /// <summary>
        /// Each refresh re-reads the news, starts a clan info request if needed and reschedules the
        /// expiry refresh, then passes the same list to the view.
        /// </summary>
        private void updateView()
        {
            if (null != _view)
            {
                var data = _model.getNews();
                updateClanInfo(data);
                updateCleanUp(data);
                _view.setData(data);
            }
        }

        /// <summary>
        /// Schedules one refresh a second after the earliest positive expiration_time; zero or
        /// negative times mean the item does not expire. For example, nowTimestamp 1000 and
        /// earliest expiration 1030 give till = 30 + 1 = 31, so 31000 goes to the scheduler. An
        /// expiration already passed is clamped to 0 and gives 1000. With no expirations, no new
        /// task is scheduled.
        /// </summary>
        private void updateCleanUp(List<NewsFeedInfoWrapper> data)
        {
            // The previous task is removed first, so at most one refresh is pending.
            if (null != _cleanUpTask)
            {
                _scheduler.instance.remove(_cleanUpTask);
            }
            var expirations = data.Select(e => e.info.expiration_time).Where(e => e > 0);
            if (!expirations.Any()) return;
            var nexExpiration = expirations.Min();
            var till = Math.Max(nexExpiration - _serverTime.instance.nowTimestamp, 0) + 1;
            _cleanUpTask = _scheduler.instance.schedule((int)till * 1000,
                delegate { updateView(); });
        }

        /// <summary>
        /// The short_message of the first clan_change_leader item is used as the clan id. The clans
        /// library answers through updateClanView.
        /// </summary>
        private void updateClanInfo(List<NewsFeedInfoWrapper> data)
        {
            var clanId = data.Where(e => e.info.subtype == GONewsSubtype.clan_change_leader.ToString())
                .Select(e => e.info.short_message).FirstOrDefault();
            if (!string.IsNullOrEmpty(clanId))
            {
                _clansLibrary.instance.getClans(updateClanView, clanId);
            }
        }

        /// <summary>
        /// Skips the answer if no view is loaded.
        /// </summary>
        private void updateClanView(GOClanInfo clanInfo)
        {
            if (_view != null)
            {
                _view.setClanData(clanInfo);
            }
        }

        /// <summary>
        /// Any offer popup opened from the feed is closed before the view gets the new offer data.
        /// </summary>
        private void onOffersChanged()
        {
            var offerData = _offerModel.getOfferData();

            if (_offerPresenter != null)
            {
                _offerPresenter.close();
            }

            _view.setOfferData(offerData);
        }

        private void onOpenClick(NewsFeedInfoWrapper item)
        {
            var eventItem = item.info;
            
            // Subtypes not listed here are ignored.
            switch (eventItem.getSubtype())
            {
                case GONewsSubtype.direct_message:
                    var dirMessage = new DirectMessage()
                    {
                        title = eventItem.short_message,
                        message = eventItem.message
                    };
                    var window = IoCUtility.instantiateWithDependencies<DirectMessagePresenter>(TheGame.ioc);
                    window.show(null, dirMessage);
                    break;
                case GONewsSubtype.shop_update:
                    // The store opens only when shop_category is present and parses into a
                    // ProductCategory; otherwise nothing opens, whatever category holds.
                    ProductCategory category = ProductCategory.clan;
                    if (item.info.data != null && !string.IsNullOrEmpty(item.info.data.shop_category) && 
                        Common.Utils.tryParseEnum(item.info.data.shop_category, out category))
                    {
                        StoreHelper.showStore(category);
                    }
                    break;
                case GONewsSubtype.new_ship:
                    StoreHelper.showStore(ProductCategory.ship);
                    break;
                case GONewsSubtype.new_hero:
                    showHero(eventItem.message);
                    break;
                case GONewsSubtype.holyday_offer:
                    showOffer(eventItem.message);
                    break;
                case GONewsSubtype.patchnote:
                // Both article subtypes share the article window, which localizes and lays out the
                // item itself.
                case GONewsSubtype.vita_news:
                    var articleWindow = _guiManager.loadWindow<NewsArticleWindow>();
                    articleWindow.init(item);
                    articleWindow.show();
                    break;
                case GONewsSubtype.weekly_start:
                case GONewsSubtype.weekly_end:
                    showWeekly();
                    break;
                case GONewsSubtype.booster_unopen:
                    // The single booster is wrapped in a queue for the booster screen, and
                    // blockInput is called with false for the BoosterScreen sender before the
                    // screen is shown.
                    var boosterWrapper = _boosterScreenModel.instance.getBoosterWrapper(item.info.data.booster_id);
                    var boosters = new Queue<BoosterWrapper>();
                    boosters.Enqueue(boosterWrapper);
                    _gameEffects.instance.blockInput(false, sender: BlockSender.BoosterScreen);
                    BoosterScreenPresenterHelper.showBoosterItems(boosters);
                    break;
            }
        }

        private void showWeekly()
        {
            var currentWeekly = getWeekly();
            WeeklyQuestHelper.showWeekly(currentWeekly);
        }

        /// <summary>
        /// Builds the weekly map object for the current faction. It is Locked when no faction is
        /// current; otherwise it is InProgress or UnlockedNotStarted, depending on started.
        /// currentDay comes from LocPath.DaysShort at the faction's position in the ordered list,
        /// so a faction third in the list uses DaysShort[2].
        /// </summary>
        private MapObjectWeekly getWeekly()
        {
            var len = WeeklyQuestHelper.getOrderedWeeklyFactions();
            bool started;
            var faction = WeeklyQuestHelper.getCurrentWeeklyFaction(len, out started);
            if (faction == null)
                return new MapObjectWeekly {state = MapObjectWeekly.State.Locked};
            var currentFaction = faction.Value;
            var currentFactionName = currentFaction.ToString();
            var currentMission = _missionHelper.instance.getMission(id =>
                WeeklyQuestHelper.isWeeklyDay(id) && id.Contains(currentFactionName));
            var state = started ? MapObjectWeekly.State.InProgress : MapObjectWeekly.State.UnlockedNotStarted;
            var currentDay = LocPath.DaysShort[len.IndexOf(currentFaction)];
            return new MapObjectWeekly
            {
                id = "weekly",
                state = state,
                currentDay = currentDay
            };
        }

        /// <summary>
        /// Opens the offer model's current offer, and nothing opens unless that offer has a
        /// product_id.
        /// </summary>
        private void showOffer(string id)
        {
            var data = _offerModel.getOfferData();
            if (data != null && !string.IsNullOrEmpty(data.product_id))
            {
                _offerPresenter = IoCUtility.instantiateWithDependencies<OfferPresenter>(TheGame.ioc, data);
                _offerPresenter.onShutdown += _ => _offerPresenter = null;
                _offerPresenter.showView(OfferPresenter.Types.Auto, false);
            }
        }

        /// <summary>
        /// The whole hero list is passed along with the selected hero. Find gives null when no hero
        /// has the id.
        /// </summary>
        private void showHero(string heroId)
        {
            var heroInfos = new List<PlayerHero>(_heroCollectionModel.instance.heroes);
            var heroInfo = heroInfos.Find(e => e.id == heroId);
            HeroInfoScreen.onHeroInfo(heroInfos, heroInfo);
        }

        /// <summary>
        /// Each claim goes to the model for the item's subtype, and the view's showClaim is called
        /// from the completion callback with the item's ident. The mercenary claim gets no callback
        /// here.
        /// </summary>
        private void onClaimClick(NewsFeedInfoWrapper item)
        {
            var eventItem = item.info;
            switch (eventItem.getSubtype())
            {
                case GONewsSubtype.tournaments:
                    // Only the first key the rewards dictionary enumerates is claimed per click.
                    // With no tournament state, no rewards or an empty dictionary, nothing
                    // happens.
                    if (null != _playerState.state.tournaments && null != _playerState.state.tournaments.rewards)
                    {
                        var list = new List<string>(_playerState.state.tournaments.rewards.Keys);
                        if (list.Count > 0)
                        {
                            _tournamentModel.instance.claim(list[0], recompense =>
                            {
                                _view.showClaim(item.ident, recompense);
                            });
                        }
                    }
                    break;
                case GONewsSubtype.treasure_hunt:
                    _treasureHuntModel.instance.claim(recompense =>
                    {
                        _view.showClaim(item.ident, recompense);
                    });
                    break;
                case GONewsSubtype.clan_salary:
                    _guiNotificationAggregator.instance.removeNotifications(NotificationType.ClanStash);
                    // The reward is read from the item before claiming, because claimStash's
                    // callback carries no recompense. It is null when the item has no data.
                    RecompenseHelper clanRecompence = item.info.data?.reward_info;
                    _clanStashModel.instance.claimStash(() =>
                    {
                        _view.showClaim(item.ident, clanRecompence);
                    });
                    break;
                case GONewsSubtype.mercenary:
                    _mercenaryModel.instance.claimReward();
                    break;
            }
        }
    }
}
