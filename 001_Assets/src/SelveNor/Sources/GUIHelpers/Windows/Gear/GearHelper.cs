/*
 * Builds the localized description text for a gear item. Gems shown in a tooltip get their first
 * attribute value inserted, and skill books have each of their skills' values injected into the
 * text.
 */
using System;
using Game.Gear;
using Data.GameObjects;
using Game.Auxiliary;
using UnityEngine;
using StringInject;
using System.Collections.Generic;

namespace GameGUI.Windows.Gear
{
    public static class GearHelper
    {
        public static string getSpecialDescription(GearWrapper wrapper, bool onTooltip = false)
        {
            // Plain gear items are keyed by id alone, while other types add the tier. For example,
            // id "x" at tier 2 gives "x_2".
            string keyId = wrapper.template.type == GOInventoryType.gear_item ? wrapper.id : wrapper.id + "_" + wrapper.tier;

            var localization = TheGame.ioc.getClass<Data.ILocalization>();
            string text = localization.localizedOrKey("item", keyId, "description");

            if (wrapper.template.type == GOInventoryType.gear_gem && onTooltip)
            {
                string val = string.Empty;
                List<ItemAttribute> attr = wrapper.templateTier.attributes;

                if (attr != null && attr.Count > 0)
                {
                    // The attribute is scaled by 100 for display, so 0.15 becomes "15". With no
                    // attributes, an empty string is inserted.
                    val = (attr[0].value * 100).ToString();
                }


                text = string.Format(localization.localizedOrKey("dialog/hover/gem", wrapper.id, "description"), val);
            }

            if (wrapper.template.type == GOInventoryType.gear_skillbook)
            {
                // Each skill is injected in turn into the text produced by the previous pass.
                foreach (KeyValuePair<string, GOHeroTemplateAbility> pair in wrapper.templateTier.skill)
                {
                    GOHeroAbility skl = new GOHeroAbility(pair.Value) {
                        AbilityName = pair.Key.ToLower(),
                        AbilityType = (AbilityType)Enum.Parse(typeof(AbilityType), pair.Value.type)
                    };
                    text = text.Inject(skl);
                }
            }

            return text;
        }
    }
}
