/*
 * Badge view that reparents itself onto a target, centred and unrotated at unit scale, and
 * displays a string in two text fields. update writes the string, then uses a home-thread
 * coroutine to check the background width one frame later. It widens the background to its
 * LayoutElement minimum width when the background is narrower.
 */
using System;
using System.Collections;
using Core;
using UnityEngine;
using UnityEngine.UI;


namespace GameGUI.Notification
{
	public class NotificationWidget : GUIView
	{
		private const int ExclamationSize = 45;
		
		public Text maintext;
		public Text text;
		public Image bkg;

		public void show(Transform target)
		{
			transform.localScale = target.localScale;
			transform.SetParent(target);
			transform.localScale = Vector3.one;

			var rect = GetComponent<RectTransform>();
			rect.localPosition = Vector3.zero;
			rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 0.5f);
			rect.anchoredPosition = Vector2.zero;
			rect.localRotation = Quaternion.Euler(0f, 0f, 0f);
			
			show();
		}

		public void update(string value)
		{
			int num = -1;
			int.TryParse(value, out num);
			// int.TryParse sets num to 0 when parsing fails. Any value that parses to 0 through 9,
			// and any non-numeric value such as "!", puts "1" in text, while maintext gets the
			// value itself. Only values of 10 or more, or negative numbers, are copied into text,
			// e.g. "12" gives "12" in both fields.
			if (num > -1 && num < 10)
			{
				text.text = "1";
			}
			else
			{
				text.text = value;
			}
			maintext.text = value;

			// An exclamation mark also enlarges both texts to 45.
			if (value.CompareTo("!") == 0)
			{
				text.fontSize = ExclamationSize;
				maintext.fontSize = ExclamationSize;
			}
			
			var thread = TheGame.ioc.getClass<IHomeThreadHelper>();
			thread.executeCoroutine(updateBackgroundSize());
		}

		private IEnumerator updateBackgroundSize()
		{
			// Waits one frame before reading the background's rect width.
			yield return null;

			if (bkg == null || bkg.rectTransform == null)
			{
				yield break;
			}

			var bkgLayoutElement = bkg.GetComponent<LayoutElement>();
			if (bkgLayoutElement == null || bkgLayoutElement.minWidth <= bkg.rectTransform.rect.width)
			{
				yield break;
			}
			
			bkg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bkgLayoutElement.minWidth);
		}
	}
}
