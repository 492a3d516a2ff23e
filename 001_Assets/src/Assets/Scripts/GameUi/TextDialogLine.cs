/*
 * Draws a speech-bubble tail from a text box toward a point, which is either a position given in
 * reference-canvas units or the mouse. Start tints the attached graphics, caches the canvas camera
 * and its own RectTransform, then calls refreshLines. refreshLines brings the tail base and the
 * target into the story sequence container's local space, mirrors the line container toward the
 * target, and rotates and stretches the Tail to span the gap. Update reruns it while
 * refreshRequired is set, and setting TargetPosition also sets that flag.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace BrisaTec.Ccg
{
	public class TextDialogLine : MonoBehaviour
	{
		/// <summary>
		/// Target in reference-canvas units; refreshLines maps it into the sequence container only
		/// when followMouse is off.
		/// </summary>
		[SerializeField] private Vector2 targetPosition;

		public Vector2 TargetPosition
		{
			get { return targetPosition; }
			set
			{
				targetPosition = value;
				refreshRequired = true;
			}
		}

		public GameObject LineContainer;
		public RectTransform Tail;
		public bool followMouse;
		/// <summary>
		/// Tail width is the tail-to-target distance times MulTailLength plus AddTailLength.
		/// </summary>
		public float AddTailLength;
		public float MulTailLength = 1.5f;

		public Graphic[] TintedObjects;
		public Graphic[] GlowTintedObjects;

		public Color Color = Color.white;
		public Color ColorGlow = Color.white;

		public StoryData.AnchorType Anchor;

		/// <summary>
		/// Reused buffers for GetLocalCorners and GetWorldCorners, which fill four corners starting
		/// at bottom-left.
		/// </summary>
		private Vector3[] localCorners = new Vector3[4];
		private Vector3[] worldCorners = new Vector3[4];

		/// <summary>
		/// Set by Start and the TargetPosition setter; refreshLines never clears it, so once set,
		/// Update recomputes the tail every frame.
		/// </summary>
		private bool refreshRequired;
		private Camera canvasCamera;
		private RectTransform textTransform;

		private void Start()
		{
			XDebug.Verify(LineContainer != null);
			XDebug.Verify(Tail != null);
			var canvas = GetComponentInParent<Canvas>();
			if (XDebug.Verify(canvas != null))
			{
				canvasCamera = canvas.worldCamera;
			}

			textTransform = GetComponent<RectTransform>();
			XDebug.Verify(textTransform != null);

			foreach (var mGraphic in TintedObjects)
			{
				if (mGraphic is UIParticleSystem)
				{
					var system = mGraphic.GetComponent<ParticleSystem>();
					if (system != null)
					{
						// Particle module structs are handles into the system, so assigning
						// through these copies changes the live particle system.
						var systemMain = system.main;
						systemMain.startColor = Color;

						var systemColorBySpeed = system.colorBySpeed;
						if (systemColorBySpeed.enabled)
						{
							var childController = system.colorBySpeed;
							var childGradient = childController.color;
							// The gradient ends take the hues of Color and ColorGlow but keep
							// their existing alpha, so authored fades survive tinting.
							childGradient.color = new Color(Color.r, Color.g, Color.b, childGradient.color.a);
							childGradient.colorMin = new Color(Color.r, Color.g, Color.b, childGradient.colorMin.a);
							childGradient.colorMax = new Color(ColorGlow.r, ColorGlow.g, ColorGlow.b, childGradient.colorMax.a);
							childController.color = childGradient;
						}
					}
				}
				else if (mGraphic is Image)
				{
					(mGraphic as Image).color = Color;
				}
			}

			foreach (var mGraphic in GlowTintedObjects)
			{
				if (mGraphic is Image)
				{
					(mGraphic as Image).color = ColorGlow;
				}
			}

			refreshRequired = true;
			refreshLines();
		}

		private void OnEnable()
		{
			// The line container is shown and hidden together with this component.
			LineContainer.gameObject.SetActive(true);
		}

		private void OnDisable()
		{
			LineContainer.gameObject.SetActive(false);
		}

		private void refreshLines()
		{
			if (!XDebug.Verify(Tail != null))
			{
				return;
			}

			// Without the story container or a canvas camera, nothing can be mapped, so the tail
			// keeps its last shape.
			if (SceneSingleton<GameController>.Instance != null &&
			    SceneSingleton<GameController>.Instance.StoryController != null &&
			    SceneSingleton<GameController>.Instance.StoryController.SequenceContainer != null &&
			    canvasCamera != null
				)
			{
				var screenMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);


				textTransform.GetWorldCorners(worldCorners);
				textTransform.GetLocalCorners(localCorners);

				Vector2 newLocalPosition;
				if (followMouse)
				{
					var newLocal = screenMousePosition;
					RectTransformUtility.ScreenPointToLocalPointInRectangle(SceneSingleton<GameController>.Instance.
						StoryController.SequenceContainer, newLocal, canvasCamera, out newLocalPosition);
				}
				else
				{
					// Normalizes the target to -0.5..0.5 around the reference canvas centre, then
					// scales it to the container size. For example, x equal to half the reference
					// width gives 0, and x equal to the full reference width in an 800-wide
					// container gives 0.5 × 800 = 400.
					newLocalPosition =
						new Vector2(targetPosition.x / StorySequencePlayer.ReferenceCanvasSize.x - 0.5f,
							targetPosition.y / StorySequencePlayer.ReferenceCanvasSize.y - 0.5f);
					newLocalPosition.Scale(SceneSingleton<GameController>.Instance.StoryController.SequenceContainer
						.rect.size);
				}


				// The text pivot goes from world to screen to container-local space, so the text
				// and the target share one space for the flip test.
				var localPosition = (Vector2) canvasCamera.WorldToScreenPoint(textTransform.position);
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					SceneSingleton<GameController>.Instance.StoryController.SequenceContainer, localPosition,
					canvasCamera, out localPosition);

				bool flipX;
				bool flipY;

				switch (Anchor)
				{
					case StoryData.AnchorType.TopLeft:
						flipX = false;
						flipY = true;
						break;
					case StoryData.AnchorType.TopRight:
						flipX = true;
						flipY = true;
						break;
					case StoryData.AnchorType.BottomLeft:
						flipX = false;
						flipY = false;
						break;
					case StoryData.AnchorType.BottomRight:
						flipX = true;
						flipY = false;
						break;

					case StoryData.AnchorType.None:
					default:
						// With no fixed anchor, mirror toward the target: a target to the right of
						// the text flips X, and a target above it flips Y.
						flipX = newLocalPosition.x > localPosition.x;
						flipY = newLocalPosition.y > localPosition.y;
						break;
				}

				// Negative scale mirrors the whole line container, and z is kept.
				LineContainer.transform.localScale = new Vector3(flipX ? -1 : 1, flipY ? -1 : 1,
					LineContainer.transform.localScale.z);

				// The tail base starts at the text's bottom-left local corner plus the Tail's
				// anchored offset. Negating a component mirrors it through the text pivot to match
				// the flipped container.
				var localRotationOffset = (Vector2) localCorners[0];
				localRotationOffset += Tail.anchoredPosition;
				if (flipX)
				{
					localRotationOffset.x *= -1;
				}

				if (flipY)
				{
					localRotationOffset.y *= -1;
				}

				var localArrowPosition = textTransform.TransformPoint(localRotationOffset);

				var localTailPosition = (Vector2) canvasCamera.WorldToScreenPoint(localArrowPosition);
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					SceneSingleton<GameController>.Instance.StoryController.SequenceContainer, localTailPosition,
					canvasCamera, out localTailPosition);

				// delta stays unmirrored to measure length; deltaFlipped undoes the container
				// mirror so the angle is expressed in the container's flipped axes.
				var delta = localTailPosition - newLocalPosition;
				var deltaFlipped = delta;

				if (flipX)
				{
					deltaFlipped.x *= -1;
				}

				if (flipY)
				{
					deltaFlipped.y *= -1;
				}

				// For example, deltaFlipped (30, 40) gives atan2(40, 30) ≈ 53.1°, and a delta
				// length of 50 with MulTailLength 1.5 and AddTailLength 0 gives a width of 75.
				var angle = Mathf.Atan2(deltaFlipped.y, deltaFlipped.x) * Mathf.Rad2Deg;
				Tail.localRotation = Quaternion.Euler(0, 0, angle);
				Tail.sizeDelta = new Vector2(delta.magnitude * MulTailLength + AddTailLength, Tail.sizeDelta.y);
			}
		}

		private void Update()
		{
			if (refreshRequired && Tail != null)
			{
				refreshLines();
			}
		}
	}
}
