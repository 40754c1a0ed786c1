/*
 * Loads clan data from the server and caches it in clans.clan_users_info, keyed by id. Request
 * queuing comes from the base loader, and sendId turns queued ids into a load message. The two
 * server handlers merge replies into the cache and raise "clans_update". The first handler also
 * completes every pending request whose data is now loaded.
 */
using System;
using System.Collections.Generic;
using Common;
using Core;
using Data;
using Data.GameObjects.Clan;
using Data.Server;
using Server;
using System.Linq;
using Data.Server.Clan;

public class ClansLibrary : UserInfoLoader<GOClanInfo>, IClansLibrary
{
    private readonly IEventDispatcher _eventDispatcher;

    public ClansLibrary (ILog log, IServer server, IScheduler scheduler, IEventDispatcher eventDispatcher)
        : base(log, server, scheduler)
    {
        _eventDispatcher = eventDispatcher;

        clans = new GOClans ();
    }

    public GOClans clans { get; set; }

    /// <summary>
    /// Requests clan info for the given ids through the base loader; the callback receives the
    /// loaded GOClanInfo.
    /// </summary>
    public void getClans (Action<GOClanInfo> onComplete, params string [] dataId)
    {
        getData (onComplete, RequestingInfoData.RequestingInfoTypes.ClanInfo, true, dataId);
    }

    public void getClans(Action onComplete, params string[] dataId)
    {
        // Wraps the parameterless callback and ignores the loaded info; a null callback is
        // allowed.
        getData(info => {if (onComplete != null) onComplete();}, RequestingInfoData.RequestingInfoTypes.ClanInfo, true, dataId);
    }

    protected override void sendId (RequestingInfoData requestedData, List<string> infoIds)
    {
        switch (requestedData.type)
        {
            case RequestingInfoData.RequestingInfoTypes.ClanInfo:
                {
                    // All requested ids go out in one SMLoadClanInfo message.
                    _server.sendMessage(new SMLoadClanInfo(infoIds));
                    break;
                }
            default:
                _log.LogErrorFormat (LogTag, "Unknown request: {0}", requestedData);
                break;
        }
    }

    /// <summary>
    /// Only the first id is looked up. Null is returned for an empty array, a null or empty id, or
    /// an id not yet cached.
    /// </summary>
    protected override GOClanInfo getInfoData (params string [] ids)
    {
        if (ids.Length == 0)
        {
            return null;
        }


        var heroId = ids [0];

        if (!string.IsNullOrEmpty (heroId) && clans.clan_users_info.ContainsKey(heroId))
        {
            return clans.clan_users_info [heroId];
        }

        return null;
    }

    [ServerMessageHandler("get_clan_data")]
    public void usersUpdate(Dictionary<string, object> serverEvent)
    {
        // Null or empty events are ignored, so no requests are completed.
        if (serverEvent != null && serverEvent.Any ())
        {
            List<string> updated = new List<string> ();

            mergeData (clans, serverEvent, out updated);

            for(var i = 0; i < updated.Count; i++)
            {
                // The event argument here is the updated id string.
                _eventDispatcher.executeEvent ("clans_update", updated [i]);
            }

            // Walking backwards lets RemoveAt drop finished requests without skipping the next
            // one. Requests still missing data stay queued for a later update.
            for (var j = _infoRequests.Count - 1; j >= 0; j--)
            {
                var isLoaded = checkInfoIsLoaded (_infoRequests [j], updated);
                if (!isLoaded)
                {
                    continue;
                }
                executeOnComplete (_infoRequests [j]);
                _infoRequests.RemoveAt (j);
            }
        }
    }

    [ServerMessageHandler("clan_get_profile")]
    public void clanProfileUpdate(Dictionary<string, object> serverEvent)
    {
        // Merges only the "clan_profile" sub-dictionary. Unlike usersUpdate, it raises the event
        // with the GOClanInfo object rather than the id, and it completes no pending requests.
        var clansDict = ObjectUtils.firstByPath(serverEvent, "clan_profile") as Dictionary<string, object>;
        MergeObject.mergeDictionary(clans.clan_users_info, clansDict);
        foreach (var clanId in clansDict.Keys)
        {
            GOClanInfo clanProfile = clans.clan_users_info[clanId];
            _eventDispatcher.executeEvent("clans_update", clanProfile);
        }
    }

    /// <summary>
    /// Explicit interface entry that forwards to the base removeRequest.
    /// </summary>
    void IClansLibrary.removeRequest(Action<GOClanInfo> onComplete, string[] dataId)
    {
        removeRequest(onComplete, dataId);
    }
}
