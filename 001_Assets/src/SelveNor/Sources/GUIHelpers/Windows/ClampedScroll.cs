using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
    // Прокрутка-барабан с выбором одного пункта: выбран пункт, ближайший к началу видимой части
    public class ClampedScroll : MonoBehaviour
    {
        [SerializeField] private ScrollRect _scroll;
        [SerializeField] private RectTransform _content;
        [SerializeField] private float _itemHeight;

        // номер выбранного пункта (с нуля)
        public int currentId
        {
            get
            {
                int count = _content.childCount;
                if (count == 0 || _itemHeight <= 0f)
                    return 0;

                int id = Mathf.RoundToInt(_content.anchoredPosition.y / _itemHeight);
                return Mathf.Clamp(id, 0, count - 1);
            }
        }

        // прокрутить к пункту
        public void select(int id)
        {
            if (_scroll != null)
                _scroll.StopMovement();
            _content.anchoredPosition = new Vector2(_content.anchoredPosition.x, Mathf.Clamp(id, 0, Mathf.Max(0, _content.childCount - 1)) * _itemHeight);
        }
    }
}
