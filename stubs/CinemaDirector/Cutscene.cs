// Stand-in for the Cinema Director runtime (Cutscene): plays its timeline items on game time, no rendering.
using System;
using System.Collections;
using UnityEngine;

namespace CinemaDirector
{
	public class Cutscene : MonoBehaviour
	{
		public enum CutsceneState { Inactive, Playing, PreviewPlaying, Paused }

		private int _playGeneration;

		public float Duration { get; set; } = 30f;
		public float RunningTime { get; set; }
		public CutsceneState State { get; private set; }

		public event EventHandler<CutsceneEventArgs> CutsceneFinished;

		// Plays from the running time (from the start once finished); resumes when paused.
		public void Play()
		{
			if (State == CutsceneState.Playing)
			{
				return;
			}
			if (RunningTime >= Duration)
			{
				resetItems();
				RunningTime = 0f;
			}
			State = CutsceneState.Playing;
			this.StartCoroutine(playing(++_playGeneration));
		}

		// No editor here: a preview plays as a play does.
		public void PreviewPlay()
		{
			Play();
		}

		public void Pause()
		{
			if (State == CutsceneState.Playing || State == CutsceneState.PreviewPlaying)
			{
				State = CutsceneState.Paused;
			}
		}

		// Stops the items that run, rewinds, and tells the listeners that the cutscene is over.
		public void Stop()
		{
			bool wasRunning = State != CutsceneState.Inactive;
			foreach (TimelineItem item in this.GetComponentsInChildren<TimelineItem>(true))
			{
				item.stopItem();
			}
			resetItems();
			RunningTime = 0f;
			State = CutsceneState.Inactive;
			_playGeneration++;
			if (wasRunning)
			{
				CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
			}
		}

		// Moves the cutscene on by deltaTime: fires the items whose time has come.
		// A cutscene that is not playing moves only when evenIfNotPlaying is set.
		public void UpdateCutscene(float deltaTime, bool evenIfNotPlaying = false)
		{
			if (State != CutsceneState.Playing && State != CutsceneState.PreviewPlaying && !evenIfNotPlaying)
			{
				return;
			}
			RunningTime = Math.Min(RunningTime + deltaTime, Duration);
			foreach (TimelineItem item in this.GetComponentsInChildren<TimelineItem>())
			{
				item.advance(RunningTime, deltaTime);
			}
			if ((State == CutsceneState.Playing || State == CutsceneState.PreviewPlaying) && RunningTime >= Duration)
			{
				foreach (TimelineItem item in this.GetComponentsInChildren<TimelineItem>())
				{
					item.finishItem();
				}
				State = CutsceneState.Inactive;
				_playGeneration++;
				CutsceneFinished?.Invoke(this, new CutsceneEventArgs());
			}
		}

		private IEnumerator playing(int generation)
		{
			while (generation == _playGeneration)
			{
				yield return null;
				if (generation != _playGeneration)
				{
					yield break;
				}
				if (State == CutsceneState.Playing)
				{
					UpdateCutscene(Time.deltaTime);
				}
			}
		}

		private void resetItems()
		{
			foreach (TimelineItem item in this.GetComponentsInChildren<TimelineItem>(true))
			{
				item.resetItem();
			}
		}
	}
}
