/*
 * Caches pointer queries for the current frame so that repeated calls in one frame reuse a single
 * physics ray from the main camera and a single UI raycast at the mouse position. Current replaces
 * the cached instance whenever Time.frameCount has moved on, and each result is computed lazily on
 * its first request. GetPointerOverObject ranks the cached UI raycast list.
 * GetPointerOverGameObject instead reads the input module's last pointer event through reflection.
 * A list extension tests whether a GameObject appears among raycast results.
 */
using BrisaTec.Util;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A class for holding information about Raycast results
	/// Useful to prevent duplicate calls to Physics.Raycast
	/// Data is stored for a single frame and recalculates if called during a different frame
	/// </summary>
	public class FramePointerData
	{
		public readonly int FrameCount;

		private RaycastHit raycastHit;
		private bool calculatedRaycastHit;

		private List<RaycastResult> raycastResults;

		private static FramePointerData currentFrameData;

		private static MethodInfo getLastPointerEventDataMethodInfo;

		private FramePointerData()
		{
			FrameCount = Time.frameCount;
		}

		public static FramePointerData Current
		{
			get
			{
				// A stale instance is dropped rather than cleared, so nothing computed in an
				// earlier frame can leak into this one.
				if (currentFrameData == null || currentFrameData.FrameCount != Time.frameCount)
				{
					currentFrameData = new FramePointerData();
				}

				return currentFrameData;
			}
		}

		public RaycastHit GetMainCameraPhysicsRaycastHit()
		{
			// A flag is needed because RaycastHit is a struct. A miss leaves the default hit and
			// still sets the flag, so a miss is not retried within the frame.
			if (!calculatedRaycastHit)
			{
				Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out raycastHit);
				calculatedRaycastHit = true;
			}

			return raycastHit;
		}

		public List<RaycastResult> GetRaycastResults()
		{
			// Null means not yet computed. An empty list after a raycast means nothing was hit,
			// and it is returned as is without raycasting again.
			if (raycastResults == null)
			{
				EventSystem eventSystem = EventSystem.current;

				PointerEventData pointerEventData = new PointerEventData(eventSystem);

				pointerEventData.position = Input.mousePosition;

				raycastResults = new List<RaycastResult>();

				eventSystem.RaycastAll(pointerEventData, raycastResults);
			}

			return raycastResults;
		}

		// Works only for PointerInputModule
		public PointerEventData GetLastPointerEventData(int id = -1)
		{
			var inputModule = EventSystem.current.currentInputModule as PointerInputModule;

			if (inputModule == null)
			{
				return null;
			}

			// The MethodInfo is static, so the reflection lookup of the non-public instance method
			// happens once and is shared across all frames.
			if (getLastPointerEventDataMethodInfo == null)
			{
				getLastPointerEventDataMethodInfo = typeof(PointerInputModule).GetMethod(
					"GetLastPointerEventData",
					BindingFlags.NonPublic |
					BindingFlags.Instance);
			}

			return (PointerEventData)getLastPointerEventDataMethodInfo.Invoke(inputModule, new object[] { id });
		}

		public GameObject GetPointerOverGameObject(int id = -1)
		{
			PointerEventData pointerEventData = GetLastPointerEventData(id);
			if (pointerEventData == null)
			{
				return null;
			}

			return pointerEventData.pointerEnter;
		}

		// Usage GetPointerOverObject<CardController>
		public T GetPointerOverObject<T>() where T : MonoBehaviour
		{
			GameObject bestGameObjectMatch = null;
			float bestDistance = float.PositiveInfinity;

			foreach (var raycastResult in GetRaycastResults())
			{
				var go = raycastResult.gameObject;
				if (go != null)
				{
					// The strictly nearer result always wins. On a near-equal distance, a result
					// carrying T replaces a best match without T. For example, distances 5.0 (no
					// T) then 5.0 (has T) pick the second.
					if (bestGameObjectMatch == null || raycastResult.distance < bestDistance)
					{
						bestGameObjectMatch = go;
						bestDistance = raycastResult.distance;
					}
					else if (XMath.Approximately(raycastResult.distance, bestDistance) &&
							 !bestGameObjectMatch.gameObject.GetComponent<T>() &&
							 raycastResult.gameObject.GetComponent<T>())
					{
						bestGameObjectMatch = go;
						bestDistance = raycastResult.distance;
					}
				}
			}

			// The returned component can still be null when the chosen object has no T.
			return bestGameObjectMatch ? bestGameObjectMatch.GetComponent<T>() : null;
		}
	}

	public static class RaycastResultExtensions
	{
		public static bool ContainsGameObject(this List<RaycastResult> results, GameObject obj)
		{
			foreach (RaycastResult result in results)
			{
				if (result.gameObject == obj)
				{
					return true;
				}
			}

			return false;
		}
	}
}
