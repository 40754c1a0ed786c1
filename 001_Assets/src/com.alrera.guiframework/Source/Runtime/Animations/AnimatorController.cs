/*
 * Component that coordinates GUI animators below it. setParameter broadcasts parameters from this
 * GameObject and can save them. Saved parameters are replayed each time a GUIDialog host is
 * enabled. Named groups start their member animators one after another: a member registers, Update
 * fires its "GroupProceed" after a per-member delay, and when as many deregistrations as members
 * have arrived the group is removed and a closing parameter is set. A mouse click anywhere sets
 * the skip parameters and raises "Speed".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;

namespace GameGUI.Animations
{
	public class AnimatorController : MonoBehaviour
	{
		const string LogTag = "AnimatorController";

		public const string RewardsAppeared = "RewardsAppeared";
		public const string GroupSequenceTrigger = "GroupProceed";
		const string SkipTrigger = "Skip";
		public const string SpeedParameter = "Speed";

		readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		readonly Dictionary<string, AnimatorGroup> _groups = new Dictionary<string, AnimatorGroup>();
		/// <summary>
		/// Parameters saved by setParameter, replayed in OnEnable until clearSavedParameters
		/// empties the list.
		/// </summary>
		readonly List<AnimatorParameter> _parameters = new List<AnimatorParameter>();

		public event Action<AnimatorParameter> onParameterSet;

		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				setParameter( AnimatorParameter.booling(SkipTrigger, true) );
				setParameter( AnimatorParameter.triggerring(SkipTrigger) );
				// These are saved like any other parameter, so a click also reapplies them on a
				// later OnEnable of a dialog.
				setParameter( AnimatorParameter.floating(SpeedParameter, 5) );
			}

			if (_groups.Count == 0) return;

			var time = DateTime.UtcNow;

			foreach (var pair in _groups)
			{
				var group = pair.Value;
				var members = group.members;
				// A group's clock starts on the first Update after it appears, not when it is
				// registered.
				if (!group.start.HasValue) group.start = time;

				for (var m = 0; m < members.Count; m++)
				{
					var member = members[m];
					// Example: with startDiff 100 and three members, they start 0, 100 and 200 ms
					// after the group's start. triggeredMembers stops a member from being started
					// twice.
					if (time < group.startFor(m) || group.triggeredMembers.Contains(member)) continue;

					triggerGroupMember(member, group);
					_log.instance.LogFormat(LogTag, "group '{0} ({1}): {4}' started at '{2}s{3}ms'", pair.Key, m, time.Second, time.Millisecond, member.name);
				}
			}
		}

		void OnEnable()
		{
			if (GetComponent<GUIDialog>() != null)
			{
				foreach (var parameter in _parameters)
					setParameter(parameter, false);
			}

			if (_groups.Count > 0)
			{
				_log.instance.LogFormat(LogTag, "groups cleared: '{0}'", Common.Utils.enumerableToString(_groups.Keys));
				// Groups left from before the object was enabled are dropped.
				_groups.Clear();
			}
		}

        public void setParameter(AnimatorParameter parameter, bool save = true)
		{
			if (parameter == null) return;
			if (save) _parameters.Add(parameter);

			gameObject.broadcast(parameter);
			if (onParameterSet != null) onParameterSet(parameter);
			_log.instance.LogFormat(LogTag, "parameter '{0}' set", parameter);
		}

		public void registerGroupMember(string groupName, Animator animator, int startDiff)
		{
			AnimatorGroup group;
			if (!_groups.TryGetValue(groupName, out group))
			{
				group = new AnimatorGroup
				{
					members = new List<Animator>(),
					startDiff = startDiff
				};
				_groups.Add(groupName, group);
			}

			// Removing it from triggeredMembers lets a re-registered animator be started again.
			group.triggeredMembers.Remove(animator);
			group.members.Add(animator);
			// Members stay in sibling order, which sets their start order.
			group.members.Sort(sortGroupMembers);

			_log.instance.LogFormat(LogTag, "added '{0}' to group '{1}'", animator.name, groupName);
		}

		public void deregisterGroupMember(string groupName, AnimatorParameter value)
		{
			AnimatorGroup group;
			if (!_groups.TryGetValue(groupName, out group)) return;

			group.doneCount++;
			// Example: in a group of 3 members, the third call removes the group and sets value,
			// saved like any other parameter.
			if (group.members.Count == group.doneCount)
			{
				_groups.Remove(groupName);
				_log.instance.LogFormat(LogTag, "group '{0}' all of '{1}' members done, group removed", groupName, group.members.Count);
				setParameter(value);
			}
		}

		public void removeGroup(string groupName)
		{
			AnimatorGroup group;
			if (!_groups.TryGetValue(groupName, out group)) return;

			foreach (var member in group.members)
				member.ResetTrigger(GroupSequenceTrigger);

			_groups.Remove(groupName);
			_log.instance.LogFormat(LogTag, "group '{0}' removed", groupName);
		}

		public void clearSavedParameters()
		{
			_parameters.Clear();
		}

		static int sortGroupMembers(Animator animator1, Animator animator2)
		{
			// An animator that is its parent's only child is ordered by the parent's sibling index
			// instead of its own.
			var index1 = animator1.transform.parent.childCount == 1 ? animator1.transform.parent.GetSiblingIndex() : animator1.transform.GetSiblingIndex();
			var index2 = animator2.transform.parent.childCount == 1 ? animator2.transform.parent.GetSiblingIndex() : animator2.transform.GetSiblingIndex();
			return index1.CompareTo(index2);
		}

		static void triggerGroupMember(Animator member, AnimatorGroup group)
		{
			var animators = member.GetComponentsInChildren<Animator>();
			foreach (var animator in animators)
			{
				animator.SetTrigger(GroupSequenceTrigger);
				// "GroupProceed" is set both as a trigger and as a bool, on the member and on
				// every animator below it.
				animator.SetBool(GroupSequenceTrigger, true);
			}

			group.triggeredMembers.Add(member);
		}
	}
}
