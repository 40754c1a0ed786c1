/*
 * Taunt message model. It lists settable templates per category and gives a timeout per message
 * source. It returns the next message with a delay through an out value, sets building or defender
 * messages by id, and raises onMessagesUpdated with the source that changed.
 */
using System.Collections.Generic;
using System;
using Game;

namespace GameGUI.TauntMessage
{
    public interface ITauntMessageModel : IServerModel, IDisposable
    {
        event Action<MessageSource> onMessagesUpdated;

        int showTime { get; }
        string currentDefendersMessage { get; }

        List<TauntMessageTemplate> getSettableMessages(Category category);
        int typeTimeout(MessageSource type);
        TauntMessageData nextMessage(MessageSource type, string sourceId,
            out int showDelay
        );
        void setBuildingMessage(string type, string messageId);
        void setDefendersMessage(string messageId);
    }
}
