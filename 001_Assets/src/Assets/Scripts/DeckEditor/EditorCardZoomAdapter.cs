/*
 * Makes a deck-editor card zoomable by sending zoom and unzoom requests to the card itself, each
 * with a fixed target position, rotation, scale and duration. The poses are captured once when the
 * adapter is built, so moving the source transforms later has no effect. Whether the card can zoom
 * or unzoom is read from the card's own state on each call.
 */
using UnityEngine;
using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Card zoom adapter that allows the card to zoom using a local transform rather than
	/// a UI.ZoomableObject.
	/// </summary>
	internal class EditorCardZoomAdapter : IZoomableObject
	{
		protected BaseEditorCard Card;

		protected Vector3 ZoomPosition;
		protected Quaternion ZoomRotation;
		protected Vector3 ZoomScale;
		protected float ZoomSec;

		protected Vector3 UnzoomPosition;
		protected Quaternion UnzoomRotation;
		protected Vector3 UnzoomScale;
		protected float UnzoomSec;

		/// <summary>
		/// Passed to both Zoom and Unzoom. Only the last constructor can set it; the
		/// transform-based ones pass null.
		/// </summary>
		protected Action<bool> OnZoom;

		/// <summary>
		/// Uses lossyScale, the world scale, and takes both durations from
		/// GameDatabase.Instance.uiData, which must exist at construction.
		/// </summary>
		public EditorCardZoomAdapter(BaseEditorCard card, Transform zoomTransform, Transform unzoomTransform)
		: this(
			card,
			zoomTransform.position,
			zoomTransform.rotation,
			zoomTransform.lossyScale,
			GameDatabase.Instance.uiData.EditorZoomSpeed,
			unzoomTransform.position,
			unzoomTransform.rotation,
			unzoomTransform.lossyScale,
			GameDatabase.Instance.uiData.EditorUnzoomSpeed,
			null)
		{}

		public EditorCardZoomAdapter(
			BaseEditorCard card,
			Transform zoomTransform,
			float zoomSec,
			Transform unzoomTransform,
			float unzoomSec)
		: this(
			card,
			zoomTransform.position,
			zoomTransform.rotation,
			zoomTransform.lossyScale,
			zoomSec,
			unzoomTransform.position,
			unzoomTransform.rotation,
			unzoomTransform.lossyScale,
			unzoomSec,
			null)
		{}

		public EditorCardZoomAdapter(
			BaseEditorCard card,
			Vector3 zoomPosition,
			Quaternion zoomRotation,
			Vector3 zoomScale,
			float zoomSec,
			Vector3 unzoomPosition,
			Quaternion unzoomRotation,
			Vector3 unzoomScale,
			float unzoomSec,
			Action<bool> onZoom = null)
		{
			Card = card;
			ZoomPosition = zoomPosition;
			ZoomRotation = zoomRotation;
			ZoomScale = zoomScale;
			ZoomSec = zoomSec;

			UnzoomPosition = unzoomPosition;
			UnzoomRotation = unzoomRotation;
			UnzoomScale = unzoomScale;
			UnzoomSec = unzoomSec;

			OnZoom = onZoom;
		}

		public bool IsZoomed
		{
			get { return Card.IsZoomed; }
		}

		public bool CanBeUnzoomed()
		{
			return Card.IsZoomed;
		}

		/// <summary>
		/// Zooming requires an idle card, while unzooming only requires it to be zoomed.
		/// </summary>
		public bool CanBeZoomed()
		{
			return Card.IsIdle;
		}

		public virtual void Unzoom()
		{
			Card.Unzoom(UnzoomPosition, UnzoomRotation, UnzoomScale, UnzoomSec, OnZoom);
		}

		public virtual void Zoom()
		{
			Card.Zoom(ZoomPosition, ZoomRotation, ZoomScale, null, ZoomSec, OnZoom);
		}
	}
}
