/*
 * Per-group state held by AnimatorController: members, the ones already started, the shared start
 * time, the spacing in milliseconds and a count of finished members.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GameGUI.Animations
{
	class AnimatorGroup
	{
	    public List<Animator> triggeredMembers = new List<Animator>();
		public DateTime? start;
		public List<Animator> members;
		public int doneCount;
		public int startDiff;

		public DateTime startFor(int memberIndex)
		{
			// start must be set first, which AnimatorController.Update does before calling this.
			// Example: a member index of 2 with startDiff 150 gives start + 300 ms.
			return start.Value.AddMilliseconds(memberIndex * startDiff);
		}
	}
}
