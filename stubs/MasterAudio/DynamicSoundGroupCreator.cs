// Stand-in for the MasterAudio plugin (DynamicSoundGroupCreator: registers the sound groups under it; nothing to register here).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class DynamicSoundGroupCreator : MonoBehaviour
	{
		public void CreateItems()
		{
		}
	}
}
