/*
 * Keeps a cache of user profiles in users and fetches missing or stale entries through the
 * batching in UserInfoLoader. sendId turns grouped requests into full-info or online-status
 * messages. The two server handlers merge replies into the cache, announce each updated id through
 * the event dispatcher as profile_update, and complete queued requests whose ids all arrived.
 * checkDataExists uses the timestamps in _usersLifeTime and the activity each profile was last
 * fetched for to decide whether a cached answer may be returned.
 */
#region Using Directives

using System;

using System.Collections.Generic;
using System.Linq;

using Core;

using Data;
using Data.GameObjects;
using Data.Server;
using Data.Server.UserInfo;

using Game;

using Server;

#endregion

#region Registration

public class UsersLibraryReg : IServiceInitializer
{
    public void registerServices(IIoC ioc)
    {
        ioc.register<IUsersLibrary, UsersLibrary>();
    }
}

#endregion

/// <summary>
/// Кэш информации об играх и жителях клана. <para></para>
/// Если имеются обновления, сообщения будут отправленв для обновления ID иначе значение из кэша.
/// </summary>
public class UsersLibrary : UserInfoLoader<GOUserInfoWrapper>, IUsersLibrary
{
    /// <summary>
    /// Age in seconds after which a cached profile must be fetched again.
    /// </summary>
    private const int SecToClearCache = 30;

    public GOUsers users { get; set; }

    private readonly IEventDispatcher _eventDispatcher;
    private readonly IPlayerState _playerState;

    /// <summary>
    /// Time each id was last updated by a full info reply; online-status replies do not touch it.
    /// </summary>
    private Dictionary<string, DateTime> _usersLifeTime = new Dictionary<string, DateTime>();
    /// <summary>
    /// Activity id each user's profile was last completed for; a cached answer is reused only for
    /// that same activity.
    /// </summary>
    private Dictionary<string, string> _usersCacheActivities = new Dictionary<string, string>();

    public UsersLibrary(ILog log,
                        IServer server,
                        IScheduler scheduler,
                        IEventDispatcher eventDispatcher,
                        IPlayerState playerState)
        : base(log, server, scheduler)
    {
        _eventDispatcher = eventDispatcher;
        _playerState = playerState;
        users = new GOUsers();
    }
    public void getUsers(bool getOnlyOnline,
                         bool strongUpdate = false,
                         params string[] dataId)
    {
        // A no-op callback, so the request still goes through the queue.
        getUsers(() => { }, getOnlyOnline, strongUpdate, dataId);
    }

    public void getUsers(Action onComplete,
                         bool getOnlyOnline,
                         bool strongUpdate = false,
                         params string[] dataId)
    {
        // Adapts a parameterless callback and passes no activity id.
        getUsers(
            (user) => {
                if (onComplete != null) {
                    onComplete();
                }
            }, null,
            getOnlyOnline, strongUpdate, dataId
        );
    }

    public void getUsers(Action<GOUserInfoWrapper> onComplete,
                         string activityId,
                         bool getOnlyOnline,
                         bool strongUpdate = false,
                         params string[] dataId)
    {
        // getOnlyOnline selects the online-status message, otherwise full profile info.
        var reqInfoType = getOnlyOnline ? RequestingInfoData.RequestingInfoTypes.Online : RequestingInfoData.RequestingInfoTypes.FullUserInfo;
        var reqInfo = new RequestingInfoData(reqInfoType, activityId);
        getData(onComplete, reqInfo, strongUpdate, dataId);
    }

    /// <summary>
    /// Готовность кэша к сессии: true, если в нём уже есть пользователи
    /// </summary>
    public bool prepare()
    {
        return users.users_info.Count > 0;
    }

    public ProfileStatus getUserOnlineStatus(string userId)
    {
        // The current player always gets the value 0, an id missing from the cache the value 1,
        // and a cached user the status stored in its profile.
        return (ProfileStatus)(_playerState.id == userId ? 0 : (users.users_info.ContainsKey(userId) ? (int)users.users_info[userId].status : 1));
    }

    public override void clear()
    {
        base.clear();

        _usersLifeTime.Clear();
        _usersCacheActivities.Clear();
    }
    protected override void sendId(RequestingInfoData requestedData, List<string> infoIds)
    {
        // Nothing is sent for an empty id list.
        if (infoIds.Count == 0) 
        {
            return;
        }

        switch(requestedData.type) {
        case RequestingInfoData.RequestingInfoTypes.FullUserInfo:
            _server.sendMessage(new SMLoadUserInfo(infoIds, requestedData.activityId));
            break;
        case RequestingInfoData.RequestingInfoTypes.Online:
            _server.sendMessage(new SMGetUserOnline(infoIds));
            break;
        // ClanInfo and UserProfile have no message here and are only logged.
        default:
            _log.LogErrorFormat(LogTag, "Unknown request: {0}", requestedData);
            break;
        }
    }

    protected override bool checkDataExists(RequestingInfoData requestingInfoData, string[] ids)
    {
        // First pass: each id must be cached and either have no timestamp or be at most 30 seconds
        // old. Example: refreshed 20 seconds ago passes; 45 seconds ago fails and forces a
        // request.
        for (int i = 0; i < ids.Length; ++i)
        {
            if (users.users_info.ContainsKey(ids[i])) {
                if (!_usersLifeTime.ContainsKey(ids[i])) {
                    continue;
                }
                if ((DateTime.Now - _usersLifeTime[ids[i]]).TotalSeconds <= SecToClearCache) {
                    continue;
                }
            }
            return false;
        }
        // Second pass: each id must have been completed for the same activity id, where null
        // matches only null.
        for (int i = 0; i < ids.Length; ++i) {
            if (!_usersCacheActivities.ContainsKey(ids[i]) || _usersCacheActivities[ids[i]] != requestingInfoData.activityId) {
                return false;
            }
        }

        return true;
    }

    protected override GOUserInfoWrapper getInfoData(params string[] ids)
    {
        if (ids.Length == 0) {
            return null;
        }

        var profileInfoFounded = new GOUserInfoWrapper();
        string firstId = ids[0];
        // Only the first id is looked up; an unknown or empty id yields a wrapper with no id or
        // data.
        if (!String.IsNullOrEmpty(firstId) && users.users_info.ContainsKey(firstId)) {
            profileInfoFounded.id = firstId;
            profileInfoFounded.data = users.users_info[firstId];
        }

        return profileInfoFounded;
    }

    #region ServerHandlers
    /// <summary>
    /// Обработчик полной информации об одном или нескольких пользователях
    /// </summary>
    /// <param name="serverEvent">Данные сообщения</param>
    [ServerMessageHandler("get_user_info")]
    public void usersUpdate(Dictionary<string, object> serverEvent)
    {
        if (serverEvent != null && serverEvent.Any())
        {
            List<string> updUsers = new List<string>();
            mergeData(users, serverEvent, out updUsers);
            
            // Every updated id is announced and stamped, whether or not a queued request asked for
            // it.
            for (int i = 0; i < updUsers.Count; ++i)
            {
                _eventDispatcher.executeEvent("profile_update", updUsers[i]);
                _usersLifeTime[updUsers[i]] = DateTime.Now;
            }

            //Sending active callbacks
            for (int i = _infoRequests.Count - 1; i >= 0; --i)
            {
                // Walking backwards keeps indexes valid across RemoveAt. A request completes only
                // when all its ids are in this reply; example: a request for [a, b] stays queued
                // if the reply carries only a.
                var checkingCB = checkInfoIsLoaded(_infoRequests[i], updUsers);
                if (!checkingCB)
                {
                    continue;
                }

                executeOnComplete(_infoRequests[i]);
                
                for (int j = 0; j < updUsers.Count; ++j) {
                    // Stores the completed request's activity for every id in the reply, which
                    // later lets checkDataExists reuse those profiles for that activity.
                    _usersCacheActivities[updUsers[j]] = _infoRequests[i].requestingInfoData.activityId;
                }

                _infoRequests.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Обработчик информации о статусе (онлайн) пользователей
    /// </summary>
    /// <param name="serverEvent">Данные сообщения</param>
    [ServerMessageHandler("get_user_online")]
    public void updateUserStatus(Dictionary<string, object> serverEvent)
    {
        if (serverEvent != null && serverEvent.Any())
        {
            List<string> updUsers = new List<string>();
            // Same merge as for full info, but no timestamps or activities are recorded, so these
            // updates do not make entries count as fresh.
            mergeData(users, serverEvent, out updUsers);

            foreach(var data in updUsers)
            {
                _eventDispatcher.executeEvent("profile_update", data);
            }

            //Sending active callbacks
            for (int i = _infoRequests.Count - 1; i >= 0; --i)
            {
                if (!checkInfoIsLoaded(_infoRequests[i], updUsers))
                {
                    continue;
                }

                executeOnComplete(_infoRequests[i]);
                _infoRequests.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Explicit interface implementation that forwards to the base method.
    /// </summary>
    void IUsersLibrary.removeRequest(Action<GOUserInfoWrapper> onComplete, string[] dataId)
    {
        removeRequest(onComplete, dataId);
    }
    #endregion
}
