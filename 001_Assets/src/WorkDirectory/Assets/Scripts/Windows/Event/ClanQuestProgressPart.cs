/*
 * One segment of the clan quest bar: a slider for the main value, an image whose width shows an
 * extra value, and a reward slot rebuilt on every setProgress call.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class ClanQuestProgressPart : MonoBehaviour
{
	public Slider          slider;
	public Image           additionalProgress;
	public Image           check;
	public GameObject      rewardPanel;

	public GameGUI.RewardItemWithCheck rewardItemPrefab;
	
	/// <summary>
	/// The extra image's width is the slider width times additional over max, e.g. 200 × 25 / 100 =
	/// 50. Old reward children are destroyed and one new item is added; a null reward is passed as
	/// 0 with the flag set to true.
	/// </summary>
	public void setProgress(int max, int main, int additional, int? reward = null)
    {
	    slider.maxValue = max;
		slider.value    = main;

	    var mask = slider.GetComponent<RectTransform>();

	    var width        = mask.rect.width;
	    var sizeDelta    = additionalProgress.rectTransform.sizeDelta;
	    sizeDelta.x                         = (width * additional / max);
	    additionalProgress.rectTransform.sizeDelta = sizeDelta;
	    
	    for (var i = rewardPanel.transform.childCount - 1; i >= 0; i--)
	    {
		    Destroy(rewardPanel.transform.GetChild(i).gameObject);
	    }

	    var rewardItem = GameGUI.GUIUtils.dupe(rewardItemPrefab);
		GameGUI.GUIUtils.defaults(rewardItem, rewardPanel.transform);
		rewardItem.update(reward ?? 0, reward == null);
    }

	public void setProgressColor(Color color, Color additionalColor)
	{
		slider.fillRect.GetComponent<Image>().color = color;
		additionalProgress.color = additionalColor;
	}
}
