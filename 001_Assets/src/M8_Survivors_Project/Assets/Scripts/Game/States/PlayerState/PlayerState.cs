/*
 * Exposes the current player's identity and game-model data through IPlayerState. Every value is
 * read live from the injected IGameModel and IServer rather than cached. The only stored state is
 * the init flag, which setInit updates before raising onInit.
 */
using System.Collections.Generic;
using Core;
using Data;
using Data.GameObjects;
using Server;

namespace Game
{
    public class PlayerState : IPlayerState
    {
        private readonly IGameModel _gameModel;
        private readonly IServer _server;

        public PlayerState(IGameModel gameModel, IServer server)
        {
            _gameModel = gameModel;
            _server = server;
        }
        public event System.Action<bool> onInit;

        public bool inited { get; private set; }

        /// <summary>
        /// long.Parse throws when the server user id is null or not a whole number.
        /// </summary>
        public long playerId => long.Parse(_server.userId);

        public string id => _server.userId;

        public GOPlayer state => _gameModel.player;

        public Dictionary<string, object> stateRaw => _gameModel.playerRaw;

        public ProfileBase profile => _gameModel.player.game_profile[_server.userId];

        public List<string> playerTeam
        {
            get
            {
                var player_go = state;
                // Returns a fresh copy, so callers may change it without touching the model; it is
                // empty when heroes or team is null.
                return player_go.heroes?.team == null
                    ? new List<string>()
                    : new List<string>(player_go.heroes.team);
            }
        }

        /// <summary>
        /// Sets the init state, will trigger onInit
        /// </summary>
        public void setInit(bool value)
        {
            // Set before raising onInit so handlers that read inited see the new value.
            inited = value;
            onInit?.Invoke(value);
        }
    }
}
