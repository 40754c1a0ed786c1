/*
 * Declares the keys for a global object buffer, an event dispatcher keyed by event name strings,
 * and the buffer contract.
 */
namespace Core
{
	public enum GlobalBufferType
	{
		LastEnemyParty,
        IsUserInChat,
        LastTimeTalkSkipClick,
        SkipAllTalkActionsInSequience
	}

	

	public interface IEventDispatcher
	{
		string logTag { get; set; }

		void executeEvent(string eventName, object parameter = null);
		void executeEventImmediately(string eventName, object parameter = null);

		/// <summary>
		/// Returns an IDisposable alongside removeEventListener, which takes the same name and
		/// handler.
		/// </summary>
		System.IDisposable addEventListener(string eventName, System.Action<object> handler);
		void removeEventListener(string eventName, System.Action<object> handler);
	}


	public interface IGlobalBuffer
	{
		void setDataOfType(GlobalBufferType type, object value);
		/// <summary>
		/// The class constraint limits T to reference types.
		/// </summary>
		T getDataOfType<T>(GlobalBufferType type) where T : class;

		void removeFromBuffer(GlobalBufferType type);
	}
}
