/*
 * Controls a screen fader, an input-blocking fader, a clickable background and two indicators.
 * Awake initialises both faders, hides the background and forwards its button clicks to
 * onBackgroundFaderClick. blockInput moves faderBlock to the top. When silent, it makes faderBlock
 * active and transparent. Otherwise it fades faderBlock to 0.5 and lifts the activity spinner
 * above it. unblockInput fades back to 0 and hides the spinner.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadePanel : MonoBehaviour
{
    public FadePanelElement faderScreen;
    public FadePanelElement faderBlock;
    public GameObject faderBackground;
    public GameObject badConnectionIndicator;
    public GameObject activityIndicator;

    public System.Action onBackgroundFaderClick;

    private void Awake()
    {
        faderScreen.init();
        faderBlock.init();
        faderBackground.SetActive(false);
        faderBackground.GetComponent<Button>().onClick.AddListener(() =>
        {
            onBackgroundFaderClick?.Invoke();
        });

        GameGUI.GUIUtils.fixDiagramOverlap(badConnectionIndicator.transform);
        GameGUI.GUIUtils.fixDiagramOverlap(activityIndicator.transform);
    }

    public void blockInput(bool silent = false, bool? activityIcon = null)
    {
        // An explicit activityIcon overrides silent. Either way, the spinner stays hidden while
        // the bad-connection indicator is active.
        if (activityIcon.HasValue)
        {
            activityIndicator.SetActive(activityIcon.Value && !badConnectionIndicator.activeSelf);
        }
        else
        {
            activityIndicator.SetActive(!silent && !badConnectionIndicator.activeSelf);
        }
        faderBlock.transform.SetAsLastSibling();

        if (silent)
        {
            faderBlock.setFade(0, true);
            faderBlock.gameObject.SetActive(true);
        }
        else
        {
            faderBlock.setFade(0.5f, false);
            activityIndicator.transform.SetAsLastSibling();
        }
    }

    public void unblockInput()
    {
        faderBlock.setFade(0, false);
        activityIndicator.SetActive(false);
    }
}
