/*
 * Flashes a full-screen Image by tweening its alpha with iTween: up from valueFrom to valueTo over
 * timeToShow, held for timeShowed, then back down over timeToHide. The object is deactivated at
 * Start and after the hide phase. Each phase names the next one as its oncomplete message, and all
 * phases ignore time scale, so the flash plays even while the game is paused.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class Vignette : MonoBehaviour
{
    public float valueFrom;
    public float valueTo;
    public float timeToShow;
    public float timeShowed;
    public float timeToHide;

    private Image __vignetteImage;

    public Vignette() { }

    /// <summary>
    /// Caches the required Image on first use.
    /// </summary>
    private Image _vignetteImage
    {
        get
        {
            if (__vignetteImage == null)
            {
                __vignetteImage = GetComponent<Image>();
            }

            return __vignetteImage;
        }
    }
    
    private void Start()
    {
        hideComplete();
    }

    public void show()
    {
        gameObject.SetActive(true);
        
        startTween(valueFrom, valueTo, timeToShow, iTween.EaseType.easeOutQuart, "showed");
    }

    /// <summary>
    /// A tween from valueTo to valueTo keeps the alpha constant and serves only as a timer for the
    /// hold phase.
    /// </summary>
    private void showed()
    {
        startTween(valueTo, valueTo, timeShowed, iTween.EaseType.linear, "hide");
    }

    private void hide()
    {
        startTween(valueTo, valueFrom, timeToHide, iTween.EaseType.linear, "hideComplete");
    }

    private void startTween(float from, float to, float time, iTween.EaseType easeType, string onEnd)
    {
        iTween.ValueTo(gameObject,
            iTween.Hash(
                "from", from,
                "to", to,
                "time", time,
                "easetype", easeType,
                "onupdate", "changeColor",
                "oncomplete", onEnd
                , "ignoretimescale", true
            ));
    }

    /// <summary>
    /// iTween calls this by name on every update with the tweened value, and only the alpha channel
    /// is changed.
    /// </summary>
    private void changeColor(float newValue)
    {
        var clr = _vignetteImage.color;
        clr.a = newValue;
        _vignetteImage.color = clr;
    }

    private void hideComplete()
    {
        gameObject.SetActive(false);
    }
}
