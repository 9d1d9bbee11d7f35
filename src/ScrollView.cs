/*
 * Runs a horizontal carousel of GameObjects driven by mouse input. Update steps a four-state
 * machine: idle, pressed but undecided, dragging, and easing toward a target entry. MoveElements
 * shifts each element's x by the same amount, rescales each by its distance from the camera's x,
 * may wrap an end element to the other side, and re-picks the selection through the selectedEntity
 * callback. A click targets the nearest element, while a drag release targets an element chosen
 * from recent mouse speed. The cached leftmost and rightmost indices must be refreshed after any
 * repositioning, because wrapping and drag damping read them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ScrollView<T>
{
	private const float MIN_MOVEMENT_PIXELS = 9f;

	private const float MOVE_SPEED_FACTOR = 10f;

	/// <summary>
	/// -1 means nothing is selected yet, so the first refresh that finds an element always fires
	/// the callback.
	/// </summary>
	private int selectedIndex = -1;

	/// <summary>
	/// The default value means no target; entering MOVING without one falls back to the selected
	/// entry.
	/// </summary>
	private T targetCenter = default(T);

	private float distanceBetweenElements;

	private Func<T, GameObject> getGameObject;

	private Action<T> updateElement;

	private Action<int> selectedEntity;

	private float centerX;

	private Vector3 startClickPosition;

	private Vector3 previousMousePosition;

	private int cacheMostLeftIndex;

	private int cacheMostRightIndex;

	private Vector3 largeScrollScale = Vector3.zero;

	private Vector3 smallScrollScale = Vector3.zero;

	private List<T> entryList;

	private float scrollSpeed;

	private bool wrappingEnabled;

	private Camera elementCamera;

	/// <summary>
	/// Extra element spacings to travel beyond targetCenter, used when wrapping means the scroll
	/// outruns the candidates currently on one side.
	/// </summary>
	private int extraScrollAmount;

	private ScrollState scrollState;

	public ScrollView(List<T> entryList, Camera elementCamera, bool allowWrapping, float distanceBetweenElements, Func<T, GameObject> getGameObject, Action<T> updateElement, Predicate<T> beingTrashedCheck, Action<int> selectedEntity)
	{
		this.entryList = entryList;
		this.distanceBetweenElements = distanceBetweenElements;
		this.getGameObject = getGameObject;
		this.selectedEntity = selectedEntity;
		this.elementCamera = elementCamera;
		this.updateElement = updateElement;
		centerX = elementCamera.transform.position.x;
		// Visible width in world units, used to decide whether there are enough entries to wrap
		// without gaps showing.
		float visibleWidth = elementCamera.ScreenToWorldPoint(new Vector3((float)Screen.width, 0f, 0f)).x - elementCamera.ScreenToWorldPoint(new Vector3(0f, 0f, 0f)).x;
		// Wrapping needs at least one screen's worth of spacings plus two, e.g. width 10 and
		// spacing 2 need 7 entries.
		wrappingEnabled = allowWrapping && visibleWidth / distanceBetweenElements + 2f <= (float)entryList.Count;
		RefreshFirstAndLastCacheElements();
		RefreshClosestCacheElement();
		// The first element with a GameObject sets full scale; elements one spacing or more from
		// center shrink to 70% of it.
		for (int i = 0; i < entryList.Count; i++)
		{
			GameObject elementObject = getGameObject(entryList[i]);
			if (elementObject != null)
			{
				largeScrollScale = elementObject.transform.localScale;
				smallScrollScale = largeScrollScale * 0.7f;
				break;
			}
		}
		// A zero move applies the initial scaling and selection check.
		MoveElements(0f);
	}

	public void Update()
	{
		switch (scrollState)
		{
		case ScrollState.IDLE:
			// Leftmost and rightmost being the same index means there is nothing to scroll.
			if (cacheMostLeftIndex != cacheMostRightIndex && Input.GetMouseButton(0))
			{
				ChangeScrollState(ScrollState.NOT_SURE_IF_CLICKING_OR_BEING_DRAGGED);
			}
			break;
		case ScrollState.NOT_SURE_IF_CLICKING_OR_BEING_DRAGGED:
			if (Input.GetMouseButton(0))
			{
				// More than 9 pixels of horizontal travel from the press point turns the press
				// into a drag; releasing first counts as a click.
				if (Mathf.Abs(startClickPosition.x - Input.mousePosition.x) > 9f)
				{
					ChangeScrollState(ScrollState.BEING_DRAGGED);
				}
			}
			else
			{
				CalculateEndFromClick();
				ChangeScrollState(ScrollState.MOVING);
			}
			break;
		case ScrollState.BEING_DRAGGED:
			if (Input.GetMouseButton(0))
			{
				MouseHistoryTracker.TrackMousePosition();
				MoveByDrag();
			}
			else
			{
				OnReleaseDrag();
				ChangeScrollState(ScrollState.MOVING);
			}
			break;
		case ScrollState.MOVING:
			if (Input.GetMouseButton(0))
			{
				// A press during motion drops momentum and restarts click-or-drag detection.
				scrollSpeed = 0f;
				ChangeScrollState(ScrollState.NOT_SURE_IF_CLICKING_OR_BEING_DRAGGED);
			}
			else if (!ContinueMoving())
			{
				ChangeScrollState(ScrollState.IDLE);
			}
			break;
		}
	}

	/// <summary>
	/// Linear scan over elements with GameObjects; ties keep the earlier index, and -1 means none
	/// exist.
	/// </summary>
	private int GetClosestIndexToTargetX(float targetX)
	{
		int result = -1;
		float closestDistance = 0f;
		for (int i = 0; i < entryList.Count; i++)
		{
			T entry = entryList[i];
			GameObject elementObject = getGameObject(entry);
			if (elementObject != null)
			{
				float x = elementObject.transform.position.x;
				float distance = Mathf.Abs(x - targetX);
				if (result < 0 || closestDistance > distance)
				{
					closestDistance = distance;
					result = i;
				}
			}
		}
		return result;
	}

	private void CalculateEndFromClick()
	{
		targetCenter = entryList[GetClosestIndexToTargetX(elementCamera.ScreenToWorldPoint(Input.mousePosition).x)];
	}

	/// <summary>
	/// Picks the |scrollAmount|-th element beyond center on the scroll side. The sign chooses the
	/// side: positive takes elements right of centerX, negative takes elements left of it.
	/// </summary>
	private void RefreshTargetPosition(int scrollAmount)
	{
		if (scrollAmount == 0)
		{
			extraScrollAmount = 0;
			return;
		}
		List<T> candidates = new List<T>(Mathf.Min(entryList.Count));
		bool positiveScroll = scrollAmount > 0;
		bool negativeScroll = scrollAmount < 0;
		for (int i = 0; i < entryList.Count; i++)
		{
			T item = entryList[i];
			GameObject elementObject = getGameObject(entryList[i]);
			if (elementObject == null)
			{
				continue;
			}
			float x = elementObject.transform.position.x;
			if ((positiveScroll && x > centerX) || (negativeScroll && x < centerX))
			{
				// Insertion step that keeps candidates ordered from nearest to center outward.
				int insertIndex = candidates.Count;
				while (insertIndex > 0)
				{
					float otherX = getGameObject(candidates[insertIndex - 1]).transform.position.x;
					if ((positiveScroll && otherX < x) || (negativeScroll && otherX > x))
					{
						break;
					}
					insertIndex--;
				}
				if (insertIndex == candidates.Count)
				{
					candidates.Add(item);
				}
				else
				{
					candidates.Insert(insertIndex, item);
				}
			}
		}
		if (candidates.Count == 0)
		{
			extraScrollAmount = 0;
			return;
		}
		// With scrollAmount 3 but only 2 candidates, the target is the farther one (index 1).
		int targetIndex = Mathf.Min(candidates.Count - 1, Mathf.Abs(scrollAmount) - 1);
		targetCenter = candidates[targetIndex];
		if (wrappingEnabled)
		{
			// The remaining 3 - 2 = 1 spacing is then travelled past that target.
			extraScrollAmount = ((scrollAmount >= 0) ? (scrollAmount - (targetIndex + 1)) : (scrollAmount + (targetIndex + 1)));
		}
		else
		{
			extraScrollAmount = 0;
		}
	}

	private void OnReleaseDrag()
	{
		Vector3 endingMouseWorldPosition = Input.mousePosition;
		MouseHistoryTracker.MouseHistory history = MouseHistoryTracker.GetMousePosition(0.25f);
		Vector3 recentDelta = history.mousePosition - endingMouseWorldPosition;
		targetCenter = default(T);
		// Recent speed in elements, damped by 3: 600 px over 0.2 s with spacing 100 gives 3000 /
		// 100 / 3 = 10.
		int scrollAmount = Mathf.RoundToInt(recentDelta.x / history.GetTimeAgo() / distanceBetweenElements / 3f);
		if (scrollAmount == 0)
		{
			Vector3 totalDelta = startClickPosition - endingMouseWorldPosition;
			// A slow drag still moves one element once it has travelled over 9 pixels in total.
			if (Mathf.Abs(totalDelta.x) > 9f)
			{
				scrollAmount = ((totalDelta.x > 0f) ? 1 : (-1));
			}
		}
		else
		{
			// Momentum starts at release speed so ContinueMoving blends from it instead of from
			// rest.
			scrollSpeed = recentDelta.x / history.GetTimeAgo();
		}
		// A zero amount leaves targetCenter at default, so entering MOVING snaps to the selected
		// entry.
		RefreshTargetPosition(scrollAmount);
	}

	private void MoveByDrag()
	{
		Vector3 mousePosition = Input.mousePosition;
		float deltaX = previousMousePosition.x - mousePosition.x;
		if ((deltaX > 0f && centerX > getGameObject(entryList[cacheMostRightIndex]).transform.position.x) || (deltaX < 0f && centerX < getGameObject(entryList[cacheMostLeftIndex]).transform.position.x))
		{
			// Past either end, drag motion is halved for a rubber-band feel.
			deltaX /= 2f;
		}
		MoveElements(deltaX);
		previousMousePosition = mousePosition;
	}

	private bool ContinueMoving()
	{
		bool result = true;
		float targetX = getGameObject(targetCenter).transform.position.x + (float)extraScrollAmount * distanceBetweenElements;
		// Speed grows with the square root of the remaining distance: 4 units away gives 2 * 150 =
		// 300 per second.
		float desiredSpeed = (float)((targetX - centerX > 0f) ? 1 : (-1)) * Mathf.Sqrt(Mathf.Abs(targetX - centerX)) * 150f;
		// Fraction of the way to move from current speed toward desired speed this frame; at
		// deltaTime 0.02 it is about 0.098.
		float blend = Mathf.Min(1f, 5f * Time.deltaTime / (1f + Time.deltaTime));
		scrollSpeed = blend * desiredSpeed + (1f - blend) * scrollSpeed;
		float step = scrollSpeed * Time.deltaTime;
		// If this frame's step would reach or overshoot the target, land exactly on it, stop, and
		// report completion.
		if ((desiredSpeed > 0f && step >= targetX - centerX) || (desiredSpeed < 0f && step <= targetX - centerX))
		{
			step = targetX - centerX;
			scrollSpeed = 0f;
			result = false;
		}
		MoveElements(step);
		return result;
	}

	private void RefreshClosestCacheElement()
	{
		// The callback fires only when the nearest index actually changes.
		int closestIndexToTargetX = GetClosestIndexToTargetX(centerX);
		if (closestIndexToTargetX != selectedIndex)
		{
			selectedIndex = closestIndexToTargetX;
			selectedEntity(selectedIndex);
		}
	}

	private void RefreshFirstAndLastCacheElements()
	{
		// count only marks the first element seen; with no GameObjects, both cached indices keep
		// their old values.
		int count = 0;
		float minX = 0f;
		float maxX = 0f;
		for (int i = 0; i < entryList.Count; i++)
		{
			T entry = entryList[i];
			GameObject elementObject = getGameObject(entry);
			if (elementObject != null)
			{
				Transform transform = elementObject.transform;
				float x = transform.position.x;
				if (count == 0 || minX > x)
				{
					minX = x;
					cacheMostLeftIndex = i;
				}
				if (count == 0 || maxX < x)
				{
					maxX = x;
					cacheMostRightIndex = i;
				}
				count++;
			}
		}
	}

	private void MoveElements(float deltaX)
	{
		Vector3 translation = new Vector3(deltaX, 0f, 0f);
		for (int i = 0; i < entryList.Count; i++)
		{
			T item = entryList[i];
			GameObject elementObject = getGameObject(item);
			if (elementObject != null)
			{
				Transform transform = elementObject.transform;
				transform.Translate(translation);
				float distanceToCenter = Mathf.Abs(centerX - transform.position.x);
				// Scale blends linearly: at half a spacing from center it is 85% of full size.
				transform.localScale = Vector3.Lerp(largeScrollScale, smallScrollScale, Mathf.Min(1f, distanceToCenter / distanceBetweenElements));
				updateElement?.Invoke(item);
			}
		}
		if (wrappingEnabled)
		{
			WrapElements();
		}
		// The full nearest-element scan runs only once the selected element is at least half a
		// spacing off center.
		if (Mathf.Abs(getGameObject(entryList[selectedIndex]).transform.position.x - centerX) >= distanceBetweenElements / 2f)
		{
			RefreshClosestCacheElement();
		}
	}

	private void WrapElements()
	{
		float leftX = getGameObject(entryList[cacheMostLeftIndex]).transform.position.x;
		float rightX = getGameObject(entryList[cacheMostRightIndex]).transform.position.x;
		float leftDistance = Mathf.Abs(leftX - centerX);
		float rightDistance = Mathf.Abs(rightX - centerX);
		// An end is moved when it lies more than two spacings farther from center than the other
		// end: left at 5, right at 2, spacing 1 gives 5 > 4. At most one element moves per call.
		bool wrapLeftToRight = leftDistance > rightDistance + 2f * distanceBetweenElements;
		bool wrapRightToLeft = leftDistance + 2f * distanceBetweenElements < rightDistance;
		if (!wrapLeftToRight && !wrapRightToLeft)
		{
			return;
		}
		float offset;
		T movedEntry;
		T anchorEntry;
		if (wrapLeftToRight)
		{
			offset = distanceBetweenElements;
			movedEntry = entryList[cacheMostLeftIndex];
			anchorEntry = entryList[cacheMostRightIndex];
		}
		else
		{
			offset = 0f - distanceBetweenElements;
			movedEntry = entryList[cacheMostRightIndex];
			anchorEntry = entryList[cacheMostLeftIndex];
		}
		GameObject movedObject = getGameObject(movedEntry);
		// The target is recomputed before it is moved so the remaining scroll continues from its
		// new surroundings.
		if (movedEntry.Equals(targetCenter))
		{
			RefreshTargetPosition(extraScrollAmount);
		}
		movedObject.transform.position = getGameObject(anchorEntry).transform.position + new Vector3(offset, 0f, 0f);
		// The moved element is now the opposite end, so the cache must be rebuilt before the next
		// wrap or drag check.
		RefreshFirstAndLastCacheElements();
	}

	private void ChangeScrollState(ScrollState newScrollState)
	{
		if (newScrollState == ScrollState.NOT_SURE_IF_CLICKING_OR_BEING_DRAGGED)
		{
			// Press origin used by the 9-pixel drag threshold and the slow-release nudge.
			startClickPosition = Input.mousePosition;
		}
		else if (newScrollState == ScrollState.BEING_DRAGGED)
		{
			previousMousePosition = Input.mousePosition;
			MouseHistoryTracker.TrackMousePosition();
		}
		else if (newScrollState == ScrollState.MOVING && object.Equals(targetCenter, default(T)))
		{
			// With no selection there is nothing to ease toward, so the state falls back to IDLE.
			if (selectedIndex < 0)
			{
				ChangeScrollState(ScrollState.IDLE);
				return;
			}
			targetCenter = entryList[selectedIndex];
		}
		scrollState = newScrollState;
	}

	private enum ScrollState
	{
		IDLE = 0,
		MOVING = 1,
		NOT_SURE_IF_CLICKING_OR_BEING_DRAGGED = 2,
		BEING_DRAGGED = 3
	}
}
