/*
 * Advanced search form for clans or players. It is filled from a SearchParameters and, on apply,
 * builds a new one from its inputs and raises onSearchParametersChange. init shows the clan or the
 * player fields for the given tab. setFlags fills the flag list and links flag selection to the
 * preview image. setDefaultValue copies each parameter into the fields, showing a missing numeric
 * minimum as 0, and gives both toggles off and on labels before setting their values.
 */
using UnityEngine.UI; // Required when Using UI elements.
using UnityEngine; // Required when Using UI elements.
using Data;
using System.Collections.Generic;
using System;

namespace GameGUI.Windows.Clan.Ladder
{
    public class ClanSearchWindow : GUIDialog
    {
        [SerializeField]
        InputField _clanNameInput;

        [SerializeField]
        Image _flagRoot;

        [SerializeField]
        Image _selectedFlag;

        [SerializeField]
        ClanFlagList clanFlags;

        [SerializeField]
        InputField _memberInput;

        [SerializeField]
        InputField _ratingInput;

        [SerializeField]
        InputField _powerInput;

        [SerializeField]
        InputField _userRatingInput;

        [SerializeField]
        TabPanel _canJoinToggle;

        [SerializeField]
        TabPanel _onlyWhithoutClanToggle;


        [SerializeField]
        Button searchApplyButton;

        [SerializeField]
        GameObject _clansContent;

        [SerializeField]
        GameObject _usersContent;

        LazyInjection<IClanHelper> _clanHelper = new LazyInjection<IClanHelper>();
        LazyInjection<ILocalization> _localization = new LazyInjection<ILocalization>();

        public event Action<SearchParameters> onSearchParametersChange;

        protected override void Start()
        {
            base.Start();

            searchApplyButton.onClick.AddListener(searchParametersChanged);
        }

        public void init(ClanListPresenter.Tabs searchTab)
        {
            _flagRoot.gameObject.SetActive(searchTab == ClanListPresenter.Tabs.Clans);
            _clansContent.SetActive(searchTab == ClanListPresenter.Tabs.Clans);
            _usersContent.SetActive(searchTab == ClanListPresenter.Tabs.Players);
        }

        public void setFlags(List<string> flags)
        {
            clanFlags.updateFlagList(flags);
            // Selecting a flag in the list updates the preview image through flagSelected.
            clanFlags.onFlagSelected += flagSelected;
        }

        public void setDefaultValue(SearchParameters searchParams)
        {
            clanFlags.selectFlag(searchParams.country);
            // Shows the preview for the preset country directly instead of waiting for a selection
            // event.
            flagSelected(searchParams.country);

            _memberInput.text = searchParams.members_from.HasValue?searchParams.members_from.Value.ToString():"0";
            _ratingInput.text = searchParams.points_from.HasValue ? searchParams.points_from.Value.ToString() : "0";
            _powerInput.text = searchParams.power_from.HasValue ? searchParams.power_from.Value.ToString() : "0";
            _userRatingInput.text = searchParams.raiting_from.HasValue ? searchParams.raiting_from.Value.ToString() : "0";
            _clanNameInput.text = searchParams.name;
            // Toggle labels are set up before their current values are assigned below.
            initToggled();

            _canJoinToggle.current = searchParams.available;
            _onlyWhithoutClanToggle.current = searchParams.without_clan_only;
        }

        void flagSelected(string flagId)
        {
            _selectedFlag.sprite = _clanHelper.instance.getFlagSprite(flagId);
        }

        void initToggled()
        {
            // Index 0 holds the off label and index 1 the on label; both toggles use this order.
            List<string> values = new List<string>() { _localization.instance.localizedOrKey("dialog/settings/toggle/off"), _localization.instance.localizedOrKey("dialog/settings/toggle/on") };
            _canJoinToggle.init(values.ToArray());
            _onlyWhithoutClanToggle.init(values.ToArray());
        }

        void searchParametersChanged()
        {
            SearchParameters newSerchParams = new SearchParameters();
            int members;
            // TryParse leaves 0 on empty or non-numeric text, so every minimum is always set and
            // is 0 rather than null when left blank, for example "abc" sends members_from 0.
            int.TryParse(_memberInput.text, out members);
            newSerchParams.members_from = members;

            int rating;
            int.TryParse(_ratingInput.text, out rating);
            newSerchParams.points_from = rating;

            int power;
            int.TryParse(_powerInput.text, out power);
            newSerchParams.power_from = power;

            int user_rating;
            int.TryParse(_userRatingInput.text, out user_rating);
            newSerchParams.raiting_from = user_rating;

            // An empty country or name leaves that field at the SearchParameters default.
            if (!string.IsNullOrEmpty(clanFlags.selectedFlag))
                newSerchParams.country = clanFlags.selectedFlag;

            if (!string.IsNullOrEmpty(_clanNameInput.text))
                newSerchParams.name = _clanNameInput.text;

            // All fields are read, whichever tab's content init made visible.
            newSerchParams.available = _canJoinToggle.current;
            newSerchParams.without_clan_only = _onlyWhithoutClanToggle.current;

            if (onSearchParametersChange != null)
                onSearchParametersChange(newSerchParams);
        }
    }
}
