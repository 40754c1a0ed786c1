using UnityEngine;

namespace Controls
{
    // Элемент списка: показывает данные одного пункта
    public abstract class ListViewItem<ItemType> : MonoBehaviour
    {
        public abstract void SetData(ItemType data);
    }
}
