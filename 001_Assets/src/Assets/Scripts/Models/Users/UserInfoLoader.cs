/*
 * Batches requests for user information into server messages and hands results to callbacks.
 * getData answers straight from getInfoData when the subclass's checkDataExists allows it.
 * Otherwise it queues an InfoRequest and schedules a single sendData run, which groups every
 * unsent request by RequestingInfoData and passes each group to the subclass's sendId. Subclass
 * reply handlers then use checkInfoIsLoaded and executeOnComplete to finish requests. Connection
 * events for the UserInfo server mark requests unsent and flush them again, so queued requests
 * survive that server going down.
 */
#region Using Directives

using System;

using System.Collections.Generic;

using Core;

using Data;

using Game;

using Server;

#endregion

/// <summary>
/// Grouping key for requests: two values are equal when type and activityId match, which lets
/// sendData merge their ids into one message.
/// </summary>
public struct RequestingInfoData
{
    public enum RequestingInfoTypes
    {
        ClanInfo,
        FullUserInfo,
        UserProfile,
        Online
    }

    public readonly RequestingInfoTypes type;
    public readonly string activityId;

    public RequestingInfoData(RequestingInfoTypes type, string activityId = null)
    {
        this.type = type;
        this.activityId = activityId;
    }

    public override bool Equals(object obj)
    {
        if (obj is RequestingInfoData)
        {
            var second = (RequestingInfoData)obj;
            return Equals(type, second.type) &&
                   String.Equals(activityId, second.activityId);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // XOR of both hashes, with a null activityId contributing 0, so equal values always give
        // equal hashes as Dictionary requires.
        return type.GetHashCode() ^
               (activityId == null ? 0 : activityId.GetHashCode());
    }

    public override string ToString()
    {
        return string.Format("{0}: {1}", type, activityId);
    }
}

/// <summary>
/// Модель информации об игроках.
/// </summary>
public abstract class UserInfoLoader<T> : ServerModel
{
    protected const string LogTag = "UserInfoModel";
    /// <summary>
    /// Delay handed to the scheduler before a batch goes out; requests made before it elapses share
    /// that batch.
    /// </summary>
    private const int MlsecToReload = 60;

    protected class InfoRequest
    {
        public List<string> infoIds;
        public RequestingInfoData requestingInfoData;
        /// <summary>
        /// Set once the request is put into a batch; reset on connection loss so the next batch
        /// includes it again.
        /// </summary>
        public bool isSended;

        public Action<T> onComplete;
    }

    protected readonly ILog _log;
    protected readonly IScheduler _scheduler;

    protected List<InfoRequest> _infoRequests = new List<InfoRequest>();
    private ISchedulerTask _sendDataTask = null;

    public UserInfoLoader(ILog log,
                          IServer server,
                          IScheduler scheduler)
        : base(log, server)
    {
        _scheduler = scheduler;
        _log = log;

        // The handlers react only to ServerType.UserInfo.
        _server.onConnectionClose += serverConnectionClosed;
        _server.onConnected += serverConnected;
    }

    #region public methods
    public virtual void clear()
    {
        _infoRequests.Clear();
    }

    public void removeRequest(Action<T> onComplete, params string[] dataId)
    {
        // An empty id list removes nothing. Otherwise a request goes when all its ids are in
        // dataId and its callback equals onComplete by delegate equality, so a freshly created
        // lambda does not match.
        if (dataId.Length > 0)
        {
            _infoRequests.RemoveAll(
                request => checkInfoIsLoaded(request, new List<string>(dataId))
                    && request.onComplete == onComplete
                );
        }
    }
    #endregion

    #region protected methods
    /// <summary>
    /// Check user is exists in library
    /// </summary>
    /// <param name="requestingInfoData">Data type</param>
    /// <param name="ids">User id</param>
    /// <returns></returns>
    protected virtual bool checkDataExists(RequestingInfoData requestingInfoData, string[] ids){
        // The base answer is false, so without an override every call with ids goes to the server.
        return false;
    }

    protected void getData(Action<T> onComplete,
                                 RequestingInfoData.RequestingInfoTypes requestingInfoDataType, 
                                 bool strongUpdate = false,
                                 params string[] dataId)
    {
        getData(onComplete, new RequestingInfoData(requestingInfoDataType), strongUpdate, dataId);
    }

    protected void getData(Action<T> onComplete,
                                 RequestingInfoData requestingInfoData, 
                                 bool strongUpdate = false,
                                 params string[] dataId)
    {
        // Zero ids complete at once with getInfoData of an empty array; strongUpdate skips the
        // cache check.
        if (dataId.Length == 0 || (!strongUpdate && checkDataExists(requestingInfoData, dataId)))
        {
            executeOnComplete(onComplete, getInfoData(dataId));
            return;
        }
        
        _infoRequests.Add(new InfoRequest()
        {
            onComplete = onComplete,
            infoIds = new List<string>(dataId),
            requestingInfoData = requestingInfoData
        });

        _log.LogFormat(LogTag, "Request info: {0} ({1})", Common.Utils.enumerableToString(dataId), requestingInfoData);

        // Only one batch task is pending at a time; later requests join the queue and leave with
        // it.
        if (_sendDataTask == null)
        {
            _sendDataTask = _scheduler.schedule(MlsecToReload, sendData);
        }
    }

    protected abstract void sendId(RequestingInfoData requestedInfoData, List<string> infoIds);

    protected abstract T getInfoData(params string[] ids);
    
    /// <summary>
    /// Used when merge data from server message
    /// </summary>
    /// <param name="dataObj">Object need to mrge</param>
    /// <param name="serverEvent">SErver message with keys to update</param>
    /// <param name="updUsers">List of updated object ids</param>
    protected void mergeData(object dataObj, Dictionary<string, object> serverEvent, out List<string> updUsers){

        var updKeys = new List<string>();
        // Each key the merge reports as differing is taken as an updated object id.
        Common.MergeObject.mergeObject(
            dataObj,
            serverEvent,
            Common.MergeObject.MergeCommand.Merge,
            (diffkeys) => { updKeys.AddRange(diffkeys); }
        );

        updUsers = new List<string>(updKeys);
    }

    /// <summary>
    /// Check dataId in requested info is loaded
    /// </summary>
    /// <param name="request">Requested info</param>
    /// <param name="loadedUsers">Updated profiles ids</param>
    /// <returns>Is requested users info loaded</returns>
    protected bool checkInfoIsLoaded(InfoRequest request, List<string> loadedUsers) {
        // True only when every requested id is in loadedUsers; a request with no ids always counts
        // as loaded.
        for (int i = 0; i < request.infoIds.Count; ++i) {
            if (!loadedUsers.Contains(request.infoIds[i])) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Perform request complete action
    /// </summary>
    /// <param name="request"></param>
    protected void executeOnComplete(InfoRequest request)
    {
        executeOnComplete(request.onComplete, getInfoData(request.infoIds.ToArray()));
    }

    /// <summary>
    /// Perform action on complete request
    /// </summary>
    /// <param name="onComplete">Action for execute</param>
    /// <param name="info">Requested data</param>
    protected void executeOnComplete(Action<T> onComplete, T info)
    {
        // Exceptions from the callback are logged and swallowed, so handlers completing several
        // requests in a loop carry on with the rest.
        try
        {
            if (onComplete != null)
            {
                onComplete(info);
            }
        }
        catch (Exception e)
        {
            _log.LogErrorFormat(LogTag, "Exception on users update: {0}\n{1}", e.Message, e.StackTrace);
        }
    }

    #endregion

    #region private methods

    private void serverConnected(ServerType serverType)
    {
        if (serverType == ServerType.UserInfo)
        {
            // Flushes every request still unsent as soon as the user info server is connected
            // again.
            sendData(null);
        }
    }

    private void serverConnectionClosed(ServerType serverType)
    {
        if (serverType == ServerType.UserInfo)
        {
            for (int i = 0; i < _infoRequests.Count; ++i)
            {
                _infoRequests[i].isSended = false;
            }
        }
    }

    private void sendData(object a)
    {
        // Cleared first so that getData can schedule a new batch even when this run returns early.
        _sendDataTask = null;
        if (!_server.isServerActive(ServerType.UserInfo))
        {
            // While the server is down, requests stay queued and unsent until serverConnected
            // starts another run.
            return;
        }

        var requestsObject = new Dictionary<RequestingInfoData, List<string>>();

        for (int i = 0; i < _infoRequests.Count; ++i)
        {
            if (_infoRequests[i].isSended) {
                continue;
            }

            var needTransfer = _infoRequests[i].requestingInfoData;
            // Example: two unsent FullUserInfo requests with no activity for ids [a, b] and [b, c]
            // become one entry [a, b, c].
            if (requestsObject.ContainsKey(needTransfer))
            { 
                foreach (var data in _infoRequests[i].infoIds)
                {
                    if (!requestsObject[needTransfer].Contains(data))
                    {
                        requestsObject[needTransfer].Add(data);
                    }
                }
            }
            else
            {  
                requestsObject.Add(needTransfer, new List<string>(_infoRequests[i].infoIds));
            }

            _infoRequests[i].isSended = true;
        }

        // One sendId call per distinct RequestingInfoData.
        if (requestsObject.Count > 0)
        {
            foreach (var data in requestsObject)
            {
                sendId(data.Key, data.Value);
            }
        }
    }
    #endregion
}
