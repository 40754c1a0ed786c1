/*
 * Declares the chat model. It tracks rooms and their info, pinned messages and a remote storage,
 * and it sends messages, history requests, reports, bans and private-room actions. Incoming
 * messages go to per-room handlers added with subscribe and detached with remove. Events announce
 * room updates, empty history, pins, and the connection opening or closing.
 */
namespace Game.Chat {
    using System;
    using System.Collections.Generic;

    using GameGUI.Windows.Chat;
    using Game.Chat;
    using Data.GameObjects.Chat;


    public interface IChatModel : IServerModel, IDisposable {
        event Action<string> onReceiveEmptyHistory;
        event Action<List<string>> onRoomsUpdate;
        event Action onPinnedMsg;
        event Action onChatConnectionClose;
        event Action onChatConnected;

        bool isActive { get; }
        RemoteChatStorage remoteChatStorage { get; set; }
        GOChat chat { get; }

        void saveStorage();
        int lastChunk(string room_id);

        List<string> getChatRooms();
        bool isAnyRooms();
        RoomInfo getRoomInfoByKey(string id);
        RoomInfo getRoomInfoByUserID(int id);

        // Requests
        List<Message> getClanRequests();

        // Senders
        void createPrivateRoom(string userId);
        void leavePrivateRoom(string roomId);
        void sendMessage(string room_id, string message);
        /// <summary>
        /// History is fetched per room by chunk id, and lastChunk gives an int for each room;
        /// reportMesage and pinnedMsg address a message by a chunk and a second int.
        /// </summary>
        void getHistory(string room_id, int chunk_id);
        void reportMesage(string roomId, int chunk, int chunk_ident);

        void banUser(string roomId, int duration);
        void unbanUser(string roomId);
        void unbanUserById(int userId);
        bool checkReportRights();

        void deleteUnknownRoom(string room_id);
        void cleareRooms();
        void pinnedMsg(int chunk, int chunk_id);
        void unpinnedMsg();
        string getPinnedMsg(string room_id);

        List<Message> convertHistory(List<object> historyObj);

        void subscribe(string room_id, Action<string, List<Message>, int> onMessages);
        void remove(string room_id, Action<string, List<Message>, int> onMessages);
    }
}
