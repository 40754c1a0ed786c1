/*
 * Draws one slice of a circular chart whose colors, fill progress and selection scale all live on
 * one material shared by every part. init binds the part to its slot and color, and update places
 * its inner and outer labels around the circle. updateFill sets the slice's progress,
 * toggleSelected enlarges it, and tapping the outer label raises onClick with this part.
 */
using Platform;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI.Windows.Profile
{
  public class ChartPart : MonoBehaviour
  {
    [SerializeField] float      _innerTextDistance;
    [SerializeField] Text       _innerText;
    [SerializeField] float      _outerTextDistance;
    [SerializeField] Text       _outerText;
    [SerializeField] GUILocalized _localized;
    public           Chart      data;
    public event System.Action<ChartPart> onClick;
    Material                    _chartMaterial;
    int                         _partIndex;
    int                         _partsCount;
    int                         _sharedPartIndex;
    
    const float                 OuterTextColliderHalfWidth = 150f;
    const float                 SelectedScale = 0.1f;
    const float                 Radius = 260f;

    public float start { get; private set; }
    public bool rightSide { get; private set; }

    public bool selected
    {
      get
      {
        if (_partsCount == 0)
          return false;

        // Reads back the component written by toggleSelected; it stays false until toggleSelected
        // has run, since _partsCount starts at zero.
        return _chartMaterial.GetVector("_Scale")[3 - (_partsCount - _partIndex - 1)] == SelectedScale;
      }
    }


    void Start()
    {
      _outerText.gameObject.getOrAddComponent<Button>().onClick.AddListener(() =>
      {
        onClick(this);
      });
    }

    public void init(Material chartMaterial, int partIndex, Color color, float startNormalized, 
      string inner, string outer)
    {
      _chartMaterial = chartMaterial;
      _partIndex = partIndex;
      // Shader properties are numbered from one, so part 0 writes _Color1 and _Progress1.
      _sharedPartIndex = partIndex + 1;
      _chartMaterial.SetColor("_Color" + _sharedPartIndex, color);
      start = startNormalized;

      // A part without outer text hides both labels, and its inner text is not applied.
      if (string.IsNullOrEmpty(outer))
      {
        _innerText.gameObject.SetActive(false);
        _outerText.gameObject.SetActive(false);
      }
      else
      {
        _innerText.text = inner;
        _localized.translate(outer, _outerText);
      }
    }

    public void update(float valueNormalized)
    {
      // Labels sit at the middle of the slice. For example, start 0.25 and value 0.5 give 360 ×
      // 0.5 = 180 degrees, converted here to π radians. The direction (sin, cos) is then (0, -1),
      // measured clockwise from the top.
      var valueAngleDegrees = 360 * (start + valueNormalized / 2f) * Mathf.Deg2Rad;
      var iconDirection = new Vector2
      {
        x = Mathf.Sin (valueAngleDegrees),
        y = Mathf.Cos (valueAngleDegrees)
      };

      var innerTextOffset  = iconDirection * Radius * _innerTextDistance;
      _innerText.transform.parent.localPosition = new Vector3(innerTextOffset.x, innerTextOffset.y, 0f);

      var outerTextOffset  = iconDirection * Radius * _outerTextDistance;
      _outerText.transform.parent.localPosition = new Vector3(outerTextOffset.x, outerTextOffset.y, 0f);
      
      GUIUtils.fixDiagramOverlap(_innerText.transform);
      GUIUtils.fixDiagramOverlap(_outerText.transform);

      var textPosition = (Vector2)_outerText.transform.position - (Vector2)transform.parent.position;

      // A label right of the chart center anchors on its left edge so it grows outward, and its
      // collider shifts 150 units the same way to cover the text.
      rightSide = textPosition.x > 0;
      var pivot = _outerText.rectTransform.pivot;
      _outerText.rectTransform.pivot = new Vector2(rightSide ? 0 : 1, pivot.y);

      _outerText.transform.parent.GetComponent<Collider2D>().offset = new Vector2(rightSide ? OuterTextColliderHalfWidth : -OuterTextColliderHalfWidth, 0);
    }

    public void updateFill(float magic)
    {
        _chartMaterial.SetFloat("_Progress" + _sharedPartIndex, magic);
    }

    public void toggleSelected(int partsCount, bool selected = true)
    {
      _partsCount = partsCount;
      var scale = selected ? SelectedScale : 0;
      var partScale = new Vector4();
      // Parts fill the last partsCount components: with 4 parts, part 0 uses index 0; with 2
      // parts, part 0 uses index 2. A fresh vector is written, so selecting one part clears every
      // other part's scale on the shared material.
      partScale[3 - (partsCount - _partIndex - 1)] = scale;
      _chartMaterial.SetVector("_Scale", partScale);
    }

    public void toggleInnerText(bool showed)
    {
      _innerText.gameObject.SetActive(showed);
    }

    public void toggleOuterText(bool showed)
    {
      _outerText.gameObject.SetActive(showed);
    }
  }
}
