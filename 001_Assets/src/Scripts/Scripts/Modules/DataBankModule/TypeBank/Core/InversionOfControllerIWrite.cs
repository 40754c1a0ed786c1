/*
 * Declares the container contract: registration by interface-to-class mapping or by factory, then
 * resolution, iteration and removal.
 */
using System;

namespace Core
{
	public interface IIoC
	{
		/// <summary>
		/// Class : Interface makes the compiler reject mappings where the class does not implement
		/// the interface.
		/// </summary>
		void register<Interface, Class>()
			where Interface : class
			where Class : Interface;
		void register<T>(IClassFactory<T> factory)
			where T : class;

		T getClass<T>(bool silent = false)
			where T : class;

		object getClass(Type type, bool silent = false);

		void forAll<Interface>(Action<Interface> action)
			where Interface : class;

		void remove<Interface>()
			where Interface : class;
		void remove(Type type);
	}
}
