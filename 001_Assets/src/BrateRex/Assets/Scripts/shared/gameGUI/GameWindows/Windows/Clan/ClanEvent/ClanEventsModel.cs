/*
 * Relays clan event state from the server to the GUI and sends event commands back. Methods tagged
 * with UserStateHandler receive the changed entries for the clan store, events, finished events
 * and available events as dictionaries. Each one raises onClanEventUpdate per changed field, the
 * aggregate onClanEventsUpdate, or onClanStoreUpdate. activateEvent and claimEventReward only send
 * a message and change no local state; any resulting change comes back through those handlers. The
 * player state given to the constructor is edited only when a finished event is removed.
 */
using Common;
using Data.Server;
using Data.Server.Clan;
using Game;
using System;
using System.Collections.Generic;

namespace GameGUI.Windows.Clan
{
    public class ClanEventsModel : ServerModel, IClanEventsModel
    {
        #region Public

        public event Action onClanStoreUpdate;
        public event Action onClanEventsUpdate;
        public event Action <string>onClanEventUpdate;

        public void activateEvent(string eventId)
        {
            _server.sendMessage(new SMClanEventActivate(eventId));
        }

        public void claimEventReward(string eventId)
        {
            _server.sendMessage(new SMClanEventClaimReward(eventId));
        }

        [UserStateHandler("clan.store")]
        public void clanStoreUpdate(Dictionary<string, object> serverEvent)
        {
            if (onClanStoreUpdate != null)
            {
                onClanStoreUpdate();
            }
        }

        [UserStateHandler("clan.events")]
        public void clanEventsUpdate(Dictionary<string, object> serverEvent)
        {
            // Keys carry a merge command plus a field name. getFieldName strips the command so
            // listeners get the bare event id, and the aggregate event fires once after all keys.
            foreach (KeyValuePair<string, object> update in serverEvent)
            {
                if (onClanEventUpdate != null)
                {
                    onClanEventUpdate(MergeObject.getFieldName(update.Key));
                }
            }
            clanUpdates();
        }

        [UserStateHandler("clan.events_finished")]
        public void clanFinishedEventsUpdate(Dictionary<string, object> serverEvent)
        {
            foreach (KeyValuePair<string, object> update in serverEvent)
            {
                // Removal from events_finished happens before listeners are notified, so a handler
                // reading player state no longer sees the removed event.
                if (MergeObject.getMergeCommand(update.Key) == MergeObject.MergeCommand.Remove)
                {
                    _playerState.state.clan.events_finished.Remove(MergeObject.getFieldName(update.Key));
                }
                if (onClanEventUpdate != null)
                {
                    onClanEventUpdate(MergeObject.getFieldName(update.Key));
                }
            }
            clanUpdates();
        }

        [UserStateHandler("clan.events_available")]
        public void clanAvailableEventsUpdate(Dictionary<string, object> serverEvent)
        {
            clanUpdates();
        }
        #endregion

        #region Private
        private Game.IPlayerState _playerState;
        private Dictionary<string, object> _prevClanEvents;
        private Dictionary<string, object> _prevClanEventsFinish;
        private ClanCountries _countries;
        private ClanImages _clanImages;

        private Data.GameObjects.Clan.GOClanMeta _myClan;

        private bool _isDataReceived = false;

        private void clanUpdates()
        {
            if (onClanEventsUpdate != null)
            {
                onClanEventsUpdate();
            }
        }
        #endregion

        public ClanEventsModel(ILog log, Server.IServer server, Game.IPlayerState playerState) : base(log, server, true) {
            _playerState = playerState;
        }
    }
}
