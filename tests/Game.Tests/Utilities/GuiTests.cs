/*
 * Each test starts the game with GameStart.run, builds GUI objects by hand, drives them with
 * direct calls and Engine.frame, then reads the result back from the scene hierarchy or, through
 * the reflective field helper, from a component's serialized fields. The list tests share
 * listView, whose items are all copies of one inactive Button prefab named after each item's data,
 * so names gives the shown items in child order. The timer tests bind IGUITimer timers to Text or
 * TextMeshPro fields and check the text right after creation and after frames. The last test
 * checks the widths TextEllipsisLayoutGroup gives a clan header's owner and title.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameGUI;
using GameGUI.ListView;
using GameGUI.Other.TextEllipsis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Utilities.Fields;

namespace Game.Tests.Utilities
{
	/// <summary>GUI helpers: item lists (model, event model, view, clicks), text timers, the title/owner ellipsis layout.</summary>
	public class GuiTests
	{
		/// <summary>
		/// Container of the started game; xUnit builds a new instance, and so a new start, for each
		/// test.
		/// </summary>
		private readonly global::Core.IIoC _ioc;

		public GuiTests()
		{
			_ioc = GameStart.run();
		}

		[Fact]
		public void a_list_view_shows_the_filtered_sorted_items_of_its_model_in_order_and_follows_changes()
		{
			ItemsListView view = listView(out Transform content);
			// "raft" is dropped by the filter, and the ordinal sort puts the rest as brig,
			// galleon, sloop before the model is bound to the view.
			ItemsListViewModel<string> model = new ItemsListViewModel<string>(new List<string> { "sloop", "brig", "galleon", "raft" });
			model.filter(name => name != "raft");
			model.sort(string.CompareOrdinal);

			view.viewModel = model;
			Assert.Equal(new[] { "brig", "galleon", "sloop" }, names(content));

			// Kept so the test can check that later changes reuse brig's object instead of
			// rebuilding it.
			GameObject brig = view.getItemObject("brig");
			model.add("frigate");
			// Still hidden by the filter, so the expected list after the frame has no "raft".
			model.add("raft");
			model.remove("sloop");
			Engine.frame();
			Assert.Equal(new[] { "brig", "frigate", "galleon" }, names(content));
			Assert.Same(brig, view.getItemObject("brig"));
		}

		[Fact]
		public void an_event_model_tells_each_added_removed_and_replaced_item_and_keeps_the_view_objects_of_matching_ones()
		{
			ItemsListView view = listView(out Transform content);
			ItemsListViewEventModel<Hero> model = new ItemsListViewEventModel<Hero>(new List<Hero> { new Hero("a", 1), new Hero("b", 1), new Hero("c", 1) });
			model.filter(hero => hero.level > 0);
			view.viewModel = model;
			List<string> events = new List<string>();
			// The event strings are the sign, the item's "id:level" text and the index, so "=a:50"
			// is hero a at level 5 at index 0.
			model.onAdded += (item, index) => events.Add("+" + item + index);
			model.onRemoving += item => events.Add("-" + item);
			model.onRefreshed += (was, now, index) => events.Add("=" + now + index);
			GameObject a = view.getItemObject(model.current[0]);

			// Level 0 fails the filter, and the expected events contain nothing for it.
			model.add(new Hero("hidden", 0));
			// Items match by id: b has no match and is removed, a and c match and are refreshed
			// with the new values, and d is new and added at index 2, so the object of a survives.
			model.replace(new List<Hero> { new Hero("a", 5), new Hero("c", 1), new Hero("d", 1) }, (x, y) => x.id == y.id);
			Engine.frame();

			Assert.Equal(new[] { "-b:1", "=a:50", "=c:11", "+d:12" }, events);
			Assert.Equal(new[] { "a:5", "c:1", "d:1" }, names(content));
			Assert.Same(a, view.getItemObject(model.current[0]));
		}

		[Fact]
		public void a_click_on_an_item_reaches_the_listener_above_and_a_quick_second_click_is_a_double_click()
		{
			ItemsListView view = listView(out Transform content);
			Listener listener = view.gameObject.AddComponent<Listener>();
			// Both flags are set, so the view reports plain clicks and double clicks.
			view.clickable = ItemsListView.ClickType.Click | ItemsListView.ClickType.DoubleClick;
			view.viewModel = new ItemsListViewModel<string>(new List<string> { "chest" });
			Button button = view.getItemObject("chest").GetComponent<Button>();

			button.onClick.Invoke();
			// 0.5 s passes before the second click, so the test expects it as a plain click; the
			// third follows after 0.1 s and is expected only as "double chest".
			Engine.frame(0.5f);
			button.onClick.Invoke();
			Engine.frame(0.1f);
			button.onClick.Invoke();

			Assert.Equal(new[] { "click chest", "click chest", "double chest" }, listener.calls);
		}

		[Fact]
		public void a_text_timer_counts_down_each_frame_and_completes_once_its_time_has_come()
		{
			IGUITimer timers = _ioc.getClass<IGUITimer>();
			Text text = new GameObject("timer", typeof(Text)).GetComponent<Text>();
			// Current time in whole Unix seconds, used as a stop time in the past.
			long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
			int completed = 0;

			// A 3600-second duration shown as rounded minutes; the text reads "60m" right after
			// creation, before any frame.
			timers.createUpdateTimer(GUITimerSettings.fromDuration(text, 3600).apply(span => ((int)Math.Round(span.TotalMinutes)) + "m"));
			Assert.Equal("60m", text.text);
			// Same Text, with a stop 5 seconds back; after two frames the text is expected to show
			// a zero span and the completion callback to have run once.
			timers.createUpdateTimer(GUITimerSettings.fromStop(text, now - 5).apply(span => span.ToString(), () => completed++));
			Engine.frame();
			Engine.frame();

			Assert.Equal("00:00:00", text.text);
			Assert.Equal(1, completed);
		}

		[Fact]
		public void timers_show_elapsed_or_period_time_and_stop_for_a_removed_or_destroyed_field()
		{
			IGUITimer timers = _ioc.getClass<IGUITimer>();
			Text period = new GameObject("period", typeof(Text)).GetComponent<Text>();
			TextMeshProUGUI elapsed = new GameObject("elapsed", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			Text gone = new GameObject("gone", typeof(Text)).GetComponent<Text>();
			// 25.5 seconds ago, so the elapsed timer shows 25 after truncation.
			DateTime start = DateTime.Now.AddSeconds(-25.5);

			// The test expects 5, which is the 25.5 s taken modulo the 10-second period and
			// truncated.
			timers.createUpdateTimer(GUITimerSettings.fromIncrementDuration(period, start, 10).apply(span => ((int)span.TotalSeconds).ToString()));
			timers.createUpdateTimer(GUITimerSettings.timeFromStartInfinite(elapsed, start).apply(span => ((int)span.TotalSeconds).ToString()));
			timers.createUpdateTimer(GUITimerSettings.fromDuration(gone, 60));
			Assert.Equal("5", period.text);
			Assert.Equal("25", elapsed.text);

			// Once removed, the timer must not overwrite the hand-set text in later frames.
			timers.tryRemoveTimer(period);
			period.text = "kept";
			// The destroyed field must not stop the remaining timers from updating.
			UnityEngine.Object.Destroy(gone.gameObject);
			Engine.frame();
			Engine.frame();
			Assert.Equal("kept", period.text);
			Assert.Equal("25", elapsed.text);
		}

		[Fact]
		public void the_owner_name_takes_its_width_but_leaves_the_title_and_close_button_their_minimum()
		{
			GameObject header = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUI/Windows/ClanHeader"));
			TextEllipsisLayoutGroup layout = header.AddComponent<TextEllipsisLayoutGroup>();
			// The header is given a width of 1000, which the expected owner width below is derived
			// from.
			header.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 100);
			TextMeshProUGUI owner = field<TextMeshProUGUI>(layout, "owner"), title = field<TextMeshProUGUI>(layout, "title");
			LayoutElement ownerLayout = field<LayoutElement>(layout, "ownerLayout");
			title.text = "Sea Wolves";
			owner.text = "Jack";

			Engine.frame();
			// With a short name, the owner's minimum width is its preferred width, while the title
			// keeps its preferred width and a 250 minimum.
			Assert.Equal(owner.preferredWidth, ownerLayout.minWidth);
			Assert.Equal(title.preferredWidth, field<LayoutElement>(layout, "titleLayout").preferredWidth);
			Assert.Equal(250, field<LayoutElement>(layout, "titleLayout").minWidth);

			owner.text = new string('W', 200);
			Engine.frame();
			// A 200-character owner is capped: 1000 minus the title's 250 minimum, 100 and 90
			// leaves 560.
			Assert.Equal(1000 - 250 - 100 - 90, ownerLayout.minWidth);
		}

		/// <summary>
		/// Every item uses one inactive prefab; onSetData names a new object after its data and
		/// onResetData renames it after the new data, so a refreshed item shows its new text in
		/// names.
		/// </summary>
		private static ItemsListView listView(out Transform content)
		{
			GameObject prefab = new GameObject("item", typeof(Button));
			prefab.SetActive(false);
			ItemsListView view = new GameObject("list").AddComponent<ItemsListView>();
			view.prefabSelection = (prefabs, data) => prefab;
			view.onSetData += (data, go) => go.name = data.ToString();
			view.onResetData += (was, now, go) => go.name = now.ToString();
			content = view.content;
			return view;
		}

		/// <summary>
		/// Names of all children of the content, in sibling order.
		/// </summary>
		private static List<string> names(Transform content)
		{
			List<string> result = new List<string>();
			foreach (Transform child in content)
			{
				result.Add(child.name);
			}
			return result;
		}

		/// <summary>
		/// ToString gives "id:level", the text used both for object names and for the event
		/// strings.
		/// </summary>
		public class Hero
		{
			public readonly string id;
			public readonly int level;

			public Hero(string id, int level)
			{
				this.id = id;
				this.level = level;
			}

			public override string ToString()
			{
				return id + ":" + level;
			}
		}

		/// <summary>
		/// Added to the list's own GameObject, it records each click and double click it receives
		/// as "click data" or "double data".
		/// </summary>
		private class Listener : MonoBehaviour, IItemClickedListener, IItemDoubleClickedListener
		{
			public readonly List<string> calls = new List<string>();

			public void onItemClicked(GameObject item, object data, ItemsListView view)
			{
				calls.Add("click " + data);
			}

			public void onItemDoubleClicked(GameObject item, object data, ItemsListView view)
			{
				calls.Add("double " + data);
			}
		}
	}
}
