/*
 * Runs the hero tasks window. The constructor loads the list window, wires its events to model
 * calls, subscribes to model task changes and shows the window. Each task change rebuilds
 * scheduler timers that drop running tasks from the list 300 seconds before they end, refreshes
 * the view and closes any open prepare window. A lazily created battle prepare model is reused
 * across prepare windows, with its inventory filtered by tab and by the task's team requirements.
 * Closing the list window clears the timers, unsubscribes from the model and disposes the prepare
 * model.
 */
using System.Collections.Generic;
using Data.GameObjects;
using Game.Auxiliary;
using Game.Notifications;
using GameGUI.Notification;
using Server;
using UnityEngine;

namespace GameGUI.Windows.HeroTask
{
    public class HeroTasksPresenter
    {
        private const string LogTag = nameof(HeroTasksPresenter);

        private readonly ILog _log;
        private readonly IScheduler _scheduler;
        private readonly IGUIManager _guiManager;
        private readonly IServerTime _serverTime;
        private readonly IHeroTasksModel _model;
        private readonly IHeroTasksList _view;
        private IBattlePrepareModel _prepareModel;
        private readonly ISmartFactory<IBattlePrepareModel> _prepareModelFactory;
        /// <summary>
        /// Handles for pending early removals. They are removed from the scheduler on every rebuild
        /// and on dispose, so no old timer fires removeTask after the task list has been replaced.
        /// </summary>
        private readonly List<ISchedulerTask> _preliminaryEndTasks = new List<ISchedulerTask>();

        public HeroTasksPresenter(ILog log, IScheduler scheduler, IGUIManager guiManager, IServerTime serverTime,
            IHeroTasksModel model, ISmartFactory<IBattlePrepareModel> prepareModelFactory,
            IGUINotificationAggregator notificationAggregator,IGameNotifications gameNotifications)
        {
            _log = log;
            _scheduler = scheduler;
            _guiManager = guiManager;
            _serverTime = serverTime;
            _model = model;
            _prepareModelFactory = prepareModelFactory;

            _view = _guiManager.loadWindow<HeroTasksListWindow>();
            _view.onPrepare += showPrepare;
            // Claims by task id, then shows the reward animation from the claim button's position
            // once the model calls back.
            _view.onClaim += item => _model.claim(item.data.id, r =>
            {
                RewardBlender.load().showUI(item.claimButtonPosition, r);
            });
            _view.onSkipProgress += onSkipProgress;
            // Closing runs two handlers: cleanup, then marking new-task notifications as seen.
            _view.onClosed += _ => Dispose();
            
            _view.onClosed += _ => notificationAggregator.seenNotifications(NotificationType.HeroTaskNew);
 
            _model.onHeroTasksChanged += onHeroTasksChanged;

            // Called once before show, so the list and its timers are ready when the window
            // appears.
            onHeroTasksChanged();

            _view.show();
        }

        private void Dispose()
        {
            clearPreliminaryEndTasks();
            _model.onHeroTasksChanged -= onHeroTasksChanged;
            if (_prepareModel != null)
            {
                _prepareModel.Dispose();
            }
        }

        private void onHeroTasksChanged()
        {
            clearPreliminaryEndTasks();
            createPreliminaryEndTasks();
            _view.replace(_model.tasks);
            // Releases the input block that the attack handler sets, once the model reports the
            // started task.
            TheGame.ioc.getClass<IGameEffects>().unblockInput(BlockSender.Task);
            // Stays null until showPrepare has run once.
            if (_prepareView != null)
            {
                _prepareView.close(true, true);
            }
        }

        private IHeroTaskPrepare _prepareView;

        private void showPrepare(HeroTaskItem taskItem)
        {
            var wrapper = taskItem.data;

            // Reuses one prepare model across prepare windows and creates it only on first use.
            _prepareModel = _prepareModel ?? _prepareModelFactory.create() as IBattlePrepareModel;
            // Clears the team before each opening, so a new task starts with no heroes picked.
            _prepareModel.teamHeroesModel.replace(null);
            _prepareModel.teamHeroesModel.refresh(false);
            
            _prepareView = _guiManager.loadWindow<HeroTaskPrepareWindow>();
            _prepareView.update(wrapper);
            
            // The filter reads _prepareView.currentTab each time it runs, so it uses the window's
            // tab at that moment.
            _prepareModel.inventoryHeroesModel.filter(playerHero => meetsTabAndRequirement(_prepareView.currentTab, playerHero, wrapper.data));
            _prepareModel.inventoryHeroesModel.refresh(false);

            _prepareView.onAttack += () =>
            {
                // Blocks input until the task change arrives and unblocks it.
                TheGame.ioc.getClass<IGameEffects>().blockInput(false, true, BlockSender.Task);
                _model.start(wrapper.id,
                    _prepareModel.teamHeroesModel.current.ConvertAll(hero => hero.id));
            };
            _prepareView.onHeroAdd += id =>
            {
                _prepareModel.swapHeroes(null, id);
            };
            _prepareView.onHeroRemove += _prepareModel.removeTeamHero;

            _prepareView.setModels(taskItem.requirementModel, _prepareModel.teamHeroesModel, _prepareModel.inventoryHeroesModel);
            _prepareView.show();
        }

        /// <summary>
        /// A hero passes only if its effectiveness matches the tab: the Effective tab needs
        /// effective heroes, and any other tab needs non-effective ones. It must also meet at least
        /// one team entry and be neither serving nor hired. A task with an empty team returns
        /// false.
        /// </summary>
        public static bool meetsTabAndRequirement( BattlePrepareWindow.Tabs tab ,
                                                    Data.GameObjects.PlayerHero playerHero,
                                                    Data.GameObjects.HeroTaskData taskData)
        {
            bool effectiveCheck = tab == BattlePrepareWindow.Tabs.Effective 
                                    ? playerHero.isEffective() 
                                    : !playerHero.isEffective();

            if (!effectiveCheck)
                return false;

            var team = taskData.team;
            for (int j = 0; j < team.Count; j++)
            {
                if (playerHero.meets(team[j]) 
                    && playerHero.status != Data.GameObjects.GOHeroStatus.serve 
                    && !playerHero.isHire())
                {
                    return true;
                }
            }

            return false;
        }

        private void removeTask(object wrapperObj)
        {
            // The scheduler hands the task back as an object, so it is cast to its type here.
            var wrapper = (HeroTaskWrapper)wrapperObj;
            _view.remove(wrapper);
            // Closes the prepare window only when it is loaded and showing this same task.
            if (_prepareView.isLoaded() && _prepareView.wrapper.id == wrapper.id)
            {
                _prepareView.close();
            }
        }

        private void createPreliminaryEndTasks()
        {
            var tasks = _model.tasks;
            for (var i = 0; i < tasks.Count; i++)
            {
                var task = tasks[i];

                // Only running tasks with a non-negative end time get a timer.
                if (task.data.status != Data.GameObjects.HeroTaskData.Status.run || task.data.ending_at < 0)
                {
                    continue;
                }

                // With ending_at 10000 and now 9000, interval is 700, so removal fires 300 seconds
                // before the end. A task already inside its last 300 seconds gives a negative
                // interval and is removed at once.
                var interval = task.data.ending_at - _serverTime.nowTimestamp - 300L;
                if (interval < 0)
                {
                    removeTask(task);
                }
                else
                {
                    // The interval is in seconds and is converted to milliseconds after the int
                    // cast.
                    var t = _scheduler.schedule((int)interval * 1000, removeTask, task);
                    _preliminaryEndTasks.Add(t);
                    _log.LogFormat(LogTag, "created preliminary end for '{0}' in '{1}' seconds", task.id, interval);
                }
            }
        }

        private void clearPreliminaryEndTasks()
        {
            for (var i = 0; i < _preliminaryEndTasks.Count; i++)
            {
                _scheduler.remove(_preliminaryEndTasks[i]);
            }

            _preliminaryEndTasks.Clear();
        }

        private void onSkipProgress(HeroTaskItem item)
        {
            _model.skip(item.data.id);
        }
    }
}
