/*
 * Fills a HeroPortrait from one of three hero data kinds: PlayerHero (owned, with status, exp,
 * stamina and gear), GOHero (display only, including the Unknown placeholders) and GOHeroTemplate
 * (name and image only). initFromCast chooses the matching initFrom by runtime type and then
 * resizes the card. Each initFrom sets hero and imageName and renames the GameObject after the
 * hero. The PlayerHero path passes the experience and stamina widgets whether the image changed,
 * so they can stop animations left from a previous hero.
 */
using Data.GameObjects;
using UnityEngine;

namespace GameGUI
{
    public static class HeroPortraitInitializingExtension
    {
        public static void initFrom(this HeroPortrait portrait, PlayerHero playerHero, bool marketHero = false)
        {
            // The old image name is captured before it is overwritten, so a change of hero can be
            // detected further down.
            var oldPortraitImage = portrait.imageName;
            portrait.hero = playerHero;
            portrait.imageName = playerHero.goHero.HeroName;
            portrait.isHire = false;

            var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>();
            var isUpgradable = playerHero.isUpgradable(heroesLibrary);
            portrait.setLevel(playerHero.l);
            portrait.setRarity(playerHero.goHero.Rarity);
            portrait.setWeight(playerHero.goHero.Weight);
            portrait.setEnhancement(playerHero.goHero.EnhanceLevel, playerHero.goHero.Rarity);
            // Non-recovering heroes are reset to full white when there is no stamina widget or
            // stamina is fully recovered. The status switch below may then override the colour.
            if (playerHero.status != GOHeroStatus.recovery)
            {
                if (portrait.stamina == null || portrait.stamina.recovered == 1) portrait.colorize(Color.white, 1);
            }
            switch (playerHero.status)
            {
                case GOHeroStatus.open:
                    portrait.colorize(Color.white, playerHero.levelProgressNormalized());
                    break;
                case GOHeroStatus.on_duty:
                case GOHeroStatus.serve:
                    portrait.colorize(GUIConstant.ColorFreeze, 1);
                    break;
                case GOHeroStatus.in_love:
                    portrait.colorize(GUIConstant.ColorInLove, 0.5f);
                    break;
            }

            // A hero is marked activatable only when it is both upgradable and open.
            setName(portrait.gameObject, playerHero.goHero.HeroName, playerHero.status == GOHeroStatus.recovery, isUpgradable, isUpgradable && playerHero.status == GOHeroStatus.open);
            var imageChanged = oldPortraitImage != portrait.imageName;
            if (portrait.experience != null)
            {
                portrait.experience.gameObject.SetActive(true);
                portrait.experience.update(imageChanged, portrait.isCollectionCard);
            }
            if (portrait.stamina != null)
            {
                portrait.stamina.gameObject.SetActive(true);
                portrait.stamina.update(imageChanged);
            }

            var serverTime = TheGame.ioc.getClass<Server.IServerTime>();
            portrait.setMercInfo(playerHero.isHire(), playerHero.timeUntilHire(serverTime));
     
            updateGear(portrait, playerHero, marketHero);
        }


        public static void updateGear(this HeroPortrait portrait, PlayerHero playerHero, bool marketHero = false, bool forceUpdate = false)
        {
            // Gear is shown for unlocked heroes, or for any hero when forceUpdate is set. It can
            // be dragged only for hired or market heroes.
            if (!playerHero.isLocked() || forceUpdate)
            {
                var gearModel = TheGame.ioc.getClass<Windows.Gear.IGearModel>();
                var wrappedGear = gearModel.wrapHeroGear(playerHero.goHero);
                var status = gearModel.gearStatus(wrappedGear, playerHero.gear_level);
                var isDraggable = playerHero.isHire() || marketHero;
                portrait.showGear(playerHero.gear_level, status, isDraggable);
                portrait.showSpecialGear(gearModel.wrapHeroGems(playerHero.goHero), gearModel.wrapHeroSkillBooks(playerHero.goHero), isDraggable);
            }
            else
            {
                portrait.toggleGear(false);
            }
        }

        public static void initFrom(this HeroPortrait portrait, GOHero goHero)
        {
            portrait.hero = goHero;
            portrait.imageName = goHero.HeroName;
            // The Unknown placeholder types are not interactive: stats and gear are hidden, the
            // material is removed, and packs show their squad number.
            var interactable = !(goHero is GOHeroUnknown) && !(goHero is GOHeroUnknownPack);
            portrait.interactable = interactable;
            portrait.toggleAllStats(interactable);
            portrait.toggleGear(interactable);
            portrait.isHire = false;
            if (interactable)
            {
                portrait.setLevel(goHero.Level);
                portrait.setEnhancement(goHero.EnhanceLevel, goHero.Rarity);
                portrait.setRarity(goHero.Rarity);
                portrait.setWeight(goHero.Weight);
                portrait.showGear(goHero.GearLevel, GameGUI.Windows.Gear.GearStatus.None, false);
                var gearModel = TheGame.ioc.getClass<Windows.Gear.IGearModel>();
                portrait.showSpecialGear(gearModel.wrapHeroGems(goHero), gearModel.wrapHeroSkillBooks(goHero), true);
            } else {
                portrait.removeMaterial();
                var heroPack = goHero as GOHeroUnknownPack;
                if (heroPack != null)
                {
                    portrait.showSquad(heroPack.packNum);
                }
            }
            setName(portrait.gameObject, goHero.HeroName);

            // A GOHero carries no player progress, so the experience and stamina widgets are
            // hidden.
            if (portrait.experience != null) portrait.experience.gameObject.SetActive(false);
            if (portrait.stamina != null) portrait.stamina.gameObject.SetActive(false);

            var serverTime = TheGame.ioc.getClass<Server.IServerTime>();
            // A nonzero Expired_at marks the hero as hired, for both the merc info and the merc
            // icon.
            portrait.setMercInfo(goHero.Expired_at != 0, goHero.timeUntilHire(serverTime));
            if (portrait._mercIcon != null) {
                portrait.isHire = goHero.Expired_at != 0;
                portrait._mercIcon.SetActive(portrait.isHire);
            }
        }

        public static void initFrom(this HeroPortrait portrait, GOHeroTemplate templateHero) {
            portrait.hero = templateHero;
            portrait.imageName = templateHero.ident;
            setName(portrait.gameObject, templateHero.ident);
        }

        public static void setName(UnityEngine.GameObject portrait, PlayerHero playerHero)
        {
            var heroesLibrary = TheGame.ioc.getClass<Game.IHeroesLibrary>();
            var isUpgradable = playerHero.isUpgradable(heroesLibrary);
            setName(portrait, playerHero.goHero.HeroName, playerHero.status == GOHeroStatus.recovery, isUpgradable, isUpgradable && playerHero.status == GOHeroStatus.open);
        }

        private static void setName(UnityEngine.GameObject portrait, string heroName, bool isRecovering = false, bool isUpgradable = false, bool isActivatable = false)
        {
            // The name takes the form "HeroPortrait_" plus the hero name plus suffixes. For
            // example, an upgradable open hero named Knight gives
            // "HeroPortrait_Knight_upgradable_activatable".
            portrait.name = string.Format("{4}{0}{1}{2}{3}", heroName, isRecovering ? "_recovery" : string.Empty, isUpgradable ? "_upgradable" : string.Empty, isActivatable ? "_activatable" : string.Empty, "HeroPortrait_");
        }

        public static void initFromCast(this HeroPortrait portrait, object hero, HeroPortrait.HeroPortraitSize portraitSize = HeroPortrait.HeroPortraitSize.Large)
        {
            GOHero goHero = null;
            PlayerHero playerHero = null;
            GOHeroTemplate heroTemplate = null;
            // The && chain stops at the first tryCast that returns true, so only one target is set
            // and only one initFrom runs. If every tryCast returns false, an ArgumentException is
            // thrown.
            if (
                !Common.Utils.tryCast<PlayerHero>(hero, data => playerHero = data) &&
                !Common.Utils.tryCast<GOHero>(hero, data => goHero = data) &&
                !Common.Utils.tryCast<GOHeroTemplate>(hero, data => heroTemplate = data))
            {
                throw new System.ArgumentException("unknown hero data type");
            }
            if (playerHero != null) portrait.initFrom(playerHero);
            if (goHero != null) portrait.initFrom(goHero);
            if (heroTemplate != null) portrait.initFrom(heroTemplate);
            portrait.resizeCard(portraitSize);
        }

        public static void setOnParentParams(this HeroPortrait portrait, RectTransform parentRect, UnityEngine.UI.LayoutElement parentLayout = null)
        {
            portrait.transform.SetParent(parentRect);
            RectTransform rectTransform = portrait.GetComponent<RectTransform>();
            // The size comes from the layout element's preferred size when one is given, and from
            // the parent's sizeDelta otherwise. The portrait is then centred by zeroing its local
            // position.
            rectTransform.sizeDelta = parentLayout == null ? parentRect.sizeDelta : new Vector2(parentLayout.preferredWidth, parentLayout.preferredHeight);
            rectTransform.anchoredPosition = new Vector2(0.5f, 0.5f);
            rectTransform.transform.localPosition = Vector3.zero;
        }
    }
}
