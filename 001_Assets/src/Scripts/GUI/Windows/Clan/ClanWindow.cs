/*
 * The clan dialog, with five tabs (members, requests, candidates, activity and stash) and a header
 * showing the clan's name, avatar, member counts and league. The presenter pushes data in through
 * setClanData and the set...DataSource methods. The window reports tab switches, settings clicks
 * and candidate refresh clicks through its events. Selecting a tab hides every content page except
 * the chosen one and closes open row contexts before onTabChange fires. The requests and
 * candidates tabs follow the player's rank in updateRankSpecific, and the stash tab is shown only
 * for other clans.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Data;
using Data.GameObjects.Clan;

// Class definition
namespace GameGUI.Windows.Clan
{
    public class ClanWindow : GUIDialog
    {
        private const string MemberTabLocPath = "clans/clan_window/tab/members";
        private const string RequestTabLocPath = "clans/clan_window/tab/requests";
        private const string CandidateTabLocPath = "clans/clan_window/tab/candidates";
        private const string ActivityTabLocPath = "dialog/clan_profile/tab/activities";
        private const string StashTabLocPath = "clans/clan_stash/title";


		//
        // UI elements
        //

        [SerializeField] private TabPanel _tabPanel;
        /// <summary>
        /// Indexed by tab index, so the order here must match the labels in initTabPanel.
        /// </summary>
        [SerializeField] private GameObject[] _tabsContent;
        [SerializeField] private GameObject _content;
        [SerializeField] private VerticalLayoutGroup _membersLayout;

        //
        // Carousel UI
        //

        [SerializeField] private MemberView _memberView;
        [SerializeField] private RequestView _requestView;
        [SerializeField] private CandidatesView _candidatesView;
        [SerializeField] private ClanActivityView _clanActivity;
        [SerializeField] private EnemyStashView _stashView;

        // header

        [SerializeField] private ClanInfoView _clanInfo;

        //
        // Inner

        [SerializeField] private Button _clanSettingsBtn;
        [SerializeField] private Image _clanSettingsBtnImg;
        [SerializeField] private Button _refreshCandidatesBtn;

        /// <summary>
        /// The presenter sets this, for the player's own clan, before calling setClanData. While it
        /// is true, a settings click shows a tooltip instead of raising onClanSettingsClick.
        /// </summary>
        public bool isClanInWar;

        private LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();
        // extra

        private string _clanId;
        int _orgMembersLayoutPaddingBottom;

        public event Action<int> onTabChange;
        public event Action onClanSettingsClick;
        public event Action onCandidateRefreshClick;

        public MemberView memberView { get { return _memberView; } }
        public RequestView requestView { get { return _requestView; } }
        public CandidatesView candidatesView { get { return _candidatesView; } }
        public ClanActivityView activityView { get { return _clanActivity; } }
        public EnemyStashView stashView { get { return _stashView; } }

		//*************
        //* Overrides *
        //*************

        protected override void Awake()
        {
            base.Awake();
            initTabPanel();

            // Clearing the listeners first leaves only the handler added below.
            _clanSettingsBtn.onClick.RemoveAllListeners();
            _clanSettingsBtn.onClick.AddListener(() =>
            {
                if(!isClanInWar)
                {
                    if (onClanSettingsClick != null)
                        onClanSettingsClick();
                }
                else
                {
                    Tooltip.show("clan_in_war", _clanSettingsBtn);
                }
            });

            _refreshCandidatesBtn.onClick.RemoveAllListeners();
            _refreshCandidatesBtn.onClick.AddListener(() =>
            {
                if (onCandidateRefreshClick != null)
                    onCandidateRefreshClick();
            });

            _orgMembersLayoutPaddingBottom = _membersLayout.padding.bottom;
        }

        public void setClanData(string clanId, GOInnerClanInfo clanDataInfo, int clanMembers, int online = -1, bool isMyClan = true)
        {
            _clanId = clanId;

            _clanInfo.update(clanId, clanDataInfo.name, clanDataInfo.avatar, -1);
            updateClanMembersCount(clanMembers, online);
            _clanInfo.setLeagueInfo(clanDataInfo.league);
            _clanActivity.setExtraClanData(clanDataInfo);
            _clanActivity.logActive = isMyClan;

            // Index 4 is the stash tab, which is shown only when viewing another clan.
            _tabPanel.tabButton(4).gameObject.SetActive(!isMyClan);

            // The locked sprite is set only here, and this method never puts the normal sprite
            // back.
            if(isClanInWar)
            {
                _clanSettingsBtnImg.sprite = GUIConstant.ButtonLocked;
            }
        }

        public void updateClanMembersCount(int membersCount, int membersOnline)
        {
            _clanInfo.updateMembersCount(membersCount, membersOnline);
        }

        public void setMemberDataSource(List<GOClanMember> members)
        {
            // For an empty list, lastElementUserId keeps its previous value.
            if(members.Any())
                _memberView.lastElementUserId = members.Last().user.id;
            _memberView.setDataSource(members);
            updateRankSpecific();
            _memberView.deactivateLastContext();
        }

        public void updateRankSpecific()
        {
            // The settings button needs both a rank in this clan and the right to change clan
            // settings.
            ClanMemberRank rank = ClanGOHelper.getUserClanRole(_clanId);
            var isCanEdit = ClanGOHelper.PlayerRights.canChangeClanSettings;
            _clanSettingsBtn.transform.parent.gameObject.SetActive(rank != ClanMemberRank.none && isCanEdit);

            // With edit rights, the members layout's offsetMin.y is 0. Without them, it is minus
            // the content's offsetMin.y; for example, a content offset of 80 gives -80, which
            // pushes the layout's bottom edge 80 units down.
            _membersLayout.RectTransform().offsetMin = new Vector2(_membersLayout.RectTransform().offsetMin.x, isCanEdit == true ? 0.0f : -_content.RectTransform().offsetMin.y);
            GUIUtils.updateLayout(_membersLayout);
            
            // Any rank other than none or clan_member counts as leader for tab visibility.
            bool isLeader = rank != ClanMemberRank.none && rank != ClanMemberRank.clan_member;
            showLeaderTabs(isLeader);
        }

        public void setRequestDataSource(List<GOClanRequest> requests)
        {
            if (requests.Any())
                _requestView.lastElementUserId = requests.Last().user.id;
            _requestView.setDataSource(requests);
            _requestView.deactivateLastContext();
        }

        public void setCandidatesDataSource(List<GOClanCandidates> candidates)
        {
            if (candidates.Any())
                _candidatesView.lastElementUserId = candidates.Last().user.id;
            _candidatesView.setDataSource(candidates);
            _candidatesView.deactivateLastContext();
        }

        public void setActivity(List<Profile.Chart> parts)
        {
            _clanActivity.showChart(parts);
        }

        //*************
        //* Functions *
        //*************

        private void initTabPanel()
        {
            // The list order fixes the tab indices: 0 members, 1 requests, 2 candidates, 3
            // activity, 4 stash.
            List<String> tabsText = new List<String>
            {
                _localization.instance.localizedOrKey(MemberTabLocPath),
                _localization.instance.localizedOrKey(RequestTabLocPath),
                _localization.instance.localizedOrKey(CandidateTabLocPath),
                _localization.instance.localizedOrKey(ActivityTabLocPath),
                _localization.instance.localizedOrKey(StashTabLocPath)
            };

            _tabPanel.init(tabsText.ToArray());
            _tabPanel.current = 0;
            _tabPanel.onSelected += ChangeTab;

            // The requests, candidates and stash tabs start hidden. updateRankSpecific shows tabs
            // 1 and 2, and setClanData shows tab 4.
            _tabPanel.tabButton(1).gameObject.SetActive(false);
            _tabPanel.tabButton(2).gameObject.SetActive(false);
            _tabPanel.tabButton(4).gameObject.SetActive(false);
            // The requests tab button is hooked to clan join notifications.
            GameGUI.Notification.NotificationUtils.notifyMeAbout(_tabPanel.tabButton(1).gameObject, GameGUI.Notification.NotificationType.ClanJoin);
        }

        private void ChangeTab(int index)
        {
            // After the pages are switched and contexts closed, onTabChange reaches the
            // presenter's reloadDataTab, which loads the data for that tab.
            foreach (GameObject tab in _tabsContent)
            {
                tab.SetActive(false);
            }
            _tabsContent[index].SetActive(true);

            unfocusedElements();

            if (onTabChange != null)
                onTabChange(index);
        }

        private void unfocusedElements()
        {
            _requestView.deactivateLastContext();
            _candidatesView.deactivateLastContext();
            _clanActivity.unFocus();
        }

        private void showLeaderTabs(bool isLeader)
        {
            _tabPanel.tabButton(1).gameObject.SetActive(isLeader);
            _tabPanel.tabButton(2).gameObject.SetActive(isLeader);
            if (!isLeader)
            {
                // If one of the tabs that was just hidden is selected, the selection falls back to
                // the members tab.
                if (_tabPanel.current == 1 || _tabPanel.current == 2)
                {
                    _tabPanel.current = 0;
                }
            }
        }
    }
}
