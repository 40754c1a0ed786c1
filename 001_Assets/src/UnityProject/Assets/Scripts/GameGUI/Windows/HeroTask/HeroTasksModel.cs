/*
 * Keeps a list of hero task wrappers built from the player state under "hero_tasks" and sends the
 * run, claim and skip requests for those tasks to the server. A change to that state path marks
 * the wrappers stale and raises onHeroTasksChanged. The list is rebuilt lazily the next time tasks
 * is read. HeroTasksModelReg registers the model under IHeroTasksModel.
 */
using System.Collections.Generic;
using Core;
using Data.Server;
using Data.Server.Game;
using Game;
using Common;
using Data.GameObjects;
using Game.Auxiliary;
using Server;

namespace GameGUI.Windows.HeroTask {
    #region interface
    public interface IHeroTasksModel : System.IDisposable{
        event System.Action onHeroTasksChanged;

        List<HeroTaskWrapper> tasks { get; }
        void cleanOldTasks();

        void start(string id, List<string> team);
        void claim(string id, System.Action<RecompenseHelper> onDone);
        void skip(string id);
    }

    public class HeroTasksModelReg : IServiceInitializer{
        public void registerServices(IIoC ioc){
            ioc.register<IHeroTasksModel, HeroTasksModel>();
        }
    }
    #endregion
    /// <summary>
    /// Tracks progress and state of hero tasks stored under the "hero_tasks" player state key.
    /// </summary>
    public class HeroTasksModel : ServerModel, IHeroTasksModel{
        #region logging
        private const string LogTag = "HeroTasksModel";
        #endregion

        public const string HeroTasksPath = "hero_tasks";
        List<HeroTaskWrapper> _tasks;
        readonly ILog _log;
        readonly IPlayerState _playerState;
        /// <summary>
        /// Set to false by a state change or cleanOldTasks, and set to true only after a rebuild
        /// that found active tasks.
        /// </summary>
        bool _wrappersSynced;

        public HeroTasksModel(ILog log, IServer server, IPlayerState playerState) : base(log, server, true){
            _log = log;
            _playerState = playerState;

            // Starts watching the state path; Dispose cancels the same handler.
            stateChangeTrack(HeroTasksPath, onHeroTasksChangedHandler);
        }


        public event System.Action onHeroTasksChanged;


        public List<HeroTaskWrapper> tasks{
            get{
                validateWrappers();
                return _tasks;
            }
        }


        public override void Dispose() {
            stateChangeTrackCancel(HeroTasksPath, onHeroTasksChangedHandler);
            base.Dispose();
        }


        /// <summary>
        /// The current list is cleared in place, so callers holding it see it empty, and the next
        /// read of tasks builds a new list.
        /// </summary>
        public void cleanOldTasks() {
            _wrappersSynced = false;
            _tasks?.Clear();
        }

        public void start(string id, List<string> team) {
            _server.sendMessage(new SMHeroTaskRun(id, team));
        }


        public void claim(string id, System.Action<RecompenseHelper> onDone){
            // The reward is read from the reply's "hero_task_claim_rewards" event and handed to
            // onDone.
            _server.sendMessage(new SMHeroTaskClaim(id), answer => { onDone(ServerMessageUtility.rewardFromUser(ServerMessageUtility.getUserFromEvents(answer.eventList, "hero_task_claim_rewards"))); });
        }


        public void skip(string id){
            _server.sendMessage(new SMHeroTaskSkip(id));
        }


        void onHeroTasksChangedHandler(string command, Dictionary<string, object> message){
            _wrappersSynced = false;
            onHeroTasksChanged?.Invoke();
        }


        void validateWrappers(){
            if (!_wrappersSynced)
                collectTasks();
        }

        /// <summary>
        /// A new list is created on every rebuild, so lists returned earlier are not updated. When
        /// hero_tasks or its active map is missing, the list stays empty and the synced flag stays
        /// false, so each read of tasks tries the rebuild again.
        /// </summary>
        void collectTasks(){
            _tasks = new List<HeroTaskWrapper>();
            if (_playerState.state.hero_tasks == null || _playerState.state.hero_tasks.active == null)
                return;
            foreach (var taskPair in _playerState.state.hero_tasks.active) {
                var data = taskPair.Value;
                var runTeam = playerHeroesById(data.run_team);
                _tasks.Add(new HeroTaskWrapper(taskPair.Key, data, runTeam));
            }
            _wrappersSynced = true;
            _log.LogFormat(LogTag, "collected tasks: {0}", Utils.enumerableToString(_tasks, item => item.id));
        }

        /// <summary>
        /// Returns null for a null or empty team. Unknown ids are logged and skipped, so ["a","b"]
        /// with "b" missing yields only hero "a".
        /// </summary>
        List<PlayerHero> playerHeroesById(List<string> run_team){
            if (run_team == null || run_team.Count == 0)
                return null;

            // get heroes by ids
            var heroList = new List<PlayerHero>();
            var byId = _playerState.state.heroes.by_id;
            for (var i = 0; i < run_team.Count; i++){
                var id = run_team[i];
                PlayerHero hero;
                if (byId.TryGetValue(id, out hero))
                    heroList.Add(hero);
                else
                    _log.LogErrorFormat(LogTag, "couldn't get hero by id'{0}'", id);
            }
            return heroList;
        }
    }
}
