// Stand-in for the MasterAudio plugin (SoundGroupVariation: one clip of a sound group, on its AudioSource).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class SoundGroupVariation : MonoBehaviour
	{
		public AudioSource VarAudio { get { return this.GetComponent<AudioSource>(); } }

		// No sound plays here: fading out stops the source.
		public void FadeOutNow(float fadeTime)
		{
			// fadeTime is ignored; the stop comes at once.
			AudioSource source = VarAudio;
			if (source != null)
			{
				source.Stop();
			}
		}
	}
}
