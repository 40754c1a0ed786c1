using System;
using System.Collections.Generic;
using System.Text;
using GameGUI.Carousel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameGUI
{
	// Помощники виджетов: римские цифры тиров, копии материалов, отметка выбора, ширина заголовка по тексту
	public static partial class GUIUtils
	{
		private const float TitleSidePadding = 40f;

		private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		private static readonly string[] RomanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		// 1 -> "I", 4 -> "IV", 12 -> "XII"
		public static string ToRoman(this int number)
		{
			var result = new StringBuilder();
			for (int i = 0; i < RomanValues.Length; i++)
			{
				while (number >= RomanValues[i])
				{
					result.Append(RomanDigits[i]);
					number -= RomanValues[i];
				}
			}
			return result.ToString();
		}

		// отметка выбора карточки (параметр аниматора success)
		public static void toggleSuccess(this GameObject target, bool success)
		{
			target.GetComponent<Animator>().SetBool("success", success);
		}

		// ширина подложки заголовка по ширине текста (не меньше minWidth)
		public static void updateTitleSize(RectTransform back, Component title, float minWidth = 0f)
		{
			float width = Mathf.Max(minWidth, preferredWidth(title) + 2f * TitleSidePadding);
			back.sizeDelta = new Vector2(width, back.sizeDelta.y);
		}

		// цвет подложки заголовка
		public static void updateTitleColor(this Image back, Color color)
		{
			back.color = color;
		}

		// прокрутка стоит, пока над портретом открыто меню; портрет с меню (menuSize) сдвигается в видимую область
		public static void freezeScrollOnPortrait(GameObject portrait, CarouselScroller scroll, bool collected, Vector2 menuSize)
		{
			scroll.StopMovement();
			scroll.Locked = true;

			var view = (RectTransform)scroll.transform;
			float y = view.InverseTransformPoint(portrait.transform.position).y;
			float top = view.rect.yMax - menuSize.y / 2f;
			float bottom = view.rect.yMin + menuSize.y / 2f;
			float shift = y > top ? top - y : (y < bottom ? bottom - y : 0f);
			scroll.Content.anchoredPosition += new Vector2(0f, shift);
		}

		private static float preferredWidth(Component content)
		{
			var text = content as Text;
			if (text != null)
				return text.preferredWidth;

			var textPro = content as TMP_Text;
			if (textPro != null)
				return textPro.preferredWidth;

			var group = content as HorizontalOrVerticalLayoutGroup;
			if (group == null)
				return 0f;

			float width = group.padding.left + group.padding.right;
			int count = 0;
			foreach (Transform child in group.transform)
			{
				if (!child.gameObject.activeSelf)
					continue;
				var childText = (Component)child.GetComponent<Text>() ?? child.GetComponent<TMP_Text>();
				if (childText != null)
					width += preferredWidth(childText);
				count++;
			}
			if (count > 1)
				width += group.spacing * (count - 1);
			return width;
		}

		// копии текста (слои того же текста внутри него, для эффекта) повторяют его строку; visible - показывать ли их
		public static void updateEpicCopy(TMP_Text text, bool visible = true)
		{
			foreach (TMP_Text copy in text.GetComponentsInChildren<TMP_Text>(true))
			{
				if (copy != text)
				{
					copy.text = text.text;
					copy.gameObject.SetActive(visible);
				}
			}
		}

		// остановить частицы эффекта
		public static void stop(this ParticleAnimator effect)
		{
			foreach (ParticleSystem particles in effect.GetComponentsInChildren<ParticleSystem>(true))
			{
				particles.Stop();
			}
		}

		// сколько элементов размера item помещается от начала прокрутки до её середины
		public static int getCenterElementNumber(CarouselScroller scroll, RectTransform item)
		{
			return Mathf.FloorToInt(viewLength(scroll) / 2f / itemLength(scroll, item));
		}

		// после прокрутки к элементу (начало вида на getCenterElementNumber элементов раньше) - его середина в середину вида, в пределах содержимого
		public static void scrollInitCallback(CarouselScroller scroll, RectTransform item)
		{
			float view = viewLength(scroll);
			float step = itemLength(scroll, item);
			float offset = scroll.scrollOffset + (getCenterElementNumber(scroll, item) + 0.5f) * step - view / 2f;
			float content = scroll.isVertical ? scroll.Content.rect.height : scroll.Content.rect.width;
			scroll.scrollOffset = Mathf.Clamp(offset, 0f, Mathf.Max(0f, content - view));
		}

		private static float viewLength(CarouselScroller scroll)
		{
			Rect view = ((RectTransform)scroll.transform).rect;
			return scroll.isVertical ? view.height : view.width;
		}

		private static float itemLength(CarouselScroller scroll, RectTransform item)
		{
			return scroll.isVertical ? item.rect.height : item.rect.width;
		}

		// указатель над объектом, который подходит под match (попадания всех включённых raycasters)
		public static bool isPointerOver(List<BaseRaycaster> raycasters, Func<GameObject, bool> match)
		{
			var eventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
			var hits = new List<RaycastResult>();
			foreach (BaseRaycaster raycaster in raycasters)
			{
				if (raycaster.isActiveAndEnabled)
					raycaster.Raycast(eventData, hits);
			}
			return hits.Exists(hit => match(hit.gameObject));
		}

		// указатель над target или его потомком
		public static bool isPointerOver(List<BaseRaycaster> raycasters, GameObject target)
		{
			return isPointerOver(raycasters, go => go.transform.IsChildOf(target.transform));
		}

		// материал картинки показывает один канал текстуры (0 - r, 1 - g, 2 - b, 3 - a): маска _ColorMask, как у героев
		public static void channelize(Image image, int channel)
		{
			Color mask = Color.clear;
			mask[channel] = 1f;
			image.material.SetColor(ShaderCachedProperties._ColorMask, mask);
		}
	}
}
