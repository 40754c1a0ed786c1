/*
 * Service container that maps a type to a factory and caches the first object each factory makes.
 * getClass returns the cached object or calls the factory under a lock, and _creating catches a
 * type that requests itself while it is being built. Registering a type again drops its cached
 * object, and createClass bypasses the cache. remove forgets and disposes a cached service, so the
 * next request builds a new one. The container registers itself as IIoC, and remove skips that
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core
{
	/// <summary>
	/// Контейнер сервисов: создаёт классы через их конструкторы, подставляя зарегистрированные сервисы.
	/// Каждый сервис создаётся один раз, при первом запросе.
	/// </summary>
	public class IoC : IIoC
	{
		private const string LogTag = "IoC";

		/// <summary>
		/// A factory is kept after its object is made, so a removed service can be built again.
		/// </summary>
		private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
		private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
		/// <summary>
		/// Types whose factory is running right now; meeting one of them again means a dependency
		/// cycle.
		/// </summary>
		private readonly HashSet<Type> _creating = new HashSet<Type>();
		private readonly object _lock = new object();

		public IoC()
		{
			lock (_lock)
			{
				// Self-registration lets classes take IIoC in their constructors.
				_factories[typeof(IIoC)] = () => this;
				_instances[typeof(IIoC)] = this;
			}
		}

		public void register<Interface, Class>()
			where Interface : class
			where Class : Interface
		{
			lock (_lock)
			{
				// The factory builds Class through constructor injection each time it is called.
				_factories[typeof(Interface)] = () => IoCUtility.instantiateWithDependencies(this, typeof(Class));
				// Dropping the cached instance makes the next getClass use the new registration.
				_instances.Remove(typeof(Interface));
			}
		}

		public void register<T>(IClassFactory<T> factory)
			where T : class
		{
			lock (_lock)
			{
				_factories[typeof(T)] = factory.create;
				_instances.Remove(typeof(T));
			}
		}

		public T getClass<T>(bool silent = false)
			where T : class
		{
			return getClass(typeof(T), silent) as T;
		}

		public object getClass(Type type, bool silent = false)
		{
			lock (_lock)
			{
				object instance;
				if (_instances.TryGetValue(type, out instance))
				{
					return instance;
				}

				Func<object> factory;
				if (!_factories.TryGetValue(type, out factory))
				{
					if (!silent)
					{
						// With silent set, a missing service returns null without logging.
						Debug.LogErrorFormat("[{0}] no service is registered for {1}", LogTag, type);
					}
					return null;
				}

				// If A's constructor needs B and B's needs A, the inner request for A finds A in
				// _creating and throws.
				if (!_creating.Add(type))
				{
					throw new InvalidOperationException(string.Format("[{0}] {1} depends on itself", LogTag, type));
				}

				try
				{
					instance = factory();
				}
				finally
				{
					// finally clears the mark even when the factory throws, so a later request can
					// try again.
					_creating.Remove(type);
				}

				_instances[type] = instance;
				return instance;
			}
		}

		/// <summary>
		/// Новый экземпляр зарегистрированного класса (не тот, что отдаёт getClass)
		/// </summary>
		public T createClass<T>()
			where T : class
		{
			Func<object> factory;
			lock (_lock)
			{
				if (!_factories.TryGetValue(typeof(T), out factory))
				{
					Debug.LogErrorFormat("[{0}] no service is registered for {1}", LogTag, typeof(T));
					return null;
				}
			}
			// The factory runs outside the lock, and its result is not cached.
			return factory() as T;
		}

		public T instantiateWithDependencies<T>(params object[] parameters)
			where T : class
		{
			return IoCUtility.instantiateWithDependencies<T>(this, parameters);
		}

		public void forAll<Interface>(Action<Interface> action)
			where Interface : class
		{
			List<Interface> services;
			lock (_lock)
			{
				// Distinct drops an object cached under several types, and the action runs on a
				// copied list outside the lock.
				services = _instances.Values.OfType<Interface>().Distinct().ToList();
			}
			services.ForEach(action);
		}

		public void remove<Interface>()
			where Interface : class
		{
			remove(typeof(Interface));
		}

		/// <summary>
		/// Забыть созданный сервис: следующий запрос создаст его заново
		/// </summary>
		public void remove(Type type)
		{
			lock (_lock)
			{
				object instance;
				// The container's own entry is never removed.
				if (_instances.TryGetValue(type, out instance) && instance != this)
				{
					_instances.Remove(type);
					// the forgotten service stops (a model leaves the server's events to the one created next)
					if (instance is IDisposable) ((IDisposable) instance).Dispose();
				}
			}
		}
	}
}
