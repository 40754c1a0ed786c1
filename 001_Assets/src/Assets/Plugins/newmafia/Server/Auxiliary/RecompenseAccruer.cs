/*
 * Tracks rewards the server has granted but the UI has not yet shown, so the experience and wealth
 * reported to listeners can lag the real player state by the pending amount. Rewards become
 * handles in one of two ways. Responses sent through sendWithDeferredAccrue become
 * RecompenseHandle entries when they hold claimable rewards, and "level_up" messages become
 * LevelUpHandle entries. Disposing a handle removes it from its ListMonitor, which calls
 * onHandleRemoved and raises change events for the amount it revealed. State-path trackers mark
 * stat changes and collect newly added boosters, and each server dispatch then opens those
 * boosters, raises any remaining change events and queues finished region-completion quests
 * separately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Common;
using Core;
using Data.Server;
using GameGUI;
using GameGUI.Screens;
using UnityEngine;
using Data.GameObjects;
using Game;
using Game.Auxiliary;
using Game.MapObjects.Library;
using Game.Store;
using Game.Quest;
using Game.Inventory;

namespace Server.Auxiliary
{
	/// <summary>
	/// Аккумулирует полученные пользователем награды
	/// </summary>
    public class RecompenseAccruer : ServerModel, IRecompenseAccruer
    {
        /// <summary>
        /// Booster templates, looked up once per booster unit in processBoosters to choose between
        /// opening it through the screen model and taking its wrapper directly.
        /// </summary>
        private readonly LazyInjection<ISimpleLibrary<Booster>> _boosterLibrary = new LazyInjection<ISimpleLibrary<Booster>>();
        private const string LogTag = "RecompenseAccruer";
        private const string ExpPath = "exp";
        private const string WealthPath = "wealth";
		private const string QuestsCurrentPath = "quests.current";
        private const string BoosterInventoryPath = "inventory.by_type.booster";

        private readonly IEventDispatcher _eventDispatcher;
        private readonly IClientWithUI _clientWithUI;
        private readonly IGameEffects _gameEffects;
        private readonly IPlayerState _playerState;
        private readonly IQuestsModel _questModel;
        private readonly ILog _log;
        private readonly IBoosterScreenModel _boosterScreenModel;

        /// <summary>
        /// Handles from deferred responses; their rewards count toward totalPending until each is
        /// disposed.
        /// </summary>
        private ListMonitor<RecompenseHandle> _messageHandlers;
        /// <summary>
        /// Level-up handles, kept sorted by playerLevelReceived in ascending order.
        /// </summary>
        private ListMonitor<LevelUpHandle> _levelUpHandlers;
        /// <summary>
        /// complete_quest ids of the region templates, filled once at construction and matched
        /// against quest-state changes.
        /// </summary>
        private readonly List<string> _regionCompletionQuests = new List<string>();
        /// <summary>
        /// True while a booster batch is being opened; cleared once every unit in the batch has
        /// produced a wrapper or failed.
        /// </summary>
        private bool _isOpeningBoosters;
        private bool _statsNeedUpdate;
        /// <summary>
        /// Set when a booster batch starts and cleared only after the next server dispatch, so at
        /// most one batch can start between dispatches.
        /// </summary>
        private bool _blockProcessTillMessageDispatch;

        /// <summary>
        /// Experience and wealth as last reported to listeners, that is, real state minus pending
        /// rewards; checkExpAndWealthChanged compares against these values.
        /// </summary>
        private long _expWas;
        private PlayerWealth _wealthWas;

        public event Action onLevelUp;
        public event Action onRegionCompleted;
        public event Action<long, long> onExperienceChanged;
        public event Action<PlayerWealth, PlayerWealth> onRecompenseChanged;

        /// <summary>
        /// Sum of the rewards of every registered handle in both lists; refreshTotalPending
        /// rebuilds it from scratch rather than updating it step by step.
        /// </summary>
        public RecompenseHelper totalPending { get; private set; }

        public Queue<LevelUpHandle> levelUpHandlers
        {
            // Returns a copy in level order, so dequeuing from it leaves the handles registered;
            // only disposing a handle removes it.
            get { return new Queue<LevelUpHandle>(_levelUpHandlers); }
        }

        /// <summary>
        /// Booster wrappers from the latest deferred response, or null when no batch was opened.
        /// This is the shared _processedBoosters list, which the next batch clears.
        /// </summary>
        public List<BoosterWrapper> boosterHandlers { get; private set; }
        /// <summary>
        /// Finished region-completion quests waiting to be shown; onCurrentQuestsChanged adds a
        /// quest id only while it is not already in this queue.
        /// </summary>
        public Queue<QuestWrapper> regionCompletionHandlers { get; private set; }

        private List<BoosterWrapper> _processedBoosters = new List<BoosterWrapper>();
        /// <summary>
        /// Booster ids and counts added to inventory since the last dispatch;
        /// onBoosterInventoryAfter fills it and processNewBoosters empties it.
        /// </summary>
        private Dictionary<string, int> _newBoostersDictionary = new Dictionary<string, int>();

        public RecompenseAccruer( ILog log, IQuestsModel questModel, IServer server, IEventDispatcher eventDispatcher, IBoosterScreenModel boosterScreenModel, IClientWithUI clientWithUI,
			IGameEffects gameEffects, IPlayerState playerState, ISimpleLibrary<RegionTemplate> regionLibrary) : base(log, server, false)
        {
            _eventDispatcher = eventDispatcher;
            _boosterScreenModel = boosterScreenModel;
            _clientWithUI = clientWithUI;
            _gameEffects = gameEffects;
            _playerState = playerState;
            _questModel = questModel;
            _log = log;
            totalPending = new RecompenseHelper();
			// The region quest list has to exist before the initial onCurrentQuestsChanged call at
			// the end of the constructor.
			fillRegionCompletionQuests(regionLibrary);

            var handlers = new List<RecompenseHandle>();
            // Both monitors report removals to onHandleRemoved, so disposing either kind of handle
            // updates the reported stats.
            _messageHandlers = new ListMonitor<RecompenseHandle>(_log, onHandleRemoved, handlers);

            var levelupHandlers = new List<LevelUpHandle>();
            _levelUpHandlers = new ListMonitor<LevelUpHandle>(_log, onHandleRemoved, levelupHandlers);

            regionCompletionHandlers = new Queue<QuestWrapper>();

            _server.onDispatched += onServerMessageDispatched;

            // No handles exist yet, so pending is zero and the baselines equal the raw state.
            _expWas = _playerState.state.exp;
            _wealthWas = _playerState.state.wealth;

            stateChangeTrack(ExpPath, onExpChanged);
            stateChangeTrack(WealthPath, onWealthChanged);
			stateChangeTrack(QuestsCurrentPath, onCurrentQuestsChanged);
            stateChangeTrack(BoosterInventoryPath, onBoosterInventoryAfter);

			// Feeds the quests already current at startup through the change handler, so region
			// quests finished before construction are queued too.
			onCurrentQuestsChanged( null, _playerState.stateRaw.firstByPath<Dictionary<string,object>>(QuestsCurrentPath) );
        }

        public override void Dispose()
        {
            // Unsubscribes every handler the constructor registered before the base disposal runs.
            _server.onDispatched -= onServerMessageDispatched;
            stateChangeTrackCancel(ExpPath, onExpChanged);
            stateChangeTrackCancel(WealthPath, onWealthChanged);
            stateChangeTrackCancel(QuestsCurrentPath, onCurrentQuestsChanged);
            stateChangeTrackCancel(BoosterInventoryPath, onBoosterInventoryAfter);

            base.Dispose();
        }

		[ServerMessageHandler("level_up")]
        private void levelUpReceiver(Dictionary<string,object> serverMessage)
		{
			// The reward is read from the user object in the message, and the level stored is
			// whatever the player state holds when this runs.
			var levelRecompense = new LevelUpHandle(_levelUpHandlers, _playerState.state.level, serverMessage.getUserFromEvent().rewardFromUser());
            _levelUpHandlers.Add(levelRecompense);
            // Re-sorting after each add keeps the list ordered by level no matter the order in
            // which messages are handled.
            _levelUpHandlers.target.Sort((handle1, handle2) => handle1.playerLevelReceived.CompareTo(handle2.playerLevelReceived));
            _log.LogFormat(LogTag,"level received '{0}' and enqueued", levelRecompense.playerLevelReceived);

		    if (onLevelUp != null)
		        onLevelUp();

		    _eventDispatcher.executeEvent("level_up", _playerState.state.level);
        }

		/// <summary>
		/// ListMonitor.Remove calls this after the handle has already left its list, so the
		/// refreshed sum excludes it; adding the handle's reward back gives the pending amount
		/// before removal. Example: exp 1000, remaining pending 200, removed handle 50 gives before
		/// 1000-250=750 and after 800, so listeners get (750, 800).
		/// </summary>
		void onHandleRemoved(IRecompenseHandle handle)
		{
            refreshTotalPending();

            var wasPending = totalPending + handle.recompense;
            var wealthBefore = _playerState.state.wealth.minus(wasPending);
            var expBefore = _playerState.state.exp - wasPending.exp;

		    var wealhtAfter = _playerState.state.wealth.minus(totalPending);
            var expAfter = _playerState.state.exp - totalPending.exp;
		    
            if (wealthBefore != wealhtAfter && onRecompenseChanged != null)
                onRecompenseChanged(wealthBefore, wealhtAfter);

            if (expBefore != expAfter && onExperienceChanged != null)
            {
                onExperienceChanged(expBefore, expAfter);
                // Only the experience baseline moves here; _wealthWas keeps its earlier value.
                _expWas = expAfter;
            }
		}

        /// <summary>
        /// totalPending is not refreshed here, so the baseline uses the sum from the last refresh;
        /// the check at dispatch time recomputes it.
        /// </summary>
        void onExpChanged( string path, Dictionary<string,object> message )
        {
            if( totalPending == null )
            {
                _log.LogError( LogTag, "tell Sam: totalPending == null" );
                return;
            }
            
            _expWas = _playerState.state.exp - totalPending.exp;
            _statsNeedUpdate = true;
        }

        void onWealthChanged( string path, Dictionary<string,object> message )
        {
            _wealthWas = _playerState.state.wealth.minus( totalPending );
            _statsNeedUpdate = true;
        }

		/// <summary>
		/// Each key carries a merge command and a field name, and removals are ignored. The break
		/// below means at most one region completion is queued per call.
		/// </summary>
		void onCurrentQuestsChanged( string command, Dictionary<string, object> message )
		{
			if( message == null )
				return;

			foreach( var obj in message )
			{
				if( obj.Key.getMergeCommand() == MergeObject.MergeCommand.Remove )
				    continue;

			    var updatedQuestId = obj.Key.getFieldName();
                // Ordinal comparison, so quest ids must match exactly, including case.
                var completionQuestId = _regionCompletionQuests.Find((item) => string.CompareOrdinal(item, updatedQuestId) == 0);
			    if (completionQuestId != null && !(regionCompletionHandlers.has(wrapper => wrapper.template.id == completionQuestId)))
			    {//we found unhandled region completion quest
			        var wrapper = _questModel.wrapQuest(completionQuestId);
                    // A region quest that is current but unfinished is skipped, and it can be
                    // queued by a later change.
                    if (!wrapper.isFinished)
					    continue;

                    regionCompletionHandlers.Enqueue(wrapper);
			        _log.LogFormat(LogTag, "region completion quest '{0}' enqueued", updatedQuestId);

					if( onRegionCompleted != null )
						onRegionCompleted();

                    break;
			    }
			}
		}
		
		/// <summary>
		/// Runs on every server dispatch but works only if an exp or wealth tracker fired since the
		/// last run; it compares the baselines with state minus freshly summed pending and reports
		/// each difference once.
		/// </summary>
		void checkExpAndWealthChanged()
		{
            if( _statsNeedUpdate == false )
                return;

            refreshTotalPending();

            var wealthAfter = _playerState.state.wealth.minus(totalPending);
            var expAfter = _playerState.state.exp - totalPending.exp;

		    // A null wealth baseline suppresses the wealth event; the baseline then stays null
		    // until onWealthChanged sets it.
		    if (_wealthWas != null && _wealthWas != wealthAfter && onRecompenseChanged != null)
            {
                onRecompenseChanged(_wealthWas, wealthAfter);
                _wealthWas = wealthAfter;
            }

            if (_expWas != expAfter && onExperienceChanged != null)
            {
                onExperienceChanged(_expWas, expAfter);
                _expWas = expAfter;
            }

            _statsNeedUpdate = false;
		}

        public void sendWithDeferredAccrue(SMBase message, Action<RecompenseHandle> onDone, Action<string> onError = null, bool filterResponse = true)
        {
            // Adapts the simpler callback by dropping the raw user message.
            sendWithDeferredAccrue(message, (userMessage, handle) => onDone(handle), onError, filterResponse);
        }

        public void sendWithDeferredAccrue(SMBase message, Action<Dictionary<string, object>, RecompenseHandle> onDone, Action<string> onError, bool filterResponse = true)
        {
            _log.LogFormat(LogTag, "handle asked for '{0}'", message.name);
            // Appends a booster-screen input unblock to the caller's error handler, so a failed
            // request releases that block.
            onError += (x) => _gameEffects.unblockInput(BlockSender.BoosterScreen);
            _clientWithUI.sendWithUIBlock(message,  (commandName, userMessage) => parseDeferredRecompense(userMessage, onDone), onError, filterResponse);
        }

        private void parseDeferredRecompense(Dictionary<string, object> userMessage, Action<Dictionary<string, object>, RecompenseHandle> onDone)
        {
            // The handle always reaches the caller, but it is registered only when its reward has
            // something claimable; disposing an unregistered handle changes no totals and raises
            // no events.
            var handle = new RecompenseHandle(_messageHandlers, userMessage.rewardFromUser());
            if ( handle.recompense.getInfo().hasClaimable )
                _messageHandlers.Add(handle);
            
            // onDone is delayed until boosters in the reward have been processed.
            processBoosters(userMessage, handle, onDone);
        }
        
        private void refreshTotalPending()
        {
            // Rebuilt from zero so that disposed handles drop out of the sum.
            totalPending = new RecompenseHelper();

            foreach (var handler in _messageHandlers)
                totalPending += handler.recompense;

            foreach (var handler in _levelUpHandlers)
                totalPending += handler.recompense;
        }

        private void processBoosters(Dictionary<string, object> userMessage, RecompenseHandle handle, Action<Dictionary<string, object>, RecompenseHandle> onDone)
        {
            // Runs the batch on the reward's inventory and then hands the caller the handle
            // together with the booster result, which may be null.
            processBoosters(handle.recompense.inventory, boosters =>
            {
                boosterHandlers = boosters;
                _log.LogFormat(LogTag, "handle is ready with '{1}' boosters found and rewards: {0}",
                    handle.recompense, (boosters != null) ? boosters.Count : 0);
                onDone(userMessage, handle);
            });
        }

        /// <summary>
        /// Expands the inventory into one open per booster unit and calls onDone once with the
        /// collected wrappers. onDone gets null when a batch is already running, when the dispatch
        /// block is set, or when no entry has a positive count.
        /// </summary>
        private void processBoosters(Dictionary<string, int> inventory, Action<List<BoosterWrapper>> onDone = null)
        {
            if (_isOpeningBoosters || _blockProcessTillMessageDispatch)
            {
                if (onDone != null)
                    onDone(null);

                return;
            }

            var booster = findPositiveCountBoosters(inventory);
            if( booster == null || booster.Count == 0) 
            {
                if (onDone != null)
                    onDone(null);

                return;
            }

            // Total units expected. Error callbacks lower it so that failures still let the batch
            // finish. Example: 3 units with one failure means the total drops to 2, and onDone
            // fires when the second wrapper arrives.
            var totalBoosterCount = 0;

            foreach(var b in booster) 
            {
                totalBoosterCount += b.count;
            }

            // The booster-screen input block is set here; nothing in this method releases it.
            _gameEffects.blockInput( true, null, BlockSender.BoosterScreen );
            _isOpeningBoosters = true;
            _blockProcessTillMessageDispatch = true;
            // Reuses the shared list, emptying the one handed out by the previous batch.
            _processedBoosters.Clear();


            // True when the global flag is not set.
            bool boosters_open_after_tutorial = !_playerState.state.getGlobalFlag(GlobalFlags.boosters_open_after_tutorial);
            
            foreach(var b in booster) 
            {
                for(int i = 0; i < b.count; i++)
                {
                    var boost = _boosterLibrary.instance.itemById(b.id);

                    // Opens asynchronously when the template is missing, is not a hero booster, or
                    // the global flag is unset; a hero booster with the flag set takes its wrapper
                    // directly.
                    if ((boost == null) || boost.type != BoosterTypes.hero || boosters_open_after_tutorial)
                    {
                        _boosterScreenModel.openBooster(b.id, (o) =>{
                            _processedBoosters.Add(o);
                            if( _processedBoosters.Count == totalBoosterCount )
                            {
                                _isOpeningBoosters = false;

                                if (onDone != null)
                                {
                                    onDone(_processedBoosters);
                                }
                            }
                        }, (error) =>{
                            // Lowers the count before comparing, so if every open fails the total
                            // reaches zero and onDone receives an empty list.
                            totalBoosterCount --;
                            _log.LogError(LogTag, error);

                            if( _processedBoosters.Count == totalBoosterCount )
                            {
                                _isOpeningBoosters = false;
                                
                                if (onDone != null)
                                {
                                    onDone(_processedBoosters);
                                }
                            }
                        });
                    }
                    else
                    {
                        // Synchronous path; if every unit takes it, onDone runs before this method
                        // returns.
                        var wrapper = _boosterScreenModel.getBoosterWrapper(b.id);
                        _processedBoosters.Add(wrapper);
                        
                        if( _processedBoosters.Count == totalBoosterCount )
                        {
                            _isOpeningBoosters = false;
                                
                            if (onDone != null)
                            {
                                onDone(_processedBoosters);
                            }
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// Records only keys whose merge command is Add, overwriting any earlier count for the same
        /// id; the value is unboxed to int.
        /// </summary>
        private void onBoosterInventoryAfter( string path, Dictionary<string,object> state )
        {
            foreach( var obj in state )
            {
                var command = obj.Key.getMergeCommand();
                if( command == MergeObject.MergeCommand.Add )
                {
                    var boosterId = obj.Key.getFieldName();
                    _newBoostersDictionary[boosterId] = (int)obj.Value;
                }
            }
        }
        
        /// <summary>
        /// New inventory boosters are processed while _blockProcessTillMessageDispatch may still be
        /// set by a batch started since the previous dispatch; in that case processBoosters returns
        /// null and those boosters are not opened a second time. The flag is cleared last.
        /// </summary>
        private void onServerMessageDispatched()
        {
            processNewBoosters();
            checkExpAndWealthChanged();
            _blockProcessTillMessageDispatch = false;
        }

        private void processNewBoosters()
        {
            if(_newBoostersDictionary.Count == 0)
                return;
            
            // processBoosters reads the dictionary synchronously before any asynchronous open, so
            // clearing it right after this call is fine.
            processBoosters(_newBoostersDictionary,
            boosters =>
            {
                if (boosters != null && boosters.Count > 0)
                {
                    // The waiter is created through the IoC container and given the opened
                    // wrappers to show.
                    var waiter = TheGame.ioc.instantiateWithDependencies<BoosterScreenWaiter>();
                    waiter.init(boosters);
                }
            });
            
            _newBoostersDictionary.Clear();
        }

        /// <summary>
        /// Returns null for null or empty input, and an empty list when every count is below one.
        /// </summary>
        private List<InventoryItemWrapper> findPositiveCountBoosters(Dictionary<string, int> boosters)
        {
            if(boosters == null || boosters.Count == 0)
                return null;

            var boosterList = new List<InventoryItemWrapper>();

            foreach(var v in boosters) 
            {
                if(v.Value < 1)
                    continue;

                var iiw = new InventoryItemWrapper
                {
                    id = v.Key, //Booster name
                    count = v.Value //Booster count
                };
                boosterList.Add(iiw);
            }

            return boosterList;
        }

		void fillRegionCompletionQuests( ISimpleLibrary<RegionTemplate> regionLibrary )
		{
            for (var i = 0; i < regionLibrary.keys.Count; i++)
            {
				var id = regionLibrary.keys[i];
				var region = regionLibrary.itemById(id);
                // addNotNull skips regions that have no complete_quest.
                _regionCompletionQuests.addNotNull(region.complete_quest);
            }
		}

        /// <summary>
        /// Wraps a list, logging adds and reporting removals. The callback fires only when the item
        /// was actually present, so disposing a handle twice triggers it once. target is public,
        /// which is how levelUpReceiver sorts it in place.
        /// </summary>
        public class ListMonitor<T> : IEnumerable<T> where T : IRecompenseHandle
        {
            private readonly ILog _log;
            private readonly Action<T> _onRemoved;
            public readonly List<T> target;

            public ListMonitor(ILog log, Action<T> onRemoved, List<T> target)
            {
                _log = log;
                _onRemoved = onRemoved;
                this.target = target;
            }

            public IEnumerator<T> GetEnumerator()
            {
                return target.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Add(T item)
            {
                target.Add(item);
                _log.LogFormat(LogTag, "registered handle with rewards: {0}", item.recompense);
            }

            public void Remove(T item)
            {
                if (!target.Remove(item))
                    return;

                if (_onRemoved != null)
                    _onRemoved(item);
                _log.LogFormat(LogTag, "removed handle with rewards: {0}", item.recompense);
            }
        }
    }

    /// <summary>
    /// Reward from one deferred response. The caller disposes the handle once the reward has been
    /// shown, which drops it from pending and lets onHandleRemoved report the revealed amount.
    /// </summary>
    public class RecompenseHandle : IRecompenseHandle
    {
        private readonly RecompenseAccruer.ListMonitor<RecompenseHandle> _handlers;

        public RecompenseHandle(RecompenseAccruer.ListMonitor<RecompenseHandle> handlers, RecompenseHelper recompense)
        {
            _handlers = handlers;
            this.recompense = recompense;
        }

        public RecompenseHelper recompense { get; private set; }

        public bool disposed { get; private set; }

        public void appendRecompense(RecompenseHelper recompense)
        {
            // totalPending sees the added reward only at its next refresh; the append itself
            // raises no change event.
            this.recompense += recompense;
        }

        public void Dispose()
        {
            // Marked disposed even when the handle was never registered.
            disposed = true;
            _handlers.Remove(this);
        }
    }

    /// <summary>
    /// Reward for one level-up, released from pending by Dispose.
    /// </summary>
    public class LevelUpHandle : IRecompenseHandle
    {
        private readonly RecompenseAccruer.ListMonitor<LevelUpHandle> _handlers;

        public LevelUpHandle(RecompenseAccruer.ListMonitor<LevelUpHandle> handlers, int playerLevelReceived, RecompenseHelper recompense)
        {
            _handlers = handlers;
            this.playerLevelReceived = playerLevelReceived;
            this.recompense = recompense;
        }

        public int playerLevelReceived { get; private set; }

        public RecompenseHelper recompense { get; private set; }

        public void Dispose()
        {
            _handlers.Remove(this);
        }
    }
}
