/*
 * Builds the news list for the news feed screen from the news_feed section of the player state.
 * When news_feed.list changes, dataUpdate raises onDataUpdate, and listeners then call getNews.
 * getNews wraps each event with its display settings from the lazily loaded NewsFeedSettings,
 * drops events outside their time window, keeps one leader-change item per subtype and sorts the
 * result newest first. callServerForNews sends a news request to the server. testData fills the
 * list locally from a fixed set of events and raises the same event.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.Server;
using Data.Server.NewsFeed;
using Game;
using Game.Auxiliary;
using Game.NewsFeed;
using Server;

namespace GameGUI.Windows.NewsFeed {
    // Регистрация
    public class NewsFeedModelReg : IServiceInitializer {
        public void registerServices(IIoC ioc) {
            // Binds INewsFeedModel to NewsFeedModel, so the container builds this class with its
            // constructor dependencies whenever the interface is requested.
            ioc.register<INewsFeedModel, NewsFeedModel>();
        }
    }

    // Реализация
    public class NewsFeedModel : ServerModel, INewsFeedModel {
        /// <summary>
        /// Stays null until the settings property is first read, so read it through the property,
        /// not the field.
        /// </summary>
        private NewsFeedSettings _settings;
        private readonly IPlayerState _playerState;
        /// <summary>
        /// Resolved on first use; addDataWithFilter reads the current server time from it for each
        /// event it checks.
        /// </summary>
        private readonly LazyInjection<IServerTime> _serverTime = new LazyInjection<IServerTime>();

        public NewsFeedModel(
                ILog log,
                IServer server,
                IPlayerState playerState)
            : base(log, server, true) {
            _playerState = playerState;
        }

        // INewsFeedModel

        public event Action onDataUpdate;

        public NewsFeedSettings settings {
            get {
                // Built through the container on first access, which reads and parses the settings
                // file once; later reads reuse the same instance.
                if (_settings == null) {
                    _settings = IoCUtility.instantiateWithDependencies<NewsFeedSettings>(TheGame.ioc);
                }

                return _settings;
            }
        }

        // API
        private GONewsFeed news_feed => _playerState.state.news_feed;
        /// <summary>
        /// Read through the player state on every access, so it always reflects the current state.
        /// It is null whenever news_feed is null; getNews checks this before getInfoItem indexes
        /// into it.
        /// </summary>
        private Dictionary<string, GONewsFeedEvent> news
        {
            get { return news_feed == null ? null : news_feed.list; }
        }

        /// <summary>
        /// Handler for changes at the news_feed.list path of the player state. The payload is
        /// ignored, so listeners get no data and rebuild the list with getNews. Nothing is raised
        /// while news_feed is missing.
        /// </summary>
        [UserStateHandler("news_feed.list")]
        public void dataUpdate(Dictionary<string, object> serverEvent) {
            if (news_feed == null) {
                return;
            }
            if (onDataUpdate != null) {
                onDataUpdate();
            }
        }

        public void callServerForNews(Action onDone = null) {
            // The answer's content is not used here; onDone, if given, runs when the answer
            // callback fires.
            _server.sendMessage(new NF_GetNews(), answer => {
                if (onDone != null) {
                    onDone();
                }
            }, false, true);
        }

        /// <summary>
        /// Returns a new list on each call, empty rather than null when there is no news. The keys
        /// are copied first, then each event is wrapped with its settings and passed through
        /// addDataWithFilter. Filtering and leader-change de-duplication therefore happen in key
        /// enumeration order.
        /// </summary>
        public List<NewsFeedInfoWrapper> getNews() {
            List<NewsFeedInfoWrapper> data = new List<NewsFeedInfoWrapper>();
            if (news != null) {
                List<string> keys = new List<string>(news.Keys);
                for (int i = 0; i < keys.Count; i++) {
                    NewsFeedInfoWrapper item = getInfoItem(keys[i]);
                    addDataWithFilter(data, item);
                }
                // Sorts in descending order of show_time: events with show_time 300, 100 and 200
                // come out as 300, 200, 100.
                data.Sort((NewsFeedInfoWrapper d1, NewsFeedInfoWrapper d2) => {
                    return d2.info.show_time.CompareTo(d1.info.show_time);
                });
            }
            return data;
        }

        public bool hasNews() {
            // Runs the whole getNews pass, filters and sort included, so the answer counts only
            // events that are currently visible.
            List<NewsFeedInfoWrapper> data = getNews();
            return data.Count > 0;
        }

        /// <summary>
        /// Appends item to data unless the item is outside its time window or is an older
        /// leader-change event. data is the list being built, so the outcome for one item depends
        /// on the items added before it.
        /// </summary>
        private void addDataWithFilter(List<NewsFeedInfoWrapper> data,
                                       NewsFeedInfoWrapper item) {
            GONewsSubtype subtype = item.info.getSubtype();
            bool compareAdd = true;

            if (compareAdd) {
                // An item is outside its window when it has not started yet or has already
                // expired; expiration_time 0 means no expiry. With now at 1000, start_time 1200 is
                // dropped, expiration_time 1000 is dropped, and expiration_time 0 or 1001 is kept.
                if (item.info.start_time > _serverTime.instance.nowTimestamp ||
                    (item.info.expiration_time > 0 &&
                     item.info.expiration_time <= _serverTime.instance.nowTimestamp)) {
                    compareAdd = false;
                }
            }

            if (compareAdd) {
                // For the two leader-change subtypes, at most one entry per subtype stays in data.
                // An existing entry whose created_at is not later than the item's is replaced by
                // the item; if the existing entry is later, the item is dropped. With created_at 5
                // already in data, an item with 7 replaces it and an item with 3 is skipped; on a
                // tie the item handled later wins.
                if ((subtype == GONewsSubtype.clan_change_leader ||
                     subtype == GONewsSubtype.user_change_leader)) {
                    int pos = data.FindIndex(e => (e.info.subtype == item.info.subtype &&
                                                   e.info.created_at <= item.info.created_at));
                    if (pos >= 0) {
                        data.RemoveAt(pos);
                    } else {
                        int pos2 = data.FindIndex(e => (e.info.subtype == item.info.subtype));
                        if (pos2 >= 0) {
                            // в этой категории это уже старые новости
                            compareAdd = false;
                        }
                    }
                }
            }

            if (compareAdd) {
                data.Add(item);
            }
        }

        /// <summary>
        /// Looks up the display settings at types[type].subtypes[subtype], checking each level. The
        /// wrapper's settings stay null when any level or key is missing. ident must be a key of
        /// news, and getNews only passes existing keys.
        /// </summary>
        private NewsFeedInfoWrapper getInfoItem(string ident) {
            GONewsFeedEvent info = news[ident];
            NewsFeedSettings.NewsFeedDataSubtype seting = null;
            if (settings != null && settings.Data != null &&
                settings.Data.settings.types != null &&
                settings.Data.settings.types.ContainsKey(info.type)) {
                NewsFeedSettings.NewsFeedDataType type = settings.Data.settings.types[info.type];
                if (type != null && type.subtypes != null &&
                    type.subtypes.ContainsKey(info.subtype)) {
                    seting = settings.Data.settings.types[info.type].subtypes[info.subtype];
                }
            }
            NewsFeedInfoWrapper item = new NewsFeedInfoWrapper {
                    ident = ident,
                    info = info,
                    settings = seting
                };
            return item;
        }

        public void testData() {
            // Creates an empty news_feed if the player state has none, then replaces its list with
            // the built-in events and raises onDataUpdate directly, without contacting the server.
            if (news_feed == null) {
                _playerState.state.news_feed = new GONewsFeed();
            }
            news_feed.list = getTestDada();
            if (onDataUpdate != null) {
                onDataUpdate();
            }
        }

        private Dictionary<string, GONewsFeedEvent> getTestDada() {
            // Expiration times below are set relative to the server time at the moment of the
            // call, so entries 7, 8, 9 and 19 expire 3600, 600, 86400 and 86400 seconds later; the
            // rest leave expiration_time at its default. Entries 13_ and 13 share the
            // user_change_leader subtype and differ in created_at, so getNews keeps only one of
            // them.
            IServerTime time = TheGame.ioc.getClass<IServerTime>(false);
            return new Dictionary<string, GONewsFeedEvent> {
                {"1", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.patchnote.ToString(),
                            short_message = "[US]patchnote text[/US][RU]текст патча[/RU]",
                            message = "[US]patchnote text/nall text[/US][RU]текст патча/nдлинный текст[/RU]",
                            img_id = "test_offer"
                        }},
                {"1_", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.vita_news.ToString(),
                            short_message = "[US]news text[/US][RU]текст новости[/RU]",
                            message = "[US]туцы text/nall text[/US][RU]текст новости/nдлинный текст[/RU]",
                            img_id = "test_offer"
                        }},
                {"2", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.shop_update.ToString(),
                            img_id = "test_offer",
                            short_message = "[US]new shop item[/US][RU]обновка в магазине[/RU]"
                        }},
                {"3", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.new_ship.ToString(),
                            img_id = "test_offer",
                            short_message = "[US]new ship item[/US][RU]обновка на верфи[/RU]"
                        }},
                {"4", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.new_hero.ToString(),
                            img_id = "test_offer",
                            short_message = "[US]New Hero![/US][RU]Новый герой![/RU]",
                            message = "Pirate_Blackbeard"
                        }},
                {"5", new GONewsFeedEvent {
                            type = GONewsType.feature.ToString(),
                            subtype = GONewsSubtype.holyday_offer.ToString(),
                            img_id = "test_offer",
                            short_message = "[US]New year offer![/US][RU]Новогодний оффер![/RU]"
                        }},
                {"6", new GONewsFeedEvent {
                            type = GONewsType.alert.ToString(),
                            subtype = GONewsSubtype.no_social.ToString()
                        }},
                {"7", new GONewsFeedEvent {
                            type = GONewsType.alert.ToString(),
                            subtype = GONewsSubtype.maintainance.ToString(),
                            expiration_time = time.nowTimestamp + 3600
                        }},
                {"8", new GONewsFeedEvent {
                            type = GONewsType.announcement.ToString(),
                            subtype = GONewsSubtype.@event_mercenary.ToString(),
                            expiration_time = time.nowTimestamp + 600
                        }},
                {"9", new GONewsFeedEvent {
                            type = GONewsType.announcement.ToString(),
                            subtype = GONewsSubtype.event_treasure_hunt.ToString(),
                            expiration_time = time.nowTimestamp + 3600*24
                        }},
                {"10", new GONewsFeedEvent {
                            type = GONewsType.announcement.ToString(),
                            subtype = GONewsSubtype.weekly_start.ToString()
                        }},
                {"11", new GONewsFeedEvent {
                            type = GONewsType.announcement.ToString(),
                            subtype = GONewsSubtype.weekly_end.ToString()
                        }},
                {"12", new GONewsFeedEvent {
                            type = GONewsType.ladder.ToString(),
                            subtype = GONewsSubtype.clan_change_leader.ToString(),
                            short_message = "36"
                        }},
                {"13_", new GONewsFeedEvent {
                            type = GONewsType.ladder.ToString(),
                            subtype = GONewsSubtype.user_change_leader.ToString(),
                            short_message = "114670"
                        }},
                {"13", new GONewsFeedEvent {
                            type = GONewsType.ladder.ToString(),
                            subtype = GONewsSubtype.user_change_leader.ToString(),
                            created_at = 1,
                            short_message = "114670"
                        }},
                {"14", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.treasure_hunt.ToString(),
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            premium = 100
                                        }
                                }
                        }},
                {"15", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.mercenary.ToString(),
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            premium = 100
                                        }
                                }
                        }},
                {"16", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.tournaments.ToString(),
                            short_message = "2",
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            premium = 100
                                        }
                                }
                        }},
                {"17", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.weekly.ToString(),
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            premium = 100
                                        }
                                }
                        }},
                {"18", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.clan_salary.ToString(),
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            clan_points = 896
                                        }
                                }
                        }},
                {"19", new GONewsFeedEvent {
                            type = GONewsType.reward.ToString(),
                            subtype = GONewsSubtype.clan_salary.ToString(),
                            expiration_time = time.nowTimestamp + 24*3600,
                            data = new GONewsFeedEventData {
                                    reward_info = new RecompenseHelper {
                                            clan_points = 896
                                        }
                                }
                        }}
            };
        }
    }
}
