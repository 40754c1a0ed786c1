// Stand-in for the MasterAudio plugin (DarkTonic.MasterAudio): a plain stand-in, no sound is played; no group is loaded.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		public class AudioInfo
		{
			public SoundGroupVariation Variation;
		}

		public class AudioGroupInfo
		{
			public List<AudioInfo> Sources = new List<AudioInfo>();
		}

		// No sound group is loaded here: the game checks for null.
		public static AudioGroupInfo GetGroupInfo(string soundGroupName)
		{
			return null;
		}

		public static List<AudioInfo> GetAllVariationsOfGroup(string soundGroupName, bool logIfMissing = true)
		{
			return new List<AudioInfo>();
		}

		public static void PlaySound3DAndForget(string sType, Transform sourceTrans, bool attachToSource = false, float volumePercentage = 1f,
			float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
		}

		public static void PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f,
			float? pitch = null, float delaySoundTime = 0f, string variationName = null)
		{
		}

		public static void StopAllOfSound(string sType)
		{
		}
	}
}
