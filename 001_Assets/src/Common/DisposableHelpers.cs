/*
 * Groups disposables so that one Dispose call disposes all of them in the order they were added,
 * then empties the list so a second call does nothing.
 */
using System;
using System.Collections.Generic;


namespace Common
{
    public class Disposables : IDisposable
    {
        private readonly List<IDisposable> _disposables;


        public Disposables(params IDisposable[] disposables) {
            _disposables = new List<IDisposable>(disposables);
        }

        public void add(IDisposable disposable) {
            _disposables.Add(disposable);
        }

        public void Dispose()
        {
            for (var i = 0; i < _disposables.Count; i++) {
                _disposables[i].Dispose();
            }
            _disposables.Clear();
        }
    }
}
