/*
 * Static helpers for Unity UI: finding which quarter of the screen an element sits in, cloning and
 * re-parenting objects, stretching and positioning RectTransforms, forcing layout rebuilds,
 * converting colours to and from hex, formatting texts and numbers, and loading bundled sprites
 * and effects. The methods are independent of each other apart from small wrappers. The
 * formatNumber overloads all convert to double, and the window-spec setters share one sprite
 * loader.
 */
using System;
using System.Collections;
using System.Globalization;
using Interfaces.GameGUI;
using Platform;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameGUI
{
	// Помощники интерфейса: копии префабов, раскладка, цвета, числа, спрайты
	public static partial class GUIUtils
	{
		// четверть экрана, в которой находится элемент
		public enum ScreenPart
		{
			LeftDown,
			LeftUp,
			RightDown,
			RightUp,
		}

		// к какому краю родителя прижат элемент, растянутый по родителю со сдвигом
		public enum Slouch
		{
			Center,
			Ending,
		}

		/// <summary>
		/// Root folder of bundle resource paths, which take the form
		/// "Sprites/&lt;folder&gt;/&lt;name&gt;".
		/// </summary>
		private const string BundlesSpritesPath = "Sprites";
		/// <summary>
		/// Resources folder holding the section-styled window sprites.
		/// </summary>
		private const string WindowSpecSpritesPath = "GUI/Sprites/WindowSpecialized";

		#region screen parts
		public static bool isUp(ScreenPart part)
		{
			return part == ScreenPart.LeftUp || part == ScreenPart.RightUp;
		}

		/// <summary>
		/// Every part is either up or down, so the complement is exact; the same holds for left and
		/// right.
		/// </summary>
		public static bool isDown(ScreenPart part)
		{
			return !isUp(part);
		}

		public static bool isRight(ScreenPart part)
		{
			return part == ScreenPart.RightUp || part == ScreenPart.RightDown;
		}

		public static bool isLeft(ScreenPart part)
		{
			return !isRight(part);
		}

		public static ScreenPart getScreenPart(this RectTransform rect, Camera camera = null)
		{
			Vector3[] corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			// Corner 0 is bottom-left and corner 2 is top-right, so their midpoint is the rect's
			// center even when it is scaled.
			Vector3 center = (corners[0] + corners[2]) * 0.5f;
			// camera stays null for overlay canvases, where world positions already are screen
			// pixels.
			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, center);

			// A center exactly on a midline counts as left or down; e.g. on 1920x1080 a center at
			// (960, 700) gives LeftUp.
			bool right = screenPoint.x > Screen.width * 0.5f;
			bool up = screenPoint.y > Screen.height * 0.5f;

			if (right)
				return up ? ScreenPart.RightUp : ScreenPart.RightDown;
			return up ? ScreenPart.LeftUp : ScreenPart.LeftDown;
		}
		#endregion

		#region objects
		// копия элемента рядом с оригиналом (тот же родитель), включённая
		public static T dupe<T>(this T original) where T : UnityEngine.Object
		{
			// Works for both a component and a GameObject; the whole object is copied either way.
			GameObject source = original is Component component ? component.gameObject : original as GameObject;
			GameObject copy = UnityEngine.Object.Instantiate(source, source.transform.parent, false);
			// Setting the name drops the "(Clone)" suffix that Instantiate adds.
			copy.name = source.name;
			copy.SetActive(true);

			if (original is GameObject)
				return copy as T;
			// Returns the copy's first component of the original's exact type, so a second
			// component of that type on the object is not matched.
			return copy.GetComponent(original.GetType()) as T;
		}

		// кладёт элемент в родителя с обычными позицией, поворотом и масштабом
		public static T defaults<T>(this T target, Transform parent, string name = null) where T : Component
		{
			defaults(target.gameObject, parent, name);
			return target;
		}

		public static GameObject defaults(this GameObject target, Transform parent, string name = null)
		{
			Transform transform = target.transform;
			// Passing false keeps the local values, which are reset right after anyway.
			transform.SetParent(parent, false);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;

			if (name != null)
				target.name = name;

			return target;
		}

		public static RectTransform RectTransform(this Component component)
		{
			return component.transform as RectTransform;
		}

		public static RectTransform RectTransform(this GameObject gameObject)
		{
			return gameObject.transform as RectTransform;
		}
		#endregion

		#region layout
		// растягивает элемент по родителю; offset сдвигает оба края (Center) или только дальний (Ending)
		public static void fillParent(RectTransform rect, bool resetScale = true, Vector2 offset = default(Vector2), Slouch slouch = Slouch.Center)
		{
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;
			rect.pivot = new Vector2(0.5f, 0.5f);

			if (slouch == Slouch.Center)
			{
				// With offset (20, 10), offsetMin becomes (-10, -5) and offsetMax (10, 5), so the
				// element is 20 wider and 10 taller, grown evenly on both sides.
				rect.offsetMin = -offset * 0.5f;
				rect.offsetMax = offset * 0.5f;
			}
			else
			{
				// With Ending, the same offset moves only the top-right edge, so the element grows
				// right by 20 and up by 10.
				rect.offsetMin = Vector2.zero;
				rect.offsetMax = offset;
			}

			if (resetScale)
				rect.localScale = Vector3.one;
		}

		public static void setSize(RectTransform rect, Vector2 size)
		{
			// Sizes are set relative to the current anchors, so even with stretched anchors the
			// final rect size equals size.
			rect.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, size.x);
			rect.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, size.y);
		}

		public static void setWidth(this RectTransform rect, float width)
		{
			rect.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Horizontal, width);
		}

		public static void setHeight(RectTransform rect, float height)
		{
			rect.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, height);
		}

		// позиция из данных (x, y) - якорная позиция картинки
		public static void setAnchoredPosition(Graphic graphic, Data.Position2D pos)
		{
			graphic.rectTransform.anchoredPosition = pos.toVector();
		}

		// пересчитать раскладку: группа перевключается, как после изменения; recursive - и вложенные группы
		public static void updateLayout(this Component layout, bool recursive = false)
		{
			if (layout == null)
				return;

			LayoutGroup[] groups = recursive
				? layout.GetComponentsInChildren<LayoutGroup>()
				: layout.GetComponents<LayoutGroup>();

			foreach (LayoutGroup group in groups)
			{
				// Disabling and re-enabling marks the group dirty so it lays out its children
				// again. GetComponentsInChildren finds only the groups on active objects.
				group.enabled = false;
				group.enabled = true;
			}
		}

		// элемент в центре родителя
		public static void positionCenter(RectTransform rect)
		{
			rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
			rect.anchoredPosition = Vector2.zero;
		}

		// левый нижний угол элемента в точке position от левого нижнего угла родителя
		public static void positionCorner(RectTransform rect, Vector2 position)
		{
			rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
			rect.anchoredPosition = position;
		}

		// левый нижний угол элемента от левого нижнего угла экрана (корневого канваса), в единицах канваса
		public static Vector2 getScreenPosition(RectTransform rect)
		{
			// Requires a Canvas among the parents; the root canvas is used so that nested canvases
			// still measure from the screen origin.
			Transform canvas = rect.GetComponentInParent<Canvas>().rootCanvas.transform;
			Vector3[] corners = new Vector3[4];
			Vector3[] canvasCorners = new Vector3[4];
			rect.GetWorldCorners(corners);
			((RectTransform) canvas).GetWorldCorners(canvasCorners);
			// Both corners are converted into the root canvas's local space, so the result is in
			// canvas units rather than pixels and does not depend on the canvas scale.
			return canvas.InverseTransformPoint(corners[0]) - canvas.InverseTransformPoint(canvasCorners[0]);
		}

		// пересекаются ли прямоугольники элементов на экране
		public static bool overlaps(RectTransform first, RectTransform second)
		{
			return worldRect(first).Overlaps(worldRect(second));
		}

		private static Rect worldRect(RectTransform rect)
		{
			Vector3[] corners = new Vector3[4];
			rect.GetWorldCorners(corners);
			// Built from the bottom-left and top-right corners, so the result is an axis-aligned
			// box in world space.
			return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
		}

		// один общий экземпляр материала на несколько элементов: первый вызов создаёт копию, следующие её ставят
		public static void materialSingleCopy(this Graphic graphic, ref Material material)
		{
			// The ref keeps the copy in the caller's field. Later calls with that field assign the
			// same material to more elements, so a colour set on it changes all of them.
			if (material == null)
				material = new Material(graphic.material);
			graphic.material = material;
		}

		// текст диаграммы не поворачивается вместе с её частью
		public static void fixDiagramOverlap(Transform target)
		{
			// Resets the world rotation, cancelling any rotation inherited from parents.
			target.rotation = Quaternion.identity;
		}

		// ждёт, пока у source появится размер, и зовёт onDone
		public static void waitSize(RectTransform source, RectTransform target, Action onDone)
		{
			// Runs as a coroutine through the IHomeThreadHelper service, so onDone may arrive on a
			// later frame.
			TheGame.ioc.getClass<IHomeThreadHelper>().executeCoroutine(waitSizeCoroutine(source, target, onDone));
		}

		private static IEnumerator waitSizeCoroutine(RectTransform source, RectTransform target, Action onDone)
		{
			// Checked once per frame. target only has to stay alive; its size is never read.
			while (source != null && target != null && (source.rect.width <= 0f || source.rect.height <= 0f))
				yield return null;

			// If either object was destroyed in the meantime, the loop ends and onDone is not
			// called.
			if (source != null && target != null)
				onDone();
		}

		// встряхнуть замок при попытке открыть закрытое
		public static void shakeLock(this GameObject target)
		{
			// Stopping first keeps repeated shakes from stacking their offsets.
			iTween.Stop(target);
			// Shakes 10 local units along x for 0.5 s, ignoring time scale so it still plays while
			// the game is paused.
			iTween.ShakePosition(target, iTween.Hash("x", 10f, "time", 0.5f, "islocal", true, "ignoretimescale", true));
		}
		#endregion

		#region colors
		// "RRGGBB" или "RRGGBBAA", можно с '#'
		public static Color hexToColor(this string hex)
		{
			// For example, "#FF8000" gives (255, 128, 0, 255); alpha defaults to 255 when there
			// are fewer than 8 digits. Strings shorter than 6 digits throw from Substring, and
			// non-hex digits throw FormatException.
			hex = hex.TrimStart('#');
			byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
			byte a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
			return new Color32(r, g, b, a);
		}

		public static string colorToHex(Color color)
		{
			Color32 c = color;
			// Always returns 8 digits including alpha, with no '#'; e.g. Color.red gives
			// "FF0000FF", which hexToColor reads back.
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		public static Color alphaTo(this Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		public static string colorize(string text, string hexColor)
		{
			// The '#' in hexColor is optional, because it is trimmed and then added again.
			return string.Format("<color=#{0}>{1}</color>", hexColor.TrimStart('#'), text);
		}
		#endregion

		#region texts
		// подставить значения в {0}, {1}... текста
		public static Text format(this Text text, params object[] args)
		{
			// The element's current text is used as the format string, so a second call finds no
			// placeholders left; braces that do not match args throw FormatException.
			text.text = string.Format(text.text, args);
			return text;
		}

		public static TextMeshProUGUI format(this TextMeshProUGUI text, params object[] args)
		{
			text.text = string.Format(text.text, args);
			return text;
		}
		#endregion

		#region numbers
		// число с разделением разрядов; shorten - большие числа сокращаются до K/M
		public static string formatNumber(this int number, bool shorten = true)
		{
			// The integer and float overloads all widen to double and follow the same rules.
			return formatNumber((double)number, shorten);
		}

		public static string formatNumber(this long number, bool shorten = true)
		{
			return formatNumber((double)number, shorten);
		}

		public static string formatNumber(this float number, bool shorten = true)
		{
			return formatNumber((double)number, shorten);
		}

		public static string formatNumber(this double number, bool shorten = true)
		{
			double abs = Math.Abs(number);
			// The absolute value is tested, so negatives shorten too: -2500000 gives "-2.5M".
			if (shorten && abs >= 1000000d)
				return (number / 1000000d).ToString("0.#", CultureInfo.InvariantCulture) + "M";
			// Shortening starts at 10000, so four-digit numbers stay whole; 12345 gives "12.3K".
			if (shorten && abs >= 10000d)
				return (number / 1000d).ToString("0.#", CultureInfo.InvariantCulture) + "K";

			var format = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			format.NumberGroupSeparator = " ";
			// Other numbers are rounded to whole (midpoint to even) and grouped with spaces:
			// 1234.6 gives "1 235".
			return Math.Round(number).ToString("#,0", format);
		}
		#endregion

		#region sprites
		public static Sprite getBundledSprite(this IResourceManager resourceManager, string folder, string spriteName)
		{
			return resourceManager.getResource<Sprite>(BundlesSpritesPath + "/" + folder + "/" + spriteName);
		}

		// эффект из бандла (Sprites/<folder>/<name>) поверх parent; null, если у предмета эффекта нет
		public static ParticleAnimator applyBundledEffect(this IResourceManager resourceManager, Transform parent, string folder, string effectName)
		{
			// The instance is created under parent, keeping its local values. GetComponent gives
			// null when the prefab has no ParticleAnimator, even though the object has already
			// been created.
			var prefab = resourceManager.getResource<GameObject>(BundlesSpritesPath + "/" + folder + "/" + effectName);
			if (prefab == null)
				return null;
			return UnityEngine.Object.Instantiate(prefab, parent, false).GetComponent<ParticleAnimator>();
		}
		#endregion

		#region window specialization
		public static void setBackWindowSpec(Image background, Sprite defaultSprite, WindowSpecialized spec)
		{
			setWindowSpecSprite(background, "back", defaultSprite, spec);
		}

		public static void setTopIconWindowSpec(Image topIcon, WindowSpecialized spec)
		{
			// No default sprite is passed, so with none the icon is left as it is.
			setWindowSpecSprite(topIcon, "top_icon", null, spec);
		}

		public static void setBackIconWindowSpec(Image backIcon, WindowSpecialized spec)
		{
			setWindowSpecSprite(backIcon, "back_icon", null, spec);
		}

		// спрайт части окна в стиле раздела: GUI/Sprites/WindowSpecialized/<часть>_<раздел>
		private static void setWindowSpecSprite(Image image, string part, Sprite defaultSprite, WindowSpecialized spec)
		{
			if (image == null)
				return;

			// With none, the default sprite is applied only when one is given; otherwise the image
			// is left unchanged.
			if (spec == WindowSpecialized.none)
			{
				if (defaultSprite != null)
					image.sprite = defaultSprite;
				return;
			}

			// The enum name is lowercased, so a value named Arena would load
			// "GUI/Sprites/WindowSpecialized/back_arena". A missing sprite leaves the current one
			// in place and does not fall back to defaultSprite.
			Sprite sprite = Resources.Load<Sprite>(WindowSpecSpritesPath + "/" + part + "_" + spec.ToString().ToLowerInvariant());
			if (sprite != null)
				image.sprite = sprite;
		}
		#endregion
	}
}
