/*
 * Turns on and builds every serialized audio group when asked, and keeps sound groups for one hero
 * at a time. Loading a hero's idle group first lets that hero unload the sounds the previous hero
 * used. Disabling the component unloads all groups of the last hero.
 */
using UnityEngine;

namespace GameGUI.Other
{
    public class AdditionalSceneScounds : MonoBehaviour
    {
        [SerializeField] private AudioGroupLoader[] _groupSoundsOff;
        private HeroController _lastHero;

        public void onSoundGroup()
        {
            foreach (var aGL in _groupSoundsOff)
            {
                aGL.loadGroup = true;
                aGL.createAudioGroup();
            }
        }
        
        public void loadHeroIdleGroup(HeroController hero)
        {
            if (_lastHero != null)
            {
                hero.unloadSoundUnused(_lastHero);
            }

            hero.loadIdleSoundGroup();
            _lastHero = hero;
        }

        public void OnDisable()
        {
            if (_lastHero != null)
            {
                _lastHero.unloadAllSoundGroup();
            }
        }
    }
}
