/*
 * Builds a grid of line objects over this RectTransform when Start runs, in edit mode as well as
 * play mode. Start checks the _line template and removes older children. It then derives row and
 * column counts from the rect and cell size and calls drawHorizontal and drawVertical once per
 * grid line.
 */
using UnityEngine;
using GameGUI;

namespace Other
{
	[ExecuteInEditMode]
	public class GUIGrid: MonoBehaviour
	{
		[SerializeField] float _lineThickness = 1;
		[SerializeField] Vector2 _cellSize = new Vector2(20, 20);
		[SerializeField] GameObject _line;

		Rect _containerSize;
		Vector2 ZeroOne = new Vector2(0, 1); // anchorMin of horizontal line
		bool _changing;

		public GUIGrid()
		{
		}

		void Start()
		{
			if (_line == null)
			{
				Debug.LogError("no _line prefab specified");
				return;
			}
			if (_line.transform.parent != transform)
			{
				Debug.LogError("_line prefab must be GUIGrid's child");
				return;
			}

			var rect = GetComponent<RectTransform>().rect;
			_containerSize = rect;

			// destroy all children / but not the _line
			Platform.SceneUtils.destroyChildren(transform, true, go => go != _line);

			// Counts truncate. A 110-high rect with 20-high cells gives 5 rows and 6 horizontal
			// lines at 0, -20 … -100 from the top, leaving the last 10 units unlined.
			int rows = (int)(_containerSize.height / _cellSize.y);
			int cols = (int)(_containerSize.width / _cellSize.x);
			float halfThickness = _lineThickness / 2f;

			// draw nice grid
			for (int d = 0; d <= rows; ++d) 
				drawHorizontal(d, halfThickness);

			for (int d = 0; d <= cols; ++d)
				drawVertical(d, halfThickness);
		}

		void drawHorizontal(int row, float thickness)
		{
			var go = _line.dupe();
			var rt = go.GetComponent<RectTransform>();
			rt.anchorMin = ZeroOne;
			rt.anchorMax = Vector2.one;
			// The line is anchored to the top edge, so row 0 sits on it and each later row moves
			// cellSize.y further down; thickness here is already half the line width.
			rt.offsetMin = new Vector2(0, -_cellSize.y * row - thickness);
			rt.offsetMax = new Vector2(0, -_cellSize.y * row + thickness);
			go.SetActive(true);
		}

		void drawVertical(int column, float thickness)
		{
			var go = _line.dupe();
			var rt = go.GetComponent<RectTransform>();
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = ZeroOne;
			rt.offsetMin = new Vector2(_cellSize.x * column - thickness, 0);
			rt.offsetMax = new Vector2(_cellSize.x * column + thickness, 0);
			go.SetActive(true);
		}
	}
}
