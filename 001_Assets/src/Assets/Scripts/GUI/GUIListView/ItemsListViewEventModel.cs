/*
 * Keeps the base model's filtered, sorted list but reports single changes through onAdded,
 * onRemoving and onRefreshed instead of a full onRefresh, so a view can update only the rows that
 * changed. add, remove and replace(was, now) raise only these events. refresh(item) signals that
 * an item changed in place. replace(list) merges new data by calling those methods item by item
 * and then raises the base onRefresh once.
 */
using System;
using System.Collections.Generic;

namespace GameGUI.ListView {
    // Модель списка, сообщающая о каждом изменении (добавлен, удаляется, заменён), чтобы вид менял только свои элементы
    public class ItemsListViewEventModel<T> : ItemsListViewModel<T>, IItemsListViewEventModel {

        public event Action<object, int> onAdded;
        public event Action<object> onRemoving;
        public event Action<object, object, int> onRefreshed;

        public ItemsListViewEventModel() {
        }

        public ItemsListViewEventModel(List<T> items) : base(items) {
        }

        public override void add(T item) {
            _source.Add(item);
            _current = select();

            // The index is taken after select, so it reflects filter and sort; an item the filter
            // rejects gives -1 and raises no event.
            int index = _current.IndexOf(item);
            if (index >= 0 && onAdded != null)
                onAdded(item, index);
        }

        public override void remove(T item) {
            _source.Remove(item);
            // An item hidden by the filter is dropped from the source without any event.
            if (!_current.Contains(item))
                return;

            // Raised before the removal so the view can still find the item at its position.
            if (onRemoving != null)
                onRemoving(item);
            _current.Remove(item);
        }

        public override void replace(T was, T now) {
            int sourceIndex = _source.IndexOf(was);
            if (sourceIndex >= 0)
                _source[sourceIndex] = now;

            int index = _current.IndexOf(was);
            if (index < 0)
                return;

            // The new item takes the old slot without filter or sort being run again.
            _current[index] = now;
            if (onRefreshed != null)
                onRefreshed(was, now, index);
        }

        // элемент изменился на месте: вид перерисовывает только его
        public void refresh(T item) {
            int index = _current.IndexOf(item);
            if (index >= 0 && onRefreshed != null)
                onRefreshed(item, item, index);
        }

        // новые данные по одному: совпавшие (по equals) заменяются, лишние удаляются, новые добавляются
        public void replace(List<T> items, Func<T, T, bool> equals = null) {
            if (equals == null)
                equals = (a, b) => EqualityComparer<T>.Default.Equals(a, b);

            items = items ?? new List<T>();

            // Iterates a copy because remove changes _current.
            foreach (var old in _current.ToArray()) {
                if (!items.Exists(item => equals(old, item)))
                    remove(old);
            }

            // Example with equals comparing ids: current [A, B] and items [B2, C] give
            // onRemoving(A), then onRefreshed(B, B2, 0), then onAdded(C, its index).
            foreach (var item in items) {
                int index = _current.FindIndex(old => equals(old, item));
                if (index < 0)
                    add(item);
                else
                    replace(_current[index], item);
            }

            // Source and current are rebuilt from the new list after the events, so the final
            // order follows filter and sort.
            _source = new List<T>(items);
            _current = select();
            refresh();
        }
    }
}
