/*
 * Chat data models. GOChat holds rooms by id. Each room carries messages, history chunk markers,
 * members, a pinned message and bans. Message extends the server message with display state, and
 * parses a request id from its text on first access. The other types hold service, donation
 * request, ban, room and loading details.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Data.GameObjects.Chat
{
    public class GOChat
    {
        public Dictionary<string, ChatRoom> rooms;
    }
		
    /// <summary>
    /// History chunk request for one room: a room id and a chunk index with its ident.
    /// </summary>
    class ReqRoom
    {
        public int chunk_ident;
        public string room_id;
        public int chunk;
    }
		
    /// <summary>
    /// last_history_chunk and last_history_chunk_ident record the most recent history chunk
    /// position, matching the chunk fields on ServerMessage.
    /// </summary>
    public class ChatRoom
    {
        public long created_at;
        public List<Message> message;
        public List<object> history;
        public int last_history_chunk;
        public int last_history_chunk_ident;
        public RoomType type;
        public List<string> members;
        public Pinned pinned;
        public Dictionary<string, BanInfo> bans;
    }
		
    public class ServerMessage
    {
        private const int ChunkSize = 100;

        public int chunk_ident;
        public int chunk;
        public long date;
        public long user_id;
        public string message;
        public string type;
        public Status status;
        public string room_id;
        public int reports_cnt;
    }
		
    /// <summary>
    /// Adds client-side display state to a server message: parsed times, profile, flags, and
    /// service or request details.
    /// </summary>
    public class Message : ServerMessage
    {
        public const string DeletedUserName = "clans/clan_window/chat/deleted_member";
        public const string DeletedUserAvatar = "ava_missing_1";

        private string _requestId;
        public System.DateTime dateTime;
        public string shortMonthTime;
        public System.DateTime serverDateTime;
        public GameGUI.ProfileView profile;
        public bool isMyNewLabel;
        public MessageType messageType;
        public bool isWriterBanned;
        public bool canReport;
        public ServiceMessage serviceMessage;
        public RequestMessage requestMessage;
        public float size;
        public RoomType roomType;

        /// <summary>
        /// Computed once and cached in _requestId, so later changes to message are not seen. Text
        /// starting with "request_id" yields the part after the first colon, e.g.
        /// "request_id:abc:x" gives "abc". Any other text caches an empty string. The prefix must
        /// be followed by a colon, or element 1 does not exist and the read throws.
        /// </summary>
        public string requestId {
            get {
                if (_requestId == null) {
                    _requestId = string.Empty;
                    if (message.StartsWith("request_id")) {
                        string[] messageSplitted = message.Split(':');
                        _requestId = messageSplitted[1];
                    }
                }

                return _requestId;
            }
        }
    }

    public class ServiceMessage
    {
        public string locReason;
        public string banUserId;
        public string banUserName;
        public string banTime;
        public bool isPrivate;
    }

    /// <summary>
    /// Donation request state shown in a chat message: progress as count toward goal, limits, the
    /// cards held and the player's own donation.
    /// </summary>
    public class RequestMessage
    {
        public string id;
        public DonateStatus donateStatus;
        public Clan.RequestStatus requestStatus;
        public Sprite avatar;
        public int count;
        public int goal;
        public string limitTime;
        public int limitCount;
        public long? donateLimitTimeEnd;
        public int cardsHave;
        public int ownDonate;
        public bool isPlayerRequest;
    }

    public class BanInfo
    {
        public long expired_at;
        public string reason;
    }

    public class Pinned
    {
        public string message;
    }

    /// <summary>
    /// Room list entry: id and type, an optional friend id, ignore and friend-lock flags, ban info
    /// and a sort index.
    /// </summary>
    public class RoomInfo
    {
        public string id;
        public RoomType type;
        public string friendId;
        public bool isIgnore;
        public bool isFriendLock;
        public BanInfo banInfo;
        public int orderInd;
    }

    public class LoadingStatus
    {
        public bool historyPending;
        /// <summary>
        /// Starts at -1 before any chunk is recorded.
        /// </summary>
        public int loadedChunk = -1;
    }
}
