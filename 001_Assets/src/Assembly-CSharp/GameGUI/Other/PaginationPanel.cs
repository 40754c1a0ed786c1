/*
 * Shows a page counter with previous and next buttons, hiding each button at its end of the range,
 * and reports the zero-based page to onPageChange listeners. refresh sets the page count and shows
 * the chosen page.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GameGUI.Other
{
  public class PaginationPanel : MonoBehaviour
  {
    [SerializeField]
    private Button _previousPage;
    [SerializeField]
    private Button _nextPage;
    [SerializeField]
    private TextMeshProUGUI _pageNumberText;
    private int _current;
    private int _pagesCount;

    public event System.Action<int> onPageChange;

    private void Awake()
    {
      if ((UnityEngine.Object) this._previousPage != (UnityEngine.Object) null)
        this._previousPage.onClick.AddListener((UnityAction) (() => this.pageButtonClick(this._current == 0 ? this._pagesCount - 1 : this._current - 1)));
      if ((UnityEngine.Object) this._nextPage == (UnityEngine.Object) null)
        return;
      this._nextPage.onClick.AddListener((UnityAction) (() => this.pageButtonClick(this._current == this._pagesCount - 1 ? 0 : this._current + 1)));
    }

    public void refresh(int pagesCount, int currentPage = 0)
    {
      this._pagesCount = pagesCount;
      this.pageButtonClick(currentPage);
    }

    private void pageButtonClick(int index)
    {
      this._current = index;
      this._previousPage.gameObject.SetActive(index != 0);
      // With 3 pages at index 0, previous hides, next shows and the label reads 1/3; a single page
      // hides both buttons.
      this._nextPage.gameObject.SetActive(this._pagesCount > 1 && index != this._pagesCount - 1);
      this._pageNumberText.text = string.Format("{0}/{1}", (object) (index + 1), (object) this._pagesCount);
      if (this.onPageChange == null)
        return;
      this.onPageChange(index);
    }
  }
}
