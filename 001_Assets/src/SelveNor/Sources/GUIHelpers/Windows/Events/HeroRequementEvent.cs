/*
 * Fills one hero slot of the event dialog, either as an empty placeholder showing the frame and
 * faction icon, or as a hero portrait with a tinted, rarity-aware material.
 */
using Data.GameObjects;
using Platform;
using StringInject;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Windows.Events
{
    public class HeroRequementEvent : MonoBehaviour
    {
        [SerializeField] Image _back;
        [SerializeField] Image _center;
        readonly static string HeroSpritesFolder = "HeroesPortraits";

        LazyInjection<Game.IHeroesLibrary> _heroesLibrary = new LazyInjection<Game.IHeroesLibrary>();
        LazyInjection<IResourceManager> _resourceManager = new LazyInjection<IResourceManager>();

        /// <summary>
        /// Placeholder look. Clearing the material drops any per-slot portrait material left by the
        /// other overload.
        /// </summary>
        public void init()
        {
            _back.sprite = _resourceManager.instance.getResource<Sprite>("Events/VD/frame_vd");
            _center.sprite = _resourceManager.instance.getResource<Sprite>("Events/VD/faction_nothing");
            _center.gameObject.SetActive(true);
            _back.material = null;
        }

        public void init(string itemId)
        {
            _center.gameObject.SetActive(false);
            // Instantiate makes a copy for this slot, so the color and float changes below do not
            // alter the shared portrait material.
            _back.material = Instantiate(GUIConstant.Materials.portrait);
            _back.sprite = GUIUtils.getBundledSprite(_resourceManager.instance, HeroSpritesFolder, itemId);

            var heroTemplate = _heroesLibrary.instance.heroById(itemId);
            // If the id is not found in the hero library, the rarity step is skipped and the slot
            // keeps the plain portrait material.
            if (heroTemplate != null) GUIUtils.setRarityMaterial(_back, heroTemplate.rarity, HeroSpritesFolder);

            _back.material.SetColor(ShaderCachedProperties._BlendColor, GUIConstant.ColorInLove);
            _back.material.SetFloat(ShaderCachedProperties._StaminaAmount, 0.5f);
            _back.material.SetFloat(ShaderCachedProperties._Saturation, 0.5f);
        }
    }
}
