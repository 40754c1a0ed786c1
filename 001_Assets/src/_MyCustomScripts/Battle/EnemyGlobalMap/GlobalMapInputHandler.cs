/*
 * Buffers drag events from the event system and replays them once per frame in Update. One drag
 * becomes a Drag event; two or more become a Pinch built from the first two. Only the first
 * begin-drag and end-drag of the frame are raised, while pointer down and up pass straight
 * through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GlobalMapInputHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
	public class PinchEventData
	{
		public float Distance;
		public float DistanceDelta;
		public PointerEventData Touch0;
		public PointerEventData Touch1;
	}

	private float _previousDistanceDelta;

	private List<PointerEventData> _drags = new List<PointerEventData>();
	private List<PointerEventData> _beginDrags = new List<PointerEventData>();
	private List<PointerEventData> _endDrags = new List<PointerEventData>();

	public Action<PointerEventData> BeginDrag;
	public Action<PointerEventData> Drag;
	public Action<PointerEventData> EndDrag;
	public Action<PinchEventData> Pinch;
	public Action<PointerEventData> PointerDown;
	public Action<PointerEventData> PointerUp;

	public void OnDrag(PointerEventData eventData)
	{
		_drags.Add(eventData);
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_beginDrags.Add(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_endDrags.Add(eventData);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (PointerDown != null)
		{
			PointerDown(eventData);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (PointerUp != null)
		{
			PointerUp(eventData);
		}
	}

	private void Update()
	{
		if (_beginDrags.Count > 0 && BeginDrag != null)
		{
			BeginDrag(_beginDrags[0]);
		}

		if (_drags.Count > 0)
		{
			if (_drags.Count == 1)
			{
				if (Drag != null)
				{
					Drag(_drags[0]);
				}
			}
			else if (Pinch != null)
			{
				PinchEventData eventData = new PinchEventData();
				eventData.Distance = Vector2.Distance(_drags[0].position, _drags[1].position);
				// DistanceDelta is the distance between the touches after each is shifted by its
				// delta, minus their current distance. Touches at (0,0) and (100,0) moving by
				// (-5,0) and (5,0) give 110 - 100 = 10.
				eventData.DistanceDelta = Vector2.Distance(_drags[0].position + _drags[0].delta, _drags[1].position + _drags[1].delta) - eventData.Distance;
				eventData.Touch0 = _drags[0];
				eventData.Touch1 = _drags[1];
				Pinch(eventData);
			}
		}

		if (_endDrags.Count > 0 && EndDrag != null)
		{
			EndDrag(_endDrags[0]);
		}

		// Events that arrive after this clear wait for the next Update.
		_beginDrags.Clear();
		_drags.Clear();
		_endDrags.Clear();
	}
}
