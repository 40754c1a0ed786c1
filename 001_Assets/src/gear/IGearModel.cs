/*
 * Declares the gear model. It wraps a hero's gear, gems and skill books as GearWrapper lists,
 * rates gear status and lists inventory and suitable heroes. It checks crafting and fusing and
 * sends equip, destroy, extract, craft and fuse requests. Two events report inventory and
 * single-gear changes.
 */
using System;
using System.Collections.Generic;
using Data.GameObjects;
using Game;
using Game.Auxiliary;

namespace GameGUI.Windows.Gear
{
    public interface IGearModel
    {
        event Action onGearInventoryChanged;
        event Action<GearWrapper> onGearChanged;
        int maxGearLevel { get; }
        List<GearWrapper> wrapHeroGear(GOHero hero);
        List<GearWrapper> wrapHeroGems(GOHero hero);
        List<GearWrapper> wrapHeroSkillBooks(GOHero hero);
        /// <summary>
        /// books is passed by ref, so the implementer may assign a different list back to the
        /// caller's variable.
        /// </summary>
        void excludeExistAbility(ref List<GearWrapper> books, GOHero playerHero);
        /// <summary>
        /// slot defaults to -1, the value of GearConstant.NoSlot.
        /// </summary>
        GearWrapper wrapGear(GearData data, int slot = -1, bool withStatus = false);
        GearStatus gearStatus(List<GearWrapper> gear, int gearLevel);
        List<GearWrapper> inventory(GOInventoryType gear_type);
        List<GOHero> suitableHeroes(GearWrapper wrapper);
        /// <summary>
        /// craftPrice is ref, so the caller must pass an assigned variable and may receive a new
        /// value. forceCraftOne defaults to false.
        /// </summary>
        bool canCraftOrHas(GearWrapper wrapper, ref RecompenseHelper craftPrice, bool forceCraftOne = false);
        /// <summary>
        /// craftPrice follows the same ref rule as in canCraftOrHas.
        /// </summary>
        bool canCraftGems(GearWrapper wrapper, ref RecompenseHelper craftPrice);

        /// <summary>
        /// Takes the hero and gear as strings, a slot int and a GOInventoryType.
        /// </summary>
        void heroAddGear(string hero, int slot, GOInventoryType gear_type, string gear_id);

        void heroDestroyGear(string hero, int slot, GOInventoryType gear_type);
        void heroExtractGear(string hero, int slot, GOInventoryType gear_type);
        void gearCraft(GearWrapper gear, Action<GearWrapper> onDone);
        void heroFuse(string hero);
        bool canFuse(int heroGearLevel, List<GearWrapper> gear);
    }
}
