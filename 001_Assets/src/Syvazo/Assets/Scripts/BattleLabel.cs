/*
 * Floating battle caption. show sets the localized text and, in play mode, chains iTween value
 * tweens. They grow the font from 10 to maxSize, shrink it back to size, fade the alpha to zero
 * and then deactivate the object. Each stage names its update and next method by string, so
 * renaming wait, hide, changeSize, changeAlpha or showComplete breaks the chain.
 */
using Data;
using TMPro;
using UnityEngine;

public class BattleLabel : MonoBehaviour
{
    public int maxSize;
    public int size;

    public float showTime;
    public float waitTime;
    public float hideTime;

    private float _editorShowTime;

    private TextMeshProUGUI _text;

    private LazyInjection<ILocalization> _local = new LazyInjection<ILocalization>();

    private TextMeshProUGUI text
    {
        get
        {
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }
            return _text;
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            return text.rectTransform;
        }
    }

    protected virtual void OnDisable()
    {
    }

    public void show(string key)
    {
        gameObject.SetActive(true);
        // Outside play mode no tween runs, so the label appears at its resting size straight away.
        if(Application.isPlaying)
            changeSize(10);
        else
            changeSize(size);
        changeAlpha(1);
        text.text = _local.instance.localizedOrKey(key);

        if (Application.isPlaying)
        {
            iTween.ValueTo(gameObject, iTween.Hash("from", 10, "to", maxSize, "time", showTime, "easetype", iTween.EaseType.easeInCubic, "onupdate", "changeSize", "oncomplete", "wait", "ignoretimescale", true));
        }
    }

    public void wait()
    {
        // Starts from the current font size, which after the grow stage is maxSize.
        iTween.ValueTo(gameObject, iTween.Hash("from", text.fontSize, "to", size, "time", waitTime, "onupdate", "changeSize", "oncomplete", "hide", "ignoretimescale", true));
    }

    public void hide()
    {
        iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", hideTime, "onupdate", "changeAlpha", "oncomplete", "showComplete", "ignoretimescale", true));
    }

    private void showComplete()
    {
        gameObject.SetActive(false);
    }

    private void changeSize(int size)
    {
        text.fontSize = size;
    }

    private void changeAlpha(float alpha)
    {
        var color = text.color;
        color.a = alpha;
        text.color = color;
    }

    protected virtual void OnEditorUpdate()
    {
        // Hides the label once more than two seconds of real time have passed since
        // _editorShowTime.
        if(Time.realtimeSinceStartup > _editorShowTime + 2)
          showComplete();
    }

    [ContextMenu("test")]
    private void test()
    {
        show("hero/ability/strong_attack/name");
    }
}
