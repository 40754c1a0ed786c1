/*
 * A transition-menu sub-button that localizes its label, sets up the button's colour tints and
 * runs a click action unless the button is locked. When it is locked, a click opens a tooltip with
 * the required level and shakes the lock icon instead. Press, release and pointer exit switch the
 * label, icon, lock and monochrome graphics between the selected and deselected colours. lockMe
 * creates the LockableContainer that the click handler reads, so the lock state lives in locker.
 */
using System;
using Game.Requirements;
using GameGUI.Other;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    namespace Panels
    {
        namespace Transition
        {
            public class TransitionSubbutton : MonoBehaviour, ILockableView
            {
                [SerializeField] 
                private TMPro.TextMeshProUGUI _label;
                [SerializeField] 
                private Text _labelText;
                [SerializeField]
                private Image _icon;
                [SerializeField]
                private Image _lock;
                [SerializeField]
                private TMPro.TextMeshProUGUI _labelMono;
                [SerializeField]
                private Text _labelMonoText;
                [SerializeField]
                private Image _backMono;
                [SerializeField]
                private Color _selected = Color.white;
                [SerializeField] 
                private Color _deselected = Color.black;

                /// <summary>
                /// Visibility predicate; init replaces a null argument with one that always returns
                /// true.
                /// </summary>
                public Func<bool> isShown;
                private readonly LazyInjection<IGUILoader> _guiLoader = new LazyInjection<IGUILoader>();
                private readonly LazyInjection<Game.Quest.IQuestLibrary> _questLibrary = new LazyInjection<Game.Quest.IQuestLibrary>();


                public bool _isEven;

                /// <summary>
                /// Looked up with GetComponent on every access, so each use hits the same
                /// ButtonExtended on this object.
                /// </summary>
                public ButtonExtended button
                {
                    get { return GetComponent<ButtonExtended>(); }
                }
                
                public LockableContainer locker { get; private set; }

                /// <summary>
                /// Reuses an existing container or creates one, points it at the lock icon's
                /// GameObject and locks it with the given reason.
                /// </summary>
                public void lockMe(string lockedText, LockReason reason)
                {
                    locker = locker ?? new LockableContainer();
                    locker.init(new[] { _lock.gameObject });
                    locker.lockMe(reason: reason);
                }

                public void unlockMe()
                {
                    locker.unlockNotNull();
                }
                
                /// <summary>
                /// Handlers are added with +=, so calling init more than once on the same button
                /// makes one click or press run every registered handler.
                /// </summary>
                public void init(string buttonName, Action onClick, bool isEven = false, Func<bool> isShown = null)
                {
                    // The TextMeshPro label is preferred; the legacy Text is used only when _label
                    // is unassigned.
                    if (_label != null)
                    {
                        GetComponent<GUILocalized>().translate(buttonName, _label);
                    }
                    else
                    {
                        GetComponent<GUILocalized>().translate(buttonName, _labelText);
                    }
                    
                    // Even buttons get a colour block built from 0.6 and others from 0.8, which
                    // matches changeButtonEven.
                    var transitionColorBlock = GUIConstant.colorBlockContent(isEven ? 0.6f : 0.8f);
                    var contentColorBlock = GUIConstant.colorBlockBackground();
                    
                    Image background = GetComponent<Image>();
                    TMPro.TextMeshProUGUI textMeshPro = Platform.SceneUtils.findChildRecursive<TMPro.TextMeshProUGUI>(gameObject, "Text");
                    Image locked = Platform.SceneUtils.findChildRecursive<Image>(gameObject, "Locked");
                    
                    // With ColorTint, Unity multiplies the graphic's colour by the tint, so the
                    // background is reset to white and the block colours show unaltered.
                    background.color = Color.white;
                    button.colors = transitionColorBlock;
                    // The text and lock child graphics get their own tint block, so they react
                    // alongside the background.
                    if (textMeshPro != null)
                        button.addTargetGraphic(textMeshPro, contentColorBlock);
                    if (locked != null)
                        button.addTargetGraphic(locked, contentColorBlock);
                    button.onClickSingle += () =>
                    {
                        // The tooltip reads the requirement level from the quest library using
                        // locker.lockingFlag. It loads a new Tooltip panel under this transform on
                        // every locked click.
                        if (!locker.lockedNotNull())
                        {
                            onClick();
                        }
                        else
                        {
                            var settings = new Tooltip.Settings(
                                gameObject,
                                "transition_requirements",
                                buttonName,
                                _questLibrary.instance.requirements(locker.lockingFlag.Value).level());
                            var tooltip = _guiLoader.instance.loadPanel<Tooltip>(transform);
                            tooltip.show(settings);
                            
                            _lock.gameObject.shakeLock();
                        }
                    };
                    // Pressing selects the button and releasing it deselects it.
                    initMonoChromeEffect();
                    // Leaving the button also deselects it, so a press that ends outside the
                    // button still drops the selected colours.
                    button.onExit += () =>
                    {
                        changeSelected(false);
                    };
                    this.isShown = isShown != null ? isShown : () => true;
                    button.transition = Selectable.Transition.ColorTint;
                    // The button starts in the deselected colours.
                    changeSelected(false);
                }

                /// <summary>
                /// Sets the label text directly from an external localizer instead of using this
                /// object's GUILocalized.
                /// </summary>
                public void translate(GUILocalized localize, string buttonName)
                {
                    if (_label != null)
                    {
                        _label.text = localize.localized(buttonName);
                    }
                    else
                    {
                        _labelText.text = localize.localized(buttonName);
                    }
                }

                /// <summary>
                /// Translates the label through this object's GUILocalized, passing the values to
                /// inject into the localization path.
                /// </summary>
                public void translate(params object[] pathInjections)
                {
                    if (_label != null)
                    {
                        GetComponent<GUILocalized>().translate(_label, pathInjections);
                    }
                    else
                    {
                        GetComponent<GUILocalized>().translate(_labelText, pathInjections);
                    }
                }
                
                public void initMonoChromeEffect()
                {
                    button.onDown += () =>
                    {
                        changeSelected(true);
                    };
                    button.onUp += () => { changeSelected(false);};
                }

                /// <summary>
                /// Only the button's colour block is replaced; the extra target graphics added in
                /// init keep their blocks.
                /// </summary>
                public void changeButtonEven(bool isEven)
                {
                    var transitionColorBlock = GUIConstant.colorBlockContent(isEven ? 0.6f : 0.8f);
                    button.colors = transitionColorBlock;
                }

                /// <summary>
                /// With the default colours, changeSelected(true) makes the icon, lock and mono
                /// labels white and _backMono black, while false makes them black and _backMono
                /// white. The mono background is always set to the opposite colour.
                /// </summary>
                public void changeSelected(bool isSelected)
                {
                    if (_label != null) _label.color = isSelected ? _selected : _selected;
                    if (_labelText != null) _labelText.color = isSelected ? _selected : _selected;
                    if (_icon != null) _icon.color = isSelected ? _selected : _deselected;
                    if (_lock != null) _lock.color = isSelected ? _selected : _deselected;
                    if (_labelMono != null) _labelMono.color = isSelected ? _selected : _deselected;
                    if (_labelMonoText != null) _labelMonoText.color = isSelected ? _selected : _deselected;
                    if (_backMono != null) _backMono.color = isSelected ? _deselected : _selected;
                }
            }
        }
    }
}
