// Stand-in for the Unity engine (ParticleSystem, legacy ParticleAnimator): play state is kept, no particles are simulated.
using System;

namespace UnityEngine
{
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

	public struct ParticleSystemMinMaxCurve
	{
		public ParticleSystemMinMaxCurve(float constant) { this.constant = constant; }
		public float constant { get; set; }
		public static implicit operator ParticleSystemMinMaxCurve(float constant) { return new ParticleSystemMinMaxCurve(constant); }
	}

	public struct ParticleSystemMinMaxGradient
	{
		public ParticleSystemMinMaxGradient(Color color) { this.color = color; }
		public Color color { get; set; }
		public static implicit operator ParticleSystemMinMaxGradient(Color color) { return new ParticleSystemMinMaxGradient(color); }
	}

	public sealed class ParticleSystem : Component
	{
		bool _playing, _paused;

		public bool isPlaying { get { return _playing && !_paused; } }
		public bool isPaused { get { return _paused; } }
		public bool isStopped { get { return !_playing; } }
		public bool isEmitting { get { return isPlaying; } }
		public int particleCount { get; private set; }
		public float time { get; set; }
		public bool loop { get { return main.loop; } set { MainModule m = main; m.loop = value; } }
		public float duration { get { return main.duration; } }
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float playbackSpeed { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;

		MainModule _main = new MainModule { duration = 5f, loop = true, simulationSpeed = 1f, startColor = Color.white, startSize = 1f, startLifetime = 5f, startSpeed = 5f };
		EmissionModule _emission = new EmissionModule { enabled = true };
		public MainModule main { get { return _main; } }
		public EmissionModule emission { get { return _emission; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			_playing = true; _paused = false;
			if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Play(false);
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			_playing = false; _paused = false;
			if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) particleCount = 0;
			if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.Stop(false, stopBehavior);
		}
		public void Pause() { Pause(true); }
		/// <summary>
		/// withChildren is ignored and only this system is paused, unlike Unity, which also pauses
		/// child systems when it is true.
		/// </summary>
		public void Pause(bool withChildren) { _paused = true; }
		public void Clear() { particleCount = 0; }
		/// <summary>
		/// withChildren is ignored, as are the children in both Simulate overloads that take it,
		/// unlike Unity, which also clears or advances child systems.
		/// </summary>
		public void Clear(bool withChildren) { particleCount = 0; }
		public void Emit(int count) { particleCount += count; }
		public void Simulate(float t) { time += t; }
		public void Simulate(float t, bool withChildren) { time += t; }
		public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; }
		/// <summary>
		/// Only the play state is reported, unlike Unity, which also counts a stopped system as
		/// alive while its particles remain.
		/// </summary>
		public bool IsAlive() { return _playing; }
		public bool IsAlive(bool withChildren) { return _playing; }

		// Unity's modules are structs that write through to their system; these are classes so that they do so too.
		public class MainModule
		{
			public float duration { get; set; }
			public bool loop { get; set; }
			public float simulationSpeed { get; set; }
			public ParticleSystemMinMaxCurve startLifetime { get; set; }
			public ParticleSystemMinMaxCurve startSpeed { get; set; }
			public ParticleSystemMinMaxCurve startSize { get; set; }
			public ParticleSystemMinMaxCurve startDelay { get; set; }
			public ParticleSystemMinMaxGradient startColor { get; set; }
			public bool playOnAwake { get; set; } = true;
			public int maxParticles { get; set; } = 1000;
			public ParticleSystemSimulationSpace simulationSpace { get; set; }
		}

		public class EmissionModule
		{
			public bool enabled { get; set; }
			public ParticleSystemMinMaxCurve rateOverTime { get; set; }
		}
	}

	public class ParticleSystemRenderer : Renderer { }

	public sealed class ParticleAnimator : Component
	{
		public bool autodestruct { get; set; }
		public bool doesAnimateColor { get; set; }
		public Color[] colorAnimation { get; set; } = new Color[0];
	}
}
