/*
 * Fade mode, range and duration, plus delegates that read, set and initialise the value.
 */
using System;

[Serializable]
public class FadeSettings
{
    public FadeMode mode;
    public float fadeFrom;
    public float fadeTo;
    public float fadeTime;

    public Func<float> getCurrentValue;
    public Action<float> setFade;
    public Action init;
}
