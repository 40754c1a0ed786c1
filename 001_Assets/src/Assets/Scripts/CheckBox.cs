/*
 * Shows the check image while checked and flips the state on every button click, reporting changes
 * through onChange.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CheckBox : MonoBehaviour
{
    public Button checkButton;
    public Image checkImage;
    public bool defaultValue;
    public Action<bool> onChange;

    private bool _checked;

    public bool isChecked
    {
        get { return _checked; }
    }

    private void Awake()
    {
        // Passing false keeps onChange silent for the initial default value.
        updateState(defaultValue, false);
        checkButton.onClick.AddListener(() => { updateState(!_checked); });
    }

    private void updateState(bool isCheck, bool executeEvent = true)
    {
        _checked = isCheck;
        checkImage.gameObject.SetActive(_checked);
        if (executeEvent && onChange != null)
        {
            onChange(_checked);
        }
    }
}
