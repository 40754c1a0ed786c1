/*
 * Loads the shot prefabs a CutsceneSequence refers to and creates them as inactive children of
 * this object, tracked by path with a reference count. loadSequence walks every shot and,
 * recursively, every linked shot. The first request for a path loads and creates it, and later
 * requests raise its linksCount. onLoadComplete fires when nothing is pending and no sequence walk
 * is in progress. removeShot releases one reference and destroys the instance when the count
 * reaches zero. Because the component also runs in edit mode, destruction uses DestroyImmediate
 * outside play mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Game.Sequences
{
    [ExecuteInEditMode]
    public class SequenceLoader : MonoBehaviour, ISequenceLoader
    {
        private const string ShotFolderPath = "BattleScenes/Shots";
        private Platform.IResourceManager _resourceManager;


        public class LoadedShotInfo
        {
            public CinemaDirector.Cutscene cutscene;
            public int linksCount;
        }

        /// <summary>
        /// _shotsToLoad maps a path to the number of requests made while its load is pending.
        /// _loadedShots maps a path to its instance and reference count.
        /// </summary>
        private Dictionary<string, int>               _shotsToLoad = new Dictionary<string, int>();
        private Dictionary<string, LoadedShotInfo>    _loadedShots = new Dictionary<string, LoadedShotInfo>();
        /// <summary>
        /// While this flag is set, shotLoaded does not raise onLoadComplete, so a whole sequence
        /// produces a single event.
        /// </summary>
        private bool                                  _loadingSequence;
        
        public event Action                                         onLoadComplete;

        private void OnEnable()
        {
            _resourceManager = TheGame.ioc.getClass<Platform.IResourceManager>();
        }

        private void OnDestroy()
        {
            _resourceManager = null;
        }

        public void loadSequence(CutsceneSequence sequence)
        {
            List<SequenceShotBase> shots = sequence.shots;

            _loadingSequence = true;
            for (int i = 0; i < shots.Count; i++) 
            {
                loadShots(shots[i]);
            }
            _loadingSequence = false;
            // An empty path removes nothing and only runs the completion check. With three shots
            // loaded synchronously, each load called shotLoaded while the flag was set, so the
            // event fires once, here.
            shotLoaded(string.Empty);
        }

        /// <summary>
        /// Nothing records visited shots. A shot reachable through several links is requested once
        /// per link and ends with that many references.
        /// </summary>
        private void loadShots(SequenceShotBase shot)
        {
            if (shot == null)
            {
                return;
            }

            loadShot(shot.shotPath);

            foreach (KeyValuePair<string, List<SequenceShotBase>> link in shot.links)
            {
                for (int i = 0; i < link.Value.Count; i++)
                {
                    loadShots(link.Value[i]);
                }
            }
        }

        public void loadShot(string shotPath)
        {
            // For an existing instance, the request raises its count and runs the completion
            // check.
            if (_loadedShots.ContainsKey(shotPath))
            {
                _loadedShots[shotPath].linksCount++;
                shotLoaded(shotPath);
                return;
            }

            // While a load is pending, extra requests only raise the count that prepareNewShot
            // later copies into linksCount.
            if (_shotsToLoad.ContainsKey(shotPath))
            {
                _shotsToLoad[shotPath]++;
                return;
            }

            // The count starts at 1, and loading finishes before this call returns.
            _shotsToLoad.Add(shotPath, 1);
            loadShotSync(shotPath);
        }

        private IEnumerator loadShotAsync(string shotPath)
        {
            ResourceRequest request = Resources.LoadAsync<GameObject>(string.Format("{0}/{1}", ShotFolderPath, shotPath));
            yield return request;
            prepareNewShot(request.asset, shotPath);
        }

        private void loadShotSync(string shotPath)
        {
            UnityEngine.Object loadedShot = _resourceManager.getResource<UnityEngine.Object>(string.Format("{0}/{1}", ShotFolderPath, shotPath));
            prepareNewShot(loadedShot, shotPath);
        }

        private bool prepareNewShot(UnityEngine.Object shot, string shotPath)
        {
            GameObject loadedShot = Instantiate(shot) as GameObject;
            return prepareNewShot(loadedShot, shotPath);
        }

        private bool prepareNewShot(GameObject loadedShot, string shotPath)
        {
            // The prefab's root must carry a CinemaDirector.Cutscene component, because the
            // instance is tracked only through that component.
            CinemaDirector.Cutscene cutscene = loadedShot.GetComponent<CinemaDirector.Cutscene>();
            prepareCutscene(cutscene);

            // linksCount is read from _shotsToLoad before the pending entry is removed. The order
            // matters, because after removal the count is gone.
            LoadedShotInfo info = new LoadedShotInfo { cutscene = cutscene, linksCount = _shotsToLoad[shotPath] };
            _loadedShots.Add(shotPath, info);
            _shotsToLoad.Remove(shotPath);

            shotLoaded(shotPath);
            // The instance is deactivated after shotLoaded. A completion handler raised by that
            // call therefore runs while the object is still active in play mode.
            loadedShot.SetActive(false);

            return true;
        }

        private LoadedShotInfo getShotInfo(string shotPath)
        {
            LoadedShotInfo result = new LoadedShotInfo();
            // TryGetValue sets result to null when the path is missing, so a missing shot returns
            // null and not the new instance created above.
            _loadedShots.TryGetValue(shotPath, out result);
            return result == null ? null : result;
        }

        public CinemaDirector.Cutscene[] getLoadedShots()
        {
            // Copies the instances into an array in the dictionary's enumeration order.
            LoadedShotInfo[] shotInfos = new LoadedShotInfo[_loadedShots.Values.Count];
            _loadedShots.Values.CopyTo(shotInfos, 0);

            CinemaDirector.Cutscene[] cutscenes = Array.ConvertAll(shotInfos, (LoadedShotInfo shotInfo) =>
            {
                return shotInfo.cutscene;
            });

            return cutscenes;
        }

        public Dictionary<string, LoadedShotInfo> getLoadedShotsInfo()
        {
            // Returns the live dictionary, so a caller's changes affect this loader's tracking.
            return _loadedShots;
        }

        public CinemaDirector.Cutscene getShot(string shotPath)
        {
            LoadedShotInfo shotInfo = getShotInfo(shotPath);
            return shotInfo == null ? null : shotInfo.cutscene;
        }

        private void prepareCutscene(CinemaDirector.Cutscene cutscene)
        {
            // Each shot is parented to this object at local position zero. In edit mode it is also
            // deactivated at once.
            cutscene.transform.SetParent(transform);

            if (!Application.isPlaying)
            {
                cutscene.gameObject.SetActive(false);
            }

            cutscene.transform.localPosition = Vector3.zero;
        }

        private void shotLoaded(string shotPath)
        {
            // Removes the path from the pending set, then raises onLoadComplete only if no
            // sequence walk is running, nothing is pending, and a handler is attached.
            _shotsToLoad.Remove(shotPath);
            if (!_loadingSequence && _shotsToLoad.Count == 0 && onLoadComplete != null)
            {
                onLoadComplete();
            }
        }

        /// <summary>
        /// Each call undoes one request. A shot loaded through two links has linksCount 2. The
        /// first call drops it to 1 and hides the shot, and the second destroys it and forgets the
        /// path.
        /// </summary>
        public void removeShot(string path)
        {
            LoadedShotInfo shotInfo = getShotInfo(path);

            if (shotInfo == null || shotInfo.cutscene == null)
            {
                return;
            }

            shotInfo.linksCount--;

            if (shotInfo.linksCount == 0)
            {
                if (Application.isPlaying)
                {
                    DestroyObject(shotInfo.cutscene.gameObject);
                }
                else
                {
                    DestroyImmediate(shotInfo.cutscene.gameObject);
                }
                _loadedShots.Remove(path);
            }
            else
            {
                shotInfo.cutscene.gameObject.SetActive(false);
            }
        }

        public void removeAllShotsWithGameObjects()
        {
            // Iterates children backwards so that indexes stay valid while children are destroyed.
            // Only children with a BattleCutscene component are destroyed, but the whole tracking
            // map is cleared.
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Transform child = transform.GetChild(i);
                if (child.GetComponent<BattleCutscene>() != null)
                {
                    DestroyImmediate(child.gameObject);
                }
            }

            _loadedShots.Clear();
        }

        public void removeAllShots()
        {
            // Destroys every tracked instance whatever its reference count. In play mode, Destroy
            // takes effect at the end of the frame.
            foreach (KeyValuePair<string, LoadedShotInfo> pair in _loadedShots)
            {
                GameObject shot = pair.Value.cutscene.gameObject;

                if (Application.isPlaying)
                {
                    Destroy(shot);
                }
                else
                {
                    DestroyImmediate(shot);
                }
            }

            _loadedShots.Clear();
        }
    }
}
