/*
 * ITickTackManager is itself ITicktackable, so one manager can be registered with another.
 */
namespace Core
{
	public interface ITickTackManager : ITicktackable
	{
		void register(ITicktackable ticktackable);
		void unregister(ITicktackable ticktackable);
	}


	public interface ITicktackable
	{
		void tickTack();
	}
}
