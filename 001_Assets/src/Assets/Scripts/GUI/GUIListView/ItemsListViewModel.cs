/*
 * Holds the full item list in _source and the visible list in _current, which select rebuilds from
 * the stored filter and comparison. Each mutator updates both lists and then raises onRefresh so
 * the view redraws everything. add, filter, sort and replace(list) rebuild _current, while remove
 * and replace(was, now) edit it in place. Subclasses work on _source, _current and select
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameGUI.ListView {
    // Модель списка для ItemsListView: исходные данные, отбор (filter) и порядок (sort); текущий список - current
    public class ItemsListViewModel<T> : IItemsListViewModel {

        public event Action onRefresh;

        protected List<T> _source = new List<T>();
        protected List<T> _current = new List<T>();

        private Predicate<T> _filter;
        private Comparison<T> _comparison;

        public ItemsListViewModel() {
        }

        public ItemsListViewModel(List<T> items) {
            replace(items);
        }

        /// <summary>
        /// current and currentList return the live list, not a copy; getItems gives a copy.
        /// </summary>
        public List<T> current { get { return _current; } }
        public IList currentList { get { return _current; } }
        public int count { get { return _current.Count; } }

        public object getItem(int i) {
            return _current[i];
        }

        public T getItemG(int i) {
            return _current[i];
        }

        public T getItem(Predicate<T> predicate) {
            return _current.Find(predicate);
        }

        public List<T> getItems() {
            return new List<T>(_current);
        }

        public List<T> getItems(Predicate<T> predicate) {
            return _current.FindAll(predicate);
        }

        public bool has(Predicate<T> predicate) {
            return _current.Exists(predicate);
        }

        // новые данные целиком
        public void replace(List<T> items) {
            // The list is copied, so later edits to the caller's list do not reach the model; null
            // gives an empty model.
            _source = items == null ? new List<T>() : new List<T>(items);
            _current = select();
            refresh();
        }

        public virtual void replace(T was, T now) {
            // IndexOf and Remove act only on the first equal item when there are duplicates.
            int sourceIndex = _source.IndexOf(was);
            if (sourceIndex >= 0)
                _source[sourceIndex] = now;

            int index = _current.IndexOf(was);
            // Replaced in place: the new item is not checked against the filter or sorted again.
            if (index >= 0)
                _current[index] = now;

            refresh();
        }

        public virtual void add(T item) {
            _source.Add(item);
            _current = select();
            refresh();
        }

        public virtual void remove(T item) {
            _source.Remove(item);
            // Removing from _current keeps its order and filter, so no new select is needed.
            _current.Remove(item);
            refresh();
        }

        public void filter(Predicate<T> predicate) {
            _filter = predicate;
            _current = select();
            refresh();
        }

        public void sort(Comparison<T> comparison) {
            _comparison = comparison;
            _current = select();
            refresh();
        }

        public void refresh(bool forceUpdate = false) {
            if (onRefresh != null)
                onRefresh();
        }

        // текущий список из исходного: отобранные и упорядоченные
        protected List<T> select() {
            // With no filter, every source item is copied. List.Sort is not stable, so items that
            // compare equal may change places between selects.
            var result = _filter == null ? new List<T>(_source) : _source.FindAll(_filter);
            if (_comparison != null)
                result.Sort(_comparison);
            return result;
        }
    }
}
