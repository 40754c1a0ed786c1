/*
 * Registers the updater and keeps at most one scheduler task per id. When a task fires, it builds
 * the check message by calling getCheckAction at that moment, sends it, and calls onDone once the
 * server answers.
 */
using System;
using System.Collections.Generic;
using Core;
using Data.Server;
using Server;

namespace Game
{
	public class ModelsScheduleUpdaterServiceInitializer : IServiceInitializer
	{
		public void registerServices(IIoC ioc)
		{
			ioc.register<IModelsScheduleUpdater, ModelsScheduleUpdater>();
		}
	}

	/// <summary>
	/// К заданному времени сервера отправляет проверку состояния (по одной задаче на идентификатор), после ответа - onDone.
	/// </summary>
	public class ModelsScheduleUpdater : IModelsScheduleUpdater
	{
		private readonly IScheduler _scheduler;
		private readonly IServer _server;
		private readonly IServerTime _serverTime;
		private readonly Dictionary<string, ISchedulerTask> _tasks = new Dictionary<string, ISchedulerTask>();

		public ModelsScheduleUpdater(IScheduler scheduler, IServer server, IServerTime serverTime)
		{
			_scheduler = scheduler;
			_server = server;
			_serverTime = serverTime;
		}

		public void sheduleTask(string taskId, long serverTimestamp, Func<SMBase> getCheckAction, Action onDone)
		{
			// Scheduling an id that already has a pending task replaces that task.
			cancelTask(taskId);
			// The delay is the seconds until the timestamp times 1000, never below 0. A timestamp
			// 30 s ahead gives 30000 ms, and a past one runs with no delay. The int cast is
			// clamped to int.MaxValue.
			long milliseconds = Math.Max(0L, (serverTimestamp - _serverTime.nowTimestamp) * 1000L);
			_tasks[taskId] = _scheduler.schedule((int)Math.Min(milliseconds, int.MaxValue), _ =>
			{
				// The entry is removed before sending, so onDone can schedule the same id again.
				_tasks.Remove(taskId);
				_server.sendMessage(getCheckAction(), answer => onDone());
			});
		}

		public void cancelTask(string taskId)
		{
			ISchedulerTask task;
			if (_tasks.TryGetValue(taskId, out task))
			{
				_scheduler.remove(task);
				_tasks.Remove(taskId);
			}
		}

		public void cancelAll()
		{
			foreach (var task in _tasks.Values)
				_scheduler.remove(task);
			_tasks.Clear();
		}
	}
}
