/*
 * Each test's constructor starts the engine on TheGame's assembly and keeps error-level log
 * messages in _errors. The tests cover IoC lookups, the scene load done by the first frame, and
 * HomeThread coroutines that resume only once their instruction completes.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Core
{
	/// <summary>
	/// The start as the Player runs it: the engine calls TheGame.start, which builds the IoC from every
	/// initializer and creates the permanent object; frames run the HomeThread.
	/// </summary>
	public class StartTests
	{
		private readonly List<string> _errors = new List<string>();

		public StartTests()
		{
			Engine.start(typeof(TheGame).Assembly);
			Application.logMessageReceived += (message, stack, type) =>
			{
				if (type == LogType.Error)
				{
					_errors.Add(message);
				}
			};
		}

		[Fact]
		public void the_ioc_builds_a_registered_service_once_through_its_constructor()
		{
			Platform.ISceneLoader loader = TheGame.ioc.getClass<Platform.ISceneLoader>();

			Assert.IsType<Platform.SceneLoader>(loader);
			Assert.Same(loader, TheGame.ioc.getClass<Platform.ISceneLoader>());
			Assert.Same(TheGame.ioc, TheGame.ioc.getClass<IIoC>());
		}

		[Fact]
		public void a_type_that_nothing_registers_is_null_with_an_error_unless_asked_silently()
		{
			// The silent call comes first, so _errors is still empty when it is checked. Only the
			// call without the flag should log the type's name.
			Assert.Null(TheGame.ioc.getClass<IScreenshotless>(true));
			Assert.Empty(_errors);

			Assert.Null(TheGame.ioc.getClass<IScreenshotless>());
			Assert.Contains(_errors, error => error.Contains(nameof(IScreenshotless)));
		}

		[Fact]
		public void first_start_of_the_home_thread_runs_the_marked_init_methods()
		{
			// No frame has run yet, so the scene does not exist until the first Engine.frame.
			Assert.False(SceneManager.GetSceneByName("PermanentGameObjects").IsValid());

			Engine.frame();

			Assert.True(SceneManager.GetSceneByName("PermanentGameObjects").isLoaded);
		}

		[Fact]
		public void a_home_thread_coroutine_waits_for_its_instruction_and_can_be_cancelled()
		{
			IHomeThreadHelper homeThread = Object.FindObjectOfType<HomeThread>();
			WaitForSignal signal = new WaitForSignal();
			bool done = false, cancelledDone = false;

			ICoroutineState state = homeThread.executeCoroutine(wait(signal), () => done = true);
			// The second coroutine is cancelled before any frame. Its completion callback must
			// never run, even after the signal and the later frames.
			ICoroutineState cancelled = homeThread.executeCoroutine(wait(new WaitForSignal()), () => cancelledDone = true);
			cancelled.cancel();
			// Two frames with no signal leave done false, because the coroutine is still waiting
			// on its WaitForSignal.
			Engine.frame();
			Engine.frame();
			Assert.False(done);

			signal.signal();
			Engine.frame();

			Assert.True(done);
			Assert.True(state.ready);
			Assert.False(cancelledDone);
		}

		/// <summary>
		/// Yields the instruction once, so the coroutine ends as soon as that instruction
		/// completes.
		/// </summary>
		private static IEnumerator wait(ICoroutineInstruction instruction)
		{
			yield return instruction;
		}

		private interface IScreenshotless
		{
		}
	}
}
