/*
 * Plays CinemaDirector cutscenes in both play mode and the editor. playCutscene puts the cutscene
 * under this object and attaches one shared camera to every shot. It then collects the heroes'
 * pelvis objects and starts playback. In play mode playback starts after two frames, and in the
 * editor it starts as a preview. Finish and destroy callbacks can detach the camera again, and
 * finish also raises onCutsceneStop. Time.timeScale is set from timeScaleMod on each play and
 * reset to 1 when this component is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CinemaDirector;
using UnityEngine;
using Platform;
using Game.Sequences;


    /// <summary>
    /// Because this runs in edit mode, Awake and OnDestroy also fire in the editor, which is why
    /// several steps branch on Application.isPlaying.
    /// </summary>
    [ExecuteInEditMode]
    public class CutscenePlayer : MonoBehaviour, Battle.ICutsceneInfo
    {
        private const string CutsceneCameraName = "Camera";
        private const string HeroPelvisName = "pelvis";
        private const float StartCutsceneTime = 1e-09f;

        /// <summary>
        /// Static, so one value is shared by every player; it is copied into Time.timeScale at each
        /// playCutscene call.
        /// </summary>
        public static float timeScaleMod = 1f;

        public GameObject cameraPrefab;
        public GameObject cameraObject;
        public bool returnCamOnShotEnd = false;
        public bool retainCameraPosition = false;

        public ILog _log;
        CinemaDirector.Cutscene _currenCutscene;
        private Camera __cam;
        private ShotTrack shotTrack;
        List<GameObject> _cutsceneHeroes = new List<GameObject>();

        /// <summary>
        /// Instantiates the prefab whenever the field is null, including after a destroyed Unity
        /// object compares equal to null, so reading this can create a new camera object.
        /// </summary>
        private GameObject _cameraObject
        {
            get
            {
                if (cameraObject == null)
                {
                    cameraObject = (GameObject)GameObject.Instantiate(cameraPrefab);
                }

                return cameraObject;
            }
        }

        /// <summary>
        /// Caches the first Camera under the camera object; reading it forces the camera object to
        /// exist.
        /// </summary>
        private Camera _cam
        {
            get
            {
                if (__cam == null)
                {
                    __cam = _cameraObject.GetComponentInChildren<Camera>();
                }

                return __cam;
            }
        }

        public event Action onCutsceneStop;

        public List<GameObject> cutsceneHeroes
        {
            get
            {
                return _cutsceneHeroes;
            }
        }

        /// <summary>
        /// False until playCutscene has found a ShotTrack and that track has a current shot.
        /// </summary>
        public bool isNearDOF
        {
            get
            {
                if (shotTrack != null && shotTrack.currentShot != null)
                {
                    return shotTrack.currentShot.isNearDOF;
                }

                return false;
            }
        }

        void Awake()
        {
            // Removing the handler before adding it keeps exactly one subscription per child
            // cutscene even if the handler was already attached.
            BattleCutscene[] childs = transform.GetComponentsInChildren<BattleCutscene>();
            for (int i = 0; i < childs.Length; i++)
            {
                childs[i].onDestroy -= cutsceneDestroyed;
                childs[i].onDestroy += cutsceneDestroyed;
            }
        }

        void OnDestroy()
        {
            if (Application.isPlaying)
            {
                // Time is reset in edit mode too, so a preview cannot leave the editor running at
                // timeScaleMod.
                UnityEngine.Object.Destroy(cameraObject.gameObject);
            }

            Time.timeScale = 1f;
        }

        public void init(ILog log)
        {
            _log = log;
        }

        public void shutdown()
        {
        }

        /// <summary>
        /// The cutscene must be a BattleCutscene, because the edit-mode branch and updateHeroesList
        /// use it through that cast.
        /// </summary>
        public void playCutscene(CinemaDirector.Cutscene cutscene)
        {
            _currenCutscene = cutscene;

            var bc = _currenCutscene as BattleCutscene;

            _currenCutscene.transform.SetParent(transform);
            _currenCutscene.transform.localPosition = Vector3.zero;
            _currenCutscene.transform.localEulerAngles = Vector3.zero;

            Time.timeScale = timeScaleMod;
            _currenCutscene.CutsceneFinished -= cutsceneFinished;
            _currenCutscene.CutsceneFinished += cutsceneFinished;

            if (!Application.isPlaying)
            {
                bc.onDestroy -= cutsceneDestroyed;
                bc.onDestroy += cutsceneDestroyed;
            }

            // Deactivating and reactivating reruns the OnDisable and OnEnable of every component
            // in the cutscene before it is set up again.
            _currenCutscene.gameObject.SetActive(false);
            _currenCutscene.gameObject.SetActive(true);

            setPosteffectCam();
            updateHeroesList();

            // Sampling at a tiny time and then at zero pushes every track through an update and
            // back to its start state before playback begins.
            _currenCutscene.UpdateCutscene(1E-09f, true);
            _currenCutscene.UpdateCutscene(0f, true);

            if (Application.isPlaying)
            {
                StartCoroutine(playCoroutine());
            }
            else
            {
                _currenCutscene.PreviewPlay();
            }

            // The heroes are toggled off and on for the same reason as the cutscene above, so
            // their components re-enable after the start pose is applied.
            for (int i = 0; i < _cutsceneHeroes.Count; i++)
            {
                _cutsceneHeroes[i].SetActive(false);
                _cutsceneHeroes[i].SetActive(true);
            }

            // The shot track is looked up last, so isNearDOF reports false for anything queried
            // earlier in this call.
            shotTrack = SceneUtils.findChildRecursive<ShotTrack>(_currenCutscene.gameObject, null);
        }

        /// <summary>
        /// Play is called two frames after playCutscene, once the reactivated objects have had
        /// frames to run.
        /// </summary>
        IEnumerator playCoroutine()
        {
            yield return null;
            yield return null;

            _currenCutscene.Play();
        }

        public void stopShot()
        {
            if (_currenCutscene != null && _currenCutscene.gameObject != null)
            {
                _currenCutscene.Stop();
            }
        }

        /// <summary>
        /// Every CinemaShot renders through the one shared camera. The camera object is then
        /// parented under the cutscene's child named "Camera". Its local transform is zeroed unless
        /// retainCameraPosition keeps its current offset.
        /// </summary>
        void setPosteffectCam()
        {
            CinemaShot[] cinemaShots = _currenCutscene.transform.GetComponentsInChildren<CinemaShot>();
            for (int i = 0; i < cinemaShots.Length; i++)
            {
                cinemaShots[i].shotCamera = _cam;
            }

            Transform cutsceneCamera = _currenCutscene.transform.findChildRecursive(CutsceneCameraName);

            _cameraObject.transform.SetParent(cutsceneCamera);

            if (!retainCameraPosition)
            {
                _cameraObject.transform.localPosition = Vector3.zero;
                _cameraObject.transform.localEulerAngles = Vector3.zero;
                _cameraObject.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Unparenting before the cutscene is gone keeps the shared camera from being destroyed
        /// along with the cutscene hierarchy.
        /// </summary>
        void cutsceneDestroyed(BattleCutscene cutscene)
        {
            cutscene.onDestroy -= cutsceneDestroyed;

            if (returnCamOnShotEnd)
            {
                _cameraObject.transform.SetParent(null);
            }
        }

        /// <summary>
        /// The handler is removed from the sender because playCutscene subscribes it again on every
        /// play. The camera is detached only in play mode, while onCutsceneStop is raised in both
        /// modes.
        /// </summary>
        void cutsceneFinished(object cutsceneObj, CinemaDirector.CutsceneEventArgs args)
        {
            CinemaDirector.Cutscene cutscene = cutsceneObj as CinemaDirector.Cutscene;
            cutscene.CutsceneFinished -= cutsceneFinished;
            cutscene = null;

            if (Application.isPlaying)
            {
                if (returnCamOnShotEnd)
                {
                    _cameraObject.transform.SetParent(null);
                }
            }

            if (onCutsceneStop != null)
            {
                onCutsceneStop();
            }
        }

        /// <summary>
        /// Each hero name becomes a path by appending ".pelvis", so "hero1" is looked up as
        /// "hero1.pelvis" below the cutscene. Names that resolve to nothing are skipped, so the
        /// list can be shorter than the hero list.
        /// </summary>
        private void updateHeroesList()
        {
            _cutsceneHeroes.Clear();

            BattleCutscene battleCutscene = _currenCutscene as BattleCutscene;
            string[] heroesList = battleCutscene.getHeroesList();

            for (int i = 0; i < heroesList.Length; i++)
            {
                GameObject heroController = SceneUtils.objectByFuzzyPath(heroesList[i] + "." + HeroPelvisName, _currenCutscene.transform);

                if (heroController != null)
                {
                    _cutsceneHeroes.Add(heroController);
                }
            }
        }
    }
