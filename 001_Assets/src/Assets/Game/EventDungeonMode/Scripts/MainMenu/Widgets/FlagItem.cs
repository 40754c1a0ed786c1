/*
 * A selectable flag tile. setFlagData assigns its sprite and id, a button click raises
 * onSelectFlag with that id, and activateItem toggles the selection marker, background tint and
 * glow. A click only reports the id; the visual selection is applied when the owner calls
 * activateItem.
 */
using GameGUI;
using GameGUI.Windows.Clan;
using System;
using UnityEngine;
using UnityEngine.UI;

public class FlagItem : MonoBehaviour
{
    [SerializeField] private Image      back;
    [SerializeField] private Image      flag;
    [SerializeField] private GameObject selected;
    [SerializeField] private Button     button;
    [SerializeField] private GameObject glow;

    /// <summary>
    /// Set in the inspector and exposed through isDeselected; nothing in this class changes it.
    /// </summary>
    [SerializeField] private bool       isFlagDeselected = true;

    private string                      id;

    public event Action<string> onSelectFlag;

    public Image flagImg
    {
        get { 
            return flag;
        }
    }

    public bool isDeselected
    {
        get
        {
            return isFlagDeselected;
        }
    }

    public string flagId
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    /// The listener reads id at click time, so a later setFlagData changes the reported id without
    /// re-registering.
    /// </summary>
    public void Awake()
    {
        button.onClick.AddListener(() =>
        {
            if (onSelectFlag != null)
            {
                onSelectFlag(id);
            }
        });
    }

    public void setFlagData(string id, Sprite sprite)
    {
        flag.sprite = sprite;
        this.id = id;
    }

    public void activateItem(bool isActive)
    {
        selected.SetActive(isActive);

        // back and glow are optional and are skipped when unassigned; selected is always toggled.
        if (back != null)
        {
            back.color = isActive ? GameGUI.GUIConstant.CheckedElement : GameGUI.GUIConstant.UnCheckedFlag;
        }

        if (glow != null)
        {
            glow.gameObject.SetActive(isActive);
        }
    }
}
