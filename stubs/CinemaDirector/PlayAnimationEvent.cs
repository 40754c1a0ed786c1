// Stand-in for the Cinema Director runtime (PlayAnimationEvent: plays an animator state on the actor, with the game's checks).
using System;
using UnityEngine;

namespace CinemaDirector
{
	public class PlayAnimationEvent : CinemaActorEvent
	{
		// The game answers whether the hero at a position (the actor's name) may play: (heroPosition, turnOffOnDeath).
		public static event Func<string, bool, bool> onCheckEnabled;

		public string stateName;
		public bool turnOffOnDeath;

		public event Action onStartPlay;

		public override void Trigger(GameObject actor)
		{
			if (actor == null)
			{
				return;
			}
			if (onCheckEnabled != null && !onCheckEnabled(actor.name, turnOffOnDeath))
			{
				return;
			}
			onStartPlay?.Invoke();
			Animator animator = actor.GetComponent<Animator>();
			if (animator != null && !string.IsNullOrEmpty(stateName))
			{
				animator.Play(stateName);
			}
		}
	}
}
