/*
 * Keeps the clan hero-card request UI in step with player state. It watches the clan.requests,
 * cooldown, finalize and storage-limit branches, turns each hero-experience request into a cached
 * RequestMessage, and pushes that message out through the "request_added" and "request_refresh"
 * dispatcher events. onClanRequestUpdate and onClanRequestAfter are registered as a pair: the
 * first records which keys are new and which already existed, and the second uses those lists to
 * announce added and vanished requests. Every message is built by createRequestMessage, and its
 * donate status comes from checkDonateCardPossible, which weighs card ownership, the player's own
 * pending request and the clan-wide and per-rarity limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using Data.GameObjects;
using Data.GameObjects.Chat;
using Data.GameObjects.Clan;
using Data.Server.Clan;
using Game;
using Platform;
using Server;
using UnityEngine;

namespace GameGUI.Windows.Clan
{
    public class RequestHeroModel : ServerModel, IRequestHeroModel
    {
        private IPlayerState _playerState;
        private IHeroesLibrary _heroesLib;
        private LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        /// <summary>
        /// Keys of incoming hero-experience requests that were absent from player state when
        /// onClanRequestUpdate ran; onClanRequestAfter consumes them and then clears the list.
        /// </summary>
        private List<String> _newRequests = new List<String>();
        /// <summary>
        /// Snapshot of hero-experience request keys taken in onClanRequestUpdate;
        /// onClanRequestAfter reports any of these that are no longer in state as removed.
        /// </summary>
        private List<String> _pastRequests = new List<String>();
        private IUsersLibrary _usersLibrary;
        /// <summary>
        /// Cache of messages by request id, so repeated refreshes mutate the same RequestMessage
        /// instance instead of creating a new one.
        /// </summary>
        private Dictionary<String, RequestMessage> _requestMessages = new Dictionary<string, RequestMessage>();
        private readonly IServerTime _serverTime;
        private readonly IEventDispatcher _eventDispatcher;

        public RequestHeroModel(ILog log, IServer server, IPlayerState playerState, IEventDispatcher eventDispatcher, IServerTime serverTime, IUsersLibrary usersLibrary, IHeroesLibrary heroesLib)
            : base(log, server, true)
        {
            _playerState = playerState;
            _heroesLib = heroesLib;
            _eventDispatcher = eventDispatcher;
            _serverTime = serverTime;
            _usersLibrary = usersLibrary;
            // Both callbacks are registered together for the same branch, and Dispose must cancel
            // exactly this triple.
            stateChangeTrack("clan.requests", onClanRequestUpdate, onClanRequestAfter);

        }
        
        public event Action onRequestCardChange;
        public event Action onCooldownCardChange;
        public event Action<String> onRequestCompleted;

        public override void Dispose()
        {
            // Mirrors the registration in the constructor so the handlers stop firing once the
            // model is disposed.
            stateChangeTrackCancel("clan.requests", onClanRequestUpdate, onClanRequestAfter);
            base.Dispose();
        }

        /// <summary>
        /// Fire-and-forget: no answer handler is passed, so the resulting request only shows up
        /// later through the tracked clan.requests state.
        /// </summary>
        public void initRequest(string hero_id)
        {
            (_server as IServer).sendMessage(new SMInitRequest(hero_id));
        }

        /// <summary>
        /// Looks in active requests first, then finalized ones, and falls back to a fresh empty
        /// RequestData when neither holds the id.
        /// </summary>
        public RequestData getRequestDataById(String requestId)
        {
            if (_playerState.state.clan.requests.ContainsKey(requestId))
            {
                return _playerState.state.clan.requests[requestId].data;
            }
            if (_playerState.state.clan.requests_finalize.ContainsKey(requestId))
            {
                return _playerState.state.clan.requests_finalize[requestId];
            }
            return new RequestData();
        }

        public RequestData getRequestCompleteDataById(String requestId)
        {
            if (_playerState.state.clan.requests_finalize.ContainsKey(requestId))
            {
                return _playerState.state.clan.requests_finalize[requestId];
            }
            return new RequestData();
        }

        /// <summary>
        /// On error the callback returns without calling onDone. Otherwise it reads the user from
        /// the "defenders_update" event, turns it into a reward, and invokes onDone only when that
        /// reward is non-empty and a callback was given.
        /// </summary>
        public void donateHero(String request_id, Action<Game.Auxiliary.RecompenseHelper> onDone)
        {
            (_server as IServer).sendMessage(new SMDonateHero(request_id, 1), answer =>
            {
                if (answer.error) return;
                var events = answer.eventList;
                var user = ServerMessageUtility.getUserFromEvents(events, "defenders_update");
                var reward = ServerMessageUtility.rewardFromUser(user);
                if (!Game.Auxiliary.RecompenseHelperInfo.getInfo(reward).isEmpty && onDone != null) onDone(reward);
            }, false, true);
        }

        public void onClanRequestUpdate(String str, Dictionary<String, object> message)
        {
            // The raw change is merged into a fresh dictionary so it can be read as typed request
            // infos without touching player state.
            var requests = new Dictionary<String, GOClanRequestInfo>();
            MergeObject.mergeDictionary(requests, message, MergeObject.MergeCommand.Merge, null);
            foreach (var request in requests.Where(x => x.Value != null && x.Value.type == RequestType.clan_hero_exp))
            {
                // A key already in state is treated as an existing request and compared with the
                // stored one; an unknown key is queued for onClanRequestAfter to announce.
                if (_playerState.state.clan.requests.ContainsKey(request.Key))
                {
                    var oldReq = _playerState.state.clan.requests[request.Key];

                    if (request.Value != null && oldReq != null)
                    {
                        // Refreshes the cached message when the donated count differs or the hero
                        // matches the stored one.
                        if(request.Value.data.count != oldReq.data.count || request.Value.data.hero == oldReq.data.hero)
                        {
                            updateRequestMessage(request.Value);
                        }
                    }              

                    // A move from open to apply, fail or reject sends a refresh built with removed
                    // set to true; for a non-null info the message status still comes from the
                    // info itself.
                    if (request.Value == null || (oldReq != null && oldReq.status == RequestStatus.open && (request.Value.status == RequestStatus.apply || request.Value.status == RequestStatus.fail || request.Value.status == RequestStatus.reject)))
                    {
                        var reqMessage = createRequestMessage(request.Value, true);
                        if(request.Value == null) reqMessage.id = request.Key;
                        _eventDispatcher.executeEventImmediately("request_refresh", reqMessage);
                    }
                }
                else
                {
                    _newRequests.Add(request.Key);
                }
            }

            // The snapshot is rebuilt on every update, so it only ever holds keys present just
            // before this change.
            _pastRequests.Clear();
            if (_playerState.state.clan != null)
            {
                if (_playerState.state.clan.requests != null)
                {
                    var pastRequests = _playerState.state.clan.requests.Where(x => x.Value.type == RequestType.clan_hero_exp)
                    .Select(x => x.Key);
                    if (pastRequests != null && pastRequests.Any())
                    {
                        _pastRequests.AddRange(pastRequests);
                    }
                }
            }
        }

        public void onClanRequestAfter(String str, Dictionary<String, object> message)
        {
            var requests = new Dictionary<String, GOClanRequestInfo>();
            MergeObject.mergeDictionary(requests, message, MergeObject.MergeCommand.Merge, null);
            // Deferred query: it is only evaluated inside the loop below, so it sees player state
            // as it is at that point.
            var newRequests = _playerState.state.clan.requests.Where(x => x.Value != null && x.Value.type == RequestType.clan_hero_exp && x.Value.data != null);
            foreach (var request in requests.Where(x => x.Value != null && x.Value.type == RequestType.clan_hero_exp))
            {
                if (_newRequests.Contains(request.Key))
                {
                    // The filter above keeps only non-null values, so this always passes false for
                    // removed and the message is cached.
                    var reqMessage = createRequestMessage(request.Value, request.Value == null ? true : false);

                    if(request.Value == null)
                    {
                        reqMessage.id = request.Key;
                    } else
                    {
                        // Every request for the same hero is refreshed, because a new request for
                        // that hero can change what the player may donate to the others. Entries
                        // already showing cardOnRequest are skipped.
                        var requestsWithHero = newRequests.Where(x => x.Value.data.hero == request.Value.data.hero);
                        if (requestsWithHero != null)
                        {
                            foreach (var req in requestsWithHero)
                            {
                                if (!_requestMessages.ContainsKey(req.Key) || _requestMessages[req.Key].donateStatus != DonateStatus.cardOnRequest)
                                {
                                    updateRequestMessage(req.Value);
                                }
                            }
                        }
                    }
                    _eventDispatcher.executeEventImmediately("request_added", reqMessage);
                }
            }

            // Keys present before the change but gone now are announced as a placeholder message
            // whose status is removed and whose id is restored from the key.
            for (int i = 0; i < _pastRequests.Count; i++)
            {
                if (!_playerState.state.clan.requests.ContainsKey(_pastRequests[i]))
                {
                    var reqMessage = createRequestMessage(null, true);
                    reqMessage.id = _pastRequests[i];
                    _eventDispatcher.executeEventImmediately("request_added", reqMessage);
                }
            }
            
            
            // Raised once per change after all per-request events have been dispatched;
            // _newRequests is cleared only afterwards.
            if (onRequestCardChange != null) onRequestCardChange();
            _newRequests.Clear();
        }

        [Game.UserStateHandler("clan.cooldowns")]
        public void clanCooldownUpdate(Dictionary<string, object> serverEvent)
        {
            if (onCooldownCardChange != null) onCooldownCardChange();
        }
        [Game.UserStateHandler("clan.requests_finalize")]
        public void requestFinalize(Dictionary<string, object> serverEvent)
        {
            // Raises onRequestCompleted for every key currently in requests_finalize, so a key
            // already reported is reported again on each finalize change.
            foreach (var req in _playerState.state.clan.requests_finalize)
            {
                if (onRequestCompleted != null) onRequestCompleted(req.Key);
            }
        }

        [Game.UserStateHandler("clan.requests_hero_storage.limit")]
        public void clanStorageChange(Dictionary<string, object> serverEvent)
        {
            // Only the clan-wide pass below reads count; the per-rarity pass reuses it as a
            // throwaway out value.
            var limit = MergeObjectUtility.asObject<RequestLimit>(serverEvent);
            var count = 0;
            List<GOClanRequestInfo> updatedRequests = new List<GOClanRequestInfo>();
            // Only open hero-experience requests can have their donate status shifted by a limit
            // change.
            List<GOClanRequestInfo> requests = _playerState.state.clan.requests.Values
                .Where(x => x.type == RequestType.clan_hero_exp && x.status == RequestStatus.open)
                .ToList();

            var all = false;

            if (limit != null)
            {
                // All flags that the clan-wide donation cap is reached. For example, with a
                // configured limit of 5 and a current value of 5, it is true.
                all = checkAllLimit(limit.all.value, out count);

                for (int i = 0; i < requests.Count(); i++)
                {
                    if (_requestMessages.ContainsKey(requests[i].id))
                    {
                        // When the cap is reached, messages still marked possible need a refresh.
                        // When it is not reached, messages stuck on alldonateLimit need one.
                        // Requests that have no cached message are always refreshed.
                        if (all)
                        {
                            if (_requestMessages[requests[i].id].donateStatus == DonateStatus.possible)
                            {
                                updatedRequests.Add(requests[i]);
                            }
                        }
                        else
                        {
                            if (_requestMessages[requests[i].id].donateStatus == DonateStatus.alldonateLimit)
                            {
                                updatedRequests.Add(requests[i]);
                            }
                        }
                    }
                    else
                    {
                        updatedRequests.Add(requests[i]);
                    }
                }

                // Applies the same idea per request using the rarity limit. A request can be added
                // by both passes and is then refreshed twice.
                if (limit.requests != null && limit.requests.Count > 0)
                {
                    foreach (var req in limit.requests)
                    {
                        var request = Utils.find(requests, x => x.id == req.Key);

                        if (request != null)
                        {
                            var res = checkRarityLimit(req.Value, request.data.hero, out count);

                            if (_requestMessages.ContainsKey(request.id))
                            {
                                if (res)
                                {
                                    if (_requestMessages[request.id].donateStatus == DonateStatus.possible)
                                    {
                                        updatedRequests.Add(request);
                                    }
                                }
                                else
                                {
                                    if (_requestMessages[request.id].donateStatus == DonateStatus.raritydonateLimit)
                                    {
                                        updatedRequests.Add(request);
                                    }
                                }
                            }
                            else
                            {
                                updatedRequests.Add(request);
                            }
                        }
                    }
                }

            }

            // updateRequestMessage recomputes the full donate status from current state, so this
            // list only decides which requests to re-send.
            foreach (var request in updatedRequests)
            {
                updateRequestMessage(request);
            }
        }

        public bool avalibleRequest()
        {
            var heroList = getHeroToRequests();
            if (heroList.Count > 0)
                return true;

            return false;
        }

        public List<PlayerHero> getHeroToRequests()
        {
            var heroList = new List<PlayerHero>();

            foreach (var hero in _playerState.state.heroes.by_id)
            {
                // A hero qualifies when its exp is non-negative, below ExpToLevelUp, and the hero
                // is not in storage. For example, exp 3 with ExpToLevelUp 10 qualifies, but exp 10
                // does not.
                if (hero.Value.exp >= 0 && hero.Value.goHero.ExpToLevelUp > hero.Value.exp && hero.Value.status != GOHeroStatus.storage)
                {
                    // Copies are returned so callers cannot change the heroes held in player
                    // state.
                    heroList.Add(hero.Value.copy());
                }
            }
            return heroList;
        }

        /// <summary>
        /// Decides how a chat request message is shown. It either attaches a RequestMessage to msg
        /// or sets its type to none so it is not shown as a request.
        /// </summary>
        public void checkRequestMessage(Message message, Message msg, bool isNew)
        {
            if (msg.messageType == MessageType.request)
            {
                var requests = _playerState.state.clan.requests;
                if (requests.ContainsKey(msg.requestId))
                {
                    // Only open hero-experience requests get a live message; any other type or
                    // status hides the chat entry.
                    if (requests[msg.requestId].type == RequestType.clan_hero_exp && requests[msg.requestId].status == RequestStatus.open)
                    {
                        msg.requestMessage = createRequestMessage(requests[msg.requestId]);
                    }
                    else
                    {
                        msg.messageType = MessageType.none;
                    }
                }
                else
                {
                    // A new chat entry whose request is not in state yet gets a placeholder built
                    // from null. That placeholder has an empty id, the "Unknown" portrait, goal 0
                    // and status open.
                    if (isNew)
                    {
                        msg.requestMessage = createRequestMessage(null);
                    }
                    else
                    {
                        msg.messageType = MessageType.none;
                    }
                }
            }
        }


        public List<GOClanRequest> getClanHeroRequests()
        {
            var clanRequests = new List<GOClanRequest>();
            foreach (var r in _playerState.state.clan.requests.Distinct())
            {
                // Writes each dictionary key into the stored info's id for every request type,
                // before filtering. Code that keys the cache by requestInfo.id relies on the two
                // matching.
                r.Value.id = r.Key;
                var request = new GOClanRequest()
                {
                    requestInfo = r.Value
                };
                if (request.requestInfo.type == RequestType.clan_hero_exp)
                {
                    clanRequests.Add(request);
                }
            }
            return clanRequests;
        }

        public List<GODonatorsInfo> getMyDonators(string requestId)
        {
            List<GODonatorsInfo> result = new List<GODonatorsInfo>();
            if (_playerState.state.clan.requests.ContainsKey(requestId))
            {
                var request = _playerState.state.clan.requests[requestId];
                result = loadDonators(request.data.info, request.data.hero);
            }
            return result;
        }

        public List<GODonatorsInfo> getCompleteDonators(string requestId)
        {
            List<GODonatorsInfo> result = new List<GODonatorsInfo>();
            if (_playerState.state.clan.requests_finalize.ContainsKey(requestId))
            {
                var request = _playerState.state.clan.requests_finalize[requestId];
                result = loadDonators(request.info, request.hero);
            }
            return result;
        }

        /// <summary>
        /// Builds one entry per donor, all sharing the requested hero's portrait. Each entry
        /// carries only the user id and an empty GOUserInfo, and the user data is requested from
        /// the users library here.
        /// </summary>
        private List<GODonatorsInfo> loadDonators(Dictionary<String, int> donateUsers, String hero)
        {
            var donators = new List<GODonatorsInfo>();
            var avatar = GUIUtils.getBundledSprite(_resourceManager.instance, "HeroesPortraits", hero);
            if (donateUsers != null)
            {
                _usersLibrary.getUsers(false, true, Utils.keys(donateUsers));
                foreach (var donator in donateUsers)
                {
                    var info = new GODonatorsInfo()
                    {
                        user = new GOUserInfoWrapper()
                        {
                            id = donator.Key,
                            data = new GOUserInfo()
                        },
                        heroCount = donator.Value,
                        heroAvatar = avatar
                    };
                    donators.Add(info);
                }
            }
            // Largest donors come first. For example, counts {a: 2, b: 5} give b then a; equal
            // counts keep dictionary order. A null map yields an empty list.
            return donators.OrderByDescending(x => x.heroCount).ToList();
        }

        /// <summary>
        /// A null info is ignored. A cached message is updated in place so listeners holding it see
        /// the new values, while an uncached one is built and cached by createRequestMessage.
        /// </summary>
        private void updateRequestMessage(GOClanRequestInfo requestInfo)
        {
            if (requestInfo != null)
            {
                var request = new RequestMessage();
                if (_requestMessages.ContainsKey(requestInfo.id))
                {
                    request = _requestMessages[requestInfo.id];
                    updateDonateStatus(requestInfo, request);
                }
                else
                {
                    request = createRequestMessage(requestInfo);
                }

                _eventDispatcher.executeEventImmediately("request_refresh", request);
            }
        }

        /// <summary>
        /// Drops cached messages whose key is no longer an open hero-experience request in player
        /// state. It walks backwards by index while removing entries.
        /// </summary>
        private void setActualRequestList()
        {
            var requests = _playerState.state.clan.requests.Where(x => x.Value.type == RequestType.clan_hero_exp && x.Value.status == RequestStatus.open);
            for (int i = _requestMessages.Count() - 1; i >= 0; i--)
            {
                var req = _requestMessages.ElementAt(i);
                if (!requests.Any(x => x.Key == req.Key))
                {
                    _requestMessages.Remove(req.Key);
                }
            }
        }

        /// <summary>
        /// The cache is pruned first. A null info yields an uncached placeholder whose status is
        /// removed only when removed is true, and open otherwise. A non-null info reuses or adds
        /// the cached instance, and removed is ignored.
        /// </summary>
        private RequestMessage createRequestMessage(GOClanRequestInfo requestInfo, bool? removed = null)
        {
            setActualRequestList();

            var request = requestInfo == null;
            var requestMessage = new RequestMessage();

            if (!request)
            {
                if (_requestMessages.Count > 0 && _requestMessages.ContainsKey(requestInfo.id))
                {
                    requestMessage = _requestMessages[requestInfo.id];
                }
                else
                {
                    _requestMessages.Add(requestInfo.id, requestMessage);
                }
            }

            requestMessage.id = request ? string.Empty : requestInfo.id;
            requestMessage.avatar = GUIUtils.getBundledSprite(_resourceManager.instance, "HeroesPortraits", request ? "Unknown" : requestInfo.data.hero);
            requestMessage.goal = request ? 0 : requestInfo.data.goal;
            // haventCard is a default; for real requests updateDonateStatus below overwrites it.
            requestMessage.donateStatus = DonateStatus.haventCard;
            requestMessage.requestStatus = request ? (removed.HasValue && removed.Value == true ? RequestStatus.removed : RequestStatus.open) : requestInfo.status;
            requestMessage.isPlayerRequest = !request && requestInfo.userId == _playerState.id;

            if (!request)
            {
                updateDonateStatus(requestInfo, requestMessage);
            }

            return requestMessage;
        }

        private void updateDonateStatus(GOClanRequestInfo requestInfo, RequestMessage requestMessage)
        {
            var count = 0;
            var limit = 0;
            var requestId = requestInfo.id;
            var hero = requestInfo.data.hero;
            var limitInfo = _playerState.state.clan.requests_hero_storage.limit;

            // cardsHave and limitCount come from the same check that sets donateStatus, so all
            // three always describe one evaluation.
            requestMessage.count = requestInfo.data.count;
            requestMessage.donateStatus = checkDonateCardPossible(requestId, hero, out count, out limit);
            requestMessage.cardsHave = count;
            requestMessage.limitCount = limit;

            // The clan-wide limit expiry is parsed and turned into a Unix timestamp, then shifted
            // by the server time offset. With no expiry, donateLimitTimeEnd keeps its previous
            // value.
            requestMessage.limitTime = limitInfo.all != null ? limitInfo.all.expired_at : string.Empty;
            if (!string.IsNullOrEmpty(requestMessage.limitTime))
            {
                var endDate = DateTime.Parse(requestMessage.limitTime);
                requestMessage.donateLimitTimeEnd = Common.Utils.dateTimeToUnixTimeStamp(endDate) - _serverTime.serverOffset;
            }

            // When the player has not donated, ownDonate is left unchanged; on a reused cached
            // message it keeps its earlier value.
            if (requestInfo.data.info.ContainsKey(_playerState.id))
            {
                requestMessage.ownDonate = requestInfo.data.info[_playerState.id];
            }
        }

        /// <summary>
        /// Checks run in a fixed order: hero not owned, then the player's own pending request for
        /// this hero, then no spare cards, then the limits. The first match decides the status.
        /// freeCard starts as the hero's exp and is zeroed when there are no spare cards.
        /// </summary>
        private DonateStatus checkDonateCardPossible(string requestId, string heroId, out int freeCard, out int limit)
        {
            limit = 0;
            freeCard = 0;
            var player = _playerState.state;
            if (!player.heroes.by_id.ContainsKey(heroId))
            {
                return DonateStatus.haventCard;
            }

            var playerHero = player.heroes.by_id[heroId];
            freeCard = playerHero.exp;

            // The player cannot donate a hero while having an uncompleted hero-experience request
            // of their own for that same hero.
            if (player.clan.requests.Any(x => x.Value.userId == _playerState.id && x.Value.type == RequestType.clan_hero_exp && x.Value.completed_at == null && x.Value.data.hero == heroId))
            {
                return DonateStatus.cardOnRequest;
            }

            // Cards count as spare only below the level-up threshold, except at maximum level. For
            // example, exp 12 with ExpToLevelUp 10 gives haventCard below maximum level, but
            // passes on at maximum level.
            if (playerHero.status == GOHeroStatus.storage || (playerHero.goHero.ExpToLevelUp <= playerHero.exp && playerHero.goHero.Level != _heroesLib.maximumHeroLevel) || playerHero.exp == 0)
            {
                freeCard = 0;
                return DonateStatus.haventCard;
            }

            var status = isLimitDonateCount(requestId, heroId, out limit);
            if (status != DonateStatus.possible)
            {
                return status;
            }

            return DonateStatus.possible;
        }

        /// <summary>
        /// Returns true when the clan's configured hero_request limit is at or below currentAll,
        /// and then reports that configured limit. For example, with a limit of 5, a value of 5
        /// gives true and 5, while 4 gives false and 0.
        /// </summary>
        private bool checkAllLimit(int currentAll, out int limit)
        {
            limit = 0;
            if (ClanGOHelper.playerClanData.hero_request.limit <= currentAll)
            {
                limit = ClanGOHelper.playerClanData.hero_request.limit;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the configured limit for the hero's rarity and returns true when currentLimit has
        /// reached it. The out value is currentLimit itself, not the configured number. The hero
        /// must be in the player's roster, because the indexer throws otherwise.
        /// </summary>
        private bool checkRarityLimit(int currentLimit, string hero, out int limit)
        {
            limit = 0;
            var rarity = _playerState.state.heroes.by_id[hero].goHero.Rarity;
            var newLimit = 0;
            // A rarity not listed here leaves newLimit at 0, so any non-negative currentLimit
            // counts as reached.
            switch (rarity)
            {
                case GOHeroRarity.common:
                    newLimit = ClanGOHelper.playerClanData.hero_request.rarity.common.limit;
                    break;
                case GOHeroRarity.uncommon:
                    newLimit = ClanGOHelper.playerClanData.hero_request.rarity.uncommon.limit;
                    break;
                case GOHeroRarity.epic:
                    newLimit = ClanGOHelper.playerClanData.hero_request.rarity.epic.limit;
                    break;
                case GOHeroRarity.rare:
                    newLimit = ClanGOHelper.playerClanData.hero_request.rarity.rare.limit;
                    break;
                case GOHeroRarity.legendary:
                    newLimit = ClanGOHelper.playerClanData.hero_request.rarity.legendary.limit;
                    break;
            }

            if (newLimit <= currentLimit)
            {
                limit = currentLimit;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The clan-wide limit is checked before the per-request rarity limit. limit reports the
        /// configured clan-wide value, or the request's current rarity count.
        /// </summary>
        private DonateStatus isLimitDonateCount(string requestId, string hero, out int limit)
        {
            limit = 0;
            var count = 0;

            var limitsInfo = _playerState.state.clan.requests_hero_storage.limit;

            if (limitsInfo.all != null)
            {
                if (checkAllLimit(limitsInfo.all.value, out limit))
                {
                    return DonateStatus.alldonateLimit;
                }
            }

            if (limitsInfo.requests != null && limitsInfo.requests.ContainsKey(requestId))
            {
                if (checkRarityLimit(limitsInfo.requests[requestId], hero, out count))
                {
                    limit = count;
                    return DonateStatus.raritydonateLimit;
                }
            }

            return DonateStatus.possible;
        }
    }
}
