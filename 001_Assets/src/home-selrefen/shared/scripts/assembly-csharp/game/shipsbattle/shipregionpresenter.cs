/*
 * Creates and switches the labels shown over ships in a clan ship battle, and keeps the battle
 * panel (timer, clan data, player counts) and the chat button up to date. initLables and
 * changeStateOnMatch fill _labels with one simple label per user id. changeStateOnMatch also adds
 * a hidden match label for a pair of users. activateMatchLabel shows the match label and hides the
 * pair's simple labels. afterShipBattleFinished and afterShipBattleCancel remove the match label
 * and turn simple labels back on. Start subscribes to chat events and server connection closes,
 * and OnDestroy removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Data.GameObjects.Clan;
using Server;
using UnityEngine;
using UnityEngine.UI;
using Action = System.Action;
using GameGUI.Chat;
using GameGUI.Notification;

namespace Game.ShipsBattle
{
    /// <summary>
    /// Pairs a ship object with the simple label created for it, stored in _labels under the ship
    /// owner's user id.
    /// </summary>
    public class ShipRealtionLabel
    {
        public GameObject ship;
        public ShipBattleLabel label;

        public ShipRealtionLabel(GameObject ship, ShipBattleLabel label)
        {
            this.ship = ship;
            this.label = label;
        }
    }

    /// <summary>
    /// Links one match label to both fighting users; lookups accept either id, so the order of
    /// userId1 and userId2 does not matter for finding it.
    /// </summary>
    public class MatchShipRealtionLabel
    {
        public string userId1;
        public string userId2;
        public ShipBattleLabel label;

        public MatchShipRealtionLabel(string userId1, string userId2, ShipBattleLabel label)
        {
            this.userId1 = userId1;
            this.userId2 = userId2;
            this.label = label;
        }
    }

    public class ShipRegionPresenter : MonoBehaviour
    {
        #region variables

        [SerializeField] private ShipBattleLabel _shipLabelPrefab;
        [SerializeField] private Game.ShipsBattle.ShipBattlePointerLabel _myShipPointer;
        [SerializeField] private GameGUI.ShipBattlePanel _shipBattlePanel;
        [SerializeField] private Button _openStat;
        [SerializeField] private GameObject _waitSpinner;
        [SerializeField] private GameGUI.ChatButton _chatButton;

        /// <summary>
        /// Set only in initLables; until then it is null, so the own-ship checks in
        /// afterShipBattleFinished cannot match.
        /// </summary>
        private string _myId;
        /// <summary>
        /// Keyed by user id; entries are added in initLables and changeStateOnMatch and none are
        /// removed here, so labels are toggled rather than destroyed.
        /// </summary>
        private Dictionary<string, ShipRealtionLabel> _labels = new Dictionary<string, ShipRealtionLabel>();
        /// <summary>
        /// Searched with FirstOrDefault, so if one user appears in two entries only the earlier
        /// entry is found.
        /// </summary>
        private List<MatchShipRealtionLabel> _matchLabels = new List<MatchShipRealtionLabel>();
        /// <summary>
        /// Cached with _currentFoeCount so the stat button's click handler reads the latest counts,
        /// not those current when the handler was attached.
        /// </summary>
        private int _currentFriendCount;
        private int _currentFoeCount;
        /// <summary>
        /// Supplied by init and called again by the stat button's click handler, so init must run
        /// before that button can be used.
        /// </summary>
        private Func<int> _getTimeLeft;

        private readonly LazyInjection<Core.IEventDispatcher> _eventDispatcher = new LazyInjection<Core.IEventDispatcher>();
        private readonly LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();
        private readonly LazyInjection<IServer> _server = new LazyInjection<IServer>();

        #endregion
        
        private void Start()
        {
            // Spins the wait spinner endlessly by -360 degrees every 2 seconds, ignoring time
            // scale so it keeps turning when the game is paused.
            iTween.RotateAdd(_waitSpinner, iTween.Hash("z", -360f, 
                "time", 2f, 
                "looptype", iTween.LoopType.loop,
                "easetype", iTween.EaseType.linear, 
                "ignoretimescale", true ));
            
            // Removing before adding keeps a single subscription even if the handler was already
            // attached.
            _chatButton.onChatClick -= openChat;
            _chatButton.onChatClick += openChat;
            NotificationUtils.notifyMeAbout(_chatButton.gameObject, new[] { NotificationType.Chat });
            
            _server.instance.onConnectionClose += serverConnectionClosed;
            _eventDispatcher.instance.addEventListener("change_chatRooms_visible", updateChatButtonState);
            _eventDispatcher.instance.addEventListener("chat_enabled", chatButtonEnabled);
            // Runs the enable path once at start, as if the chat_enabled event had fired.
            chatButtonEnabled(null);
        }
        
        private void OnDestroy()
        {
            _eventDispatcher.instance.removeEventListener("change_chatRooms_visible", updateChatButtonState);
            _eventDispatcher.instance.removeEventListener("chat_enabled", chatButtonEnabled);
            _server.instance.onConnectionClose -= serverConnectionClosed;
        }
        
        private void openChat()
        {
            ChatPresenter chat = Core.IoCHelper.instantiate<ChatPresenter>();
            chat.showChat();
        }
        
        private void updateChatButtonState(object obj)
        {
            // Does nothing while the button is inactive; obj is cast to bool, so every caller and
            // event payload must pass a bool.
            if (_chatButton.isActive)
            {
                bool isAnyRooms = (bool)obj;
                // Takes both the room state and whether the chat server is active; the interface
                // refresh is raised only when this reports a change.
                bool change = _chatButton.tryChangeChatState(isAnyRooms, _server.instance.isServerActive(ServerType.Chat));
                if (change)
                {
                    _eventDispatcher.instance.executeEventImmediately("interface_refresh", true);
                }
            }
        }

        private void serverConnectionClosed(ServerType serverType)
        {
            if (serverType == ServerType.Chat)
            {
                // A closed chat connection is handled like having no chat rooms.
                updateChatButtonState(false);
            }
        }
        
        /// <summary>
        /// Forces the button on and visible, then syncs its state with the chat model's current
        /// room availability.
        /// </summary>
        private void chatButtonEnabled(object obj)
        {
            _chatButton.isActive = true;
            _chatButton.gameObject.SetActive(true);

            Game.Chat.IChatModel chat = TheGame.ioc.getClass<Game.Chat.IChatModel>(false);
            updateChatButtonState(chat.isAnyRooms());
        }
        
        public void init(bool isPlayerAttacker, Func<int> getTimeLeft)
        {
            _getTimeLeft = getTimeLeft;
            _shipBattlePanel.setDefault(isPlayerAttacker);
            // The timer is filled immediately from the delegate stored just above.
            _shipBattlePanel.updateTimer(_getTimeLeft());
        }

        public void updateClanInfo(bool isPlayerAttacker, GOClanInfo friendClan, GOClanInfo foeClan)
        {
            _shipBattlePanel.updateData(isPlayerAttacker, friendClan, foeClan);
            // Clearing first stops repeated calls from stacking handlers; the new handler captures
            // this call's clan data but reads time left and counts when clicked.
            _openStat.onClick.RemoveAllListeners();
            _openStat.onClick.AddListener(() => 
            {
                GameGUI.Windows.ClanWarStatPresenter stat = Core.IoCUtility
                        .instantiateWithDependencies<GameGUI.Windows.ClanWarStatPresenter>((Core.IIoC)(TheGame.ioc));
                stat.init(isPlayerAttacker, friendClan, foeClan, _getTimeLeft(), _currentFriendCount, _currentFoeCount);
            });
        }

        public void updateUsersCount(int friendCount, int foeCount)
        {
            _currentFriendCount = friendCount;
            _currentFoeCount = foeCount;
            _shipBattlePanel.updatePlayersCount(_currentFriendCount, _currentFoeCount);
        }

        
        public void initLables(Dictionary<string, Transform> ships, bool isFriend)
        {
            _myId = _playerState.instance.id;
            
            // Ids that already have a label are skipped, so a second call keeps the first label
            // and its friend flag.
            foreach (string userId in ships.Keys)
            {
                if (!_labels.ContainsKey(userId))
                {
                    ShipBattleLabel l = createLabel(ships[userId].gameObject);
                    l.initSimpleLbl(userId, isFriend);

                    _labels.Add(userId, new ShipRealtionLabel(ships[userId].gameObject, l));
                }

                // The own-ship pointer is hidden once the player's own ship is among the labelled
                // ships.
                if (userId == _myId)
                {
                    _myShipPointer.gameObject.SetActive(false);
                }
            }
        }

        public void changeStateOnMatch(string userId1, Transform ship1, string userId2, Transform ship2, string attackerId, Transform point, Action onClick)
        {
            // Ships not labelled yet get a simple label marked as not friendly before the match
            // label is made.
            if (!_labels.ContainsKey(userId1))
            {
                ShipBattleLabel l1 = createLabel(ship1.gameObject);
                l1.initSimpleLbl(userId1, false);
                _labels.Add(userId1, new ShipRealtionLabel(ship1.gameObject, l1));
            }
            
            if (!_labels.ContainsKey(userId2))
            {
                ShipBattleLabel l1 = createLabel(ship2.gameObject);
                l1.initSimpleLbl(userId2, false);
                _labels.Add(userId2, new ShipRealtionLabel(ship2.gameObject, l1));
            }

            // The match label is attached to the given point, registered, initialised with both
            // ids and the attacker, and kept hidden until activateMatchLabel.
            ShipBattleLabel label = createLabel(point.gameObject, true);
            _matchLabels.Add(new MatchShipRealtionLabel(userId1, userId2, label));
            label.initMatchLbl(userId1, userId2, attackerId, onClick);
            label.chageMatchLblActive(false, 0);
        }

        public void activateMatchLabel(string userId, int timerLeft = -1, int timerDuration = -1)
        {
            // Example: with an entry (A, B), activateMatchLabel("B", 5, 30) hides the simple
            // labels of A and B, shows the match label and sets its timer to 5 of 30.
            MatchShipRealtionLabel label = _matchLabels.FirstOrDefault(x => x.userId1 == userId || x.userId2 == userId);
            if (label != null)
            {
                if (_labels.ContainsKey(label.userId1)) _labels[label.userId1].label.simpleLblActive = false;
                if (_labels.ContainsKey(label.userId2)) _labels[label.userId2].label.simpleLblActive = false;
                label.label.chageMatchLblActive(true);
                    
                // -1 is the default for both timer arguments; the timer is set only when both are
                // given.
                if (timerLeft != -1 && timerDuration != -1)
                {
                    label.label.setTimer(timerLeft, timerDuration);
                } 
            }
        }

        public void afterShipBattleFinished(string looserId)
        {
            MatchShipRealtionLabel label = _matchLabels.FirstOrDefault(x => x.userId2 == looserId || x.userId1 == looserId);
            if (label == null)
                return;
            
            // The winner is the other id in the pair: for (A, B) with loser B, the winner is A,
            // whose simple label is shown again while B's stays hidden.
            string winnerId = label.userId1 == looserId ? label.userId2 : label.userId1;
            
            label.label.chageMatchLblActive(false);
            _matchLabels.Remove(label);

            if (_labels.ContainsKey(looserId)) _labels[looserId].label.simpleLblActive = false;
            if (_labels.ContainsKey(winnerId)) _labels[winnerId].label.simpleLblActive = true;
            
            // When the player lost, the own-ship pointer is hidden.
            if (looserId == _myId)
            {
                _myShipPointer.gameObject.SetActive(false);    
            }
        }

        public void afterShipBattleCancel(string attackerId, string defenderId)
        {
            // Found by attacker id only; on cancel both users' simple labels are turned back on.
            MatchShipRealtionLabel label = _matchLabels.FirstOrDefault(x => x.userId1 == attackerId || x.userId2 == attackerId);
            if (label == null)
                return;
            label.label.chageMatchLblActive(false);
            _matchLabels.Remove(label);

            if (_labels.ContainsKey(attackerId)) _labels[attackerId].label.simpleLblActive = true;
            if (_labels.ContainsKey(defenderId)) _labels[defenderId].label.simpleLblActive = true;
        }

        private ShipBattleLabel createLabel(GameObject point, bool isMatch = false)
        {
            // Returns null when the object has no SceneObject; otherwise it flags that object as a
            // clan ship or as a match point.
            SceneObject o = point.GetComponent<SceneObject>();
            if (o == null)
                return null;

            if (!isMatch)
                o.isClanShip = true;
            else
                o.isMatchPoint = true;
            
            ShipBattleLabel label = null;
            label = Instantiate(_shipLabelPrefab);
            label.name = point.name;
            label.transform.SetParent(SceneObjects.LabelsContainer.instance);
            label.transform.localScale = Vector3.one;
            // The label starts at a local x of -20000 instead of the container origin.
            label.transform.localPosition = new Vector3(-20000, 0, 0);
            label.init(o);

            // Each change in label visibility raises otherui_refreshed so other UI can react.
            label.onVisibleChange += () =>
            {
                _eventDispatcher.instance.executeEvent("otherui_refreshed", null);
            };

            return label;
        }
    }
}
