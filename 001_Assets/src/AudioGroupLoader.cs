using DarkTonic.MasterAudio;
using UnityEngine;

namespace GameGUI.Other
{
    // Загружает группу звуков MasterAudio (DynamicSoundGroupCreator на том же объекте), когда она нужна
    public class AudioGroupLoader : MonoBehaviour
    {
        // группа нужна: создать её звуки при createAudioGroup
        public bool loadGroup;

        private bool _created;

        public void createAudioGroup()
        {
            if (!loadGroup || _created)
                return;

            GetComponent<DynamicSoundGroupCreator>().CreateItems();
            _created = true;
        }
    }
}
