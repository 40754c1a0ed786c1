/*
 * Plays a battle damage popup. animateDamage gives each configured counter its value by damage
 * type, resets the texts, then steps through the counters in array order, skipping zeros. Each
 * step starts its own animation and chains to the next: the base counter through an iTween
 * completion callback, crit and modifier counters through the scheduler. After the last counter,
 * the canvas fades out and the object is deactivated. iTween calls back by method name, so the
 * strings in the hashes must match method names here. Every tween ignores the time scale.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class DamageCounter : MonoBehaviour
{
    /// <summary>
    /// Per-counter setup from the inspector; animateDamage overwrites damageValue on each call.
    /// </summary>
    [System.Serializable]
    public class DamageCounterData
    {
        public global::Data.Battle.DamageType dmgType;
        public Image icon;
        public int damageValue;
        public float animateTime;
    }

    public Color damageColor;
    public Color healColor;
    public TMPro.TextMeshProUGUI damageText;
    public TMPro.TextMeshProUGUI qteText;
    public TMPro.TextMeshProUGUI critText;
    public DamageCounterData[] counters;
    public float[] iconPosition;
    public float critTime;
    public float hideTime;
    public float counterDelay;

    private Image _currentIcon;
    private int _currentCounterId;
    private int _iconCounter;
    private float _defaultCritSize = 0;
    private CanvasGroup _canvas;
    private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();

    public event System.Action onHideStart;

    /// <summary>
    /// Starts hidden. The crit font size set in the inspector becomes the size that crit animations
    /// settle back toward.
    /// </summary>
    void Awake() //if needed we can change this function to public, then you will be able to enable/disable counter from another places
    {
        gameObject.SetActive(false);
        _canvas = GetComponent<CanvasGroup>();
        _defaultCritSize = critText.fontSize;
    }

    public void animateDamage(int baseDamage, int qte, int crit, float critMod, int heal)
    {
        // Nothing plays when both base damage and heal are zero, even if qte or crit are set.
        // Otherwise heal wins over base damage for both the text colour and the Base counter. For
        // example, baseDamage 120, heal 0 and qte 30 put 120 on the Base counter and 30 on the QTE
        // counter; other counters stay 0 and are skipped.
        if (baseDamage == 0 && heal == 0) return;

        show();
        damageText.color = heal != 0 ? healColor : damageColor;
        for (int i=0; i < counters.Length; i++)
        {
            counters[i].damageValue = 0;
            switch (counters[i].dmgType)
            {
                case global::Data.Battle.DamageType.Base:
                    {
                        counters[i].damageValue = heal != 0 ? heal : baseDamage;
                        break;
                    }
                case global::Data.Battle.DamageType.Crit:
                    {
                        counters[i].damageValue = crit;
                        break;
                    }
                case global::Data.Battle.DamageType.QTE:
                    {
                        counters[i].damageValue = qte;
                        break;
                    }
            }
            if (counters[i].icon != null)
            {
                changeIconAlphaWithIcon(counters[i].icon, 0.0f);
            }
        }
        damageText.transform.localScale = Vector3.one;
        _currentCounterId = 0;
        changeDamageText(0);

        changeAdditionalDamageText(0);

        _iconCounter = 0;
        // critMod is shown as written, so 1.5 appears as x1.5; the text stays hidden until a crit
        // counter plays.
        critText.text = string.Format("x{0}", critMod);
        critText.gameObject.SetActive(false);
        animateNextCounter();
    }

    void show()
    {
        gameObject.SetActive(true);
        _canvas.alpha = 1.0f;
    }

    void hide()
    {
        if (this.onHideStart != null) this.onHideStart();

        // Fades the whole canvas from its current alpha to zero over hideTime through changeAlpha;
        // hideComplete then stops the remaining tweens and deactivates the object.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", this._canvas.alpha, "to", 0, "time", this.hideTime, "onupdate", "changeAlpha", "oncomplete", "hideComplete", "ignoretimescale", true));
    }

    void hideComplete()
    {
        iTween.Stop(gameObject, true);
        gameObject.SetActive(false);
    }

    void animateNextCounter()
    {
        // The index advances before the value check, so zero counters are skipped by recursion
        // until a non-zero one or the end is reached.
        if (_currentCounterId >= counters.Length)
        {
            hide();
            return;
        }
        var counter = counters[_currentCounterId++];
        if (counter.damageValue == 0)
        {
            animateNextCounter();
            return;
        }
        switch (counter.dmgType)
        {
            case global::Data.Battle.DamageType.Base:
                {
                    animateBaseDamage(counter);
                    break;
                }
            case global::Data.Battle.DamageType.Crit:
                {
                    animateCritDamage(counter);
                    break;
                }
            default:
                {
                    animateModDamage(counter);
                    break;
                }
        }
    }

    void animateBaseDamage(DamageCounterData counterData)
    {
        changeDamageText(counterData.damageValue);
        // The text fades in from 0.75 alpha; the second tween's completion, after animateTime,
        // moves on to the next counter.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0.75f, "to", 1, "time", counterData.animateTime, "onupdate", "changeDamageAlpha", "ignoretimescale", true));
        iTween.ValueTo(this.gameObject, iTween.Hash("from", new Vector3(0, -50, 0), "to", Vector3.zero, "time", counterData.animateTime, "onupdate", "changeTextAnchoredPosition", "oncomplete", "animateNextCounter", "ignoretimescale", true));
    }

    void animateModDamage(DamageCounterData counterData)
    {
        // The extra text counts up from zero to the value while the main text gets a scale punch.
        // The next counter starts after animateTime plus counterDelay; for example, 0.5 and 0.2
        // give a 700 ms delay.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 0, "to", counterData.damageValue, "time", counterData.animateTime, "onupdate", "changeAdditionalDamageText", "ignoretimescale", true));
        iTween.PunchScale(damageText.gameObject, iTween.Hash("amount", new Vector3(0.5f, 0.5f, 0.5f), "time", counterData.animateTime, "ignoretimescale", true));
        _scheduler.instance.schedule((int)((counterData.animateTime + counterDelay) * 1000), (obj) => { animateNextCounter(); });
    }

    void animateCritDamage(DamageCounterData counterData)
    {
        critText.gameObject.SetActive(true);
        changeCritSize(5);
        // The font size snaps to 5 and eases to the default over half of animateTime.
        // animateCritFinish then eases it down to 75% of the default over the other half, for
        // example 5 to 40 and then 40 to 30. The next counter is timed by critTime alone,
        // independent of these tweens.
        iTween.ValueTo(this.gameObject, iTween.Hash("from", 5f, "to", _defaultCritSize, "time", counterData.animateTime / 2.0f, "easetype", iTween.EaseType.easeInCubic, "onupdate", "changeCritSize", "oncomplete", "animateCritFinish", "oncompleteparams", counterData, "ignoretimescale", true));
        _scheduler.instance.schedule((int)(critTime * 1000), (obj) => { animateNextCounter(); });
    }

    void animateCritFinish(System.Object data)
    {
        DamageCounterData counterData = (DamageCounterData)data;
        iTween.ValueTo(this.gameObject, iTween.Hash("from", critText.fontSize, "to", _defaultCritSize * 0.75f, "time", counterData.animateTime / 2.0f, "easetype", iTween.EaseType.easeOutCubic, "onupdate", "changeCritSize", "ignoretimescale", true));
    }

    void changeIconAlphaWithIcon(Image icon, float newValue)
    {
    }

    void changeDamageText(int newDamageText)
    {
        this.damageText.text = newDamageText.ToString();
    }

    void changeAdditionalDamageText(int newDamageText)
    {
        // Zero clears the text; 25 shows +25.
        this.qteText.text = newDamageText == 0 ? string.Empty : string.Format("+{0}", newDamageText.ToString());
    }

    void changeDamageAlpha(float newAlpha)
    {
        var newColor = this.damageText.color;
        newColor.a = newAlpha;
        this.damageText.color = newColor;
    }

    void changeIconAnchoredPosition(Vector3 newValue)
    {

    }

    void changeTextAnchoredPosition(Vector3 newValue)
    {

    }

    void changeAlpha(float newValue)
    {
        _canvas.alpha = newValue;
    }

    void changeCritSize(float newValue)
    {
        this.critText.fontSize = newValue;
    }
    /// <summary>
    /// Inspector test that replays the counters with their current values, without resetting the
    /// crit or extra text contents.
    /// </summary>
    [ContextMenu("test")]
    void testAnimate() 
    {
        this.gameObject.SetActive(true);
        
        for (int i = 0; i < counters.Length; i++)
        {
            if (counters[i].icon != null)
            {
                changeIconAlphaWithIcon(counters[i].icon, 0.0f);
            }
        }
        damageText.transform.localScale = Vector3.one;
        _currentCounterId = 0;
        changeDamageText(0);
        changeAlpha(1.0f);
        _iconCounter = 0;
        critText.gameObject.SetActive(false);
        animateNextCounter();
    }
}
