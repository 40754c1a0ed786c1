/*
 * Animates a rating change. init stores the start value and the signed delta, then starts the
 * animator. Update reads the animator's ApplyPercent to count the shown rating toward the target
 * while shrinking the shown delta. applyComplete stops the counting and shows the final value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	public class RatingChange : GUIView
	{
		public Text currentRatingText;

		public Text ratingChangeText;

		public Animator animator;

		private int _currentRating;

		private int _ratingChange;

		private bool _isComplete;

		public void init(int currentRating, int newRating)
		{
			this._currentRating = currentRating;
			// For example, 1200 to 1250 gives a delta of 50, shown as "+50"; a drop is shown with
			// its own minus sign.
			this._ratingChange = newRating - currentRating;
			currentRatingText.text = GUIUtils.formatNumber(this._currentRating);
			ratingChangeText.text = string.Format("{0}{1}", (this._ratingChange <= 0) ? string.Empty : "+", this._ratingChange);
			_isComplete = false;
			animator.SetFloat("ApplyPercent", 0f);
			animator.SetBool("IsPositive", this._ratingChange > 0);
			animator.SetTrigger("Show");
		}

		private void Update()
		{
			float applyPercent = animator.GetFloat("ApplyPercent");
			if (!_isComplete && !(0f >= applyPercent))
			{
				// The cast truncates toward zero; at ApplyPercent 0.4 with a delta of 50, num is
				// 20, showing 1220 and "+30".
				int num = (int)(applyPercent * (float)_ratingChange);
				currentRatingText.text = GUIUtils.formatNumber(this._currentRating + num);
				// The delta label is hidden once the whole change has been applied.
				if (_ratingChange - num != 0)
				{
					ratingChangeText.text = string.Format("{0}{1}", (this._ratingChange <= 0) ? string.Empty : "+", this._ratingChange - num);
				}
				else
				{
					ratingChangeText.gameObject.SetActive(false);
				}
			}
		}

		public void applyComplete()
		{
			_isComplete = true;
			currentRatingText.text = GUIUtils.formatNumber(this._currentRating + this._ratingChange);
			ratingChangeText.gameObject.SetActive(false);
		}

		public void hideComplete()
		{
			Object.Destroy(base.gameObject);
		}
	}
}
