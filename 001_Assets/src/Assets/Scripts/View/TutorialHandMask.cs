using UnityEngine;

namespace GameGUI
{
  // Часть TutorialHand: рука внутри прокручиваемой маски (RectMask2D)
  public partial class TutorialHand
  {
    // Куда точка руки (центр ее цели) вышла за рамку маски: по каждой оси -1/1 (за левым/нижним или правым/верхним краем), 0 - внутри.
    // maskFramePosition - ближайшая к ней точка рамки в координатах маски.
    private Vector2 getClippedVector(RectTransform maskRectTransform, out Vector2 maskFramePosition)
    {
      Rect maskRect = maskRectTransform.rect;
      Vector3 handPoint = transform.parent != null ? transform.parent.position : transform.position;
      Vector3 localPoint = maskRectTransform.InverseTransformPoint(handPoint);

      maskFramePosition = new Vector2(Mathf.Clamp(localPoint.x, maskRect.xMin, maskRect.xMax),
        Mathf.Clamp(localPoint.y, maskRect.yMin, maskRect.yMax));

      return new Vector2(compareContains(maskRect.xMin, maskRect.xMax, localPoint.x),
        compareContains(maskRect.yMin, maskRect.yMax, localPoint.y));
    }
  }
}
