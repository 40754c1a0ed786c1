/*
 * Drives one clan boss view, either a full BossWindow or a list item. init wires the view's
 * attack, activate, claim and stat events, fills the enemy row and then calls update. update reads
 * the event's state through a fresh ClanEventWrapper and pushes buttons, progress, rewards, timers
 * and colours to the view. Each update call also re-attaches itself, or waitForActivate, to the
 * events model's update notification, so one handler stays attached until the window closes. The
 * stat window gets a ranked member list whose placeholder members are replaced once clan user info
 * finishes loading.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.Battle;
using Game.Clan;
using Game.Clan.Event;
using Game.Mission;
using GameGUI.Windows.Clan;
using GameGUI.Notification;
using UnityEngine;

namespace GameGUI.Windows
{
    public class BossPresenter : IGUIMediatorState
    {
        /// <summary>
        /// Localization key given to every stat row as its points label.
        /// </summary>
        private const string BossPointsLoc = "dialog/event/count/points";

        /// <summary>
        /// Raised from onClosing only when the window closes after onAttack set _isAttacking;
        /// otherwise a stop-interaction event is dispatched instead.
        /// </summary>
        public event Action onNext;

        public BossPresenter(IEventDispatcher eventDispatcher, IGUIManager guiManager, IClanModel clanModel,
            IClanEventsModel clanEventsModel, IPlayerState playerState)
        {
            _eventDispatcher = eventDispatcher;
            _guiManager = guiManager;
            _clanModel = clanModel;
            _clanEventsModel = clanEventsModel;
            _playerState = playerState;
        }

        /// <summary>
        /// Stores the event id, view and mediator, subscribes the handlers and ends with update, so
        /// the view is filled at once. The mediator stored here is replaced by onAttack when the
        /// view is not a BossWindow.
        /// </summary>
        public void init(IBossView bossView, string bossId, GOHero[] enemies, GUIBossMediator bossMediator)
        {
            _event_id = bossId;
            _view = bossView;
            _bossMediator = bossMediator;

            _view.onAttack += onAttack;
            _view.onActivate += onActivate;
            _view.onClaim += onClaim;
            _view.onStat += openStat;

            // Only the list-item view exposes a show click, which moves to the boss location
            // through onShow.
            if (_view is BossViewItem)
                ((BossViewItem)_view).onShowClick += onShow;

            // The same presenter serves both the full window and a list item. A BossWindow
            // component marks the full-window case, and only then are close handlers attached.
            BossWindow bossWindow = _view.monoBehaviour.GetComponent<BossWindow>();
            if (bossWindow != null)
            {
                bossWindow.onClosed += onClosing;
                bossWindow.transform.name += $" ({BattleType.Boss})";

                var clanEventWrapper = new ClanEventWrapper(_event_id);
                // Clears this event's ClanBossStart notification when the window closes. The
                // wrapper is built once here, so the lambda captures its ident.
                bossWindow.onClosed += w =>
                {
                    notificationAggregator.instance.removeNotification(NotificationType.ClanBossStart, clanEventWrapper.ident);
                };
            }

            // The enemy row always has three entries: two unknown packs, then the first given
            // enemy, or an unknown placeholder when enemies is null or empty. For example, four
            // enemies still give three entries, and only enemies[0] is used.
            var heroes = new List<GOHero> { new GOHeroUnknownPack(1), new GOHeroUnknownPack(2) };
            if (enemies != null && enemies.Length > 0)
                heroes.Add(enemies[0]);
            else
                heroes.Add(new GOHeroUnknown());
            _view.setEnemies(heroes.ToArray());

            update();
        }

        private readonly LazyInjection<IGUINotificationAggregator> notificationAggregator = new LazyInjection<IGUINotificationAggregator>();

        /// <summary>
        /// Opens the stat window and builds its ranked list. The timer gets the remaining duration
        /// unless the event data is missing or in cooldown, in which case it gets 0. The member
        /// info load is requested before the rows are built, and loadMembers later fills in each
        /// row's member.
        /// </summary>
        private void openStat()
        {
            var bossStatWindow = _guiManager.loadWindow<BossStatWindow>();
            var clanEvent = new ClanEventWrapper(_event_id);
            bossStatWindow.setData(clanEvent.template.ident, clanEvent.eventData != null && clanEvent.eventData.status != ClanEventStatus.cooldown ? clanEvent.getRemainDuration() : 0);

            _memberList = new List<EventMemberInfo>();
            Dictionary<string, GOClanMemberInfo> data = _playerState.state.clan.members;

            // Removing the handler before adding it keeps a single subscription when the stat
            // window is opened again before a load completes.
            _clanModel.onUsersInfoLoad -= loadMembers;
            _clanModel.onUsersInfoLoad += loadMembers;

            _clanModel.loadClanMembers(data);

            // The event's data is copied, so padding it with zero entries for members who have no
            // record leaves the event data unchanged.
            var clanDataCopy = new Dictionary<string, ClanEventUserData>(clanEvent.eventData.data);
            foreach (var member in data)
            {
                if (!clanDataCopy.ContainsKey(member.Key))
                    clanDataCopy.Add(member.Key, new ClanEventUserData { count = 0, diff = 0 });
            }

            foreach (var kvp in clanDataCopy)
            {
                bool isClanMember = data.ContainsKey(kvp.Key);
                // Users no longer in the clan are listed only when their diff is non-zero, while
                // current members are listed even with zero points.
                if (kvp.Value.diff == 0 && !isClanMember)
                    continue;
                // While the event is activated, the reward is the next additional reward. When it
                // is finished and the clan value reached the stage goal, it is the earned
                // additional reward; otherwise it is 0. member starts as an empty GOClanMember
                // until loadMembers swaps it.
                var eventMemberInfo = new EventMemberInfo
                {
                    userId = kvp.Key,
                    isClanMember = isClanMember,
                    points = kvp.Value.diff,
                    reward = clanEvent.state == ClanEventWrapper.ClanEventState.activated
                        ? clanEvent.getNextAdditionalReward(kvp.Key)
                        : clanEvent.state == ClanEventWrapper.ClanEventState.finished &&
                          clanEvent.eventData.value >= clanEvent.getStageGoal()
                            ? clanEvent.getAdditionalReward(kvp.Key)
                            : 0,
                    member = new GOClanMember(),
                    pointsLoc = BossPointsLoc
                };
                _memberList.Add(eventMemberInfo);
            }

            // Rows are sorted by points, highest first. Ties compare by user name only when both
            // rows have a user. When only one has a user, the row without one is placed first.
            _memberList.Sort((m1, m2) =>
            {
                int comparedPoints = m2.points.CompareTo(m1.points);
                if (comparedPoints != 0)
                    return comparedPoints;

                if (m1.member.user != null && m2.member.user != null)
                    return m1.member.user.data.name.CompareTo(m2.member.user.data.name);
                return m2.member.user == null ? 1 : -1;
            });

            // Positions are 1-based and follow the sort order, so ties still get distinct
            // positions. For example, points 50, 20 and 20 become positions 1, 2 and 3.
            for (var i = 0; i < _memberList.Count; i++)
            {
                _memberList[i].position = i + 1;
            }

            bossStatWindow.setMembers(_memberList);
            bossStatWindow.show();
        }

        /// <summary>
        /// Unsubscribes itself, so it runs once per openStat. It matches rows to loaded members by
        /// user id, and rows with no match keep their empty GOClanMember.
        /// </summary>
        private void loadMembers()
        {
            _clanModel.onUsersInfoLoad -= loadMembers;
            if (_memberList != null)
            {
                var clanMembers = _playerState.state.clan.members;
                var members = _clanModel.getLoadClanMembers(clanMembers);
                for (var i = 0; i < _memberList.Count; i++)
                {
                    var memberId = _memberList[i].userId;
                    var nMember = members.Find(currentMember => currentMember.user.id == memberId);
                    if (nMember != null)
                    {
                        _memberList[i].member = nMember;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the attack so onClosing raises onNext. In a full window, closing it takes that
        /// path. For a list item, the current window is closed and a new mediator starts the battle
        /// directly, with the preview window disabled.
        /// </summary>
        private void onAttack()
        {
            _isAttacking = true;

            BossWindow bossWindow = _view.monoBehaviour.GetComponent<BossWindow>();
            if (bossWindow != null)
            {
                bossWindow.close();
            }
            else
            {
                var guiManager = TheGame.ioc.getClass<IGUIManager>();
                if (guiManager.currentWindow != null)
                    guiManager.currentWindow.close(true, true);

                _bossMediator = IoCHelper.instantiate<GUIBossMediator>();
                _bossMediator.initBattle(_event_id, new BattleFlowParameters { isPreviewWindowAvailable = false });
            }
        }

        private void onActivate()
        {
            _clanEventsModel.activateEvent(_event_id);
        }

        private void onClaim()
        {
            var clanEvent = new ClanEventWrapper(_event_id);
            _clanEventsModel.claimEventReward(clanEvent.ident);
        }

        /// <summary>
        /// Closes the current window and moves to the location that the event template gives for
        /// this boss.
        /// </summary>
        private void onShow()
        {
            var guiManager = TheGame.ioc.getClass<IGUIManager>();
            if (guiManager.currentWindow != null)
                guiManager.currentWindow.close(true, true);

            var clanEvent = new ClanEventWrapper(_event_id);
            var regionTransporter = TheGame.ioc.getClass<IRegionTransporter>();
            regionTransporter.transportToBoss(_event_id, clanEvent.template.client.location);
        }

        /// <summary>
        /// Runs when the BossWindow closes. Both handlers are removed because update always
        /// re-attaches one of them, and leaving it attached would keep refreshing a closed view.
        /// </summary>
        private void onClosing(IGUIView _)
        {
            if (_isAttacking && onNext != null)
                onNext();
            else
                _eventDispatcher.executeEventImmediately("interact_with_zoomed_stop", null);

            _clanEventsModel.onClanEventsUpdate -= update;
            _clanEventsModel.onClanEventsUpdate -= waitForActivate;
        }

        /// <summary>
        /// Attached only while the event is available in a full window. When the state turns
        /// activated, it detaches itself, sets the latch so later calls return early, and has the
        /// mediator refresh before update runs again.
        /// </summary>
        private void waitForActivate()
        {
            var bossWindow = _view.monoBehaviour.GetComponent<BossWindow>();
            if (_isActivateReceived || bossWindow == null)
                return;

            var clanEvent = new ClanEventWrapper(_event_id);
            if (clanEvent.state == ClanEventWrapper.ClanEventState.activated)
            {
                _isActivateReceived = true;
                _clanEventsModel.onClanEventsUpdate -= waitForActivate;
                _bossMediator.updateMediator(() => update());
            }
        }

        private void update()
        {
            // Returns before any resubscription, so whatever handler is already attached stays as
            // it is.
            if (_view.monoBehaviour == null)
                return;

            var bossWindow = _view.monoBehaviour.GetComponent<BossWindow>();
            var clanEvent = new ClanEventWrapper(_event_id);
            ClanEventWrapper.ClanEventState state = clanEvent.state;
            // Set for the activated and not_available states. setBoss receives it only when a
            // BossWindow is also present.
            var needTimer = false;

            // Flags in order: activated; available and the player may start the boss; finished
            // with a non-empty shared reward; finished with no shared reward or an empty one. The
            // last two never hold together.
            _view.updateButtons(
                state == ClanEventWrapper.ClanEventState.activated,
                state == ClanEventWrapper.ClanEventState.available && ClanGOHelper.PlayerRights.canStartBoss,
                state == ClanEventWrapper.ClanEventState.finished &&
                    clanEvent.eventData.rewards.shared != null &&
                    !RecompenseHelperInfo.getInfo(clanEvent.eventData.rewards.shared).isEmpty,
                state == ClanEventWrapper.ClanEventState.finished &&
                    (clanEvent.eventData.rewards.shared == null ||
                     RecompenseHelperInfo.getInfo(clanEvent.eventData.rewards.shared).isEmpty));
            NotificationUtils.notifyAboutMe(
                _view.monoBehaviour.gameObject, 
                clanEvent.ident, 
                "NotificationNewContainer",
                NotificationType.ClanBossStart);

            // In the available state, progress starts at zero toward the stage goal. Members
            // without start rights see the waiting indicator, and those with rights see the raid
            // duration.
            if (state == ClanEventWrapper.ClanEventState.available)
            {
                _view.unlockMe();
                _view.progressVisible(true, false);
                _view.setProgress(0, clanEvent.getStageGoal(), 0);
                _view.setTimer(0);
                _view.setRewards(true, false, false, clanEvent.getNextStageReward(), 0);
                _view.setWaitForActivateVisible(!ClanGOHelper.PlayerRights.canStartBoss);
                if (ClanGOHelper.PlayerRights.canStartBoss)
                    _view.setRaidDuration(clanEvent.template.duration);
            }
            else if (state == ClanEventWrapper.ClanEventState.activated)
            {
                _view.unlockMe();
                _view.setRewards(true, true, false, clanEvent.getNextStageReward(), clanEvent.getMyNextAdditionalReward());
                _view.progressVisible(true, true);
                _view.setProgress(
                    clanEvent.eventData.value, 
                    clanEvent.getStageGoal(),
                    clanEvent.getPlayerValue());
                _view.setPlayerProgress(
                    clanEvent.getPlayerValue(), 
                    bossWindow == null, 
                    clanEvent.getPlayerAttack());
                _view.setWaitForActivateVisible(false);
                _view.setTimer(clanEvent.getRemainDuration());
                needTimer = true;
            }
            else if (state == ClanEventWrapper.ClanEventState.finished)
            {
                _view.unlockMe();
                // Reaching the goal exactly counts as a win, so a value of 1000 against a goal of
                // 1000 wins. On a loss, the stage reward passed is 0 and the third flag is set.
                // The last amount is the shared clan_points, or 0 when there is no shared reward.
                var isWin = clanEvent.eventData.value >= clanEvent.getStageGoal();
                _view.setRewards(true, true, !isWin, isWin ? clanEvent.getNextStageReward() : 0,
                    clanEvent.eventData.rewards.shared != null ? clanEvent.eventData.rewards.shared.clan_points : 0);
                _view.progressVisible(true, true);
                _view.setProgress(clanEvent.eventData.value, clanEvent.getStageGoal(), clanEvent.getPlayerValue());
                _view.setPlayerProgress(clanEvent.getPlayerValue(), bossWindow == null, clanEvent.getPlayerAttack());
                _view.setWaitForActivateVisible(false);
                _view.setTimer(0);
            }
            else if (state == ClanEventWrapper.ClanEventState.not_available)
            {
                var playerState = TheGame.ioc.getClass<IPlayerState>();
                // The lock text asks to unlock the region when the template's region is not
                // opened, and otherwise asks to unlock the clan. eventData may be null in this
                // state, which the next lines allow for.
                if (!playerState.state.regions.opened.ContainsKey(clanEvent.template.region))
                    _view.lockMe("dialog/general/button/unlock_region", LockReason.Requirement);
                else
                    _view.lockMe("dialog/general/button/unlock_clan", LockReason.Requirement);
                _view.setWaitForActivateVisible(false);
                _view.setRewards(false, false, false, 0, 0);
                _view.progressVisible(true, false);
                _view.setProgress(clanEvent.eventData == null ? 0 : clanEvent.eventData.value, clanEvent.getStageGoal(), 0);
                _view.setTimer(clanEvent.eventData != null && clanEvent.eventData.status != ClanEventStatus.cooldown
                    ? clanEvent.getRemainDuration() : 0);
                needTimer = true;
            }
            else if (state == ClanEventWrapper.ClanEventState.cooldown)
            {
                // Cooldown locks the view temporarily and hides progress; its countdown is set
                // further below through setCooldownTimer.
                _view.lockMe("dialog/general/button/restarting", LockReason.Temporary);
                _view.setRewards(false, false, false, 0, 0);
                _view.progressVisible(false, false);
                _view.setTimer(0);
                _view.setWaitForActivateVisible(false);
            }
            else
            {
                _view.unlockMe();
                _view.setRewards(false, false, false, 0, 0);
                _view.progressVisible(false, false);
                _view.setTimer(0);
                _view.setWaitForActivateVisible(false);
            }

            _view.setBoss(_event_id, clanEvent.template.client.location, needTimer && bossWindow != null);
            // A finished event below the goal uses warning colours, and one at or above the goal
            // uses action colours. not_available uses paltry, and everything else uses info. For
            // example, a finished value of 800 against a goal of 1000 gives ColorWarning and
            // ColorWarningAdditional.
            _view.setProgressColor(
                state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value < clanEvent.getStageGoal()
                    ? GUIConstant.ColorWarning
                    : state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value >= clanEvent.getStageGoal()
                        ? GUIConstant.ColorAction
                        : state == ClanEventWrapper.ClanEventState.not_available
                            ? GUIConstant.ColorPaltry
                            : GUIConstant.ColorInfo,
                state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value < clanEvent.getStageGoal()
                    ? GUIConstant.ColorWarningAdditional
                    : state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value >= clanEvent.getStageGoal()
                        ? GUIConstant.ColorActionAdditional
                        : state == ClanEventWrapper.ClanEventState.not_available
                            ? GUIConstant.ColorPaltry
                            : GUIConstant.ColorInfoAdditional);

            // The back colour follows the same order, but cooldown gets its own colour and
            // available gets white.
            _view.setBackColor(
                state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value < clanEvent.getStageGoal()
                    ? GUIConstant.ColorWarning
                    : state == ClanEventWrapper.ClanEventState.finished && clanEvent.eventData.value >= clanEvent.getStageGoal()
                        ? GUIConstant.ColorAction
                        : state == ClanEventWrapper.ClanEventState.cooldown
                            ? GUIConstant.ColorCooldown
                            : state == ClanEventWrapper.ClanEventState.not_available
                                ? GUIConstant.ColorPaltry
                                : state == ClanEventWrapper.ClanEventState.available ? Color.white : GUIConstant.ColorInfo);

            if (state == ClanEventWrapper.ClanEventState.cooldown)
            {
                // Passes the remaining time together with the total duration, while other states
                // pass zeros.
                _view.setCooldownTimer(clanEvent.getRemainDuration(), clanEvent.getDuration());
            }
            else
            {
                _view.setCooldownTimer(0, 0);
            }

            // The stat button is only ever hidden here, never shown. It is hidden outside
            // activated and finished, and within those states when the event data or its member
            // data is missing or empty.
            if (state == ClanEventWrapper.ClanEventState.activated || state == ClanEventWrapper.ClanEventState.finished)
            {
                if (clanEvent.eventData != null && clanEvent.eventData.data != null)
                {
                    if (clanEvent.eventData.data.Count == 0 && bossWindow != null)
                    {
                        bossWindow.statButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (bossWindow != null)
                    {
                        bossWindow.statButton.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                if (bossWindow != null)
                {
                    bossWindow.statButton.gameObject.SetActive(false);
                }
            }

            // Both handlers are removed before one is added, so repeated calls keep exactly one
            // attached. While the event is available in a full window, waitForActivate stands in
            // for update until activation.
            _clanEventsModel.onClanEventsUpdate -= update;
            _clanEventsModel.onClanEventsUpdate -= waitForActivate;
            if (state == ClanEventWrapper.ClanEventState.available && _view.monoBehaviour.GetComponent<BossWindow>() != null)
                _clanEventsModel.onClanEventsUpdate += waitForActivate;
            else
                _clanEventsModel.onClanEventsUpdate += update;
        }

        #region Fields

        private readonly IEventDispatcher _eventDispatcher;
        private readonly IGUIManager _guiManager;
        private readonly IClanModel _clanModel;
        private readonly IClanEventsModel _clanEventsModel;
        private readonly IPlayerState _playerState;
        private string _event_id;
        private IBossView _view;
        /// <summary>
        /// Set by onAttack and read in onClosing to choose between onNext and the stop event.
        /// </summary>
        private bool _isAttacking;
        /// <summary>
        /// Latch that lets waitForActivate react to activation only once.
        /// </summary>
        private bool _isActivateReceived;
        private GUIBossMediator _bossMediator;
        /// <summary>
        /// Rebuilt by each openStat and filled in by loadMembers.
        /// </summary>
        private List<EventMemberInfo> _memberList = new List<EventMemberInfo>();
        #endregion
    }
}
