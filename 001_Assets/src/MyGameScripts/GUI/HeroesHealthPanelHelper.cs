/*
 * Runs a scripted sequence of calls against the HeroesHealthPanel on the same GameObject so that
 * its portraits, health updates and reordering can be exercised from the editor. Start fetches the
 * panel and initializes it with services resolved from TheGame.ioc. The Test context menu entry
 * adds three portraits, reorders two of them, and then starts a coroutine that alternates damage
 * updates with reorderings. Each reorder is wrapped in startArrangePortraits and
 * endArrangePortraits.
 */
using UnityEngine;

using Data.GameObjects;
using Data.Battle;
using Game;
using Platform;

namespace GameGUI
{

    public class HeroesHealthPanelHelper : MonoBehaviour
    {
        private HeroesHealthPanel _healthPanel;

        #region Engine methods
        /// <summary>
        /// createPortraits and showDamage depend on _healthPanel having been assigned here.
        /// </summary>
        private void Start()
        {
            _healthPanel = GetComponent<HeroesHealthPanel>();
            _healthPanel.init(TheGame.ioc.getClass<IParticlePlayer>(), TheGame.ioc.getClass<IResourceManager>());
        }
        #endregion

        [ContextMenu("Test")]
        private void createPortraits()
        {
            _healthPanel.addPortrait(0, "Pirate_Pirate", 100.0f, 100.0f, HeroSide.Player, "Strong_Attack",string.Empty);
            _healthPanel.addPortrait(1, "Pirate_Convict", 100.0f, 100.0f, HeroSide.Enemy, "Stun", string.Empty);
            _healthPanel.addPortrait(2, "Pirate_Blackbeard", 100.0f, 100.0f, HeroSide.Enemy, "Stun", string.Empty);

            _healthPanel.startArrangePortraits();
            _healthPanel.changePortraitPosition(0);
            _healthPanel.changePortraitPosition(1);
            _healthPanel.endArrangePortraits();

            StartCoroutine(showDamage());
        }

        /// <summary>
        /// Each of the four steps waits two seconds first, so the whole sequence takes about eight
        /// seconds.
        /// </summary>
        private System.Collections.IEnumerator showDamage()
        {
            yield return new WaitForSeconds(2.0f);

            // The damage for portrait 1 combines a 50 Base entry and a 10 Mod entry.
            var dmg = new Damage();
            dmg.addDamage("Base", 50.0f, DamageType.Base);
            dmg.addDamage("Base", 10.0f, DamageType.Mod);
            _healthPanel.updateHealth(1, 50.0f, dmg, false, 0.0f);

            yield return new WaitForSeconds(2.0f);
            _healthPanel.startArrangePortraits();
            _healthPanel.changePortraitPosition(1);
            _healthPanel.changePortraitPosition(0);
            _healthPanel.endArrangePortraits();

            yield return new WaitForSeconds(2.0f);

            dmg = new Damage();
            dmg.addDamage("Base", 25.0f, DamageType.Base);
            dmg.addDamage("Base", 15.0f, DamageType.Mod);
            _healthPanel.updateHealth(0, 40.0f, dmg, false, 0.0f);

            yield return new WaitForSeconds(2.0f);
            _healthPanel.startArrangePortraits();
            _healthPanel.changePortraitPosition(0);
            _healthPanel.changePortraitPosition(1);
            _healthPanel.endArrangePortraits();
        }
    }
}
