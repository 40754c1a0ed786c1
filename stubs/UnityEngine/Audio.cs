// Stand-in for the Unity engine (AudioSource, AudioClip, AudioListener): play state and settings kept, no sound.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		public int samples { get { return (int)(length * frequency); } }
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 2;
		public bool LoadAudioData() { return true; }
		public bool UnloadAudioData() { return true; }
	}

	public class AudioSource : Behaviour
	{
		float _startedAt = -1f;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float time { get; set; }
		public float spatialBlend { get; set; }
		public int priority { get; set; } = 128;

		// Playing for the clip's length in game time (for ever when looping).
		public bool isPlaying { get { return _startedAt >= 0f && (loop || Time.time - _startedAt < (clip == null ? 0f : clip.length)); } }

		public void Play() { _startedAt = Time.time; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { _startedAt = -1f; }
		/// <summary>
		/// Pause acts as Stop here, so UnPause restarts timing from now rather than resuming as
		/// Unity does.
		/// </summary>
		public void Pause() { _startedAt = -1f; }
		public void UnPause() { Play(); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
		public static float volume { get; set; } = 1f;
	}
}
