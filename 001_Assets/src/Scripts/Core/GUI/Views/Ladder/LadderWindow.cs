/*
 * Ladder dialog that switches between clan and player lists, owns the tab panel and the loading
 * state, and forwards tab changes to subscribers. Data comes in through initClanLadder or
 * initPlayerLadder. These activate the matching view and start a coroutine that waits for the end
 * of the frame, numbers entries from 1, and passes the list and current profile to the view.
 * Profiles are write-only from outside and are read only by those coroutines. A tab change sets
 * the view's daily mode, resets the scroll content, then raises onTabChangedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Data.GameObjects;
using Data.GameObjects.Clan;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Ladder
{
    public class LadderWindow : GUIDialog, ILadderWindow
    {
        [SerializeField]
        protected GameObject _content;
        [SerializeField]
        protected GUILocalized _guiLocalized;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _subTitle;
        [SerializeField]
        private ClanLadderView _clanLadder;
        [SerializeField]
        private PlayerLadderView _playerLadder;
        [SerializeField]
        private RectTransform _clanContent;
        [SerializeField]
        private RectTransform _playerContent;

        [SerializeField]
        private TabPanel _tabPanelPref;

        private TabPanel<LadderTabs> _tabPabel;

        private LadderType _ladderType;

        private LadderTabs _ladderTabs;

        public event Action<LadderTabs> onTabChangedEvent;

        /// <summary>
        /// Setting the type also translates the title for clans or players.
        /// </summary>
        public LadderType LadderType
        {
            get
            {
                return _ladderType;
            }

            set
            {
                if (value == LadderType.Clan)
                {
                    _guiLocalized.translate("clans", _title);
                }
                else
                {
                    _guiLocalized.translate("players", _title);
                }
                _ladderType = value;
            }
        }

        public GOUserInfoWrapper myProfile { private get; set; }
        public GOClanMeta clanProfile { private get; set; }

        protected override void Start()
        {
            base.Start();

            // The tab panel is built in Start, so the tab-based coroutine checks depend on Start
            // having run.
            _tabPabel = _tabPanelPref.init<LadderTabs>();
            _tabPabel.onSelected += onTabChanged;
            _tabPabel.currentTab = LadderTabs.global;
            _ladderTabs = LadderTabs.global;

            // Both views begin in global mode with the podium visible.
            _clanLadder.isDaily = false;
            _playerLadder.isDaily = false;
        }

        public void initClanLadder(List<GOClanMeta> data)
        {
            _clanLadder.gameObject.SetActive(true);
            _playerLadder.gameObject.SetActive(false);
            StartCoroutine(initClanList(data));
        }

        private IEnumerator initClanList(List<GOClanMeta> data)
        {
            // Waiting until the end of the frame lets a profile assigned right after this call, in
            // the same frame, be picked up.
            yield return new WaitForEndOfFrame();

            for (int index = 0; index < data.Count; index++)
            {
                // Overwrites positions by list order: three entries get 1, 2, 3. The separate
                // profile keeps its own position, such as -1.
                data[index].position = index + 1;
            }
            if (_tabPabel.currentTab == LadderTabs.global)
            {
                _clanLadder.SetupPoolItem(data, clanProfile);
            }
            else
            {
                _clanLadder.SetupPoolItem(data, clanProfile);
            }
        }

        public void initPlayerLadder(List<GOUserInfoWrapper> data)
        {
            _clanLadder.gameObject.SetActive(false);
            _playerLadder.gameObject.SetActive(true);
            StartCoroutine(initPlayerList(data));
        }

        private IEnumerator initPlayerList(List<GOUserInfoWrapper> data)
        {
            yield return new WaitForEndOfFrame();

            for (int index = 0; index < data.Count; index++)
            {
                data[index].data.position = index + 1;
            }

            if (_tabPabel.currentTab == LadderTabs.global)
            {
                _playerLadder.SetupPoolItem(data, myProfile);
            }
            else
            {
                _playerLadder.SetupPoolItem(data, myProfile);
            }
        }

        public void changeLoading(bool value)
        {
            // Content is hidden while loading and shown again when loading ends.
            loadingActive = value;
            _content.SetActive(!value);
        }
        private void onTabChanged(LadderTabs tab)
        {
            _ladderTabs = tab;
            _subTitle.gameObject.SetActive(tab == LadderTabs.daily);
            if (_ladderType == LadderType.Clan)
            {
                // The view's mode changes before the event is raised, so the data requested in
                // response arrives at a view already in the right mode.
                _clanLadder.isDaily = tab == LadderTabs.daily;
                // Resets the content offset so the new list starts at the top.
                _clanContent.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                _playerLadder.isDaily = tab == LadderTabs.daily;
                _playerContent.localPosition = new Vector3(0, 0, 0);
            }
            if (onTabChangedEvent != null)
                onTabChangedEvent(tab);
        }
    }
}
