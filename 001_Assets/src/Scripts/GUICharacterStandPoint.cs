/*
 * Holds one hero model as a child of this transform, swaps in a new one from data or from an
 * existing controller, and lets a drag spin it about the vertical axis. The data overload loads
 * and equips a model, then passes it to the controller overload. That overload resets the model's
 * local transform and restarts its animation. The animated variant keeps the old model alive long
 * enough to slide it out while the new one slides in.
 */
using Game;
using Platform;
using UnityEngine;
using UnityEngine.EventSystems;

public class GUICharacterStandPoint : MonoBehaviour, IDragHandler
{
    public const float DisappearTime = 0.4f;
    const int DisappearOffset = 5;
    public HeroController hero { get; private set; }
    public HeroController.HeroType? type { get; set; }

    private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
    private LazyInjection<IResourcesObjectFactory> _resourceFactory = new LazyInjection<IResourcesObjectFactory>();

    public void replaceHero(Data.GameObjects.GOHero hero, HeroController.HeroType? type = null)
    {
        var newHeroObj = _resourceFactory.instance.loadObject(ResourceType.Hero, hero.HeroName);
        var newHero = newHeroObj.GetComponent<HeroController>();
        newHero.setWeapons(hero.Weapon);
        newHero.setEnhance(hero.EnhanceLevel);
        replaceHero(newHero, type, true);
    }

    public void replaceHero(HeroController newHero, HeroController.HeroType? type = null, bool removeOld = true)
    {
        this.type = type;
        // Computed before clear() because clear destroys the current hero's object.
        var sameHero = hero != null && hero.heroName == newHero.heroName;
        // A hero with the same name resumes from its current clip time so the swap doesn't restart
        // the animation; otherwise BoosterScreen passes 0 and every other type passes -1.
        var time = sameHero ? hero.playingClipTime : (float?)((type == HeroController.HeroType.BoosterScreen && type.HasValue) ? 0f : -1f);
        if (removeOld)
        {
            clear();
        }
        hero = newHero;
        // Reparenting and resetting local position, rotation and scale puts the model exactly on
        // the stand point, whatever its pose was before.
        hero.transform.parent = transform;
        hero.transform.localPosition = Vector3.zero;
        hero.transform.localRotation = Quaternion.identity;
        hero.transform.localScale = Vector3.one;
        hero.playAnimation(animationCurrentTime: time, type: type);
    }

    /// <summary>
    /// With no current hero there is nothing to animate away, so this falls back to a plain
    /// replace, which does not pass type on.
    /// </summary>
    public void replaceHeroAnimated(HeroController newHero, bool moveLeft, HeroController.HeroType? type = null)
    {
        if (hero == null)
        {
            replaceHero(newHero);
            return;
        }

        var heroSave = hero;
        replaceHero(newHero, type, false);

        var leftPos = new Vector3(-DisappearOffset, 0f, 0f);
        var rightPos = new Vector3(DisappearOffset, 0f, 0f);

        // The old model slides to +5 on x when moveLeft is true and to -5 otherwise, while the new
        // one starts on the opposite side.
        iTween.MoveTo(heroSave.gameObject, iTween.Hash("position", moveLeft ? rightPos : leftPos, 
            "time", DisappearTime, "easetype", iTween.EaseType.easeOutCubic, "islocal", true, "ignoretimescale", true));
        // 0.4 s * 1000 = 400 ms, so the old model is removed when its slide-out tween ends.
        _scheduler.instance.schedule((int)(DisappearTime * 1000), delegate
        {
            heroSave.gameObject.disableDestroy();
        }, null);

        hero.transform.localPosition = moveLeft ? leftPos : rightPos;
        iTween.MoveTo(hero.gameObject, iTween.Hash("position", Vector3.zero, "time", DisappearTime, 
            "easetype", iTween.EaseType.easeOutCubic, "islocal", true, "ignoretimescale", true));
    }

    /// <summary>
    /// Re-enabling the stand point restarts the hero's animation.
    /// </summary>
    void OnEnable()
    {
        if (hero != null)
        {
            hero.playAnimation();
        }
    }

    public void clear()
    {
        if (hero != null)
        {
            DestroyImmediate(hero.gameObject);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (hero != null)
        {
            // Rotates by the negated horizontal pointer delta, so a drag of 10 units to the right
            // turns the model -10 degrees about y.
            hero.transform.Rotate(0f, -eventData.delta.x, 0f);
        }
    }

    public void togglePreview(bool show)
    {
        if (hero != null)
        {
            // Showing an already visible hero returns early so its animation is not restarted.
            if (show && hero.gameObject.activeSelf)
            {
                return;
            }

            hero.gameObject.SetActive(show);
            if (show)
            {
                hero.playAnimation();
            }
        }
    }
}
