/*
 * Moves the game to a named bundle part, then downloads that part's bundles, and finishes when the
 * download reports completion. Parts are ranked by their position in the assets catalogue. A
 * request for a part earlier than the current one ends the action without changing anything.
 */
using System.Collections.Generic;
using Platform;

namespace Game.Quest
{
    [ActionData("set_bundle_part", "Other/Set Bundle Part")]
    public class SetBundlePartActionData : BaseActionData
    {
        [ActionField("Part Name:", 0, 75)] public string bundlePartName;

        public override QuestActionType actionType { get { return QuestActionType.client; } }
    }

    [Action("set_bundle_part")]
    public class SetBundlePartAction : BaseAction
    {
        readonly IGameModel _gameModel;
        readonly IGameController _gameController;
        readonly IAssetsCatalogue _assetsCatalogue;

        public SetBundlePartAction(ILog log, IGameModel gameModel, IGameController gameController,
            IAssetsCatalogue assetsCatalogue) : base(log)
        {
            _gameModel = gameModel;
            _gameController = gameController;
            _assetsCatalogue = assetsCatalogue;
        }

        public override void Execute(object actionData)
        {
            base.Execute(actionData);

            SetBundlePartActionData data = actionData as SetBundlePartActionData;

            string currentBundlesPart = _gameController.currentBundlesPart;
            int currentBundlesPartIndex = 0;
            int newBundlesPartIndex = 0;

            // With no current part both indices stay 0, so any request proceeds. Example:
            // catalogue keys A, B, C with current C give currentIndex 2; requesting A gives 0 and
            // is skipped, while requesting C proceeds. A name missing from the catalogue keeps
            // index 0.
            if (!string.IsNullOrEmpty(currentBundlesPart))
            {
                int index = 0;
                foreach (KeyValuePair<string, List<string>> pair in _assetsCatalogue.catalogue)
                {
                    if (pair.Key == currentBundlesPart)
                    {
                        currentBundlesPartIndex = index;
                    }

                    if (pair.Key == data.bundlePartName)
                    {
                        newBundlesPartIndex = index;
                    }

                    index++;
                }
            }

            if (newBundlesPartIndex < currentBundlesPartIndex)
            {
                actionEnd();
                return;
            }

            // The download starts only inside setBundlePart's success callback, and a download
            // failure goes to the controller's error splash.
            _gameModel.setBundlePart(data.bundlePartName, () =>
            {
                _gameController.downloadBundles(data.bundlePartName,
                    actionEnd, _gameController.showSplashScreenWithError, true, true);
            }, onError);
        }

        /// <summary>
        /// A failure reported by setBundlePart is written to the log under LogTag.
        /// </summary>
        void onError(string errorStr)
        {
            _log.LogError(LogTag, errorStr);
        }
    }
}
