/*
 * Base list for search results, backed by a SearchDataSource and shown through a Carousel that
 * gets this view as its row factory. setDataSource subscribes to the source. A full update
 * destroys the tracked rows, builds a new carousel and copies every item into content. A data
 * update refills content in place, unless nothing has been built yet. Create instantiates a row,
 * lets the subclass wire its events in initElement and tracks the row in _items, so clearData can
 * destroy it later.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GameGUI.Windows
{
    public abstract class ClanListView<DataType, ItemType> : MonoBehaviour, ICarouselFactory<DataType> where ItemType : MonoBehaviour, ICarouselItem<DataType>
    {
        [SerializeField]
        GameGUI.Carousel.CarouselVerticalScroller _scrollRect;

        [SerializeField]
        ItemType _itemPrefab;

        [SerializeField] GameObject _profileViewGO;

        /// <summary>
        /// Width applied to the loaded profile widget in Awake; zero keeps the widget's own width.
        /// </summary>
        public float profileWidth;
        protected abstract void initElement(ItemType element);

        protected List<ItemType> _items = new List<ItemType>();

        protected SearchDataSource<DataType> _dataSource;

        private Carousel<DataType> _carousel;

        protected LazyInjection<Game.IPlayerState> _playerState = new LazyInjection<Game.IPlayerState>();

        /// <summary>
        /// The list handed to the carousel in onUpdate; onDataUpdate refills this same list object
        /// instead of replacing it.
        /// </summary>
        List<DataType> content;

        public event System.Action onGetNextElements;

        protected void Awake()
        {

            // Only PersonElement prefabs get a profile widget, loaded under _profileViewGO and
            // assigned to the prefab itself.
            PersonElement<DataType> person = _itemPrefab as PersonElement<DataType>;
            if (person != null)
            {
                ProfileView _profileView = TheGame.ioc.getClass<IGUILoader>(false).loadWidget<ProfileView>(_profileViewGO.transform, false);
                person.profileView = _profileView;

                if (profileWidth != 0)
                {
                    person.profileView.width = profileWidth;
                }
            }

            ClanElement clanElement = _itemPrefab as ClanElement;
            if (clanElement != null)
            {
                ClanInfoView clanInfoView = TheGame.ioc.getClass<IGUILoader>(false).loadWidget<ClanInfoView>(_profileViewGO.transform, false);
                clanElement.clanInfo = clanInfoView;
                // The clan info widget width is fixed here, unlike the configurable profileWidth
                // used for person rows.
                clanInfoView.width = 800;
            }
        }

        void OnDestroy()
        {
            // Unsubscribing lets a data source that outlives this view stop calling into it once
            // it is destroyed.
            if (_dataSource != null)
            {
                _dataSource.OnUpdate -= onUpdate;
                _dataSource.OnDataUpdate -= onDataUpdate;
            }
            clearData();
        }

        public ICarouselItem<DataType> Create(RectTransform parent)
        {
            // Every created row is tracked in _items; clearData destroys them and PlayerListView
            // finds rows there by user id.
            ItemType item = _itemPrefab.gameObject.InstantiateInParent<ItemType>(parent);
            initElement(item);
            _items.Add(item);
            return item as ICarouselItem<DataType>;
        }

        public void setDataSource(SearchDataSource<DataType> dataSource)
        {
            // Detaching from the previous source first keeps its later events from reaching this
            // view; clearData then drops rows built from the old data.
            if (_dataSource != null)
            {
                _dataSource.OnUpdate -= onUpdate;
                _dataSource.OnDataUpdate -= onDataUpdate;
            }
            clearData();


            // A null dataSource throws on the subscription below, after the old source has already
            // been detached.
            _dataSource = dataSource;
            _dataSource.OnUpdate += onUpdate;            
            _dataSource.OnDataUpdate += onDataUpdate;

        }

        public void updateCurrentItems()
        {
            if (_carousel != null)
                _carousel.UpdateCurrentItems();
        }

        void clearData()
        {
            if (_items.Count > 0)
            {
                foreach (var item in _items)
                {
                    Destroy(item.gameObject);
                }
                _items.Clear();
            }
        }

        protected virtual void onUpdate()
        {
            clearData();

            _carousel = new Carousel<DataType>(_scrollRect, this, null, null, 2);
            // Each new carousel raises onGetNextElements when its swapEnd callback fires.
            _carousel.swapEnd = () => { if(onGetNextElements!=null) onGetNextElements(); };            

            _carousel.ResetScroller();

            content = new List<DataType>();

            // Copies the source in order, for example a source with 3 items gives content of 3
            // entries before Init.
            for (int i = 0; i < _dataSource.Count; i++)
            {
                content.Add(_dataSource.GetItem(i));
            }

            _carousel.Init(content);
        }

        void onDataUpdate()
        {
            // A data event before any full update, or with no rows built, falls back to a complete
            // rebuild.
            if (content == null || _items.Count == 0)
            {
                onUpdate();
                return;
            }

            // Refills the list the carousel was initialised with, so existing rows are not
            // destroyed.
            content.Clear();
            for (int i = 0; i < _dataSource.Count; i++)
            {
                content.Add(_dataSource.GetItem(i));
            }
        }
    }
}
