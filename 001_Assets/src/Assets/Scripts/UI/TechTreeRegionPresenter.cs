/*
 * Fills the tech tree ship scene with crew figures and per-cabin UI. On Awake it listens to the
 * screen's onSetTechTree and to the dispatcher's change_cabins_visible event. The first
 * onSetTechTree records the ship ident and places one hero per team member in a randomly chosen
 * room from the matching SceneInfo. Each call then either refreshes the cabin panels or, if the
 * ship ident has changed, blocks input and reopens the player ship after one second. Cabin panels
 * are created once per cabin and then refreshed with buff and upgrade data from the tech tree
 * model.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Core;

using Data.GameObjects;

using Game.TechTree;

using GameGUI;

using Platform;
using Platform.Storage;

using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Game.ShipsBattle {
    public class TechTreeRegionPresenter : MonoBehaviour {
        #region Constants and Variables

        private const string AnimationPath = "TechTreeShips/CharacterAnimations/{0}";

        /// <summary>
        /// Anchor objects, one per team slot; spawnHero indexes them by team position.
        /// </summary>
        [SerializeField]
        private GameObject[] characters;

        [SerializeField]
        private GameObject cabinUIPrefub;

        [SerializeField]
        private TechTreeScreen techTreeScreen;

        private GameObject _currentHero;
        /// <summary>
        /// Room name to animation name for heroes spawned in the current scene; reset by
        /// updateScene.
        /// </summary>
        private Dictionary<string, string> _choosenAnim;
        private SceneInfo _sceneInfo;

        private string _currentShip;
        private bool _isInited;

        private readonly LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();
        private readonly LazyInjection<ITechTreeModel> _techTreeModel = new LazyInjection<ITechTreeModel>();

        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

        #endregion

        #region Methods

        protected void Awake() {
            subscribe();
        }

        private void Start() {
            // Releases any input block held under BlockSender.TechTree; reopenCoroutine sets one
            // of these.
            TheGame.ioc.getClass<IGameEffects>(false).unblockInput(BlockSender.TechTree);
        }

        private void OnDestroy() {
            unSubscribe();
        }

        private void onSetTechTree() {
            if (!_isInited) {
                // init reads techTree, so it runs on the first notification rather than in Awake.
                init();
            }
            updateShip();
        }

        private void unSubscribe() {
            _eventDispatcher.instance.removeEventListener("change_cabins_visible", changeCabinsVisible);
            if (techTreeScreen != null) {
                techTreeScreen.onSetTechTree -= onSetTechTree;
            }
        }

        private void subscribe() {
            // Removing first keeps a repeated subscribe from attaching the handlers twice.
            unSubscribe();
            _eventDispatcher.instance.addEventListener("change_cabins_visible", changeCabinsVisible);
            techTreeScreen.onSetTechTree += onSetTechTree;
        }

        private void init() {
            _currentShip = techTreeScreen.techTree.ident;
            updateScene(_currentShip);

            _isInited = true;
        }

        private void updateShip() {
            // A different ship gets a fresh scene by reopening the screen rather than respawning
            // heroes here.
            if (_currentShip != techTreeScreen.techTree.ident) {
                TheGame.ioc.getClass<IHomeThreadHelper>(false).executeCoroutine(reopenCoroutine());
            } else {
                updateCabinsUI();
            }
        }

        private IEnumerator reopenCoroutine() {
            TheGame.ioc.getClass<IGameEffects>(false).blockInput(false, true, BlockSender.TechTree);
            // Real-time wait, so it completes even when the time scale is 0.
            yield return new WaitForSecondsRealtime(1.0f);
            TechTreeScreen.openPlayerShip();
        }

        private void updateScene(string name) {
            _choosenAnim = new Dictionary<string, string>();
            // The scene config is matched by ship ident; without a match no heroes spawn and
            // _sceneInfo stays null.
            _sceneInfo = Common.Utils.find(GUIConstant.TechTreeSettings.scenes, x => x.name == name);
            if (_sceneInfo != null) {
                var heroes = techTreeScreen.team;
                if (heroes != null) {
                    for (var i = 0; i < heroes.Count; i++) {
                        // A null result skips this hero and leaves its anchor empty.
                        var param = getAnimation();
                        if (param != null) {
                            spawnHero(heroes[i].id, param, i);
                        }
                    }
                }
            }
        }

        private void updateCabinsUI() {
            var cabins = GameObject.FindGameObjectsWithTag("ShipCabin");
            foreach (var cab in cabins) {
                var cabInfo = cab.GetComponentInChildren<CabinInfo>();

                // The panel is built only once per cabin; later calls just refresh it.
                if (cabInfo == null) {
                    Transform parent = cab.transform.parent;
                    SceneUtils.removeComponent<GraphicRaycaster>(parent.gameObject,true);
                    parent.gameObject.AddComponent<PiratesGraphicsRaycaster>();
                    var cabInfoObj = Instantiate(cabinUIPrefub, cab.transform, false).GetComponent<CabinInfo>();
                    var rt = cabInfoObj.GetComponent<RectTransform>();
                    rt.anchoredPosition = Vector2.zero;
                    cabInfo = cabInfoObj.GetComponent<CabinInfo>();

                    // Buff parameters are matched by the cabin object's name, which also serves as
                    // the buff ident below.
                    var buffParam = Array.Find(_sceneInfo.buffsParameters, buff => buff.name == cab.transform.name);
                    cabInfo.addAdditionalGO(buffParam.outlineName, buffParam.deckName);
                }

                var upgradeFinishTime = 0L;
                var upgradingBuffIdent = string.Empty;
                //улучшаем юфы только из техдерева. У клана есть отдельное окно
                if (!techTreeScreen.isLocked) {
                    // Only when the tree is not locked; otherwise the ident stays empty and no
                    // cabin shows an upgrade time.
                    upgradingBuffIdent = _techTreeModel.instance.getUpgradingBuff(out upgradeFinishTime);
                }

                var str = cab.transform.name;
                cabInfo.setCabinName(str);


                var buff = _techTreeModel.instance.getBuff(techTreeScreen.techTree, str);
                cabInfo.setBuffInfo(buff, str == upgradingBuffIdent ? upgradeFinishTime : 0); //только если читается из мастерской корабля, то передаем время апгрейда.
                // Removing before adding keeps a single click handler however often the cabins are
                // refreshed.
                cabInfo.onCabinClick -= openUpgradeWindow;
                cabInfo.onCabinClick += openUpgradeWindow;

                cabInfo.transform.localScale = Vector3.one;
                // Turned 180 degrees around Y, with unit scale reset on every refresh.
                cabInfo.transform.localEulerAngles = new Vector3(0, 180, 0);
            }
        }

        private void changeCabinsVisible(object isShowed) {
            var cabins = GameObject.FindGameObjectsWithTag("ShipCabin");
            foreach (var cab in cabins) {
                var cabInfo = cab.GetComponentInChildren<CabinInfo>();
                if (cabInfo != null) {
                    // The event payload must be a bool; any other type makes the cast throw.
                    cabInfo.changeCabinVisible((bool)isShowed);
                }
            }
        }

        private void openUpgradeWindow(string buff_name) {
            techTreeScreen.openUpgradeBuff(buff_name);
        }

        /// <summary>
        /// Возвращает параметры анимации.
        /// </summary>
        /// <returns>Параметры анимации.</returns>
        private AnimationParameters getAnimation() {
            var room = _sceneInfo.roomParameters;
            var added = false;
            var tryCount = 0;
            // Picks a random room and animation, accepting it only if the room is unused and no
            // hero already plays that animation name; after 500 rejected tries it gives up with
            // null. Example: with two rooms and three heroes, the third hero finds no free room
            // and is not spawned.
            while (!added) {
                var roomId = UnityEngine.Random.Range(0, room.Length);
                var animId = UnityEngine.Random.Range(0, room[roomId].animations.Length);
                var roomName = room[roomId].name;
                var randAnimParam = room[roomId].animations[animId];
                if (!_choosenAnim.ContainsKey(roomName)
                    && _choosenAnim.Values.All(x => x != randAnimParam.name)) {
                    added = true;
                    _choosenAnim.Add(roomName, randAnimParam.name);
                    return randAnimParam;
                }
                tryCount++;
                if (tryCount == 500) {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Спавнит командира.
        /// </summary>
        /// <param name="heroId">Идентификатор командира.</param>
        /// <param name="param">Параметры анимации.</param>
        /// <param name="ind">Кодовый номер.</param>
        private void spawnHero(string heroId, AnimationParameters param, int ind) {
            var resourcesObjectFactory = TheGame.ioc.getClass<IResourcesObjectFactory>(false);
            // Overwritten on each spawn, so it refers to the last hero spawned.
            _currentHero = resourcesObjectFactory.loadObject(ResourceType.Hero, heroId);

            // The anchor takes the world pose from the animation; the hero is then parented with
            // zero local offset and rotation and unit scale.
            characters[ind].transform.position = param.heroSpawn;
            characters[ind].transform.rotation = Quaternion.Euler(param.heroSpawnRotation);
            _currentHero.transform.SetParent(characters[ind].transform);
            _currentHero.transform.localPosition = Vector3.zero;
            _currentHero.transform.localEulerAngles = Vector3.zero;
            _currentHero.transform.localScale = Vector3.one;

            var hPart = _currentHero.GetComponent<HeroController>();
            hPart.playShipAnimation(param.name, param.postAnimations);
            hPart.setEnhance(0);
            hPart.setWeapons(param.weaponRight, param.weaponLeft);
        }

        #endregion
    }
}
