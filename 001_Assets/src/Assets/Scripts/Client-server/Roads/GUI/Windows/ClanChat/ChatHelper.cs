/*
 * Holds chat state shared across the client: lazily loaded chat settings, the furthest message
 * seen in each room, and parsing of service messages. A service message is a string such as
 * "key&a%b". The key selects an entry in the settings' service_messages. The '%'-separated values
 * are matched by position to that entry's parameter names and copied into a ServiceMessage.
 */
using Data.GameObjects.Chat;
using System.Collections.Generic;
using Data.GameObjects;

namespace GameGUI.Windows.Chat
{
    public static class ChatHelper
    {
        /// <summary>
        /// Settings are built through the IoC container on first access and cached in _chatDict, so
        /// later reads reuse the same instance.
        /// </summary>
        public static ChatSettings.ChatSettingParam chatData
        {
            get
            {
                if(_chatDict == null)
                {
                    _chatDict = Core.IoCUtility.instantiateWithDependencies<ChatSettings>(TheGame.ioc);
                }

                return _chatDict.chatSettings;
            }
        }
        /// <summary>
        /// Maps a room id to the furthest message position seen there. Stored MessageID objects are
        /// updated in place rather than replaced.
        /// </summary>
        public static Dictionary<string, MessageID> lastSeenMessages = new Dictionary<string, MessageID>();
        static ChatSettings _chatDict;

        /// <summary>
        /// Positions are ordered by chunk first, then chunk_ident, and only ever move forward.
        /// Example: with (3,10) stored, a call with (3,5) changes nothing, (3,12) sets the ident to
        /// 12, and (4,1) sets both fields to (4,1). The stored object is returned in every case.
        /// </summary>
        public static MessageID updateSeenMessages(string roomID, int chunk, int chunk_ident)
        {
            if (lastSeenMessages.ContainsKey(roomID))
            {
                if (lastSeenMessages[roomID].chunk < chunk)
                {
                    lastSeenMessages[roomID].chunk = chunk;
                    lastSeenMessages[roomID].chunk_ident = chunk_ident;
                }
                else if (lastSeenMessages[roomID].chunk == chunk && lastSeenMessages[roomID].chunk_ident < chunk_ident)
                {
                    lastSeenMessages[roomID].chunk_ident = chunk_ident;
                }
            }
            else
            {
                var newID = new MessageID()
                {
                    chunk = chunk,
                    chunk_ident = chunk_ident
                };
                lastSeenMessages.Add(roomID, newID);
            }

            return lastSeenMessages[roomID];
        }

        
        /// <summary>
        /// An unknown key returns an empty ServiceMessage. Text after a second '&amp;' is ignored.
        /// </summary>
        public static ServiceMessage getServiceMessage(string message)
        {
            var playerState = TheGame.ioc.getClass<Game.IPlayerState>();
            ServiceMessage msg = new ServiceMessage();
            var serwerMSG = message.Split('&');
            var key = serwerMSG[0];
            var param = string.Empty;
            if (serwerMSG.Length > 1)
                param = serwerMSG[1];
            var serv_msg = chatData.service_messages;
            if (serv_msg.ContainsKey(key))
            {
                var settings = serv_msg[key];
                // The first localization entry is the default reason text.
                msg = new ServiceMessage() { locReason = settings.l10n[0] };
                var splitParam = param.Split('%');
                int iterator = 0;
                if (settings.parameters != null)
                {
                    foreach (var p in settings.parameters)
                    {
                        if (splitParam.Length > iterator)
                        {
                            if (p == "user_id")
                            {
                                msg.banUserId = splitParam[iterator];
                                // The name is a placeholder until the user lookup callback
                                // replaces it, so the returned message can change after this
                                // method returns.
                                msg.banUserName = "...";
                                TheGame.ioc.getClass<IUsersLibrary>().getUsers((user) =>
                                {
                                    msg.banUserName = user.data.name;
                                }, null, false, false, msg.banUserId);
                            }
                            else if (p == "duration")
                            {
                                msg.banTime = Common.TimeFormatter.formatTimeShort(int.Parse(splitParam[iterator]));
                            }
                        }
                        // The index advances for every declared parameter, even one with no
                        // matching value, so names and values stay aligned by position.
                        iterator++;
                    }
                }
                if (settings.l10n.Count > 1)
                {
                    // With two texts, the first is used when the banned user is the current player
                    // and the second otherwise.
                    msg.locReason = msg.banUserId == playerState.id ? settings.l10n[0] : settings.l10n[1];
                }
            }

            return msg;
        }
    }
}
