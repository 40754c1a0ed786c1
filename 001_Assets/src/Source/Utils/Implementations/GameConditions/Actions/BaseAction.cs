/*
 * Quest actions share one lifecycle. Execute stores the data and calls actionStart, and a subclass
 * later ends through actionEnd or reportEnd. reportEnd shuts the action down only when its data is
 * auto-ending, and then raises onActionEnd. Once _isShutdown is set, both reportEnd and
 * hardShutdown do nothing. BaseAction<T> adds a typed view of the stored data.
 */
using System;

namespace Game.Quest
{
	/// <summary>
	/// Клиентское действие квеста. QuestController создает его через QuestActionsFactory,
	/// вызывает Execute(actionData) и по onActionEnd переходит к следующему действию узла.
	/// Если данные не isActionAutoEnd, действие работает и после actionEnd, пока его не остановит hardShutdown.
	/// </summary>
	public abstract partial class BaseAction
	{
		protected const string LogTag = "BaseAction";

		public event Action<BaseAction, bool?> onActionEnd;
		public event Action<string> onSendStat;
		public event Action<string> onNodeComplete;

		protected readonly ILog _log;
		protected object _actionData;
		private bool _isShutdown;

		protected BaseAction(ILog log)
		{
			_log = log;
		}

		protected string SubTag
		{
			// Includes the runtime subclass name, e.g. "BaseAction:DialogClosedTrigger".
			get { return LogTag + ":" + GetType().Name; }
		}

		public virtual void Execute(object actionData)
		{
			_actionData = actionData;
			_log.Log(SubTag, "execute");
			actionStart();
		}

		protected virtual void actionStart()
		{
		}

		protected virtual void actionEnd()
		{
			reportEnd(null);
		}

		protected void reportEnd(bool? result)
		{
			// After shutdown a late event or a second end call is dropped silently.
			if (_isShutdown)
			{
				return;
			}
			_log.LogFormat(SubTag, "end{0}", result.HasValue ? " (" + result.Value + ")" : string.Empty);

			// Data that is null or not a BaseActionData counts as auto-ending. With
			// isActionAutoEnd false, the action stays live and a later reportEnd raises
			// onActionEnd again.
			var data = _actionData as BaseActionData;
			if (data == null || data.isActionAutoEnd)
			{
				// The flag is set before shutdownActions runs, so any reportEnd or hardShutdown
				// reached during or after it returns early.
				_isShutdown = true;
				shutdownActions();
			}

			if (onActionEnd != null)
			{
				onActionEnd(this, result);
			}
		}

		public void hardShutdown()
		{
			if (_isShutdown)
			{
				return;
			}
			_isShutdown = true;
			// Passes true so overrides can tell a forced stop from a normal end. No onActionEnd is
			// raised on this path.
			shutdownActions(true);
		}

		protected virtual void shutdownActions(bool isHardShutdown = false)
		{
			_log.LogFormat(SubTag, isHardShutdown ? "hard shutdown" : "shutdown");
		}

		protected void sendStat(string actionId)
		{
			if (onSendStat != null)
			{
				onSendStat(actionId);
			}
		}

		protected void nodeComplete(string nodeName)
		{
			if (onNodeComplete != null)
			{
				onNodeComplete(nodeName);
			}
		}
	}

	/// <summary>
	/// Действие квеста с типизированными данными
	/// </summary>
	public abstract class BaseAction<T> : BaseAction where T : BaseActionData
	{
		protected BaseAction(ILog log) : base(log)
		{
		}

		protected T data
		{
			// Null when the stored data is not a T.
			get { return _actionData as T; }
		}
	}
}
