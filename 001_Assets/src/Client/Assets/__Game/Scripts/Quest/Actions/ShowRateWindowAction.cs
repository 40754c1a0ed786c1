/*
 * Decides whether to show the rate-us window, using a remotely saved record keyed "rate_us_data"
 * that is created on first use and rebuilt whenever the client version changes. The window appears
 * only for a first-rate record that has not been rated, once the configured number of sessions has
 * passed in the current version. A ShowRateUsWaiter delays it to an idle moment, and the action
 * ends when the window closes.
 */
using Core;

namespace Game.Quest
{
    [ActionData("show_rate_window", "Other/Show Rate Window")]
    public class ShowRateWindowActionData : BaseActionData
    {
        [ActionField("Session num:", 0, 75)] public int sessionNum;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("show_rate_window")]
    public class ShowRateWindowAction : BaseAction<ShowRateWindowActionData>
    {
        const string RateUsDataKey = "rate_us_data";

        readonly IGameController _gameController;
        readonly IGameModel _gameModel;

        public ShowRateWindowAction(ILog log, IGameController gameController, IGameModel gameModel) : base(log)
        {
            _gameController = gameController;
            _gameModel = gameModel;
        }

        protected override void actionStart()
        {
            base.actionStart();

            var isFirstRate = false;

            if (string.IsNullOrEmpty(_gameController.version))
            {
                actionEnd();
                return;
            }

            var rateUsData = _gameModel.remoteLoad<RateUsData>(RateUsDataKey);

            if (rateUsData == null)
            {
                // A new record has no version, so the block below rebuilds it with isFirstRate
                // true.
                rateUsData = new RateUsData();
                isFirstRate = true;
                _gameModel.remoteSave(RateUsDataKey, rateUsData);
            }

            // A rebuild caused by a later version change carries isFirstRate false, so such a
            // record reaches the else branch below and ends without a window.
            if (rateUsData.lastClientVersion != _gameController.version)
            {
                rateUsData = new RateUsData
                {
                    lastClientVersion = _gameController.version,
                    firstVersionSession = _gameController.sessionNumber,
                    windowShowed = false,
                    isFirstRate = isFirstRate
                };
                _gameModel.remoteSave(RateUsDataKey, rateUsData);
            }

            // Example: sessionNum 3 with firstVersionSession 10 ends the action at sessions 10 to
            // 12 and continues from session 13.
            if (rateUsData.windowShowed ||
                _gameController.sessionNumber - rateUsData.firstVersionSession < data.sessionNum)
            {
                actionEnd();
                return;
            }

            if (rateUsData.isFirstRate)
            {
                IoCUtility.instantiateWithDependencies<ShowRateUsWaiter>(TheGame.ioc).init(rateWindow =>
                {
                    rateWindow.isFirstRate = rateUsData.isFirstRate;
                    rateWindow.onRate += () =>
                    {
                        // Only rating marks the window as shown; closing without rating leaves
                        // windowShowed false, so it can appear on a later run.
                        rateUsData.windowShowed = true;
                        _gameModel.remoteSave(RateUsDataKey, rateUsData);
                    };

                    rateWindow.onClosing += agr => { actionEnd(); };
                });
            }
            else
            {
                actionEnd();
            }
        }


        /// <summary>
        /// The record saved and loaded under RateUsDataKey.
        /// </summary>
        public class RateUsData
        {
            public bool isFirstRate;
            public string lastClientVersion;
            public int firstVersionSession;
            public bool windowShowed;
        }
    }
}
