/*
 * Exposes two UI sliders as float values so callers can drive a two-part progress bar through
 * ISimpleProgressBar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI.Widgets
{
  public class SimpleProgressBar : MonoBehaviour, ISimpleProgressBar 
  {
    public Slider first;
    public Slider second;
    
    public float firstValue { get { return first.value; } set { first.value = value; } }
    public float secondValue { get { return second.value; } set { second.value = value; } }
  }
}
