/*
 * Hosts the news feed list and acts as the carousel's factory, creating NewsFeedViewItem cards
 * that are each wired back to this window as owner. The first setData builds the carousel. Later
 * calls merge entries by ident and rebuild only when entries were added or removed, otherwise
 * re-initialising the matching cards in place. The filter dropdown rebuilds the carousel from
 * reward-only or non-reward entries; any other filter value shows every entry. Clan info, offer
 * data and requirements are kept here for cards to read, and card clicks are forwarded to the
 * onClaimClick and onOpenClick subscribers.
 */
using Data.GameObjects;
using Data.GameObjects.Clan;
using Game;
using Game.Auxiliary;
using Game.Quest;
using GameGUI.Carousel;
using GameGUI.Panels.Transition;
using StringInject;
using System;

using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI.Windows.NewsFeed
{
    public class NewsFeedWindow : GUIDialog, INewsFeedView, ICarouselFactory<NewsFeedInfoWrapper>
    {
        #region Unity editor fields

        [SerializeField]
        private ButtonExtended _filterBtn;
        [SerializeField]
        private Text _filterText;
        [SerializeField]
        private GameObject _filterItems;
        [SerializeField]
        private TransitionSubbutton[] _filterBtns;

        [SerializeField]
        private CarouselVerticalScroller _scrollRect;

        [SerializeField]
        private NewsFeedViewItem _scrollItemPrefab;

        #endregion

        #region GUIView

        protected override void Awake()
        {
            base.Awake();

            // Toggles the filter dropdown. filterChange closes it again once a choice is made.
            _filterBtn.onClick.AddListener(() =>
            {
                _filterItems.SetActive(!_filterItems.activeSelf);
            });

            foreach (var btn in _filterBtns)
            {
                btn.changeSelected(false);
                btn.initMonoChromeEffect();
            }
            // Sets the filter label to match the starting filter value.
            localization.translate(_filterValue.ToString(), _filterText);
        }

	    #endregion

        #region ICarouselFactory<NewsFeedInfoWrapper>

        /// <summary>
        /// Every created card is tracked in _scrollItems, so it can be found by ident or destroyed
        /// in clearData.
        /// </summary>
        public ICarouselItem<NewsFeedInfoWrapper> Create(RectTransform parent)
        {
            var item = _scrollItemPrefab.gameObject.InstantiateInParent<NewsFeedViewItem>(parent, false);
            item.setOwner(this);

            _scrollItems.Add(item);
            return item;
        }
        
        #endregion

        #region INewsFeedView

	    public event Action<NewsFeedInfoWrapper> onClaimClick;

	    public event Action<NewsFeedInfoWrapper> onOpenClick;

        /// <summary>
        /// Write-only. Setting the current value again does nothing. A new value retranslates the
        /// label and rebuilds the carousel with the filter applied.
        /// </summary>
        public NewsFeedFilter filterValue
        {
            set
            {
                if (_filterValue != value)
                {
                    _filterValue = value;
                    localization.translate(_filterValue.ToString(), _filterText);
                    updateFilteredData();
                }
            }
        }

        public GOClanInfo clanInfo
        {
            get { return _clanInfo; }
        }

        public OfferData offerData
        {
            get { return _offerData; }
        }

        public Dictionary<Data.GameObjects.GONewsSubtype, List<Game.Requirements.Requirement>> requirements
        {
            get { return _requirements; }
            set { _requirements = value; }
        }

        /// <summary>
        /// The first call copies the incoming list, so later changes the caller makes to it do not
        /// affect _data.
        /// </summary>
        public void setData(List<NewsFeedInfoWrapper> data)
        {
            if (_data == null)
            {
                _data = new List<NewsFeedInfoWrapper>();
                for (var i = 0; i < data.Count; ++i)
                {
                    _data.Add(data[i]);
                }
                createCarousel();
            }
            else
            {
                updateData(data);
            }
        }

        /// <summary>
        /// Two-pass merge by ident. Example: _data [A,B,C] and incoming [B,D,C]. The first pass
        /// removes A, leaving [B,C]. The second pass replaces B, inserts D at index 1 to give
        /// [B,D,C], and replaces C. Because of the removal and insertion, the carousel is rebuilt.
        /// With no insertions or removals, only existing cards are re-initialised.
        /// </summary>
        private void updateData(List<NewsFeedInfoWrapper> data)
        {
            var createCarousel = false;
            for (var i = _data.Count - 1; i >= 0; --i)
            {
                var index = data.FindIndex(e => e.ident == _data[i].ident);
                if (index < 0)
                {
                    _data.RemoveAt(i);
                    createCarousel = true;
                }
            }
            for (var i = 0; i < data.Count; ++i)
            {
                var index = _data.FindIndex(e => e.ident == data[i].ident);
                if (index >= 0)
                {
                    _data[index] = data[i];
                }
                else
                {
                    _data.Insert(i, data[i]);
                    createCarousel = true;
                }
            }
            if (createCarousel)
            {
                clearData();
                this.createCarousel();
            }
            else
            {
                for (var i = 0; i < _data.Count; ++i)
                {
                    // Only cards the carousel has already created are found here and refreshed.
                    var item = _scrollItems.Find(e => e.Data.ident == _data[i].ident);
                    if (item != null)
                    {
                        item.Init(_data[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the visible cards so clan leader-change entries pick up the clan. Before the
        /// first carousel exists, the value is only stored.
        /// </summary>
        public void setClanData(GOClanInfo clanInfo)
        {
            _clanInfo = clanInfo;
            if (_carousel != null)
            {
                _carousel.UpdateCurrentItems();
            }
        }

        public void setOfferData(OfferData offerData)
        {
            _offerData = offerData;
            if (_carousel != null)
            {
                _carousel.UpdateCurrentItems();
            }
        }

        /// <summary>
        /// The dropdown index is cast directly to NewsFeedFilter, and the dropdown closes after the
        /// choice.
        /// </summary>
        public void filterChange(int index)
	    {
	        filterValue = (NewsFeedFilter)index;
	        _filterItems.SetActive(false);
	    }

	    /// <summary>
	    /// Plays the reward animation from the claim button of the card with this ident. Nothing
	    /// happens if that card has not been created.
	    /// </summary>
	    public void showClaim(string ident, RecompenseHelper recompense)
	    {
	        var item = _scrollItems.Find(e => e.Data.ident == ident);
	        if (item != null)
	        {
                RewardBlender.load().showUI(item.claimTransform.position, recompense);
	        }
	    }

        public void onClaimButtonClick(NewsFeedInfoWrapper item)
        {
            if (onClaimClick != null)
            {
                onClaimClick(item);
            }
        }

        public void onOpenButtonClick(NewsFeedInfoWrapper item)
        {
            if (onOpenClick != null)
            {
                onOpenClick(item);
            }
        }

        #endregion

        #region

	    /// <summary>
	    /// Destroys every card and forgets it, ahead of building a new carousel.
	    /// </summary>
	    private void clearData()
	    {
	        for (var i = 0; i < _scrollItems.Count; ++i)
	        {
	            Destroy(_scrollItems[i].gameObject);
	        }
	        _scrollItems.Clear();
	    }

        /// <summary>
        /// Builds a new carousel each time and fills it from _data, filtered by comparing each
        /// entry's info.type string with the reward type name.
        /// </summary>
        private void createCarousel()
        {
            _carousel = new Carousel<NewsFeedInfoWrapper>(_scrollRect, this, cellSize: 2);
            _carousel.ResetScroller();
            var data = _data;
	        switch (_filterValue)
	        {
	            case NewsFeedFilter.Reward:
	                data = _data.Where(e => e.info.type == GONewsType.reward.ToString()).ToList();
	                break;
	            case NewsFeedFilter.NonReward:
	                data = _data.Where(e => e.info.type != GONewsType.reward.ToString()).ToList();
	                break;
	        }
	        _carousel.Init(data);
        }

        private void updateFilteredData()
        {
            clearData();
            createCarousel();
        }

	    #endregion

        #region Fields

        private NewsFeedFilter _filterValue;

        private GOClanInfo _clanInfo;
        private OfferData _offerData;

        /// <summary>
        /// Maps a news subtype to the requirement rows its cards show. It starts empty, so no card
        /// shows requirements until it is set.
        /// </summary>
        private Dictionary<Data.GameObjects.GONewsSubtype, List<Game.Requirements.Requirement>> _requirements = new Dictionary<GONewsSubtype, List<Game.Requirements.Requirement>>();

        private Carousel<NewsFeedInfoWrapper> _carousel;
        private List<NewsFeedInfoWrapper> _data;
        private List<NewsFeedViewItem> _scrollItems = new List<NewsFeedViewItem>();

        #endregion
    }
}
