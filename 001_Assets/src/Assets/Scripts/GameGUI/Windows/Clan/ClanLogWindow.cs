/*
 * Shows the clan log with a drop-down filter. The filter can be stash, rating or members. setLogs
 * stores the full list, and changing the filter (or the list) keeps only the entry types that
 * belong to the current filter. It stamps that filter onto each kept entry so that ClanLogElement
 * knows which layout to draw, then passes the result to the list view. A click anywhere on the
 * window closes the open drop-down.
 */
using Data.GameObjects;
using Data.GameObjects.Clan;
using GameGUI.Panels.Transition;
using GameGUI.Windows.Clan.Ladder;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI.Windows.Clan
{
    public class ClanLogWindow : GUIDialog, IPointerClickHandler
    {
        [SerializeField] private ClanInfoView _clanInfo;
        [SerializeField] private ClanLogView _logs;
        [SerializeField] private ButtonExtended _mainBtn;
        [SerializeField] private Text _mainTxt;
        [SerializeField] private TextMeshProUGUI _emptyText;
        [SerializeField] private GameObject _filterItems;
        [SerializeField] private GUILocalized _guiLocalized;
        [SerializeField] private TransitionSubbutton[] _filterBtns;

        private List<GOClanLog> clanLogList = new List<GOClanLog>();
        private ClanLogFilter _logFilter;
        /// <summary>
        /// These are localisation keys for the main button caption. They are indexed by the numeric
        /// value of ClanLogFilter, so their order must match the enum.
        /// </summary>
        private List<string> filterNames = new List<string>(){"log_stash", "log_rating", "log_members"};

        /// <summary>
        /// Setting the filter updates the caption, stores the value and rebuilds the visible list
        /// straight away. This happens even if the filter is unchanged.
        /// </summary>
        public ClanLogFilter logFilter
        {
            set
            {
                _guiLocalized.translate(filterNames[(int)value], _mainTxt);
                _logFilter = value;
                changeLogsData();
            }
        }
        
        public bool setEmptyTextVisible
        {
            set {_emptyText.gameObject.SetActive(value);}
        }
        
        protected override void Awake()
        {
            base.Awake();
            // The main button only toggles the filter drop-down. The choice itself comes through
            // filterChange.
            _mainBtn.onClick.AddListener(()=>{_filterItems.SetActive(!_filterItems.activeSelf);});
            foreach(var b in _filterBtns)
            {
                b.changeSelected(false);
                b.initMonoChromeEffect();
            }
        }
        public void OnPointerClick(PointerEventData eventData)
        {
            if(_filterItems.activeSelf)
            {
                _filterItems.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The index from the filter buttons is cast directly to ClanLogFilter, so button indices
        /// must match the enum values.
        /// </summary>
        public void filterChange(int index)
        {
            logFilter = (ClanLogFilter)index;
            _filterItems.SetActive(false);
        }

        public void setClanData(string clanId, GOInnerClanInfo clanDataInfo, int clanMembers, int online = -1)
        {
            _clanInfo.update(clanId, clanDataInfo.name, clanDataInfo.avatar);
            _clanInfo.updateMembersCount(clanMembers, online);
        }

        /// <summary>
        /// Replaces the whole list, then rebuilds the view for whatever filter is current.
        /// </summary>
        public void setLogs(List<GOClanLog> logs)
        {
            clanLogList = logs;
            changeLogsData();
        }

        /// <summary>
        /// Each case is a lazy query. The foreach changes logFilter on the shared GOClanLog
        /// objects, which are the same ones held in clanLogList. An entry such as boss or event is
        /// kept by both the rating and stash filters, so it is re-stamped whenever the filter
        /// changes.
        /// </summary>
        private void changeLogsData()
        {
            switch (_logFilter)
            {
                case ClanLogFilter.clan_event_log:
                    var eventList = clanLogList.Where(x => x.type == ClanLogType.boss || x.type == ClanLogType.@event || x.type == ClanLogType.war_finish || x.type == ClanLogType.season_finish);
                    foreach (var item in eventList)
                    {
                        item.logFilter = _logFilter;
                    }
                    _logs.setDataSource(eventList.ToList());
                    if(_loading.gameObject.activeSelf)
                        _emptyText.gameObject.SetActive(false);
                    break;
                case ClanLogFilter.clan_stash_log:
                    // The stash filter is the rating set (boss, event, war_finish, season_finish)
                    // plus salary and war_start.
                    var stashList = clanLogList.Where(x => x.type == ClanLogType.boss || x.type == ClanLogType.@event || x.type == ClanLogType.war_finish || x.type == ClanLogType.salary || x.type == ClanLogType.war_start || x.type == ClanLogType.season_finish);
                    foreach (var item in stashList)
                    {
                        item.logFilter = _logFilter;
                    }
                    _logs.setDataSource(stashList.ToList());
                    if(_loading.gameObject.activeSelf)
                        _emptyText.gameObject.SetActive(false);
                    break;
                case ClanLogFilter.clan_member:
                    var membersList = clanLogList.Where(x => x.type == ClanLogType.join || x.type == ClanLogType.kick || x.type == ClanLogType.leave || x.type == ClanLogType.promote || x.type == ClanLogType.reduce);
                    foreach (var item in membersList)
                    {
                        item.logFilter = _logFilter;
                    }
                    _logs.setDataSource(membersList.ToList());
                    if(_loading.gameObject.activeSelf)
                        _emptyText.gameObject.SetActive(false);
                    break;
                default:
                    break;
            }
        }
    }
}
