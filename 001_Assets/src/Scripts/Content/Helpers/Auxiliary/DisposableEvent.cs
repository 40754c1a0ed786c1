/*
 * Declares subscribe and unsubscribe contracts for callbacks with zero to three arguments.
 * subscribe returns an IDisposable, which gives callers a handle in addition to passing the same
 * delegate to unsubscribe.
 */
using System;


namespace Common
{

	public interface DisposableEvent
	{
		IDisposable subscribe(Action action);

		void unsubscribe(Action action);
	}


	public interface DisposableEvent<T>
	{
		IDisposable subscribe(Action<T> action);

		void unsubscribe(Action<T> action);
	}


	public interface DisposableEvent<T1, T2>
	{
		IDisposable subscribe(Action<T1, T2> action);

		void unsubscribe(Action<T1, T2> action);
	}


	public interface DisposableEvent<T1, T2, T3>
	{
		IDisposable subscribe(Action<T1, T2, T3> action);

		void unsubscribe(Action<T1, T2, T3> action);
	}
}
