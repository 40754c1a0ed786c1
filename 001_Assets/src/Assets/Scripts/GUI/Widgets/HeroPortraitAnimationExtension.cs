/*
 * Drives a hero portrait's Animator for the appear, replace, upgrade, offer and buy effects. The
 * replace, upgrade and offer methods all go through initUpgradeReplaceAnimator. It creates the
 * upgrade/replace overlay child on first use, stores the target hero in heroTo, redraws the
 * portrait from the before hero and raises the UPGRADE_REPLACE flag. Each caller then adds its own
 * triggers, so the card shows the old state while the animator plays toward the new one.
 */
using Platform;
using UnityEngine;

namespace GameGUI
{
    public static class HeroPortraitAnimationExtension
    {
        public static void animateAppear(this HeroPortrait portrait)
        {
            var animator = portrait.GetComponent<Animator>();
            animator.enabled = true;
            animator.SetBool("Appear", true);
        }

        /// <summary>
        /// before and after may be any type initFromCast accepts. ResetArrowLayer is fired ahead of
        /// the start trigger, rotateRight picks the forward or reverse start trigger, and speed is
        /// passed through the ReplacedSpeed parameter.
        /// </summary>
        public static void animateReplaced(this HeroPortrait portrait, object before, object after, bool rotateRight = true, bool flash = true, bool single = true, float speed = 1)
        {
            var animator = portrait.initUpgradeReplaceAnimator(before, after, single);
            animator.SetBool("ReplaceFlash", flash);
            animator.SetFloat("ReplacedSpeed", speed);
            animator.SetTrigger("ResetArrowLayer");
            animator.SetTrigger(rotateRight ? "ReplacedStart" : "ReplacedStartReverse");
        }

        public static void animateUpgraded(this HeroPortrait portrait, Game.IHero before, Game.IHero after, bool single = true)
        {
            var animator = portrait.initUpgradeReplaceAnimator(before, after, single);
            animator.SetTrigger("UpgradedStart");
            // The arrow shows only for a real level gain from a nonzero level. For example, 3→5
            // shows it, while 0→5 or 5→5 does not.
            animator.SetBool("UpgradeArrow", before.level != 0 && before.level < after.level);
            // Only the star for the final enhance level is fired here. animateOfferUpgraded
            // instead fires one for each level gained.
            if (before.enhanceLevel != after.enhanceLevel) animator.SetTrigger("EnhanceStar_" + after.enhanceLevel);
        }

        public static void playUpgradeSound(this HeroPortrait portrait)
        {
            AudioHelper.playGUISounds("levelup_v3");
        }

        public static void animateOfferUpgraded(this HeroPortrait portrait, Game.IHero before, Game.IHero after, bool single = true)
        {
            var animator = portrait.initUpgradeReplaceAnimator(before, after, single);
            animator.SetTrigger("OfferStart");
            // One trigger fires per star gained. For example, enhance 1→3 fires EnhanceStar_2 and
            // then EnhanceStar_3, and nothing fires when after is not above before.
            for (var enhanceLevel = before.enhanceLevel + 1; enhanceLevel <= after.enhanceLevel; enhanceLevel++)
            {
                animator.SetTrigger("EnhanceStar_" + enhanceLevel);
            }
        }
        public static void animateBuyOfferUp(this HeroPortrait portrait)
        {
            var animator = portrait.GetComponent<Animator>();
            animator.enabled = true;
            animator.SetTrigger("PowerUpBuy");
        }

        private static Animator initUpgradeReplaceAnimator(this HeroPortrait portrait, object before, object after, bool single = true)
        {
            if (portrait.upgradeReplace == null)
            {
                portrait.addUpgradeReplace();
            }
            portrait.heroTo = after;
            // The current portrait size is passed so that redrawing from the before hero keeps the
            // card's size instead of using initFromCast's Large default.
            portrait.initFromCast(before, portrait.curPortraitSize);
            var animator = portrait.GetComponent<Animator>();
            animator.enabled = true;
            // GroupProceed is fired only when single is true.
            if (single) animator.SetTrigger("GroupProceed");
            animator.SetBool("UPGRADE_REPLACE", true);
            return animator;
        }

        private static void addUpgradeReplace(this HeroPortrait portrait)
        {
            var upgradeReplace = GUIUtils.dupe(TheGame.ioc.getClass<IResourceManager>().getResource<GameObject>("GUI/Widgets/HeroPortraitUpgradeReplace"));
            GUIUtils.defaults(upgradeReplace, portrait.transform, "HeroPortraitUpgradeReplace");
            // Without an experience bar, the overlay fills the portrait centred. With one, the
            // bar's height is passed as a negative vertical offset with Ending alignment, so the
            // overlay's layout takes the bar into account.
            if (portrait.experience == null)
            {
                GUIUtils.fillParent(upgradeReplace.GetComponent<RectTransform>(), false, new Vector2(), GUIUtils.Slouch.Center);
            }
            else
            {
                var expHeight = portrait.experience.GetComponent<RectTransform>().rect.height;
                GUIUtils.fillParent(upgradeReplace.GetComponent<RectTransform>(), false, new Vector2(0, -expHeight), GUIUtils.Slouch.Ending);
            }
            portrait.upgradeReplace = upgradeReplace;
            // Deactivating and reactivating the portrait runs OnDisable/OnEnable on its
            // components, including those of the overlay just added under it.
            portrait.gameObject.SetActive(false);
            portrait.gameObject.SetActive(true);
        }

    }
}
