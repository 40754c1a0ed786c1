/*
 * Mirrors a view model's item list as prefab copies under content, and keeps _items in model order
 * as pairs of data and object, matched with Equals. Assigning viewModel moves the event
 * subscriptions and runs a full sync, and each onRefresh resyncs everything. A model that also
 * implements the event interface can add, remove or replace single items without a full pass.
 * Button clicks are mapped back to their data and passed to listener components on this object and
 * its parents. A second click on the same object within 0.3 seconds of unscaled time counts as a
 * double click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.ListView {
    // Список на экране: для каждого пункта модели (viewModel) - копия префаба в _content, заполняемая через onSetData.
    // Нажатия на элементы передаются слушателям выше по иерархии (IItemClickedListener, IItemDoubleClickedListener).
    public class ItemsListView : MonoBehaviour {

        /// <summary>
        /// These are flags, so Click | DoubleClick enables both kinds at once.
        /// </summary>
        [Flags]
        public enum ClickType {
            None = 0,
            Click = 1,
            DoubleClick = 2,
            Hold = 4,
        }

        private const float DoubleClickInterval = 0.3f;

        [SerializeField] private GameObject[] _prefabs;
        [SerializeField] private Transform _content;
        [SerializeField] private ClickType _clickable = ClickType.Click;

        // данные пункта показаны в его объекте
        public event Action<object, GameObject> onSetData;
        // объект пункта получил новые данные вместо прежних (было, стало, объект)
        public event Action<object, object, GameObject> onResetData;
        // объект пункта, добавленного моделью (onAdded), создан и поставлен на место
        public event Action<GameObject> onAdded;
        // пункт удаляется моделью: объект отдаётся слушателю (он сам его уберёт), без слушателя - уничтожается
        public event Action<GameObject> onRemoving;

        // выбор префаба для данных; по умолчанию - первый
        public Func<GameObject[], object, GameObject> prefabSelection;

        private IItemsListViewModel _viewModel;
        /// <summary>
        /// Keys are compared with Equals, so two equal data items are indistinguishable: lookups
        /// always find the first.
        /// </summary>
        private readonly List<KeyValuePair<object, GameObject>> _items = new List<KeyValuePair<object, GameObject>>();
        private GameObject _lastClicked;
        /// <summary>
        /// Negative infinity ensures the very first click can never count as a double.
        /// </summary>
        private float _lastClickTime = float.NegativeInfinity;

        public ClickType clickable { get { return _clickable; } set { _clickable = value; } }

        /// <summary>
        /// Without an assigned _content, items go directly under this object's transform.
        /// </summary>
        public Transform content { get { return _content != null ? _content : transform; } }

        public IItemsListViewModel viewModel {
            get { return _viewModel; }
            set {
                // Assigning the same model again does nothing, so it does not force a resync.
                if (_viewModel == value)
                    return;

                // Unsubscribing before the switch stops the old model's events from reaching this
                // view.
                unsubscribe();
                _viewModel = value;
                subscribe();
                sync();
            }
        }

        public GameObject getItemObject(object data) {
            int index = _items.FindIndex(pair => Equals(pair.Key, data));
            return index < 0 ? null : _items[index].Value;
        }

        private void OnDestroy() {
            // This removes this view's handlers from the model when the object is destroyed.
            unsubscribe();
        }

        private void subscribe() {
            if (_viewModel == null)
                return;

            _viewModel.onRefresh += sync;

            var eventModel = _viewModel as IItemsListViewEventModel;
            if (eventModel != null) {
                eventModel.onAdded += onModelAdded;
                eventModel.onRemoving += onModelRemoving;
                eventModel.onRefreshed += onRefreshed;
            }
        }

        private void unsubscribe() {
            if (_viewModel == null)
                return;

            _viewModel.onRefresh -= sync;

            var eventModel = _viewModel as IItemsListViewEventModel;
            if (eventModel != null) {
                eventModel.onAdded -= onModelAdded;
                eventModel.onRemoving -= onModelRemoving;
                eventModel.onRefreshed -= onRefreshed;
            }
        }

        // объекты пунктов по текущему списку модели: прежние остаются, новые создаются, лишние удаляются
        private void sync() {
            // The previous pairs are kept aside so that matching data reuses its existing object
            // instead of creating a new one.
            var previous = new List<KeyValuePair<object, GameObject>>(_items);
            _items.Clear();

            int count = _viewModel == null ? 0 : _viewModel.count;
            for (int i = 0; i < count; i++) {
                object data = _viewModel.getItem(i);
                // Example: previous [A, B, C] and model [C, A, D]. C and A keep their objects and
                // are reordered, D is created, and B is destroyed.
                int found = previous.FindIndex(pair => Equals(pair.Key, data));
                if (found >= 0) {
                    // A reused object is not refilled; onSetData runs only for newly created
                    // objects.
                    _items.Add(previous[found]);
                    previous.RemoveAt(found);
                } else {
                    _items.Add(new KeyValuePair<object, GameObject>(data, createItem(data)));
                }
                // The sibling order is rewritten to follow the model order.
                _items[i].Value.transform.SetSiblingIndex(i);
            }

            foreach (var pair in previous)
                destroyItem(pair.Value);
        }

        private void onModelAdded(object data, int index) {
            var go = createItem(data);
            // An out-of-range index is clamped. Example: index 10 with 4 items inserts at the end.
            index = Mathf.Clamp(index, 0, _items.Count);
            _items.Insert(index, new KeyValuePair<object, GameObject>(data, go));
            go.transform.SetSiblingIndex(index);

            if (onAdded != null)
                onAdded(go);
        }

        private void onModelRemoving(object data) {
            int index = _items.FindIndex(pair => Equals(pair.Key, data));
            if (index < 0)
                return;

            var go = _items[index].Value;
            _items.RemoveAt(index);
            // The pair is already removed. With a listener, destroying the object is left to that
            // listener.
            if (onRemoving != null)
                onRemoving(go);
            else
                destroyItem(go);
        }

        private void onRefreshed(object was, object now, int index) {
            // The lookup uses the old data; the index argument is not consulted.
            int found = _items.FindIndex(pair => Equals(pair.Key, was));
            if (found < 0)
                return;

            var go = _items[found].Value;
            _items[found] = new KeyValuePair<object, GameObject>(now, go);

            // onResetData takes precedence. onSetData is used only when no reset handler is
            // attached.
            if (onResetData != null)
                onResetData(was, now, go);
            else if (onSetData != null)
                onSetData(now, go);
        }

        private GameObject createItem(object data) {
            // Without prefabSelection the first prefab is used, so _prefabs needs at least one
            // entry.
            GameObject prefab = prefabSelection != null ? prefabSelection(_prefabs, data) : _prefabs[0];
            GameObject go = Instantiate(prefab, content, false);
            go.SetActive(true);

            var button = go.GetComponent<Button>();
            // The closure captures the object, not the data. The current data is looked up in
            // _items at click time, so it follows any replacement made by onRefreshed.
            if (button != null)
                button.onClick.AddListener(() => onItemClicked(go));

            if (onSetData != null)
                onSetData(data, go);

            return go;
        }

        private void destroyItem(GameObject go) {
            if (go != null)
                Destroy(go);
        }

        private void onItemClicked(GameObject go) {
            // Clicks on objects no longer in _items are ignored.
            int index = _items.FindIndex(pair => pair.Value == go);
            if (index < 0)
                return;

            object data = _items[index].Key;
            // Unscaled time keeps double-click detection independent of game time scaling.
            bool isDouble = _lastClicked == go && Time.unscaledTime - _lastClickTime <= DoubleClickInterval;
            _lastClicked = go;
            _lastClickTime = Time.unscaledTime;

            // An enabled double click replaces the single-click report. If double clicks are
            // disabled, the second click is reported as an ordinary click.
            if (isDouble && (_clickable & ClickType.DoubleClick) != 0) {
                // The true argument includes inactive parents in the listener search.
                foreach (var listener in GetComponentsInParent<IItemDoubleClickedListener>(true))
                    listener.onItemDoubleClicked(go, data, this);
                return;
            }

            if ((_clickable & ClickType.Click) != 0) {
                foreach (var listener in GetComponentsInParent<IItemClickedListener>(true))
                    listener.onItemClicked(go, data, this);
            }
        }
    }
}
