/*
 * Generic base for scrolling user lists. A Carousel built over the scroll rect calls back into
 * this class, as ICarouselFactory, to Create item views, while the class remembers which user's
 * context submenu is open. Opening the submenu on the last element, in a list of at least four
 * items, enlarges the content by ContextSize and clamps scrolling. Closing the submenu, or
 * dragging the list more than ScrollDelta, undoes this. One ProfileView is loaded into the item
 * prefab, and user_profile_change events refresh the matching entries in userElements.
 */
using Common;
using Core;
using Data.GameObjects;
using Game;
using GameGUI.Carousel;
using GameGUI.Windows;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameGUI
{
    public abstract class UserView<ItemType, ItemDataType> :
        MonoBehaviour,
        ICarouselFactory<ItemDataType>
        where ItemType : PersonElement<ItemDataType>
        where ItemDataType : class
    {
        private readonly LazyInjection<IEventDispatcher> _eventDispatcher = new LazyInjection<IEventDispatcher>();

        [SerializeField]
        private CarouselVerticalScroller _scrollRect;
        [SerializeField]
        protected ItemType userPrefab;
        [SerializeField]
        private GameObject _profileViewGO;
        [SerializeField]
        private GameObject _emptyText;

        protected LazyInjection<IPlayerState> _playerState = new LazyInjection<IPlayerState>();

        /// <summary>
        /// Compared with the id passed to activateContext; only this user can trigger the extra
        /// content space.
        /// </summary>
        public string lastElementUserId;
        /// <summary>
        /// Searched by user_id when closing a submenu or applying profile updates; clearData
        /// destroys and empties it when a new source is set.
        /// </summary>
        public List<ItemType> userElements = new List<ItemType>();
        public float profileWidth;

        private Carousel<ItemDataType> _carousel;
        private string _lastOpenUserContext;
        private float _contentLastPos;
        /// <summary>
        /// Item count of the last data source; changeLastElement needs at least ContextVisibleItems
        /// (4).
        /// </summary>
        private int size;
        /// <summary>
        /// True while the content is enlarged by ContextSize, so that the enlargement is added and
        /// removed at most once per opening.
        /// </summary>
        private bool isLastChange;

        private const int ContextVisibleItems = 4;
        private const int ContextSize = 160;
        private const int ScrollDelta = 10;

        public abstract ICarouselItem<ItemDataType> Create(RectTransform parent);

        public void Awake()
        {
            addProfileView();
        }

        /// <summary>
        /// Compares the content's y position with the previous frame's. A move of more than 10
        /// units while mouse button 0 is held counts as a drag and closes any open submenu.
        /// </summary>
        private void LateUpdate()
        {
            if (_scrollRect != null)
            {
                var delta = Math.Abs(_contentLastPos - _scrollRect.Content.position.y);
                if (delta > ScrollDelta && Input.GetMouseButton(0))
                {
                    deactivateLastContext();
                }

                _contentLastPos = _scrollRect.Content.position.y;
            }
        }

        /// <summary>
        /// Builds a new carousel on every call, after destroying the old item objects. The empty
        /// text is shown only when content has no entries.
        /// </summary>
        public void setDataSource(List<ItemDataType> content)
        {
            clearData();
            _carousel = new Carousel<ItemDataType>(_scrollRect, this, null, null, 2);
            _carousel.ResetScroller();
            _carousel.Init(content);
            size = content.Count;
            isLastChange = false;
            if (_emptyText != null)
            {
                _emptyText.SetActive(size == 0);
            }
        }

        /// <summary>
        /// Runs only while the prefab has no profileView, so the widget is loaded and the listener
        /// added only while that stays unset. A profileWidth of zero keeps the widget's own width.
        /// </summary>
        public void addProfileView()
        {
            if (userPrefab.profileView == null)
            {
                var profileView = TheGame.ioc.getClass<IGUILoader>(false).loadWidget<ProfileView>(_profileViewGO.transform);
                profileView.isStatusSync = true;
                userPrefab.profileView = profileView;
                if (profileWidth != 0)
                {
                    userPrefab.profileView.width = profileWidth;
                }

                _eventDispatcher.instance.addEventListener("user_profile_change", updateUsersFromList);
            }
        }

        /// <summary>
        /// Closes the remembered user's submenu if its item is still in userElements, and removes
        /// the ContextSize enlargement if it was applied. Scrolling is returned to elastic in every
        /// case.
        /// </summary>
        public void deactivateLastContext()
        {
            ItemType element = userElements.Find(x => x.user_id == _lastOpenUserContext);
            if (element != null)
            {
                _lastOpenUserContext = string.Empty;
                element.closeSubMenu();
            }

            if (isLastChange)
            {
                isLastChange = false;
                _scrollRect.Content.offsetMax = new Vector2(_scrollRect.Content.offsetMax.x, _scrollRect.Content.offsetMax.y - ContextSize);
            }

            _scrollRect.Movement = CarouselScroller.MovementType.Elastic;
        }

        /// <summary>
        /// Pairs with the listener added in addProfileView.
        /// </summary>
        protected void OnDestroy()
        {
            _eventDispatcher.instance.removeEventListener("user_profile_change", updateUsersFromList);
        }

        protected virtual void setUpdateUsers(GOUserInfoWrapper userInfo)
        {
            ItemType target = userElements.Find(x => x.user_id == userInfo.id);
            if (target != null)
            {
                target.setUserInfo(userInfo);
            }
        }

        /// <summary>
        /// Any submenu already open is closed first. Passing the id that was open leaves none
        /// remembered, while any other id becomes the open one. Extra space is added only for
        /// lastElementUserId when nothing was open before: with A open, tapping the last user L
        /// closes A and does not enlarge the content.
        /// </summary>
        protected void activateContext(string userId)
        {
            var changed = false;
            var isCurrentElement = _lastOpenUserContext == userId;
            if (!string.IsNullOrEmpty(_lastOpenUserContext))
            {
                changed = true;
                deactivateLastContext();
            }

            if (!isCurrentElement)
            {
                _lastOpenUserContext = userId;
            }

            if (lastElementUserId == userId && !changed)
            {
                changeLastElement();
            }
        }

        private void changeLastElement()
        {
            // Lists with fewer than 4 items are never enlarged. The flag stops repeated calls from
            // adding another 160 each time.
            if (size >= ContextVisibleItems && !isLastChange)
            {
                isLastChange = true;
                _scrollRect.Movement = CarouselScroller.MovementType.Clamped;
                _scrollRect.Content.offsetMax = new Vector2(_scrollRect.Content.offsetMax.x, _scrollRect.Content.offsetMax.y + ContextSize);
            }
        }

        private void clearData()
        {
            if (userElements.Count > 0)
            {
                foreach (var element in userElements)
                {
                    Destroy(element.gameObject);
                }
                userElements.Clear();
            }
        }

        /// <summary>
        /// Each key, passed through MergeObject.getFieldName, gives a user id, and each value is a
        /// dictionary converted to GOUserInfo. Every entry is wrapped and passed to setUpdateUsers,
        /// which subclasses may override.
        /// </summary>
        private void updateUsersFromList(object value)
        {
            var users = value as Dictionary<string, object>;
            foreach (var element in users)
            {
                var wrap = new GOUserInfoWrapper() { id = MergeObject.getFieldName(element.Key), data = (element.Value as Dictionary<string, object>).asObject<GOUserInfo>() };
                setUpdateUsers(wrap);
            }
        }
    }
}
