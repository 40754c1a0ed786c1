/*
 * Event holders whose subscribe returns an IDisposable token; disposing the token unsubscribes the
 * same delegate again. Each arity from zero to three arguments has a DisposableAction that stores
 * and invokes the handlers. Each also has a matching DisposableEventHandler token that remembers
 * the target and the delegate.
 */
using System;

namespace Common
{
    public class DisposableAction : DisposableEvent
    {
        /// <summary>
        /// Handlers are combined in subscription order, and Invoke runs them in that order.
        /// </summary>
        private event Action _delegate;

        public IDisposable subscribe(Action action)
        {
            _delegate += action;

            // The token holds the exact delegate passed in, so disposing it removes that delegate;
            // a delegate subscribed twice needs two tokens disposed.
            return new DisposableEventHandler(this, action);
        }
        public void unsubscribe (Action action)
        {
            // Removes the last matching subscription; when no match is left, the call does
            // nothing.
            _delegate -= action;
        }

        public void Invoke()
        {
            // With no subscribers the event field is null, so Invoke does nothing.
            if (_delegate != null) {
                _delegate();
            }
        }
    }

    public class DisposableAction<T> : DisposableEvent<T>
    {
        private event Action<T> _delegate;

        public IDisposable subscribe(Action<T> action)
        {
            _delegate += action;

            return new DisposableEventHandler<T>(this, action);
        }

        public void unsubscribe (Action<T> action)
        {
            _delegate -= action;
        }

        /// <summary>
        /// An exception from one handler stops the handlers after it from running.
        /// </summary>
        public void Invoke(T parameter) {
            if (_delegate != null) {
                _delegate(parameter);
            }
        }
    }
    public class DisposableAction<T1, T2> : DisposableEvent<T1, T2>
    {
        private event Action<T1, T2> _delegate;

        public IDisposable subscribe(Action<T1, T2> action)
        {
            _delegate += action;
            return new DisposableEventHandler<T1, T2>(this, action);
        }

        public void unsubscribe(Action<T1, T2> action)
        {
            _delegate -= action;
        }

        public void Invoke(T1 parameterOne, T2 parameterTwo) {
            if (_delegate != null) {
                _delegate(parameterOne, parameterTwo);
            }
        }
    }
    public class DisposableAction<T1, T2, T3> : DisposableEvent<T1, T2, T3>
    {
        private event Action<T1, T2, T3> _delegate;

        public IDisposable subscribe(Action<T1, T2, T3> action)
        {
            _delegate += action;
            return new DisposableEventHandler<T1, T2, T3>(this, action);
        }

        public void unsubscribe(Action<T1, T2, T3> action)
        {
            _delegate -= action;
        }

        public void Invoke(T1 parameterOne, T2 parameterTwo, T3 parameterThree)
        {
            if (_delegate != null) {
                _delegate(parameterOne, parameterTwo, parameterThree);
            }
        }

    }


    /// <summary>
    /// Keeps a reference to the target action, so the target stays reachable for as long as the
    /// token is.
    /// </summary>
    public class DisposableEventHandler :IDisposable
    {
        private DisposableAction target;
        private Action action;

        public DisposableEventHandler(DisposableAction target, Action action)
        {
            this.target = target;
            this.action = action;
        }

        public void Dispose ()
        {
            // Calls unsubscribe with the stored delegate; a null target passed to the constructor
            // makes this throw.
            target.unsubscribe(action);
        }
    }

    /// <summary>
    /// The generic tokens work the same way, each paired with the action of the same arity.
    /// </summary>
    public class DisposableEventHandler<T> :IDisposable
    {
        private DisposableAction<T> target;
        private Action<T> action;

        public DisposableEventHandler(DisposableAction<T> target, Action<T> action)
        {
            this.target = target;
            this.action = action;
        }

        public void Dispose ()
        {
            target.unsubscribe(action);
        }
    }
    public class DisposableEventHandler<T1, T2> :IDisposable
    {
        private DisposableAction<T1, T2> target;
        private Action<T1, T2> action;

        public DisposableEventHandler(DisposableAction<T1, T2> target, Action<T1, T2> action) {
            this.target = target;
            this.action = action;
        }

        public void Dispose ()
        {
            target.unsubscribe(action);
        }
    }
    public class DisposableEventHandler<T1, T2, T3> :IDisposable
    {
        private DisposableAction<T1, T2, T3> target;
        private Action<T1, T2, T3> action;

        public DisposableEventHandler(DisposableAction<T1, T2, T3> target, Action<T1, T2, T3> action) {
            this.target = target;
            this.action = action;
        }

        public void Dispose ()
        {
            target.unsubscribe(action);
        }
    }
}
