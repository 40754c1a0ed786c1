/*
 * Each test starts the game and drives IScheduler, ITimer and IHomeThreadHelper coroutines by
 * pumping Engine.frame, sleeping between frames where real time must pass. The constructor hooks
 * Unity's log so that error messages, such as those from a throwing task, collect in _errors for
 * the assertions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Core;
using UnityEngine;
using Xunit;

namespace Game.Tests.Utilities
{
	/// <summary>Task timing pumped by the permanent object (GameScheduler, GameTimer) and the coroutine instructions of the home thread.</summary>
	public class SchedulingTests
	{
		private readonly IIoC _ioc;
		private readonly List<string> _errors = new List<string>();

		public SchedulingTests()
		{
			_ioc = GameStart.run();
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type == LogType.Error)
				{
					_errors.Add(message);
				}
			};
		}

		[Fact]
		public void a_scheduled_task_runs_once_with_its_parameter_on_the_frame_after_its_time()
		{
			List<object> runs = new List<object>();
			// A delay of 0 runs nothing at once; after two frames the task has run once with its
			// parameter.
			_ioc.getClass<IScheduler>().schedule(0, runs.Add, "reward");
			Assert.Empty(runs);

			Engine.frame();
			Engine.frame();

			Assert.Equal(new object[] { "reward" }, runs);
		}

		[Fact]
		public void a_task_can_be_removed_postponed_or_rerun_and_one_that_throws_does_not_stop_the_others()
		{
			IScheduler scheduler = _ioc.getClass<IScheduler>();
			List<string> runs = new List<string>();
			// late waits 60 s; removed is taken out and soon pushed back 60 s, so of the tasks due
			// now only after records a run, while the throwing one must not stop it.
			ISchedulerTask late = scheduler.schedule(60000, x => runs.Add("late"), null);
			ISchedulerTask removed = scheduler.schedule(0, x => runs.Add("removed"), null);
			ISchedulerTask soon = scheduler.schedule(0, x => runs.Add("soon"), null);
			scheduler.schedule(0, x => { throw new InvalidOperationException("broken task"); }, null);
			ISchedulerTask after = scheduler.schedule(0, x => runs.Add("after"), null);
			scheduler.remove(removed);
			scheduler.reset(soon, 60000);
			// The remaining time of late is expected within 59000 and 60000 ms.
			Assert.InRange(scheduler.until(late), 59000, 60000);

			Engine.frame();
			Assert.Equal(new[] { "after" }, runs);
			// The task's exception is reported as a logged error instead of reaching the test.
			Assert.Contains(_errors, e => e.Contains("broken task"));

			// Reset to 0, the three run on the next frame, and after runs a second time although
			// it has already run.
			scheduler.reset(late, 0);
			scheduler.reset(soon, 0);
			scheduler.reset(after, 0);
			Engine.frame();
			Assert.Equal(new[] { "after", "late", "soon", "after" }, runs);
		}

		[Fact]
		public void a_timer_task_repeats_at_its_interval_until_suspended_and_again_once_restarted()
		{
			ITimer timer = _ioc.getClass<ITimer>();
			int ticks = 0, immediate = 0;
			// Repeats every 20 ms; createExecute runs its callback once at creation and not again
			// within its 60000 interval.
			ITimerTask task = timer.create(20, true, t => ticks++);
			timer.createExecute(60000, t => immediate++);
			Assert.Equal(1, immediate);

			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return ticks >= 3; }, 400));
			task.suspend();
			int suspendedAt = ticks;
			// About 60 ms of frames with no tick while suspended.
			wait(60);
			Assert.Equal(suspendedAt, ticks);

			task.start();
			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return ticks > suspendedAt; }, 400));
			task.stop();
			int stoppedAt = ticks;
			wait(60);
			Assert.Equal(stoppedAt, ticks);
			Assert.Equal(1, immediate);
		}

		[Fact]
		public void a_condition_wait_goes_on_when_the_condition_holds_or_after_its_timeout_calling_the_timeout_handler_once()
		{
			IHomeThreadHelper home = _ioc.getClass<IHomeThreadHelper>();
			bool condition = false, metDone = false, timedDone = false;
			int timeouts = 0;
			WaitForCondition met = new WaitForCondition(() => condition, 60000);
			// Never true, so it finishes only by its 300 timeout, calling onReadyTimeout.
			WaitForCondition timed = new WaitForCondition(() => false, 300) { onReadyTimeout = () => timeouts++ };
			home.executeCoroutine(waitFor(met), () => metDone = true);
			home.executeCoroutine(waitFor(timed), () => timedDone = true);

			Engine.frame();
			Assert.False(metDone || timedDone);
			condition = true;
			// The met wait goes on once its condition holds, while the timed one is still waiting.
			Assert.True(Engine.runUntil(() => metDone));
			Assert.False(timedDone);

			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return timedDone; }, 200));
			// After the timeout the wait is both ready and timed out, with the handler called
			// once.
			Assert.True(timed.timeout && timed.ready);
			Assert.Equal(1, timeouts);
		}

		[Fact]
		public void a_future_hands_its_result_error_or_cancellation_to_the_waiting_coroutine()
		{
			IHomeThreadHelper home = _ioc.getClass<IHomeThreadHelper>();
			Future<string> result = new Future<string>(), failed = new Future<string>(), cancelled = new Future<string>();
			List<string> seen = new List<string>();
			home.executeCoroutine(read(result, seen));
			home.executeCoroutine(read(failed, seen));
			home.executeCoroutine(read(cancelled, seen));
			Engine.frame();
			Assert.Empty(seen);

			// Each future is finished a different way; one frame later every waiting coroutine has
			// resumed and recorded it.
			result.done("chest");
			failed.doneWithError();
			cancelled.cancel();
			Engine.frame();

			Assert.Equal(new[] { "chest", "error", "cancelled" }, seen);
		}

		[Fact]
		public void an_async_task_runs_its_work_off_the_home_thread_and_is_ready_after_it()
		{
			int workerThread = 0;
			// The work sleeps 20 ms and records the id of the thread it ran on.
			AsyncTask task = new AsyncTask(() => { Thread.Sleep(20); workerThread = Thread.CurrentThread.ManagedThreadId; });
			bool done = false;

			_ioc.getClass<IHomeThreadHelper>().executeCoroutine(waitFor(task.run()), () => done = true);

			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return done; }, 200));
			Assert.NotEqual(0, workerThread);
			// The work ran on a thread other than the test's.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, workerThread);
		}

		/// <summary>
		/// Pumps frames for the given real time, sleeping 5 ms between them.
		/// </summary>
		private static void wait(int milliseconds)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(5))
			{
				Engine.frame();
			}
		}

		/// <summary>
		/// Wraps one instruction as a coroutine, so executeCoroutine can wait on it and then call
		/// its completion.
		/// </summary>
		private static IEnumerator waitFor(ICoroutineInstruction instruction)
		{
			yield return instruction;
		}

		private static IEnumerator read(Future<string> future, List<string> seen)
		{
			yield return future;
			// Cancellation is checked before error, and the result is read only when neither
			// holds.
			seen.Add(future.canceled ? "cancelled" : future.error ? "error" : future.result);
		}
	}
}
