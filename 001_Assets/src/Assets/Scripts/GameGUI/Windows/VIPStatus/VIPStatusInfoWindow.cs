/*
 * Dialog that lists every level of one VIP status type in a horizontal carousel. The presenter
 * calls init for the title, then setData, which stores the status and destroys current items, then
 * updateData, which applies the type-specific header and builds or refreshes the carousel.
 * createCarousel expands the status settings into one VIPStatusElementInfo per level and starts
 * the scroll so that the player's current level lands near the centre. The window also acts as the
 * carousel's item factory through Create.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.HeroCollection;
using UnityEngine;
using UnityEngine.UI;

    namespace GameGUI.Windows.VIPStatus
{
    public class VIPStatusInfoWindow : GUIDialog, IVIPStatusInfoView
    {
        [SerializeField] private Text _title;
        [SerializeField] private RectTransform _content;

        [SerializeField] private GameObject _collectionWeightGO;
        [SerializeField] private Image _collectionWeightIcon;
        [SerializeField] private Text _collectionWeightText;
        
        [SerializeField] private CarouselHorizontalScroller _scrollRect;
        [SerializeField] private VIPStatusInfoViewItem _scrollItemPrefab;

        private Carousel<VIPStatusElementInfo> _carousel;
        
        private List<VIPStatusInfoViewItem> _scrollItems = new List<VIPStatusInfoViewItem>();

        private VIPStatusInfo _data;

        private readonly LazyInjection<IHeroCollectionModel> _heroCollectionModel = new LazyInjection<IHeroCollectionModel>();
      
        protected override void Start()
        {
            base.Start();
            updateScrollRect();
        }

        private void updateScrollRect()
        {
            var screenWidth = Math.Abs(GetComponent<RectTransform>().rect.x * 2);
            var offset = Math.Abs(_content.offsetMin.x * 2);

            // Same computation as in the treasure hunt window; e.g. a 1920 width and a content
            // offset of 320 give 800.
            var padding = (screenWidth - offset)/2;
            
            var scrollLayoutGroup = _scrollRect.Content.GetComponent<LayoutGroup>();
            
            var scrollLayoutPadding = scrollLayoutGroup.padding;

            var padingValue = Math.Abs((int)padding);
            // Both writes change the single RectOffset owned by the layout group.
            scrollLayoutGroup.padding.right = padingValue;
            scrollLayoutPadding.left = padingValue;
        }

        public ICarouselItem<VIPStatusElementInfo> Create(RectTransform parent)
        {
            var itemGO = _scrollItemPrefab.gameObject.InstantiateInParent<VIPStatusInfoViewItem>(parent, false);
            // Created items are recorded so clearData can destroy them and updateData can see
            // whether a carousel exists.
            _scrollItems.Add(itemGO);

            return itemGO;
        }

        public void init(string titleLocalization)
        {
            localization.translate(titleLocalization, _title);
        }
        
        public void setData(VIPStatusInfo data)
        {
            _data = data;
            clearData();
        }

        public void updateData()
        {
            updateType(_data.type);
            // setData clears the items, so the updateData call after it always rebuilds.
            if (_data == null || _scrollItems.Count == 0)
            {
                createCarousel();
                return;
            }

            _carousel.UpdateCurrentItems();
        }

        private void updateType(GOVIPStatusType type)
        {
            switch (type)
            {
                case GOVIPStatusType.Collection:
                    // Collection and Payment each set their own window specialization; only
                    // Collection shows the weight header.
                    windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Collection;
                    _collectionWeightGO.gameObject.SetActive(true);
                    _collectionWeightIcon.color = _collectionWeightText.color = GUIConstant.ColorAttention;
                    _collectionWeightIcon.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        Tooltip.show("collection_power", _collectionWeightIcon);
                    });
                    // The weight comes from the injected hero collection model, the same source
                    // the presenter uses for progress.
                    _collectionWeightText.text = GUIUtils.formatNumber(_heroCollectionModel.instance.collectionWeight);
                    break;
                
                case GOVIPStatusType.Payment:
                    windowSpecialized = Interfaces.GameGUI.WindowSpecialized.Shop;
                    _collectionWeightGO.gameObject.SetActive(false);
                    break;
            }
        }

        private void clearData()
        {
            for (var i = 0; i < _scrollItems.Count; i++)
            {
                Destroy(_scrollItems[i].gameObject);
            }
                
            _scrollItems.Clear();
        }

        private void createCarousel()
        {
            clearData();

            _carousel = new Carousel<VIPStatusElementInfo>(_scrollRect, this);
            _carousel.ResetScroller();

            // The settings lists are read by index up to levelsCount, so card_bonus,
            // currency_bonus and level_reqs each need at least that many entries.
            int levelsCount = _data.settings.levelsCount;

            List<VIPStatusElementInfo> data = new List<VIPStatusElementInfo>(levelsCount);
            for (int i = 0; i < levelsCount; i++)
            {
                VIPStatusElementInfo itemData = new VIPStatusElementInfo()
                {
                    level = i + 1,
                    card_bonus = _data.settings.card_bonus[i],
                    currency_bonus = _data.settings.currency_bonus[i],
                    level_reqs = _data.settings.level_reqs[i],
                    data = _data
                };
                data.Add(itemData);
            }
            
            int? firstElequestIndex = null;
            // Levels are 1-based and elements 0-based, so level L sits at index L - 1; level 0
            // gives -1, which never passes the check below.
            int firstIndex = _data.currentLevel - 1;
            int centerElementIndex = GUIUtils.getCenterElementNumber(_scrollRect, _scrollItemPrefab.Rect);
            if (firstIndex >= centerElementIndex)
            {   
                // e.g. current level 6 (index 5) with centerElementIndex 2 starts the carousel at
                // index 3.
                firstElequestIndex = firstIndex - centerElementIndex;
            }
            
            // The start scroll callback is set only when a start index exists; low levels keep the
            // default position.
            Action setStartElement = firstElequestIndex.HasValue ? () => GUIUtils.scrollInitCallback(_scrollRect, _scrollItemPrefab.Rect) : null;
            
            _carousel.Init(data, false, setStartElement, firstElequestIndex);
        }
    }
}
