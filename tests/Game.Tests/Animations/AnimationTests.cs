/*
 * Tests for the GUI animation code: the tweens started through IGUIAnimation, the animator
 * controller and its group sequencing, the state behaviours and the screen fader. Each test builds
 * its own GameObjects and advances time through Engine, either with frame(seconds) steps or with
 * runUntil, which repeats until a condition holds or its limit runs out. Tests that wait on
 * wall-clock time sleep inside the runUntil condition. State behaviours are set up by writing
 * their private fields through serialize and are then driven by calling their OnState methods by
 * hand.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Game.Tests.Utilities;
using GameGUI.Animations;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Animations
{
	/// <summary>GUI animations: the tween components of IGUIAnimation, the animator helpers and state behaviours, the screen fader.</summary>
	public class AnimationTests
	{
		/// <summary>
		/// xUnit creates a new instance for every Fact, so each test takes this service from its
		/// own GameStart.run() call.
		/// </summary>
		private readonly IGUIAnimation _animation;

		public AnimationTests()
		{
			_animation = GameStart.run().getClass<IGUIAnimation>();
		}

		[Fact]
		public void fading_in_raises_the_alpha_over_its_time_then_unblocks_raycasts_and_reports_completion()
		{
			GameObject target = new GameObject("window");
			bool done = false;

			_animation.fadeObject(new FaderSettings { target = target, time = 0.5f, isFadeIn = true, onComplete = () => done = true });
			CanvasGroup group = target.GetComponent<CanvasGroup>();
			// Half of the 0.5 second fade has passed, so alpha should be about 0.5; the 0.4 to 0.6
			// range allows for rounding in the frame step.
			Engine.frame(0.25f);

			Assert.InRange(group.alpha, 0.4f, 0.6f);
			// Raycasts stay blocked off while the fade runs and are turned back on only once it
			// finishes.
			Assert.False(group.blocksRaycasts);
			Assert.True(Engine.runUntil(() => done));
			Assert.Equal(1f, group.alpha);
			Assert.True(group.blocksRaycasts);
			// One more frame after completion, then the check that nothing is left under the
			// target.
			Engine.frame();
			Assert.Equal(0, target.transform.childCount);
		}

		[Fact]
		public void a_number_counts_to_its_end_and_a_second_count_on_the_target_completes_the_first_at_once()
		{
			GameObject target = new GameObject("counter");
			List<float> values = new List<float>();
			bool firstDone = false;

			_animation.changeNumber(new NumberAdditionSettings { target = target, from = 0, to = 100, time = 1f, onChange = values.Add, onComplete = () => firstDone = true });
			Engine.frame(0.5f);
			// After half of the 1 second count from 0 to 100, the last reported value should be
			// about 50.
			Assert.InRange(values[values.Count - 1], 40f, 60f);

			float second = -1;
			// Starting a second count on the same target, with no frame in between, must complete
			// the first count at once; because from and to are both 5, its first reported value is
			// 5.
			_animation.changeNumber(new NumberAdditionSettings { target = target, from = 5, to = 5, time = 1f, onChange = v => second = v });

			Assert.True(firstDone);
			// The first count's final report is its end value of 100, even though only half its
			// time had passed.
			Assert.Equal(100f, values[values.Count - 1]);
			Assert.Equal(5f, second);
		}

		[Fact]
		public void scaling_waits_for_its_delay_on_the_scheduler_before_it_moves()
		{
			GameObject target = new GameObject("icon");

			_animation.scaleObject(new ScalingSettings { target = target, from = 0, to = 2, time = 0.1f, delay = 0.2f });
			Engine.frame();
			// Nothing has moved yet: during the delay the scale stays at one and is not even set
			// to the from value of 0.
			Assert.Equal(Vector3.one, target.transform.localScale);

			// The sleeps let wall-clock time pass for the 0.2 second delay and the 0.1 second
			// scale; the loop stops once the scale reaches 2 on every axis.
			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return target.transform.localScale == new Vector3(2, 2, 2); }, 200));
		}

		[Fact]
		public void sliding_out_moves_a_left_hand_element_off_to_the_left_by_its_offset_and_width()
		{
			GameObject target = new GameObject("panel", typeof(RectTransform));
			RectTransform rect = target.GetComponent<RectTransform>();
			bool done = false;

			_animation.slideObject(new SlidingSettings { target = target, horizontal = true, offset = 50, time = 0.2f, onComplete = () => done = true });

			Assert.True(Engine.runUntil(() => done));
			// y stays 0 because the slide is horizontal; the rectangle keeps its default size, so
			// the expected x of -100 depends on that size as well as on the offset of 50.
			Assert.Equal(new Vector2(-100, 0), rect.anchoredPosition);
		}

		[Fact]
		public void stopping_animations_under_a_target_drops_them_without_completion()
		{
			GameObject target = new GameObject("window");
			bool done = false;
			_animation.fadeObject(new FaderSettings { target = target, time = 1f, onComplete = () => done = true });
			Engine.frame();

			_animation.stopAnimationRecursive(target);
			// The condition is never true, so runUntil spends its whole limit, giving a fade that
			// was not really dropped every chance to complete.
			Engine.runUntil(() => false, 60);

			Assert.False(done);
			Assert.Equal(0, target.transform.childCount);
		}

		[Fact]
		public void a_controller_parameter_reaches_the_animators_below_and_the_nearest_above()
		{
			GameObject canvas = new GameObject("canvas", typeof(Animator));
			GameObject window = new GameObject("window", typeof(AnimatorController));
			window.transform.SetParent(canvas.transform);
			Animator child = new GameObject("reward", typeof(Animator)).GetComponent<Animator>();
			child.transform.SetParent(window.transform);
			AnimatorParameter seen = null;
			AnimatorController controller = window.GetComponent<AnimatorController>();
			// The handler keeps only the last parameter it saw, so after two setParameter calls it
			// should hold the speed parameter.
			controller.onParameterSet += p => seen = p;

			controller.setParameter(AnimatorParameter.booling("Open", true));
			controller.setParameter(AnimatorParameter.floating(AnimatorController.SpeedParameter, 2f));

			// The bool reaches the Animator below the controller and also the canvas Animator
			// above it, even though the controller's own object has no Animator.
			Assert.True(child.GetBool("Open"));
			Assert.True(canvas.GetComponent<Animator>().GetBool("Open"));
			Assert.Equal(2f, child.GetFloat(AnimatorController.SpeedParameter));
			Assert.Equal(AnimatorController.SpeedParameter, seen.name);
		}

		[Fact]
		public void a_controller_group_starts_its_members_in_order_and_signals_when_all_are_done()
		{
			GameObject canvas = new GameObject("canvas");
			GameObject window = new GameObject("window", typeof(AnimatorController));
			window.transform.SetParent(canvas.transform);
			AnimatorController controller = window.GetComponent<AnimatorController>();
			Animator first = member(window, "first"), second = member(window, "second");

			// second is registered before first, yet first sits earlier under the window and is
			// the one that gets the sequence trigger after a frame.
			controller.registerGroupMember("rewards", second, 100000);
			controller.registerGroupMember("rewards", first, 100000);
			Engine.frame();

			Assert.True(first.IsTriggerSet(AnimatorController.GroupSequenceTrigger));
			Assert.False(second.IsTriggerSet(AnimatorController.GroupSequenceTrigger));

			AnimatorParameter appeared = AnimatorParameter.triggerring(AnimatorController.RewardsAppeared);
			// With two members registered, the first deregistration does not fire the shared
			// trigger; the second, which empties the group, sets it on the first member.
			controller.deregisterGroupMember("rewards", appeared);
			Assert.False(first.IsTriggerSet(AnimatorController.RewardsAppeared));
			controller.deregisterGroupMember("rewards", appeared);
			Assert.True(first.IsTriggerSet(AnimatorController.RewardsAppeared));
		}

		[Fact]
		public void an_animator_entering_a_synced_state_jumps_to_the_time_of_the_one_already_in_it()
		{
			// Clears the shared record of synced states so that animators from other tests do not
			// count as already playing Glow.
			AnimatorSync.reset();
			Animator playing = new GameObject("a", typeof(Animator)).GetComponent<Animator>();
			Animator entering = new GameObject("b", typeof(Animator)).GetComponent<Animator>();
			playing.Play("Glow", 0, 0f);
			playing.GetBehaviour<AnimatorSyncBehaviour>().OnStateEnter(playing, playing.GetCurrentAnimatorStateInfo(0), 0);
			Engine.frame(0.4f);

			entering.Play("Glow", 0, 0f);
			entering.GetBehaviour<AnimatorSyncBehaviour>().OnStateEnter(entering, entering.GetCurrentAnimatorStateInfo(0), 0);

			// The joining animator should take the 0.4 of state time the first animator has
			// already advanced, not start again from 0.
			Assert.InRange(entering.GetCurrentAnimatorStateInfo(0).normalizedTime, 0.39f, 0.41f);
		}

		[Fact]
		public void a_state_behaviour_sets_its_parameter_once_at_its_time_and_sends_its_message()
		{
			Animator animator = new GameObject("chest", typeof(Animator), typeof(Receiver)).GetComponent<Animator>();
			AnimatorChangeParameterBehaviour behaviour = animator.GetBehaviour<AnimatorChangeParameterBehaviour>();
			serialize(behaviour, "_parameterType", AnimatorControllerParameterType.Int);
			serialize(behaviour, "_parameterName", "Level");
			serialize(behaviour, "_int", 3);
			serialize(behaviour, "_triggerAt", 0.5f);
			serialize(behaviour, "_messageName", "opened");
			animator.Play("Open", 0, 0f);

			// At state time 0 the parameter is still unset, but the message has already gone out
			// once, so Receiver counts 1.
			behaviour.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			behaviour.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			Assert.Equal(0, animator.GetInteger("Level"));
			Assert.Equal(1, animator.GetComponent<Receiver>().count);

			Engine.frame(0.6f);
			// 0.6 is past the trigger time of 0.5, so this update sets Level to 3.
			behaviour.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			Assert.Equal(3, animator.GetInteger("Level"));
			animator.SetInteger("Level", 0);
			// Level was reset by hand; this update leaves it at 0, which shows the behaviour sets
			// its parameter only once per state.
			behaviour.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			Assert.Equal(0, animator.GetInteger("Level"));
			// Leaving the state neither sets the parameter again nor resends the message.
			behaviour.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			Assert.Equal(0, animator.GetInteger("Level"));
			Assert.Equal(1, animator.GetComponent<Receiver>().count);
		}

		[Fact]
		public void a_rotation_state_turns_the_short_way_round()
		{
			Animator animator = new GameObject("wheel", typeof(Animator)).GetComponent<Animator>();
			Rotation rotation = animator.GetBehaviour<Rotation>();
			rotation.target = animator.transform;
			// From 350 to 10 the short way is 20 degrees through 0; the long way back through 180
			// would be 340 degrees.
			rotation.target.localEulerAngles = new Vector3(0, 0, 350);
			rotation.angles = new Vector3(0, 0, 10);

			rotation.OnStateEnter(animator, default, 0);
			// The rotation is paced by wall-clock time, which is why the test sleeps and passes a
			// default state info.
			Thread.Sleep(500);
			rotation.OnStateUpdate(animator, default, 0);

			// Within 10.5 degrees of 0 covers only the short arc from 350 to 10, plus a little
			// slack, so a rotation on the long arc fails here.
			Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(animator.transform.localEulerAngles.z, 0)), 0f, 10.5f);
			rotation.OnStateExit(animator, default, 0);
			// Leaving the state snaps the angle to its end value of 10.
			Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(animator.transform.localEulerAngles.z, 10)), 0f, 0.01f);
		}

		[Fact]
		public void a_size_state_sets_its_speed_from_the_duration_follows_the_state_time_and_restores_the_speed()
		{
			Animator animator = new GameObject("bar", typeof(Animator)).GetComponent<Animator>();
			SizeDelta size = animator.GetBehaviour<SizeDelta>();
			size.target = new GameObject("fill", typeof(RectTransform)).GetComponent<RectTransform>();
			size.start = new Vector2(0, 10);
			size.end = new Vector2(200, 10);
			size.duration = 0.25f;
			animator.SetFloat("Speed", 1.5f);
			animator.Play("Grow", 0, 0f);

			size.OnStateEnter(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			// Speed becomes 4, the reciprocal of the 0.25 second duration; the 1.5 it held before
			// is kept for the exit.
			Assert.Equal(4f, animator.GetFloat("Speed"));
			Engine.frame(0.5f);
			size.OnStateUpdate(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			// The size follows the state's normalized time; at this point that gives the halfway
			// size, 100 of the 0 to 200 width, while the height stays 10.
			Assert.Equal(new Vector2(100, 10), size.target.sizeDelta);

			size.OnStateExit(animator, animator.GetCurrentAnimatorStateInfo(0), 0);
			// On exit the size snaps to its end value and Speed goes back to 1.5.
			Assert.Equal(new Vector2(200, 10), size.target.sizeDelta);
			Assert.Equal(1.5f, animator.GetFloat("Speed"));
		}

		[Fact]
		public void a_transaction_state_moves_the_element_by_the_helper_amount_and_ends_on_the_new_place()
		{
			GameObject card = new GameObject("card", typeof(RectTransform), typeof(Animator), typeof(TransactionAnimatorHelper));
			Animator animator = card.GetComponent<Animator>();
			TransactionAnimatorHelper helper = card.GetComponent<TransactionAnimatorHelper>();
			helper.newPosition = new Vector3(100, 40, 0);
			Transaction transaction = animator.GetBehaviour<Transaction>();

			transaction.OnStateEnter(animator, default, 0);
			helper.transactionAmount = 0.5f;
			transaction.OnStateUpdate(animator, default, 0);
			// The element starts at the origin, so an amount of 0.5 toward (100, 40) puts it at
			// (50, 20).
			Assert.Equal(new Vector2(50, 20), card.GetComponent<RectTransform>().anchoredPosition);

			transaction.OnStateExit(animator, default, 0);
			// Leaving the state puts the element exactly on the helper's new position, whatever
			// the amount was.
			Assert.Equal(new Vector2(100, 40), card.GetComponent<RectTransform>().anchoredPosition);
		}

		[Fact]
		public void the_screen_fader_fades_in_and_out_runs_every_waiting_callback_and_hides_when_out()
		{
			GameObject screen = new GameObject("fader", typeof(Image), typeof(FadePanelElement));
			FadePanelElement fader = screen.GetComponent<FadePanelElement>();
			fader.fadeSettings.Add(new FadeSettings { mode = FadeMode.Simple, fadeFrom = 0f, fadeTo = 1f, fadeTime = 0.05f });
			fader.init();
			Material material = screen.GetComponent<Image>().material;
			int calls = 0;

			fader.fadeIn(onComplete: () => calls++);
			// A second fadeIn while the first is still running; the test expects both callbacks to
			// run, so calls reaches 2.
			fader.fadeIn(onComplete: () => calls++);
			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return calls == 2; }, 400));
			Assert.Equal(1f, material.GetFloat(ShaderCachedProperties._FadeOut));

			fader.fadeOut(onComplete: () => calls++);
			Assert.True(Engine.runUntil(() => { Thread.Sleep(5); return calls == 3; }, 400));
			Engine.frame();
			// After the fade out, one more frame leaves the shader value at 0 and the fader object
			// inactive.
			Assert.Equal(0f, material.GetFloat(ShaderCachedProperties._FadeOut));
			Assert.False(screen.activeSelf);
		}

		/// <summary>
		/// Puts each Animator under its own holder object below the window, so group members sit
		/// two levels below the controller.
		/// </summary>
		private static Animator member(GameObject window, string name)
		{
			GameObject holder = new GameObject(name + "Holder");
			holder.transform.SetParent(window.transform);
			GameObject item = new GameObject(name, typeof(Animator));
			item.transform.SetParent(holder.transform);
			return item.GetComponent<Animator>();
		}

		/// <summary>
		/// Only looks at fields declared on the direct base class of the target; if the field is
		/// declared anywhere else, GetField returns null and SetValue throws
		/// NullReferenceException.
		/// </summary>
		private static void serialize(object target, string field, object value)
		{
			target.GetType().BaseType.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Counts calls to its private opened method, which runs when the behaviour sends the
		/// message named opened to the animator's GameObject.
		/// </summary>
		private class Receiver : MonoBehaviour
		{
			public int count;

			private void opened()
			{
				count++;
			}
		}
	}
}
