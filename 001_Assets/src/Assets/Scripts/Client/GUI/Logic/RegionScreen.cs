/*
 * Region scene screen that counts as ready only once the base screen is ready and a
 * "mission_loaded" event has arrived. Awake subscribes to that event, builds four helper objects
 * through the IoC container and collects the scene's SceneObject and ObjectsPool components.
 * OnDestroy unsubscribes and disposes the same four helpers before calling the base. interact
 * simulates a click on a scene object found by name. The back button opens a yes/no exit
 * confirmation whose callback quits the game.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;
using Platform;
using GameGUI.Windows;
using GameGUI.Windows.LevelUp;
using GameGUI.Windows.VIPStatusLevelUp;
using GameGUI.Windows.RegionComplete;
using Core;
using Game.Offers;
using Data;
using Data.GameObjects;

namespace GameGUI
{
    public class RegionScreen : GUIScreen
    {
        private const string LogTag = "RegionScreen";
        /// <summary>
        /// The four helpers below are created in Awake through IoC and disposed in OnDestroy, so
        /// each lives exactly as long as this screen.
        /// </summary>
        private RegionCompleteWaiter _regionCompleteWaiter;
        private LevelUpWindowWaiter _levelUpWaiter;
        private VIPStatusLevelUpWindowWaiter _vipStatuslevelUpWaiter;

        private OfferChestWatcher _offerChestWatcher;

        /// <summary>
        /// Set only by the mission_loaded handler and never cleared, so isReady stays false until
        /// that event fires.
        /// </summary>
        private bool _regionReady;
        public bool isTutorialRegion = false;

        private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();
        private readonly LazyInjection<IGameController> _gameController = new LazyInjection<IGameController>();

        public override bool isReady
        {
            get
            {
                return base.isReady && _regionReady;
            }
        }

        public override UIMode uiMode
        {
            get
            {
                // A tutorial region shows just the four listed elements; any other region shows
                // everything except the crown, raids and clan buttons.
                if (this.isTutorialRegion == true)
                {
                    return UIMode.SideMenu | UIMode.ChatButton | UIMode.TopPanel | UIMode.TopLeftPanel;
                }

                return UIMode.All & ~UIMode.CrownButton & ~UIMode.RaidsButton & ~UIMode.ClanButton;
            }
        }

        public override bool isProfileButtonAvalible { get { return true; } }
        //--------------------------- <=========[ TEST ]==========----------------------------
        [ContextMenu("Test VIP level up (collection)")]
        private void tstVipCollectionLevelUp()
        {
            // Editor context-menu hook that opens the VIP level-up window for the Collection type
            // without any real status change.
            TheGame.ioc.getClass<IGUIManager>().loadWindow<VIPStatusLevelUpWindow>().show(new List<GOVIPStatusType> { GOVIPStatusType.Collection });
        }

        [ContextMenu("Test VIP level up (payment)")]
        private void tstVipPaymentLevelUp()
        {
            TheGame.ioc.getClass<IGUIManager>().loadWindow<VIPStatusLevelUpWindow>().show(new List<GOVIPStatusType> { GOVIPStatusType.Payment });
        }

        protected override void Awake()
        {
            // Removed again in OnDestroy; the handler sets _regionReady and then calls TryReady.
            _eventDispatcher.instance.addEventListener("mission_loaded", regionReady);

            _regionCompleteWaiter = IoCUtility.instantiateWithDependencies<RegionCompleteWaiter>(TheGame.ioc);
            _levelUpWaiter = IoCUtility.instantiateWithDependencies<LevelUpWindowWaiter>(TheGame.ioc);
            _vipStatuslevelUpWaiter = IoCUtility.instantiateWithDependencies<VIPStatusLevelUpWindowWaiter>(TheGame.ioc);
            _offerChestWatcher = IoCUtility.instantiateWithDependencies<OfferChestWatcher>(TheGame.ioc);

            // Lists are filled once here; objects spawned later are missing until initSceneObjects
            // is called again.
            initSceneObjects();
        }

        protected override void OnDestroy()
        {
            _eventDispatcher.instance.removeEventListener("mission_loaded", regionReady);

            _regionCompleteWaiter.Dispose();
            _levelUpWaiter.Dispose();
            _vipStatuslevelUpWaiter.Dispose();
            _offerChestWatcher.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// The event payload is ignored.
        /// </summary>
        private void regionReady(object dummy)
        {
            _regionReady = true;
            TryReady();
        }

        public List<SceneObject> sceneObjects { get; private set; }
        public List<ObjectsPool> sceneObjectsPool { get; private set; }

        public void initSceneObjects()
        {
            sceneObjects = SceneUtils.objectsOfType<SceneObject>();
            sceneObjectsPool = SceneUtils.objectsOfType<ObjectsPool>();
        }

        public void interact(string objectName)
        {
            // Find returns the first object whose GameObject name matches, so with duplicate names
            // only the first one is clicked.
            SceneObject obj = sceneObjects.Find(sceneObject => sceneObject.name == objectName);

            if (obj != null)
            {
                // Null is passed as the event data, so the object handles the click with no
                // pointer details.
                obj.OnPointerClick(null);
            }
            else
            {
                _log.instance.LogErrorFormat(LogTag, "no scene object with name '{0}' in interact()", objectName);
            }
        }

        public override void onBackButton()
        {
            var messageBoxParams = new MessageBoxWindow.Params
            {
                titleLocale = string.Empty,
                descriptionLocale = "dialog/message/description/exit_confirm",
                okButtonLocale = "dialog/general/button/yes",
                cancelButtonLocale = "dialog/general/button/no",
                buttonType = MessageBoxWindow.ButtonsType.OkCancel
            };

            // quit is passed as a delegate, so the game does not quit here, only when the warning
            // window invokes it.
            SimpleWarningWindow.show(messageBoxParams, _gameController.instance.quit);
        }
    }
}
