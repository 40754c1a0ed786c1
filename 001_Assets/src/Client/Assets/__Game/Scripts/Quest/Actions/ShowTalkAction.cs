/*
 * Shows one line of character dialogue in the Talk window and chains consecutive talk actions into
 * one letterboxed sequence. The first talk of a sequence resets static counters and uses a
 * ShowTalkWaiter to wait for a calm screen, letterbox and zoom; later talks show at once while the
 * static isTalk flag is set. The talk marked isLast clears that flag, removes the letterbox, ends
 * afterwards and sends a cutscene stat. A skip-all choice is kept in the global buffer, so each
 * further talk of the sequence ends without a window.
 */
using System;
using System.Collections.Generic;
using Core;
using Data;
using Game;
using Game.Stat;
using GameGUI;
using static Game.SceneObjects;
using UnityEngine;

namespace Game.Quest
{
    [ActionData("show_talk", "UI/Show/Character talk")]
    public class ShowTalkActionData : BaseActionData
    {
        /// <summary>
        /// Only Left passes true as the first show argument; Right and Neutral both pass false.
        /// </summary>
        public enum TalkSide
        {
            Left,
            Right,
            Neutral
        }

        public enum HeroAnimation
        {
            Angry,
            Asking,
            Breathe,
            Scolding,
            Calm,
            Thankfulness
        }

        [ActionField("Message locale id:", 0, 75)] public string msgLocaleId;
        [ActionField("Portrait id:", 1, 75)] public string portrait;
        [ActionField("Side", 2, 75)] public TalkSide side;
        [ActionField("Is Last", 3, 75)] public bool isLast;

        /// <summary>
        /// The lower-cased name selects the idle animation, so Breathe becomes "Idle_breathe".
        /// </summary>
        [ActionField("Animation", 4, 75)] public HeroAnimation animation = HeroAnimation.Breathe;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("show_talk")]
    public class ShowTalkAction : BaseAction<ShowTalkActionData>
    {
        readonly IGUIManager _guiManager;
        readonly ILocalization _localization;
        readonly IGameEffects _gameEffects;
        readonly IPlayerState _playerState;
        readonly IEventDispatcher _eventDispatcher;

        readonly IGlobalBuffer _globalBuffer;

        public ShowTalkAction(ILog log, IGUIManager guiManager, ILocalization localization,
            IGameEffects gameEffects, IPlayerState playerState, IEventDispatcher eventDispatcher, IGlobalBuffer globalBuffer) : base(log)
        {
            _guiManager = guiManager;
            _localization = localization;
            _gameEffects = gameEffects;
            _playerState = playerState;
            _globalBuffer = globalBuffer;
            _eventDispatcher = eventDispatcher;
        }

        /// <summary>
        /// These statics span a whole sequence of talk actions across instances, and staticReset
        /// restores them.
        /// </summary>
        private static bool isTalk = false;
        private static int talkCount = 0;
        private static int talkSkipped = 0;
        private static DateTime startTalkTime;

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            // The flag is stored as an object, and null means no skip-all has been chosen.
            object o = _globalBuffer.getDataOfType<object>(GlobalBufferType.SkipAllTalkActionsInSequience);
            if (o != null && (bool)o)
            {
                // Going through ActionEndImpl rather than actionEnd lets a skipped last talk still
                // clear the flag and the letterbox.
                ActionEndImpl();
                return;
            }


            // ShowTalkWaiter zooms this camera, so without it the talk ends without a window.
            if (SceneObjectInstance<PlaneCameraController>.instance == null)
            {
                actionEnd();
                return;
            }

            if (isTalk)
            {
                showDialog();
                return;
            }

            talkCount = 0;
            talkSkipped = 0;
            startTalkTime = System.DateTime.Now;

            isTalk = true;

            // The waiter calls showDialog when its moment comes.
            IoCUtility.instantiateWithDependencies<ShowTalkWaiter>(TheGame.ioc).init(showDialog);
        }


        void showDialog()
        {
            var talk = _guiManager.loadWindow<Talk>();

            // Closing the window ends this action through ActionEndImpl.
            talk.onClosing += _ => dialogClosed();
            talk.onSkipped += () => ++talkSkipped;
            talk.onSkippedAll += OnSkippedAll;
            
            var heroPortrait = data.portrait;
            List<string> team = _playerState.playerTeam;
            // An empty portrait id picks a random hero from the player's team, seeded with the
            // current millisecond. A hero id with no entry leaves the portrait empty, so the
            // fallback below applies.
            if (string.IsNullOrEmpty(heroPortrait) && team.Count > 0)
            {
                var random = new System.Random(System.DateTime.Now.Millisecond);
                var index = random.Next(team.Count);
                var heroId = team[index];

                if (_playerState.state.heroes.by_id.ContainsKey(heroId))
                {
                    heroPortrait = _playerState.state.heroes.by_id[heroId].goHero.HeroName;
                }
            }

            if (string.IsNullOrEmpty(heroPortrait))
            {
                heroPortrait = "Pirate_Pirate";
            }

            talk.show(data.side == ShowTalkActionData.TalkSide.Left, false,
                string.Format("Idle_{0}", data.animation.ToString().ToLower()), heroPortrait,
                _localization.localizedOrKey(data.msgLocaleId));

            // talkCount counts the dialogs shown and is the denominator of missed_percent.
            ++talkCount;
        }

        void OnSkippedAll()
        {
            // Setting the flag makes every later talk of the sequence end early in Execute until
            // the last one clears it.
            _globalBuffer.setDataOfType(GlobalBufferType.SkipAllTalkActionsInSequience, true);
        }

        void dialogClosed()
        {
            ActionEndImpl();
        }

        void ActionEndImpl()
        {
            if (data.isLast)
            {
                _globalBuffer.setDataOfType(GlobalBufferType.SkipAllTalkActionsInSequience, false);

                // actionEnd is passed as the completion callback, so the last talk ends only after
                // unLetterboxing finishes.
                _gameEffects.unLetterboxing(0.5f, actionEnd);
                _eventDispatcher.executeEvent("interact_with_zoomed_stop", null);
                isTalk = false;

                // Any exception thrown while building or sending the stat is discarded; the
                // un-letterbox, the event and the flag reset above have already run.
                try
                {
                    string storyId = string.Empty;
                    // storyId is the prefix up to and including the first "start", or failing that
                    // the first "end"; for example, "quest_intro_start_2" gives
                    // "quest_intro_start". An id containing neither sends no stat.
                    if (data.msgLocaleId.Contains("start"))
                    {
                        var index = data.msgLocaleId.IndexOf("start");
                        storyId = data.msgLocaleId.Substring(0, index + "start".Length);
                    }
                    else
                    if (data.msgLocaleId.Contains("end"))
                    {
                        var index = data.msgLocaleId.IndexOf("end");
                        storyId = data.msgLocaleId.Substring(0, index + "end".Length);
                    }

                    if (!string.IsNullOrEmpty(storyId))
                    {
                        StatEvent eventStat = new StatEvent(
                        StatEventType.cutscenes, new List<EventField>());
                        eventStat.customFields.Add(new EventField("id", EventFieldType.pd, storyId));
                        eventStat.customFields.Add(new EventField("reason", EventFieldType.pd, "dialog"));
                        // Example: 2 skipped out of 5 shown gives 40; with no dialog shown the
                        // value is 0 and no division happens.
                        eventStat.customFields.Add(new EventField("missed_percent", EventFieldType.ui8, talkCount > 0 ? (int)((float)talkSkipped / talkCount * 100) : 0));
                        eventStat.customFields.Add(new EventField("duration", EventFieldType.ui8, (int)(DateTime.Now - startTalkTime).TotalSeconds));
                        TheGame.ioc.getClass<Game.Stat.IStat>().sendEvent(eventStat, StatFieldsName.FieldGroups.defaultGroup);
                    }
                }
                catch { }
            }
            else
            {
                actionEnd();
            }
        }

        /// <summary>
        /// Clears the sequence state shared by all talk actions, so the next talk starts a new
        /// sequence.
        /// </summary>
        public static void staticReset()
        {
            isTalk = false;
            talkCount = 0;
            talkSkipped = 0;
            startTalkTime = System.DateTime.Now;
        }
    }


    /// <summary>
    /// Waits until the region screen is ready, no window is open, input is unblocked and the camera
    /// is not animating, then letterboxes and zooms before calling the talk's callback. Its order
    /// value is 2.
    /// </summary>
    class ShowTalkWaiter : GameModeWatcherInstance
    {
        public override int order
        {
            get { return 2; }
        }

        readonly IGUIManager _guiManager;
        readonly IGameEffects _gameEffects;
        Action _onDone;
        bool _preparing;

        public ShowTalkWaiter(IGameModeWatcher _gameModeWatcher,
            IGUIManager _guiManager,
            IGameEffects _gameEffects) : base(_gameModeWatcher)
        {
            this._guiManager = _guiManager;
            this._gameEffects = _gameEffects;
        }

        public void init(Action onDone)
        {
            _onDone = onDone;
            // Dispose follows the talk callback, so the waiter is released after the dialog is
            // shown.
            _onDone += Dispose;
            init();
        }

        protected override bool needUpdates()
        {
            return true;
        }

        protected override bool momentCame()
        {
            var result = _gameModeWatcher.regionScreenReady() && _guiManager.currentWindow == null &&
                         !_gameEffects.inputBlocked && !_gameModeWatcher.cameraAnimated();
            return result;
        }

        protected override void onMomentCame()
        {
            // When the screen is letterboxed but a preparation is still pending, nothing happens,
            // so _onDone waits for the letterbox completion callback.
            if (_gameEffects.letterboxed == false)
            {
                prepare();
            }
            else if (_preparing == false)
            {
                _onDone();
            }
        }

        void prepare()
        {
            _preparing = true;

            // The completion callback clears _preparing and re-enters onMomentCame, which reaches
            // _onDone if letterboxed is now true.
            _gameEffects.letterboxing(0.5f, true, () =>
            {
                _preparing = false;
                onMomentCame();
            });

            var cam = SceneObjectInstance<PlaneCameraController>.instance;
            // The zoom to Position4D(0, 0, 0, 15) starts alongside the letterbox, not after it.
            cam.animateChangePosition(new Position4D(0, 0, 0, 15), 0.5f, null, Game.Cameras.TargetScreenPosition.Zoom);
        }
    }
}
