/*
 * Draws a round profile chart whose slices are ChartPart clones sharing one material copy, and
 * shows a details panel for the slice the player taps. show rebuilds the slices from a list of
 * Chart values given as fractions of the whole. It widens values under 0.1 to 0.1 and takes the
 * extra equally from the larger ones. Taps come either from a slice's own click event or from
 * OnPointerDown, which turns the press into a fraction of a turn and finds the slice covering it.
 * toggleDetails and clearDetails share the single open panel and the material's _Scale vector.
 */
using System;
using System.Collections.Generic;
using Common;
using StringInject;
using Platform;
using GameGUI.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI.Windows.Profile
{
	public class ProfileChart : MonoBehaviour, IPointerDownHandler
	{
		private const string LogTag = "ProfileChart";

		private readonly LazyInjection<ILog> _log = new LazyInjection<ILog>();
		private readonly List<ChartPart> _parts = new List<ChartPart>();

		private LazyInjection<IScheduler> _scheduler = new LazyInjection<IScheduler>();
		private LazyInjection<IGUIAnimation> _guiAnimation = new LazyInjection<IGUIAnimation>();

		[SerializeField] private ChartPart _part;
		[SerializeField] private GameObject _details;
		[SerializeField] private Button _emptySpace;

		[SerializeField] private Transform _infoPositionLeft;
		[SerializeField] private Transform _infoPositionRight;
		[SerializeField] private RectTransform _raycast;
		[SerializeField] private MeshRenderer _chart;

		private GameObject _detailsCurrent;
		private GUILocalized _localization;

		public GUILocalized localization
		{
			get
			{
				if (_localization == null)
					_localization = GetComponent<GUILocalized>();
				return _localization;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			Vector2 localPoint;
			// The press is converted into the raycast rect's local space, whose origin is taken as
			// the chart's center.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_raycast, eventData.pressPosition, eventData.pressEventCamera, out localPoint);

			// Vector2.Angle gives 0 to 180 degrees from straight up on either side, so points left
			// of center become 360 minus that, a clockwise angle from the top. A press straight
			// right gives 90, or 0.25 of a turn; straight left gives 270, or 0.75.
			float angle = Vector2.Angle(Vector2.up, (localPoint - Vector2.zero));
			if (localPoint.x < 0f)
				angle = 360f - angle;

			var result = angle / 360f;

			// Each slice covers start to start plus drawValue as laid out by show; a press outside
			// every slice is ignored.
			var target = _parts.find(part => result.InRange(part.start, part.start + part.data.drawValue));
			if (target == null)
				return;

			toggleDetails(target);
		}

		private void Awake()
		{
			// Instantiating the material gives this chart its own copy, so _Scale, _Outline and
			// the slice settings do not change the shared asset.
			_chart.material = Instantiate(_chart.material);

			_part.gameObject.SetActive(false);
			_details.SetActive(false);

			_details.transform.Find("Title").GetComponent<Text>().color = GUIConstant.ColorAttention;
			_details.transform.Find("Detail").gameObject.SetActive(false);

			_emptySpace.onClick.AddListener(clearDetails);
			// When the parent dialog starts closing, _Scale is animated from 0 to -0.5 over 0.075
			// seconds with an exponential ease.
			GetComponentInParent<GUIDialog>().onClosing += (IGUIDialog _) =>
				{
					_guiAnimation.instance.changeNumber(new NumberAdditionSettings()
						{
							target = _chart.gameObject,
							time = 0.075f,
							from = 0f,
							to = -0.5f,
							easeType = iTween.EaseType.easeOutExpo,
							onChange = value => _chart.material.SetVector("_Scale", new Vector4(value, value, value, value))
						});
				};
		}

		public void show(List<Chart> charts)
		{
			clearDetails();

			// parts cleaning
			for (int i = 0; i < _parts.Count; i++)
				_parts[i].updateFill(0f);
			// Fills are set to zero before the old slices are destroyed and the list is emptied.
			_parts.executeForAll(part => SceneUtils.disableDestroy(ref part));
			_parts.Clear();

			_log.instance.LogFormat(LogTag, "drawing values: {0}", charts.enumerableToString(chart => string.Format("{0}({1})", chart.name, chart.value)));

			float start = 0;

			// clear empty
			charts.RemoveAll(chart => chart.value == 0f);

			//connect small value charts
			int count = charts.Count;
			// With values 0.05, 0.35 and 0.6, the first is drawn as 0.1, and the 0.05 it borrows
			// is taken as 0.025 from each larger one. The drawValues become 0.1, 0.325 and 0.575,
			// still summing to 1.
			float backValue = 0f;
			float countExcludedValues = 0f;

			for (int i = 0; i < count; i++)
			{
				if(charts[i].value < 0.1f)
				{
					charts[i].drawValue = 0.1f;
					backValue += 0.1f - charts[i].value;
					countExcludedValues++;
				}
			}

			for (int i = 0; i < count; i++)
			{
				if(charts[i].value >= 0.1f)
				{
					charts[i].drawValue = charts[i].value - backValue / (count - countExcludedValues);
				}
			}


			for (int i = 0; i < count; i++)
			{
				var chart = charts[i];
				var part = GUIUtils.dupe(_part);
				part.onClick += toggleDetails;

				// Colors come from the list in reverse order: slice i uses the color of chart
				// count-1-i.
				var color = charts[count - 1 - i].color;

				part.data = chart;
				part.init(_chart.material, i, color, start, chart.value.floatToPercentString(), chart.name);
				part.update(Mathf.Max(chart.value, 0.1f));

				// f sums drawValue from the end of the list back to chart count-1-i; in the
				// example above the fills are 0.575, 0.9 and 1.0, capped at 1.
				var f = 0f;
				for (int j = 0; j <= i; j++)
					f += charts[count - 1 - j].drawValue;

				part.updateFill(Mathf.Min(1f, f));

				// Dummy charts get no inner text, and clearDetails also keeps their outer text
				// hidden.
				if (chart.dummy)
					part.toggleInnerText(false);

				part.gameObject.SetActive(true);

				// start moves by the drawn width, so in the example the slices begin at 0, 0.1 and
				// 0.425.
				start += chart.drawValue;
				_parts.Add(part);
			}

			// Putting the raycast object last keeps it above the slices just added.
			_raycast.transform.SetAsLastSibling();
		}

		public void animateAppear()
		{
			// Does nothing when show produced no slices.
			if(_parts.Count == 0)
				return;

			//experemental for fast showing charts
			_scheduler.instance.schedule(100, savedTimeScale => Time.timeScale = (float)savedTimeScale, Time.timeScale);
			Time.timeScale = 1f;

			_guiAnimation.instance.stopAnimationRecursive(_chart.gameObject);

			_chart.material.SetFloat(ShaderCachedProperties._Outline, 1f);

			// _Outline runs from 1 down to 0.005, or down to 0 when there is a single slice.
			_guiAnimation.instance.changeNumber(
				new NumberAdditionSettings()
					{
						target = _chart.gameObject,
						time = 100f.animationDuration(),
						from = 1f,
						to = (_parts.Count > 1) ? 0.005f : 0f,
						easeType = iTween.EaseType.easeOutExpo,
						onChange = value => _chart.material.SetFloat(ShaderCachedProperties._Outline, value)
					});
		}

		private void clearDetails()
		{
			SceneUtils.disableDestroy(ref _detailsCurrent);
			// Outer labels come back for every non-dummy slice, and _Scale is reset to zero.
			_parts.executeForAll((part) => part.toggleOuterText(!part.data.dummy));
			_chart.material.SetVector("_Scale", Vector4.zero);
		}

		private void toggleDetails(ChartPart part)
		{
			// Read before clearing, so tapping a selected slice only closes its details and opens
			// nothing.
			bool selected = part.selected;
			clearDetails();

			if (selected || part.data.dummy)
				return;

			// The panel is placed at the right or left anchor according to the slice's side.
			_detailsCurrent = createDetails(part.data.name, part.data.details);
			_detailsCurrent.transform.SetParent(part.rightSide ? _infoPositionRight : _infoPositionLeft);
			_detailsCurrent.transform.localPosition = Vector3.zero;
			_detailsCurrent.SetActive(true);

			part.toggleSelected(_parts.Count);

			// hide outer text
			_parts.executeForAll((item) => item.toggleOuterText(false));
		}

		/// <summary>
		/// Clones the hidden details template, translates the title, then clones the hidden row
		/// template once per detail.
		/// </summary>
		private GameObject createDetails(string title, Chart.ChartDetail[] details)
		{
			// clone details
			var go = GUIUtils.dupe(_details);

			// set head
			var localization = go.GetComponent<GUILocalized>();
			var head = go.transform.Find("Title").GetComponent<Text>();
			localization.translate(title, head);

			// make dupe details row
			var row = go.transform.Find("Detail").GetComponent<Text>();
			for (int i = 0; i < details.Length; i++)
			{
				var text = GUIUtils.dupe(row);
				var detailRow = details[i];
				var value = 0;
				// Values are parsed from their string form as whole numbers, so anything that does
				// not parse, such as "12.5", is shown as 0.
				int.TryParse(detailRow.value.ToString(), out value);
				// The template row is translated and formatted in place and its text copied into
				// the clone, so the template ends up holding the last row's text.
				localization.translate(detailRow.text, row).format(value);
				text.text = row.text;
				text.gameObject.SetActive(true);
			}

			return go;
		}
	}

	/// <summary>
	/// Data for one slice: value is its share of the whole, drawValue the width show computes for
	/// drawing, and dummy marks a slice without text or details.
	/// </summary>
	public class Chart
	{
		public struct ChartDetail
		{
			public readonly string text;
			/// <summary>
			/// Kept as object; createDetails reads it only through ToString and whole-number
			/// parsing.
			/// </summary>
			public readonly object value;

			public ChartDetail(string text, object value)
			{
				this.text = text;
				this.value = value;
			}
		}

		public readonly Color color;
		public float value;
		public float drawValue;
		public readonly string name;
		public readonly ChartDetail[] details;
		public bool dummy;

		public Chart(Color color, float value, string name, params ChartDetail[] details)
		{
			this.color = color;
			this.value = value;
			this.name = name;
			this.details = details;

			this.dummy = false;
			this.drawValue = 0f;
		}
	}
}
