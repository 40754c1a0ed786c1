/*
 * Dialog with a clans tab and a players tab plus a name search box; it raises events for its
 * listeners instead of searching itself. Start wires the advanced search button, the input field
 * and a tab panel built from a prefab, then selects the Clans tab. Tab changes are only forwarded
 * through onTabChangedEvent, while setTab swaps the flag, the clan list and the player list.
 * Update submits the typed name on Enter or when the on-screen keyboard finishes. If the keyboard
 * stays open after the field loses focus, it restores the last submitted text.
 */
using UnityEngine.UI; // Required when Using UI elements.
using UnityEngine; // Required when Using UI elements.
using System;
using GameGUI.Windows.Chat;

namespace GameGUI.Windows.Clan.Ladder
{
    public class ClanListWindow : GUIDialog
    {
        [SerializeField]
        CustomInputField _clanNameInput;

        [SerializeField]
        GameObject _flagRoot;

        [SerializeField]
        Image _selectedFlag;

        [SerializeField]
        Button advancedSearchButton;

        [SerializeField]
        GameObject emptyLabel;

        [SerializeField]
        ClanListSearchView _clanView;

        [SerializeField]
        PlayerListView _playersView;

        [SerializeField]
        TabPanel _tabPabelPrefab;


        LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();

        public ClanListSearchView clanView { get { return _clanView; } }
        public PlayerListView playersView { get { return _playersView; } }
        TouchScreenKeyboard keyboard;
        /// <summary>
        /// Last text submitted through confirmChangeNameSearch; Update puts it back when keyboard
        /// input is abandoned.
        /// </summary>
        string _searchNameInputLastText;

        TabPanel<ClanListPresenter.Tabs> _tabPabel;

        /// <summary>
        /// Falls back to the enum default until Start has built the tab panel.
        /// </summary>
        public ClanListPresenter.Tabs currentTab { get { return _tabPabel == null ? default(ClanListPresenter.Tabs) : _tabPabel.currentTab; } }

        public event Action<ClanListPresenter.Tabs> onExtendedSearch;
        public event Action<string> onNameSearchChanged;
        public event Action<ClanListPresenter.Tabs> onTabChangedEvent;


        protected override void Start()
        {
            base.Start();

            advancedSearchButton.onClick.AddListener(changeSearchContent);
            // Each edit refreshes the keyboard reference that Update polls.
            _clanNameInput.onValueChanged.AddListener(getKeyboard);

            _tabPabel = _tabPabelPrefab.init<ClanListPresenter.Tabs>();
            _tabPabel.onSelected += onTabChanged;

            // The onSelected handler is already attached, so this initial selection can reach
            // onTabChangedEvent.
            _tabPabel.currentTab = ClanListPresenter.Tabs.Clans;
        }


        public void Update()
        {
            // Return submits once per press, while KeypadEnter submits on every frame it is held
            // down.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
            {
                confirmChangeNameSearch();
            }
            // The keyboard was confirmed while the field still has focus: submit, then drop the
            // reference so this fires once.
            if (keyboard != null && keyboard.done && !keyboard.wasCanceled && _clanNameInput.isFocused)
            {
                confirmChangeNameSearch();
                keyboard = null;
            }
            // The keyboard is still open but focus is lost: treat the input as abandoned and
            // restore the last submitted text.
            if (keyboard != null && !keyboard.done && !keyboard.wasCanceled && !_clanNameInput.isFocused)
            {
                _clanNameInput.text = _searchNameInputLastText;
                keyboard = null;
            }
        }

        public void setEmptyLabel(bool isEmpty)
        {
            emptyLabel.SetActive(isEmpty);
        }


        public void changeSelectedFlag(string flagId)
        {
            _selectedFlag.sprite = _clanHelper.instance.getFlagSprite(flagId);
        }

        public void setSearchClanName(string clanName)
        {
            _clanNameInput.text = clanName;
        }

        public void changeLoading(bool isActive)
        {
            loadingActive = isActive;
        }

        public void setTab(ClanListPresenter.Tabs tab)
        {
            // The flag picker and the clan list show only on Clans; the player list shows only on
            // Players.
            _flagRoot.gameObject.SetActive(tab == ClanListPresenter.Tabs.Clans);
            _clanView.gameObject.SetActive(tab == ClanListPresenter.Tabs.Clans);
            _playersView.gameObject.SetActive(tab == ClanListPresenter.Tabs.Players);
        }


        void confirmChangeNameSearch()
        {
            _searchNameInputLastText = _clanNameInput.text;
            if (onNameSearchChanged != null)
                onNameSearchChanged(_searchNameInputLastText);
        }

        void changeSearchContent()
        {
            // Passing the current tab lets listeners open the search form for that tab.
            if(onExtendedSearch != null)
                onExtendedSearch(_tabPabel.currentTab);
        }

        void getKeyboard(string text)
        {
            keyboard = _clanNameInput.getkeyBoard();
        }

        void onTabChanged(ClanListPresenter.Tabs tab)
        {
            if (onTabChangedEvent != null)
                onTabChangedEvent(tab);
        }
    }
}
